/*
 * Checks the plane and volume conversions, the normalisations and the resizes of flat arrays and
 * vectors by running them on small inputs and comparing every element. Most conversion cases start
 * from the six values in V and expect either V again or S, the same values stretched from 10..112
 * onto 0..255. Results are read through their pix or p pointers and compared as doubles, and Eq
 * first checks the sizes each conversion gave its output. Outputs start zero-initialised, so each
 * conversion has to size its own result.
 */
using System;
using Xunit;
using static Module1;

public unsafe class ConversionTests
{
    /// <summary>
    /// V spans 10 to 112, a range of 102, so stretching subtracts 10 and multiplies by 255 / 102 =
    /// 2.5: 11 gives 2.5, kept as 2, and 60 gives 125; S lists all six results.
    /// </summary>
    static readonly double[] V = { 10, 11, 112, 50, 60, 30 };
    static readonly double[] S = { 0, 2, 255, 100, 125, 50 };

    static T[] Read<T>(T* p, int n) where T : unmanaged
    {
        var v = new T[n];
        for (int i = 0; i < n; i++) v[i] = p[i];
        return v;
    }

    // 2D results are 2 wide and 3 high, 3D results 2 x 1 x 3.
    static void Eq<T>(double[] want, T* p, int nx, int ny, int nz = 0) where T : unmanaged
    {
        // nz 0 marks a 2D result, which must come out 2 by 3; a 3D result must be 2 by 1 by 3.
        Assert.Equal(nz == 0 ? (2, 3, 0) : (2, 1, 3), (nx, ny, nz));
        Assert.Equal(want, Array.ConvertAll(Read(p, want.Length), x => Convert.ToDouble(x)));
    }

    [Fact]
    public void TwoDConversionsCopyOrStretchPixels()
    {
        F2UC a = TestData.Bytes(2, 3, 10, 11, 112, 50, 60, 30);
        F2I i = default, i2 = default, i3 = default;
        F2F f = default, f2 = default, f3 = default;
        F2D d = default, d2 = default, d3 = default, re = default, im = default, mod = default;
        F2UC u1 = default, u2 = default, u3 = default;
        F2CX c = default, c2 = default;

        Assert.True(F2UCToF2I(&a, &i)); Eq(V, i.pix, i.nx, i.ny);
        Assert.True(F2ItoF2F(&i, &f)); Eq(V, f.pix, f.nx, f.ny);
        Assert.True(F2FtoF2D(&f, &d)); Eq(V, d.pix, d.nx, d.ny);
        Assert.True(F2DtoF2F(&d, &f2)); Eq(V, f2.pix, f2.nx, f2.ny);
        Assert.True(F2DtoF2I(&d, &i2)); Eq(V, i2.pix, i2.nx, i2.ny);
        Assert.True(F2FtoF2I(&f, &i3)); Eq(V, i3.pix, i3.nx, i3.ny);
        Assert.True(F2ItoF2D(&i, &d2)); Eq(V, d2.pix, d2.nx, d2.ny);
        Assert.True(F2UCToF2D(&a, &d3)); Eq(V, d3.pix, d3.nx, d3.ny);
        Assert.True(F2UCtoF2F(&a, &f3)); Eq(V, f3.pix, f3.nx, f3.ny);

        // The conversions down to bytes stretch instead of copying, so all three expect S.
        Assert.True(F2DtoF2UC(&d, &u1)); Eq(S, u1.pix, u1.nx, u1.ny);
        Assert.True(F2FtoF2UC(&f, &u2)); Eq(S, u2.pix, u2.nx, u2.ny);
        Assert.True(F2ItoF2UC(&i, &u3)); Eq(S, u3.pix, u3.nx, u3.ny);
        FD line = default;
        FUC bytes = default;
        Module1.Resize(&line, 6);
        for (int k = 0; k < 6; k++) line.pix[k] = V[k];
        // The one-dimensional form stretches the same six values the same way.
        Assert.True(FDtoFUC(&line, &bytes));
        Assert.Equal(6, bytes.nx);
        Assert.Equal(S, Array.ConvertAll(Read(bytes.pix, 6), x => (double)x));

        Assert.True(F2UCToF2CX(&a, &c));
        // Element 0 becomes 10 + 24i, whose modulus is sqrt(100 + 576) = 26; the other elements
        // keep a zero imaginary part, so their modulus is their real value.
        c.pix[0].im = 24;
        Assert.True(GetRe(&c, &re)); Eq(V, re.pix, re.nx, re.ny);
        Assert.True(GetIm(&c, &im)); Eq(new double[] { 24, 0, 0, 0, 0, 0 }, im.pix, im.nx, im.ny);
        Assert.True(GetMod(&c, &mod)); Eq(new double[] { 26, 11, 112, 50, 60, 30 }, mod.pix, mod.nx, mod.ny);
        double min, max;
        // The minimum is 10, not the smallest modulus 11, so the range is taken over the real
        // parts.
        Assert.True(GetMinMaxCompX(&c, &min, &max));
        Assert.Equal((10.0, 112.0), (min, max));
        Assert.True(F2DToF2CX(&d, &c2));
        Assert.True(GetRe(&c2, &re)); Eq(V, re.pix, re.nx, re.ny);
        Assert.True(GetIm(&c2, &im)); Eq(new double[6], im.pix, im.nx, im.ny);

        // Each overload is called with null, so the code has to come from the pointer type alone:
        // 1xx for one-dimensional types, 2xx for planes.
        Assert.Equal(new[] { 100, 101, 102, 103, 200, 201, 202, 203, 204 }, new[] {
            GetFormat((FD*)null), GetFormat((FUC*)null), GetFormat((FI*)null), GetFormat((std.V1D_x64*)null),
            GetFormat((F2UC*)null), GetFormat((F2I*)null), GetFormat((F2F*)null), GetFormat((F2D*)null), GetFormat((F2CX*)null) });
    }

    [Fact]
    public void OutOfRangeValuesAreClampedAndCastsTruncate()
    {
        F2D d = TestData.Doubles(2, 2, 1e300, -1e300, -2.7, 2.7);
        F2I i = default, i2 = default;
        F2F f = default;

        // 1e300 and -1e300 clamp to the int limits, and -2.7 and 2.7 truncate towards zero to -2
        // and 2.
        Assert.True(F2DtoF2I(&d, &i));
        Assert.Equal(new[] { int.MaxValue, int.MinValue, -2, 2 }, Read(i.pix, 4));
        Assert.True(F2DtoF2F(&d, &f));
        Assert.Equal(new[] { float.MaxValue, float.MinValue, -2.7f, 2.7f }, Read(f.pix, 4));
        Assert.True(F2FtoF2I(&f, &i2));
        Assert.Equal(new[] { int.MaxValue, int.MinValue, -2, 2 }, Read(i2.pix, 4));
    }

    [Fact]
    public void MinMaxNormalisationWithEqualBoundsGivesZero()
    {
        F2UC I = TestData.Bytes(2, 2, 0, 9, 9, 255);
        F2UC R = default;
        // Four pixels and power 1 make a part 0.4 pixels, so a threshold of 3 lets 1.2 pixels
        // through. If 3 counts at both ends, as the expected zeros need, the lone 0 and the lone
        // 255 are skipped, both bounds land on 9, and a scale of 0 makes every pixel 0.
        Assert.True(MinMaxNormalisation(ref I, ref R, 1, 3));
        Assert.Equal(new byte[4], TestData.Values(R));
    }

    [Fact]
    public void ThreeDConversionsCopyOrStretchVoxels()
    {
        F3UC a = default;
        a.Resize(2, 1, 3);
        for (int k = 0; k < 6; k++) a[k] = (byte)V[k];
        F3I i = default, i2 = default, i3 = default;
        F3F f = default, f2 = default, f3 = default;
        F3D d = default, d2 = default, d3 = default, re = default, im = default, mod = default;
        F3UC u1 = default, u2 = default, u3 = default;
        F3CX c = default;

        Assert.True(F3UCToF3I(&a, &i)); Eq(V, i.pix, i.nx, i.ny, i.nz);
        Assert.True(F3UCtoF3F(&a, &f)); Eq(V, f.pix, f.nx, f.ny, f.nz);
        Assert.True(F3UCToF3D(&a, &d)); Eq(V, d.pix, d.nx, d.ny, d.nz);
        Assert.True(F3ItoF3F(&i, &f2)); Eq(V, f2.pix, f2.nx, f2.ny, f2.nz);
        Assert.True(F3ItoF3D(&i, &d2)); Eq(V, d2.pix, d2.nx, d2.ny, d2.nz);
        Assert.True(F3FtoF3I(&f, &i2)); Eq(V, i2.pix, i2.nx, i2.ny, i2.nz);
        Assert.True(F3FtoF3D(&f, &d3)); Eq(V, d3.pix, d3.nx, d3.ny, d3.nz);
        Assert.True(F3DtoF3I(&d, &i3)); Eq(V, i3.pix, i3.nx, i3.ny, i3.nz);
        Assert.True(F3DtoF3F(&d, &f3)); Eq(V, f3.pix, f3.nx, f3.ny, f3.nz);

        // As in 2D, only the conversions to bytes stretch, so these expect S.
        Assert.True(F3ItoF3UC(&i, &u1)); Eq(S, u1.pix, u1.nx, u1.ny, u1.nz);
        Assert.True(F3FtoF3UC(&f, &u2)); Eq(S, u2.pix, u2.nx, u2.ny, u2.nz);
        Assert.True(F3DtoF3UC(&d, &u3)); Eq(S, u3.pix, u3.nx, u3.ny, u3.nz);

        Assert.True(F3UCToF3CX(&a, &c));
        c.pix[0].im = 24;
        Assert.True(GetRe(&c, &re)); Eq(V, re.pix, re.nx, re.ny, re.nz);
        Assert.True(GetIm(&c, &im)); Eq(new double[] { 24, 0, 0, 0, 0, 0 }, im.pix, im.nx, im.ny, im.nz);
        Assert.True(GetMod(&c, &mod)); Eq(new double[] { 26, 11, 112, 50, 60, 30 }, mod.pix, mod.nx, mod.ny, mod.nz);
        double min, max;
        Assert.True(GetMinMaxCompX(&c, &min, &max));
        Assert.Equal((10.0, 112.0), (min, max));

        // Volume codes follow the same scheme with 3xx.
        Assert.Equal(new[] { 300, 301, 302, 303, 304 }, new[] {
            GetFormat((F3UC*)null), GetFormat((F3I*)null), GetFormat((F3F*)null), GetFormat((F3D*)null), GetFormat((F3CX*)null) });
    }

    [Fact]
    public void ThreeDToIntKeepsNegatives()
    {
        F3F f = default;
        F3D d = default;
        F3I fi = default, di = default;
        f.Resize(2, 1, 1);
        f[0] = -5f; f[1] = 7.9f;
        Assert.True(F3FtoF3D(&f, &d));
        d.pix[0] = -1.9;
        Assert.True(F3FtoF3I(&f, &fi));
        // -1.9 gives -1 and 7.9 gives 7, so the casts truncate towards zero rather than flooring.
        Assert.True(F3DtoF3I(&d, &di));
        Assert.Equal(new[] { -5, 7 }, Read(fi.pix, 2));
        Assert.Equal(new[] { -1, 7 }, Read(di.pix, 2));
    }

    [Fact]
    public void AllNegativeInputsKeepTheirOwnMaximum()
    {
        F3F f = default;
        F3UC u = default;
        f.Resize(1, 1, 3);
        f[0] = -8; f[1] = -4; f[2] = -6;
        // The range is -8..-4, a width of 4: -8 maps to 0, -4 to 255 and -6 to 2 * 63.75 = 127.5,
        // kept as 127.
        Assert.True(F3FtoF3UC(&f, &u));
        Assert.Equal(new byte[] { 0, 255, 127 }, Read(u.pix, 3));

        F2D n = TestData.Doubles(3, 1, -4, -3, -2);
        // (x + 4) / 2 maps -4, -3, -2 to 0, 0.5, 1.
        Assert.True(NormEntre0et1(&n));
        Assert.Equal(new[] { 0, 0.5, 1 }, TestData.Values(n));
        F2D same = TestData.Doubles(2, 1, -3, -3);
        // Equal values leave no range to divide by, so the call returns false.
        Assert.False(NormEntre0et1(&same));

        F2D re = TestData.Doubles(2, 1, -5, -1);
        F2CX c = default;
        F3CX c3 = default;
        F3UC a = default;
        a.Resize(2, 1, 1);
        Assert.True(F2DToF2CX(&re, &c));
        Assert.True(F3UCToF3CX(&a, &c3));
        c3.pix[0].re = -5; c3.pix[1].re = -1;
        double min, max, min3, max3;
        Assert.True(GetMinMaxCompX(&c, &min, &max));
        Assert.True(GetMinMaxCompX(&c3, &min3, &max3));
        Assert.Equal((-5.0, -1.0, -5.0, -1.0), (min, max, min3, max3));
    }

    [Fact]
    public void NormalisationRescalesAndCentres()
    {
        F2D n = TestData.Doubles(2, 2, 2, 4, 6, 10);
        // The range 2..10 is 8 wide, so (x - 2) / 8 gives 0, 0.25, 0.5, 1.
        Assert.True(NormEntre0et1(&n));
        Assert.Equal(new[] { 0, 0.25, 0.5, 1 }, TestData.Values(n));

        F2D m = TestData.Doubles(2, 2, 1, 2, 3, 6);
        // The mean of 1, 2, 3, 6 is 3, and it is subtracted from each pixel.
        Assert.True(CorrMoy(&m));
        Assert.Equal(new double[] { -2, -1, 0, 3 }, TestData.Values(m));
    }

    [Fact]
    public void NormalisationRefusesConstantOrEmptyImages()
    {
        F2D n = TestData.Doubles(2, 1, 5, 5);
        Assert.False(NormEntre0et1(&n));
        // The refused call leaves the pixels as they were.
        Assert.Equal(new double[] { 5, 5 }, TestData.Values(n));
        F2D empty = default;
        // An empty plane has no mean, so the call returns false.
        Assert.False(CorrMoy(&empty));
    }

    [Theory]
    [InlineData(3, 6, 150000, 150000, new byte[] { 0, 0, 45, 105, 165, 195, 255, 255 })]
    [InlineData(4, 1, 2, 2, new byte[] { 0, 0, 45, 105, 165, 195, 255, 255 })]
    [InlineData(5, 1, 2, 0, new byte[] { 0, 0, 22, 52, 82, 97, 127, 255 })]
    public void MinMaxNormalisationClipsThresholdPixels(int args, int power, int low, int high, byte[] want)
    {
        // Eight pixels and power 1 make a part 0.8 pixels, so a threshold of 2 allows 1.6 and only
        // the lone end pixel is skipped. With both thresholds 2 the bounds are 85 and 170, a scale
        // of 3, so 100 maps to 45 and 255 clamps to 255. A high threshold of 0 keeps 255 as the
        // top bound, so the scale is 255 / 170 = 1.5 and 100 maps to 22.5, kept as 22.
        F2UC I = TestData.Bytes(4, 2, 0, 85, 100, 120, 140, 150, 170, 255);
        F2UC R = default;
        bool ok = args == 3 ? MinMaxNormalisation(ref I, ref R, low)
                : args == 4 ? MinMaxNormalisation(ref I, ref R, power, low)
                : MinMaxNormalisation(ref I, ref R, power, low, high);
        Assert.True(ok);
        Assert.Equal((4, 2), (R.nx, R.ny));
        Assert.Equal(want, TestData.Values(R));
    }

    [Fact]
    public void FlatResizeSetsDimensions()
    {
        FUC b = default; FI t = default; FF u = default;
        Module1.Resize(&b, 2); Module1.Resize(&t, 3); Module1.Resize(&u, 4);
        Assert.Equal((2, 3, 4), (b.nx, t.nx, u.nx));
        F2UC a = default;
        a.Resize(2, 3);
        // The second Resize replaces both the first block and both sizes.
        a.Resize(5, 4);
        Assert.Equal((5, 4), (a.nx, a.ny));
        F3D v = default;
        Module1.Resize(&v, 2, 3, 4);
        Assert.Equal((2, 3, 4), (v.nx, v.ny, v.nz));
    }

    [Fact]
    public void VectorResizeKeepsOldElementsAndZeroesNewOnes()
    {
        std.V1D a = default;
        Module1.Resize(&a, 2);
        a.p[0] = 1.5; a.p[1] = -2;
        // Growing from 2 to 4 keeps 1.5 and -2 and zeroes the two new elements.
        Module1.Resize(&a, 4);
        Assert.Equal(4, GetW(&a));
        Assert.Equal(new[] { 1.5, -2, 0, 0 }, Read(a.p, 4));

        std.V1I_x64 b = default;
        Module1.Resize(&b, 1);
        b.p[0] = 7;
        // The x64 vector behaves the same with its ulong count.
        Module1.Resize(&b, 3);
        Assert.Equal(3, GetW(&b));
        Assert.Equal(new[] { 7, 0, 0 }, Read(b.p, 3));
    }

    /// <summary>
    /// Resize(&amp;v, 3, 2) must give 2 rows of 3 elements each, read back as row 1's own count.
    /// </summary>
    [Fact]
    public void VectorResizeGivesDimensionsBack()
    {
        { std.V2F v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2D v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2I v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2UC v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2UI v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2F_x64 v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2D_x64 v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2I_x64 v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2UC_x64 v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        { std.V2UI_x64 v = default; Module1.Resize(&v, 3, 2); Assert.Equal((3, 2, 3ul), (GetW(&v), GetH(&v), v.p[1].n)); }
        // For width 3, height 2 and depth 4 the outer vector holds 4 slices, slice 3 holds 2 rows,
        // and its row 1 holds 3 elements.
        var d3 = (3, 2, 4, 2ul, 3ul);
        { std.V3UC v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3I v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3UI v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3D v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3F v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3UC_x64 v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3I_x64 v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3UI_x64 v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3D_x64 v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
        { std.V3F_x64 v = default; Module1.Resize(&v, 3, 2, 4); Assert.Equal(d3, (GetW(&v), GetH(&v), GetZ(&v), v.p[3].n, v.p[3].p[1].n)); }
    }
}
