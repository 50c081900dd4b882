// A stand-in for STA4-CAD, the host program: it does the host's part and no more. It points the
// registry PATH at a folder that holds SMfea.MAT, runs one solver and prints PATH\SMfea1.MAT.
// Usage: mono host.exe Condensation|CondensationSolve FOLDER
using System;
using System.IO;
using Microsoft.Win32;
using norrilor;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2 || (args[0] != "Condensation" && args[0] != "CondensationSolve"))
        {
            Console.Error.WriteLine("usage: mono host.exe Condensation|CondensationSolve FOLDER");
            return 2;
        }
        string folder = Path.GetFullPath(args[1]);
        // The solvers take the folder from PATH under this key, so it has to be set before
        // SolveFea runs.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\VB and VBA Program Settings\STA4-CAD V14.0\Settings"))
            key.SetValue("PATH", folder);

        if (args[0] == "Condensation")
            new Condensation().SolveFea();
        else
            new CondensationSolve().SolveFea();

        byte[] result = File.ReadAllBytes(Path.Combine(folder, "SMfea1.MAT"));
        // Each 8 bytes is one double. The index starts at slot 0 and runs on across every block
        // the solver wrote.
        for (int i = 0; i < result.Length; i += 8)
            Console.WriteLine("{0,5} {1}", i / 8, BitConverter.ToDouble(result, i));
        return 0;
    }
}
