using System.Drawing;

/// <summary>
/// Accessors of the flat pixel arrays (FlatArrays.cs), and the bridges between the ref forms and
/// the pointer forms that the files call one another by.
/// </summary>
internal unsafe partial class Module1
{
    // Element pointers.
    internal static byte* yk(ds* T, int i) => T->pix + i;
    internal static double* yn(dw* T, int i) => T->pix + i;
    internal static byte* yt(ea* T, int i) => T->pix + i;
    internal static byte* yt(ea* T, int y, int x) => T->pix + y * T->nx + x;
    internal static byte* ys(ea* T, int y) => T->pix + y * T->nx;
    internal static int* za(eb* T, int i) => T->pix + i;
    internal static float* zc(ec* T, int i) => T->pix + i;
    internal static double* zg(ed* T, int i) => T->pix + i;
    internal static CompX* zi(ee* T, int i) => T->pix + i;
    internal static byte* zk(ef* T, int i) => T->pix + i;
    internal static byte* zk(ef* T, int z, int y, int x) => T->pix + (z * T->ny + y) * T->nx + x;
    internal static int* zr(eg* T, int i) => T->pix + i;
    internal static float* zt(eh* T, int i) => T->pix + i;
    internal static double* zx(ei* T, int i) => T->pix + i;
    internal static CompX* zz(ej* T, int i) => T->pix + i;

    // Sizes.
    internal static int yv(ea* T) => T->nx;
    internal static int yw(ea* T) => T->ny;
    internal static int bcu(ea* T) => T->nx;
    internal static int bcv(ea* T) => T->ny;
    internal static int bci(ed* T) => T->nx;
    internal static int bcj(ed* T) => T->ny;
    internal static int zl(ef* T) => T->nx;
    internal static int zm(ef* T) => T->ny;
    internal static int zn(ef* T) => T->nz;

    // Row length, set by each Resize.
    internal static void yx(ea* T, int W) => T->nx = W;
    internal static void zb(eb* T, int W) => T->nx = W;
    internal static void zd(ec* T, int W) => T->nx = W;
    internal static void zh(ed* T, int W) => T->nx = W;
    internal static void zo(ef* T, int W) => T->nx = W;
    internal static void zs(eg* T, int W) => T->nx = W;
    internal static void zu(eh* T, int W) => T->nx = W;
    internal static void zy(ei* T, int W) => T->nx = W;

    // Resize under the names the conversions use.
    internal static void bcg(ea* T, int W, int H) => Resize(T, W, H);
    internal static void bcg(ef* T, int W, int H, int Z) => Resize(T, W, H, Z);
    internal static void bcd(eb* T, int W, int H) => Resize(T, W, H);
    internal static void bcd(eg* T, int W, int H, int Z) => Resize(T, W, H, Z);
    internal static void bch(ec* T, int W, int H) => Resize(T, W, H);
    internal static void bch(eh* T, int W, int H, int Z) => Resize(T, W, H, Z);
    internal static void bce(ed* T, int W, int H) => Resize(T, W, H);
    internal static void bce(ei* T, int W, int H, int Z) => Resize(T, W, H, Z);

    /// <summary>
    /// Resize of the complex arrays, which have none of their own: 16 bytes an element.
    /// </summary>
    internal static void bcf(ee* T, int W, int H)
    {
        T->nx = W;
        T->ny = H;
        cdr(T->pix);
        T->pix = (CompX*)cea((uint)(W * H * sizeof(CompX)));
    }

    internal static void bcf(ej* T, int W, int H, int Z)
    {
        T->nx = W;
        T->ny = H;
        T->nz = Z;
        cdr(T->pix);
        T->pix = (CompX*)cea((uint)(W * H * Z * sizeof(CompX)));
    }

    // ref forms to pointer forms.
    internal static void Resize(ref ds T, int W)
    {
        fixed (ds* p = &T) Resize(p, W);
    }

    internal static void bcg(ref ea T, int W, int H)
    {
        fixed (ea* p = &T) Resize(p, W, H);
    }

    internal static void bce(ref ed T, int W, int H)
    {
        fixed (ed* p = &T) Resize(p, W, H);
    }

    internal static bool F2ItoF2UC(ref F2I I, ref F2UC R)
    {
        fixed (eb* i = &I) fixed (ea* r = &R) return F2ItoF2UC(i, r);
    }

    internal static bool F2FtoF2UC(ref F2F I, ref F2UC R)
    {
        fixed (ec* i = &I) fixed (ea* r = &R) return F2FtoF2UC(i, r);
    }

    internal static bool F3ItoF3UC(ref F3I I, ref F3UC R)
    {
        fixed (eg* i = &I) fixed (ef* r = &R) return F3ItoF3UC(i, r);
    }

    internal static bool F3FtoF3UC(ref F3F I, ref F3UC R)
    {
        fixed (eh* i = &I) fixed (ef* r = &R) return F3FtoF3UC(i, r);
    }

    internal static bool MiseAEchelle(ref ea In, ref ea Out, int X, int Y, int Wn, int Hn, int w0, int w1, int h0, int h1, byte val0)
    {
        fixed (ea* i = &In) fixed (ea* o = &Out) return MiseAEchelle(i, o, X, Y, Wn, Hn, w0, w1, h0, h1, val0);
    }

    // Pointer forms to ref forms.
    internal static Bitmap F2UCToBmp(ea* TR, ea* TG, ea* TB) => F2UCToBmp(ref *TR, ref *TG, ref *TB);
    internal static Bitmap F2UCToBmp(ea* TR) => F2UCToBmp(ref *TR);
    internal static bool wt(cLUT* CLUT, ea* IR, ea* IG, ea* IB) => ApplyLUT(ref *CLUT, ref *IR, ref *IG, ref *IB);
}
