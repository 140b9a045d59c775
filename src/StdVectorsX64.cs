// The std::vector containers of the x64 part (Module1.VectorsX64.cs), counted in ulong; see
// StdVectors.cs.
namespace std
{
    internal unsafe struct dw
    {
        internal float* p;
        internal ulong n;
    }

    internal unsafe struct dx
    {
        internal double* p;
        internal ulong n;
    }

    internal unsafe struct dy
    {
        internal int* p;
        internal ulong n;
    }

    internal unsafe struct dz
    {
        internal byte* p;
        internal ulong n;
    }

    internal unsafe struct ea
    {
        internal dw* p;
        internal ulong n;
    }

    internal unsafe struct eb
    {
        internal dx* p;
        internal ulong n;
    }

    internal unsafe struct ec
    {
        internal dy* p;
        internal ulong n;
    }

    internal unsafe struct ed
    {
        internal dz* p;
        internal ulong n;
    }

    internal unsafe struct ee
    {
        internal vector_uint* p;
        internal ulong n;
    }

    internal unsafe struct ef
    {
        internal ed* p;
        internal ulong n;
    }

    internal unsafe struct eg
    {
        internal ec* p;
        internal ulong n;
    }

    internal unsafe struct eh
    {
        internal ee* p;
        internal ulong n;
    }

    internal unsafe struct ei
    {
        internal eb* p;
        internal ulong n;
    }

    internal unsafe struct ej
    {
        internal ea* p;
        internal ulong n;
    }
}

internal unsafe partial class Module1
{
    internal static ulong cvy(std.dw* v) => v->n;
    internal static void cvx(std.dw* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static ulong cwe(std.dx* v) => v->n;
    internal static void cwd(std.dx* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static double* cwf(std.dx* v, ulong i) => v->p + i;
    internal static ulong cwn(std.dy* v) => v->n;
    internal static void cwm(std.dy* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static int* cwp(std.dy* v, ulong i) => v->p + i;
    internal static ulong cwz(std.dz* v) => v->n;
    internal static void cwy(std.dz* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static byte* cxa(std.dz* v, ulong i) => v->p + i;
    internal static ulong cxf(std.ea* v) => v->n;
    internal static void cxe(std.ea* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.dw* cxg(std.ea* v, ulong i) => v->p + i;
    internal static ulong cxl(std.eb* v) => v->n;
    internal static void cxk(std.eb* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.dx* cxm(std.eb* v, ulong i) => v->p + i;
    internal static ulong cxt(std.ec* v) => v->n;
    internal static void cxs(std.ec* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.dy* cxu(std.ec* v, ulong i) => v->p + i;
    internal static ulong cya(std.ed* v) => v->n;
    internal static void cxz(std.ed* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.dz* cyb(std.ed* v, ulong i) => v->p + i;
    internal static ulong cye(std.ee* v) => v->n;
    internal static void cyd(std.ee* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.vector_uint* cyf(std.ee* v, ulong i) => v->p + i;
    internal static ulong cym(std.ef* v) => v->n;
    internal static void cyl(std.ef* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.ed* cyn(std.ef* v, ulong i) => v->p + i;
    internal static ulong cys(std.eg* v) => v->n;
    internal static void cyr(std.eg* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.ec* cyt(std.eg* v, ulong i) => v->p + i;
    internal static ulong cyx(std.eh* v) => v->n;
    internal static void cyw(std.eh* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.ee* cyy(std.eh* v, ulong i) => v->p + i;
    internal static ulong czc(std.ei* v) => v->n;
    internal static void czb(std.ei* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.eb* czd(std.ei* v, ulong i) => v->p + i;
    internal static ulong czh(std.ej* v) => v->n;
    internal static void czg(std.ej* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static std.ea* czi(std.ej* v, ulong i) => v->p + i;
    internal static ulong cyh(std.vector_uint* v) => v->n;
    internal static void cyg(std.vector_uint* v, ulong n) => vresize(ref v->p, ref v->n, n);
    internal static uint* cyi(std.vector_uint* v, ulong i) => v->p + i;
}
