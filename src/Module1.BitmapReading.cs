/*
 * Loads images into four byte planes (red, green, blue and grey), each resized to the image's
 * width and height and filled row by row, so pixel (row, column) sits at row * Width + column. Two
 * methods read System.Drawing bitmaps: they lock the bitmap in its own pixel format, copy the
 * locked buffer into a managed array, and walk it row by row using Stride so that row padding is
 * dropped. The file-based reader also accepts 1bpp images and reports through a pointer whether
 * the source was true colour. The third method reads a WPF BitmapSource with tightly packed rows,
 * also keeps raw 16-bit or float values for deep grey formats, and reports a numeric type code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;

partial class Module1
{
    /// <summary>
    /// Splits a System.Drawing bitmap into per-pixel R, G, B and grey byte planes, row by row with
    /// no row padding in the output, so index = row * Width + column. Returns true for 8bpp
    /// indexed, otherwise whether any pixel had unequal channels.
    /// </summary>
    static internal unsafe bool BmpToF2UC(Bitmap bmp, ref F2UC IM, ref F2UC IR, ref F2UC IG, ref F2UC IB)
    {
        BitmapData bmpData = null;

        int Width = bmp.Width;
        int Height = bmp.Height;
        Rectangle rect = new Rectangle(0, 0, Width, Height);
        // The planes are sized before any pixel is read, so each holds Width * Height entries,
        // which is exactly how far indx counts.
        IR.Resize(Width, Height);
        IG.Resize(Width, Height);
        IB.Resize(Width, Height);
        IM.Resize(Width, Height);
        // Locking in the bitmap's own format means no conversion takes place, so the byte layout
        // depends on the format branch below.
        bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
        IntPtr ptrFirstPixel = bmpData.Scan0;
        // An empty image or a negative Stride (a bottom-up layout) makes this product
        // non-positive; the method then returns false with the planes sized but not filled.
        if (bmpData.Stride * bmpData.Height <= 0) return false;
        // The copy includes each row's padding. For example, a 5-pixel-wide 24bpp row holds 15
        // bytes of data, but its Stride is rounded up to 16, so row 2 starts at byte 32.
        byte[] pixelBytes = new byte[bmpData.Stride * bmpData.Height];
        Marshal.Copy(bmpData.Scan0, pixelBytes, 0, bmpData.Stride * bmpData.Height);

        int f, x;
        int indx = 0;
        // indx advances once per pixel and runs on across rows, while off jumps by a full Stride,
        // so padding bytes never reach the planes.
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
        {
            for(x=0; x<Height; x++)
            { 
                int off = x * bmpData.Stride;
                for(f=0; f<Width; f++)
                {
                    // Three bytes per pixel, stored by GDI+ in blue, green, red order.
                    int xx = off + f * 3;
                    IB[indx] = pixelBytes[xx];
                    IG[indx] = pixelBytes[xx + 1];
                    IR[indx] = pixelBytes[xx + 2];
                    indx++; 
                }
            }
        }
        // Each format check is a separate if on the same format, so at most one block fills the
        // planes.
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb ||
            bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb ||
            bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
        {
            for (x = 0; x < Height; x++)
            {
                int off = x * bmpData.Stride;
                for (f = 0; f < Width; f++)
                {
                    // Four bytes per pixel in blue, green, red, alpha order; the fourth byte is not
                    // read.
                    int xx = off + f * 4;
                    IB[indx] = pixelBytes[xx];
                    IG[indx] = pixelBytes[xx + 1];
                    IR[indx] = pixelBytes[xx + 2];
                    indx++;
                }
            }
        }
        // The stored byte is the palette index, and it is used directly as the grey value in all
        // four planes; the palette is not looked up.
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
        {
            for (x = 0; x < Height; x++)
            {
                int off = x * bmpData.Stride;
                for (f = 0; f < Width; f++)
                {
                    int xx = off + f;
                    IR[indx] = pixelBytes[xx];
                    IG[indx] = pixelBytes[xx];
                    IB[indx] = pixelBytes[xx];
                    IM[indx] = pixelBytes[xx];
                    indx++;
                }
            }
            bmp.UnlockBits(bmpData);
            return true;
        }

        // From here on only the managed planes are read, so the bitmap can be unlocked first.
        bmp.UnlockBits(bmpData);

        int len, i;
        bool colored = false;
        len = Width * Height;
        // The scan stops at the first pixel whose three channels differ.
        for (i=0; i< len; i++)
        {
            if( IR[i]!=IG[i] || IR[i] != IB[i])
            {
                colored = true;
                break;
            }
        }

        if (colored)
        {
            // The grey value is the integer mean: R=10, G=20, B=31 gives 61/3 = 20. The largest
            // sum, 765, divides to 255, so the cast to byte never wraps.
            for (i = 0; i < len; i++)
            {
                int tot = (int)IR[i] + (int)IG[i] + (int)IB[i];
                IM[i] = (byte)(tot/3);
            }
        }
        else
        {
            // When every pixel has equal channels, the mean equals R, so R is copied directly.
            for (i = 0; i < len; i++)
            {
                IM[i] = IR[i];
            }
        }
        return colored;
    }

    /// <summary>
    /// Returns false only for a missing file; otherwise it returns the bitmap overload's result.
    /// Decoding exceptions are not caught here and reach the caller.
    /// </summary>
    static internal unsafe bool BmpToF2UC(string fnIN, ref F2UC IM, ref F2UC IR, ref F2UC IG, ref F2UC IB)
    {
        if (!File.Exists(fnIN)) return false;
        // GDI+ may go on reading the stream while the bitmap lives, so the stream stays open until
        // the planes are filled; both are then released.
        using (FileStream fs = File.Open(fnIN, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (Bitmap bmp=new Bitmap(fs))
        {
            return BmpToF2UC(bmp, ref IM, ref IR, ref IG, ref IB);
        }
    }

    //isrgb is set when the source pixel format is true color.
    static internal unsafe bool BitmapToF2UC(string fn, ref F2UC IM, ref F2UC IR, ref F2UC IG, ref F2UC IB, bool* isrgb)
    {
        int x, i;
        Bitmap bmp=null;
        BitmapData bmpData = null;
        int Width, Height;
        byte[] pixelBytes;
        int indx = 0;
        Bitmap bmp2 = null;
        BitmapData bmp2Data = null;
        byte[] clonedBytes = null;

        *isrgb = false;
        // isrgb has already been cleared, so a missing file, a failed load or an unsupported
        // format all return false with isrgb false.
        if (!File.Exists(fn)) return false;
        FileStream fs=null;

        // Any exception while opening, copying or decoding returns false before the planes are
        // touched.
        try
        {
            fs = File.Open(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The bitmap is built on a copy of the file in memory, which it keeps for as long as
            // GDI+ reads from it, so the file can be closed here.
            MemoryStream ms = new MemoryStream();
            fs.CopyTo(ms);
            fs.Close();
            bmp=new Bitmap(ms);
        }
        catch (Exception)
        {
            return false;
        }

        // Only these six formats are accepted. Any other format disposes the bitmap and returns
        // false before the planes are resized, so they keep their previous size and contents.
        bool supported = false;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed) supported = true;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) supported = true;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb) supported = true;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb) supported = true;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb) supported = true;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb) supported = true;

        if (!supported) { bmp.Dispose(); return false; }

        Width = bmp.Width;
        Height = bmp.Height;
        Rectangle rect = new Rectangle(0, 0, Width, Height);
        IR.Resize(Width, Height);
        IG.Resize(Width, Height);
        IB.Resize(Width, Height);
        IM.Resize(Width, Height);
        bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
        IntPtr ptrFirstPixel = bmpData.Scan0;
        pixelBytes = new byte[bmpData.Stride * bmpData.Height];
        System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, pixelBytes, 0, bmpData.Stride * bmpData.Height);
        indx = 0;

        int f;
        // isrgb is set only in the 24-bit and 32-bit branches; both indexed branches return true
        // with it left false.
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
        {
            for (x = 0; x < Height; x++)
            {
                int off = x * bmpData.Stride;
                for (f = 0; f < Width; f++)
                {
                    int xx = off + f * 3;
                    IB[indx] = pixelBytes[xx];
                    IG[indx] = pixelBytes[xx + 1];
                    IR[indx] = pixelBytes[xx + 2];
                    indx++;
                }
            }
            *isrgb = true;
        }
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb ||
            bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb ||
            bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
        {
            for (x = 0; x < Height; x++)
            {
                int off = x * bmpData.Stride;
                for (f = 0; f < Width; f++)
                {
                    int xx = off + f * 4;
                    IB[indx] = pixelBytes[xx];
                    IG[indx] = pixelBytes[xx + 1];
                    IR[indx] = pixelBytes[xx + 2];
                    indx++;
                }
            }
            *isrgb = true;
        }

        // As in BmpToF2UC, palette indices are taken as grey values without a palette lookup.
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
        {
            for (x = 0; x < Height; x++)
            {
                int off = x * bmpData.Stride;
                for (f = 0; f < Width; f++)
                {
                    int xx = off + f;
                    IR[indx] = pixelBytes[xx];
                    IG[indx] = pixelBytes[xx];
                    IB[indx] = pixelBytes[xx];
                    IM[indx] = pixelBytes[xx];
                    indx++;
                }
            }
            bmp.UnlockBits(bmpData);
            bmp.Dispose();
            return true;
        }
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
        {
            // Cloning to 8bpp gives one byte per pixel instead of eight pixels packed into each
            // byte, so the same row walk as the 8bpp branch can be used.
            bmp2 = bmp.Clone(rect, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            bmp2Data = bmp2.LockBits(rect, ImageLockMode.ReadWrite, bmp2.PixelFormat);
            clonedBytes = new byte[bmp2Data.Stride * bmp2Data.Height];
            System.Runtime.InteropServices.Marshal.Copy(bmp2Data.Scan0, clonedBytes, 0, bmp2Data.Stride * bmp2Data.Height);
            for (x = 0; x < Height; x++)
            {
                int off = x * bmp2Data.Stride;
                for (f = 0; f < Width; f++)
                {
                    int xx = off + f;
                    byte b = clonedBytes[xx];
                    // Any nonzero byte becomes 255, so the planes hold only the two levels 0 and
                    // 255.
                    if (b != 0) b = 255;
                    IR[indx] = b;
                    IG[indx] = b; 
                    IB[indx] = b;
                    IM[indx] = b;
                    indx++;
                }
            }
            // Both locks are released before their bitmaps are disposed, the clone first.
            bmp2.UnlockBits(bmp2Data);
            bmp.UnlockBits(bmpData);
            bmp2.Dispose();
            bmp.Dispose();
            return true;
        }

        // Only true-colour formats reach this point, since both indexed branches have already
        // returned.
        bmp.UnlockBits(bmpData);
        bmp.Dispose();

        int len;
        len = Width * Height;
        // Unlike BmpToF2UC, grey is always computed as the mean. For an equal-channel pixel the
        // result is the same: 100, 100, 100 gives 300/3 = 100.
        for (i = 0; i < len; i++)
        {
            int tot = (int)IR[i] + (int)IG[i] + (int)IB[i];
            IM[i] = (byte)(tot / 3);
        }

        return true;
    }

    /// <summary>
    /// Fills the byte planes from a WPF BitmapSource and sets Type to 200 for Indexed8 or Gray8,
    /// 210 for the 24-bit and 32-bit colour formats, 201 for Gray16 and 202 for Gray32Float. Any
    /// other format returns false with Type and all planes untouched.
    /// </summary>
    static internal unsafe bool BitmapSourceToFDA(BitmapSource bitmapSource, ref F2UC IM, ref F2UC IR, ref F2UC IG, ref F2UC IB, ref F2I II, ref F2F IF, int* Type)
    {
        int i, Width, Height, len;
        byte[] pixels8 = null;
        ushort[] pixels16 = null;
        float[] pixels32f = null;
        byte[] pixels24 = null;
        byte[] pixels32 = null;

        Height = bitmapSource.PixelHeight;
        Width = bitmapSource.PixelWidth;
        // Each CopyPixels call passes a stride of exactly Width times the bytes per pixel, so rows
        // are packed with no padding and buffer index equals plane index.
        len = Width * Height;
        if (bitmapSource.Format == PixelFormats.Indexed8 || bitmapSource.Format == PixelFormats.Gray8)
        {
            pixels8 = new byte[len];
            // For Indexed8 the copied bytes are palette indices, which are used as grey values
            // without a palette lookup.
            bitmapSource.CopyPixels(pixels8, Width, 0);
            IM.Resize(Width, Height);
            IR.Resize(Width, Height);
            IG.Resize(Width, Height);
            IB.Resize(Width, Height);
            for (i = 0; i < len; i++)
            {
                IM[i] = pixels8[i];
                IR[i] = pixels8[i];
                IG[i] = pixels8[i];
                IB[i] = pixels8[i];
            }
            *Type = 200;
        }
        else if (bitmapSource.Format == PixelFormats.Bgr24)
        {
            pixels24 = new byte[len * 3];
            bitmapSource.CopyPixels(pixels24, Width * 3, 0);
            IM.Resize(Width, Height);
            IR.Resize(Width, Height);
            IG.Resize(Width, Height);
            IB.Resize(Width, Height);
            int o = 0;
            // The loop body advances i twice, and the for statement advances it once more, so each
            // pass consumes three bytes; pixel 1 reads bytes 3, 4 and 5 in blue, green, red order.
            for (i = 0; i < len*3; i++)
            {
                IB[o] = pixels24[i]; i++;
                IG[o] = pixels24[i]; i++;
                IR[o] = pixels24[i];
                // Despite its name, off holds the integer mean of the three channels, which is
                // used as the grey value.
                int off = ((int)IB[o] + (int)IG[o] + (int)IR[o]) / 3;
                IM[o] = (byte)off;
                o++;
            }
            *Type = 210;
        }
        else if (bitmapSource.Format == PixelFormats.Rgb24)
        {
            // Red comes first in this format, so IR receives the first byte of each pixel.
            pixels24 = new byte[len * 3];
            bitmapSource.CopyPixels(pixels24, Width * 3, 0);
            IM.Resize(Width, Height);
            IR.Resize(Width, Height);
            IG.Resize(Width, Height);
            IB.Resize(Width, Height);
            int o = 0;
            for (i = 0; i < len*3; i++)
            {
                IR[o] = pixels24[i]; i++;
                IG[o] = pixels24[i]; i++;
                IB[o] = pixels24[i];
                int off = ((int)IB[o] + (int)IG[o] + (int)IR[o]) / 3;
                IM[o] = (byte)off;
                o++;
            }
            *Type = 210;
        }
        else if (bitmapSource.Format == PixelFormats.Bgr32 || bitmapSource.Format == PixelFormats.Bgra32 || bitmapSource.Format == PixelFormats.Pbgra32)
        {
            pixels32 = new byte[len * 4];
            bitmapSource.CopyPixels(pixels32, Width * 4, 0);
            IM.Resize(Width, Height);
            IR.Resize(Width, Height);
            IG.Resize(Width, Height);
            IB.Resize(Width, Height);
            int o = 0;
            // Each pass reads three bytes and advances i three times in the body; the for
            // increment then steps over the alpha byte. Pixel 0 reads bytes 0 to 2 and pixel 1
            // starts at byte 4.
            for (i = 0; i < len*4; i++)
            {
                IB[o] = pixels32[i]; i++;
                IG[o] = pixels32[i]; i++;
                IR[o] = pixels32[i]; i++;  //skip the fourth byte
                int off = ((int)IB[o] + (int)IG[o] + (int)IR[o]) / 3;
                IM[o] = (byte)off;
                o++;
            }
            *Type = 210;
        }
        else if (bitmapSource.Format == PixelFormats.Gray16)
        {
            pixels16 = new ushort[len];
            // The stride is given in bytes, two per value, while the buffer length counts ushort
            // elements.
            bitmapSource.CopyPixels(pixels16, Width * 2, 0);
            // The raw 16-bit values are kept in II as well as reduced into the byte planes.
            II.Resize(Width, Height);
            IM.Resize(Width, Height);
            IR.Resize(Width, Height);
            IG.Resize(Width, Height);
            IB.Resize(Width, Height);
            for (i = 0; i < len; i++)
            {
                II[i] = pixels16[i];
            }
            // The red plane receives F2ItoF2UC's byte version of II, and the green, blue and grey
            // planes are copied from it, so all four planes are equal.
            F2ItoF2UC(ref II, ref IR);  //we will consider this greyscale.
            for (i = 0; i < len; i++)
            {
                IG[i] = IR[i];
                IB[i] = IR[i];
                IM[i] = IR[i];
            }
            *Type = 201;
        }
        else if (bitmapSource.Format == PixelFormats.Gray32Float)
        {
            pixels32f = new float[len];
            // Each float takes four bytes, hence a stride of Width * 4 for a buffer sized in
            // elements; the raw values stay in IF.
            bitmapSource.CopyPixels(pixels32f, Width * 4, 0);
            IF.Resize(Width, Height);
            IM.Resize(Width, Height);
            IR.Resize(Width, Height);
            IG.Resize(Width, Height);
            IB.Resize(Width, Height);
            for (i = 0; i < len; i++)
            {
                IF[i] = pixels32f[i];
            }
            F2FtoF2UC(ref IF, ref IR);  //we will consider this greyscale.
            for (i = 0; i < len; i++)
            {
                IG[i] = IR[i];
                IB[i] = IR[i];
                IM[i] = IR[i];
            }
            *Type = 202;
        }
        else
        {
            // No plane has been resized at this point, so a rejected format leaves the caller's
            // data unchanged.
            return false;
        }

        return true;
    }
}
