using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using norrilor;
using Xunit;

// Drives the solvers as STA4-CAD does: the registry PATH names a folder that holds SMfea.MAT,
// SolveFea writes SMfea1.MAT there; stubs/ stands in for kernel32 and User32.
public class SolverTests : IDisposable
{
    const string Settings = @"SOFTWARE\VB and VBA Program Settings\STA4-CAD V14.0\Settings";
    /// <summary>
    /// Each test instance gets a fresh folder, and the registry PATH is pointed at it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public SolverTests()
    {
        Directory.CreateDirectory(folder);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings))
            key.SetValue("PATH", folder);
    }

    public void Dispose() => Directory.Delete(folder, true);

    // K(i, j) of a symmetric band matrix: 7 on the diagonal, -2 and 1 on the next two diagonals.
    static double K(int i, int j) => Math.Abs(i - j) > 2 ? 0 : new[] { 7.0, -2, 1 }[Math.Abs(i - j)];

    static double[] Times(double[] v) =>
        v.Select((_, i) => v.Select((x, j) => K(i, j) * x).Sum()).ToArray();

    // The upper triangle row by row, values from index 1, one spare at each end; LD[k] is where row k starts.
    static double[] Skyline(int n, out int[] LD)
    {
        var values = new List<double> { 0 };
        LD = new int[n + 2];
        for (int i = 0; i < n; i++)
        {
            LD[i + 1] = values.Count;
            for (int j = i; j < Math.Min(i + 3, n); j++)
                values.Add(K(i, j));
        }
        LD[n + 1] = values.Count;
        values.Add(0);
        return values.ToArray();
    }

    void WriteInput(IEnumerable<int> ints, params double[][] arrays)
    {
        using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "SMfea.MAT"))))
        {
            foreach (int value in ints)
                writer.Write(value);
            foreach (double value in arrays.SelectMany(array => array))
                writer.Write(value);
        }
    }

    double[] ReadOutput()
    {
        byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "SMfea1.MAT"));
        var values = new double[bytes.Length / 8];
        // The file must hold whole doubles; a length that is not a multiple of 8 makes BlockCopy
        // throw.
        Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
        return values;
    }

    // controlfiles compares PATH\SMfea1.MAT with SMfea1.MAT in the working directory, here the same file.
    void RunControlfiles(Action controlfiles)
    {
        // The working directory is process-wide, so it is restored even when controlfiles throws.
        string before = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try { controlfiles(); }
        finally { Directory.SetCurrentDirectory(before); }
    }

    [Fact]
    public void CondensationSolve_writes_minus_K_inverse_F_for_each_combination()
    {
        double[][] x = { new double[] { 1, 2, 3, 4, 5, 6, 7 }, new double[] { -1, 0, 2, -3, 1, 4, 2 } };
        double[][] F = x.Select(Times).ToArray();
        double[] sm = Skyline(7, out int[] LD);
        // loads row by row, combinations side by side, from index 1, one spare row at the end
        double[] loads = new double[] { 0 }.Concat(Enumerable.Range(0, 8 * 2).Select(k => k < 14 ? F[k % 2][k / 2] : 0)).ToArray();
        // The value count excludes the leading spare: 19 for n = 7.
        WriteInput(new[] { 1234, 7, sm.Length - 1, 2 }.Concat(LD), sm, loads);

        var solver = new CondensationSolve();
        solver.SolveFea();

        double[] result = ReadOutput();
        Assert.Equal(loads.Length, result.Length);
        for (int i = 0; i < 7; i++)
            for (int c = 0; c < 2; c++)
                Assert.Equal(-x[c][i], result[1 + 2 * i + c], 9);
        RunControlfiles(solver.controlfiles);
    }

    [Fact]
    public void Condensation_writes_the_condensed_stiffness_and_loads_of_the_linked_dofs()
    {
        // 6 internal dofs with K_ii from K, 3 linked ones; K_ie = K_ii X and F_i = K_ii y.
        double[][] X = { new double[] { 1, 0, 2, 1, 0, -1 }, new double[] { 0, 1, 1, -1, 2, 0 }, new double[] { 2, -1, 0, 1, 1, 1 } };
        double[][] y = { new double[] { 1, 2, 3, 4, 5, 6 }, new double[] { 2, -1, 0, 1, 3, -2 } };
        double[][] Kee = { new double[] { 20, 3, 1 }, new double[] { 3, 25, 2 }, new double[] { 1, 2, 30 } };
        double[][] Fe = { new double[] { 1, 2, 3 }, new double[] { 4, 5, 6 } };
        double[][] Kie = X.Select(Times).ToArray(), Fi = y.Select(Times).ToArray();
        // Expected: K_ee - X^T K_ie (upper triangle) and F_e - K_ie^T y, worked out beforehand.
        double[][] S = { new double[] { -23, -7, -20 }, new double[] { 0, -34, 8 }, new double[] { 0, 0, -26 } };
        // For example, g[0][0] = 1 - (K x0) · y0 = 1 - 20 = -19.
        double[][] g = { new double[] { -19, -39, -73 }, new double[] { -39, -38, -38 } };

        double[] sm = Skyline(6, out int[] LD);
        // linked columns of each of the 9 rows, 3 a row from index 1; LDLINK[k] is where row k ends
        double[] smlink = new double[] { 0 }.Concat(Enumerable.Range(0, 6).SelectMany(r => Kie.Select(column => column[r])))
            .Concat(Kee.SelectMany(row => row)).Concat(new double[] { 0 }).ToArray();
        // The values of row r run from LDLINK[r] + 1 to LDLINK[r + 1], so rows 6 to 8 hold K_ee at
        // 19 to 27.
        int[] LDLINK = Enumerable.Range(0, 10).Select(k => 3 * k).Concat(new[] { 27 }).ToArray();
        double[] loads = new double[] { 0 }.Concat(Enumerable.Range(0, 10 * 2)
            .Select(k => k < 12 ? Fi[k % 2][k / 2] : k < 18 ? Fe[k % 2][k / 2 - 6] : 0)).ToArray();
        WriteInput(new[] { 4321, 6, 9, sm.Length - 1, 27, 2 }.Concat(LD).Concat(LDLINK), sm, smlink, loads);

        var solver = new Condensation();
        solver.SolveFea();

        double[] result = ReadOutput();
        // The output repeats the input layout, with sm, smlink and loads back to back.
        Assert.Equal(sm.Length + smlink.Length + loads.Length, result.Length);
        for (int c = 0; c < 3; c++)
        {
            for (int d = c; d < 3; d++)
                Assert.Equal(S[c][d], result[sm.Length + LDLINK[6 + c] + 1 + d], 9);
            for (int combination = 0; combination < 2; combination++)
                Assert.Equal(g[combination][c], result[sm.Length + smlink.Length + 1 + 2 * (6 + c) + combination], 9);
        }
        RunControlfiles(solver.controlfiles);
    }

    [Fact]
    public void Condensation_writes_back_an_internal_row_that_eliminates_nothing()
    {
        // 2 internal dofs with K_ii from K and no linked columns, 1 linked dof: row 2 is changed by row 1 alone.
        double[] sm = Skyline(2, out int[] LD);
        // Each row has one link value: zero for both internal rows and 5 for the linked one, with
        // unit loads.
        WriteInput(new[] { 4321, 2, 3, sm.Length - 1, 3, 1 }.Concat(LD).Concat(new[] { 0, 1, 2, 3, 3 }),
            sm, new double[] { 0, 0, 0, 5, 0 }, new double[] { 0, 1, 1, 1, 0 });

        new Condensation().SolveFea();

        double[] result = ReadOutput();
        // Row 1's diagonal after eliminating row 0 is 7 - (-2)(-2) / 7, about 6.43.
        Assert.Equal(7 - 2.0 * 2 / 7, result[LD[2]], 9);
        // Its load sits after the 5 sm and 5 smlink values, at index 2: 1 - (-2 / 7) * 1.
        Assert.Equal(1 + 2.0 / 7, result[sm.Length + 5 + 2], 9);
    }

    [Fact]
    public void Condensation_reports_failure_instead_of_throwing_when_the_settings_are_missing()
    {
        Registry.CurrentUser.DeleteSubKeyTree(Settings);
        // Both behaviours are pinned here: Condensation swallows the missing PATH, while
        // CondensationSolve throws.
        Assert.Null(Record.Exception(() => new Condensation().SolveFea()));
        Assert.Throws<NullReferenceException>(() => new CondensationSolve().SolveFea());
    }
}
