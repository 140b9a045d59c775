// The std::vector containers of the first part: a data pointer and a count. A zero-initialised
// vector is empty; resizing keeps the old elements and zeroes the new ones, so new rows and slices
// are empty vectors. The first part counts in uint, the x64 part (StdVectorsX64.cs) in ulong.
using std;

namespace std
{
    internal unsafe struct ek
    {
        internal float* p;
        internal ulong n;
    }

    internal unsafe struct el
    {
        internal double* p;
        internal ulong n;
    }

    internal unsafe struct em
    {
        internal int* p;
        internal ulong n;
    }

    internal unsafe struct en
    {
        internal byte* p;
        internal ulong n;
    }

    /// <summary>
    /// The uint rows of es and ee, which the files leave unnamed.
    /// </summary>
    internal unsafe struct vector_uint
    {
        internal uint* p;
        internal ulong n;
    }

    internal unsafe struct eo
    {
        internal ek* p;
        internal ulong n;
    }

    internal unsafe struct ep
    {
        internal el* p;
        internal ulong n;
    }

    internal unsafe struct eq
    {
        internal em* p;
        internal ulong n;
    }

    internal unsafe struct er
    {
        internal en* p;
        internal ulong n;
    }

    internal unsafe struct es
    {
        internal vector_uint* p;
        internal ulong n;
    }

    internal unsafe struct et
    {
        internal er* p;
        internal ulong n;
    }

    internal unsafe struct eu
    {
        internal eq* p;
        internal ulong n;
    }

    internal unsafe struct ev
    {
        internal es* p;
        internal ulong n;
    }

    internal unsafe struct ew
    {
        internal ep* p;
        internal ulong n;
    }

    internal unsafe struct ex
    {
        internal eo* p;
        internal ulong n;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Resizes a vector to m elements, keeping the first ones and zeroing the rest.
    /// </summary>
    internal static void vresize<T>(ref T* p, ref ulong n, ulong m) where T : unmanaged
    {
        T* q = (T*)cea((uint)((m == 0 ? 1 : m) * (ulong)sizeof(T)));
        for (ulong i = 0; i < m; i++)
        {
            q[i] = i < n ? p[i] : default(T);
        }
        cdr(p);
        p = q;
        n = m;
    }

    internal static uint aae(ek* v) => (uint)v->n;
    internal static void aad(ek* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static uint aak(el* v) => (uint)v->n;
    internal static void aaj(el* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static double* aal(el* v, uint i) => v->p + i;
    internal static uint xs(em* v) => (uint)v->n;
    internal static void xr(em* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static int* xu(em* v, uint i) => v->p + i;
    internal static uint ye(en* v) => (uint)v->n;
    internal static void yd(en* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static byte* yg(en* v, uint i) => v->p + i;
    internal static uint abu(vector_uint* v) => (uint)v->n;
    internal static void abt(vector_uint* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static uint* abv(vector_uint* v, uint i) => v->p + i;
    internal static uint aaq(eo* v) => (uint)v->n;
    internal static void aap(eo* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static ek* aar(eo* v, uint i) => v->p + i;
    internal static uint aaw(ep* v) => (uint)v->n;
    internal static void aav(ep* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static el* aax(ep* v, uint i) => v->p + i;
    internal static uint abe(eq* v) => (uint)v->n;
    internal static void abd(eq* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static em* abf(eq* v, uint i) => v->p + i;
    internal static uint abl(er* v) => (uint)v->n;
    internal static void abk(er* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static en* abm(er* v, uint i) => v->p + i;
    internal static uint abq(es* v) => (uint)v->n;
    internal static void abp(es* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static vector_uint* abr(es* v, uint i) => v->p + i;
    internal static uint abz(et* v) => (uint)v->n;
    internal static void aby(et* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static er* aca(et* v, uint i) => v->p + i;
    internal static uint acf(eu* v) => (uint)v->n;
    internal static void ace(eu* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static eq* acg(eu* v, uint i) => v->p + i;
    internal static uint ack(ev* v) => (uint)v->n;
    internal static void acj(ev* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static es* acl(ev* v, uint i) => v->p + i;
    internal static uint acp(ew* v) => (uint)v->n;
    internal static void aco(ew* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static ep* acq(ew* v, uint i) => v->p + i;
    internal static uint acu(ex* v) => (uint)v->n;
    internal static void act(ex* v, uint n) => vresize(ref v->p, ref v->n, n);
    internal static eo* acv(ex* v, uint i) => v->p + i;
}
