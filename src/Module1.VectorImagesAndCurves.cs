using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

unsafe partial class Module1
{
    //<summary>
    /// Convertit une image en un tableau de gris et rend ses tailles
    // </summary>
    // <param name="bmp">In</param>
    // <param name="W">Out: largeur</param>
    // <param name="H">Out: hauteur</param>
    // <returns>le tableau</returns>
    unsafe static internal int* BmpToI(Bitmap bmp, int* W, int* H)
    {
        // Returns one int per pixel, row by row, with index j*W+i. Colour images are averaged to
        // grey, and 8-bit indexed images keep their raw index values.
        int i, j, l, m;
        System.Drawing.Imaging.BitmapData bmpData = null;
        byte[] s = null;

        *W = bmp.Width;
        *H = bmp.Height;
        int rowOffset;
        int* p;
        int* t1;
        int* t2;
        int* t3;
        int* t;
        uint count;
        // The product W*H is computed as an int and then cast to uint.
        count = (uint)(*W * *H);
        uint sizeP;
        // Pixel counts above 1073741823 would overflow a uint once multiplied by 4 bytes, so the
        // size saturates at the uint maximum instead of wrapping. For example, 1000 x 1000 pixels
        // gives 4,000,000 bytes.
        if (count <= 1073741823) sizeP = count * 4; else sizeP = uint.MaxValue;
        p = (int*)malloc(sizeP);
        count = (uint)(*W * *H);
        uint sizeT1;
        if (count <= 1073741823) sizeT1 = count * 4; else sizeT1 = uint.MaxValue;
        t1 = (int*)malloc(sizeT1);
        count = (uint)(*W * *H);
        uint sizeT2;
        if (count <= 1073741823) sizeT2 = count * 4; else sizeT2 = uint.MaxValue;
        t2 = (int*)malloc(sizeT2);
        count = (uint)(*W * *H);
        uint sizeT3;
        if (count <= 1073741823) sizeT3 = count * 4; else sizeT3 = uint.MaxValue;
        t3 = (int*)malloc(sizeT3);

        // RectangleF(X,Y,Width,Height); 
        System.Drawing.Rectangle r0 = new System.Drawing.Rectangle(0, 0, *W, *H);
        Rectangle R0 = r0;
        bmpData = bmp.LockBits(R0, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);
        IntPtr ptr = bmpData.Scan0;
        s = new byte[bmpData.Stride * bmpData.Height];
        System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, s, 0, bmpData.Stride * bmpData.Height);
        l = 0;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
        {
            for (j = 0; j < *H; j++)
            {
                // Each row starts at j*Stride, not j*W*3, because rows are padded to a multiple of
                // 4 bytes. A 5-pixel row at 24 bits holds 15 bytes of data but has a stride of 16.
                rowOffset = j * bmpData.Stride;
                for (i = 0; i < *W; i++)
                {
                    // Three bytes per pixel in blue, green, red order. t1 gets blue and t3 gets
                    // red, which does not matter for the plain average below.
                    m = rowOffset + i * 3;
                    *(t1 + l) = s[m];
                    *(t2 + l) = s[m + 1];
                    *(t3 + l) = s[m + 2];
                    l++;
                }
            }
        }
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb || bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {

            for (j = 0; j < *H; j++)
            {
                rowOffset = j * bmpData.Stride;
                for (i = 0; i < *W; i++)
                {
                    // Four bytes per pixel. The fourth byte, alpha or unused, is skipped and has
                    // no effect on the grey value.
                    m = rowOffset + i * 4;
                    *(t1 + l) = s[m];
                    *(t2 + l) = s[m + 1];
                    *(t3 + l) = s[m + 2];
                    l++;
                }
            }
        }
        // The stored palette index is copied as is. The palette is not consulted, so this is grey
        // only when the palette maps index n to grey n.
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
        {
            for (j = 0; j < *H; j++)
            {
                rowOffset = j * bmpData.Stride;
                for (i = 0; i < *W; i++)
                {
                    *(p + l) = s[rowOffset + i];
                    l++;
                }
            }
            bmp.UnlockBits(bmpData);
            free(t1);
            free(t3);
            free(t2);
            t = p;
        }
        else
        {
            // Integer mean that truncates: (10 + 20 + 31) / 3 gives 20.
            bmp.UnlockBits(bmpData);
            for (i = 0; i < *W * *H; i++)
                *(p + i) = (*(t1 + i) + *(t2 + i) + *(t3 + i)) / 3;
            free(t1);
            free(t3);
            free(t2);
            t = p;
        }
        return t;
    }

    // <summary>
    /// Convertit une image en un tableau d'octets de gris et rend ses tailles
    // </summary>
    // <param name="bmp">In</param>
    // <param name="W">Out: largeur</param>
    // <param name="H">Out: hauteur</param>
    // <returns>le tableau</returns>
    unsafe static internal byte* BmpToUC(Bitmap bmp, int* W, int* H)
    {
        // Byte version of BmpToI, with the same layout and format rules. Each value stays within
        // 0..255.
        int i, j, l, m;
        System.Drawing.Imaging.BitmapData bmpData = null;
        byte[] s = null;
        *W = bmp.Width;
        *H = bmp.Height;
        int rowOffset;
        byte* p;
        byte* t1;
        byte* t2;
        byte* t3;
        byte* t;

        // RectangleF(X,Y,Width,Height); 
        System.Drawing.Rectangle r0 = new System.Drawing.Rectangle(0, 0, *W, *H);
        Rectangle R0 = r0;
        p = (byte*)malloc((uint)(*W * *H));
        t1 = (byte*)malloc((uint)(*W * *H));
        t2 = (byte*)malloc((uint)(*W * *H));
        t3 = (byte*)malloc((uint)(*W * *H));

        bmpData = bmp.LockBits(R0, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);
        IntPtr ptr = bmpData.Scan0;
        s = new byte[bmpData.Stride * bmpData.Height];
        System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, s, 0, bmpData.Stride * bmpData.Height);
        l = 0;
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
        {
            for (j = 0; j < *H; j++)
            {
                rowOffset = j * bmpData.Stride;
                for (i = 0; i < *W; i++)
                {
                    m = rowOffset + i * 3;
                    *(t1 + l) = s[m];
                    *(t2 + l) = s[m + 1];
                    *(t3 + l) = s[m + 2];
                    l++;
                }

            }

        }
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb || bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {

            for (j = 0; j < *H; j++)
            {
                rowOffset = j * bmpData.Stride;
                for (i = 0; i < *W; i++)
                {
                    m = rowOffset + i * 4;
                    *(t1 + l) = s[m];
                    *(t2 + l) = s[m + 1];
                    *(t3 + l) = s[m + 2];
                    l++;
                }

            }
        }
        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
        {
            for (j = 0; j < *H; j++)
            {
                rowOffset = j * bmpData.Stride;
                for (i = 0; i < *W; i++)
                {
                    *(p + l) = s[rowOffset + i];
                    l++;
                }
            }
            bmp.UnlockBits(bmpData);
            free(t1);
            free(t3);
            free(t2);
            t = p;
        }
        else
        {
            bmp.UnlockBits(bmpData);
            // The mean of three bytes is at most 255, so the byte cast never truncates.
            for (i = 0; i < *W * *H; i++)
                *(p + i) = (byte)((*(t1 + i) + *(t2 + i) + *(t3 + i)) / 3);

            free(t1);
            free(t3);
            free(t2);
            t = p;
        }
        return t;
    }

    /**
    *  
    *  @param char *fn In, le nom du fichier tiff
    *  @return int Out, le nombre de tranches des images du tiff.
    */
    unsafe static internal int TiffMPGetZ(string fn)
    {
        FileStream f = null;
        int nz;
        TiffBitmapDecoder tiffDecoder = null;
        if (!File.Exists(fn)) return 0;
        // Create TIFF decoder
        using (f = File.Open(fn, FileMode.Open,FileAccess.Read))
        {
            tiffDecoder = new TiffBitmapDecoder(f, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            nz = tiffDecoder.Frames.Count;
        }
        return nz;
    }

    /**
    *  
    *  @param char *fn In, le nom du fichier tiff
    *  @param int *W Out
    *  @param int *H Out
    *  @param int *Z Out
    */
    unsafe static internal bool TiffMPGetWHZ(string fn, int* W, int* H, int* Z)
    {
        TiffBitmapDecoder tiffDecoder = null;
        FileStream f = null;
        tiffDecoder = null;
        if (!File.Exists(fn)) return false;
        using (f = File.Open(fn, FileMode.Open,FileAccess.Read))
        {
            // Create TIFF decoder
            tiffDecoder = new TiffBitmapDecoder(f, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            *W = (int)tiffDecoder.Frames[0].Width;
            *H = (int)tiffDecoder.Frames[0].Height;
            *Z = tiffDecoder.Frames.Count;
        }
        return true;
    }

    /**
    *  
    *  @param char *fn In, le nom du fichier tiff
    *  @param int *number In/Out la tranche demandï¿½e
    *  @param UIntER **IM In/Out l'image
    *  @param UIntER **IMR In/Out l'image
    *  @param UIntER **IMG In/Out l'image
    *  @param UIntER **IMB In/Out l'image
    *  @return int -10 si c'est une image en gris 16 bits, le nombre de tranches sinon, 0 en cas d'echec.
    */
    unsafe static internal int TiffMPToV2UC(string fn, int* number, std.V2UC* IM, std.V2UC* IMR, std.V2UC* IMG, std.V2UC* IMB)
    {

        TiffBitmapDecoder tiffDecoder = null;

        if (!File.Exists(fn)) return 0;
        // Create TIFF decoder
        FileStream f = File.Open(fn, FileMode.Open,FileAccess.Read);
        tiffDecoder = new TiffBitmapDecoder(f, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
        // TIFF images may contain multiple images
        if (tiffDecoder.Frames.Count < 1)
        {
            f.Close();
            return 0;
        }
        // The requested frame index is clamped to the valid range and written back to the caller.
        // With 3 frames, a request of 7 becomes 2 and a request of -1 becomes 0.
        if (*number >= tiffDecoder.Frames.Count) *number = tiffDecoder.Frames.Count - 1;
        if (*number < 0) *number = 0;

        BitmapSource tiffFrame = tiffDecoder.Frames[*number];
        // The WPF frame is re-encoded as PNG in memory so that System.Drawing can load it as a
        // Bitmap.
        MemoryStream ms = new MemoryStream();
        BitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(tiffFrame));
        encoder.Save(ms);
        ms.Seek(0, SeekOrigin.Begin);
        Bitmap decodedBitmap = new Bitmap(ms);
        f.Close();
        BmpToV2UC(decodedBitmap, IM, IMR, IMG, IMB);
        decodedBitmap.Dispose();
        // The Gray16 test uses the source frame's format, because the Bitmap built from the PNG
        // may hold a different format. A 16-bit grey frame reports -10 instead of the frame count.
        if (tiffFrame.Format == System.Windows.Media.PixelFormats.Gray16) return -10;
        return tiffDecoder.Frames.Count;
    }

    unsafe static internal bool V2IToTiff16bits(std.V2I* I, string fn)
    {
        // Writes the plane as a single-frame 16-bit grey TIFF and returns false if creating the
        // image throws ArgumentException. Other exceptions reach the caller.
        int i, j, size1, size2;
        FileStream f;
        TiffBitmapEncoder tb = null;
        try
        {
            short[] IM = null;

            size1 = GetW(I);
            size2 = GetH(I);
            IM = new short[size1 * size2];
            for (j = 0; j < size2; j++)
            {
                for (i = 0; i < size1; i++)
                    IM[j * size1 + i] = (short)(*At(At(I, (uint)j), (uint)i));

            }
            tb = new TiffBitmapEncoder();
            System.Windows.Media.PixelFormat formatRGB;
            formatRGB = System.Windows.Media.PixelFormats.Gray16;
            BitmapSource img;
            // The stride is size1*2 because each Gray16 pixel takes 2 bytes.
            img = BitmapSource.Create(size1, size2, 96, 96, formatRGB, BitmapPalettes.Gray16, IM, size1 * 2);
            tb.Frames.Add(BitmapFrame.Create(img));
            f = File.Create(fn);
            tb.Save(f);
            f.Close();
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /**
    *
    **  @param char *fnIN In le nom du fichier.
    *  @param UIntER **IM In/Out, image des luminances
    *  @param UIntER **IR In/Out, image des rouges,
    *  @param UIntER **IG In/Out,image des verts
    *  @param UIntER **IB In/Out,image des bleus
    *  @return bool
    */
    unsafe static internal bool BmpToV2UC(string fnIN, std.V2UC* IM, std.V2UC* IR, std.V2UC* IG, std.V2UC* IB)
    {
        FileStream f = null;
        Bitmap decodedBitmap = null;
        TiffBitmapDecoder tiffDecoder=null;
        BitmapSource tiffFrame=null;
        MemoryStream ms = null;
        BitmapEncoder encoder = null;
        if (!File.Exists(fnIN)) return false;
        try
        {
            f = File.Open(fnIN, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                // The file is tried as a TIFF first. A FileFormatException falls back to letting
                // GDI+ decode the same file, which covers BMP, PNG, JPEG and similar files.
                tiffDecoder = new TiffBitmapDecoder(f, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                // TIFF images may contain multiple images
                if (tiffDecoder.Frames.Count < 1)
                {
                    f.Close();
                    return false;
                }
                // Only the first frame of a multi-page TIFF is used.
                tiffFrame = tiffDecoder.Frames[0];
                ms = new MemoryStream();
                encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(tiffFrame));
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                decodedBitmap = new Bitmap(ms);
                f.Close();
            }
            catch (FileFormatException)
            {
                // The failed TIFF attempt has moved the stream, so GDI+ reads a copy of the whole
                // file, which the bitmap keeps after the file is closed.
                f.Seek(0, SeekOrigin.Begin);
                ms = new MemoryStream();
                f.CopyTo(ms);
                decodedBitmap = new Bitmap(ms);
                f.Close();
            }
        }
        catch (OutOfMemoryException)
        {
            f.Close();
            return false;
        }
        catch (FileFormatException)
        {
            f.Close();
            return false;
        }
        catch (IOException)
        {
            // The IOException path can occur before the stream exists, so nothing is closed there.
            return false;
        }
        catch (ArgumentException)
        {
            if (f != null) f.Close();
            return false;
        }
        return BmpToV2UC(decodedBitmap, IM, IR, IG, IB);
    }

    /**
    *
    *  @param char *fnIN In le nom du fichier.
    *  @param int *W In/Out
    *  @param int *H In/Out
    *  @return int * la liste des pixels
    */
    unsafe static internal int* BmpToI(string fnIN, int* W, int* H)
    {
        FileStream f = null;
        int * l;
        Bitmap decodedBitmap = null;
        TiffBitmapDecoder tiffDecoder = null;
        BitmapSource b = null;
        MemoryStream ms = null;
        BitmapEncoder encoder = null;


        // A missing or unreadable file gives null, and W and H are then left unchanged.
        if (!File.Exists(fnIN)) return null;

        try
        {
            f = File.Open(fnIN, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                tiffDecoder = new TiffBitmapDecoder(f, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                // TIFF images may contain multiple images
                if (tiffDecoder.Frames.Count < 1)
                {
                    f.Close();
                    return null;
                }
                b = tiffDecoder.Frames[0];
                ms = new MemoryStream();
                encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(b));
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                decodedBitmap = new Bitmap(ms);
                f.Close();
            }
            catch (FileFormatException)
            {
                f.Seek(0, SeekOrigin.Begin);
                ms = new MemoryStream();
                f.CopyTo(ms);
                decodedBitmap = new Bitmap(ms);
                f.Close();
            }
        }
        catch (OutOfMemoryException)
        {
            f.Close();
            return null;
        }
        catch (FileFormatException)
        {
            f.Close();
            return null;
        }
        catch (IOException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            if (f != null) f.Close();
            return null;
        }
        l = BmpToI(decodedBitmap, W, H);
        return l;
    }

    unsafe static internal byte* V2UCToUC(std.V2UC* TR)
    {
        int i, j;
        int width, height;
        int outIndex;
        byte* t;
        height = GetH(TR);
        // An empty plane yields null rather than a zero-length buffer.
        if (height == 0) return null;
        width = GetW(TR);
        if (width == 0) return null;
        outIndex = 0;
        // Row-major copy: pixel (i, j) lands at j*width + i.
        t = (byte *)malloc((uint)(width * height));
        for (j = 0; j < height; j++)
        {
            for (i = 0; i < width; i++)
            {
                *(t + outIndex) = *At(At(TR, (uint)j), (uint)i);
                outIndex++;
            }
        }
        return t;
    }

    unsafe static internal Bitmap V2UCToBmp(std.V2UC* TR, std.V2UC* TG, std.V2UC* TB)
    {
        int i, j;
        Bitmap ret = null;
        System.Drawing.Imaging.BitmapData bmpData = null;
        int width, height, rowOffset;
        byte[] s = null;
        // Planes with differing sizes, or with zero size, produce a 1 x 1 bitmap, so callers never
        // receive null.
        if (GetW(TR) != GetW(TG) || GetW(TG) != GetW(TB)) return new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        if (GetH(TR) != GetH(TG) || GetH(TG) != GetH(TB)) return new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        width = GetW(TR);
        height = GetH(TR);
        if (width <= 0 || height <= 0) return new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        ret = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        // RectangleF(X,Y,Width,Height); 
        Rectangle R0 = new Rectangle(0, 0, ret.Width, ret.Height);
        bmpData = ret.LockBits(R0, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        IntPtr ptr = bmpData.Scan0;
        s = new byte[bmpData.Stride * bmpData.Height];

        for (j = 0; j < height; j++)
        {
            rowOffset = j * bmpData.Stride;
            for (i = 0; i < width; i++)
            {
                // The 24-bit layout stores each pixel as blue, green, red bytes.
                s[rowOffset + i * 3] = *At(At(TB, (uint)j), (uint)i);
                s[rowOffset + i * 3 + 1] = *At(At(TG, (uint)j), (uint)i);
                s[rowOffset + i * 3 + 2] = *At(At(TR, (uint)j), (uint)i);
            }
        }
        IntPtr ptr2 = bmpData.Scan0;
        // The whole buffer, including row padding, is copied back in one call, then unlocked
        // before the bitmap is returned.
        System.Runtime.InteropServices.Marshal.Copy(s, 0, ptr2, bmpData.Stride * bmpData.Height);
        ret.UnlockBits(bmpData);
        return ret;
    }

    /**
    *  @param UIntER *TR In
    *  @return bmp
    */
    unsafe static internal Bitmap V2UCToBmp(std.V2UC* TR)
    {
        // Passing the same plane three times gives a grey colour image.
        Bitmap ret = V2UCToBmp(TR, TR, TR);
        return ret;
    }

    /**
     *  @param UIntER *TR In
   *  @param UIntER *TG In
   *  @param UIntER *TB In
    *  @param char *fnOUT In fichier bmp.
    *  @return bool
    */
    unsafe static internal bool V2UCToBmp(std.V2UC* TR, std.V2UC* TG, std.V2UC* TB, string fnOUT)
    {
        int i, j;
        Bitmap ret = null;
        System.Drawing.Imaging.BitmapData bmpData = null;
        int width, height, rowOffset;
        byte[] s = null;
        if (GetW(TR) != GetW(TG) || GetW(TG) != GetW(TB)) return false;
        if (GetH(TR) != GetH(TG) || GetH(TG) != GetH(TB)) return false;
        width = GetW(TR);
        height = GetH(TR);
        // The Bitmap constructor throws ArgumentException for a zero or too-large size, and that
        // is reported as false.
        try {
            ret = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        }
        catch(ArgumentException) {
            return false;
        }
        // RectangleF(X,Y,Width,Height); 
        Rectangle R0 = new Rectangle(0, 0, ret.Width, ret.Height);
        bmpData = ret.LockBits(R0,System.Drawing.Imaging.ImageLockMode.ReadWrite,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        IntPtr ptr = bmpData.Scan0;
        s = new byte[bmpData.Stride * bmpData.Height];
        
        for (j = 0;j < height; j++) {
            rowOffset = j * bmpData.Stride;
            for (i = 0;i < width; i++) {
                s[rowOffset + i * 3] = *At(At(TB, (uint)j), (uint)i);
                s[rowOffset + i * 3 + 1] = *At(At(TG, (uint)j), (uint)i);
                s[rowOffset + i * 3 + 2] = *At(At(TR, (uint)j), (uint)i);
            }
        }
        IntPtr  ptr2 = bmpData.Scan0;
        System.Runtime.InteropServices.Marshal.Copy(s, 0, ptr2, bmpData.Stride * bmpData.Height);
        ret.UnlockBits(bmpData);
        try {
            // Save failures from GDI+ arrive as ExternalException and are reported as false.
            ret.Save(fnOUT, System.Drawing.Imaging.ImageFormat.Bmp);
        }
        catch (System.Runtime.InteropServices.ExternalException) {
            return false;
        }
        finally {
            ret.Dispose();
        }
        return true;
    }

    /**
     *  @param UIntER *TR In
    *  @param char *fnOUT In fichier bmp.
    *  @return bool
    */
    unsafe static internal bool V2UCToBmp(std.V2UC* TR, string fnOUT)
    {
        bool r = V2UCToBmp(TR, TR, TR, fnOUT);
        return r;
    }

    /**
  *  @param ARW *T In/Out un tableau de double
  *  @return double[], Out le tableau CSharp
  */
    unsafe static internal double[] ToCLIArray(std.V1D* T)
    {
        uint i;
        double[] array = new double[0];
        // An empty source gives a zero-length array, never null.
        if (SizeOf(T) == 0) return array;
        array = new double[(int)SizeOf(T)];
        for (i = 0; i < SizeOf(T); i++) array[(int)i] = *At(T, i);
        return array;
    }

    unsafe static internal List<double> ToList(std.V1D* T) {
        uint i;
        List<double> liste = new List<double>(0);
        // An empty source gives an empty list, never null.
        if (SizeOf(T) == 0) return liste;
        liste = new List<double>((int)SizeOf(T));
        for (i = 0; i < SizeOf(T); i++) liste.Add(*At(T, i));
        return liste;
    }

    
    /**
    *  @param char *fn In le nom du fichier CSV
    *  @param ARW *tabMinute In, liste d'abscisses 
    *  @param ARW *tabIntensity In, liste des ordonnï¿½es
    *  Construit un fichier CSV (rapport mscdat) du chemin de croissance.
    */
    unsafe static internal void SauvegardeARW(string fn,std.V1D *tabMinute, std.V1D *tabIntensity){
        uint i;
        StreamWriter sw = null;
        // The file is always overwritten.
        sw = new StreamWriter(fn);
        // When the two lists differ in length, the file is still created but left empty.
        if (SizeOf(tabMinute) == SizeOf(tabIntensity)) {
            for (i = 0;i < SizeOf(tabMinute); i++) {
                double inten = *At(tabIntensity, i);
                double t = *At(tabMinute, i);
                // The numbers use the current culture's decimal separator. The field separator is
                // a semicolon, so a decimal comma does not clash with it.
                sw.WriteLine((t.ToString() + ";") + inten.ToString());
            }
        }
        sw.Close();
    }

    /**
    *  @param  char *fn le nom du fichier cur
    *  @return char* le traï¿½tement
    */
    static internal string LectureTITRECUR(string fn)
    {
        FileStream myFile = null;
        string s = null;
        StreamReader lineReader = null;
        if (File.Exists(fn))
        {
            try
            {
                // Open the file for reading and writing
                myFile = new FileStream(fn, FileMode.Open);
                // Display the text in the file to the console
                lineReader = new StreamReader(myFile);
                // The whole file is locked while it is read, so other processes cannot write to it
                // in the meantime.
                myFile.Lock(0, myFile.Length);
            }
            catch(Exception) {
                if ( myFile!=null) myFile.Close();
                return "";
            }
            // A file with no NEWTITRE marker, or an open failure, gives an empty string.
            s = lineReader.ReadLine();
            while (s != null) {
                // The title is the line after the first NEWTITRE marker. If the marker is the last
                // line, ReadLine gives null and null is returned.
                if (s == "NEWTITRE") {
                    s = lineReader.ReadLine();
                    myFile.Unlock(0, myFile.Length);
                    lineReader.Close();
                    return s;
                }
                s=lineReader.ReadLine();
            }
            myFile.Unlock(0, myFile.Length);
            lineReader.Close();
        }
        return "";
    }

    unsafe static internal bool LectureXYLEGENDTITRECUR(string fn, ref string Titre, ref string XLegend, ref string YLegend, bool *xcenter, bool *ycenter)
    {
        FileStream myFile = null;
        StreamReader lineReader = null;
        string s1 = null;
        if (File.Exists(fn))
        {
            try
            {
                // Open the file for reading and writing
                myFile = new FileStream(fn, FileMode.Open);
                // Display the text in the file to the console
                lineReader = new StreamReader(myFile);
                myFile.Lock(0,myFile.Length);
            }
            catch (Exception)
            {
                if ( myFile!=null) myFile.Close();
                // The method returns true even when the file is missing or cannot be opened. In
                // that case the ref strings and centre flags keep the caller's values.
                return true;
            }
            s1=lineReader.ReadLine();
            while (s1!=null)
            {
                // Every marker is checked on every line, so a later occurrence overwrites an
                // earlier one. The CENTER variants set the flag to true and the plain variants set
                // it to false.
                if (s1 =="NEWTITRE") 
                {
                    Titre = lineReader.ReadLine();
                }
                if (s1 == "NEWLEGENDX")
                {
                    XLegend = lineReader.ReadLine();
                    *xcenter = false;
                }
                if (s1 == "NEWLEGENDY")
                {
                    YLegend = lineReader.ReadLine();
                    *ycenter = false;
                }
                if (s1 == "NEWLEGENDXCENTER")
                {
                    XLegend = lineReader.ReadLine();
                    *xcenter = true;
                }
                if (s1 == "NEWLEGENDYCENTER")
                {
                    YLegend = lineReader.ReadLine();
                    *ycenter = true;
                }
                s1=lineReader.ReadLine();
            }
            myFile.Unlock(0, myFile.Length);
            lineReader.Close();
        }
        return true;
    }

    /**
    *  Construit un fichier de courbe dotNET.
    *  @param char *fn le nom du fichier
    *  @param ARW *tabMinute les abscisses 
    *  @param ARW *tabIntensity Les ordonnï¿½es
    *  @param int _tt L'ï¿½paisseur
    *  @param unsigned char tR
    *  @param unsigned char tG
    *  @param unsigned char tB
    *  @param unsigned char tA
    *  @param bool notnew 
    */
    unsafe static internal void SauvegardeCUR(string fn,std.V1D *tabMinute, std.V1D *tabIntensity,int _tt, byte tR, byte tG, byte tB, byte tA, bool notnew)
    {
        uint i;
        StreamWriter sw = null;
        int _tt1;
        // When notnew is true the block is appended, so one file can hold several curves, each
        // starting with NEW.
        sw = new StreamWriter(fn, notnew);
        // Block layout: NEW, thickness, R, G, B, A, each on its own line, then one "x y" line per
        // point.
        sw.WriteLine("NEW");
        _tt1=_tt;
        // A thickness of 0 is written as 1. Other values, including negative ones, pass through
        // unchanged.
        if (_tt1==0) _tt1=1;
        double ordinate, abscissa;
        byte tR1, tG1, tB1, tA1;
        int t1=_tt1;
        sw.WriteLine(t1.ToString());
        tR1=tR;
        sw.WriteLine(tR1.ToString());
        tG1=tG;
        sw.WriteLine(tG1.ToString());
        tB1=tB;
        sw.WriteLine(tB1.ToString());
        tA1=tA;
        sw.WriteLine(tA1.ToString());
        // When the lengths differ, only the header is written, which leaves a curve with no
        // points.
        if (SizeOf(tabMinute) == SizeOf(tabIntensity)) {
            for (i = 0;i < SizeOf(tabMinute); i++) {
                ordinate = *At(tabIntensity, i);
                abscissa = *At(tabMinute, i);
                // The space separator with culture-dependent numbers means a comma decimal writes
                // "1,5 2,25".
                sw.WriteLine((abscissa.ToString() + " ") + ordinate.ToString());
            }
        }
        sw.Close();
    }

    /**
    *  Construit un fichier de courbe dotNET, avec le point comme separateur decimal.
    *  @param char *fn le nom du fichier
    *  @param ARW *tabMinute les abscisses 
    *  @param ARW *tabIntensity Les ordonnï¿½es
    *  @param int _tt L'ï¿½paisseur
    *  @param unsigned char tR
    *  @param unsigned char tG
    *  @param unsigned char tB
    *  @param unsigned char tA
    *  @param bool notnew 
    */
    unsafe static internal void SauvegardeForceDotCUR(string fn, std.V1D *tabMinute, std.V1D *tabIntensity, int _tt, byte tR, byte tG, byte tB, byte tA, bool notnew)
    {
        uint i;
        StreamWriter sw = null;
        int _tt1;
        CultureInfo dotCulture = null;
        sw = new StreamWriter(fn, notnew);
        // English formatting forces a dot as the decimal separator, so the file reads the same
        // whatever the machine's culture.
        dotCulture = CultureInfo.CreateSpecificCulture("en-EN");
        sw.WriteLine("NEW");
        _tt1=_tt;
        if (_tt1==0) _tt1=1;
        double ordinate, abscissa;
        byte tR1, tG1, tB1, tA1;
        int t1=_tt1;
        // The header integers use the default ToString. They have no fractional part, so culture
        // does not affect them.
        sw.WriteLine(t1.ToString());
        tR1=tR;
        sw.WriteLine(tR1.ToString());
        tG1=tG;
        sw.WriteLine(tG1.ToString());
        tB1=tB;
        sw.WriteLine(tB1.ToString());
        tA1=tA;
        sw.WriteLine(tA1.ToString());
        if (SizeOf(tabMinute) == SizeOf(tabIntensity)) {
            for (i = 0;i < SizeOf(tabMinute); i++) {
                ordinate = *At(tabIntensity, i);
                abscissa = *At(tabMinute, i);
                sw.WriteLine((abscissa.ToString(dotCulture) + " ") + ordinate.ToString(dotCulture));
            }
        }
        sw.Close();
    }
}
