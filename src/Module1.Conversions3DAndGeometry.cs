/*
 * Converts and reshapes the module's image buffers. It covers 2D normalisation and mean removal,
 * reallocation of 3D buffers, element-type conversion between byte, int, float, double and complex
 * volumes, and 2D/3D cropping, nearest-neighbour rescaling and side-by-side composition. Each type
 * conversion and each GetRe/GetIm/GetMod first calls Resize on the destination with the source's
 * dimensions, which frees and reallocates its pixel block. It then walks the nx*ny*nz elements by
 * linear index through At. The geometric routines work on outputs that are already sized: they
 * read dimensions through WidthOf/HeightOf/DepthOf and never resize Out. Duo is built on
 * MiseAEchelle, and FacteurAspectRatio only computes sizes and offsets without resampling.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Rescales the nx*ny values of a 2D buffer in place so the minimum becomes 0 and the maximum
    /// 1, in two passes: one finds the range, one rewrites. Example: 2, 4, 6 give range 4 and
    /// become 0, 0.5, 1. A constant image returns false and is left untouched.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NormEntre0et1(F2D* I)
    {
        int i;
        double VMIN;
        double VMAX;
        bool bResult;
        double dynvalue;
        int nbre;
        int width;
        int height;
        width = I->nx;
        height = I->ny;
        nbre = width * height;
        // Start from the opposite extremes so the first element replaces both bounds.
        VMAX = -double.MaxValue;
        VMIN = double.MaxValue;
        i = 0;
        while (i < nbre)
        {
            if (*At(I, i) > VMAX)
            {
                VMAX = *At(I, i);
            }
            if (*At(I, i) < VMIN)
            {
                VMIN = *At(I, i);
            }
            i += 1;
        }
        // With zero elements the sentinels remain, their difference is not 0, the rewrite loop
        // runs no times and the method returns true.
        dynvalue = VMAX - VMIN;
        if (dynvalue == 0)
        {
            bResult = false;
        }
        else
        {
            i = 0;
            while (i < nbre)
            {
                *At(I, i) = (*At(I, i) - VMIN) / dynvalue;
                i += 1;
            }
            bResult = true;
        }
        return bResult;
    }

    /// <summary>
    /// Subtracts the mean from every element in place so the buffer averages to zero. Example: 1,
    /// 2, 3 have mean 2 and become -1, 0, 1. When width*height is zero or negative it returns false
    /// without touching the data.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CorrMoy(F2D* I)
    {
        int i;
        double moy;
        int h;
        bool bResult;
        int width;
        int height;
        width = WidthOf(I);
        height = HeightOf(I);
        h = width * height;
        if (h <= 0)
        {
            bResult = false;
        }
        else
        {
            moy = 0.000000;
            i = 0;
            while (i < h)
            {
                moy = moy + *At(I, i);
                i += 1;
            }
            // h is known to be positive here, so the division is defined; the sum is taken in full
            // before dividing.
            moy = moy / h;
            i = 0;
            while (i < h)
            {
                *At(I, i) = *At(I, i) - moy;
                i += 1;
            }
            bResult = true;
        }
        return bResult;
    }

    /// <summary>
    /// Sets the three dimensions, records W through SetWidth, frees the current pixel block and
    /// allocates W*H*Z bytes. Earlier contents are discarded and the old pointer must not be used
    /// afterwards. This method writes nothing into the new block.
    /// </summary>
    internal static unsafe void Resize(F3UC* T, int W, int H, int Z)
    {
        T->nx = W;
        T->ny = H;
        T->nz = Z;
        SetWidth(T, W);
        Module1.free(T->pix);
        Byte* array = ((Byte*)(Module1.malloc(((uint)((W * H) * Z)))));
        T->pix = array;
    }

    /// <summary>
    /// Same as the byte overload but with 4-byte elements. The element count is cast to uint before
    /// scaling. Counts above 1073741823, the largest whose product by 4 fits in a uint, request
    /// uint.MaxValue bytes instead of letting the multiplication wrap.
    /// </summary>
    internal static unsafe void Resize(F3I* T, int W, int H, int Z)
    {
        T->nx = W;
        T->ny = H;
        T->nz = Z;
        SetWidth(T, W);
        Module1.free(T->pix);
        uint a;
        uint b;
        a = ((uint)((W * H) * Z));
        if (a <= 1073741823)
        {
            b = a * 4u;
        }
        else
        {
            b = uint.MaxValue;
        }
        Int32* array = ((Int32*)(Module1.malloc(b)));
        T->pix = array;
    }

    internal static unsafe void Resize(F3F* T, int W, int H, int Z)
    {
        T->nx = W;
        T->ny = H;
        T->nz = Z;
        SetWidth(T, W);
        Module1.free(T->pix);
        uint a;
        uint b;
        a = ((uint)((W * H) * Z));
        if (a <= 1073741823)
        {
            b = a * 4u;
        }
        else
        {
            b = uint.MaxValue;
        }
        Single* array = ((Single*)(Module1.malloc(b)));
        T->pix = array;
    }

    /// <summary>
    /// 8-byte elements: 536870911 is the largest count whose product by 8 fits in a uint, and above
    /// it the request saturates at uint.MaxValue.
    /// </summary>
    internal static unsafe void Resize(F3D* T, int W, int H, int Z)
    {
        T->nx = W;
        T->ny = H;
        T->nz = Z;
        SetWidth(T, W);
        Module1.free(T->pix);
        uint a;
        uint b;
        a = ((uint)((W * H) * Z));
        if (a <= 536870911)
        {
            b = a * 8u;
        }
        else
        {
            b = uint.MaxValue;
        }
        Double* array = ((Double*)(Module1.malloc(b)));
        T->pix = array;
    }

    /// <summary>
    /// Each GetFormat overload returns a fixed code for the element type of its argument's
    /// overload, from 300 for byte up to 304 for complex; the pointer is never read.
    /// </summary>
    internal static unsafe int GetFormat(F3UC* A)
    {
        return 300;
    }

    internal static unsafe int GetFormat(F3I* A)
    {
        return 301;
    }

    internal static unsafe int GetFormat(F3F* A)
    {
        return 302;
    }

    internal static unsafe int GetFormat(F3D* A)
    {
        return 303;
    }

    internal static unsafe int GetFormat(F3CX* A)
    {
        return 304;
    }

    /// <summary>
    /// Widening copy: R takes I's dimensions and each byte is stored as its integer value. Always
    /// returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3UCToF3I(F3UC* I, F3I* R)
    {
        bool result;
        int i;
        int nbre;
        nbre = I->nx * I->ny * I->nz;
        Module1.Resize(R, I->nx, I->ny, I->nz);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Same scheme: each byte is stored as a float, which represents 0..255 exactly.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3UCtoF3F(F3UC* I, F3F* R)
    {
        bool result;
        int i;
        int nbre;
        nbre = I->nx * I->ny * I->nz;
        Module1.Resize(R, I->nx, I->ny, I->nz);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Same scheme into doubles; every byte value is kept exactly.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3UCToF3D(F3UC* I, F3D* R)
    {
        bool result;
        int i;
        int nbre;
        nbre = I->nx * I->ny * I->nz;
        Module1.Resize(R, I->nx, I->ny, I->nz);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Each byte becomes a complex element that SetCompX builds from the byte value and 0.0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3UCToF3CX(F3UC* I, F3CX* R)
    {
        bool result;
        int i;
        int nbre;
        nbre = I->nx * I->ny * I->nz;
        Module1.Resize(R, I->nx, I->ny, I->nz);
        i = 0;
        while (i < nbre)
        {
            SetCompX(At(R, i), *At(I, i), 0.000000);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Maps the int volume linearly onto 0..255 using its own minimum and maximum, so the output
    /// spans the full byte range; a constant volume gives 0 everywhere.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3ItoF3UC(F3I* I, F3UC* R)
    {
        bool result;
        int i;
        double minvalue;
        double maxvalue;
        double dynvalue;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        // Sentinels are the int limits held as doubles, so any int element replaces them.
        maxvalue = int.MinValue;
        minvalue = int.MaxValue;
        i = 0;
        while (i < nbre)
        {
            if (*At(I, i) > maxvalue)
            {
                maxvalue = *At(I, i);
            }
            if (*At(I, i) < minvalue)
            {
                minvalue = *At(I, i);
            }
            i += 1;
        }
        // A constant volume makes the range zero and keeps a factor of 0. Example: min 100 and
        // max 355 give a factor of 1, so 355 maps to 255.
        dynvalue = (maxvalue != minvalue) ? 255.000000 / (maxvalue - minvalue) : 0.0;
        i = 0;
        while (i < nbre)
        {
            *(sbyte*)At(R, i) = (sbyte)(((int)((uint)(dynvalue * (*At(I, i) - minvalue)))) & 255);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Plain per-element conversion with no rescaling; C#'s int-to-float conversion rounds
    /// magnitudes above 2^24 to the nearest representable float.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3ItoF3F(F3I* I, F3F* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Plain per-element conversion; every int value is exact as a double.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3ItoF3D(F3I* I, F3D* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Same min/max stretch to 0..255 as the int version, with float bounds.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3FtoF3UC(F3F* I, F3UC* R)
    {
        bool result;
        int i;
        float minvalue;
        float maxvalue;
        float dynvalue;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        maxvalue = -float.MaxValue;
        minvalue = float.MaxValue;
        i = 0;
        while (i < nbre)
        {
            if (*At(I, i) > maxvalue)
            {
                maxvalue = *At(I, i);
            }
            if (*At(I, i) < minvalue)
            {
                minvalue = *At(I, i);
            }
            i += 1;
        }
        // The factor is computed in double and narrowed to float; a constant volume gives 0, so
        // every output byte is 0.
        dynvalue = (maxvalue != minvalue) ? ((float)((255.000000 / ((double)maxvalue - (double)minvalue)))) : 0.0f;
        i = 0;
        while (i < nbre)
        {
            *(sbyte*)At(R, i) = (sbyte)(((int)((uint)(dynvalue * ((double)*At(I, i) - (double)minvalue)))) & 255);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Converts each float to int by truncation toward zero, with no rescaling. Example: 2.7 gives
    /// 2 and -2.7 gives -2.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3FtoF3I(F3F* I, F3I* R)
    {
        bool result;
        float x;
        int i;
        float minvalue;
        float maxvalue;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        // The clamp bounds are the float limits, so only infinities are changed, into
        // ±float.MaxValue, before the cast.
        maxvalue = float.MaxValue;
        minvalue = -float.MaxValue;
        i = 0;
        while (i < nbre)
        {
            x = *At(I, i);
            if (x > maxvalue)
            {
                x = maxvalue;
            }
            if (x < minvalue)
            {
                x = minvalue;
            }
            *At(R, i) = (Int32)(double)x;
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Per-element widening; each float is exact as a double.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3FtoF3D(F3F* I, F3D* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Same min/max stretch to 0..255, computed entirely in double.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3DtoF3UC(F3D* I, F3UC* R)
    {
        bool result;
        int i;
        double minvalue;
        double maxvalue;
        double dynvalue;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        maxvalue = -double.MaxValue;
        minvalue = double.MaxValue;
        i = 0;
        while (i < nbre)
        {
            if (*At(I, i) > maxvalue)
            {
                maxvalue = *At(I, i);
            }
            if (*At(I, i) < minvalue)
            {
                minvalue = *At(I, i);
            }
            i += 1;
        }
        dynvalue = (maxvalue != minvalue) ? 255.000000 / (maxvalue - minvalue) : 0.0;
        i = 0;
        while (i < nbre)
        {
            *(sbyte*)At(R, i) = (sbyte)(((int)((uint)(dynvalue * (*At(I, i) - minvalue)))) & 255);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Each double is first narrowed to float, so the int carries only float precision before
    /// truncation toward zero. Example: 16777217.0 becomes 16777216.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3DtoF3I(F3D* I, F3I* R)
    {
        bool result;
        float x;
        int i;
        double minvalue;
        double maxvalue;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        maxvalue = double.MaxValue;
        minvalue = -double.MaxValue;
        i = 0;
        while (i < nbre)
        {
            x = (float)(*At(I, i));
            if (x > maxvalue)
            {
                x = (float)maxvalue;
            }
            if (x < minvalue)
            {
                x = (float)minvalue;
            }
            *At(R, i) = (Int32)(double)x;
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Each element passes through DoubletoFloat rather than a direct cast.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool F3DtoF3F(F3D* I, F3F* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = DoubletoFloat(*At(I, i));
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Copies the first double of each complex element into R.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetRe(F3CX* I, F3D* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *(Double*)At(I, i);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Reads the double 8 bytes past the start of each complex element, the second of its two
    /// doubles.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetIm(F3CX* I, F3D* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = *(Double*)(((Byte*)At(I, i)) + 8);
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Stores ModulusOf of each complex element in R.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetMod(F3CX* I, F3D* R)
    {
        bool result;
        int i;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        Module1.Resize(R, width, height, depth);
        i = 0;
        while (i < nbre)
        {
            *At(R, i) = ModulusOf(At(I, i));
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Finds the range of the first double of each of the nx*ny elements; the second double is not
    /// examined. With no elements VMIN stays double.MaxValue and VMAX -double.MaxValue. Always
    /// returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetMinMaxCompX(F2CX* I, double* VMIN, double* VMAX)
    {
        int i;
        bool result;
        int nbre;
        int width;
        int height;
        width = I->nx;
        height = I->ny;
        nbre = width * height;
        *VMAX = -double.MaxValue;
        *VMIN = double.MaxValue;
        i = 0;
        while (i < nbre)
        {
            if (*(Double*)At(I, i) > *VMAX)
            {
                *VMAX = *(Double*)At(I, i);
            }
            if (*(Double*)At(I, i) < *VMIN)
            {
                *VMIN = *(Double*)At(I, i);
            }
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// 3D form of the same scan over nx*ny*nz elements.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetMinMaxCompX(F3CX* I, double* VMIN, double* VMAX)
    {
        int i;
        bool result;
        int nbre;
        int width;
        int height;
        int depth;
        width = I->nx;
        height = I->ny;
        depth = I->nz;
        nbre = width * height * depth;
        *VMAX = -double.MaxValue;
        *VMIN = double.MaxValue;
        i = 0;
        while (i < nbre)
        {
            if (*(Double*)At(I, i) > *VMAX)
            {
                *VMAX = *(Double*)At(I, i);
            }
            if (*(Double*)At(I, i) < *VMIN)
            {
                *VMIN = *(Double*)At(I, i);
            }
            i += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Copies the window of In whose top-left corner is (posX, posY) into Out, clipped to both
    /// images; output pixels with no source stay 0. Example: with In 100 wide, Out 50 wide and posX
    /// 80, output columns 0-19 take input columns 80-99 and 20-49 stay 0. A posX of -10 starts the
    /// copy at output column 10, taken from input column 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Crop(F2UC* In, F2UC* Out, int posX, int posY)
    {
        int x;
        int y;
        int posYMAX;
        int posYMIN;
        int posXMAX;
        int posXMIN;
        int HEIGHTOUT;
        int WIDTHOUT;
        bool result;
        int offsetY;
        int offsetX;
        int WIDTH;
        int HEIGHT;
        WIDTH = WidthOf(In);
        HEIGHT = HeightOf(In);
        WIDTHOUT = WidthOf(Out);
        HEIGHTOUT = HeightOf(Out);
        // offsetX is reused here as the output element count for the clearing pass.
        offsetX = WIDTHOUT * HEIGHTOUT;
        x = 0;
        while (x < offsetX)
        {
            *(sbyte*)At(Out, x) = 0;
            x += 1;
        }
        // posYMIN..posYMAX and the X pair bound the output rows and columns whose source y+posY,
        // x+posX lies inside In, each clamped to 0..the output size. If the window misses In
        // entirely, MAX ends at or below MIN and nothing is copied.
        posYMIN = -posY;
        if (posYMIN < 0)
        {
            posYMIN = 0;
        }
        if (posYMIN > HEIGHTOUT)
        {
            posYMIN = HEIGHTOUT;
        }
        posXMIN = -posX;
        if (posXMIN < 0)
        {
            posXMIN = 0;
        }
        if (posXMIN > WIDTHOUT)
        {
            posXMIN = WIDTHOUT;
        }
        posYMAX = HEIGHT - posY;
        if (posYMAX < 0)
        {
            posYMAX = 0;
        }
        if (posYMAX > HEIGHTOUT)
        {
            posYMAX = HEIGHTOUT;
        }
        posXMAX = WIDTH - posX;
        if (posXMAX < 0)
        {
            posXMAX = 0;
        }
        if (posXMAX > WIDTHOUT)
        {
            posXMAX = WIDTHOUT;
        }
        y = posYMIN;
        while (y < posYMAX)
        {
            x = posXMIN;
            while (x < posXMAX)
            {
                offsetX = x + posX;
                offsetY = y + posY;
                *((Byte*)RowStart(Out, y) + x) = *((Byte*)RowStart(In, offsetY) + offsetX);
                x += 1;
            }
            y += 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Nearest-neighbour scaling of In into Out. The scaled image is Wn by Hn pixels with its
    /// top-left at (X, Y), and only columns w0..w1-1 and rows h0..h1-1 of Out are written. Window
    /// pixels outside the scaled image get val0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MiseAEchelle(F2UC* In, F2UC* Out, int X, int Y, int Wn, int Hn, int w0, int w1, int h0, int h1, Byte val0)
    {
        double _y;
        double x;
        double srcY;
        double srcX;
        bool result;
        int HEIGHT;
        int WIDTH;
        WIDTH = WidthOf(In);
        HEIGHT = HeightOf(In);
        // Wn or Hn of 0 means Out's full size. A negative value -k means In's size divided by k in
        // integers, so -1 keeps the native size and -2 halves it.
        if (Wn == 0)
        {
            Wn = Out->nx;
        }
        if (Hn == 0)
        {
            Hn = Out->ny;
        }
        if (Wn <= -1)
        {
            Wn = In->nx / abs(Wn);
        }
        if (Hn <= -1)
        {
            Hn = In->ny / abs(Hn);
        }
        if (w0 < 0)
        {
            w0 = 0;
        }
        if (h0 < 0)
        {
            h0 = 0;
        }
        // A non-positive or too large w1/h1 selects Out's full extent; w0 and h0 are only raised
        // to 0.
        if (w1 <= 0 || w1 > Out->nx)
        {
            w1 = Out->nx;
        }
        if (h1 <= 0 || h1 > Out->ny)
        {
            h1 = Out->ny;
        }
        _y = h0;
        while (_y < h1)
        {
            // srcY is computed in double and truncated when used. Example: HEIGHT 100, Hn 50, Y 0:
            // output row 10 reads source row 20; with Y 5 it reads row 10.
            srcY = (_y - Y) * HEIGHT / Hn;
            x = w0;
            while (x < w1)
            {
                *At(Out, ((int)_y), ((int)x)) = val0;
                if (srcY >= 0 && srcY < HEIGHT)
                {
                    srcX = (x - X) * WIDTH / Wn;
                    if (srcX >= 0 && srcX < WIDTH)
                    {
                        *At(Out, ((int)_y), ((int)x)) = *At(In, ((int)srcY), ((int)srcX));
                    }
                }
                x = x + 1;
            }
            _y = _y + 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Same mapping and defaults as MiseAEchelle, but pixels whose source falls outside In keep
    /// whatever Out already holds, so several images can be drawn into one buffer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MiseAEchelleWithoutInit(F2UC* In, F2UC* Out, int X, int Y, int Wn, int Hn, int w0, int w1, int h0, int h1)
    {
        double _y;
        double x;
        double srcY;
        double srcX;
        bool result;
        int HEIGHT;
        int WIDTH;
        WIDTH = WidthOf(In);
        HEIGHT = HeightOf(In);
        if (Wn == 0)
        {
            Wn = Out->nx;
        }
        if (Hn == 0)
        {
            Hn = Out->ny;
        }
        if (Wn <= -1)
        {
            Wn = In->nx / abs(Wn);
        }
        if (Hn <= -1)
        {
            Hn = In->ny / abs(Hn);
        }
        if (w0 < 0)
        {
            w0 = 0;
        }
        if (h0 < 0)
        {
            h0 = 0;
        }
        if (w1 <= 0 || w1 > Out->nx)
        {
            w1 = Out->nx;
        }
        if (h1 <= 0 || h1 > Out->ny)
        {
            h1 = Out->ny;
        }
        _y = h0;
        while (_y < h1)
        {
            srcY = (_y - Y) * HEIGHT / Hn;
            x = w0;
            while (x < w1)
            {
                if (srcY >= 0 && srcY < HEIGHT)
                {
                    srcX = (x - X) * WIDTH / Wn;
                    if (srcX >= 0 && srcX < WIDTH)
                    {
                        *((Byte*)RowStart(Out, ((int)_y)) + ((int)x)) = *((Byte*)RowStart(In, ((int)srcY)) + ((int)srcX));
                    }
                }
                x = x + 1;
            }
            _y = _y + 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Scales In to fit Out while keeping its proportions. For a non-square input, the longer side
    /// fills Out, the other is centred and the borders are set to 0. A square input is stretched to
    /// Out's full size whatever Out's shape.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MiseAEchelleAspectRatio(F2UC* In, F2UC* Out)
    {
        double _y;
        double x;
        double srcY;
        double srcX;
        bool result;
        int HEIGHTOUT;
        int WIDTHOUT;
        int HEIGHTIN;
        int WIDTHIN;
        WIDTHIN = WidthOf(In);
        HEIGHTIN = HeightOf(In);
        WIDTHOUT = WidthOf(Out);
        HEIGHTOUT = HeightOf(Out);
        int YInit;
        int XInit;
        double kh;
        double kw;
        int deby;
        int debx;
        int finy;
        int finx;
        // The loop bounds are fixed to the whole of Out here, before WIDTHOUT/HEIGHTOUT are reused
        // as the size of the scaled image.
        debx = 0;
        finx = WIDTHOUT;
        deby = 0;
        finy = HEIGHTOUT;
        XInit = 0;
        YInit = 0;
        if (In->nx != In->ny)
        {
            // Example: In 200x100 into Out 100x100 gives kw 2, so the image is 50 rows high
            // starting at row 25, and rows 0-24 and 75-99 stay 0.
            kw = ((double)WIDTHIN) / ((double)WIDTHOUT);
            kh = ((double)HEIGHTIN) / ((double)HEIGHTOUT);
            if (WIDTHIN >= HEIGHTIN)
            {
                WIDTHOUT = Out->nx;
                XInit = 0;
                HEIGHTOUT = ((int)(HEIGHTIN / kw));
                YInit = (Out->ny - HEIGHTOUT) / 2;
            }
            else
            {
                HEIGHTOUT = Out->ny;
                YInit = 0;
                WIDTHOUT = ((int)(WIDTHIN / kh));
                XInit = (Out->nx - WIDTHOUT) / 2;
            }
        }
        _y = deby;
        while (_y < finy)
        {
            srcY = (_y - YInit) * HEIGHTIN / HEIGHTOUT;
            x = debx;
            while (x < finx)
            {
                *(sbyte*)At(Out, ((int)_y), ((int)x)) = 0;
                if (srcY >= 0 && srcY < HEIGHTIN)
                {
                    srcX = (x - XInit) * WIDTHIN / WIDTHOUT;
                    if (srcX >= 0 && srcX < WIDTHIN)
                    {
                        *At(Out, ((int)_y), ((int)x)) = *At(In, ((int)srcY), ((int)srcX));
                    }
                }
                x = x + 1;
            }
            _y = _y + 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Stretches In independently along each axis to fill Out by nearest neighbour, addressing
    /// voxels as (z, y, x). With every offset and start fixed at 0, each output coordinate maps
    /// below the input size. The range checks therefore always pass, and the zero written first is
    /// overwritten.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MiseAEchelle(F3UC* In, F3UC* Out)
    {
        double _z;
        double _x;
        double _y;
        double srcZ;
        double srcY;
        double srcX;
        bool result;
        int DEPTHOUT;
        int HEIGHTOUT;
        int WIDTHOUT;
        int DEPTHIN;
        int HEIGHTIN;
        int WIDTHIN;
        WIDTHIN = WidthOf(In);
        HEIGHTIN = HeightOf(In);
        DEPTHIN = DepthOf(In);
        WIDTHOUT = WidthOf(Out);
        HEIGHTOUT = HeightOf(Out);
        DEPTHOUT = DepthOf(Out);
        int yfin;
        int ydeb;
        int xfin;
        int xdeb;
        int zfin;
        int zdeb;
        int xoffset;
        int yoffset;
        int zoffset;
        xfin = WIDTHOUT;
        xdeb = 0;
        yfin = HEIGHTOUT;
        ydeb = 0;
        zfin = DEPTHOUT;
        zdeb = 0;
        xoffset = 0;
        yoffset = 0;
        zoffset = 0;
        _z = zdeb;
        while (_z < zfin)
        {
            srcZ = (_z - zoffset) * DEPTHIN / DEPTHOUT;
            _y = ydeb;
            while (_y < yfin)
            {
                srcY = (_y - yoffset) * HEIGHTIN / HEIGHTOUT;
                _x = xdeb;
                while (_x < xfin)
                {
                    *(sbyte*)At(Out, ((int)_z), ((int)_y), ((int)_x)) = 0;
                    if (srcZ >= 0 && srcZ < DEPTHIN && srcY >= 0 && srcY < HEIGHTIN)
                    {
                        srcX = (_x - xoffset) * WIDTHIN / WIDTHOUT;
                        if (srcX >= 0 && srcX < WIDTHIN)
                        {
                            *At(Out, ((int)_z), ((int)_y), ((int)_x)) = *At(In, ((int)srcZ), ((int)srcY), ((int)srcX));
                        }
                    }
                    _x = _x + 1;
                }
                _y = _y + 1;
            }
            _z = _z + 1;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Computes, without touching pixels, the size (Wn, Hn, Zn) and centring offsets (X, Y, ZZ) at
    /// which In would fit Out proportionally. The defaults are Out's full size with zero offsets,
    /// kept when In is a cube.
    /// </summary>
    internal static unsafe void FacteurAspectRatio(F3UC* In, F3UC* Out, int* Wn, int* Hn, int* Zn, int* X, int* Y, int* ZZ)
    {
        double kz;
        int DEPTHIN;
        int HEIGHTIN;
        int WIDTHIN;
        double kh;
        double kw;
        WIDTHIN = WidthOf(In);
        HEIGHTIN = HeightOf(In);
        DEPTHIN = DepthOf(In);
        *Wn = WidthOf(Out);
        *Hn = HeightOf(Out);
        *Zn = DepthOf(Out);
        *X = 0;
        *Y = 0;
        *ZZ = 0;
        if (In->nx != In->ny || In->nx != In->nz)
        {
            // Width and height are first scaled by the depth ratio kz, and the branches below
            // replace that when width or height is the largest input side. When depth is strictly
            // largest only this step applies, and Zn stays Out's depth with ZZ 0.
            kw = ((double)WIDTHIN) / *Wn;
            kh = ((double)HEIGHTIN) / *Hn;
            kz = ((double)DEPTHIN) / *Zn;
            *Wn = ((int)(WIDTHIN / kz));
            *X = (Out->nx - *Wn) / 2;
            *Hn = ((int)(HEIGHTIN / kz));
            *Y = (Out->ny - *Hn) / 2;
            // Example: In 200x100x50 into a 100-sided Out: kw 2 gives Wn 100, X 0, Hn 50, Y 25, Zn
            // 25, ZZ 37.
            if (WIDTHIN >= HEIGHTIN && WIDTHIN >= DEPTHIN)
            {
                *Wn = Out->nx;
                *X = 0;
                *Hn = ((int)(HEIGHTIN / kw));
                *Y = (Out->ny - *Hn) / 2;
                *Zn = ((int)(DEPTHIN / kw));
                *ZZ = (Out->nz - *Zn) / 2;
            }
            // Tested after the width case, so when width and height tie as largest this branch's
            // values win.
            if (HEIGHTIN >= WIDTHIN && HEIGHTIN >= DEPTHIN)
            {
                *Hn = Out->ny;
                *Y = 0;
                *Wn = ((int)(WIDTHIN / kh));
                *X = (Out->nx - *Wn) / 2;
                *Zn = ((int)(DEPTHIN / kh));
                *ZZ = (Out->nz - *Zn) / 2;
            }
        }
    }

    /// <summary>
    /// Places PI0 and PI1 side by side in R at native size through two MiseAEchelle calls, after
    /// checking that the heights match and R's width is the sum. Example: widths 30 and 40 into a
    /// 70-wide R: columns 0-29 come from PI0, and columns 30-69 from PI1 column x-30.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Duo(F2UC* PI0, F2UC* PI1, F2UC* R)
    {
        bool result;
        if (HeightOf(PI0) != HeightOf(PI1))
        {
            result = false;
        }
        else if (HeightOf(PI0) != HeightOf(R))
        {
            result = false;
        }
        else if (WidthOf(PI0) + WidthOf(PI1) != WidthOf(R))
        {
            result = false;
        }
        else
        {
            MiseAEchelle(PI0, R, 0, 0, -1, -1, 0, WidthOf(PI0), 0, -1, 64);
            MiseAEchelle(PI1, R, WidthOf(PI0), 0, -1, -1, WidthOf(PI0), -1, 0, -1, 64);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Applies the same checks as Duo, then copies pixels directly: PI0 into columns 0..nx-1 and
    /// PI1 shifted right by PI0's width. On mismatched sizes it returns false without writing.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CoteACote(F2UC* PI0, F2UC* PI1, F2UC* R)
    {
        bool result;
        int x;
        int y;
        int heightIN;
        int widthIN;
        int widthIN1;
        if (HeightOf(PI0) != HeightOf(PI1))
        {
            result = false;
        }
        else if (HeightOf(PI0) != HeightOf(R))
        {
            result = false;
        }
        else if (WidthOf(PI0) + WidthOf(PI1) != WidthOf(R))
        {
            result = false;
        }
        else
        {
            widthIN = PI0->nx;
            heightIN = PI0->ny;
            y = 0;
            while (y < heightIN)
            {
                x = 0;
                while (x < widthIN)
                {
                    *At(R, y, x) = *At(PI0, y, x);
                    x = x + 1;
                }
                y = y + 1;
            }
            widthIN1 = PI1->nx;
            y = 0;
            while (y < heightIN)
            {
                x = 0;
                while (x < widthIN1)
                {
                    *At(R, y, x + widthIN) = *At(PI1, y, x);
                    x = x + 1;
                }
                y = y + 1;
            }
            result = true;
        }
        return result;
    }

}
