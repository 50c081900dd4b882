/*
 * Pointer and array forms of the scaled subtraction a -= b * scale. islem walks both pointers
 * forward one Vector<double> block at a time, then finishes the remainder one element at a time.
 * islemnormal makes the same update with plain indexing and separate start offsets.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Numerics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace norrilor
{
    public static class avxhelper
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void islem(double* abasee, double* bbasee,double scale,int length)
        {
            double* abase = abasee;
            double* bbase = bbasee;
            int count = Vector<double>.Count;
            int j = 0;
            int index2 = length - count;
            Vector<double> scal = new Vector<double>(scale);
            // Example: length 6 with four lanes does one block for elements 0..3, then elements 4
            // and 5 in the scalar loop.
            while (j <= index2)
            {
                Vector<double> aa = Unsafe.Read<Vector<double>>(abase);
                Vector<double> bb = Unsafe.Read<Vector<double>>(bbase);
                var newresult = aa - bb * scal;
                Unsafe.Write(abase, newresult);
                abase += count;
                bbase += count;
                j += count;
            }
            for (; j < length; j++)
            {
                *abase = *abase - *bbase * scale;
                abase++;
                bbase++;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void islemnormal(double[] abase, double[] bbase, int ofsset1,int ofset2 ,double scale, int length)
        {


            for (int j = 0; j < length; j++)            
            {
                abase[j+ofsset1] = abase[j + ofsset1] - bbase[j+ofset2] * scale;                                            
            }
        }

    }
}
