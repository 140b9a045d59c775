/*
 * Tests the display helpers in Module1: building colour lookup tables and applying them to byte
 * planes, laying 2D planes and 3D volume slices into display planes, blending planes over a
 * bitmap, drawing outlined text, and statistics and neighbour filters on nested row vectors. Small
 * helpers build tables, expected planes and grids. Each test then checks exact output bytes, so
 * many comments below trace the numbers the assertions rely on.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Xunit;
using static Module1;

public unsafe class DisplayTests
{
    /// <summary>
    /// Sets N to 256 and the Low/High window before BuildLUT, so the table covers every byte value.
    /// The default window 0..255 leaves the ramp unclipped.
    /// </summary>
    static cLUT Lut(int type, int low = 0, int high = 255)
    {
        cLUT lut = default;
        lut.N = 256;
        lut.Low = low;
        lut.High = high;
        BuildLUT(ref lut, type);
        return lut;
    }

    /// <summary>
    /// Gives the expected output of a type 1 table, which maps each value v to 255 - v; 128 becomes
    /// 127, as the theory below checks.
    /// </summary>
    static byte[] Inverted(params byte[] v) => v.Select(b => (byte)(255 - b)).ToArray();

    /// <summary>
    /// Builds a 4x3 plane in row order: a row of background, then bg a b bg, then bg c d bg. This
    /// puts the 2x2 block at column 1, row 1.
    /// </summary>
    static byte[] Framed(byte a, byte b, byte c, byte d, byte bg) =>
        new byte[] { bg, bg, bg, bg, bg, a, b, bg, bg, c, d, bg };

    /// <summary>
    /// Each row gives a table type, an index and the expected R, G and B at that index. Type 0
    /// keeps 128, and type 1 turns 128 into 127.
    /// </summary>
    [Theory]
    [InlineData(0, 128, 128, 128, 128)]
    [InlineData(1, 128, 127, 127, 127)]
    [InlineData(3, 10, 45, 15, 5)]
    [InlineData(3, 100, 225, 150, 50)]
    [InlineData(3, 200, 239, 239, 160)]
    [InlineData(2, 100, 29, 29, 172)]
    [InlineData(4, 0, 0, 0, 153)]
    [InlineData(4, 255, 127, 0, 0)]
    [InlineData(5, 255, 255, 255, 102)]
    public void BuildLUT_FillsTheRampOfEachType(int type, int i, int r, int g, int b)
    {
        cLUT lut = Lut(type);
        Assert.Equal(new[] { r, g, b }, new int[] { lut.R[i], lut.G[i], lut.B[i] });
    }

    [Fact]
    public void LUTIndex_ClampsOutsideLowHighAndScalesBetween()
    {
        // With Low 100 and High 200, values below the window give 0 and values above give 255.
        // Inside it, 150 gives (150 - 100) * 255 / 100 = 127.5, which truncates to 127.
        cLUT lut = Lut(0, 100, 200);
        Assert.Equal(0, LUTIndex(ref lut, 50));
        Assert.Equal(127, LUTIndex(ref lut, 150));
        Assert.Equal(255, LUTIndex(ref lut, 250));
        // The table entries hold the same clamped ramp, so a lookup through R, G or B agrees with
        // LUTIndex.
        Assert.Equal(new byte[] { 0, 0, 127, 255, 255 }, new[] { lut.R[50], lut.R[100], lut.G[150], lut.B[200], lut.B[250] });
    }

    [Fact]
    public void ApplyLUT_MapsEachPlaneThroughItsTable()
    {
        // Each plane is 2x1, so every channel has two pixels to map.
        F2UC r = TestData.Bytes(2, 1, 0, 100), g = TestData.Bytes(2, 1, 255, 50), b = TestData.Bytes(2, 1, 10, 150);
        cLUT inverse = Lut(1);
        // The pointer overload inverts each value: 0, 100 become 255, 155; 255, 50 become 0, 205;
        // 10, 150 become 245, 105.
        Assert.True(ApplyLUT(&inverse, &r, &g, &b));
        Assert.Equal(new byte[] { 255, 155, 0, 205, 245, 105 }, TestData.Values(r).Concat(TestData.Values(g)).Concat(TestData.Values(b)));

        cLUT window = Lut(0, 100, 200);
        // The window 100..200 is then applied to the inverted values. 155 gives 55 * 255 / 100 =
        // 140, 105 gives 12, 0 stays 0, and 205, 245 and 255 clamp to 255.
        Assert.True(ApplyLUT(ref window, ref r, ref g, ref b));
        Assert.Equal(new byte[] { 255, 140, 0, 255, 255, 12 }, TestData.Values(r).Concat(TestData.Values(g)).Concat(TestData.Values(b)));
    }

    [Fact]
    public void ApplyLUT_LeavesPlanesForIdentityTableOrMismatchedSizes()
    {
        F2UC r = TestData.Bytes(2, 1, 0, 100), g = TestData.Bytes(2, 1, 255, 50), b = TestData.Bytes(1, 1, 10);
        cLUT identity = Lut(0), inverse = Lut(1);
        // An identity table makes ApplyLUT return false.
        Assert.False(ApplyLUT(ref identity, ref r, ref g, ref g));
        // Planes of unequal size also make it return false. The next assertion checks that r and g
        // keep their original bytes in both cases.
        Assert.False(ApplyLUT(ref inverse, ref r, ref g, ref b));
        Assert.Equal(new byte[] { 0, 100, 255, 50 }, TestData.Values(r).Concat(TestData.Values(g)));
    }

    [Fact]
    public void CreateLUTGlow_RisesToWhiteAfterThreshold()
    {
        std.V1UC_x64 R = default, G = default, B = default;
        // Fills three 256-entry channels. The samples at 149 and 150 sit on either side of a step
        // in G and B, and entry 200 equals the type 3 entry at 200 in the theory above.
        CreateLUTGlow(&R, &G, &B);
        Assert.Equal(256, GetW(&R));
        byte* r = R.p, g = G.p, b = B.p;
        int[] at(int i) => new int[] { r[i], g[i], b[i] };
        Assert.Equal(new[] { 225, 0, 0 }, at(0));
        Assert.Equal(new[] { 225, 223, 74 }, at(149));
        Assert.Equal(new[] { 225, 225, 75 }, at(150));
        Assert.Equal(new[] { 239, 239, 160 }, at(200));
        Assert.Equal(new[] { 255, 255, 255 }, at(255));
    }

    [Fact]
    public void F2UCPourAffichage_ScalesAndShiftsEachChannelByFactThenAppliesLut()
    {
        F2UC r0 = TestData.Bytes(2, 2, 10, 20, 30, 40), g0 = TestData.Bytes(2, 2, 50, 60, 70, 80), b0 = TestData.Bytes(2, 2, 90, 100, 110, 120);
        F2UC r = default, g = default, b = default;
        cLUT lut = Lut(1);
        // An 8x6 area with a last argument of 2 gives the 4x3 plane checked next. The 2x2 sources
        // are placed at column 1, row 1 on a background of 64.
        Assert.True(F2UCPourAffichage(&r0, &g0, &b0, &r, &g, &b, 8, 6, &lut, 2, 2, 2.0, 2));
        Assert.Equal((4, 3), (r.w, r.h));
        // The whole plane, background included, goes through the inverse table, so the background
        // reads 255 - 64 = 191.
        Assert.Equal(Inverted(Framed(10, 20, 30, 40, 64)), TestData.Values(r));
        Assert.Equal(Inverted(Framed(50, 60, 70, 80, 64)), TestData.Values(g));
        Assert.Equal(Inverted(Framed(90, 100, 110, 120, 64)), TestData.Values(b));
    }

    [Fact]
    public void F2UCPourAffichage_GreyFormColoursOnePlaneThroughTheTable()
    {
        F2UC im = TestData.Bytes(1, 1, 100);
        F2UC r = default, g = default, b = default;
        cLUT heat = Lut(3);
        // A single plane is coloured into three. The middle entries 225, 150, 50 equal the type 3
        // entry at 100 from the theory above, and the outer two come from the background.
        Assert.True(F2UCPourAffichage(&im, &r, &g, &b, 3, 1, &heat, 1, 0, 1.0, 1));
        Assert.Equal(new byte[] { 225, 225, 225 }, TestData.Values(r));
        Assert.Equal(new byte[] { 96, 150, 96 }, TestData.Values(g));
        Assert.Equal(new byte[] { 32, 50, 32 }, TestData.Values(b));
    }

    [Fact]
    public void F2UCAddPourAffichage_DrawsOverExistingPlanesWithoutLut()
    {
        F2UC r0 = TestData.Bytes(2, 2, 10, 20, 30, 40), g0 = TestData.Bytes(2, 2, 50, 60, 70, 80), b0 = TestData.Bytes(2, 2, 90, 100, 110, 120);
        byte[] seven = Enumerable.Repeat((byte)7, 12).ToArray();
        F2UC r = TestData.Bytes(4, 3, seven), g = TestData.Bytes(4, 3, seven), b = TestData.Bytes(4, 3, seven);
        // With no table, the block is written over the existing bytes and the 7s around it stay as
        // they were.
        Assert.True(F2UCAddPourAffichage(&r0, &g0, &b0, &r, &g, &b, 8, 6, 2, 2, 2.0, 2));
        Assert.Equal(Framed(10, 20, 30, 40, 7), TestData.Values(r));
        Assert.Equal(Framed(50, 60, 70, 80, 7), TestData.Values(g));
        Assert.Equal(Framed(90, 100, 110, 120, 7), TestData.Values(b));
    }

    [Theory]
    [InlineData(0, 9, new byte[] { 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 })]
    [InlineData(1, 9, new byte[] { 9, 10, 11, 12, 21, 22, 23, 24, 64, 64, 64, 64 })]
    [InlineData(2, 9, new byte[] { 4, 8, 12, 64, 16, 20, 24, 64, 64, 64, 64, 64 })]
    [InlineData(2, -1, new byte[] { 1, 5, 9, 64, 13, 17, 21, 64, 64, 64, 64, 64 })]
    public void F3UCPourAffichage_ShowsTheClampedSliceAcrossTheAxis(int axe, int plan, byte[] shown)
    {
        F3UC vol = default;
        vol.Resize(4, 3, 2);
        // Voxel value i + 1 sits at linear index i, and x runs fastest, so voxel (x, y, z) holds 1
        // + x + 4y + 12z.
        for (int i = 0; i < 24; i++) vol[i] = (byte)(i + 1);
        F2UC r = default, g = default, b = default;
        cLUT lut = Lut(1);
        // The plane index is clamped into the volume. On axis 0, plane 9 clamps to z = 1, giving
        // 13..24. On axis 1 it clamps to y = 2, giving 9..12 and 21..24. On axis 2 it clamps to x
        // = 3, giving 4, 8, 12 over 16, 20, 24. Plane -1 clamps to x = 0, giving 1, 5, 9 over 13,
        // 17, 21. Cells the slice does not cover keep the background of 64.
        Assert.True(F3UCPourAffichage(0, &lut, &vol, null, null, null, &r, &g, &b, 4, 3, plan, axe, 0, 0, 1.0, 1));
        Assert.Equal(Inverted(shown), TestData.Values(r));
        Assert.Equal(Inverted(shown), TestData.Values(g));
        Assert.Equal(Inverted(shown), TestData.Values(b));
    }

    [Fact]
    public void F3UCPourAffichage_Type310ShowsOneVolumePerChannel()
    {
        F3UC volR = default, volG = default, volB = default;
        volR.Resize(2, 1, 1); volG.Resize(2, 1, 1); volB.Resize(2, 1, 1);
        volR[0] = 10; volR[1] = 20; volG[0] = 30; volG[1] = 40; volB[0] = 50; volB[1] = 60;
        F2UC r = default, g = default, b = default;
        cLUT lut = Lut(1);
        // Type 310 takes one volume per output channel, and the single-volume argument is null. A
        // 6x2 area with a last argument of 2 gives a 3x1 plane: background first, then the two
        // voxels.
        Assert.True(F3UCPourAffichage(310, &lut, null, &volR, &volG, &volB, &r, &g, &b, 6, 2, 0, 0, 2, 0, 2.0, 2));
        Assert.Equal(Inverted(64, 10, 20), TestData.Values(r));
        Assert.Equal(Inverted(64, 30, 40), TestData.Values(g));
        Assert.Equal(Inverted(64, 50, 60), TestData.Values(b));
    }

    [Fact]
    public void F2UCToBmpWithCompose_GivesPlaceholderOnMismatch()
    {
        F2UC a = TestData.Bytes(2, 2, 1, 2, 3, 4), narrow = TestData.Bytes(1, 2, 1, 2), flat = TestData.Bytes(2, 1, 1, 2);
        var rgb = new Bitmap(2, 2, PixelFormat.Format24bppRgb);
        var argb = new Bitmap(2, 2, PixelFormat.Format32bppArgb);
        argb.SetPixel(0, 0, Color.Green);
        // A red plane narrower than the others yields a 1x1 bitmap instead of a blend.
        Assert.Equal(new Size(1, 1), F2UCToBmpWithCompose(rgb, &a, &narrow, &a, 128).Size);
        Assert.Equal(new Size(1, 1), F2UCToBmpWithCompose(rgb, &a, &a, &flat, 128).Size);
        // A bitmap whose size differs from the planes also gives the 1x1 result, as does a 32bpp
        // bitmap on the next line.
        Assert.Equal(new Size(1, 1), F2UCToBmpWithCompose(new Bitmap(3, 2, PixelFormat.Format24bppRgb), &a, &a, &a, 128).Size);
        Assert.Equal(new Size(1, 1), F2UCToBmpWithCompose(new Bitmap(2, 3, PixelFormat.Format24bppRgb), &a, &a, &a, 128).Size);
        Assert.Equal(new Size(1, 1), F2UCToBmpWithCompose(argb, &a, &a, &a, 128).Size);
        // The refused 32bpp bitmap keeps its own pixel unchanged.
        Assert.Equal(Color.Green.ToArgb(), argb.GetPixel(0, 0).ToArgb());
    }

    [Fact]
    public void F2UCToBmpWithCompose_BlendsChannelsOverBitmapByCompose()
    {
        var bmp = new Bitmap(2, 2, PixelFormat.Format24bppRgb);
        using (var gr = Graphics.FromImage(bmp)) gr.Clear(Color.FromArgb(100, 100, 100));
        F2UC r = TestData.Bytes(2, 2, 200, 200, 200, 0), g = TestData.Bytes(2, 2, 100, 100, 100, 255), b = TestData.Bytes(2, 2, 0, 0, 0, 50);
        Bitmap output = F2UCToBmpWithCompose(bmp, &r, &g, &b, 128);
        Assert.Equal(new Size(2, 2), output.Size);
        // The expected colours fit (plane * 128 + 100 * 127) / 255, truncated. For example, red
        // 200 gives 38300 / 255 = 150 and blue 0 gives 12700 / 255 = 49.
        Assert.Equal(Color.FromArgb(150, 100, 49).ToArgb(), output.GetPixel(1, 0).ToArgb());
        Assert.Equal(Color.FromArgb(49, 177, 74).ToArgb(), output.GetPixel(1, 1).ToArgb());
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void AffichageLueurExterne_OutlinesTheTextInBlack(int form)
    {
        var bmp = new Bitmap(80, 30, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        g.Clear(Color.Blue);
        var font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
        // The three overloads are one with an explicit colour, one with a font only, and one with
        // neither. In this test only the first fills with red, and the other two fill with white.
        bool ok = form == 0 ? AffichageLueurExterne(g, "HIH", font, Color.Red, 5, 5)
                : form == 1 ? AffichageLueurExterne(g, "HIH", font, 5, 5)
                : AffichageLueurExterne(g, "HIH", 5, 5);
        int fill = (form == 0 ? Color.Red : Color.White).ToArgb(), black = Color.Black.ToArgb();
        int filled = 0, outlined = 0;
        for (int y = 1; y < 30; y++)
            for (int x = 0; x < 80; x++)
            {
                // Row 0 is skipped so that y - 1 is always a valid row. Each fill pixel with a
                // black pixel directly above it counts as outlined.
                if (bmp.GetPixel(x, y).ToArgb() != fill) continue;
                filled++;
                if (bmp.GetPixel(x, y - 1).ToArgb() == black) outlined++;
            }
        Assert.True(ok);
        Assert.True(filled > 10);
        Assert.True(outlined > 0);
    }

    /// <summary>
    /// Resizes to w x h and fills the values in row order, so index i goes to row i / w, column i %
    /// w.
    /// </summary>
    static std.V2UC_x64 Grid(int w, int h, params byte[] v)
    {
        std.V2UC_x64 grid = default;
        Resize(&grid, w, h);
        for (int i = 0; i < v.Length; i++) grid.p[i / w].p[i % w] = v[i];
        return grid;
    }

    /// <summary>
    /// Reads the rows back in order through each row's own length n.
    /// </summary>
    static byte[] Values(std.V2UC_x64 grid) =>
        Enumerable.Range(0, (int)grid.n).SelectMany(y => Enumerable.Range(0, (int)grid.p[y].n).Select(x => grid.p[y].p[x])).ToArray();

    [Fact]
    public void Histo_CountsLuminanceAndChannelsFromZeroEachCall()
    {
        std.V2UC_x64 r = Grid(2, 2, 0, 255, 9, 9), g = Grid(2, 2, 0, 255, 0, 9), b = Grid(2, 2, 0, 255, 0, 9);
        std.V1I_x64 hh = default, hr = default, hg = default, hb = default;
        Assert.True(Histo(&r, &g, &b, &hh, &hr, &hg, &hb));
        // The second call must reset the histograms rather than add to them, so the four bins
        // still sum to the 4 pixels.
        Assert.True(Histo(&r, &g, &b, &hh, &hr, &hg, &hb));
        Assert.Equal(256, GetW(&hh));
        int* h = hh.p;
        // The pixels are (0,0,0), (255,255,255), (9,0,0) and (9,9,9). The pixel (9,0,0) falls in
        // luminance bin 3, and (9,9,9) falls in bin 9.
        Assert.Equal(new[] { 1, 1, 1, 1, 4 }, new[] { hh.p[0], hh.p[3], hh.p[9], hh.p[255], Enumerable.Range(0, 256).Sum(i => h[i]) });
        Assert.Equal(new[] { 1, 2, 1 }, new[] { hr.p[0], hr.p[9], hr.p[255] });
        Assert.Equal(new[] { 2, 1, 1 }, new[] { hg.p[0], hg.p[9], hg.p[255] });
        Assert.Equal(new[] { 2, 1, 1 }, new[] { hb.p[0], hb.p[9], hb.p[255] });
    }

    [Fact]
    public void Histo_RejectsChannelsOfOtherSizes()
    {
        std.V2UC_x64 r = Grid(2, 2, 1, 2, 3, 4), narrow = Grid(1, 2, 1, 2), low = Grid(2, 1, 1, 2);
        std.V1I_x64 hh = default, hr = default, hg = default, hb = default;
        // A channel that is narrower or shorter than the red one makes Histo return false.
        Assert.False(Histo(&r, &narrow, &r, &hh, &hr, &hg, &hb));
        Assert.False(Histo(&r, &r, &low, &hh, &hr, &hg, &hb));
    }

    [Fact]
    public void ValMaxValMin_ScanEveryRowOfEachElementType()
    {
        std.V2UC_x64 bytes = Grid(2, 2, 9, 5, 200, 3);
        std.V2I_x64 ints = default;
        std.V2D_x64 doubles = default;
        Resize(&ints, 2, 2);
        Resize(&doubles, 2, 2);
        int[] iv = { 4, 0, -7, 1000 };
        double[] dv = { 0.5, 1.0, 2.25, -1.5 };
        for (int i = 0; i < 4; i++) { ints.p[i / 2].p[i % 2] = iv[i]; doubles.p[i / 2].p[i % 2] = dv[i]; }
        // The byte, int and double overloads each scan every row; the extremes here sit in
        // different rows.
        Assert.Equal((200, 3), (ValMax(&bytes), ValMin(&bytes)));
        Assert.Equal((1000, -7), (ValMax(&ints), ValMin(&ints)));
        Assert.Equal((2.25, -1.5), (ValMax(&doubles), ValMin(&doubles)));
    }

    [Fact]
    public void VolumeAndVv_CountNonZeroVoxelsOfEverySlice()
    {
        std.V3UC_x64 vol = default;
        Resize(&vol, 2, 2, 2);
        vol.p[0].p[0].p[1] = 4;
        vol.p[1].p[0].p[0] = 255;
        vol.p[1].p[1].p[1] = 1;
        Assert.Equal(3, Volume(&vol));
        // Three of the eight voxels are non-zero, and Vv gives 3 / 8 = 0.375.
        Assert.Equal(0.375, Vv(&vol));
    }

    [Theory]
    [InlineData(0, new byte[] { 5, 1, 1, 3, 3, 0, 0, 2, 2, 4 })]
    [InlineData(1, new byte[] { 1, 1, 3, 3, 7, 0, 2, 2, 4, 4 })]
    [InlineData(2, new byte[] { 5, 5, 9, 9, 7, 0, 8, 8, 6, 6 })]
    [InlineData(3, new byte[] { 5, 9, 9, 7, 7, 8, 8, 6, 6, 4 })]
    public void NeighbourFilters_MoveEachValueOneStep(int filter, byte[] expected)
    {
        // Rows are 5 1 9 3 7 and 0 8 2 6 4. A left filter takes min or max of v[x] and v[x-1] and
        // keeps x = 0. A right filter uses v[x+1] and keeps the last column. Each row is handled
        // on its own, so row 1 starts at 0 whatever row 0 ends with.
        std.V2UC_x64 grid = Grid(5, 2, 5, 1, 9, 3, 7, 0, 8, 2, 6, 4);
        if (filter == 0) MinWithLeftNeighbour(&grid);
        if (filter == 1) MinWithRightNeighbour(&grid);
        if (filter == 2) MaxWithLeftNeighbour(&grid);
        if (filter == 3) MaxWithRightNeighbour(&grid);
        Assert.Equal(expected, Values(grid));
    }
}
