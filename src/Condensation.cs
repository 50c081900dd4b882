/*
 * Eliminates the first MK unknowns of a matrix system read from SMfea.MAT, in the folder named by
 * a registry PATH value, and writes the reduced arrays to SMfea1.MAT in the same folder. SolveFea
 * wraps SolveFeainner. SolveFeainner splits the flat matrix, link and load arrays into pinned
 * per-row buffers, then pivots on rows 1..MK in order. For each pivot row it subtracts scaled
 * copies of that row, in parallel through islem, from every row it has a nonzero entry for, then
 * copies the finished row back into its flat array. Progress and the outcome are sent with
 * SendMessage to a window handle read from the file header. controlfiles depends on the size
 * fields set by SolveFeainner and compares two copies of SMfea1.MAT.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Numerics;
using System.Runtime;

namespace norrilor
{
/// <summary>
/// The size fields are kept after a solve so controlfiles can size its buffers; all row buffers are
/// local to SolveFeainner.
/// </summary>
public unsafe class Condensation
{
    /// <summary>
    /// Built from the first int of the input header; every progress and status message goes to this
    /// handle.
    /// </summary>
    private IntPtr progresintptr;
    /// <summary>
    /// The flat matrix array holds LNE + 1 doubles.
    /// </summary>
    private int LNE;
    /// <summary>
    /// The flat link array holds LnkSize + 2 doubles.
    /// </summary>
    private int LnkSize;
    /// <summary>
    /// NCOMBINE * (ME + 1); the load array holds Dsize + 1 doubles.
    /// </summary>
    private int Dsize;
 
    [DllImport("User32.dll")]
    private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
 
    /// <summary>
    /// The return value of SendMessage is discarded.
    /// </summary>
    public void mesajyolla(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
    {
        SendMessage(hWnd, Msg, wParam, lParam);
    }
 
    /// <summary>
    /// Any exception inside the solve, including a null registry key when the subkey is absent, is
    /// caught here and reported as the string "300" instead of propagating.
    /// </summary>
    public void SolveFea() 
    {
        try
        {
            SolveFeainner();
        }
        catch (Exception)
        {
            mesajyolla(progresintptr, 12, IntPtr.Zero, Marshal.StringToHGlobalAnsi("300"));
        }
    }

    /// <summary>
    /// Splits the matrix into rows 1..MK using LD as start offsets. Row k takes array[LD[k]]
    /// through array[LD[k+1]-1] into slots 1.. of a new buffer whose slot 0 is unused, so LD[1]=1
    /// and LD[2]=4 give a four-slot row holding array[1..3]. Each row is pinned and reached through
    /// pointerarray[k], with handle k-1.
    /// </summary>
    private  unsafe void createpointerandarray(double[] array, int[] LD, out GCHandle[] handles,
       out double*[] pointerarray, out double[][] splitarrays)
    {
        splitarrays = new double[LD.Length][];
        handles = new GCHandle[splitarrays.Length - 1];
        pointerarray = new double*[splitarrays.Length];
        
        for (int k = 1; k < LD.Length - 1; k++)
        {
            int length = (LD[k + 1] - LD[k] + 1);
            splitarrays[k] = new double[length];

            Array.Copy(array, LD[k], splitarrays[k], 1, length - 1);

            handles[k - 1] = GCHandle.Alloc(splitarrays[k], GCHandleType.Pinned);
            pointerarray[k] = (double*)handles[k - 1].AddrOfPinnedObject().ToPointer();
        }
        // The tail from LD[MK+1] to the end becomes row MK+1; it gets no handle and no pointer.
        int length2 = array.Length - LD[LD.Length - 1];
        splitarrays[splitarrays.Length - 1] = new double[length2];
        Array.Copy(array, LD[LD.Length - 1], splitarrays[splitarrays.Length - 1], 1, length2 - 1);
    }

    /// <summary>
    /// Same split for the link array, but LD holds end offsets: row k takes array[LD[k-1]+1 ..
    /// LD[k]], so LD[0]=0 and LD[1]=3 put array[1..3] in row 1. Rows 1..ME+1 are all pinned.
    /// </summary>
    private  unsafe void createpointerandarraysondan(double[] array, int[] LD, out GCHandle[] handles,
      out double*[] pointerarray, out double[][] splitarrays)
    {
        splitarrays = new double[LD.Length ][];
        handles = new GCHandle[splitarrays.Length -1];
        pointerarray = new double*[splitarrays.Length];
        for (int k = 1; k < LD.Length; k++)
        {
            int length = (LD[k]+1 - LD[k-1] );
            splitarrays[k] = new double[length];

            Array.Copy(array, LD[k-1]+1, splitarrays[k], 1, length - 1);
            handles[k-1] = GCHandle.Alloc(splitarrays[k], GCHandleType.Pinned);
            pointerarray[k] = (double*)handles[k-1].AddrOfPinnedObject().ToPointer();
        }
    }
    
    private  unsafe void SolveFeainner()
    {
        double[][] smarray;
        uint QD = 0;
        double*[] pointerarray;
        double*[] pointerarraylink;
        double[][] smarraylink;
        SafeFileHandle FLX1;
        int RunRatio = 0;
        RegistryKey key;
        // OpenSubKey returns null when the subkey is absent, and the next line then throws into
        // SolveFea's catch.
        key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey("SOFTWARE\\VB and VBA Program Settings\\STA4-CAD V14.0\\Settings",false);
        object okuma = key.GetValue("PATH");
        string path = okuma + "\\SMfea.MAT";
        FLX1 = fileapi.CreateFile((path), fileapi.DesiredAccess.GENERIC_READ,fileapi.ShareMode.FILE_SHARE_READ| fileapi.ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, fileapi.CreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
        fileapi.SetFilePointer(FLX1, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_BEGIN);
        
        int phanwnd;
        // Header order is window handle, MK, ME, LNE, LnkSize, NCOMBINE, each read as 4 bytes.
        fileapi.ReadFile(FLX1, &phanwnd, 4, ref QD, IntPtr.Zero);
        fileapi.SetFilePointer(FLX1, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_CURRENT);
        int mkvalue, ME, LNE, LnkSize, ncombinevalue;
        fileapi.ReadFile(FLX1, &mkvalue, 4, ref QD, IntPtr.Zero);
        fileapi.ReadFile(FLX1, &ME, 4, ref QD, IntPtr.Zero);
        fileapi.ReadFile(FLX1, &LNE, 4, ref QD, IntPtr.Zero);
        fileapi.ReadFile(FLX1, &LnkSize, 4, ref QD, IntPtr.Zero);
        fileapi.ReadFile(FLX1, &ncombinevalue, 4, ref QD, IntPtr.Zero);
        int MK = mkvalue;
        int NCOMBINE = ncombinevalue;
        this.LNE = LNE;
        this.LnkSize = LnkSize;
        Dsize = NCOMBINE * (ME + 1);
        progresintptr = new IntPtr(phanwnd);

        double[] sm={},smlink={},Dright={};
        // Every array keeps slot 0 so the 1-based indexing used throughout matches the file.
        smlink = new double[LnkSize + 2];
        sm = new double[LNE + 1];
        
        Dright = new double[Dsize + 1];

        int[] LD = new int[MK + 2], LDLINK = new int[ME + 2];
        // After the header the file holds LD, LDLINK, sm, smlink and Dright in that order; the
        // reads must stay in this sequence.
        fixed (int* LDPTR = &LD[0])
            fileapi.ReadFile(FLX1, LDPTR, (uint)(4 * (MK + 2)), ref QD, IntPtr.Zero);

        fixed (int* LDPTR = &LDLINK[0])
            fileapi.ReadFile(FLX1, LDPTR, (uint)(4 * (ME + 2)), ref QD, IntPtr.Zero);

        fixed (double* Aptr = &sm[0])
            fileapi.ReadFile(FLX1, Aptr, (uint)(8 * (LNE + 1)), ref QD, IntPtr.Zero);
        
        fixed (double* Aptr = &smlink[0])
            fileapi.ReadFile(FLX1, Aptr, (uint)(8 * (LnkSize + 2)), ref QD, IntPtr.Zero);

        fixed (double* aptrs = &Dright[0])
            fileapi.ReadFile(FLX1, aptrs, (uint)(8 * (Dsize + 1)), ref QD, IntPtr.Zero);
        fileapi.CloseHandle(FLX1);
 
        

        double*[] pointerarrayloads;
        
      
        createpointerandarray(sm, LD, out GCHandle[] handlesw, out pointerarray, out smarray);
        createpointerandarraysondan(smlink, LDLINK, out GCHandle[] handlesw2, out pointerarraylink, out smarraylink);
        GCHandle[] loadhandles;
        double[][] loadarray;
        // Load row k holds Dright[(k-1)*NCOMBINE+1 .. k*NCOMBINE], so with NCOMBINE=3 row 2 is
        // Dright[4..6]; the same offsets are used when copying back.
        loadarray = new double[ME + 1][];
        loadhandles = new GCHandle[loadarray.Length];
        pointerarrayloads = new double*[loadarray.Length];
        int BaseDist = 1;
      
        for (int k =1; k < loadarray.Length; k++)
        {
            loadarray[k] = new double[NCOMBINE+1];
            Array.Copy(Dright, BaseDist, loadarray[k], 1, loadarray[k].Length - 1);
            BaseDist += NCOMBINE;
         
            loadhandles[k-1] = GCHandle.Alloc(loadarray[k], GCHandleType.Pinned);
            pointerarrayloads[k] = ((double*)(loadhandles[k-1].AddrOfPinnedObject().ToPointer()));
        }
         
        // Pivots run in ascending order, because each pivot row must already contain every update
        // from earlier pivots.
        for (int idx = 2; idx <= MK + 1; idx++)
        {
             
            int[] aktifnonzeros;
            double[] currrowdata;
            int kolonboyu;
            
            int nextrows = (idx - 1);
           // The integer percentage is sent only when it changes, and the send runs on a pool task
           // so the loop does not wait for the window.
           if (RunRatio != 100*idx/ MK)
            {
                RunRatio = 100*idx / MK;
                Task.Run(() => mesajyolla(progresintptr, 12, IntPtr.Zero, Marshal.StringToHGlobalAnsi(RunRatio.ToString())));
            }


            // Slot 1 is the diagonal; slot k≥2 couples this row to row k+nextrows-1, so with
            // nextrows=5 slot 3 refers to row 7.
            double* basepoint = pointerarray[nextrows];
 
            currrowdata = smarray[nextrows];
             kolonboyu = currrowdata.Length;
            // Sized for every slot of both rows, so the list cannot overflow.
            aktifnonzeros = new int[(kolonboyu-1) + (smarraylink[nextrows].Length - 1)];
            int nonzerocount = 0;
            for (int k = 2; k < kolonboyu; k++)
            {
                if (basepoint[k] != 0)
                {
                    aktifnonzeros[nonzerocount] = k;
                    nonzerocount++;
                }
            }
            double[] currrowlink = smarraylink[nextrows];
            for (int k = 1; k < currrowlink.Length; k++)
            {
                if (currrowlink[k] != 0)
                {
                    // Link entries are tagged by adding MK, so the single list carries both kinds
                    // and k > MK tells them apart below.
                    aktifnonzeros[nonzerocount] = k + MK;
                    nonzerocount++;
                }
            }
            // A zero pivot skips all updates; the row is still written back unchanged.
            if (basepoint[1] == 0)
                nonzerocount = 0;
             
            // One iteration per nonzero entry of the pivot row.
            Parallel.For(0, nonzerocount,
                    (int ikk) =>
                    {
                        int k = aktifnonzeros[ikk];
                        if (k <= MK)
                        {
                            // The factor for row t uses the pivot row's own entry, so the lower
                            // triangle is taken as the mirror of the stored upper rows.
                            double carpan = (currrowdata[k]) / basepoint[1];
                            // Clamps to the shorter of the two rows: with kolonboyu=6 and k=3 the
                            // pivot supplies slots 3..5, so a target of length 10 gives min(9, 3)
                            // = 3 values.
                            int lengthh = Math.Min(smarray[k + nextrows - 1].Length - 1, kolonboyu - k);
                            islem((pointerarray[k + nextrows - 1] + 1), (basepoint + k), carpan, lengthh);
                            // The target's link row and load row get the same update, using the
                            // whole pivot link row and all NCOMBINE loads.
                            islem((pointerarraylink[k + nextrows-1] + 1), (pointerarraylink[nextrows] + 1), carpan, smarraylink[nextrows].Length - 1);
                            islem((pointerarrayloads[k+ nextrows - 1] + 1), (pointerarrayloads[nextrows] + 1), carpan, NCOMBINE);
                        }
                        else
                        {
                            // For a link entry at column c = k - MK, link row k is updated from
                            // slot c to its end, and load row k with the same factor.
                            double carpan = (smarraylink[nextrows][k - MK]) / basepoint[1];

                            islem((pointerarraylink[k] + (k - MK)), (pointerarraylink[nextrows] + (k - MK)), carpan, smarraylink[nextrows].Length - (k - MK));
                            islem((pointerarrayloads[k ] + 1), (pointerarrayloads[nextrows] + 1), carpan, NCOMBINE);

                        }
                    });
             
            // The row is final here, since every target index is k+nextrows-1 with k≥2 and later
            // pivots never reach back; it is copied back, dropped and unpinned.
            System.Array.Copy(smarray[nextrows ], 1, sm, LD[nextrows ], kolonboyu - 1);
            smarray[nextrows] = null;
            handlesw[nextrows - 1].Free();
            System.Array.Copy(smarraylink[nextrows], 1, smlink, LDLINK[nextrows - 1] + 1, smarraylink[nextrows].Length - 1);
            smarraylink[nextrows] = null;
            handlesw2[nextrows - 1].Free();
            System.Array.Copy(loadarray[nextrows], 1, Dright, (nextrows - 1) * NCOMBINE + 1, NCOMBINE);
            loadarray[nextrows] = null;
            loadhandles[nextrows - 1].Free();

        }
        // Link rows MK+1..ME+1 are never pivots, so they are copied back only after all
        // elimination ends.
        for (int k = MK + 1; k < smarraylink.Length; k++)
        {
            System.Array.Copy(smarraylink[k], 1, smlink, LDLINK[k - 1] + 1, smarraylink[k].Length - 1);
            smarraylink[k] = null;
            handlesw2[k - 1].Free();
        }
        // Load rows MK+1..ME are copied back here; the last NCOMBINE values of Dright were never
        // split and keep their values as read.
        for (int k = MK + 1; k < loadarray.Length; k++)
        {
            System.Array.Copy(loadarray[k], 1, Dright, (k - 1) * NCOMBINE + 1, NCOMBINE);
            loadarray[k] = null;
            loadhandles[k - 1].Free();
        }
        // The old output is deleted first, since OPEN_ALWAYS opens an existing file without
        // truncating it.
        string path1 = okuma + "\\SMfea1.MAT";
        if(File.Exists(path1))
        {
            File.Delete(path1);
        }
        SafeFileHandle FLXw;
        FLXw = fileapi.CreateFile((path1), fileapi.DesiredAccess.GENERIC_WRITE, fileapi.ShareMode.FILE_SHARE_READ | fileapi.ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, fileapi.CreationDisposition.OPEN_ALWAYS, 0, IntPtr.Zero);
        fileapi.SetFilePointer(FLXw, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_BEGIN);
        // The output has no header or offset tables, only the three arrays at the sizes read.
        fixed (double* Aptr = &sm[0])
            fileapi.WriteFile(FLXw, Aptr, (uint)(8 * (LNE + 1)), ref QD, IntPtr.Zero);
        fixed (double* Aptr = &smlink[0])
            fileapi.WriteFile(FLXw, Aptr, (uint)(8 * (LnkSize + 2)), ref QD, IntPtr.Zero);
        fixed (double* Aptr = &Dright[0])
            fileapi.WriteFile(FLXw, Aptr, (uint)(8 * (Dsize + 1)), ref QD, IntPtr.Zero);
        fileapi.CloseHandle(FLXw);
        // "200" is sent only after the output file is written and closed.
        mesajyolla(progresintptr, 12, IntPtr.Zero, Marshal.StringToHGlobalAnsi("200"));
          
    }

    /// <summary>
    /// Computes abase[k] -= bbase[k] * scale for k in 0..length-1, Vector&lt;double&gt;.Count
    /// values at a time. Both pointers must address pinned or fixed memory holding at least length
    /// doubles.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void islem( double* abase, double* bbase, double scale,int length)
    {
        int nsup = Vector<double>.Count;
        int k = 0;
        // With length 10 and Count 4, vectors cover k=0 and k=4, and the scalar loop finishes 8
        // and 9; a length below Count makes last negative, so only the scalar loop runs.
        int last = length - nsup;
        Vector<double> scalev = new Vector<double>(scale);
        while (k <=  last)
        {
            Vector<double> source = Unsafe.Read<Vector<double>>(abase+k);
            Vector<double> sourcelink  = Unsafe.Read<Vector<double>>(bbase + k);
            Vector<double> result =source  - sourcelink  * scalev;
            Unsafe.Write(abase + k, result);
            k += nsup;
        }
        for (; k <  length; k++)
        {
            abase[k] = abase[k] - (bbase[k]) * scale;
        }
    }
   

    /// <summary>
    /// Scalar form with offsets: abase[ofsset1+k] -= bbase[ofset2+k] * scale for k in 0..length-1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static  void islemnormal(double[] abase, double[] bbase, int ofsset1, 
                                   int ofset2, double scale, int length)
    {

        for (int k = 0; k < length; k++)
        {
            abase[k + ofsset1] = abase[k + ofsset1] - (bbase[k + ofset2]) * scale;
        }

    }

    
    /// <summary>
    /// Vectorized form of islemnormal. Each Vector read takes Count elements from the given index,
    /// and the loop keeps k+Count ≤ length, so both arrays need at least offset + length elements.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void islemnormal2(double[] abase, double[] bbase, int ofsset1,
                                      int ofset2, double scale, int length)
    {
        int nsup = Vector<double>.Count;
        int k = 0;
        int last = length - nsup;
        Vector<double> scalev = new Vector<double>(scale);
        while (k <= last)
        {
             
            Vector<double> source = new Vector<double>(abase, k + ofsset1);
            Vector<double> sourcelink = new Vector<double>(bbase , k + ofset2);
            Vector<double> result = source - sourcelink * scalev;
            result.CopyTo(abase, k + ofsset1);
            k += nsup;
        }
        for (; k < length; k++)
        {
            abase[k + ofsset1] = abase[k + ofsset1] - (bbase[k + ofset2]) * scale;
        }

    }
 
    /// <summary>
    /// Reads SMfea1.MAT twice and lists positions whose values differ by more than 1%. The buffer
    /// sizes come from the fields set by SolveFeainner; before any solve they are 0, so the buffers
    /// hold 1, 2 and 1 doubles.
    /// </summary>
    public unsafe void controlfiles()
    {
        uint QD = 0;
        RegistryKey key;
        key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey("SOFTWARE\\VB and VBA Program Settings\\STA4-CAD V14.0\\Settings", false);
        object okuma = key.GetValue("PATH");

        SafeFileHandle FLX2;
        // A relative path, so this copy is read from the current working directory, while the
        // second copy comes from the registry folder.
        FLX2 = fileapi.CreateFile(("SMfea1.MAT"), fileapi.DesiredAccess.GENERIC_READ, fileapi.ShareMode.FILE_SHARE_READ | fileapi.ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, fileapi.CreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
        fileapi.SetFilePointer(FLX2, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_BEGIN);
        double[] smarray = new double[LNE + 1];
        double[] smlink = new double[LnkSize + 2];
        double[] Dright = new double[Dsize + 1];
        
        fixed (double* Aptr = &smarray[0])
            fileapi.ReadFile(FLX2, Aptr, (uint)(8 * (LNE + 1)), ref QD, IntPtr.Zero);
        fileapi.SetFilePointer(FLX2, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_CURRENT);
        fixed (double* Aptr = &smlink[0])
            fileapi.ReadFile(FLX2, Aptr, (uint)(8 * (LnkSize + 2)), ref QD, IntPtr.Zero);
        fixed (double* aptrs = &Dright[0])
            fileapi.ReadFile(FLX2, aptrs, (uint)(8 * (Dsize + 1)), ref QD, IntPtr.Zero);
        SafeFileHandle FLX2r;
        FLX2r = fileapi.CreateFile(okuma + "\\SMfea1.MAT", fileapi.DesiredAccess.GENERIC_READ, fileapi.ShareMode.FILE_SHARE_READ | fileapi.ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, fileapi.CreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
        fileapi.SetFilePointer(FLX2r, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_BEGIN);

        double[] smarrayrt = new double[LNE + 1];
        double[] smlinkrt  = new double[LnkSize + 2];
        double[] Drightr = new double[Dsize + 1];
        
        fixed (double* Aptr = &smarrayrt[0])
            fileapi.ReadFile(FLX2r, Aptr, (uint)(8 * (LNE + 1)), ref QD, IntPtr.Zero);
        fileapi.SetFilePointer(FLX2r, 0, IntPtr.Zero, fileapi.MoveMethod.FILE_CURRENT);
        fixed(double* Aptr = &smlinkrt [0])
            fileapi.ReadFile(FLX2r, Aptr, (uint)(8 * (LnkSize + 2)), ref QD, IntPtr.Zero);
        fixed (double* aptrs = &Drightr[0])
            fileapi.ReadFile(FLX2r, aptrs, (uint)(8 * (Dsize + 1)), ref QD, IntPtr.Zero);
        fileapi.CloseHandle(FLX2r);
        // Each mismatch stores its position within its own array, the registry-folder value in
        // eski and the working-directory value in yeni.
        List<int> kontrolcount = new List<int>();
        List<double> eski = new List<double>();
        List<double> yeni = new List<double>();
        for (int k = 0; k < smarrayrt.Length; k++)
        {
            // Pairs where both values are below 1e-10 in magnitude are skipped as zero.
            if ((Math.Abs(smarrayrt[k])<1e-10) && (Math.Abs(smarray[k]) < 1e-10))
                continue;
          
            // The difference is taken relative to the working-directory value: 1.0 against 1.02
            // gives 0.02 and is recorded. A zero denominator with a nonzero partner yields
            // infinity, which is also recorded.
            if (Math.Abs((smarrayrt[k] - smarray[k]) / smarray[k]) > 0.01)
            {
                kontrolcount.Add(k);
                eski.Add(smarrayrt[k]);
                yeni.Add(smarray[k]);
            }
        }
        for (int k = 0; k < smlinkrt.Length ; k++)
        {
            if ((Math.Abs(smlinkrt[k]) < 1e-10) && (Math.Abs(smlink[k]) < 1e-10))
                continue;
             

            if (Math.Abs((smlinkrt[k] - smlink[k]) / smlink[k]) > 0.01)
            {
                kontrolcount.Add(k);
                eski.Add(smlinkrt[k]);
                yeni.Add(smlink[k]);
            }
        }
        for (int k = 0; k < Drightr.Length; k++)
        {
            if ((Math.Abs(Drightr[k]) < 1e-10) && (Math.Abs(Dright[k]) < 1e-10))
                continue;
            


            if (Math.Abs((Drightr[k] - Dright[k]) / Dright[k]) > 0.01)
            {
                kontrolcount.Add(k);
                eski.Add(Drightr[k]);
                yeni.Add(Dright[k]);
            }
        }
     
       

    }
}

}
