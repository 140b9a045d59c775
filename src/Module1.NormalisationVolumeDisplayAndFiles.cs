using System;
using System.IO;

/// <summary>
/// The normalisation, volume display and image file functions that
/// Module1.CompositionColourAndSettings.cs and Module1.DisplayVectorsAndRaw.cs call.
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>
    /// Stretches I into R so that the grey level below which tvLow / 10^power of the pixels lie
    /// maps to 0 and the level above which tvHigh / 10^power of them lie maps to 255, clamped; with
    /// power 6 the thresholds are parts per million, and 0 keeps the minimum and maximum. Equal
    /// bounds give a scale of 0, as in F2ItoF2UC.
    /// </summary>
    internal static bool MinMaxNormalisation(ref F2UC I, ref F2UC R, int power, int tvLow, int tvHigh)
    {
        int x;
        int n = I.w * I.h;
        int[] histo = new int[256];

        Resize(ref R, I.w, I.h);
        for (x = 0; x < n; x++) histo[I.v[x]]++;

        double part = n / Math.Pow(10.0, power);
        int low = 0, high = 255, count = 0;
        while (low < 255 && count + histo[low] <= tvLow * part) count += histo[low++];
        count = 0;
        while (high > 0 && count + histo[high] <= tvHigh * part) count += histo[high--];

        double scale = 0.0;
        if (high > low) scale = 255.0 / (high - low);
        for (x = 0; x < n; x++)
        {
            double value = scale * (I.v[x] - low);
            R.v[x] = (byte)(value < 0.0 ? 0.0 : value > 255.0 ? 255.0 : value);
        }
        return true;
    }

    /// <summary>
    /// Shows slice Plan3D (clamped) of the volume across axis Axe3D (0: the z slice, nx by ny; 1:
    /// the y slice, nx by nz; 2: the x slice, ny by nz) as F2UCPourAffichage shows a plane: IM is
    /// WB / fAcc by HB / fAcc, the slice is scaled and shifted into it on a background of 64.
    /// </summary>
    internal static bool F3UCPourAffichage(F3UC* VOL, F2UC* IM, int WB, int HB, int Plan3D, int Axe3D,
                                           int decalX, int decalY, double scale, int fAcc)
    {
        int x, y;
        int depth = Axe3D == 1 ? VOL->ny : Axe3D == 2 ? VOL->nx : VOL->nz;
        if (Plan3D > depth - 1) Plan3D = depth - 1;
        if (Plan3D < 0) Plan3D = 0;

        F2UC slice = default(F2UC);
        if (Axe3D == 1) Resize(&slice, VOL->nx, VOL->nz);
        else if (Axe3D == 2) Resize(&slice, VOL->ny, VOL->nz);
        else Resize(&slice, VOL->nx, VOL->ny);
        for (y = 0; y < slice.ny; y++)
        {
            for (x = 0; x < slice.nx; x++)
            {
                if (Axe3D == 1) slice[y, x] = *At(VOL, y, Plan3D, x);
                else if (Axe3D == 2) slice[y, x] = *At(VOL, y, x, Plan3D);
                else slice[y, x] = *At(VOL, Plan3D, y, x);
            }
        }

        Resize(IM, WB / fAcc, HB / fAcc);
        int horIN = (int)(slice.nx * scale);
        int verIN = (int)(slice.ny * scale);
        MiseAEchelle(&slice, IM, decalX / fAcc, decalY / fAcc, horIN / fAcc, verIN / fAcc, 0, -1, 0, -1, (byte)64);
        free(slice.pix);
        return true;
    }

    internal static bool F3UCPourAffichage(F3UC* VOL, F2UC* IMR, F2UC* IMG, F2UC* IMB, int WB, int HB, int Plan3D, int Axe3D,
                                           int decalX, int decalY, double scale, int fAcc)
    {
        F3UCPourAffichage(VOL, IMR, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);
        F3UCPourAffichage(VOL, IMG, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);
        F3UCPourAffichage(VOL, IMB, WB, HB, Plan3D, Axe3D, decalX, decalY, scale, fAcc);
        return true;
    }

    /// <summary>
    /// Reads the image file into the three colour planes and the grey plane; false when the file
    /// is missing or its format is not read.
    /// </summary>
    internal static bool LoadRGBF2UC_2(string fn, ref F2UC IR, ref F2UC IG, ref F2UC IB, ref F2UC I)
    {
        bool isrgb;
        return BitmapToF2UC(fn, ref I, ref IR, ref IG, ref IB, &isrgb);
    }

    /// <summary>
    /// Writes the three planes as PNG or TIFF when the file name ends so, as BMP otherwise.
    /// </summary>
    internal static bool SaveRGBF2UC_2(ref F2UC IR, ref F2UC IG, ref F2UC IB, string fn)
    {
        string ext = Path.GetExtension(fn).ToLowerInvariant();
        fixed (F2UC* pr = &IR) fixed (F2UC* pg = &IG) fixed (F2UC* pb = &IB)
        {
            if (ext == ".png") return F2UCToPng(pr, pg, pb, fn);
            if (ext == ".tif" || ext == ".tiff") return F2UCToTif(pr, pg, pb, fn);
        }
        return F2UCToBmp(ref IR, ref IG, ref IB, fn);
    }

    /// <summary>
    /// The grey plane of the image file as a complex plane with a zero imaginary part.
    /// </summary>
    internal static bool LoadF2CX_2(string fn, ref F2CX I)
    {
        F2UC R = default(F2UC), G = default(F2UC), B = default(F2UC), M = default(F2UC);
        bool result = LoadRGBF2UC_2(fn, ref R, ref G, ref B, ref M);
        if (result)
        {
            fixed (F2CX* c = &I) F2UCToF2CX(&M, c);
        }
        free(R.pix);
        free(G.pix);
        free(B.pix);
        free(M.pix);
        return result;
    }
}
