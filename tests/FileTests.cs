/*
 * Tests Module1's file and bitmap I/O. Bitmaps are split into R, G, B and mean planes, and planes
 * and row vectors are written back to bitmaps and image files. 3D volumes are written as raw files
 * named by their size, and curves are written as .cur and .arw text. XML settings are read with
 * defaults, and file access is checked. A shared 3x2 set of R, G and B bytes, with their mean
 * plane M, serves as the expected data throughout. The Culture helper fixes number formatting
 * while the text writers run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

public unsafe class FileTests
{
    static readonly byte[] R = { 10, 20, 30, 40, 50, 60 };
    static readonly byte[] G = { 0, 100, 200, 255, 7, 8 };
    static readonly byte[] B = { 31, 1, 2, 3, 4, 5 };
    /// <summary>
    /// M is the truncated mean of the three channels; for example (10 + 0 + 31) / 3 = 13 and (40 +
    /// 255 + 3) / 3 = 99.
    /// </summary>
    static readonly byte[] M = { 13, 40, 77, 99, 20, 24 };
    static readonly byte[][] RGBM = { R, G, B, M }, GGGG = { G, G, G, G };

    /// <summary>
    /// Sets the thread culture for the length of a using block and restores the previous one on
    /// Dispose. An empty name selects the invariant culture.
    /// </summary>
    sealed class Culture : IDisposable
    {
        readonly CultureInfo old = Thread.CurrentThread.CurrentCulture;
        public Culture(string name) => Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        public void Dispose() => Thread.CurrentThread.CurrentCulture = old;
    }

    static F2UC P(byte[] v) => TestData.Bytes(3, 2, v);

    /// <summary>
    /// Pixel i goes to column i % 3, row i / 3, matching the row order of the byte arrays.
    /// </summary>
    static Bitmap Colour(PixelFormat pf)
    {
        var bmp = new Bitmap(3, 2, pf);
        for (int i = 0; i < 6; i++) bmp.SetPixel(i % 3, i / 3, Color.FromArgb(R[i], G[i], B[i]));
        return bmp;
    }

    static byte[][] V(params F2UC[] planes) => Array.ConvertAll(planes, TestData.Values);

    /// <summary>
    /// Asserts that the load succeeds, then returns the planes in R, G, B, mean order so they
    /// compare directly with RGBM.
    /// </summary>
    static byte[][] Load(string fn)
    {
        F2UC r = default, g = default, b = default, m = default;
        Assert.True(Module1.LoadRGBF2UC(fn, ref r, ref g, ref b, ref m));
        return V(r, g, b, m);
    }

    /// <summary>
    /// Fills a 3x2 row vector through At with uint indices. Rows2 below does the same for the x64
    /// type with ulong indices.
    /// </summary>
    static std.V2UC Rows1(byte[] v)
    {
        std.V2UC r = default;
        Module1.Resize(&r, 3, 2);
        for (int i = 0; i < 6; i++) *Module1.At(Module1.At(&r, (uint)(i / 3)), (uint)(i % 3)) = v[i];
        return r;
    }

    static std.V2UC_x64 Rows2(byte[] v)
    {
        std.V2UC_x64 r = default;
        Module1.Resize(&r, 3, 2);
        for (int i = 0; i < 6; i++) *Module1.At(Module1.At(&r, (ulong)(i / 3)), (ulong)(i % 3)) = v[i];
        return r;
    }

    /// <summary>
    /// Flattens rows in order, using GetW as the row length for every row.
    /// </summary>
    static byte[] Flat(std.V2UC r)
    {
        int w = Module1.GetW(&r);
        var v = new byte[w * Module1.GetH(&r)];
        for (int i = 0; i < v.Length; i++) v[i] = *Module1.At(Module1.At(&r, (uint)(i / w)), (uint)(i % w));
        return v;
    }

    static byte[] Flat(std.V2UC_x64 r)
    {
        int w = Module1.GetW(&r);
        var v = new byte[w * Module1.GetH(&r)];
        for (int i = 0; i < v.Length; i++) v[i] = *Module1.At(Module1.At(&r, (ulong)(i / w)), (ulong)(i % w));
        return v;
    }

    static std.V1D Vec1(params double[] d)
    {
        std.V1D v = default;
        Module1.Resize(&v, d.Length);
        for (int i = 0; i < d.Length; i++) *Module1.At(&v, (uint)i) = d[i];
        return v;
    }

    static std.V1D_x64 Vec2(params double[] d)
    {
        std.V1D_x64 v = default;
        Module1.Resize(&v, d.Length);
        for (int i = 0; i < d.Length; i++) *Module1.At(&v, (ulong)i) = d[i];
        return v;
    }

    [Fact]
    public void BmpToF2UCSplitsPixelBytesIntoPlanesFromABitmapOrAFile()
    {
        F2UC m = default, r = default, g = default, b = default;
        // A colour 24bpp bitmap splits into R, G, B, and a mean plane equal to M.
        Assert.True(Module1.BmpToF2UC(Colour(PixelFormat.Format24bppRgb), ref m, ref r, ref g, ref b));
        Assert.Equal(RGBM, V(r, g, b, m));

        var grey = new Bitmap(3, 2, PixelFormat.Format24bppRgb);
        grey.SetPixel(1, 1, Color.FromArgb(9, 9, 9));
        // A bitmap whose pixels all have equal channels returns false, yet the mean plane is still
        // filled. Pixel (1, 1) is index 4, and it reads 9.
        Assert.False(Module1.BmpToF2UC(grey, ref m, ref r, ref g, ref b));
        Assert.Equal(9, m[4]);

        string fn = Path.Combine(TestData.TempFolder(), "c.bmp");
        Colour(PixelFormat.Format32bppArgb).Save(fn, ImageFormat.Bmp);
        Assert.True(Module1.BmpToF2UC(fn, ref m, ref r, ref g, ref b));
        Assert.Equal(RGBM, V(r, g, b, m));
        bool isrgb;
        // BitmapToF2UC reports through isrgb that the 32bpp file was a colour image.
        Assert.True(Module1.BitmapToF2UC(fn, ref m, ref r, ref g, ref b, &isrgb));
        Assert.True(isrgb);
        Assert.Equal(RGBM, V(r, g, b, m));
    }

    [Theory]
    [InlineData(".png", "89-50")]
    [InlineData(".TIF", "49-49")]
    [InlineData(".tiff", "49-49")]
    [InlineData(".bmp", "42-4D")]
    public void SaveRGBF2UCPicksTheFormatByExtensionAndLoadsBack(string ext, string magic)
    {
        string dir = TestData.TempFolder(), fn = Path.Combine(dir, "img" + ext);
        F2UC r = P(R), g = P(G), b = P(B);
        Assert.True(Module1.SaveRGBF2UC(ref r, ref g, ref b, fn));
        // The first two bytes show the chosen format: 89-50 for PNG, 49-49 for both TIFF
        // extensions in either case, and 42-4D for BMP.
        Assert.Equal(magic, BitConverter.ToString(File.ReadAllBytes(fn), 0, 2));
        Assert.Equal(RGBM, Load(fn));

        F2CX c = default;
        Assert.True(Module1.LoadF2CX(fn, ref c));
        // LoadF2CX puts the mean plane into the real parts and zero into the imaginary parts.
        for (int i = 0; i < 6; i++) Assert.Equal((M[i], 0.0), (c.pix[i].re, c.pix[i].im));

        // Saving into a folder that does not exist returns false.
        Assert.False(Module1.SaveRGBF2UC(ref r, ref g, ref b, Path.Combine(dir, "none", "img" + ext)));
    }

    [Fact]
    public void GreyPlaneBecomesAGreyPaletteBitmapReadBackAsIndices()
    {
        F2UC r = P(R), m = default, ir = default, ig = default, ib = default;
        // A single plane becomes an 8bpp indexed bitmap whose palette entry k is grey (k, k, k).
        Bitmap bmp = Module1.F2UCToBmp(ref r);
        Assert.Equal(PixelFormat.Format8bppIndexed, bmp.PixelFormat);
        Assert.Equal(Color.FromArgb(30, 30, 30).ToArgb(), bmp.Palette.Entries[30].ToArgb());
        // Unlike the 24bpp grey case above, the indexed bitmap gives true, and every plane holds
        // the indices.
        Assert.True(Module1.BmpToF2UC(bmp, ref m, ref ir, ref ig, ref ib));
        Assert.Equal(new[] { R, R, R, R }, V(ir, ig, ib, m));

        int w, h;
        int* ints = Module1.BmpToI(bmp, &w, &h);
        byte* pu = Module1.BmpToUC(bmp, &w, &h);
        for (int i = 0; i < 6; i++) Assert.Equal((R[i], R[i]), (ints[i], pu[i]));

        string fn = Path.Combine(TestData.TempFolder(), "g.bmp");
        Assert.True(Module1.F2UCToBmp(&r, fn));
        bool isrgb = true;
        // isrgb starts true and must be set to false for the grey file.
        Assert.True(Module1.BitmapToF2UC(fn, ref m, ref ir, ref ig, ref ib, &isrgb));
        Assert.False(isrgb);
        Assert.Equal(R, TestData.Values(m));

        var pal = new Bitmap(1, 1, PixelFormat.Format8bppIndexed).Palette;
        for (int i = 0; i < 256; i++) pal.Entries[i] = Color.Red;
        // The palette is rewritten in place, and the same object is returned with entry i set to
        // opaque (i, i, i).
        Assert.Same(pal, Module1.GetBmpGrayScalePalette(pal));
        for (int i = 0; i < 256; i++) Assert.Equal(Color.FromArgb(255, i, i, i), pal.Entries[i]);
    }

    [Fact]
    public void ReadersGiveFalseForMissingCorruptOrUnsupportedFiles()
    {
        string dir = TestData.TempFolder(), missing = Path.Combine(dir, "no.bmp"), bad = Path.Combine(dir, "bad.bmp"), four = Path.Combine(dir, "4.bmp");
        File.WriteAllText(bad, "not an image");
        new Bitmap(3, 2, PixelFormat.Format4bppIndexed).Save(four, ImageFormat.Bmp);
        F2UC m = default, r = default, g = default, b = default;
        F2CX c = default;
        Assert.False(Module1.BmpToF2UC(missing, ref m, ref r, ref g, ref b));
        foreach (string fn in new[] { missing, four })
        {
            bool isrgb = true;
            // isrgb starts true, so these checks show that a missing file or a 4bpp file resets it
            // to false.
            Assert.False(Module1.BitmapToF2UC(fn, ref m, ref r, ref g, ref b, &isrgb));
            Assert.False(isrgb);
        }
        foreach (string fn in new[] { missing, four, bad })
        {
            // The text file with a .bmp name is also refused by both loaders.
            Assert.False(Module1.LoadRGBF2UC(fn, ref r, ref g, ref b, ref m));
            Assert.False(Module1.LoadF2CX(fn, ref c));
        }
    }

    [Fact]
    public void BmpToIAndBmpToUCAverageColourPixels()
    {
        foreach (var pf in new[] { PixelFormat.Format24bppRgb, PixelFormat.Format32bppArgb })
        {
            int w = 0, h = 0, w2 = 0, h2 = 0;
            int* ints = Module1.BmpToI(Colour(pf), &w, &h);
            byte* pu = Module1.BmpToUC(Colour(pf), &w2, &h2);
            Assert.Equal((3, 2, 3, 2), (w, h, w2, h2));
            // Both readers set width 3 and height 2, and both give M for each colour pixel,
            // whether the bitmap is 24bpp or 32bpp.
            for (int i = 0; i < 6; i++) Assert.Equal((M[i], M[i]), (ints[i], pu[i]));
        }
    }

    [Fact]
    public void Part1V2UCPlanesRoundTripThroughBitmapsAndFiles()
    {
        std.V2UC r = Rows1(R), g = Rows1(G), b = Rows1(B), m = default, r2 = default, g2 = default, b2 = default;
        F2UC p = P(G);
        // The four bitmaps are made from three planes, from a 32bpp colour image, from one plane
        // through V2UCToBmp, and from one plane through F2UCToBmp. The grey ones read back as G in
        // all four planes.
        foreach (var (bmp, want) in new[] { (Module1.V2UCToBmp(&r, &g, &b), RGBM), (Colour(PixelFormat.Format32bppArgb), RGBM), (Module1.V2UCToBmp(&g), GGGG), (Module1.F2UCToBmp(ref p), GGGG) })
        {
            Assert.True(Module1.BmpToV2UC(bmp, &m, &r2, &g2, &b2));
            Assert.Equal(want, new[] { Flat(r2), Flat(g2), Flat(b2), Flat(m) });
        }

        string dir = TestData.TempFolder();
        // The same planes written to files load back through LoadRGBF2UC with the same values.
        Assert.True(Module1.V2UCToBmp(&r, &g, &b, Path.Combine(dir, "c.bmp")));
        Assert.Equal(RGBM, Load(Path.Combine(dir, "c.bmp")));
        Assert.True(Module1.V2UCToBmp(&g, Path.Combine(dir, "g.bmp")));
        Assert.Equal(GGGG, Load(Path.Combine(dir, "g.bmp")));
    }

    [Fact]
    public void Part2V2UCPlanesRoundTripThroughBitmapsAndFiles()
    {
        std.V2UC_x64 r = Rows2(R), g = Rows2(G), b = Rows2(B), m = default, r2 = default, g2 = default, b2 = default;
        F2UC p = P(G);
        // Repeats the round trip for the x64 row vectors, which use ulong indices.
        foreach (var (bmp, want) in new[] { (Module1.V2UCToBmp(&r, &g, &b), RGBM), (Colour(PixelFormat.Format32bppArgb), RGBM), (Module1.V2UCToBmp(&g), GGGG), (Module1.F2UCToBmp(ref p), GGGG) })
        {
            Assert.True(Module1.BmpToV2UC(bmp, &m, &r2, &g2, &b2));
            Assert.Equal(want, new[] { Flat(r2), Flat(g2), Flat(b2), Flat(m) });
        }

        string dir = TestData.TempFolder();
        Assert.True(Module1.V2UCToBmp(&r, &g, &b, Path.Combine(dir, "c.bmp")));
        Assert.Equal(RGBM, Load(Path.Combine(dir, "c.bmp")));
        Assert.True(Module1.V2UCToBmp(&g, Path.Combine(dir, "g.bmp")));
        Assert.Equal(GGGG, Load(Path.Combine(dir, "g.bmp")));
    }

    [Fact]
    public void MismatchedOrEmptyPlanesGiveA1x1PlaceholderOrFalse()
    {
        F2UC r = P(R), g = P(G), narrow = TestData.Bytes(2, 3, R), empty = default;
        // A plane with different width and height gives a 1x1 bitmap, and so does an empty plane.
        Assert.Equal(new Size(1, 1), Module1.F2UCToBmp(ref r, ref g, ref narrow).Size);
        Assert.Equal(new Size(1, 1), Module1.F2UCToBmp(ref empty).Size);
        string dir = TestData.TempFolder(), fn = Path.Combine(dir, "f.bmp");
        // Writing mismatched planes to a file still returns true and writes the 1x1 image, so the
        // red plane loads back with a single byte.
        Assert.True(Module1.F2UCToBmp(ref r, ref g, ref narrow, fn));
        Assert.Single(Load(fn)[0]);

        std.V2UC a1 = Rows1(R), b1 = default;
        std.V2UC_x64 a2 = Rows2(R), b2 = default;
        Module1.Resize(&b1, 2, 2);
        Module1.Resize(&b2, 3, 1);
        Assert.Equal(new Size(1, 1), Module1.V2UCToBmp(&a1, &a1, &b1).Size);
        Assert.Equal(new Size(1, 1), Module1.V2UCToBmp(&a2, &b2, &a2).Size);
        // The row-vector writers return false for mismatched planes, and the directory check shows
        // they create no file.
        Assert.False(Module1.V2UCToBmp(&a1, &a1, &b1, Path.Combine(dir, "1.bmp")));
        Assert.False(Module1.V2UCToBmp(&a2, &b2, &a2, Path.Combine(dir, "2.bmp")));
        Assert.Equal(new[] { "f.bmp" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
    }

    [Fact]
    public void RawWritersPutVoxelsXFastestAndRawTypeReadsTheVoxelSize()
    {
        std.V3UC a = default; std.V3D b = default; std.V3UI c = default;
        std.V3UC_x64 e = default; std.V3D_x64 f = default; std.V3UI_x64 g = default;
        Module1.Resize(&a, 3, 2, 2); Module1.Resize(&b, 3, 2, 2); Module1.Resize(&c, 3, 2, 2);
        Module1.Resize(&e, 3, 2, 2); Module1.Resize(&f, 3, 2, 2); Module1.Resize(&g, 3, 2, 2);
        for (int i = 0; i < 12; i++)
        {
            // Index i maps to z = i / 6, y = i / 3 % 2, x = i % 3, so each voxel holds its own
            // x-fastest position.
            uint z = (uint)(i / 6), y = (uint)(i / 3 % 2), x = (uint)(i % 3);
            *Module1.At(Module1.At(Module1.At(&a, z), y), x) = (byte)i;
            *Module1.At(Module1.At(Module1.At(&b, z), y), x) = i;
            *Module1.At(Module1.At(Module1.At(&c, z), y), x) = (uint)i;
            *Module1.At(Module1.At(Module1.At(&e, z), y), x) = (byte)i;
            *Module1.At(Module1.At(Module1.At(&f, z), y), x) = i;
            *Module1.At(Module1.At(Module1.At(&g, z), y), x) = (uint)i;
        }
        string dir = TestData.TempFolder();
        Assert.True(Module1.V3UCToRaw(&a, Path.Combine(dir, "uc1.raw"), true));
        Assert.True(Module1.V3DToRaw(&b, Path.Combine(dir, "d1.raw"), true));
        Assert.True(Module1.V3UIToRaw(&c, Path.Combine(dir, "ui1.raw"), true));
        Assert.True(Module1.V3UCToRaw(&e, Path.Combine(dir, "uc2.raw"), true));
        Assert.True(Module1.V3DToRaw(&f, Path.Combine(dir, "d2.raw"), true));
        Assert.True(Module1.V3UIToRaw(&g, Path.Combine(dir, "ui2.raw"), true));
        // With the flag true, each writer adds the width, height and depth to the name, so uc1.raw
        // becomes uc1-3-2-2.raw. RawType divides the file size by 3 * 2 * 2 = 12 voxels, giving 1,
        // 4 or 8 bytes per voxel.
        foreach (var (name, size) in new[] { ("uc1", 1), ("d1", 8), ("ui1", 4), ("uc2", 1), ("d2", 8), ("ui2", 4) })
        {
            string fn = Path.Combine(dir, name + "-3-2-2.raw");
            Assert.Equal(size, Module1.RawType(fn));
            using (var rd = new BinaryReader(File.OpenRead(fn)))
                for (int i = 0; i < 12; i++)
                    Assert.Equal(i, size == 1 ? rd.ReadByte() : size == 4 ? rd.ReadUInt32() : rd.ReadDouble());
        }
        string plain = Path.Combine(dir, "plain.raw");
        // With the flag false, the name stays plain, and RawType needs the sizes as arguments.
        Assert.True(Module1.V3UIToRaw(&g, plain, false));
        // RawType still reads the size while another read handle on the file is open.
        using (File.OpenRead(plain))
            Assert.Equal(4, Module1.RawType(plain, 3, 2, 2));

        // A bare file name stays in the current folder.
        string startDirectory = Environment.CurrentDirectory;
        // The writers resolve a bare name against the current directory, so the test switches to
        // the temp folder and restores the old one in finally.
        Environment.CurrentDirectory = dir;
        try
        {
            Assert.True(Module1.V3DToRaw(&b, "bare1.raw", true));
            Assert.True(Module1.V3DToRaw(&f, "bare2.raw", true));
        }
        finally { Environment.CurrentDirectory = startDirectory; }
        Assert.Equal(8, Module1.RawType(Path.Combine(dir, "bare1-3-2-2.raw")));
        Assert.Equal(8, Module1.RawType(Path.Combine(dir, "bare2-3-2-2.raw")));
    }

    [Fact]
    public void RawTypeGivesZeroForMissingFilesBadSizesOrNamesWithoutWHZ()
    {
        string dir = TestData.TempFolder(), two = Path.Combine(dir, "vol-3-2.raw");
        string noZ = Path.Combine(dir, "vol-3-2-final.raw");
        File.WriteAllBytes(two, new byte[12]);
        File.WriteAllBytes(noZ, new byte[12]);
        // Any zero size gives 0, even though the file's 12 bytes would otherwise fit 3 * 2 * 2 at
        // 1 byte per voxel.
        Assert.Equal(0, Module1.RawType(two, 3, 0, 2));
        // Names ending in a word, or holding only two numbers as in vol-3-2, carry no full size,
        // so the result is 0. A missing file also gives 0.
        Assert.Equal(0, Module1.RawType(noZ));
        Assert.Equal(0, Module1.RawType(Path.Combine(dir, "no-3-2-2.raw")));
        Assert.Equal(0, Module1.RawType(Path.Combine(dir, "no.raw"), 3, 2, 2));
        Assert.Equal(0, Module1.RawType(two, 0, 2, 2));
        Assert.Equal(0, Module1.RawType(two));
    }

    [Fact]
    public void SauvegardeCURWritesHeaderAndPointsAndAppendsOnlyTheHeaderWhenLengthsDiffer()
    {
        using (new Culture(""))
        {
            string fn = Path.Combine(TestData.TempFolder(), "c.cur");
            std.V1D x = Vec1(1.5, 3), y = Vec1(2.25, -4), one = Vec1(7);
            // The header is NEW, the thickness, then the four integers, followed by one line of x
            // and y per point. A thickness of 0 is written as 1.
            Module1.SauvegardeCUR(fn, &x, &y, 0, 10, 20, 30, 40, false);
            // The two vectors differ in length, so only the header is appended and no points
            // follow it.
            Module1.SauvegardeCUR(fn, &x, &one, 2, 1, 2, 3, 4, true);
            Assert.Equal(new[] { "NEW", "1", "10", "20", "30", "40", "1.5 2.25", "3 -4", "NEW", "2", "1", "2", "3", "4" }, File.ReadAllLines(fn));
        }
    }

    /// <summary>
    /// Zero becomes 1 in both parts, but only the x64 writer also raises -3 to 1.
    /// </summary>
    [Theory]
    [InlineData(0, "1", "1")]
    [InlineData(-3, "-3", "1")]
    public void OnlyPart2RaisesNegativeThicknessToOne(int thickness, string part1, string part2)
    {
        using (new Culture(""))
        {
            string dir = TestData.TempFolder();
            std.V1D a = default;
            std.V1D_x64 b = default;
            Module1.SauvegardeCUR(Path.Combine(dir, "1.cur"), &a, &a, thickness, 0, 0, 0, 0, false);
            Module1.SauvegardeCUR(Path.Combine(dir, "2.cur"), &b, &b, thickness, 0, 0, 0, 0, false);
            Assert.Equal(part1, File.ReadAllLines(Path.Combine(dir, "1.cur"))[1]);
            Assert.Equal(part2, File.ReadAllLines(Path.Combine(dir, "2.cur"))[1]);
        }
    }

    [Fact]
    public void Part2CurveFormsWriteFrenchNumbers()
    {
        using (new Culture(""))
        {
            string fn = Path.Combine(TestData.TempFolder(), "c.cur");
            std.V1D_x64 x = Vec2(1.5, 3), y = Vec2(2.25, -4), one = Vec2(7);
            sbyte* text = stackalloc sbyte[] { 72, 105, 0 };
            // The x64 forms write a decimal comma even under the invariant culture, so 1.5 appears
            // as 1,5.
            Module1.SauvegardeCUR(fn, &x, &y, 1, 1, 2, 3, 4, false);
            // The short form writes a header of 2, 0, 0, 0, 255 with no points, because the vector
            // lengths differ.
            Module1.SauvegardeCUR(fn, &x, &one, true);
            // The text form writes NEWTEXT, its numbers and a point line, then the null-terminated
            // text on the last line.
            Module1.SauvegardeCUR(fn, text, 3.0, 5, 6, 7, 8, 2, 1.5, 2.0, true);
            // The five points form a cross around (5, 10), one unit to each side in x and in y.
            Module1.SauvegardeCUR(fn, 2.0, 5.0, 10.0, 3, 9, 9, 9, 9, true);
            // The last form appends the single value on its own line.
            Module1.SauvegardeCUR(fn, 0.5, true);
            Assert.Equal(new[] { "NEW", "1", "1", "2", "3", "4", "1,5 2,25", "3 -4", "NEW", "2", "0", "0", "0", "255",
                "NEWTEXT", "6", "5", "6", "7", "8", "2", "1,5 2", "Hi",
                "NEW", "3", "9", "9", "9", "9", "4 10", "6 10", "5 10", "5 11", "5 9", "0,5" }, File.ReadAllLines(fn));
        }
    }

    [Fact]
    public void SauvegardeForceDotCURWritesDotsWhateverTheCulture()
    {
        using (new Culture("fr-FR"))
        {
            string fn = Path.Combine(TestData.TempFolder(), "d.cur");
            std.V1D x = Vec1(1.5), y = Vec1(2.25);
            // Under fr-FR, which uses a decimal comma, this writer still prints dots.
            Module1.SauvegardeForceDotCUR(fn, &x, &y, 0, 1, 2, 3, 4, false);
            Assert.Equal(new[] { "NEW", "1", "1", "2", "3", "4", "1.5 2.25" }, File.ReadAllLines(fn));
        }
    }

    [Fact]
    public void SauvegardeARWWritesSemicolonLinesOrAnEmptyFileWhenLengthsDiffer()
    {
        using (new Culture(""))
        {
            string dir = TestData.TempFolder();
            std.V1D x1 = Vec1(1.5, 3), y1 = Vec1(2.25, -4), one1 = Vec1(7);
            std.V1D_x64 x2 = Vec2(1.5, 3), y2 = Vec2(2.25, -4), one2 = Vec2(7);
            Module1.SauvegardeARW(Path.Combine(dir, "1.arw"), &x1, &y1);
            Module1.SauvegardeARW(Path.Combine(dir, "2.arw"), &x2, &y2);
            // The x and y vectors differ in length, so the file is created but left empty.
            Module1.SauvegardeARW(Path.Combine(dir, "3.arw"), &x1, &one1);
            Module1.SauvegardeARW(Path.Combine(dir, "4.arw"), &x2, &one2);
            var lines = new[] { "1.5;2.25", "3;-4" };
            Assert.Equal(lines, File.ReadAllLines(Path.Combine(dir, "1.arw")));
            Assert.Equal(lines, File.ReadAllLines(Path.Combine(dir, "2.arw")));
            Assert.Equal("", File.ReadAllText(Path.Combine(dir, "3.arw")));
            Assert.Equal("", File.ReadAllText(Path.Combine(dir, "4.arw")));
        }
    }

    [Fact]
    public void LectureTITRECURReadsTheLineAfterNEWTITRE()
    {
        string dir = TestData.TempFolder(), fn = Path.Combine(dir, "t.cur"), none = Path.Combine(dir, "n.cur"), last = Path.Combine(dir, "l.cur");
        File.WriteAllLines(fn, new[] { "NEW", "1", "NEWTITRE", "Growth", "NEWTITRE", "Other" });
        File.WriteAllLines(none, new[] { "NEW", "1" });
        File.WriteAllLines(last, new[] { "NEW", "NEWTITRE" });
        // Only the line after the first NEWTITRE is returned.
        Assert.Equal("Growth", Module1.LectureTITRECUR(fn));
        // A file without NEWTITRE and a missing file both give an empty string, while a NEWTITRE
        // on the last line gives null.
        Assert.Equal("", Module1.LectureTITRECUR(none));
        Assert.Null(Module1.LectureTITRECUR(last));
        Assert.Equal("", Module1.LectureTITRECUR(Path.Combine(dir, "missing.cur")));
    }

    [Fact]
    public void LectureXYLEGENDTITRECURReadsLegendsAndCentringAndKeepsValuesForAMissingFile()
    {
        string dir = TestData.TempFolder(), fn = Path.Combine(dir, "t.cur");
        File.WriteAllLines(fn, new[] { "NEWTITRE", "T", "NEWLEGENDXCENTER", "X0", "NEWLEGENDX", "X", "NEWLEGENDYCENTER", "Y" });
        string t = "t", xl = "x", yl = "y";
        bool xc = true, yc = false;
        // A missing file returns true and leaves every ref and flag as it was.
        Assert.True(Module1.LectureXYLEGENDTITRECUR(Path.Combine(dir, "missing.cur"), ref t, ref xl, ref yl, &xc, &yc));
        Assert.Equal(("t", "x", "y", true, false), (t, xl, yl, xc, yc));
        Assert.True(Module1.LectureXYLEGENDTITRECUR(fn, ref t, ref xl, ref yl, &xc, &yc));
        // The later NEWLEGENDX line sets both the X text and a false centring flag.
        // NEWLEGENDYCENTER sets Y and a true flag.
        Assert.Equal(("T", "X", "Y", false, true), (t, xl, yl, xc, yc));
    }

    [Fact]
    public void VectorsExportToArraysAndListsEmptyOnesToEmptyNotNull()
    {
        std.V1D a = Vec1(1.5, -2), e1 = default;
        std.V1D_x64 b = Vec2(1.5, -2), e2 = default;
        var v = new[] { 1.5, -2 };
        Assert.Equal(v, Module1.ToCLIArray(&a));
        Assert.Equal(v, Module1.ToCLIArray(&b));
        Assert.Equal(new List<double>(v), Module1.ToList(&a));
        Assert.Equal(new List<double>(v), Module1.ToList(&b));
        // Empty vectors give empty arrays and lists rather than null.
        Assert.Empty(Module1.ToCLIArray(&e1));
        Assert.Empty(Module1.ToCLIArray(&e2));
        Assert.Empty(Module1.ToList(&e1));
        Assert.Empty(Module1.ToList(&e2));
    }

    static XmlDocument Settings()
    {
        var doc = new XmlDocument();
        // Two a tags share a name, and the c tag holds a capitalised True and an int that does not
        // parse.
        doc.LoadXml("<cfg><a s='x' i='42' d='2.5' b='true'/><a s='second'/><c b='True' i='4x'/></cfg>");
        return doc;
    }

    [Fact]
    public void SettingsAreReadFromTheFirstTagCarryingTheName()
    {
        using (new Culture(""))
        {
            XmlDocument doc = Settings();
            Assert.Equal(2, Module1.GetTag(doc, "a").Count);
            Assert.Equal("second", Module1.GetAttribute(Module1.GetTag(doc, "a")[1], "s"));
            // Each typed getter reads the first tag with the given name, so s gives x rather than
            // second.
            Assert.Equal("x", Module1.GetStrFromTagAttribute(doc, "a", "s"));
            Assert.Equal(42, Module1.GetIntFromTagAttribute(doc, "a", "i"));
            Assert.Equal(2.5, Module1.GetDoubleFromTagAttribute(doc, "a", "d"));
            Assert.True(Module1.GetBoolFromTagAttribute(doc, "a", "b"));
        }
    }

    [Fact]
    public void MissingOrUnparsableSettingsGiveEmptyZeroOrFalse()
    {
        XmlDocument doc = Settings();
        // A missing attribute gives an empty string.
        Assert.Equal("", Module1.GetAttribute(Module1.GetTag(doc, "c")[0], "s"));
        Assert.Equal("", Module1.GetStrFromTagAttribute(doc, "missing", "s"));
        Assert.Equal(0, Module1.GetIntFromTagAttribute(doc, "missing", "i"));
        // An unparsable int gives 0.
        Assert.Equal(0, Module1.GetIntFromTagAttribute(doc, "c", "i"));
        Assert.Equal(0.0, Module1.GetDoubleFromTagAttribute(doc, "missing", "d"));
        // Here True with a capital T reads as false, while lowercase true above reads as true.
        Assert.False(Module1.GetBoolFromTagAttribute(doc, "c", "b"));
        Assert.False(Module1.GetBoolFromTagAttribute(doc, "missing", "b"));
        Assert.Equal(0, Module1.GetIntFromStr(null));
        Assert.Equal(0.0, Module1.GetDoubleFromStr("abc"));
    }

    [Fact]
    public void FileIsAccessibleOnlyForAnExistingFileNoOneElseHasOpen()
    {
        string dir = TestData.TempFolder(), fn = Path.Combine(dir, "f.txt");
        File.WriteAllText(fn, "x");
        Assert.True(Module1.FileIsAccessible(fn));
        // Another open handle makes the file count as inaccessible, even though it shares read and
        // write. Once the handle closes, the file is accessible again.
        using (File.Open(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            Assert.False(Module1.FileIsAccessible(fn));
        Assert.True(Module1.FileIsAccessible(fn));
        Assert.False(Module1.FileIsAccessible(Path.Combine(dir, "missing.txt")));
    }
}
