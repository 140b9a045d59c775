/*
 * Gives pointer access to the flat pixel arrays and lets the ref and pointer overloads call one
 * another. Element pointers are pix plus the row-major offset, and sizes are read or written
 * straight on the struct. Each ref wrapper pins the caller's struct with fixed, so the pointer
 * overload writes its new pix and sizes back into that same variable, while ref *T hands a
 * pointed-to struct to a ref overload. The complex arrays get a Resize here that frees the old
 * block and allocates 16 bytes an element, keeping none of the old contents.
 */
using System.Drawing;

/// <summary>
/// Accessors of the flat pixel arrays (FlatArrays.cs), and the bridges between the ref forms and
/// the pointer forms that the files call one another by.
/// </summary>
internal unsafe partial class Module1
{
    // Element pointers.
    internal static byte* At(FUC* T, int i) => T->pix + i;
    internal static double* At(FD* T, int i) => T->pix + i;
    internal static byte* At(F2UC* T, int i) => T->pix + i;
    /// <summary>
    /// No bounds are checked: with nx 4, (y 1, x 2) is offset 6, and an x of nx or more lands in
    /// the next row.
    /// </summary>
    internal static byte* At(F2UC* T, int y, int x) => T->pix + y * T->nx + x;
    internal static byte* RowStart(F2UC* T, int y) => T->pix + y * T->nx;
    internal static int* At(F2I* T, int i) => T->pix + i;
    internal static float* At(F2F* T, int i) => T->pix + i;
    internal static double* At(F2D* T, int i) => T->pix + i;
    internal static CompX* At(F2CX* T, int i) => T->pix + i;
    internal static byte* At(F3UC* T, int i) => T->pix + i;
    /// <summary>
    /// With nx 2 and ny 1, voxel (z 2, y 0, x 1) is offset (2 * 1 + 0) * 2 + 1 = 5.
    /// </summary>
    internal static byte* At(F3UC* T, int z, int y, int x) => T->pix + (z * T->ny + y) * T->nx + x;
    internal static int* At(F3I* T, int i) => T->pix + i;
    internal static float* At(F3F* T, int i) => T->pix + i;
    internal static double* At(F3D* T, int i) => T->pix + i;
    internal static CompX* At(F3CX* T, int i) => T->pix + i;

    // Sizes.
    internal static int WidthOf(F2UC* T) => T->nx;
    internal static int HeightOf(F2UC* T) => T->ny;
    internal static int WidthOf(F2D* T) => T->nx;
    internal static int HeightOf(F2D* T) => T->ny;
    internal static int WidthOf(F3UC* T) => T->nx;
    internal static int HeightOf(F3UC* T) => T->ny;
    internal static int DepthOf(F3UC* T) => T->nz;

    // Row length, set by each Resize.
    internal static void SetWidth(F2UC* T, int W) => T->nx = W;
    /// <summary>
    /// Only nx changes here; pix and ny stay as they are, so the offsets can then describe a
    /// different number of elements than were allocated.
    /// </summary>
    internal static void SetWidth(F2I* T, int W) => T->nx = W;
    internal static void SetWidth(F2F* T, int W) => T->nx = W;
    internal static void SetWidth(F2D* T, int W) => T->nx = W;
    internal static void SetWidth(F3UC* T, int W) => T->nx = W;
    internal static void SetWidth(F3I* T, int W) => T->nx = W;
    internal static void SetWidth(F3F* T, int W) => T->nx = W;
    internal static void SetWidth(F3D* T, int W) => T->nx = W;

    /// <summary>
    /// Resize of the complex arrays, which have none of their own: 16 bytes an element.
    /// </summary>
    internal static void Resize(F2CX* T, int W, int H)
    {
        T->nx = W;
        T->ny = H;
        free(T->pix);
        // The product is formed in int before the cast to uint, so W * H * 16 has to fit in int; a
        // 2 by 3 plane takes 96 bytes.
        T->pix = (CompX*)malloc((uint)(W * H * sizeof(CompX)));
    }

    internal static void Resize(F3CX* T, int W, int H, int Z)
    {
        T->nx = W;
        T->ny = H;
        T->nz = Z;
        free(T->pix);
        T->pix = (CompX*)malloc((uint)(W * H * Z * sizeof(CompX)));
    }

    // ref forms to pointer forms.
    internal static void Resize(ref FUC T, int W)
    {
        // The pin lasts only for this call, which is all the pointer overload needs to write nx
        // and pix back into the caller's struct.
        fixed (FUC* p = &T) Resize(p, W);
    }

    internal static void Resize(ref F2UC T, int W, int H)
    {
        fixed (F2UC* p = &T) Resize(p, W, H);
    }

    internal static void Resize(ref F2D T, int W, int H)
    {
        fixed (F2D* p = &T) Resize(p, W, H);
    }

    internal static bool F2ItoF2UC(ref F2I I, ref F2UC R)
    {
        fixed (F2I* i = &I) fixed (F2UC* r = &R) return F2ItoF2UC(i, r);
    }

    internal static bool F2FtoF2UC(ref F2F I, ref F2UC R)
    {
        fixed (F2F* i = &I) fixed (F2UC* r = &R) return F2FtoF2UC(i, r);
    }

    internal static bool F3ItoF3UC(ref F3I I, ref F3UC R)
    {
        fixed (F3I* i = &I) fixed (F3UC* r = &R) return F3ItoF3UC(i, r);
    }

    internal static bool F3FtoF3UC(ref F3F I, ref F3UC R)
    {
        fixed (F3F* i = &I) fixed (F3UC* r = &R) return F3FtoF3UC(i, r);
    }

    internal static bool MiseAEchelle(ref F2UC In, ref F2UC Out, int X, int Y, int Wn, int Hn, int w0, int w1, int h0, int h1, byte val0)
    {
        fixed (F2UC* i = &In) fixed (F2UC* o = &Out) return MiseAEchelle(i, o, X, Y, Wn, Hn, w0, w1, h0, h1, val0);
    }

    // Pointer forms to ref forms.
    internal static Bitmap F2UCToBmp(F2UC* TR, F2UC* TG, F2UC* TB) => F2UCToBmp(ref *TR, ref *TG, ref *TB);
    internal static Bitmap F2UCToBmp(F2UC* TR) => F2UCToBmp(ref *TR);
    internal static bool ApplyLUT(cLUT* CLUT, F2UC* IR, F2UC* IG, F2UC* IB) => ApplyLUT(ref *CLUT, ref *IR, ref *IG, ref *IB);
}
