/*
 * Moves image and volume data between nested native vectors (1D lists, 2D grids stored as rows, 3D
 * volumes stored as slices of rows) and files, System.Drawing bitmaps and managed collections, and
 * runs simple statistics and filters on them. Dimensions are always read from the vectors
 * themselves: a grid's width comes from row 0 and a volume's height and width from slice 0. This
 * means every row and slice is expected to have the same length, which the Resize overloads
 * produce. Most converters first call Resize on their output vectors and then fill them element by
 * element through At. The Sauvegarde methods write text blocks that can be appended one after
 * another to a single file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Xml;

internal unsafe partial class Module1
{
    /// <summary>
    /// The width of a one-dimensional vector is its element count, narrowed from the unsigned size
    /// to int. The three overloads below work the same way.
    /// </summary>
    internal static int GetW(std.V1F_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetW(std.V1D_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetW(std.V1I_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetW(std.V1UC_x64* I)
    {
        return (int)SizeOf(I);
    }

    /// <summary>
    /// Sets the element count through SetSize. The int width is widened to the unsigned size type.
    /// </summary>
    internal static void Resize(std.V1F_x64* T, int W)
    {
        SetSize(T, (ulong)W);
    }

    internal static void Resize(std.V1I_x64* T, int W)
    {
        SetSize(T, (ulong)W);
    }

    internal static void Resize(std.V1UC_x64* T, int W)
    {
        SetSize(T, (ulong)W);
    }

    internal static void Resize(std.V1D_x64* T, int W)
    {
        SetSize(T, (ulong)W);
    }

    /// <summary>
    /// The height of a two-dimensional grid is its number of rows, which is the outer vector's
    /// count.
    /// </summary>
    internal static int GetH(std.V2F_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V2D_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V2I_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V2UC_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V2UI_x64* I)
    {
        return (int)SizeOf(I);
    }

    /// <summary>
    /// Reads only the length of row 0, so the result matches the whole grid only when every row has
    /// that length, as Resize leaves them. The grid must have at least one row.
    /// </summary>
    internal static int GetW(std.V2F_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V2D_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V2I_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V2UC_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V2UI_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    /// <summary>
    /// Sizes the outer vector to H rows first, so that At can reach every row index below H, and
    /// then sets each of those rows to W elements. A 3-by-2 request gives two rows of three.
    /// </summary>
    internal static void Resize(std.V2F_x64* T, int W, int H)
    {
        SetSize(T, (ulong)H);
        for (int row = 0; row < H; row++)
        {
            SetSize(At(T, (ulong)row), (ulong)W);
        }
    }

    internal static void Resize(std.V2D_x64* T, int W, int H)
    {
        SetSize(T, (ulong)H);
        for (int row = 0; row < H; row++)
        {
            SetSize(At(T, (ulong)row), (ulong)W);
        }
    }

    internal static void Resize(std.V2I_x64* T, int W, int H)
    {
        SetSize(T, (ulong)H);
        for (int row = 0; row < H; row++)
        {
            SetSize(At(T, (ulong)row), (ulong)W);
        }
    }

    internal static void Resize(std.V2UC_x64* T, int W, int H)
    {
        SetSize(T, (ulong)H);
        for (int row = 0; row < H; row++)
        {
            SetSize(At(T, (ulong)row), (ulong)W);
        }
    }

    internal static void Resize(std.V2UI_x64* T, int W, int H)
    {
        SetSize(T, (ulong)H);
        for (int row = 0; row < H; row++)
        {
            SetSize(At(T, (ulong)row), (ulong)W);
        }
    }

    /// <summary>
    /// The depth of a volume is the number of slices in the outer vector.
    /// </summary>
    internal static int GetZ(std.V3UC_x64* I)
    {
        return (int)SizeOf(I);
    }

    /// <summary>
    /// Height is read from slice 0 and width from row 0 of slice 0, so at least one slice with one
    /// row must exist and all slices are expected to share those sizes.
    /// </summary>
    internal static int GetH(std.V3UC_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V3UC_x64* I)
    {
        return (int)SizeOf(At(At(I, 0ul), 0ul));
    }

    /// <summary>
    /// Sizes from the outside in: Z slices, then H rows in each slice, then W elements in each row.
    /// The outer level must be sized before the inner ones can be reached through At.
    /// </summary>
    internal static void Resize(std.V3UC_x64* T, int W, int H, int Z)
    {
        SetSize(T, (ulong)Z);
        for (int slice = 0; slice < Z; slice++)
        {
            SetSize(At(T, (ulong)slice), (ulong)H);
            for (int row = 0; row < H; row++)
            {
                SetSize(At(At(T, (ulong)slice), (ulong)row), (ulong)W);
            }
        }
    }

    internal static int GetZ(std.V3I_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V3I_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V3I_x64* I)
    {
        return (int)SizeOf(At(At(I, 0ul), 0ul));
    }

    internal static void Resize(std.V3I_x64* T, int W, int H, int Z)
    {
        SetSize(T, (ulong)Z);
        for (int slice = 0; slice < Z; slice++)
        {
            SetSize(At(T, (ulong)slice), (ulong)H);
            for (int row = 0; row < H; row++)
            {
                SetSize(At(At(T, (ulong)slice), (ulong)row), (ulong)W);
            }
        }
    }

    internal static int GetZ(std.V3UI_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V3UI_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V3UI_x64* I)
    {
        return (int)SizeOf(At(At(I, 0ul), 0ul));
    }

    internal static void Resize(std.V3UI_x64* T, int W, int H, int Z)
    {
        SetSize(T, (ulong)Z);
        for (int slice = 0; slice < Z; slice++)
        {
            SetSize(At(T, (ulong)slice), (ulong)H);
            for (int row = 0; row < H; row++)
            {
                SetSize(At(At(T, (ulong)slice), (ulong)row), (ulong)W);
            }
        }
    }

    internal static int GetZ(std.V3D_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V3D_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V3D_x64* I)
    {
        return (int)SizeOf(At(At(I, 0ul), 0ul));
    }

    internal static void Resize(std.V3D_x64* T, int W, int H, int Z)
    {
        SetSize(T, (ulong)Z);
        for (int slice = 0; slice < Z; slice++)
        {
            SetSize(At(T, (ulong)slice), (ulong)H);
            for (int row = 0; row < H; row++)
            {
                SetSize(At(At(T, (ulong)slice), (ulong)row), (ulong)W);
            }
        }
    }

    internal static int GetZ(std.V3F_x64* I)
    {
        return (int)SizeOf(I);
    }

    internal static int GetH(std.V3F_x64* I)
    {
        return (int)SizeOf(At(I, 0ul));
    }

    internal static int GetW(std.V3F_x64* I)
    {
        return (int)SizeOf(At(At(I, 0ul), 0ul));
    }

    internal static void Resize(std.V3F_x64* T, int W, int H, int Z)
    {
        SetSize(T, (ulong)Z);
        for (int slice = 0; slice < Z; slice++)
        {
            SetSize(At(T, (ulong)slice), (ulong)H);
            for (int row = 0; row < H; row++)
            {
                SetSize(At(At(T, (ulong)slice), (ulong)row), (ulong)W);
            }
        }
    }

    /// <summary>
    /// For example, an output name vol.bin with a 64 by 32 by 10 volume becomes vol-64-32-10.raw in
    /// the same directory.
    /// </summary>
    private static string RawFileName(string fnOUT, int width, int height, int depth)
    {
        string directory = Path.GetDirectoryName(fnOUT);
        string name = Path.GetFileNameWithoutExtension(fnOUT);
        // Produces "name-W-H-D.raw" in the same folder, the exact form the file-name overload of
        // RawType parses back.
        return Path.Combine(directory, name + "-" + width.ToString() + "-" + height.ToString() + "-" + depth.ToString() + ".raw");
    }

    /// <summary>
    /// Writes the volume as a headerless stream in the order slice, then row, then column. Each
    /// element is written in BinaryWriter's binary form for its type, so the file length is width
    /// times height times depth times the element size. File errors are not caught and propagate to
    /// the caller. When nothing is thrown, the result is true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool V3UCToRaw(std.V3UC_x64* IM, string fnOUT, [MarshalAs(UnmanagedType.U1)] bool indicWHZ)
    {
        int width = GetW(IM);
        int height = GetH(IM);
        int depth = GetZ(IM);
        // With indicWHZ set, the dimensions are added to the file name, because the raw file has
        // no header that records them.
        if (indicWHZ)
        {
            fnOUT = RawFileName(fnOUT, width, height, depth);
        }
        // The writer starts as null so that the finally block closes it only when File.Create
        // succeeded.
        BinaryWriter writer = null;
        try
        {
            writer = new BinaryWriter(File.Create(fnOUT));
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        writer.Write(*At(At(At(IM, (ulong)z), (ulong)y), (ulong)x));
                    }
                }
            }
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
            }
        }
        return true;
    }

    /// <summary>
    /// This uses the same slice, row, column layout and naming as V3UCToRaw, with the elements
    /// written in BinaryWriter's binary form for their type.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool V3DToRaw(std.V3D_x64* IM, string fnOUT, [MarshalAs(UnmanagedType.U1)] bool indicWHZ)
    {
        int width = GetW(IM);
        int height = GetH(IM);
        int depth = GetZ(IM);
        if (indicWHZ)
        {
            fnOUT = RawFileName(fnOUT, width, height, depth);
        }
        BinaryWriter writer = null;
        try
        {
            writer = new BinaryWriter(File.Create(fnOUT));
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        writer.Write(*At(At(At(IM, (ulong)z), (ulong)y), (ulong)x));
                    }
                }
            }
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
            }
        }
        return true;
    }

    /// <summary>
    /// This uses the same layout and naming as V3UCToRaw. Only the type of the element passed to
    /// BinaryWriter.Write differs.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool V3UIToRaw(std.V3UI_x64* IM, string fnOUT, [MarshalAs(UnmanagedType.U1)] bool indicWHZ)
    {
        int width = GetW(IM);
        int height = GetH(IM);
        int depth = GetZ(IM);
        if (indicWHZ)
        {
            fnOUT = RawFileName(fnOUT, width, height, depth);
        }
        BinaryWriter writer = null;
        try
        {
            writer = new BinaryWriter(File.Create(fnOUT));
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        writer.Write(*At(At(At(IM, (ulong)z), (ulong)y), (ulong)x));
                    }
                }
            }
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
            }
        }
        return true;
    }

    /// <summary>
    /// Fills three colour grids and an intensity grid IM from a bitmap. All four grids are resized
    /// to the bitmap's size before anything is read. 24-bit and 32-bit pixels are split into
    /// channels, and IM is then set to their integer mean. 8-bit indexed pixels are copied
    /// unchanged into all four grids, and that branch returns before the mean is computed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BmpToV2UC(Bitmap bmp, std.V2UC_x64* IM, std.V2UC_x64* IR, std.V2UC_x64* IG, std.V2UC_x64* IB)
    {
        int width = bmp.Width;
        int height = bmp.Height;
        Rectangle rect = new Rectangle(0, 0, width, height);
        Resize(IR, width, height);
        Resize(IG, width, height);
        Resize(IB, width, height);
        Resize(IM, width, height);
        // The bits are locked in the bitmap's own format, and the whole buffer, including any row
        // padding, is copied once into a managed array that the loops then index.
        BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
        byte[] pixels = new byte[data.Stride * data.Height];
        Marshal.Copy(data.Scan0, pixels, 0, data.Stride * data.Height);
        if (bmp.PixelFormat == PixelFormat.Format24bppRgb)
        {
            for (int y = 0; y < height; y++)
            {
                // Rows begin at multiples of Stride rather than width times bytes per pixel,
                // because GDI+ pads each row to a multiple of four bytes. For example, a 5-pixel
                // 24-bit row holds 15 bytes of data but has a stride of 16.
                int rowStart = y * data.Stride;
                for (int x = 0; x < width; x++)
                {
                    // GDI+ 24-bit data is in blue, green, red order, so IB receives the first byte
                    // of each pixel and IR the third.
                    int index = rowStart + x * 3;
                    *At(At(IB, (ulong)y), (ulong)x) = pixels[index];
                    *At(At(IG, (ulong)y), (ulong)x) = pixels[index + 1];
                    *At(At(IR, (ulong)y), (ulong)x) = pixels[index + 2];
                }
            }
        }
        // 32-bit pixels take four bytes each in the same blue, green, red order. The fourth byte
        // is skipped.
        if (bmp.PixelFormat == PixelFormat.Format32bppRgb || bmp.PixelFormat == PixelFormat.Format32bppArgb)
        {
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * data.Stride;
                for (int x = 0; x < width; x++)
                {
                    int index = rowStart + x * 4;
                    *At(At(IB, (ulong)y), (ulong)x) = pixels[index];
                    *At(At(IG, (ulong)y), (ulong)x) = pixels[index + 1];
                    *At(At(IR, (ulong)y), (ulong)x) = pixels[index + 2];
                }
            }
        }
        // Each pixel is a single byte. That value is stored as it is in all four grids and is not
        // looked up in the palette.
        if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
        {
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * data.Stride;
                for (int x = 0; x < width; x++)
                {
                    int index = rowStart + x;
                    *At(At(IR, (ulong)y), (ulong)x) = pixels[index];
                    *At(At(IG, (ulong)y), (ulong)x) = pixels[index];
                    *At(At(IB, (ulong)y), (ulong)x) = pixels[index];
                    *At(At(IM, (ulong)y), (ulong)x) = pixels[index];
                }
            }
            bmp.UnlockBits(data);
            return true;
        }
        // The bits are unlocked here before the mean is computed from the channel grids already
        // filled. For example, R 200, G 100 and B 31 sum to 331, and integer division by three
        // stores 110.
        bmp.UnlockBits(data);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                *At(At(IM, (ulong)y), (ulong)x) = (byte)((*At(At(IR, (ulong)y), (ulong)x) + *At(At(IG, (ulong)y), (ulong)x) + *At(At(IB, (ulong)y), (ulong)x)) / 3);
            }
        }
        return true;
    }

    /// <summary>
    /// Loads one page of a multi-page TIFF into the four grids. It returns 0 when the file is
    /// missing or has no frames, -10 when the chosen frame is 16-bit grey, and otherwise the file's
    /// frame count. The page index is passed by pointer and written back after clamping, so the
    /// caller learns which page was actually read.
    /// </summary>
    internal static int TiffMPToV2UC(string fn, int* number, std.V2UC_x64* IM, std.V2UC_x64* IMR, std.V2UC_x64* IMG, std.V2UC_x64* IMB)
    {
        if (!File.Exists(fn))
        {
            return 0;
        }
        FileStream stream = File.Open(fn, FileMode.Open, FileAccess.Read);
        TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
        if (decoder.Frames.Count < 1)
        {
            stream.Close();
            return 0;
        }
        // The index is clamped into the range 0 to count minus 1. For example, with three frames a
        // request for 7 becomes 2 and a request for -4 becomes 0. The upper bound is applied
        // first, and the lower bound then covers the negative case.
        if (*number >= decoder.Frames.Count)
        {
            *number = decoder.Frames.Count - 1;
        }
        if (*number < 0)
        {
            *number = 0;
        }
        BitmapSource frame = decoder.Frames[*number];
        // The WPF frame is re-encoded as PNG in memory so that System.Drawing can open it as a
        // Bitmap for BmpToV2UC. The memory stream is not closed here, and the bitmap reads from
        // it.
        MemoryStream memory = new MemoryStream();
        BitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(frame));
        encoder.Save(memory);
        memory.Seek(0L, SeekOrigin.Begin);
        Bitmap bitmap = new Bitmap(memory);
        stream.Close();
        BmpToV2UC(bitmap, IM, IMR, IMG, IMB);
        bitmap.Dispose();
        // The grids are still filled from the Gray16 frame before the -10 result is returned. The
        // result of BmpToV2UC is not checked.
        if (frame.Format == System.Windows.Media.PixelFormats.Gray16)
        {
            return -10;
        }
        return decoder.Frames.Count;
    }

    /// <summary>
    /// Saves the grid as a single-frame 16-bit greyscale TIFF at 96 dpi. It returns false only when
    /// an ArgumentException is raised. Other exceptions, including file errors, propagate.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool V2IToTiff16bits(std.V2I_x64* I, string fn)
    {
        try
        {
            int width = GetW(I);
            int height = GetH(I);
            short[] pixels = new short[width * height];
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * width;
                for (int x = 0; x < width; x++)
                {
                    // The pixels are packed row after row into one array. The unchecked cast to
                    // short keeps the low 16 bits, which Gray16 reads as unsigned. For example,
                    // 40000 is stored as -25536 and saved as 40000, while 70000 wraps to 4464.
                    pixels[rowStart + x] = (short)*At(At(I, (ulong)y), (ulong)x);
                }
            }
            TiffBitmapEncoder encoder = new TiffBitmapEncoder();
            // The stride is width times 2 because each Gray16 pixel takes two bytes and the packed
            // array has no row padding.
            BitmapSource source = BitmapSource.Create(width, height, 96d, 96d, System.Windows.Media.PixelFormats.Gray16, BitmapPalettes.Gray16, pixels, width * 2);
            encoder.Frames.Add(BitmapFrame.Create(source));
            FileStream stream = File.Create(fn);
            encoder.Save(stream);
            stream.Close();
        }
        catch (ArgumentException)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens an image file and passes it to the Bitmap overload. Only the first frame of a TIFF is
    /// used. It returns false when the file is missing, when the TIFF has no frames, and when any
    /// of the listed exceptions is caught.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BmpToV2UC(string fnIN, std.V2UC_x64* IM, std.V2UC_x64* IR, std.V2UC_x64* IG, std.V2UC_x64* IB)
    {
        if (!File.Exists(fnIN))
        {
            return false;
        }
        FileStream stream = null;
        Bitmap bitmap = null;
        try
        {
            stream = File.Open(fnIN, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                // Tries TIFF first; other formats raise FileFormatException and fall back to
                // loading the same file with System.Drawing.
                TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                if (decoder.Frames.Count < 1)
                {
                    stream.Close();
                    return false;
                }
                BitmapSource frame = decoder.Frames[0];
                MemoryStream memory = new MemoryStream();
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(frame));
                encoder.Save(memory);
                memory.Seek(0L, SeekOrigin.Begin);
                bitmap = new Bitmap(memory);
                stream.Close();
            }
            catch (FileFormatException)
            {
                // The failed TIFF attempt may have moved the stream, so the fallback decodes a
                // copy of the whole file, which the bitmap keeps after the file is closed.
                stream.Seek(0L, SeekOrigin.Begin);
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                bitmap = new Bitmap(copy);
                stream.Close();
            }
        }
        catch (ArgumentException)
        {
            if (stream != null)
            {
                stream.Close();
            }
            return false;
        }
        catch (IOException)
        {
            // File.Open can raise this before stream is assigned, so this path closes nothing.
            return false;
        }
        catch (OutOfMemoryException)
        {
            // GDI+ raises OutOfMemoryException when it cannot decode data as an image, so this
            // case also means the file could not be read.
            stream.Close();
            return false;
        }
        catch (FileFormatException)
        {
            stream.Close();
            return false;
        }
        // This is reached only after one of the two branches above has assigned bitmap.
        return BmpToV2UC(bitmap, IM, IR, IG, IB);
    }

    /// <summary>
    /// Builds a new 24-bit bitmap from three channel grids, and the caller must dispose it. If the
    /// grids differ in size or are empty, a 1 by 1 bitmap is returned instead of an error, so
    /// callers cannot tell failure apart from a one-pixel image.
    /// </summary>
    internal static Bitmap V2UCToBmp(std.V2UC_x64* TR, std.V2UC_x64* TG, std.V2UC_x64* TB)
    {
        if (GetW(TR) != GetW(TG) || GetW(TG) != GetW(TB))
        {
            return new Bitmap(1, 1, PixelFormat.Format24bppRgb);
        }
        if (GetH(TR) != GetH(TG) || GetH(TG) != GetH(TB))
        {
            return new Bitmap(1, 1, PixelFormat.Format24bppRgb);
        }
        int width = GetW(TR);
        int height = GetH(TR);
        if (width <= 0 || height <= 0)
        {
            return new Bitmap(1, 1, PixelFormat.Format24bppRgb);
        }
        // The loop below writes only width times 3 bytes per row. The padding bytes in each stride
        // stay at the zero they were given when the array was allocated.
        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
        byte[] pixels = new byte[data.Stride * data.Height];
        for (int y = 0; y < height; y++)
        {
            int rowStart = y * data.Stride;
            for (int x = 0; x < width; x++)
            {
                // Channel bytes are written in blue, green, red order, the same order BmpToV2UC
                // reads them, so a round trip keeps each grid in place.
                pixels[rowStart + x * 3] = *At(At(TB, (ulong)y), (ulong)x);
                pixels[rowStart + x * 3 + 1] = *At(At(TG, (ulong)y), (ulong)x);
                pixels[rowStart + x * 3 + 2] = *At(At(TR, (ulong)y), (ulong)x);
            }
        }
        // The whole managed buffer, padding included, is copied into the locked bits in one call
        // before they are unlocked.
        Marshal.Copy(pixels, 0, data.Scan0, data.Stride * data.Height);
        bitmap.UnlockBits(data);
        return bitmap;
    }

    /// <summary>
    /// Using the same grid for all three channels gives a grey bitmap in which each pixel's red,
    /// green and blue are equal.
    /// </summary>
    internal static Bitmap V2UCToBmp(std.V2UC_x64* TR)
    {
        return V2UCToBmp(TR, TR, TR);
    }

    /// <summary>
    /// Writes the three channel grids to a BMP file. It returns false when the sizes differ, when
    /// the bitmap cannot be created, or when GDI+ fails to save. The pixel packing is the same as
    /// in the overload that returns a Bitmap.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool V2UCToBmp(std.V2UC_x64* TR, std.V2UC_x64* TG, std.V2UC_x64* TB, string fnOUT)
    {
        if (GetW(TR) != GetW(TG) || GetW(TG) != GetW(TB))
        {
            return false;
        }
        if (GetH(TR) != GetH(TG) || GetH(TG) != GetH(TB))
        {
            return false;
        }
        int width = GetW(TR);
        int height = GetH(TR);
        Bitmap bitmap;
        try
        {
            // The Bitmap constructor raises ArgumentException for sizes it cannot create, such as
            // a zero width, which is how empty grids end up returning false.
            bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        }
        catch (ArgumentException)
        {
            return false;
        }
        Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
        byte[] pixels = new byte[data.Stride * data.Height];
        for (int y = 0; y < height; y++)
        {
            int rowStart = y * data.Stride;
            for (int x = 0; x < width; x++)
            {
                pixels[rowStart + x * 3] = *At(At(TB, (ulong)y), (ulong)x);
                pixels[rowStart + x * 3 + 1] = *At(At(TG, (ulong)y), (ulong)x);
                pixels[rowStart + x * 3 + 2] = *At(At(TR, (ulong)y), (ulong)x);
            }
        }
        Marshal.Copy(pixels, 0, data.Scan0, data.Stride * data.Height);
        bitmap.UnlockBits(data);
        try
        {
            // The finally block disposes the bitmap on both the success and failure paths. The
            // false return inside the catch still leaves through the finally block.
            bitmap.Save(fnOUT, ImageFormat.Bmp);
        }
        catch (ExternalException)
        {
            return false;
        }
        finally
        {
            bitmap.Dispose();
        }
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool V2UCToBmp(std.V2UC_x64* TR, string fnOUT)
    {
        // A single grid saved this way gives a grey BMP.
        return V2UCToBmp(TR, TR, TR, fnOUT);
    }

    /// <summary>
    /// Copies the vector into a new managed array of the same length. An empty vector gives a
    /// zero-length array and never reaches At.
    /// </summary>
    internal static double[] ToCLIArray(std.V1D_x64* T)
    {
        double[] empty = new double[0];
        if (SizeOf(T) == 0ul)
        {
            return empty;
        }
        double[] array = new double[(int)SizeOf(T)];
        for (uint i = 0u; i < SizeOf(T); i++)
        {
            array[(int)i] = *At(T, i);
        }
        return array;
    }

    /// <summary>
    /// Copies the vector into a list whose capacity is set to the element count beforehand, so the
    /// list does not grow while the loop runs.
    /// </summary>
    internal static List<double> ToList(std.V1D_x64* T)
    {
        List<double> empty = new List<double>(0);
        if (SizeOf(T) == 0ul)
        {
            return empty;
        }
        List<double> list = new List<double>((int)SizeOf(T));
        for (uint i = 0u; i < SizeOf(T); i++)
        {
            list.Add(*At(T, i));
        }
        return list;
    }

    /// <summary>
    /// Writes one "minute;intensity" line per index using the current culture's number format. The
    /// file is always created or overwritten. When the two vectors differ in length, it is left
    /// empty.
    /// </summary>
    internal static void SauvegardeARW(string fn, std.V1D_x64* tabMinute, std.V1D_x64* tabIntensity)
    {
        StreamWriter writer = new StreamWriter(fn);
        if (SizeOf(tabMinute) == SizeOf(tabIntensity))
        {
            for (uint i = 0u; i < SizeOf(tabMinute); i++)
            {
                double intensity = *At(tabIntensity, i);
                double minute = *At(tabMinute, i);
                writer.WriteLine(minute.ToString() + ";" + intensity.ToString());
            }
        }
        writer.Close();
    }

    /// <summary>
    /// Appends to the file or replaces it, depending on notnew, with one curve block. The block is
    /// a NEW line, then the thickness, then red, green, blue and alpha on separate lines, and then
    /// one "minute intensity" line per point. When the vectors differ in length, the header is
    /// still written but no points follow.
    /// </summary>
    internal static void SauvegardeCUR(string fn, std.V1D_x64* tabMinute, std.V1D_x64* tabIntensity, int _tt, byte tR, byte tG, byte tB, byte tA, [MarshalAs(UnmanagedType.U1)] bool notnew)
    {
        StreamWriter writer = new StreamWriter(fn, notnew);
        // French formatting uses a decimal comma, so 2.5 is written as "2,5". This lets a single
        // space separate the two numbers on each point line.
        CultureInfo culture = CultureInfo.CreateSpecificCulture("fr-FR");
        writer.WriteLine("NEW");
        // A thickness of zero or less is raised to 1, so the block always has a positive
        // thickness.
        int thickness = _tt;
        if (thickness <= 0)
        {
            thickness = 1;
        }
        writer.WriteLine(thickness.ToString());
        writer.WriteLine(tR.ToString());
        writer.WriteLine(tG.ToString());
        writer.WriteLine(tB.ToString());
        writer.WriteLine(tA.ToString());
        if (SizeOf(tabMinute) == SizeOf(tabIntensity))
        {
            for (uint i = 0u; i < SizeOf(tabMinute); i++)
            {
                double intensity = *At(tabIntensity, i);
                double minute = *At(tabMinute, i);
                writer.WriteLine(minute.ToString(culture) + " " + intensity.ToString(culture));
            }
        }
        writer.Close();
    }

    /// <summary>
    /// Writes a text block: NEWTEXT, then the size, colour, type, position and finally the text on
    /// its own line.
    /// </summary>
    internal static void SauvegardeCUR(string fn, sbyte* TX, double _tt, byte tR, byte tG, byte tB, byte tA, int type, double posX, double posY, [MarshalAs(UnmanagedType.U1)] bool notnew)
    {
        StreamWriter writer = new StreamWriter(fn, notnew);
        CultureInfo culture = CultureInfo.CreateSpecificCulture("fr-FR");
        writer.WriteLine("NEWTEXT");
        // Sizes of 6 or less are stored as 6. For example, 4.5 is written as 6 and 7.5 is kept.
        double size = _tt;
        if (size <= 6d)
        {
            size = 6d;
        }
        writer.WriteLine(size.ToString(culture));
        writer.WriteLine(tR.ToString());
        writer.WriteLine(tG.ToString());
        writer.WriteLine(tB.ToString());
        writer.WriteLine(tA.ToString());
        writer.WriteLine(type.ToString());
        writer.WriteLine(posX.ToString(culture) + " " + posY.ToString(culture));
        // The text is read from the native buffer up to its first zero byte.
        string text = new string(TX);
        writer.WriteLine(text);
        writer.Close();
    }

    /// <summary>
    /// Writes a NEW block whose five points draw a cross centred on (Minute, Intensity): the two
    /// ends of the horizontal arm, the centre, and then the two ends of the vertical arm. For
    /// example, size 4 at (10, 3) gives the points 8 3, 12 3, 10 3, 10 5 and 10 1.
    /// </summary>
    internal static void SauvegardeCUR(string fn, double crosssize, double Minute, double Intensity, int _tt, byte tR, byte tG, byte tB, byte tA, [MarshalAs(UnmanagedType.U1)] bool notnew)
    {
        StreamWriter writer = new StreamWriter(fn, notnew);
        CultureInfo culture = CultureInfo.CreateSpecificCulture("fr-FR");
        writer.WriteLine("NEW");
        int thickness = _tt;
        if (thickness <= 0)
        {
            thickness = 1;
        }
        writer.WriteLine(thickness.ToString());
        writer.WriteLine(tR.ToString());
        writer.WriteLine(tG.ToString());
        writer.WriteLine(tB.ToString());
        writer.WriteLine(tA.ToString());
        double half = crosssize / 2d;
        writer.WriteLine((Minute - half).ToString(culture) + " " + Intensity.ToString(culture));
        writer.WriteLine((Minute + half).ToString(culture) + " " + Intensity.ToString(culture));
        writer.WriteLine(Minute.ToString(culture) + " " + Intensity.ToString(culture));
        writer.WriteLine(Minute.ToString(culture) + " " + (Intensity + half).ToString(culture));
        writer.WriteLine(Minute.ToString(culture) + " " + (Intensity - half).ToString(culture));
        writer.Close();
    }

    /// <summary>
    /// A default curve block with thickness 2 and opaque black, that is, 0, 0, 0 with alpha 255.
    /// </summary>
    internal static void SauvegardeCUR(string fn, std.V1D_x64* tabMinute, std.V1D_x64* tabIntensity, [MarshalAs(UnmanagedType.U1)] bool notnew)
    {
        SauvegardeCUR(fn, tabMinute, tabIntensity, 2, (byte)0, (byte)0, (byte)0, (byte)255, notnew);
    }

    /// <summary>
    /// Writes a single French-formatted number line with no block header, for example "0,75".
    /// </summary>
    internal static void SauvegardeCUR(string fn, double val, [MarshalAs(UnmanagedType.U1)] bool notnew)
    {
        StreamWriter writer = new StreamWriter(fn, notnew);
        CultureInfo culture = CultureInfo.CreateSpecificCulture("fr-FR");
        writer.WriteLine(val.ToString(culture));
        writer.Close();
    }

    /// <summary>
    /// Draws the text with a dark outline. It first draws it in black, shifted one pixel left,
    /// right, up and down, and then draws it in col at the exact position on top. The result is
    /// always true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AffichageLueurExterne(Graphics g, string str, Font Ft, Color col, int cx, int cy)
    {
        SolidBrush brush = new SolidBrush(Color.Black);
        g.DrawString(str, Ft, brush, (float)(cx - 1), (float)cy);
        g.DrawString(str, Ft, brush, (float)(cx + 1), (float)cy);
        g.DrawString(str, Ft, brush, (float)cx, (float)(cy - 1));
        g.DrawString(str, Ft, brush, (float)cx, (float)(cy + 1));
        brush.Dispose();
        brush = new SolidBrush(col);
        g.DrawString(str, Ft, brush, (float)cx, (float)cy);
        brush.Dispose();
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AffichageLueurExterne(Graphics g, string str, Font Ft, int cx, int cy)
    {
        SolidBrush brush = new SolidBrush(Color.Black);
        g.DrawString(str, Ft, brush, (float)(cx - 1), (float)cy);
        g.DrawString(str, Ft, brush, (float)(cx + 1), (float)cy);
        g.DrawString(str, Ft, brush, (float)cx, (float)(cy - 1));
        g.DrawString(str, Ft, brush, (float)cx, (float)(cy + 1));
        brush.Dispose();
        brush = new SolidBrush(Color.White);
        g.DrawString(str, Ft, brush, (float)cx, (float)cy);
        brush.Dispose();
        return true;
    }

    /// <summary>
    /// Creates an Arial Narrow 9.75-point bold font and draws white text with the black outline.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AffichageLueurExterne(Graphics g, string str, int cx, int cy)
    {
        Font font = new Font("Arial Narrow", 9.75f, FontStyle.Bold);
        return AffichageLueurExterne(g, str, font, cx, cy);
    }

    /// <summary>
    /// Builds a 256-entry colour table in three vectors. Below index 150, red stays at 225, green
    /// rises from 0 to 223 and blue from 0 to 74. From 150 to 255, red and green rise together from
    /// 225 to 255 and blue from 75 to 255. All values use integer arithmetic.
    /// </summary>
    internal static void CreateLUTGlow(std.V1UC_x64* R, std.V1UC_x64* G, std.V1UC_x64* B)
    {
        int size = 256;
        Resize(R, size);
        Resize(G, size);
        Resize(B, size);
        int threshold = 150;
        // For example, i = 100 gives green 100 times 225 divided by 150, which is 150, and blue
        // 50.
        for (int i = 0; i < threshold; i++)
        {
            *At(R, (ulong)i) = 225;
            *At(G, (ulong)i) = (byte)(i * 225 / threshold);
            *At(B, (ulong)i) = (byte)(i / 2);
        }
        // At i = 150, red is 225 and blue is 75, which continues the first segment. At i = 255,
        // red is 30 times 105 divided by 105 plus 225, which is 255, and blue is 75 plus 180,
        // which is 255.
        for (int i = threshold; i < size; i++)
        {
            *At(R, (ulong)i) = (byte)((i - threshold) * 30 / (255 - threshold) + 225);
            *At(G, (ulong)i) = *At(R, (ulong)i);
            *At(B, (ulong)i) = (byte)(threshold / 2 + (i - threshold) * (255 - threshold / 2) / (255 - threshold));
        }
    }

    /// <summary>
    /// Counts 256-bin histograms for each channel and for the mean of the three channels. It
    /// returns false without touching the histograms when the three grids differ in size.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Histo(std.V2UC_x64* R, std.V2UC_x64* G, std.V2UC_x64* B, std.V1I_x64* HH, std.V1I_x64* HR, std.V1I_x64* HG, std.V1I_x64* HB)
    {
        int width = GetW(R);
        int height = GetH(R);
        if (width != GetW(G) || width != GetW(B) || height != GetH(G) || height != GetH(B))
        {
            return false;
        }
        Resize(HH, 256);
        Resize(HR, 256);
        Resize(HG, 256);
        Resize(HB, 256);
        // Every bin is set to zero explicitly before counting, so the counts do not depend on what
        // Resize leaves in the vectors.
        for (int i = 0; i < 256; i++)
        {
            *At(HH, (ulong)i) = 0;
            *At(HR, (ulong)i) = 0;
            *At(HG, (ulong)i) = 0;
            *At(HB, (ulong)i) = 0;
        }
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The channel values are bytes, so every bin index, including the integer mean,
                // lies between 0 and 255. For example, 10, 20 and 40 add one to red bin 10, green
                // bin 20, blue bin 40 and mean bin 23.
                byte red = *At(At(R, (ulong)y), (ulong)x);
                byte green = *At(At(G, (ulong)y), (ulong)x);
                byte blue = *At(At(B, (ulong)y), (ulong)x);
                (*At(HH, (ulong)((red + green + blue) / 3)))++;
                (*At(HR, red))++;
                (*At(HG, green))++;
                (*At(HB, blue))++;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts from the element at row 0, column 0 and scans every element for a larger one, so the
    /// grid must contain at least one element.
    /// </summary>
    internal static int ValMax(std.V2UC_x64* I)
    {
        int width = GetW(I);
        int height = GetH(I);
        int max = *At(At(I, 0ul), 0ul);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) > max)
                {
                    max = *At(At(I, (ulong)y), (ulong)x);
                }
            }
        }
        return max;
    }

    /// <summary>
    /// The same scan over an integer grid.
    /// </summary>
    internal static int ValMax(std.V2I_x64* I)
    {
        int width = GetW(I);
        int height = GetH(I);
        int max = *At(At(I, 0ul), 0ul);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) > max)
                {
                    max = *At(At(I, (ulong)y), (ulong)x);
                }
            }
        }
        return max;
    }

    /// <summary>
    /// The same scan over a grid of doubles, seeded from the first element.
    /// </summary>
    internal static double ValMax(std.V2D_x64* I)
    {
        int width = GetW(I);
        int height = GetH(I);
        double max = *At(At(I, 0ul), 0ul);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) > max)
                {
                    max = *At(At(I, (ulong)y), (ulong)x);
                }
            }
        }
        return max;
    }

    /// <summary>
    /// Starts from the element at row 0, column 0 and scans every element for a smaller one. The
    /// grid must not be empty.
    /// </summary>
    internal static int ValMin(std.V2UC_x64* I)
    {
        int width = GetW(I);
        int height = GetH(I);
        int min = *At(At(I, 0ul), 0ul);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) < min)
                {
                    min = *At(At(I, (ulong)y), (ulong)x);
                }
            }
        }
        return min;
    }

    internal static int ValMin(std.V2I_x64* I)
    {
        int width = GetW(I);
        int height = GetH(I);
        int min = *At(At(I, 0ul), 0ul);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) < min)
                {
                    min = *At(At(I, (ulong)y), (ulong)x);
                }
            }
        }
        return min;
    }

    internal static double ValMin(std.V2D_x64* I)
    {
        int width = GetW(I);
        int height = GetH(I);
        double min = *At(At(I, 0ul), 0ul);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) < min)
                {
                    min = *At(At(I, (ulong)y), (ulong)x);
                }
            }
        }
        return min;
    }

    /// <summary>
    /// Replaces each pixel with the smaller of itself and its left neighbour. Scanning from right
    /// to left means each comparison reads a neighbour that has not yet been changed, so values do
    /// not spread further than one pixel. For example, the row 5 3 8 becomes 5 3 3, and column 0
    /// never changes.
    /// </summary>
    internal static void MinWithLeftNeighbour(std.V2UC_x64* I)
    {
        int height = GetH(I);
        int width = GetW(I);
        for (int y = 0; y < height; y++)
        {
            for (int x = width - 1; x > 0; x--)
            {
                if (*At(At(I, (ulong)y), (ulong)x) > *At(At(I, (ulong)y), (ulong)(x - 1)))
                {
                    *At(At(I, (ulong)y), (ulong)x) = *At(At(I, (ulong)y), (ulong)(x - 1));
                }
            }
        }
    }

    /// <summary>
    /// Replaces each pixel with the smaller of itself and its right neighbour. Scanning from left
    /// to right means the neighbour at x + 1 is still unchanged when it is read. For example, 5 3 8
    /// becomes 3 3 8, and the last column never changes.
    /// </summary>
    internal static void MinWithRightNeighbour(std.V2UC_x64* I)
    {
        int height = GetH(I);
        int width = GetW(I);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width - 1; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) > *At(At(I, (ulong)y), (ulong)(x + 1)))
                {
                    *At(At(I, (ulong)y), (ulong)x) = *At(At(I, (ulong)y), (ulong)(x + 1));
                }
            }
        }
    }

    /// <summary>
    /// Replaces each pixel with the larger of itself and its left neighbour, scanning from right to
    /// left so the neighbour has not yet been changed. For example, 5 3 8 becomes 5 5 8.
    /// </summary>
    internal static void MaxWithLeftNeighbour(std.V2UC_x64* I)
    {
        int height = GetH(I);
        int width = GetW(I);
        for (int y = 0; y < height; y++)
        {
            for (int x = width - 1; x > 0; x--)
            {
                if (*At(At(I, (ulong)y), (ulong)x) < *At(At(I, (ulong)y), (ulong)(x - 1)))
                {
                    *At(At(I, (ulong)y), (ulong)x) = *At(At(I, (ulong)y), (ulong)(x - 1));
                }
            }
        }
    }

    /// <summary>
    /// Replaces each pixel with the larger of itself and its right neighbour, scanning from left to
    /// right. For example, 5 3 8 becomes 5 8 8.
    /// </summary>
    internal static void MaxWithRightNeighbour(std.V2UC_x64* I)
    {
        int height = GetH(I);
        int width = GetW(I);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width - 1; x++)
            {
                if (*At(At(I, (ulong)y), (ulong)x) < *At(At(I, (ulong)y), (ulong)(x + 1)))
                {
                    *At(At(I, (ulong)y), (ulong)x) = *At(At(I, (ulong)y), (ulong)(x + 1));
                }
            }
        }
    }

    /// <summary>
    /// Counts the voxels whose value is not zero, so any non-zero value counts once.
    /// </summary>
    internal static int Volume(std.V3UC_x64* I)
    {
        int depth = GetZ(I);
        int height = GetH(I);
        int width = GetW(I);
        int count = 0;
        for (int z = 0; z < depth; z++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (*At(At(At(I, (ulong)z), (ulong)y), (ulong)x) != 0)
                    {
                        count++;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the fraction of voxels that are not zero. For example, 10 set voxels in a 4 by 5 by
    /// 2 volume give 10 / 40 = 0.25.
    /// </summary>
    internal static double Vv(std.V3UC_x64* I)
    {
        int depth = GetZ(I);
        int height = GetH(I);
        int width = GetW(I);
        double count = 0d;
        for (int z = 0; z < depth; z++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (*At(At(At(I, (ulong)z), (ulong)y), (ulong)x) != 0)
                    {
                        count += 1d;
                    }
                }
            }
        }
        // The divisor is an int product converted to double. An empty volume therefore computes
        // 0.0 / 0, which gives NaN.
        return count / (width * height * depth);
    }
}
