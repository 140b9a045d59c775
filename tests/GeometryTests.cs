/*
 * Runs Module1's geometry, composition, colour and logarithmic routines on tiny images whose
 * pixels are numbered 1, 2, 3 and so on, so each expected array shows which source pixel landed
 * where. Expected arrays are read row by row with x fastest. Many outputs are pre-filled with
 * Fill. A value left at the fill marks a pixel the routine did not write, while a 0 marks one it
 * wrote as lying outside its source.
 */
using System.Linq;
using Xunit;

public unsafe class GeometryTests
{
    /// <summary>
    /// Pixel k, counted row by row from 0, holds k+1. The byte cast wraps past 255, so w*h must
    /// stay below 256 for values to stay distinct.
    /// </summary>
    static F2UC Seq(int w, int h) => TestData.Bytes(w, h, Enumerable.Range(1, w * h).Select(v => (byte)v).ToArray());

    static F2UC Fill(int w, int h, byte v) => TestData.Bytes(w, h, Enumerable.Repeat(v, w * h).ToArray());

    [Theory]
    [InlineData(1, 1, new byte[] { 5, 6, 8, 9 })]
    [InlineData(-1, 2, new byte[] { 0, 7, 0, 0 })]
    public void CropCopiesTheWindowAtTheOffsetAndZerosTheRest(int posX, int posY, byte[] expected)
    {
        // The 3x3 input reads 1 2 3 / 4 5 6 / 7 8 9. At (1,1) the window is 5 6 / 8 9. At (-1,2)
        // only (0,2) = 7 lies inside, and the other three positions become 0 instead of keeping
        // the fill 9.
        F2UC i = Seq(3, 3), o = Fill(2, 2, 9);
        Assert.True(Module1.Crop(&i, &o, posX, posY));
        Assert.Equal(expected, TestData.Values(o));
    }

    [Fact]
    public void MiseAEchelleStretchesInOverOut()
    {
        // With all window arguments zero, the whole 4x2 output is filled from the 2x2 input: each
        // pixel is repeated over two columns and rows are copied one to one.
        F2UC i = Seq(2, 2), o = default;
        o.Resize(4, 2);
        Assert.True(Module1.MiseAEchelle(&i, &o, 0, 0, 0, 0, 0, 0, 0, 0, 9));
        Assert.Equal(new byte[] { 1, 1, 2, 2, 3, 3, 4, 4 }, TestData.Values(o));
    }

    [Fact]
    public void MiseAEchelleNegativeSizesDivideInAndOnlyTheWindowIsWritten()
    {
        F2UC i = Seq(2, 2), o = Fill(3, 3, 7);
        // Sizes of -1 place the 2x2 input unscaled at (1,1), and the last argument 9 overwrites
        // every other pixel, so no fill 7 survives.
        Module1.MiseAEchelle(&i, &o, 1, 1, -1, -1, 0, 0, 0, 0, 9);
        Assert.Equal(new byte[] { 9, 9, 9, 9, 1, 2, 9, 3, 4 }, TestData.Values(o));

        o = Fill(3, 3, 7);
        // Sizes of -2 halve the input to one pixel, value 1, at (0,1). The 9s cover only columns
        // 0-1 of rows 1-2, which matches the bounds -5..2 and 1..99 clipped to the 3x3 output, so
        // row 0 and column 2 keep 7.
        Module1.MiseAEchelle(&i, &o, 0, 1, -2, -2, -5, 2, 1, 99, 9);
        Assert.Equal(new byte[] { 7, 7, 7, 1, 9, 7, 9, 9, 7 }, TestData.Values(o));
    }

    [Fact]
    public void MiseAEchelleWithoutInitKeepsPixelsOutsideTheImage()
    {
        F2UC i = Seq(2, 2), o = Fill(3, 2, 7);
        // The input placed at x = 1 covers columns 1-2, and column 0 keeps its fill 7 instead of
        // being cleared.
        Assert.True(Module1.MiseAEchelleWithoutInit(&i, &o, 1, 0, -1, -1, 0, -1, 0, -1));
        Assert.Equal(new byte[] { 7, 1, 2, 7, 3, 4 }, TestData.Values(o));
    }

    [Theory]
    [InlineData(4, 2, 4, 4, new byte[] { 0, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 0, 0, 0, 0 })]
    [InlineData(2, 4, 4, 4, new byte[] { 0, 1, 2, 0, 0, 3, 4, 0, 0, 5, 6, 0, 0, 7, 8, 0 })]
    [InlineData(2, 2, 4, 2, new byte[] { 1, 1, 2, 2, 3, 3, 4, 4 })]
    public void MiseAEchelleAspectRatioCentresTheLongerSideFit(int w, int h, int ow, int oh, byte[] expected)
    {
        // For 4x2 into 4x4 the width fits, the two rows land in rows 1-2, and rows 0 and 3 are
        // zeroed over the fill. The 2x4 case is the same turned on its side, using columns 1-2.
        // The square 2x2 into 4x2 fills the whole output, with each pixel doubled horizontally.
        F2UC i = Seq(w, h), o = Fill(ow, oh, 7);
        Assert.True(Module1.MiseAEchelleAspectRatio(&i, &o));
        Assert.Equal(expected, TestData.Values(o));
    }

    [Fact]
    public void MiseAEchelleScalesEachAxisOfAVolume()
    {
        F3UC i = default, o = default;
        i.Resize(2, 2, 2);
        o.Resize(1, 2, 4);
        // With x fastest, i(x,y,z) holds 1 + x + 2y + 4z.
        for (int k = 0; k < 8; k++) i[k] = (byte)(k + 1);
        Assert.True(Module1.MiseAEchelle(&i, &o));
        var got = new byte[8];
        for (int k = 0; k < 8; k++) got[k] = o[k];
        // Output index k is y = k % 2, z = k / 2. The expected values show x shrunk to column 0, y
        // copied and z doubled. For example, o[4] (y 0, z 2) reads i(0,0,1) = 5.
        Assert.Equal(new byte[] { 1, 3, 1, 3, 5, 7, 5, 7 }, got);
    }

    [Theory]
    [InlineData(4, 2, 1, 8, 4, 2, 0, 2, 3)]
    [InlineData(2, 4, 1, 4, 8, 2, 2, 0, 3)]
    [InlineData(2, 1, 4, 4, 2, 8, 2, 3, 0)]
    public void FacteurAspectRatioFitsTheLongestSideAndCentres(int nx, int ny, int nz, int wn, int hn, int depth, int x, int y, int zOffset)
    {
        F3UC i = default, o = default;
        i.Resize(nx, ny, nz);
        o.Resize(8, 8, 8);
        int W, H, Z, X, Y, ZZ;
        // The longest input side is scaled to 8 and the others by the same factor, then each axis
        // is centred. For 4x2x1 the factor is 2, giving 8x4x2 and offsets (8-8)/2 = 0, (8-4)/2 = 2
        // and (8-2)/2 = 3.
        Module1.FacteurAspectRatio(&i, &o, &W, &H, &Z, &X, &Y, &ZZ);
        Assert.Equal(new[] { wn, hn, depth, x, y, zOffset }, new[] { W, H, Z, X, Y, ZZ });
    }

    [Theory]
    [InlineData(0, 0, 0, 4, 4, 0, 4, 4, new byte[] { 1, 9, 3, 11 })]
    [InlineData(-2, 0, 2, 0, -2, 4, 2, 4, new byte[] { 0, 1, 0, 9 })]
    public void ExtractResamplesTheQuadrilateralAndZerosOutsideIn(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3, byte[] expected)
    {
        F2UC i = Seq(4, 4), o = default;
        o.Resize(2, 2);
        // Output x runs from corner 0 towards corner 1 and output y towards corner 2, in steps of
        // half an edge. In the first case corner 1 is (0,4), so o[1] reads input (0,2) = 9 and
        // o[2] reads (2,0) = 3, a transposed sample. In the second case (-2,0) and (-2,2) fall
        // left of the input and give 0.
        Assert.True(Module1.Extract(ref i, ref o, x0, y0, x1, y1, x2, y2, x3, y3));
        Assert.Equal(expected, TestData.Values(o));
    }

    [Fact]
    public void DuoAndCoteACotePutTheSecondImageRightOfTheFirst()
    {
        F2UC a = Seq(2, 2), b = TestData.Bytes(1, 2, 5, 6), r1 = default, r2 = default;
        r1.Resize(3, 2);
        r2.Resize(3, 2);
        // Both calls give the same 3x2 result: a fills columns 0-1 and b's single column goes to
        // column 2 on each row.
        Assert.True(Module1.Duo(&a, &b, &r1));
        Assert.True(Module1.CoteACote(&a, &b, &r2));
        Assert.Equal(new byte[] { 1, 2, 5, 3, 4, 6 }, TestData.Values(r1));
        Assert.Equal(new byte[] { 1, 2, 5, 3, 4, 6 }, TestData.Values(r2));
    }

    [Fact]
    public void QuatroTilesUnequalTiles()
    {
        F2UC p0 = Seq(2, 1), p1 = TestData.Bytes(3, 1, 3, 4, 5), p2 = TestData.Bytes(3, 2, 6, 7, 8, 9, 10, 11);
        F2UC p3 = TestData.Bytes(2, 2, 12, 13, 14, 15), r = default;
        r.Resize(5, 3);
        // Tiles go top-left, top-right, bottom-left, bottom-right, and the rows read 1 2 3 4 5 / 6
        // 7 8 12 13 / 9 10 11 14 15. So p2 starts below p0's single row and p3 starts below p1's.
        Assert.True(Module1.Quatro(ref p0, ref p1, ref p2, ref p3, ref r));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 12, 13, 9, 10, 11, 14, 15 }, TestData.Values(r));

        p0 = Seq(1, 1);
        p1 = TestData.Bytes(1, 2, 2, 3);
        p2 = TestData.Bytes(1, 2, 4, 5);
        p3 = TestData.Bytes(1, 1, 6);
        r.Resize(2, 3);
        // Here p1 is two rows tall, so p2 starts at row 1 beside p1's second row and p3 starts at
        // row 2. The rows read 1 2 / 4 3 / 5 6.
        Assert.True(Module1.Quatro(ref p0, ref p1, ref p2, ref p3, ref r));
        Assert.Equal(new byte[] { 1, 2, 4, 3, 5, 6 }, TestData.Values(r));
    }

    [Fact]
    public void CompositionsRejectMismatchedSizes()
    {
        F2UC a = Seq(1, 1), tall = Seq(1, 2), wide = Seq(2, 1), r21 = Fill(2, 1, 0), r31 = Fill(3, 1, 0), r22 = Fill(2, 2, 0);
        // In each rejected call one sum fails to match. Tiles of unequal height stand side by
        // side, or two 1x1 tiles, which need exactly 2x1, are given 2x2 or 3x1.
        Assert.False(Module1.Duo(&a, &tall, &r22));
        Assert.False(Module1.Duo(&a, &a, &r22));
        Assert.False(Module1.Duo(&a, &a, &r31));
        Assert.False(Module1.CoteACote(&a, &tall, &r22));
        Assert.False(Module1.CoteACote(&a, &a, &r22));
        Assert.False(Module1.CoteACote(&a, &a, &r31));
        // A wide bottom-left tile makes the bottom row 3 wide against 2, and a tall one makes the
        // left column 3 high against 2.
        Assert.False(Module1.Quatro(ref a, ref a, ref wide, ref a, ref r22));
        Assert.False(Module1.Quatro(ref a, ref a, ref tall, ref a, ref r22));
        Assert.False(Module1.Quatro(ref a, ref a, ref a, ref a, ref r31));
        Assert.False(Module1.Quatro(ref a, ref a, ref a, ref a, ref r21));
    }

    [Fact]
    public void MixWeighsTheSecondImageByOpacity()
    {
        F2UC a = TestData.Bytes(2, 1, 200, 100), b = TestData.Bytes(2, 1, 100, 200), r = default;
        // Opacity 25 weighs b by a quarter: 200·0.75 + 100·0.25 = 175 and 100·0.75 + 200·0.25 =
        // 125. r starts default, so the call sizes it.
        Assert.True(Module1.Mix(ref a, ref b, ref r, 25));
        Assert.Equal(new byte[] { 175, 125 }, TestData.Values(r));
    }

    [Fact]
    public void MixCopiesWhereOnlyOneImageCovers()
    {
        F2UC wide = TestData.Bytes(2, 1, 100, 50), tall = TestData.Bytes(1, 2, 200, 30), r = default;
        // The result spans the 2x2 union of both inputs. At (0,0), 100 and 200 mix to 150. (1,0)
        // and (0,1) copy their only covering pixel, and (1,1), covered by neither, is 0. At
        // opacity 50, swapping the inputs gives the same bytes.
        Assert.True(Module1.Mix(ref wide, ref tall, ref r, 50));
        Assert.Equal(new byte[] { 150, 50, 30, 0 }, TestData.Values(r));
        Assert.True(Module1.Mix(ref tall, ref wide, ref r, 50));
        Assert.Equal(new byte[] { 150, 50, 30, 0 }, TestData.Values(r));
    }

    [Theory]
    [InlineData(-1, false)]
    [InlineData(0, true)]
    [InlineData(100, true)]
    [InlineData(101, false)]
    public void MixAcceptsOnlyOpacity0To100(int opa, bool ok)
    {
        F2UC a = Seq(1, 1), r = default;
        Assert.Equal(ok, Module1.Mix(ref a, ref a, ref r, opa));
        // A rejected opacity leaves r default with a null pix.
        Assert.Equal(ok, r.pix != null);
    }

    [Fact]
    public void ParalaxeXAndYStretchTheInterpolatedSpan()
    {
        F2UC i = Seq(4, 2), o = default;
        // Row 0 maps the span 0..4 onto itself. Row 1's span starts at 1, which is y/ny of the way
        // from 0 to 2. So x = 1..3 sample 5 6 7 from the stretched row, and x = 0 lies before the
        // span and becomes 0.
        Assert.True(Module1.ParalaxeX(ref i, ref o, 0, 4, 2, 4));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 5, 6, 7 }, TestData.Values(o));

        i = Seq(2, 4);
        // The same applies to columns: column 1, holding 2 4 6 8, starts one row down and becomes
        // 0 2 4 6.
        Assert.True(Module1.ParalaxeY(ref i, ref o, 0, 4, 2, 4));
        Assert.Equal(new byte[] { 1, 0, 3, 2, 5, 4, 7, 6 }, TestData.Values(o));
    }

    [Fact]
    public void ParalaxeXYImageAndPointFormsSampleTheSameSource()
    {
        F2UC i = Seq(4, 4), o = default;
        Assert.True(Module1.ParalaxeXY(ref i, ref o, 0, 4, 2, 4, 0, 4, 2, 4));
        Assert.Equal(new byte[] { 1, 2, 0, 0, 5, 6, 3, 4, 0, 9, 6, 7, 0, 13, 10, 11 }, TestData.Values(o));

        int xf = 0, yf = 0;
        // The point form returns the source of one output point. (3,2) reads (2,1), whose value 7
        // is o[11] above. (0,2) maps to (-1,2), outside the input, which is why o[8] is 0.
        Assert.True(Module1.ParalaxeXY(3, 2, ref xf, ref yf, 4, 4, 0, 4, 2, 4, 0, 4, 2, 4));
        Assert.Equal((2, 1), (xf, yf));
        Module1.ParalaxeXY(0, 2, ref xf, ref yf, 4, 4, 0, 4, 2, 4, 0, 4, 2, 4);
        Assert.Equal((-1, 2), (xf, yf));
        // With every x edge at 1 and every y edge at 3, the source is (1,3) whatever the point.
        Module1.ParalaxeXY(3, 2, ref xf, ref yf, 4, 4, 1, 1, 1, 1, 3, 3, 3, 3);
        Assert.Equal((1, 3), (xf, yf));
    }

    [Fact]
    public void WarpsWithFrameEdgesAreIdentityAndCollapsedEdgesRepeatOneLine()
    {
        F2UC i = Seq(4, 2), o = default;
        // Edges at 0 and the full width or height reproduce the input.
        Module1.ParalaxeX(ref i, ref o, 0, 4, 0, 4);
        Assert.Equal(TestData.Values(i), TestData.Values(o));
        Module1.ParalaxeY(ref i, ref o, 0, 2, 0, 2);
        Assert.Equal(TestData.Values(i), TestData.Values(o));
        Module1.ParalaxeXY(ref i, ref o, 0, 4, 0, 4, 0, 2, 0, 2);
        Assert.Equal(TestData.Values(i), TestData.Values(o));

        // With all edges at 1, every row's span collapses to column 1, so each row repeats 2 or 6.
        Module1.ParalaxeX(ref i, ref o, 1, 1, 1, 1);
        Assert.Equal(new byte[] { 2, 2, 2, 2, 6, 6, 6, 6 }, TestData.Values(o));
        Module1.ParalaxeY(ref i, ref o, 1, 1, 1, 1);
        Assert.Equal(new byte[] { 5, 6, 7, 8, 5, 6, 7, 8 }, TestData.Values(o));
        // Collapsing both axes to x 2 and y 1 samples (2,1) = 7 everywhere.
        Module1.ParalaxeXY(ref i, ref o, 2, 2, 2, 2, 1, 1, 1, 1);
        Assert.Equal(Enumerable.Repeat((byte)7, 8), TestData.Values(o));
    }

    [Fact]
    public void ColourPlanesConvertToLuminanceAndFactorsAndBack()
    {
        F2UC r = TestData.Bytes(2, 1, 60, 128), g = TestData.Bytes(2, 1, 90, 128), b = TestData.Bytes(2, 1, 120, 128), l = default;
        F2D fr = default, fg = default, fb = default;
        // Luminance 90 is the mean of 60, 90 and 120. Green equals it and gets factor 1, and the
        // grey pixel 128, 128, 128 gets factor 1 on every plane.
        Assert.True(Module1.RGBNVGConvert(ref r, ref g, ref b, ref l, ref fr, ref fg, ref fb));
        Assert.Equal(new byte[] { 90, 128 }, TestData.Values(l));
        Assert.Equal(7260 / 14940.0, fr[0], 12);
        Assert.Equal(1.0, fg[0], 12);
        Assert.Equal(22620 / 14940.0, fb[0], 12);
        Assert.Equal(new[] { 1.0, 1.0, 1.0 }, new[] { fr[1], fg[1], fb[1] });

        l = TestData.Bytes(2, 1, 128, 128);
        fr = TestData.Doubles(2, 1, 1.5, 0);
        fg = TestData.Doubles(2, 1, 0.5, 1);
        fb = TestData.Doubles(2, 1, 3, 1);
        // With l at 128 the expected bytes follow 64 + 64·factor: 0 gives 64, 0.5 gives 96, 1.5
        // gives 160, and 3 would give 256, which is held at 255.
        Assert.True(Module1.NVGRGBConvert(ref l, ref fr, ref fg, ref fb, ref r, ref g, ref b));
        Assert.Equal(new byte[] { 160, 64 }, TestData.Values(r));
        Assert.Equal(new byte[] { 96, 128 }, TestData.Values(g));
        Assert.Equal(new byte[] { 255, 128 }, TestData.Values(b));
    }

    [Fact]
    public void RgbNvgBlackAndWhiteHaveUnitFactorsNegativeFactorsClampAndSizesMustMatch()
    {
        byte l = 9;
        double fr = 0, fg = 0, fb = 0;
        // In the scalar form, black and white both give unit factors, and (0,0,30) gives luminance
        // 10 with red and green factors of 0.
        Module1.RGBNVGConvert(0, 0, 0, ref l, ref fr, ref fg, ref fb);
        Assert.Equal(((byte)0, 1.0, 1.0, 1.0), (l, fr, fg, fb));
        Module1.RGBNVGConvert(255, 255, 255, ref l, ref fr, ref fg, ref fb);
        Assert.Equal(((byte)255, 1.0, 1.0, 1.0), (l, fr, fg, fb));
        Module1.RGBNVGConvert(0, 0, 30, ref l, ref fr, ref fg, ref fb);
        Assert.Equal(((byte)10, 0.0, 0.0), (l, fr, fg));
        Assert.Equal(7580 / 2460.0, fb, 12);

        F2UC one = Seq(1, 1), two = Seq(2, 1), L = default;
        F2D d1 = TestData.Doubles(1, 1, 1), d2 = TestData.Doubles(2, 1, 1, 1), f = default;
        // Each call mixes a 1x1 plane with 2x1 planes, so both return false.
        Assert.False(Module1.RGBNVGConvert(ref two, ref one, ref two, ref L, ref f, ref f, ref f));
        Assert.False(Module1.NVGRGBConvert(ref two, ref d2, ref d1, ref d2, ref one, ref one, ref one));
    }

    [Fact]
    public void LipOperationsFollowTheLogarithmicModel()
    {
        // LIPScale(127.5, 2) = 255 - 255·(1 - 127.5/255)² = 191.25. LIPAdd gives a + b - ab/255,
        // and LIPSub gives 255·(a - b)/(255 - b). Interpolate moves a quarter of the way from 10
        // to 20.
        Assert.Equal(191.25, Module1.LIPScale(127.5, 2), 9);
        Assert.Equal(256 - 128.0 * 128 / 255, Module1.LIPAdd(128, 128), 12);
        Assert.Equal(255.0 * 100 / 155, Module1.LIPSub(200, 100), 12);
        Assert.Equal(12.5, Module1.Interpolate(10, 20, 0.25), 12);
    }

    [Fact]
    public void LipSubIsZeroWhenVal2ExceedsValAndLipScaleNudgesTheEnds()
    {
        // A larger subtrahend gives 0, not a negative value, and scale factor 1 moves 0 and 255
        // inward by 0.1.
        Assert.Equal(0.0, Module1.LIPSub(100, 200));
        Assert.Equal(0.1, Module1.LIPScale(0, 1), 9);
        Assert.Equal(254.9, Module1.LIPScale(255, 1), 9);
    }
}
