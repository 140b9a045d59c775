// The std::vector containers of the first part: a data pointer and a count. A zero-initialised
// vector is empty; resizing keeps the old elements and zeroes the new ones, so new rows and slices
// are empty vectors. V1 holds elements, V2 rows of V1, V3 slices of V2; F is float, D double,
// I int, UC byte and UI uint. The first part counts in uint, the x64 part (StdVectorsX64.cs) in
// ulong.
using std;

namespace std
{
    /// <summary>
    /// The count is held as ulong; the uint accessors below narrow it with a cast, so a count above
    /// uint.MaxValue would not read back whole.
    /// </summary>
    internal unsafe struct V1F
    {
        /// <summary>
        /// Points at n elements from malloc, or is null in a zero-initialised vector; Reallocate
        /// replaces it on every resize.
        /// </summary>
        internal float* p;
        internal ulong n;
    }

    internal unsafe struct V1D
    {
        internal double* p;
        internal ulong n;
    }

    internal unsafe struct V1I
    {
        internal int* p;
        internal ulong n;
    }

    internal unsafe struct V1UC
    {
        internal byte* p;
        internal ulong n;
    }

    internal unsafe struct V1UI
    {
        internal uint* p;
        internal ulong n;
    }

    /// <summary>
    /// Each of the n rows owns its own element block; p holds the row headers, not the elements.
    /// </summary>
    internal unsafe struct V2F
    {
        internal V1F* p;
        internal ulong n;
    }

    internal unsafe struct V2D
    {
        internal V1D* p;
        internal ulong n;
    }

    internal unsafe struct V2I
    {
        internal V1I* p;
        internal ulong n;
    }

    internal unsafe struct V2UC
    {
        internal V1UC* p;
        internal ulong n;
    }

    internal unsafe struct V2UI
    {
        internal V1UI* p;
        internal ulong n;
    }

    /// <summary>
    /// Three levels of blocks, slices of rows of elements, so an element is reached through two
    /// header pointers.
    /// </summary>
    internal unsafe struct V3UC
    {
        internal V2UC* p;
        internal ulong n;
    }

    internal unsafe struct V3I
    {
        internal V2I* p;
        internal ulong n;
    }

    internal unsafe struct V3UI
    {
        internal V2UI* p;
        internal ulong n;
    }

    internal unsafe struct V3D
    {
        internal V2D* p;
        internal ulong n;
    }

    internal unsafe struct V3F
    {
        internal V2F* p;
        internal ulong n;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Resizes a vector to m elements, keeping the first ones and zeroing the rest.
    /// </summary>
    internal static void Reallocate<T>(ref T* p, ref ulong n, ulong m) where T : unmanaged
    {
        // A count of 0 still asks for one element's bytes, so malloc is not asked for zero; the
        // byte count is narrowed to uint and must fit in it.
        T* q = (T*)malloc((uint)((m == 0 ? 1 : m) * (ulong)sizeof(T)));
        // Growing {1.5, -2} from n 2 to m 4 gives {1.5, -2, 0, 0}, and shrinking copies only the
        // first m. For V2 and V3 vectors the new entries are zeroed headers, that is, empty rows
        // or slices.
        for (ulong i = 0; i < m; i++)
        {
            q[i] = i < n ? p[i] : default(T);
        }
        // The old block is released only after the copy, and any pointer taken from it with At no
        // longer points into the vector from here on.
        free(p);
        p = q;
        // n is set last, so it still held the old length while copying.
        n = m;
    }

    internal static uint SizeOf(V1F* v) => (uint)v->n;
    /// <summary>
    /// The uint count widens to ulong without loss, unlike SizeOf, which narrows.
    /// </summary>
    internal static void SetSize(V1F* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static uint SizeOf(V1D* v) => (uint)v->n;
    internal static void SetSize(V1D* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// There is no At for V1F, and none of these accessors checks i against n.
    /// </summary>
    internal static double* At(V1D* v, uint i) => v->p + i;
    internal static uint SizeOf(V1I* v) => (uint)v->n;
    internal static void SetSize(V1I* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static int* At(V1I* v, uint i) => v->p + i;
    internal static uint SizeOf(V1UC* v) => (uint)v->n;
    internal static void SetSize(V1UC* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static byte* At(V1UC* v, uint i) => v->p + i;
    internal static uint SizeOf(V1UI* v) => (uint)v->n;
    internal static void SetSize(V1UI* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static uint* At(V1UI* v, uint i) => v->p + i;
    internal static uint SizeOf(V2F* v) => (uint)v->n;
    internal static void SetSize(V2F* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// Returns the row header in place, so resizing a row through it changes the outer vector's own
    /// row; resizing the outer vector moves the headers and leaves this pointer stale.
    /// </summary>
    internal static V1F* At(V2F* v, uint i) => v->p + i;
    internal static uint SizeOf(V2D* v) => (uint)v->n;
    internal static void SetSize(V2D* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V1D* At(V2D* v, uint i) => v->p + i;
    internal static uint SizeOf(V2I* v) => (uint)v->n;
    internal static void SetSize(V2I* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V1I* At(V2I* v, uint i) => v->p + i;
    internal static uint SizeOf(V2UC* v) => (uint)v->n;
    internal static void SetSize(V2UC* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V1UC* At(V2UC* v, uint i) => v->p + i;
    internal static uint SizeOf(V2UI* v) => (uint)v->n;
    internal static void SetSize(V2UI* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V1UI* At(V2UI* v, uint i) => v->p + i;
    internal static uint SizeOf(V3UC* v) => (uint)v->n;
    internal static void SetSize(V3UC* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V2UC* At(V3UC* v, uint i) => v->p + i;
    internal static uint SizeOf(V3I* v) => (uint)v->n;
    internal static void SetSize(V3I* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V2I* At(V3I* v, uint i) => v->p + i;
    internal static uint SizeOf(V3UI* v) => (uint)v->n;
    internal static void SetSize(V3UI* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V2UI* At(V3UI* v, uint i) => v->p + i;
    internal static uint SizeOf(V3D* v) => (uint)v->n;
    internal static void SetSize(V3D* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V2D* At(V3D* v, uint i) => v->p + i;
    internal static uint SizeOf(V3F* v) => (uint)v->n;
    internal static void SetSize(V3F* v, uint n) => Reallocate(ref v->p, ref v->n, n);
    internal static V2F* At(V3F* v, uint i) => v->p + i;
}
