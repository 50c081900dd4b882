/*
 * Reads a matrix stored as variable-length columns, plus several load cases, from a binary file.
 * Eliminates below each nonzero diagonal, back-substitutes every load case, and writes the results
 * in the load layout it read. SolveFeainner splits matrix and loads into pinned per-column and
 * per-row arrays, runs elimination with Parallel.For, frees the pins, then solves each load case
 * in parallel. Progress text goes to a window handle taken from the file header. controlfiles
 * compares two result files and depends on Dsize set by an earlier SolveFeainner run on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using static norrilor.fileapi;

namespace norrilor
{
    public unsafe class CondensationSolve
    {
        /// <summary>
        /// Used with message 12 (WM_SETTEXT) and a pointer to a new ANSI string holding the text to
        /// show.
        /// </summary>
        [DllImport("User32.dll")]
        static extern int SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);
        public void mesajyolla(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
        {
            SendMessage(hWnd, Msg, wParam, lParam);
        }
        public void SolveFea()

        {
            
                SolveFeainner();                  
        }

        /// <summary>
        /// Column k (1..MK) gets array[LD[k] .. LD[k+1]-1] at indices 1 onward, with index 0
        /// unused; it is pinned and its pointer stored in pointerarray[k]. Example: LD[1]=1,
        /// LD[2]=4 gives column 1 of length 4 holding array[1..3]. The last slot takes the rest of
        /// array from LD[MK+1] and is not pinned, so its pointer stays null, as does slot 0.
        /// </summary>
        void createpointerandarray(double[] array, int[] LD, out GCHandle[] handles, out double*[] pointerarray, out double[][] splitarrays)
        {
            splitarrays = new double[LD.Length][];

            handles = new GCHandle[splitarrays.Length - 1];
            pointerarray = new double*[splitarrays.Length];
            for (int k = 1; k < LD.Length-1; k++)
            {
                var current = LD[k + 1] - LD[k] + 1;
                splitarrays[k] = new double[current];
                Array.Copy(array, LD[k], splitarrays[k], 1, current - 1);
                handles[k - 1] = GCHandle.Alloc(splitarrays[k], GCHandleType.Pinned);
                pointerarray[k] = (double*)handles[k - 1].AddrOfPinnedObject().ToPointer();
            }
            var valuescurrent = array.Length - LD[LD.Length - 1];
            splitarrays[splitarrays.Length - 1] = new double[valuescurrent];
            Array.Copy(array, LD[LD.Length - 1], splitarrays[splitarrays.Length - 1], 1, valuescurrent - 1);
        }
        /// <summary>
        /// Column k (1 to LD.Length-1) takes array[LD[k-1]+1 .. LD[k]] at indices 1 onward, and
        /// every built column is pinned. Example: LD[0]=0, LD[1]=3 gives length 4 holding
        /// array[1..3].
        /// </summary>
        void createpointerandarraysondan(double[] array, int[] LD, out GCHandle[] handles, out double*[] pointerarray, out double[][] splitarrays)
        {
            splitarrays = new double[LD.Length][];

            handles = new GCHandle[splitarrays.Length - 1];
            pointerarray = new double*[splitarrays.Length];
            for (int k = 1; k < LD.Length; k++)
            {
                var current = LD[k] + 1 - LD[k-1]  ;
                splitarrays[k] = new double[current];
                Array.Copy(array, LD[k-1]+1 , splitarrays[k], 1, current - 1);
                handles[k - 1] = GCHandle.Alloc(splitarrays[k], GCHandleType.Pinned);
                pointerarray[k] = (double*)handles[k - 1].AddrOfPinnedObject().ToPointer();
            }          
        }



        /// <summary>
        /// Set by SolveFeainner; controlfiles reads Dsize, so it must run after SolveFeainner on
        /// this instance.
        /// </summary>
        int LNE;
        int Dsize;
        IntPtr progresintptr;
        unsafe void SolveFeainner()
        {
            uint enk = 0;


            int RunRatio = 0;
             // The folder comes from the per-user registry value PATH. SMfea.MAT is read from it
             // and SMfea1.MAT is written to it.
             var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(@"SOFTWARE\VB and VBA Program Settings\STA4-CAD V14.0\Settings", false);
                var path = key.GetValue("PATH");




                SafeFileHandle handle = CreateFile(path + @"\SMfea.MAT", DesiredAccess.GENERIC_READ, ShareMode.FILE_SHARE_READ | ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, CreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
                SetFilePointer(handle, 0, IntPtr.Zero, MoveMethod.FILE_BEGIN);
                int phanwnd;
                // Header order is fixed: window handle, MK (column count), LNE (matrix value
                // count), n (load case count), each a 4-byte int.
                ReadFile(handle, &phanwnd, 4, ref enk, IntPtr.Zero);
            SetFilePointer(handle, 0, IntPtr.Zero, MoveMethod.FILE_CURRENT);
                int LNE;
                int n;
                int MK;

                int MKread;
                ReadFile(handle, &MKread, 4, ref enk, IntPtr.Zero);
                MK = MKread;
                ReadFile(handle, &LNE, 4, ref enk, IntPtr.Zero);
                ReadFile(handle, &n, 4, ref enk, IntPtr.Zero);

                this.LNE = LNE;
                int NCOMBINE = n;
                // Dsize allows NCOMBINE values for each of MK+1 rows, but only rows 1..MK are
                // split out below. Example: MK 4 and NCOMBINE 3 give Dsize 15, with loads at
                // DLOAD[1..12].
                Dsize = NCOMBINE * (MK + 1);
                progresintptr = new IntPtr(phanwnd);
                // The file also holds the unused leading element, so each read fills the whole
                // array including index 0.
                double[] Dmemory = new double[LNE+1];
                double[] DLOAD = new double[Dsize+1];
                int[] LD = new int[MK + 2];
                fixed (int* p2 = &LD[0])
                {
                    ReadFile(handle, p2, (uint)(4 * (MK + 2)), ref enk, IntPtr.Zero);
                }

                fixed (double* p2 = &Dmemory[0])
                {
                    ReadFile(handle, p2, (uint)(8 * (LNE+1)), ref enk, IntPtr.Zero);
                }

                fixed (double* p2 = &DLOAD[0])
                {
                    ReadFile(handle, p2, (uint)(8 * (Dsize+1)), ref enk, IntPtr.Zero);
                }

                CloseHandle(handle);


                
                GCHandle[] handles;
                double*[] pointerarray;
                double[][] smarray;

                createpointerandarray(Dmemory, LD, out handles, out pointerarray, out smarray);

                double[][] loadarray = new double[MK + 1][];
                System.Runtime.InteropServices.GCHandle[] loadhandles = new GCHandle[loadarray.Length];
                double*[] pointerarrayloads = new double*[loadarray.Length];
                var current1 = 1;
                // Row ii holds DLOAD[1+(ii-1)*NCOMBINE .. ii*NCOMBINE] at indices 1..NCOMBINE,
                // with index 0 left zero. Each row is pinned so islem can work through raw
                // pointers.
                for (int ii = 1; ii < loadarray.Length; ii++)
                {
                    loadarray[ii] = new double[NCOMBINE+1];
                    Array.Copy(DLOAD, current1, loadarray[ii], 1, loadarray[ii].Length-1);
                    current1 += NCOMBINE;
                    loadhandles[ii - 1] = GCHandle.Alloc(loadarray[ii], GCHandleType.Pinned);
                    pointerarrayloads[ii] = (double*)loadhandles[ii - 1].AddrOfPinnedObject().ToPointer();
                }


                for (int kk = 2; kk <= MK+1; kk++)
                {
                    int KK = kk - 1;

                    

                   // Example: MK 200 at kk 2 gives 1. A message is posted only when the integer
                   // value changes, without waiting for the window.
                   if (RunRatio != 100 * (kk) / MK)
                    {
                        RunRatio = 100 * (kk) / MK;

                        Task.Run(() => mesajyolla(progresintptr, 12, IntPtr.Zero, Marshal.StringToHGlobalAnsi(RunRatio.ToString())));

                    }
                    double* adres = pointerarray[KK];

                    // adres[1] is the diagonal of column KK. A zero diagonal skips elimination for
                    // this column, and back substitution later sets that unknown to 0.
                    if (adres[1] != 0)
                    {
                        
                        var currentarray = smarray[KK];
                        var currentlength = currentarray.Length;

                        int[] aktifnonzeros = new int[currentlength-1] ;
                        int nonzerocount = 0;
                        // Offsets from 2 upward with nonzero entries are collected, so the
                        // parallel loop visits only couplings that change something.
                        for (int ik = 2; ik < currentlength; ik++)
                        {
                            if (adres[ik] != 0)
                            {
                                aktifnonzeros[nonzerocount] = ik;
                                nonzerocount++;
                            }


                        }

                        if (nonzerocount >= 1)
                        {
                            // Entry i of column KK couples it with column KK+i-1. Each iteration
                            // writes a different target column and a different load row, so writes
                            // never overlap; column KK and load row KK are only read.
                            Parallel.For(0, nonzerocount, (ik) =>
                            {
                                var i = aktifnonzeros[ik];
                                double carpan = currentarray[i] / adres[1];
                             
                                // Example: KK 5, column length 6, i 3. Target column 7, from index
                                // 1, loses carpan times column 5 entries 3..5, capped at the
                                // target's length minus one.
                                var maxlength2 = Math.Min(smarray[i + KK -1].Length-1, currentlength - i);

                                islem(pointerarray[i + KK - 1] + 1, adres + i, carpan, maxlength2);
                              
                                // The whole load row KK, NCOMBINE+1 entries, is scaled by the same
                                // multiplier; its index 0 is zero, so index 0 of the target is
                                // unchanged.
                                islem(pointerarrayloads[i + KK - 1], pointerarrayloads[KK], carpan, NCOMBINE + 1);

                            });
                        }
                    }

                }

                // Only the first MK handles of each array were allocated (columns and load rows
                // 1..MK).
                for (int ii = 0; ii < MK; ii++)
                {
                    handles[ii].Free();
                    loadhandles[ii].Free();
                }


                var loadsvertical = new double[NCOMBINE +1][];
                for (int ii = 0; ii < loadsvertical.Length; ii++)
                {
                    loadsvertical[ii] = new double[MK+1];

                }
                // Transposes the loads into one array per load case, negating each value; load
                // case 0 collects the zero entries at index 0.
                for (int jj = 1; jj < loadarray.Length; jj++)
                {

                    for (int ii = 0; ii < loadarray[jj].Length; ii++)
                    {
                        loadsvertical[ii][jj] = -loadarray[jj][ii];
                    }
                }

                Parallel.For(0, NCOMBINE, (k) =>
                   {

                       var currentload = loadsvertical[k + 1];
                       // Solves from the last unknown upward. reduced sums column j entries from 2
                       // times already solved unknowns from j+1, limited by both the column length
                       // and MK. Example: MK 10, j 8, column length 6 gives min(4, 2) = 2 terms.
                       for (int j = MK; j > 0; j--)
                       {

                           var min = Math.Min(smarray[j].Length - 2, MK - j);
                           var reduced = dotnormal(smarray[j], currentload, 2, j+1, min);
                            // A zero diagonal was skipped during elimination, so its unknown is
                            // set to 0 instead of dividing.
                            if (smarray[j][1] == 0)
                            {
                                currentload[j] = 0;
                            }
                            else
                            {
                                currentload[j] = (currentload[j] - reduced) / smarray[j][1];
                            }
                        }
                   
                   }


                   );
                // Writes solutions back into the row layout read from the file. Example: NCOMBINE
                // 3, unknown jk 2, case ik 1 goes to DLOAD[4]. Because the loads were negated
                // first, the stored values are the negatives of the solution for the loads as
                // read.
                for (int ik = 1; ik < loadsvertical.Length; ik++)
                {
                    
                    for (int jk = 1; jk < loadsvertical[ik].Length; jk++)
                    {                       
                        DLOAD[1+ (jk - 1) * NCOMBINE + ik - 1] = loadsvertical[ik][jk];
                    }

                }



            


            string tmppathins = path +@"\SMfea1.MAT";
            // The previous output is deleted first, so the new file holds only this run's Dsize+1
            // doubles.
            if (File.Exists(tmppathins))
            {
                File.Delete(tmppathins);
            }
            SafeFileHandle handle01 = CreateFile(tmppathins, DesiredAccess.GENERIC_WRITE, ShareMode.FILE_SHARE_READ | ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, CreationDisposition.OPEN_ALWAYS, 0, IntPtr.Zero);
            SetFilePointer(handle01, 0, IntPtr.Zero, MoveMethod.FILE_BEGIN);
            fixed (double* p2 = &DLOAD[0])
            {
                WriteFile(handle01, (p2), (uint)(8 * (Dsize+1)), ref enk, IntPtr.Zero);
            }
            fileapi.CloseHandle(handle01);
            // Sent synchronously after the output file is closed, unlike the percentage messages
            // posted through Task.Run.
            mesajyolla(progresintptr, 12, IntPtr.Zero, Marshal.StringToHGlobalAnsi("200"));

        }


        /// <summary>
        /// Computes abase[j] -= bbase[j] * scale for j below length, one Vector&lt;double&gt; block
        /// at a time, then finishes with a scalar tail. Example: length 10 with four lanes runs
        /// blocks at 0 and 4, then handles 8 and 9 singly. Both pointers need length valid
        /// elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void islem(double* abase, double* bbase, double scale, int length)
        {

            int count = Vector<double>.Count;
            int j = 0;
            int index2 = length - count;
            Vector<double> scal = new Vector<double>(scale);
            while (j <= index2)
            {

                Vector<double> bb = Unsafe.Read<Vector<double>>(bbase+j);
                Vector<double> aa = Unsafe.Read<Vector<double>>(abase+j);
                var newresult = aa - bb * scal;
                Unsafe.Write(abase+j, newresult);

                j += count;
            }
            for (; j < length; j++)
            {
                abase[j] = abase[j] - bbase[j] * scale;

            }
        }

        /// <summary>
        /// Scalar form, with separate start offsets into each array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void islemnormal(double[] abase, double[] bbase, int ofsset1, int ofset2, double scale, int length)
        {


            for (int j = 0; j < length; j++)
            {
                abase[j + ofsset1] = abase[j + ofsset1] - bbase[j + ofset2] * scale;
            }
        }
        /// <summary>
        /// Sums abase[o1+j]*bbase[o2+j] over length terms; gives 0 when length is 0 or less.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double dotnormal(double[] abase, double[] bbase, int ofsset1, int ofset2, int length)
        {


            double toplam = 0;
            for (int j = 0; j < length; j++)
            {
                toplam += abase[j + ofsset1]* bbase[j + ofset2];
            }
            return toplam;
        }

        /// <summary>
        /// Array form of islem with offsets; the Vector constructor reads one block of elements
        /// from each offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void islemnormal2(double[] abase, double[] bbase, int ofsset1, int ofset2, double scale, int length)
        {

            int count = Vector<double>.Count;
            int j = 0;
            int index2 = length - count;
            Vector<double> scal = new Vector<double>(scale);
            while (j <= index2)
            {

                Vector<double> bb = new Vector<double>(bbase, j + ofset2);
                Vector<double> aa = new Vector<double>(abase, j + ofsset1);
                var newresult = aa - bb * scal;
                (newresult).CopyTo(abase, j + ofsset1);
                j += count;
            }
            for (; j < length; j++)
            {
                abase[j + ofsset1] = abase[j + ofsset1] - bbase[j + ofset2] * scale;

            }
        }


        /// <summary>
        /// Reads Dsize+1 doubles from SMfea1.MAT in the current directory and from the registry
        /// folder, then lists the entries that differ.
        /// </summary>
        public unsafe void controlfiles()
        {

            uint enk = 0;

          

                var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(@"SOFTWARE\VB and VBA Program Settings\STA4-CAD V14.0\Settings", false);
                var path = key.GetValue("PATH");




                
              


                SafeFileHandle handle01 = CreateFile("SMfea1.MAT", DesiredAccess.GENERIC_READ, ShareMode.FILE_SHARE_WRITE | ShareMode.FILE_SHARE_READ, IntPtr.Zero, CreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
                SetFilePointer(handle01, 0, IntPtr.Zero, MoveMethod.FILE_BEGIN);
                double[] dataxpost = new double[Dsize + 1];
                fixed (double* p2 = &dataxpost[0])
                {
                    ReadFile(handle01, p2, (uint)(8 * (Dsize+1)), ref enk, IntPtr.Zero);
                }

                SafeFileHandle handlebefore = CreateFile(path + @"\SMfea1.MAT", DesiredAccess.GENERIC_READ, ShareMode.FILE_SHARE_READ | ShareMode.FILE_SHARE_WRITE, IntPtr.Zero, CreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
                SetFilePointer(handlebefore, 0, IntPtr.Zero, MoveMethod.FILE_BEGIN);
                double[] dataxprior = new double[Dsize + 1];
                fixed (double* p2 = &dataxprior[0])
                {
                    ReadFile(handlebefore, p2, (uint)(8 * (Dsize+1)), ref enk, IntPtr.Zero);
                }




                List<int> differentindexes = new List<int>();

                List<double> sub1 = new List<double>();
                List<double> sub2 = new List<double>();



                for (int i = 0; i < dataxprior.Length; i++)
                {
                    // Entries below 1e-8 in both files are skipped. Otherwise an entry is listed
                    // when its change relative to the current-directory value exceeds 1 percent.
                    // Example: 1.0 against 1.02 gives 0.02/1.02 ≈ 0.0196, which is listed.
                    if (Math.Abs(dataxprior[i]) < 0.00000001 && Math.Abs(dataxpost[i]) < 0.00000001) continue;
                    if (Math.Abs((dataxprior[i] - dataxpost[i]) / (dataxpost[i])) > 0.01)
                    {
                        differentindexes.Add(i);
                        sub1.Add(dataxprior[i]);
                        sub2.Add(dataxpost[i]);
                    }
                }
                var total = differentindexes.Count;

        }


    }
}
