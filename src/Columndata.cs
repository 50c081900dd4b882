/*
 * Collects one column's values by row number, freezes them into a pinned array, then updates that
 * array in place through a raw pointer. Call adddata for every value first, then createdata once.
 * GetValue, operate and operatenormal index the frozen array as row minus the smallest row seen,
 * so values are expected in ascending row order with no gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace norrilor
{
    public class Columndata
    {
        public int column;
        public double[] datas;
        GCHandle handle;
        /// <summary>
        /// Set by createdata from the pinned handle. The finalizer frees the pin, so this pointer
        /// is valid only while the object lives.
        /// </summary>
        unsafe double* arraypointer;
        bool isemty;
        List<double> tut = new List<double>();
        int min = Int32.MaxValue;
        int max = Int32.MinValue;
        public Columndata(int column)
        {
            this.column = column;

        }
        ~Columndata()
        {
            if (handle.IsAllocated)
            {
                handle.Free();
            }
        }
        public void adddata(int row, double sayı)
        {

            if (row < min)
            {
                min = row;
            }
            if (row > max)
            {
                max = row;
            }
            // The row number only widens min and max; the value goes to the next list position.
            tut.Add(sayı);
        }
        public unsafe void createdata()
        {
            datas = tut.ToArray();
            tut = null;
            // Pinning keeps datas at a fixed address, so the pointer used by operate and
            // operatenormal stays valid.
            handle = GCHandle.Alloc(datas, GCHandleType.Pinned);
            arraypointer = (double*)handle.AddrOfPinnedObject().ToPointer();

            if (datas.Length == 0)
            {
                isemty = true;
            }


        }
        public double GetValue(int row)
        {

            if (isemty)
            {
                return 0;
            }
            return datas[row - min];
        }
     
        public unsafe void operate(double* r, int row, int rlength)
        {
            if (isemty)
            {
                return;
            }
            double* iv = (&arraypointer[row + 1 - min]);
            double factor = arraypointer[row - min];
            if (factor == 0)
            {
                return;
            }
            // Example: min 3, max 10, row 5 gives factor datas[2] and iv starting at datas[3].
            // With rlength 8, localmax is min(8, 5) = 5, so datas[3..7] each lose r[k] times the
            // factor.
            var localmax = Math.Min(rlength, (max - row));
            for (int k = 0; k < localmax; k++)
            {
                if (r[k] != 0)
                {
                    iv[k] = iv[k] - r[k] * factor;
                }
            }
        }
     
            

        public unsafe void operatenormal(double* r, int row, int rlength)
        {
            if (isemty)
            {
                return;
            }
            double factor = arraypointer[row - min];
            if (factor == 0)
            {
                return;
            }

            // Example: min 3, max 10, row 5 gives current 3 and maxleft 8. With four lanes, the
            // vector loop covers indices 3..6 and the scalar loop covers 7, reading r[0..4]. The
            // end is set by max, not by rlength.
            int current = row + 1 - min;
            int maxleft = max - min + 1;
            if(current> maxleft)
            {
                return;
            }
            int VectorCount = Vector<double>.Count;
            int i;
           
            Vector<double> Vecfactor = new Vector<double>(factor);

            for (i = current; i <= maxleft - VectorCount; i += VectorCount)
            {
                var v1 = Unsafe.Read<Vector<double>>(r + i - current);
                if (!Vector<double>.Zero.Equals(v1))
                {
                    var newresult = Unsafe.Read<Vector<double>>(arraypointer+i) - v1 * Vecfactor;
                    Unsafe.Write(arraypointer+i, newresult);
                }


            }
           for (; i < maxleft; i++)
            {
                if (r[i-current] != 0)
                {

                    arraypointer[i] = arraypointer[i] - r[i-current] * factor;

                }

            }

        }
    }
}
