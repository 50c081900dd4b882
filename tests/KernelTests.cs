/*
 * Checks the scale-and-subtract and dot kernels of Condensation, CondensationSolve and avxhelper
 * against hand-worked results. It also checks Columndata's storage, reads, row elimination and
 * release once a column is dropped.
 */
using System;
using System.Runtime.CompilerServices;
using norrilor;
using Xunit;

public unsafe class KernelTests
{
    /// <summary>
    /// Element k holds k + 1, which keeps expected values easy to work by hand.
    /// </summary>
    static double[] Numbers(int count)
    {
        var numbers = new double[count];
        for (int k = 0; k < count; k++)
            numbers[k] = k + 1;
        return numbers;
    }

    /// <summary>
    /// Matches the pointer form of islem, so all three versions run through one loop.
    /// </summary>
    delegate void PointerKernel(double* abase, double* bbase, double scale, int length);

    [Fact]
    public void Islem_subtracts_scaled_b_over_the_vector_loop_and_the_tail()
    {
        // 7 is no multiple of Vector<double>.Count, so both loops run; the last element stays.
        foreach (PointerKernel islem in new PointerKernel[] { Condensation.islem, CondensationSolve.islem, avxhelper.islem })
        {
            // For k < 7, a[k] becomes (k + 1) - 0.5(k + 1); for example, a[6] = 3.5.
            double[] a = Numbers(8), b = Numbers(8);
            fixed (double* pa = a, pb = b)
                islem(pa, pb, 0.5, 7);
            Assert.Equal(new double[] { 0.5, 1, 1.5, 2, 2.5, 3, 3.5, 8 }, a);
        }
    }

    [Fact]
    public void Islemnormal_kernels_subtract_scaled_b_at_both_offsets()
    {
        var kernels = new Action<double[], double[], int, int, double, int>[]
        {
            Condensation.islemnormal, Condensation.islemnormal2,
            CondensationSolve.islemnormal, CondensationSolve.islemnormal2,
            avxhelper.islemnormal
        };
        foreach (var kernel in kernels)
        {
            double[] a = Numbers(9);
            // Offsets 1 and 2, scale 2 and length 7 give a[1] = 2 - 2 * b[2] = -4, while a[0] and
            // a[8] stay unchanged.
            kernel(a, Numbers(9), 1, 2, 2, 7);
            Assert.Equal(new double[] { 1, -4, -5, -6, -7, -8, -9, -10, 9 }, a);
        }
    }

    [Fact]
    public void Dotnormal_sums_products_at_both_offsets()
    {
        // Pairs a[2..4] = 3, 4, 5 with b[1..3] = 2, 3, 4, for a total of 38.
        Assert.Equal(3 * 2 + 4 * 3 + 5 * 4, CondensationSolve.dotnormal(Numbers(9), Numbers(9), 2, 1, 3));
    }

    static Columndata Column()
    {
        // Rows 3 to 9 hold 2, 4, ..., 14, and createdata runs only after every adddata call.
        var column = new Columndata(4);
        for (int row = 3; row <= 9; row++)
            column.adddata(row, 2 * (row - 2));
        column.createdata();
        return column;
    }

    /// <summary>
    /// NoInlining keeps the column out of the test's frame, so only the weak reference points to
    /// its values.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static WeakReference ValuesOfADroppedColumn() => new WeakReference(Column().datas);

    [Fact]
    public void Columndata_keeps_its_rows_operates_on_those_below_the_row_and_unpins_them_when_dropped()
    {
        Columndata column = Column(), other = Column();
        Assert.Equal(6, column.GetValue(5));

        // factor = value of row 4 (4); rows 5..9 lose r * 4, and the zero block of r is skipped.
        double[] r = { 1, 2, 0, 0, 1 };
        fixed (double* pr = r)
        {
            // Row 5 pairs with r[0]: 6 - 1 * 4 = 2, and row 6 gives 8 - 2 * 4 = 0. Rows 3 and 4
            // keep 2 and 4.
            column.operatenormal(pr, 4, r.Length);
            other.operate(pr, 4, r.Length);
        }
        foreach (var operated in new[] { column, other })
        {
            var values = new double[7];
            for (int row = 3; row <= 9; row++)
                values[row - 3] = operated.GetValue(row);
            Assert.Equal(new double[] { 2, 4, 2, 0, 10, 12, 10 }, values);
        }

        // A column with no added rows reads 0 for a row it never stored.
        var empty = new Columndata(5);
        empty.createdata();
        Assert.Equal(0, empty.GetValue(7));

        WeakReference dropped = ValuesOfADroppedColumn();
        // Collecting again after the finalizers run also frees what they released; IsAlive being
        // false shows that nothing keeps the dropped values reachable.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(dropped.IsAlive);
    }
}
