/*
 * Image operations on F2UC byte planes, which are read both as v[y, x] and as a flat v[i] in row
 * order, plus XML settings readers and file helpers. Most routines that produce a new plane pass
 * it through Resize with the target size before writing; Extract and Quatro do not, so their
 * output plane must already have its final size. Colour work splits RGB into a grey plane and
 * three factor planes, and NVGRGBConvert reverses that split. Colour tables are filled by BuildLUT
 * from N, Low and High, which must be set first, and ApplyLUT then rewrites the channel planes in
 * place. Settings are read by chaining GetTag, GetAttribute and a string parser.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

unsafe partial class Module1
{
    /// <summary>
    /// Blends IM0 and IM1 with IM1 weighted opa percent, over the larger of the two widths and
    /// heights. Example: opa=25, IM0=200, IM1=40 gives (75*200 + 25*40)/100 = 160. An opa outside
    /// 0..100 returns false and leaves IMR untouched.
    /// </summary>
    internal static bool Mix(ref F2UC IM0, ref F2UC IM1, ref F2UC IMR, int opa)
    {
        if (opa < 0) return false;
        if (opa > 100) return false;

        int x, y;
        int h = IM0.h, w = IM0.w;
        int h1 = IM1.h, w1 = IM1.w;
        int hm = h, wm = w;


        if (h1 > hm) hm = h1;
        if (w1 > wm) wm = w1;

        // IMR takes the larger width and the larger height, so a cell covered by one image only
        // copies that image and a cell covered by neither stays 0.
        Resize(ref IMR, wm, hm);

        for(y=0;y<hm;y++)
        {
            if (y < h && y < h1)
            {
                for (x = 0; x < wm; x++)
                {
                    IMR.v[y, x] = 0;
                    if (x < w && x < w1)
                    {
                        int v;
                        // Integer arithmetic: the sum is at most 100*255, and the division by 100
                        // truncates, so 159.9 would store 159.
                        v = (100 - opa) * IM0.v[y, x] + opa * IM1.v[y, x];
                        v /= 100;
                        IMR.v[y, x] = (byte)v;
                    }
                    else if (x < w)
                    {
                        IMR.v[y, x] = IM0.v[y, x];
                    }
                    else
                    {
                        IMR.v[y, x] = IM1.v[y, x];
                    }
                }
            }
            else if (y < h)
            {
                for (x = 0; x < wm; x++)
                {
                    IMR.v[y, x] = 0;
                    if (x < w) IMR.v[y, x] = IM0.v[y, x];
                }
            }
            else if (y < h1)
            {
                for (x = 0; x < wm; x++)
                {
                    IMR.v[y, x] = 0;
                    if (x < w1) IMR.v[y, x] = IM1.v[y, x];
                }
            }
            else
            {
                // Rows below both images are zero-filled.
                for (x = 0; x < wm; x++) IMR.v[y, x] = 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Tiles four planes into R as a 2 by 2 grid. The checks require equal total width for the top
    /// and bottom pairs, and equal total height for the left and right pairs. Those totals must
    /// already equal R's size, because R is not resized here. Any mismatch returns false before R
    /// is written.
    /// </summary>
    internal static bool Quatro(ref F2UC PI0, ref F2UC PI1, ref F2UC PI2, ref F2UC PI3, ref F2UC R)
    {
        if (PI0.w + PI1.w != PI2.w + PI3.w) return false;
        if (PI0.h + PI2.h != PI1.h + PI3.h) return false;
        if (PI0.w + PI1.w != R.w) return false;
        if (PI0.h + PI2.h != R.h) return false;

        // The offsets passed are (0,0), (PI0.w,0), (0,PI0.h) and (PI2.w,PI1.h), so each tile
        // starts next to the tile before it in its row or column.
        MiseAEchelle(ref PI0, ref R, 0, 0, -1, -1, 0, PI0.w, 0, PI0.h, 64);
        MiseAEchelle(ref PI1, ref R, PI0.w, 0, -1, -1, PI0.w, -1, 0, PI1.h, 64);
        MiseAEchelle(ref PI2, ref R, 0, PI0.h, -1, -1, 0, PI2.w, PI0.h, -1, 64);
        MiseAEchelle(ref PI3, ref R, PI2.w, PI1.h, -1, -1, PI2.w, -1, PI1.h, -1, 64);

        return true;
    }

    /// <summary>
    /// Horizontal keystone warp. For each row, the left and right source edges are interpolated
    /// from (x0, x1) at the top to (x2, x3) at the bottom. The span left..right is then stretched
    /// over the full width.
    /// </summary>
    internal static bool ParalaxeX(ref F2UC I, ref F2UC Out, int x0, int x1, int x2, int x3)
    {
        int row, col, srcCol, left, height;

        int w = I.w;
        height = I.h;

        Resize(ref Out, w, height);
        for (row = 0; row < height; row++)
        {
            // The edges move linearly with the row in integer arithmetic. Example: height=100,
            // x0=0, x2=20, row 50 gives left = 20*50/100 = 10.
            left = x0 + (x2 - x0) * row / height;
            int right = x1 + (x3 - x1) * row / height;
            for (col = 0; col < w; col++)
            {
                if (right != left)
                {
                    // Maps output column col from the span left..right onto source columns 0..w.
                    // Columns that map outside are written as 0.
                    srcCol = (col - left) * w / (right - left);
                }
                else
                {
                    // A zero-width span maps every output column of the row to the single source
                    // column left.
                    srcCol = left;
                }

                if (srcCol >= 0 && srcCol < w) Out.v[row, col] = I.v[row, srcCol];
                else Out.v[row, col] = 0;

            }
        }
        return true;
    }


    /// <summary>
    /// Same keystone as ParalaxeX with the axes swapped. For each column, top and bottom are
    /// interpolated from (y0, y1) at the left edge to (y2, y3) at the right edge, and that span is
    /// stretched over the full height. Rows that map outside 0..height-1 are written as 0.
    /// </summary>
    internal static bool ParalaxeY(ref F2UC I, ref F2UC Out, int y0, int y1, int y2, int y3)
    {
        int row, col, srcRow, top, height;

        int w = I.w;
        height = I.h;

        Resize(ref Out, w, height);
        for (col = 0; col < w; col++)
        {
            top = y0 + (y2 - y0) * col / w;
            int bottom = y1 + (y3 - y1) * col / w;
            for (row = 0; row < height; row++)
            {
                if (bottom != top)
                {
                    srcRow = (row - top) * height / (bottom - top);
                }
                else
                {
                    srcRow = top;
                }

                if (srcRow >= 0 && srcRow < height) Out.v[row, col] = I.v[srcRow, col];
                else Out.v[row, col] = 0;

            }
        }
        return true;
    }

    /// <summary>
    /// Applies both keystones at once. left and right depend on the row and top and bottom on the
    /// column, so each output pixel has its own source column and source row. It is sampled only
    /// when both fall inside the input, and is 0 otherwise.
    /// </summary>
    internal static bool ParalaxeXY(ref F2UC I, ref F2UC Out, int x0, int x1, int x2, int x3, int y0, int y1, int y2, int y3)
    {
        int row, col, left, srcCol, srcRow, height;

        int width = I.w;
        height = I.h;

        Resize(ref Out, width, height);
        for (row = 0; row < height; row++)
        {
            left = x0 + (x2 - x0) * row / height;
            int right = x1 + (x3 - x1) * row / height;

            for (col = 0; col < width; col++)
            {
                // top and bottom change with the column, so they are recomputed for every pixel
                // rather than once per row.
                int top = y0 + (y2 - y0) * col / width;
                int bottom = y1 + (y3 - y1) * col / width;
                
                if (right != left)
                {
                    srcCol = (col - left) * width / (right - left);
                }
                else
                {
                    srcCol = left;
                }

                if (bottom != top)
                {
                    srcRow = (row - top) * height / (bottom - top);
                }
                else
                {
                    srcRow = top;
                }


                if (srcCol >= 0 && srcCol < width && srcRow >= 0 && srcRow < height)
                {
                    Out.v[row, col] = I.v[srcRow, srcCol];
                }
                else
                {
                    Out.v[row, col] = 0;
                }

            }
        }
        return true;
    }


    /// <summary>
    /// Per-point form of the two-axis keystone: it gives the source coordinates (xf, yf) for one
    /// output point (x, y) in a W by H frame. It does no bounds check and always returns true.
    /// Example: W=100, x0=x2=10, x1=x3=90, x=50, y=0 gives left=10, right=90 and xf = 40*100/80 =
    /// 50.
    /// </summary>
    internal static bool ParalaxeXY(int x, int y, ref int xf, ref int yf, int W, int H, int x0, int x1, int x2, int x3, int y0, int y1, int y2, int y3)
    {
        int top;
        int left = x0 + (x2 - x0) * y / H;
        int right = x1 + (x3 - x1) * y / H;
        top = y0 + (y2 - y0) * x / W;
        int bottom = y1 + (y3 - y1) * x / W;

        if (right != left)
        {
            xf = (x - left) * W / (right - left);
        }
        else
        {
            xf = left;
        }

        if (bottom != top)
        {
            yf = (y - top) * H / (bottom - top);
        }
        else
        {
            yf = top;
        }

        return true;
    }

    /// <summary>
    /// Linear interpolation with no clamping: x=0 gives a0, x=1 gives a1, and x=0.25 between 0 and
    /// 8 gives 2.
    /// </summary>
    internal static double Interpolate(double a0, double a1, double x)
    {
        return a0 + x * (a1 - a0);
    }

    /// <summary>
    /// Resamples the quadrilateral with corners (x0,y0) top-left, (x1,y1) top-right, (x2,y2)
    /// bottom-left and (x3,y3) bottom-right into Out at Out's current size. It uses
    /// nearest-neighbour sampling by truncating coordinates.
    /// </summary>
    internal static bool Extract(ref F2UC In, ref F2UC Out, int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3)
    {
        int x, y;
        double xf, xu1, yu, xk;

        double u, up, yuk, yup;

        int w, h;
        int h1 = In.h, w1 = In.w;
        w = Out.w;
        h = Out.h;

        for (y = 0; y < h; y++)
        {
            // u runs over 0, 1/h, ... up to (h-1)/h, so the bottom edge (x2,y2)-(x3,y3) is
            // approached but never sampled exactly. The same holds for the right edge through xf.
            u = (double)y / h;
            xu1 = Interpolate(x0, x2, u);
            yu = Interpolate(y0, y2, u);

            up = Interpolate(x1, x3, u);
            yup = Interpolate(y1, y3, u);

            for (x = 0; x < w; x++)
            {
                xf = (double)x / w;
                xk = Interpolate(xu1, up, xf);
                yuk = Interpolate(yu, yup, xf);

                // The range test runs on the doubles before the casts, so a coordinate such as
                // -0.5 is rejected rather than truncated to 0.
                if (xk >= 0 && xk < w1 && yuk >= 0 && yuk < h1)
                {
                    Out.v[y, x] = In.v[(int)yuk, (int)xk];
                }
                else
                {
                    Out.v[y, x] = 0;
                }
            }
        }


        return true;
    }

    /// <summary>
    /// Splits one pixel into a grey level L, the channel mean, and one factor per channel. The
    /// factors are chosen so that I = F*z - (F-1)*z*z/256 gives the channel back, which is what
    /// NVGRGBConvert computes. A channel equal to the mean gets factor 1; for example R=G=B=100
    /// gives (25600-10000)/(25600-10000) = 1.
    /// </summary>
    internal static bool RGBNVGConvert(byte IR, byte IG, byte IB, ref byte L, ref double FR, ref double FG, ref double FB)
    {
        double z = (IR + IG + IB) / 3.0;
        if (z == 0)
        {
            // Pure black and pure white are given neutral factors of 1.
            L = 0;
            FR = 1.0;
            FG = 1.0;
            FB = 1.0;
        }
        else if (z == 255.0)
        {
            L = 255;
            FR = 1.0;
            FG = 1.0;
            FB = 1.0;
        }
        else
        {
            L = (byte)z;
            double z1 = z * z;
            double z2 = 256.0 * z - z1;

            FR = (IR * 256.0 - z1) / z2;
            // A channel below z*z/256 would get a negative factor. It is clamped to 0 and so comes
            // back as z*z/256. Example: R=0, G=0, B=150 gives z=50, FR=0 and FB of about 3.485.
            if (FR < 0.0) FR = 0;
            FG = (IG * 256.0 - z1) / z2;
            if (FG < 0.0) FG = 0;
            FB = (IB * 256.0 - z1) / z2;
            if (FB < 0.0) FB = 0;
        }
        return true;
    }

    /// <summary>
    /// Plane form of the pixel conversion. All three inputs must share one width and height, and a
    /// mismatch returns false before any output is resized. The flat index visits every pixel once.
    /// </summary>
    internal static bool RGBNVGConvert(ref F2UC IR, ref F2UC IG, ref F2UC IB, ref F2UC L, ref F2D FR, ref F2D FG, ref F2D FB)
    {
        int i;
        int width = IR.w;
        if (width != IG.w) return false;
        if (width != IB.w) return false;

        int height = IR.h;
        if (height != IG.h) return false;
        if (height != IB.h) return false;

        int count = width * height;

        Resize(ref L, width, height);
        Resize(ref FR, width, height);
        Resize(ref FG, width, height);
        Resize(ref FB, width, height);

        for (i = 0; i < count; i++)
        {
            RGBNVGConvert(IR.v[i], IG.v[i], IB.v[i], ref L.v[i], ref FR.v[i], ref FG.v[i], ref FB.v[i]);
        }

        return true;
    }

    /// <summary>
    /// Rebuilds one pixel from a grey level and its factors. For factors of 0 or more and L up to
    /// 255, each result is F*z*(1 - z/256) + z*z/256, which is never negative, so only the upper
    /// clamp is needed. Values are truncated, so 149.98 stores 149.
    /// </summary>
    internal static void NVGRGBConvert(byte L, double FR, double FG, double FB,ref byte IR, ref byte IG, ref byte IB)
    {
        double z = L;

        double z1 = z * z / 256.0;

        int rr = (int)(FR * z - (FR - 1.0) * z1);
        if (rr > 255) rr = 255;
        IR = (byte)rr;

        rr = (int)(FG * z - (FG - 1.0) * z1);
        if (rr > 255) rr = 255;
        IG = (byte)rr;

        rr = (int)(FB * z - (FB - 1.0) * z1);
        if (rr > 255) rr = 255;
        IB = (byte)rr;
    }


    /// <summary>
    /// Inverse of the plane RGBNVGConvert. L and the three factor planes must share one size, or it
    /// returns false before the outputs are resized.
    /// </summary>
    internal static bool NVGRGBConvert(ref F2UC L, ref F2D FR, ref F2D FG, ref F2D FB, ref F2UC IR, ref F2UC IG, ref F2UC IB)
    {
        int i;
        int width = L.w;
        if (width != FR.w) return false;
        if (width != FG.w) return false;
        if (width != FB.w) return false;

        int height = L.h;
        if (height != FR.h) return false;
        if (height != FG.h) return false;
        if (height != FB.h) return false;

        int count = width * height;

        Resize(ref IR, width, height);
        Resize(ref IG, width, height);
        Resize(ref IB, width, height);

        for (i = 0; i < count; i++)
        {
            NVGRGBConvert(L.v[i], FR.v[i], FG.v[i], FB.v[i], ref IR.v[i], ref IG.v[i], ref IB.v[i]);
        }

        return true;
    }

    /// <summary>
    /// With exp and log as the exponential and the natural logarithm, this is 255 - 255*(1 -
    /// val/255)^L. Example: val=127.5, L=2 gives 255 - 255*0.25 = 191.25.
    /// </summary>
    internal static double LIPScale(double val, double L)
    {
        double t = 255.0;

        if (val == 0.0) val = 0.1;
        // 255 is moved to 254.9 so the log argument 1 - val/255 stays above zero.
        if (val == t) val = 254.9;

        double z = t - t * exp(L * log(1.0 - val / t));

        return z;
    }

    internal static double LIPAdd(double val, double val2)
    {
        double val3;
        // Example: 100 and 100 give 200 - 10000/255, about 160.8. For inputs below 255 the result
        // stays below 255.
        val3 = val + val2 - val * val2 / 255.0;
        return val3;
    }

    /// <summary>
    /// Reverses LIPAdd: if c = LIPAdd(a, b), then LIPSub(c, b) = a, since c - b = a*(255-b)/255. A
    /// val2 larger than val yields 0 rather than a negative value.
    /// </summary>
    internal static double LIPSub(double val, double val2)
    {
        double val3;

        if (val2 > val)
        {
            val3 = 0.0;
        }
        else
        {
            val3 = 255.0 * (val - val2) / ((255.0 - val2));
        }

        return val3;
    }

    /// <summary>
    /// Forwards tv as both of the last two arguments of the five-argument overload.
    /// </summary>
    internal static bool MinMaxNormalisation(ref F2UC I, ref F2UC R, int power, int tv)
    {
        return MinMaxNormalisation(ref I, ref R, power, tv, tv);
    }

    /// <summary>
    /// Same as above, with power fixed at 6.
    /// </summary>
    internal static bool MinMaxNormalisation(ref F2UC I, ref F2UC R, int tv)
    {
        return MinMaxNormalisation(ref I, ref R, 6, tv, tv);
    }

    /// <summary>
    /// Rewrites the three planes in place through the tables. Each byte value is used as an index,
    /// so the tables need at least 256 entries. It returns false both for mismatched plane sizes
    /// and for an identity table, and neither case changes any pixel.
    /// </summary>
    internal static bool ApplyLUT(ref cLUT lut, ref F2UC IR, ref F2UC IG, ref F2UC IB)
    {
        int x;
        int width = IR.w;
        if (width != IG.w) return false;
        if (width != IB.w) return false;

        int height = IR.h;
        if (height != IG.h) return false;
        if (height != IB.h) return false;

        int count = width * height;

        if (lut.type == 0 && lut.High == lut.N - 1 && lut.Low == 0) return false; // If the LUT has no effect, no need to compute

        for (x = 0; x < count; x++)
        {
            IR.v[x] = lut.R[IR.v[x]];
            IG.v[x] = lut.G[IG.v[x]];
            IB.v[x] = lut.B[IB.v[x]];
        }

        return true;
    }

    /// <summary>
    /// Maps x linearly from Low..High onto 0..N-1 and clamps values outside that range. Example:
    /// N=256, Low=50, High=150, x=100 gives 255*50/100 = 127.5, stored as 127.
    /// </summary>
    internal static int LUTIndex(ref cLUT lut, int x)
    {
        int y;

        if (x < lut.Low)
        {
            y = 0;
        }
        else
        {
            if (x > lut.High)
            {
                y = lut.N - 1;
            }
            else
            {
                double z = (double)(lut.N - 1) * (x - lut.Low) / (lut.High - lut.Low);
                y = (int)z;
                if (y < 0) y = 0;
                if (y >= lut.N) y = lut.N - 1;
            }
        }

        return y;

    }

    /// <summary>
    /// The index is divided by a fixed 255, not by lut.N, and lut is not read. The ramps meet at
    /// the breakpoints 0.1, 0.4, 0.6 and 0.9. For example, x1=0.1 gives 0.6 + 0.4 = 1.0 in the
    /// first band, matching the second band. An index above 255 matches no band, so all three
    /// outputs are 0.
    /// </summary>
    internal static bool RainbowColor(ref cLUT lut, int ind, ref byte icr, ref byte icg, ref byte icb)
    {
        double rc = 0.0, gc = 0.0, bc = 0.0;
        double ind2 = 0.0;
        double n;
        int x;
        double rh;
        double rx = 255.0;
        rh = rx - ind2;
        x = ind;
        n = x;
        double x1 = (n - ind2) / rh;

        if (x1 <= 0.1)
        {
            gc = 0.0;
            bc = 0;
            rc = 0.6 + 4.0 * x1;
        }
        else if (x1 <= 0.4)
        {
            gc = 0;
            bc = (x1 - 0.1) / (0.4 - 0.1);
            rc = 1.0;
        }
        else if (x1 <= 0.6)
        {
            gc = (x1 - 0.4) / (0.6 - 0.4);
            bc = 1.0;
            rc = 1.0 - (x1 - 0.4) / (0.6 - 0.4);
        }
        else if (x1 <= 0.9)
        {
            gc = 1.0;
            bc = 1.0 - (x1 - 0.6) / (0.9 - 0.6);
            rc = 0;
        }
        else if (x1 <= 1.0)
        {
            gc = 1.0 - 5.0 * (x1 - 0.9);
            bc = 0;
            rc = 0;
        }

        icr = (byte)(int)(gc * 255.0);
        icb = (byte)(int)(rc * 255.0);
        icg = (byte)(int)(bc * 255.0);


        return true;
    }

    internal static bool InvertedRainbowColor(ref cLUT lut, int ind, ref byte icr, ref byte icg, ref byte icb)
    {
        // Reverses the index against N-1 and then complements each byte, so for N=256 index 0
        // takes the rainbow colour of 255, inverted.
        int ind2 = lut.N - 1 - ind;

        RainbowColor(ref lut, ind2, ref icr, ref icg, ref icb);

        icr = (byte)(255 - icr);
        icg = (byte)(255 - icg);
        icb = (byte)(255 - icb);

        return true;
    }

    /// <summary>
    /// Three bands split at 50 and 150. Below 150 the first output rises to 225 (49 gives 220, 50
    /// jumps to 225), and from 150 to 255 the outputs climb to 255.
    /// </summary>
    internal static bool HeatColor(ref cLUT lut, int ind, ref byte icr, ref byte icg, ref byte icb)
    {
        int lowBreak = 50;
        int highBreak = 150;

        double ar, arj, ag;

        if (ind < lowBreak)
        {
            ar = ind;
            ar = ar * 225.0 / lowBreak;
            icr = (byte)ar;

            ag = ind * 225.0 / highBreak;
            icg = (byte)ag;

            ag = ind;
            icb = (byte)(ag / 2.0);

        }
        else if (ind >= lowBreak && ind < highBreak)
        {
            icr = 225;
            ag = ind;
            ag = ag * 225.0 / highBreak;
            icg = (byte)ag;

            ag = ind;
            icb = (byte)(ag / 2.0);
        }
        else
        {
            arj = 255.0;
            ar = ind;
            // highBreak / 2 is integer division (75). Example ind=200: 50*180/105 + 75 is about
            // 160.7, stored as 160. At ind=255 the result is exactly 255.
            ar = (ar - highBreak) * (arj - highBreak / 2) / ((255.0 - highBreak)) + (double)highBreak / 2.0;
            icb = (byte)ar;

            ar = ind;
            // Example ind=200: 50*30/105 + 225 is about 239.3, stored as 239.
            ar = (ar - highBreak) * 30.0 / ((255.0 - highBreak)) + 225.0;
            icr = (byte)ar;

            ag = ind;
            ag = (ag - highBreak) * 30.0 / ((255.0 - highBreak)) + 225.0;
            icg = (byte)ag;
        }

        return true;
    }

    internal static bool InvertedHeatColor(ref cLUT lut, int ind, ref byte icr, ref byte icg, ref byte icb)
    {
        int ind2 = lut.N - 1 - ind;

        HeatColor(ref lut, ind2, ref icr, ref icg, ref icb);

        icr = (byte)(255 - icr);
        icg = (byte)(255 - icg);
        icb = (byte)(255 - icb);

        return true;
    }

    /// <summary>
    /// Sizes the three tables to N and fills entry x from LUTIndex(x). Type 0 gives a grey ramp, 1
    /// an inverted ramp, 2 inverted heat, 3 heat, 4 rainbow and 5 inverted rainbow. Any other type
    /// only resizes the tables and records the type.
    /// </summary>
    internal static bool BuildLUT(ref cLUT lut, int type)
    {
        Resize(ref lut.R, lut.N);
        Resize(ref lut.G, lut.N);
        Resize(ref lut.B, lut.N);
        lut.type = type;

        int x;

        if (type == 0)
        {
            for (x = 0; x < lut.N; x++)
            {
                lut.R[x] = (byte)LUTIndex(ref lut, x);
                lut.G[x] = (byte)LUTIndex(ref lut, x);
                lut.B[x] = (byte)LUTIndex(ref lut, x);
            }
        }

        if (type == 1)
        {
            for (x = 0; x < lut.N; x++)
            {
                lut.R[x] = (byte)(lut.N - 1 - LUTIndex(ref lut, x));
                lut.G[x] = (byte)(lut.N - 1 - LUTIndex(ref lut, x));
                lut.B[x] = (byte)(lut.N - 1 - LUTIndex(ref lut, x));
            }
        }

        if (type == 2)
        {
            for (x = 0; x < lut.N; x++)
            {
                InvertedHeatColor(ref lut, LUTIndex(ref lut, x), ref lut.R[x], ref lut.G[x], ref lut.B[x]);
            }
        }

        if (type == 3)
        {
            for (x = 0; x < lut.N; x++)
            {
                HeatColor(ref lut, LUTIndex(ref lut, x), ref lut.R[x], ref lut.G[x], ref lut.B[x]);
            }
        }

        if (type == 4)
        {
            for (x = 0; x < lut.N; x++)
            {
                RainbowColor(ref lut, LUTIndex(ref lut, x), ref lut.R[x], ref lut.G[x], ref lut.B[x]);
            }
        }

        if (type == 5)
        {
            for (x = 0; x < lut.N; x++)
            {
                InvertedRainbowColor(ref lut, LUTIndex(ref lut, x), ref lut.R[x], ref lut.G[x], ref lut.B[x]);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns null only when the lookup throws an XmlException. A tag that is absent gives an
    /// empty list instead.
    /// </summary>
    internal static XmlNodeList GetTag(XmlDocument doc, string TagName)
    {
        XmlNodeList nodes = null;

        try
        {
            nodes = doc.GetElementsByTagName(TagName);
        }
        catch (XmlException ex)
        {
        }

        return nodes;
    }

    /// <summary>
    /// Returns "" when the attribute is absent or when elem or its attribute collection is null.
    /// That covers a missing tag, because the [0] of an empty node list is null and the resulting
    /// exception is caught here.
    /// </summary>
    internal static string GetAttribute(XmlNode elem, string AttributeName)
    {
        XmlAttributeCollection attributes;
        string attributeValue = null;
       
        attributes = null;
        attributeValue = "";
        

        try
        {
            attributes = elem.Attributes;
            if (attributes[ AttributeName] != null)
            {
                attributeValue = attributes[AttributeName].Value.ToString();
            }
        }
        catch (Exception ex)
        {

        }

        return attributeValue;
    }

    internal static int GetIntFromStr(string str)
    {
        int result;
        int parsedValue = 0;
        // TryParse leaves 0 on failure, so "", a missing attribute and non-numeric text all become
        // 0. Parsing uses the current culture.
        int.TryParse(str, out parsedValue);
        result = parsedValue;
        return result;
    }

    internal static double GetDoubleFromStr(string str)
    {
        double result;
        double parsedValue = 0;
        // Parsing uses the current culture, so the decimal separator the text needs depends on it.
        // Text that fails to parse gives 0.
        double.TryParse(str, out parsedValue);
        result = parsedValue;
        return result;
    }

    internal static string GetStrFromTagAttribute(XmlDocument doc, string TagName, string AttributeName)
    {
        // Only the first element with the tag is read.
        string result = GetAttribute(GetTag(doc, TagName)[0], AttributeName);
        return result;
    }

    internal static int GetIntFromTagAttribute(XmlDocument doc, string TagName, string AttributeName)
    {
        int result = GetIntFromStr(GetStrFromTagAttribute(doc, TagName, AttributeName));
        return result;
    }

    internal static double GetDoubleFromTagAttribute(XmlDocument doc, string TagName, string AttributeName)
    {
        double result = GetDoubleFromStr(GetStrFromTagAttribute(doc, TagName, AttributeName));
        return result;
    }

    internal static bool GetBoolFromTagAttribute(XmlDocument doc, string TagName, string AttributeName)
    {
        bool isTrue;

        string attributeText = null;

        attributeText = GetAttribute(GetTag(doc, TagName)[0], AttributeName);
        // Only the exact lowercase text "true" counts as true.
        if (attributeText == "true")
        {
            isTrue = true;
        }
        else
        {
            isTrue = false;
        }
        return isTrue;
    }

    /// <summary>
    /// Opening with FileShare.None fails when the file is missing or when another handle has it
    /// open, and either case returns false. The FileInfo constructor sits outside the try, so an
    /// invalid path string throws to the caller instead.
    /// </summary>
    internal static bool FileIsAccessible(string fn)
    {
        System.IO.FileStream fileStream;

        System.IO.FileInfo fileInfo = null;

        fileStream = null;

        fileInfo = new System.IO.FileInfo(fn);

        try
        {
            fileStream = fileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);

        }
        catch (Exception ex) // problème d'accès
        {
            if (fileStream != null) fileStream.Close();
            return false;
        }

        fileStream.Close();
        return true;
    }


    /// <summary>
    /// Turns any exception from LoadF2CX_2 into false.
    /// </summary>
    internal static bool LoadF2CX(string fn, ref F2CX I)
    {
        bool succeeded;

        try
        {
            succeeded = LoadF2CX_2(fn, ref I);
        }
        catch (Exception ex)
        {
            return false;
        }
        return succeeded;
    }


    /// <summary>
    /// Turns any exception from LoadRGBF2UC_2 into false.
    /// </summary>
    internal static bool LoadRGBF2UC(string fn, ref F2UC IR, ref F2UC IG, ref F2UC IB, ref F2UC I)
    {
        bool succeeded;

        try
        {
            succeeded = LoadRGBF2UC_2(fn, ref IR, ref IG, ref IB, ref I);
        }
        catch (Exception ex)
        {
            return false;
        }
        return succeeded;
    }


    /// <summary>
    /// Turns any exception from SaveRGBF2UC_2 into false.
    /// </summary>
    internal static bool SaveRGBF2UC(ref F2UC IR, ref F2UC IG, ref F2UC IB, string fn)
    {
        bool succeeded;

        try
        {
            succeeded = SaveRGBF2UC_2(ref IR, ref IG, ref IB, fn);
        }
        catch (Exception ex)
        {
            return false;
        }
        return succeeded;
    }

    /// <summary>
    /// Returns null when the file does not exist or cannot be decoded. It tries TIFF first and
    /// falls back to the System.Drawing decoder for other formats.
    /// </summary>
    internal static Bitmap GetBitmap(string fnIN)
    {

        Bitmap bmp = null ;
        System.IO.FileStream fs = null;

        MemoryStream imageStream;
        BitmapEncoder pngEncoder;

        TiffBitmapDecoder tiffDecoder;

        BitmapSource tiffFrame;

        imageStream = null;
        pngEncoder = null;

        if (System.IO.File.Exists(fnIN) == false)
        {
            return bmp;
        }

        try
        {
            fs = System.IO.File.Open(fnIN, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

            try
            {
                // Under the default cache option the decoder can still read from fs while frames
                // are used, so fs is closed only after the PNG copy is saved.
                tiffDecoder = new TiffBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

                if (tiffDecoder.Frames.Count < 1)
                {
                    fs.Close();
                    return bmp;
                }

                tiffFrame = tiffDecoder.Frames[0];
                // The first TIFF frame is re-encoded as PNG in memory because System.Drawing
                // Bitmap is built from a stream. That stream is left open, since the Bitmap needs
                // its source stream for as long as it lives.
                imageStream = new MemoryStream();
                pngEncoder = new PngBitmapEncoder();


                pngEncoder.Frames.Add(BitmapFrame.Create(tiffFrame));
                pngEncoder.Save(imageStream);
                imageStream.Seek(0, System.IO.SeekOrigin.Begin);

                bmp = new Bitmap(imageStream);
                fs.Close();
            }
            catch (System.IO.FileFormatException ex1)
            {
                // Files that are not TIFF fall back to the System.Drawing decoder, on a copy of the
                // whole file read from its start, since the failed TIFF attempt has moved the
                // stream and the returned bitmap outlives it.
                fs.Seek(0, System.IO.SeekOrigin.Begin);
                imageStream = new MemoryStream();
                fs.CopyTo(imageStream);
                bmp = new Bitmap(imageStream);
                fs.Close();
            }
        }
        catch (System.IO.FileFormatException ex1)
        {
            fs.Close();
            return bmp;
        }
        catch (IOException ex21)
        {
            // An IOException is raised by File.Open before fs is assigned, so there is nothing to
            // close.
            return bmp;
        }
        catch (ArgumentException ex3)
        {
            // The fallback Bitmap constructor throws ArgumentException for data it cannot decode,
            // and that case also ends up returning null.
            if (fs != null) fs.Close();
            return bmp;
        }
        catch (OutOfMemoryException ex4)
        {
            fs.Close();
            return bmp;
        }

        return bmp;
    }
}
