/*
 * Moves image data between the program's native channel containers and files, GDI+ bitmaps, the
 * WPF clipboard and display planes. The export methods build a bitmap from one or three 2D planes
 * and save it as PNG, TIFF or BMP, turning any exception into false. BmpToV2UC goes the other way,
 * splitting a locked bitmap's bytes into red, green, blue and gray planes. F2UCPourAffichage sizes
 * the output planes to the view divided by fact, fills them through MiseAEchelle and only then
 * applies the colour table. GetW, GetH, GetZ and Resize treat 1D, 2D and 3D containers as nested
 * lists, outermost level first. The raw writers can put the volume size into the file name, and
 * RawType parses it back.
 */
using System;
using System.Runtime.InteropServices;
using std;

using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using System.Windows.Media;
using System.Windows.Media.Imaging;

using PixelFormat = System.Drawing.Imaging.PixelFormat;

internal partial class Module1
{
    /// <summary>
    /// Builds a bitmap from the three planes and writes it to fn as PNG. Any exception is caught
    /// and reported as false, whether it comes from building the bitmap, opening the file or
    /// encoding. The finally block closes the stream and disposes the bitmap on both paths. Closing
    /// the stream a second time, after the Close inside try, has no further effect.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F2UCToPng(F2UC* TR, F2UC* TG, F2UC* TB, string fn)
    {
        FileStream fs = null;

        Bitmap bmp = null;

        try
        {
            bmp = F2UCToBmp(TR, TG, TB);
            fs = new FileStream(fn, FileMode.Create);
            // The file is created before encoding; a failure during Save returns false and may
            // leave a partial file.
            bmp.Save(fs, ImageFormat.Png);
            fs.Close();
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
        finally
        {
            if (fs != null) fs.Close();
            if (bmp != null) bmp.Dispose();
        }
    }



    /// <summary>
    /// Same flow as F2UCToPng but encodes TIFF. FileMode.Create overwrites an existing file of the
    /// same name.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F2UCToTif(F2UC* TR, F2UC* TG, F2UC* TB, string fn)
    {
        FileStream fs = null;

        Bitmap bmp = null;

        try
        {
            bmp = F2UCToBmp(TR, TG, TB);
            fs = new FileStream(fn, FileMode.Create);
            bmp.Save(fs, ImageFormat.Tiff);
            fs.Close();
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
        finally
        {
            if (fs != null) fs.Close();
            if (bmp != null) bmp.Dispose();
        }
    }

    /// <summary>
    /// Single-plane variant: builds the bitmap from TR alone through the one-argument F2UCToBmp and
    /// saves it as BMP. It follows the same false-on-any-exception rule and cleanup as the PNG and
    /// TIFF writers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F2UCToBmp(F2UC* TR, string fn)
    {
        FileStream fs = null;

        Bitmap bmp = null;

        try
        {
            bmp = F2UCToBmp(TR);
            fs = new FileStream(fn, FileMode.Create);
            bmp.Save(fs, ImageFormat.Bmp);
            fs.Close();
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
        finally
        {
            if (fs != null) fs.Close();
            if (bmp != null) bmp.Dispose();
        }
    }

    /// <summary>
    /// Blends three channel planes onto bmp in place and returns a 32bpp premultiplied-alpha copy
    /// of the result. The three planes must share one size that equals the bitmap's, and bmp must
    /// be 24bpp. If any check fails, a new 1x1 24bpp bitmap is returned and bmp is left untouched.
    /// compose weighs the planes against the existing pixels: 255 keeps only the planes and 0 keeps
    /// only the bitmap.
    /// </summary>
    unsafe internal static Bitmap F2UCToBmpWithCompose(Bitmap bmp, F2UC* TR, F2UC* TG, F2UC* TB, byte compose)

    {
        Bitmap output = null;

        System.Drawing.Imaging.BitmapData bitmapData = null;
        byte[] pixelBytes = null;

        int i, j, k, x, y;

        byte value;

        int planeWidth, planeHeight;

        if ((WidthOf(TR) != WidthOf(TG)) || (WidthOf(TG) != WidthOf(TB)))
        {
            output = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
        }
        else
        {

            if ((HeightOf(TR) != HeightOf(TG)) || (HeightOf(TG) != HeightOf(TB)))
            {
                output = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
            }
            else
            {
                planeWidth = WidthOf(TR);
                planeHeight = HeightOf(TR);

                // The running counter k walks width times height entries of each plane, so the
                // bitmap must be exactly the planes' size. If it isn't, the 1x1 placeholder is
                // returned.
                if ((planeWidth != bmp.Width) || (planeHeight != bmp.Height))

                {
                    output = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
                }
                else
                {
                    // Only 24bpp is accepted because the loop below steps three bytes per pixel.
                    if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                    {
                        output = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
                    }
                    else
                    {
                        Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height); ;

                        // Lock the bitmap's bits.  
                        bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

                        // Get the address of the first line.
                        IntPtr ptr = bitmapData.Scan0;

                        // Declare an array to hold the bytes of the bitmap.
                        pixelBytes = new byte[bitmapData.Stride * bitmapData.Height];
                        // Copies the whole locked buffer, row padding included, so indPix below
                        // can use Stride to find the start of each row.
                        System.Runtime.InteropServices.Marshal.Copy(ptr, pixelBytes, 0, bitmapData.Stride * bitmapData.Height);

                        k = 0;


                        for (j = 0; j < planeHeight; j++)
                        {
                            int rowStart = j * bitmapData.Stride;
                            for (i = 0; i < planeWidth; i++)
                            {
                                int indPix = rowStart + (i * 3);
                                // The pixel's bytes are blue, green, red, so TB meets the first
                                // and TR the third.
                                value = *At(TB, k);
                                // Weighted average with integer division. Example: compose 64,
                                // plane value 200 and existing byte 100 give (64*200 +
                                // 191*100)/255 = 31900/255 = 125. The largest numerator is
                                // 255*255, so x always fits a byte.
                                x = (int)((compose * value + (255 - compose) * pixelBytes[indPix]) / 255);
                                pixelBytes[indPix] = (byte)x;

                                value = *At(TG, k);
                                x = (int)((compose * value + (255 - compose) * pixelBytes[indPix + 1]) / 255);
                                pixelBytes[indPix + 1] = (byte)x;


                                value = *At(TR, k);
                                x = (int)((compose * value + (255 - compose) * pixelBytes[indPix + 2]) / 255);
                                pixelBytes[indPix + 2] = (byte)x;
                                // k walks the channel buffers in row-major order, one step per
                                // pixel, so the channel buffers must be laid out row by row with
                                // exactly planeWidth entries per row.
                                k++;
                            }
                        }

                        ptr = bitmapData.Scan0;

                        // The blended bytes are copied back before UnlockBits, which is what makes
                        // the change appear in bmp itself and in the clone taken next.
                        System.Runtime.InteropServices.Marshal.Copy(pixelBytes, 0, ptr, bitmapData.Stride * bitmapData.Height);
                        bmp.UnlockBits(bitmapData);
                        // Clone converts to Format32bppPArgb. The returned bitmap is separate from
                        // bmp, which keeps the blended pixels and stays with the caller.
                        output = bmp.Clone(rect, PixelFormat.Format32bppPArgb);

                    }
                }
            }
        }
        return output;

    }

    /// <summary>
    /// Prepares a colour view of three source planes. The output planes are resized to the view
    /// size divided by fact, and each source is scaled into its output with the same offset and
    /// target size. The colour table is applied last. Example: WB 800, HB 600 and fact 2 give
    /// 400x300 planes. fact must not be zero, because every size and offset is divided by it.
    /// Returns true on every path.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F2UCPourAffichage(F2UC* IM0R, F2UC* IM0G, F2UC* IM0B, F2UC* IMR, F2UC* IMG, F2UC* IMB, int WB, int HB, cLUT* CLUT,
                                                  System.Int32 decalX, System.Int32 decalY, System.Double s, System.Int32 fact)
    {

        // Integer division truncates, so WB 801 with fact 2 gives 400 columns.
        Resize(IMR, WB / fact, HB / fact);
        Resize(IMG, WB / fact, HB / fact);
        Resize(IMB, WB / fact, HB / fact);

        int horIN, verIN;

        // Reads the width and height of IM0R, scaled by s; the result is
        // then divided by fact like the offsets, so fact 2 halves both the target size and the
        // shift.
        horIN = (int)(IM0R->nx * (s));
        verIN = (int)(IM0R->ny * (s));

        // Example: nx 1000, s 0.5 and fact 2 give horIN 500 and a target width of 250, and decalX
        // 30 becomes 15. All three channels get identical offset and size arguments.
        MiseAEchelle(IM0R, IMR, (decalX / fact), (decalY / fact), (horIN / fact), (verIN / fact), 0, -1, 0, -1, (byte)64);
        MiseAEchelle(IM0G, IMG, (decalX / fact), (decalY / fact), (horIN / fact), (verIN / fact), 0, -1, 0, -1, (byte)64);
        MiseAEchelle(IM0B, IMB, (decalX / fact), (decalY / fact), (horIN / fact), (verIN / fact), 0, -1, 0, -1, (byte)64);

        // The colour table runs only after all three planes are filled, so it sees the scaled
        // values of every channel.
        ApplyLUT(CLUT, IMR, IMG, IMB);

        return (true);
    }

    /// <summary>
    /// Prepares a colour view of a volume. Type 310 takes three separate channel volumes and fills
    /// each output plane from its own volume. Any other Type takes the single volume VOL. Both
    /// paths apply the colour table last and return true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F3UCPourAffichage(int Type, cLUT *CLUT, F3UC* VOL, F3UC* VOLR, F3UC* VOLG, F3UC* VOLB,
                                                  F2UC* IMR, F2UC* IMG, F2UC* IMB, int WB, int HB, int Plan3D, int Axe3D,
                                                  int decalX, int decalY, double scale, int fAcc)
    {
        if(Type == 310)
        {
            // Each channel call receives the same Plan3D, Axe3D, offsets, scale and fAcc, so the
            // three channel images are built with identical settings.
            F3UCPourAffichage(VOLR, IMR, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);
            F3UCPourAffichage(VOLG, IMG, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);
            F3UCPourAffichage(VOLB, IMB, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);
            
            ApplyLUT(CLUT, IMR, IMG, IMB);
            return(true);
        }
        else
            {
            // The single-volume overload receives all three output planes at once and fills them
            // itself before the colour table is applied.
            F3UCPourAffichage(VOL, IMR, IMG, IMB, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);    
            ApplyLUT(CLUT, IMR, IMG, IMB);
            return (true);
        }
    }


    /// <summary>
    /// Draws three source planes into existing output planes using the same offset and size
    /// arithmetic as F2UCPourAffichage. Unlike that method, it calls MiseAEchelleWithoutInit,
    /// leaves the output sizes unchanged and skips ApplyLUT, so sizing and colouring stay with the
    /// caller. fact must not be zero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F2UCAddPourAffichage(F2UC* IM0R, F2UC* IM0G, F2UC* IM0B, F2UC* IMR, F2UC* IMG, F2UC* IMB, int WB, int HB,
                                                  System.Int32 decalX, System.Int32 decalY, System.Double s, System.Int32 fact)
    {
        int horIN, verIN;

        // Same scaling as the colour path: nx 1000 at s 0.25 gives 250, and fact 2 then gives a
        // target width of 125.
        horIN = (int)(IM0R->nx * (s));
        verIN = (int)(IM0R->ny * (s));

        MiseAEchelleWithoutInit(IM0R, IMR, (decalX / fact), (decalY / fact), (horIN / fact), (verIN / fact), 0, -1, 0, -1);
        MiseAEchelleWithoutInit(IM0G, IMG, (decalX / fact), (decalY / fact), (horIN / fact), (verIN / fact), 0, -1, 0, -1);
        MiseAEchelleWithoutInit(IM0B, IMB, (decalX / fact), (decalY / fact), (horIN / fact), (verIN / fact), 0, -1, 0, -1);

        return (true);
    }


    /// <summary>
    /// Grayscale entry point: passes IM as all three sources, so IMR, IMG and IMB start from
    /// identical values and any colour comes only from the colour table.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool F2UCPourAffichage(F2UC* IM, F2UC* IMR, F2UC* IMG, F2UC* IMB, int WB, int HB, cLUT* CLUT,
                                                  System.Int32 decalX, System.Int32 decalY, System.Double s, System.Int32 fact)
    {

        bool res = F2UCPourAffichage(IM, IM, IM, IMR, IMG, IMB, WB, HB, CLUT,
                                               decalX, decalY, s, fact);
        return(res);

    }

    /// <summary>
    /// Copies a single plane to the clipboard as an 8-bit gray image. The plane is read with one
    /// linear index from 0 to width*height-1, so its values must be stored row by row with exactly
    /// width entries per row. Returns false if the clipboard call throws. WPF clipboard access
    /// needs an STA thread.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool SendToClipboard(F2UC* I)
    {
        int i, w, h, rawSize;
        byte[] rawImage = null;

        w = WidthOf(I);
        h = HeightOf(I);
        rawSize = w * h;
        rawImage = new byte[rawSize];

        i = 0;


        for(i = 0; i < rawSize; i++)
        {
            rawImage[i] = *At(I, i);
        }

        BitmapSource bitMapSrc = null;

        System.Windows.Media.PixelFormat pixelFormat = PixelFormats.Gray8;
        // Stride equals w because Gray8 uses one byte per pixel and rawImage has no row padding.
        // The two 96 values set only the image's stated resolution.
        bitMapSrc = BitmapSource.Create(w, h, 96, 96, pixelFormat, BitmapPalettes.Gray256, rawImage, w);
        try
        {
            System.Windows.Clipboard.SetImage(bitMapSrc);
            // Reached only when SetImage returned without throwing.
            Console.WriteLine("SPECIAL CLIPBOARDLOAD CLIPBOARDIMAGE");
        }
        catch (Exception)
        {
            return (false);
        }
        return (true);
    }

    /// <summary>
    /// For 1D containers the width is the element count from SizeOf. The four overloads differ only
    /// in element type.
    /// </summary>
    internal unsafe static int GetW(V1F* I)
    {
        int w = (int)SizeOf(I);
        return (w);
    }

    internal unsafe static int GetW(V1D* I)
    {
        int w = (int)SizeOf(I);
        return (w);
    }

    internal unsafe static int GetW(V1I* I)
    {
        int w = (int)SizeOf(I);
        return (w);
    }

    internal unsafe static int GetW(V1UC* I)
    {
        int w = (int)SizeOf(I);
        return (w);
    }

    /// <summary>
    /// Sets a 1D container's length. W must not be negative, since the cast to uint turns -1 into
    /// 4294967295.
    /// </summary>
    internal unsafe static void Resize(V1F* T, int W)
    {
        SetSize(T, (uint)W);
    }

    internal unsafe static void Resize(V1I* T, int W)
    {
        SetSize(T, (uint)W);
    }

    internal unsafe static void Resize(V1UC* T, int W)
    {
        SetSize(T, (uint)W);
    }

    internal unsafe static void Resize(V1D* T, int W)
    {
        SetSize(T, (uint)W);
    }

    /// <summary>
    /// For 2D containers the outer level holds the rows, so the height is the outer count.
    /// </summary>
    internal unsafe static int GetH(V2F* I)
    {
        int h = (int)SizeOf(I);
        return (h);
    }

    internal unsafe static int GetH(V2D* I)
    {
        int h = (int)SizeOf(I);
        return (h);
    }

    internal unsafe static int GetH(V2I* I)
    {
        int h = (int)SizeOf(I);
        return (h);
    }

    internal unsafe static int GetH(V2UC* I)
    {
        int h = (int)SizeOf(I);
        return (h);
    }

    internal unsafe static int GetH(V2UI* I)
    {
        int h = (int)SizeOf(I);
        return (h);
    }

    /// <summary>
    /// Width is read from row 0 only, so it matches every row only when all rows share one length,
    /// as Resize below produces. At least one row must exist.
    /// </summary>
    internal unsafe static int GetW(V2F* I)
    {
        int w = (int)SizeOf(At(I, 0));
        return (w);
    }

    internal unsafe static int GetW(V2D* I)
    {
        int w = (int)SizeOf(At(I, 0));
        return (w);
    }

    internal unsafe static int GetW(V2I* I)
    {
        int w = (int)SizeOf(At(I, 0));
        return (w);
    }

    internal unsafe static int GetW(V2UC* I)
    {
        int w = (int)SizeOf(At(I, 0));
        return (w);
    }

    internal unsafe static int GetW(V2UI* I)
    {
        int w = (int)SizeOf(At(I, 0));
        return (w);
    }

    /// <summary>
    /// Sets the outer count to H rows, then gives each row W entries, so GetW and GetH read back W
    /// and H afterwards. Example: W 4 and H 3 give three rows of four.
    /// </summary>
    internal unsafe static void Resize(V2F* T, int W, int H)
    {
        int j;

        SetSize(T, (uint)H);
        for (j = 0; j < H; j++)
        {
            SetSize(At(T, (uint)j), (uint)W);
        }
    }

    internal unsafe static void Resize(V2D* T, int W, int H)
    {
        int j;

        SetSize(T, (uint)H);
        for (j = 0; j < H; j++)
        {
            SetSize(At(T, (uint)j), (uint)W);
        }
    }

    internal unsafe static void Resize(V2I* T, int W, int H)
    {
        int j;

        SetSize(T, (uint)H);
        for (j = 0; j < H; j++)
        {
            SetSize(At(T, (uint)j), (uint)W);
        }
    }

    internal unsafe static void Resize(V2UC* T, int W, int H)
    {
        int j;

        SetSize(T, (uint)H);
        for (j = 0; j < H; j++)
        {
            SetSize(At(T, (uint)j), (uint)W);
        }
    }

    internal unsafe static void Resize(V2UI* T, int W, int H)
    {
        int j;

        SetSize(T, (uint)H);
        for (j = 0; j < H; j++)
        {
            SetSize(At(T, (uint)j), (uint)W);
        }
    }

    /// <summary>
    /// For 3D containers the outer level holds Z planes, each plane holds rows and each row holds
    /// elements. GetH reads plane 0, and GetW reads row 0 of plane 0.
    /// </summary>
    internal unsafe static int GetZ(V3UC* I)
    {
        int z = (int)SizeOf(I);
        return (z);
    }

    internal unsafe static int GetH(V3UC* I)
    {
        int h = (int)SizeOf(At(I, 0));
        return (h);
    }

    internal unsafe static int GetW(V3UC* I)
    {
        int w = (int)SizeOf(At(At(I, 0), 0));
        return (w);
    }

    /// <summary>
    /// Gives the volume Z planes of H rows of W elements. Example: W 4, H 3 and Z 2 make 2 planes
    /// of 3 rows of 4, 24 elements in all. Every size must be non-negative because of the uint
    /// casts.
    /// </summary>
    internal unsafe static void Resize(V3UC* T, int W, int H, int Z)
    {
        int i, j;

        SetSize(T, (uint)Z);
        for (i = 0; i < Z; i++)
        {
            SetSize(At(T, (uint)i), (uint)H);
            for (j = 0; j < H; j++)
            {
                SetSize(At(At(T, (uint)i), (uint)j), (uint)W);
            }
    }
    }

    internal unsafe static int GetZ(V3I* I)
    {
        int z = (int)SizeOf(I);
        return (z);
    }

    internal unsafe static int GetH(V3I* I)
    {
        int h = (int)SizeOf(At(I, 0));
        return (h);
    }

    internal unsafe static int GetW(V3I* I)
    {
        int w = (int)SizeOf(At(At(I, 0), 0));
        return (w);
    }

    /// <summary>
    /// Same nesting and size rules as the V3UC overload, for int elements.
    /// </summary>
    internal unsafe static void Resize(V3I* T, int W, int H, int Z)
    {
        int i, j;

        SetSize(T, (uint)Z);
        for (i = 0; i < Z; i++)
        {
            SetSize(At(T, (uint)i), (uint)H);
            for (j = 0; j < H; j++)
            {
                SetSize(At(At(T, (uint)i), (uint)j), (uint)W);
            }
        }
    }
    internal unsafe static int GetZ(V3UI* I)
    {
        int z = (int)SizeOf(I);
        return (z);
    }

    internal unsafe static int GetH(V3UI* I)
    {
        int h = (int)SizeOf(At(I, 0));
        return (h);
    }

    internal unsafe static int GetW(V3UI* I)
    {
        int w = (int)SizeOf(At(At(I, 0), 0));
        return (w);
    }

    internal unsafe static void Resize(V3UI* T, int W, int H, int Z)
    {
        int i, j;

        SetSize(T, (uint)Z);
        for (i = 0; i < Z; i++)
        {
            SetSize(At(T, (uint)i), (uint)H);
            for (j = 0; j < H; j++)
            {
                SetSize(At(At(T, (uint)i), (uint)j), (uint)W);
            }
        }
    }

    internal unsafe static int GetZ(V3D* I)
    {
        int z = (int)SizeOf(I);
        return (z);
    }

    internal unsafe static int GetH(V3D* I)
    {
        int h = (int)SizeOf(At(I, 0));
        return (h);
    }

    internal unsafe static int GetW(V3D* I)
    {
        int w = (int)SizeOf(At(At(I, 0), 0));
        return (w);
    }

    internal unsafe static void Resize(V3D* T, int W, int H, int Z)
    {
        int i, j;

        SetSize(T, (uint)Z);
        for (i = 0; i < Z; i++)
        {
            SetSize(At(T, (uint)i), (uint)H);
            for (j = 0; j < H; j++)
            {
                SetSize(At(At(T, (uint)i), (uint)j), (uint)W);
            }
        }
    }

    internal unsafe static int GetZ(V3F* I)
    {
        int z = (int)SizeOf(I);
        return (z);
    }

    internal unsafe static int GetH(V3F* I)
    {
        int h = (int)SizeOf(At(I, 0));
        return (h);
    }

    internal unsafe static int GetW(V3F* I)
    {
        int w = (int)SizeOf(At(At(I, 0), 0));
        return (w);
    }

    internal unsafe static void Resize(V3F* T, int W, int H, int Z)
    {
        int i, j;

        SetSize(T, (uint)Z);
        for (i = 0; i < Z; i++)
        {
            SetSize(At(T, (uint)i), (uint)H);
            for (j = 0; j < H; j++)
            {
                SetSize(At(At(T, (uint)i), (uint)j), (uint)W);
            }
        }
    }



    /// <summary>
    /// Returns how many bytes each voxel takes in a raw file of W by H by Z voxels: the file length
    /// divided by the voxel count. Example: 400000 bytes at 100x100x10 gives 4. Returns 0 when the
    /// file is missing or a size is not positive. FileShare.ReadWrite lets the length be read while
    /// another handle has the file open for writing.
    /// </summary>
    internal static int RawType (string  fnIN, int W, int H, int Z)
    {
        BinaryReader binReader = null;

        if (!File.Exists(fnIN))
        {
            return (0);
        }
        // W, H and Z must all be positive, so the divisor below is never zero.
        if((W <= 0) || (H <= 0) || (Z <= 0))
        {
            return (0);
        }

        int siz = 0;
        try
        {
            FileStream fs = File.Open(fnIN, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            binReader = new BinaryReader(fs);
            // Integer division rounds down, so a length that is not a multiple of the voxel count
            // ignores the partial remainder. Closing the reader later also closes fs.
            siz = (int)binReader.BaseStream.Length / (W * H * Z);
        }
        catch (EndOfStreamException)
        {
            if (binReader != null) binReader.Close();
        }

        // Close the file.
        if (binReader != null) binReader.Close();
        return (siz);
    }

    /// <summary>
    /// Recovers W, H and Z from a file name ending in -W-H-Z, the pattern the raw writers below
    /// produce when indicWHZ is set. It then returns the per-voxel byte count from the overload
    /// above. Example: vol-256-128-64.raw yields Z from -64, H from -128 and W from -256.
    /// </summary>
    internal static int RawType(string fnIN)
    {
        string referenceFN = Path.GetFileNameWithoutExtension(fnIN);
        int W; int H; int Z;
        int res;
        
        try
        {
            // Each Substring starts at the hyphen, so the hyphen is part of the text handed to
            // GetIntFromStr, and the lines below make negative results positive. With fewer than
            // three hyphens, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException, so the method returns 0.
            Z = GetIntFromStr(referenceFN.Substring(referenceFN.LastIndexOf('-')));
            referenceFN = referenceFN.Substring(0, referenceFN.LastIndexOf('-'));
            H = GetIntFromStr(referenceFN.Substring(referenceFN.LastIndexOf('-')));
            referenceFN = referenceFN.Substring(0, referenceFN.LastIndexOf('-'));
            W = GetIntFromStr(referenceFN.Substring(referenceFN.LastIndexOf('-')));
        }
        catch (ArgumentOutOfRangeException)
        {
            return (0);
        }

        if (W < 0) W = -W;
        if (H < 0) H = -H;
        if (Z < 0) Z = -Z;

        res = RawType(fnIN, W, H, Z);

        return (res);
    }

    /// <summary>
    /// Writes a byte volume as headerless raw data, planes first, then rows, then columns, so x
    /// changes fastest. With indicWHZ the name becomes the base name plus -W-H-Z.raw in the same
    /// directory, dropping any original extension; out.dat for a 64x32x10 volume becomes
    /// out-64-32-10.raw. Exceptions from creating or writing reach the caller after the writer is
    /// closed. Otherwise the result is true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool V3UCToRaw(V3UC* IM, string fnOUT, [MarshalAs(UnmanagedType.U1)] bool indicWHZ)
    {
        int x, y, z;
        BinaryWriter binWriter = null;

        int  W, H, Z;
        string dir = null; string fn = null;

        // Sizes come from plane 0 and its row 0, so the loops assume every plane and row shares
        // them.
        W = GetW(IM);
        H = GetH(IM);
        Z = GetZ(IM);
        if (indicWHZ)
        {
            dir = Path.GetDirectoryName(fnOUT);
            fn = Path.GetFileNameWithoutExtension(fnOUT);
            fnOUT = Path.Combine(dir, fn + "-" + W + "-" + H + "-"+ Z + ".raw");
        }

        try
        {
            // Create a file to write to.
            binWriter =
                new BinaryWriter(File.Create(fnOUT));
            for (z = 0; z < Z; z++)
            {
                for (y = 0; y < H; y++)
                {
                    for (x = 0; x < W; x++)
                    {
                        binWriter.Write(*At(At(At(IM, (uint)z), (uint)y), (uint)x));
                    }
                }

            }
        }
        finally
        {
            if (binWriter != null) binWriter.Close();
        }

        return (true);

    }

    /// <summary>
    /// Same layout and naming as V3UCToRaw. Each voxel goes through the BinaryWriter overload for
    /// the element type At yields, so RawType on the result reports that type's byte size.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool V3DToRaw(V3D* IM, string fnOUT, [MarshalAs(UnmanagedType.U1)] bool indicWHZ)

    {
        int x, y, z;
        BinaryWriter binWriter = null;

        int W, H, Z;
        string dir = null; string fn = null;

        W = GetW(IM);
        H = GetH(IM);
        Z = GetZ(IM);
        if (indicWHZ)
        {
            dir = Path.GetDirectoryName(fnOUT);
            fn = Path.GetFileNameWithoutExtension(fnOUT);
            fnOUT = Path.Combine(dir, fn + "-" + W + "-" + H + "-" + Z + ".raw");
        }

        try
        {
            // Create a file to write to.
            binWriter =
                new BinaryWriter(File.Create(fnOUT));
            for (z = 0; z < Z; z++)
            {
                for (y = 0; y < H; y++)
                {
                    for (x = 0; x < W; x++)
                    {
                        binWriter.Write(*At(At(At(IM, (uint)z), (uint)y), (uint)x));
                    }
                }
            }
        }
        finally
        {
            if (binWriter != null) binWriter.Close();
        }

        return (true);

    }

    /// <summary>
    /// Same layout and naming as V3UCToRaw, but each voxel is read through an int pointer and
    /// written as a uint. The file therefore holds exactly four bytes per voxel, and RawType
    /// reports 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool V3UIToRaw(V3UI* IM, string fnOUT, [MarshalAs(UnmanagedType.U1)] bool indicWHZ)

    {
        int x, y, z;
        BinaryWriter binWriter = null;
        
        int W, H, Z;
        string dir = null; string fn = null;

        W = GetW(IM);
        H = GetH(IM);
        Z = GetZ(IM);
        if (indicWHZ)
        {
            dir = Path.GetDirectoryName(fnOUT);
            fn = Path.GetFileNameWithoutExtension(fnOUT);
            fnOUT = Path.Combine(dir, fn + "-" + W + "-" + H + "-" + Z + ".raw");
        }

        try
        {
            // Create a file to write to.
            binWriter =
                new BinaryWriter(File.Create(fnOUT));
            for (z = 0; z < Z; z++)
            {
                for (y = 0; y < H; y++)
                {
                    for (x = 0; x < W; x++)
                    {
                      
                        // Casting the int to uint keeps its bit pattern, and BinaryWriter writes
                        // those four bytes in little-endian order.
                        binWriter.Write((uint)(*((int*)At(At(At(IM, (uint)z), (uint)y), (uint)x))));
                    }
                }
             }
        }
        finally
        {
            if (binWriter != null) binWriter.Close();
        }

        return (true);

    }

    /// <summary>
    /// Splits a bitmap into red, green and blue planes plus a gray plane IM, all resized to the
    /// bitmap's size first. 24bpp and 32bpp pixels are split by byte position. 8bpp indexed pixels
    /// copy the raw index byte into all four planes without a palette lookup, then return early. On
    /// the other path, IM is afterwards set to the mean of whatever the three channel planes hold.
    /// Returns true on every path.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool BmpToV2UC(Bitmap bmp, V2UC* IM, V2UC* IR, V2UC* IG, V2UC* IB)
    {
        int i, j, ind;

        byte[] pixelBytes = null;
        System.Drawing.Imaging.BitmapData bitmapData = null;

        int width, height;
        width = bmp.Width;
        height = bmp.Height;
        Rectangle rect = new Rectangle(0, 0, width, height);

        Resize(IR, width, height);
        Resize(IG, width, height);
        Resize(IB, width, height);
        Resize(IM, width, height);

        // Lock the bitmap's bits.  
        bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
        
        // Get the address of the first line.
        IntPtr ptr = bitmapData.Scan0;
        
        // Declare an array to hold the bytes of the bitmap.
        pixelBytes = new byte[bitmapData.Stride * bitmapData.Height];

        // Copies Stride times Height bytes, row padding included, so the loops can index by byte
        // offset from each row start.
        System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, pixelBytes, 0, bitmapData.Stride * bitmapData.Height);

        if (bmp.PixelFormat == PixelFormat.Format24bppRgb)
        {
            for (j = 0; j < height; j++)
            {
                 int rowStart = j * bitmapData.Stride;
                for (i = 0; i < width; i++)
                {        
                    // 24bpp rows are stored by GDI+ in B,G,R byte order, so IB receives the first
                    // (blue) byte and IR the third, and the per-row Stride offset skips the
                    // padding that aligns each row to four bytes.
                    ind = (rowStart + (i * 3));
                    *At(At(IB, (uint)j), (uint)i) = pixelBytes[ind];
                    *At(At(IG, (uint)j), (uint)i) = pixelBytes[ind + 1];
                    *At(At(IR, (uint)j), (uint)i) = pixelBytes[ind + 2];

                }
            }
        }

        if (bmp.PixelFormat == PixelFormat.Format32bppRgb || bmp.PixelFormat == PixelFormat.Format32bppArgb)
        {
            for (j = 0; j < height; j++)
            {
                int rowStart = j * bitmapData.Stride;
                for (i = 0; i < width; i++)
                {
                    // 32bpp pixels are four bytes apart; the fourth (alpha or unused) byte is
                    // skipped, and the first three bytes go to IB, IG and IR as in the 24bpp case.
                    ind = (rowStart + (i * 4));
                    *At(At(IB, (uint)j), (uint)i) = pixelBytes[ind];
                    *At(At(IG, (uint)j), (uint)i) = pixelBytes[ind + 1];
                    *At(At(IR, (uint)j), (uint)i) = pixelBytes[ind + 2];

                }
            }
        }

        if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
        {
            for (j = 0; j < height; j++)
            {
                int rowStart = j*bitmapData.Stride;
                for (i = 0; i < width; i++)
                {
                    // One byte per pixel, so the offset is the row start plus the column.
                    ind = rowStart  + i;
                    *At(At(IR, (uint)j), (uint)i) = pixelBytes[ind];
                    *At(At(IG, (uint)j), (uint)i) = pixelBytes[ind];
                    *At(At(IB, (uint)j), (uint)i) = pixelBytes[ind];
                    *At(At(IM, (uint)j), (uint)i) = pixelBytes[ind];
                }
            }

            // This early exit unlocks the bits itself, because the UnlockBits in the else branch
            // is not reached from here.
            bmp.UnlockBits(bitmapData);
            
            return (true);
        }

        else
        {
            // Unlocking before the average loop works because that loop reads only the channel
            // planes, not the bitmap buffer.
            bmp.UnlockBits(bitmapData);
            for (j = 0; j < height; j++)
            {
                // Integer mean of the three channels: 30, 60 and 90 give 60, and the largest sum,
                // 765, gives 255, so the result fits one byte. It is stored through an sbyte
                // pointer, so in an unchecked context a value such as 200 is kept as the same bit
                // pattern.
                for (i = 0; i < width; i++)
                {
                    *((sbyte*)At(At(IM, (uint)j), (uint)i)) =
                           (sbyte)((*At(At(IR, (uint)j), (uint)i) + *At(At(IG, (uint)j), (uint)i) +
                            *At(At(IB, (uint)j), (uint)i)) / 3);

                }

            }
            return (true);
        }

    }

}
