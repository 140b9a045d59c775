// The std::vector containers of the x64 part (Module1.VectorsX64.cs): the same vectors as those of
// StdVectors.cs, counted in ulong, and kept apart under the suffix _x64 so that the overloads of
// both parts stand side by side.
namespace std
{
    /// <summary>
    /// Same layout as V1F, a data pointer then a ulong count, but a distinct type, so an overload
    /// taking V1F_x64* never matches a V1F*.
    /// </summary>
    internal unsafe struct V1F_x64
    {
        /// <summary>
        /// Null when zero-initialised; each SetSize swaps in a new malloc block.
        /// </summary>
        internal float* p;
        internal ulong n;
    }

    internal unsafe struct V1D_x64
    {
        internal double* p;
        internal ulong n;
    }

    internal unsafe struct V1I_x64
    {
        internal int* p;
        internal ulong n;
    }

    internal unsafe struct V1UC_x64
    {
        internal byte* p;
        internal ulong n;
    }

    internal unsafe struct V1UI_x64
    {
        internal uint* p;
        internal ulong n;
    }

    /// <summary>
    /// p holds n row headers of type V1F_x64, so rows of this part never mix with rows of the first
    /// part.
    /// </summary>
    internal unsafe struct V2F_x64
    {
        internal V1F_x64* p;
        internal ulong n;
    }

    internal unsafe struct V2D_x64
    {
        internal V1D_x64* p;
        internal ulong n;
    }

    internal unsafe struct V2I_x64
    {
        internal V1I_x64* p;
        internal ulong n;
    }

    internal unsafe struct V2UC_x64
    {
        internal V1UC_x64* p;
        internal ulong n;
    }

    internal unsafe struct V2UI_x64
    {
        internal V1UI_x64* p;
        internal ulong n;
    }

    /// <summary>
    /// Slices of V2UC_x64 rows; the count at each level is the length of that level alone.
    /// </summary>
    internal unsafe struct V3UC_x64
    {
        internal V2UC_x64* p;
        internal ulong n;
    }

    internal unsafe struct V3I_x64
    {
        internal V2I_x64* p;
        internal ulong n;
    }

    internal unsafe struct V3UI_x64
    {
        internal V2UI_x64* p;
        internal ulong n;
    }

    internal unsafe struct V3D_x64
    {
        internal V2D_x64* p;
        internal ulong n;
    }

    internal unsafe struct V3F_x64
    {
        internal V2F_x64* p;
        internal ulong n;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The std. prefix is needed because this file has no using directive for std and these methods
    /// sit outside that namespace. Counts pass through whole as ulong, with none of the narrowing
    /// the first part does.
    /// </summary>
    internal static ulong SizeOf(std.V1F_x64* v) => v->n;
    /// <summary>
    /// The count reaches Reallocate unchanged, but its byte size still goes through Reallocate's
    /// uint cast, so a vector's bytes must fit in uint here too.
    /// </summary>
    internal static void SetSize(std.V1F_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static ulong SizeOf(std.V1D_x64* v) => v->n;
    internal static void SetSize(std.V1D_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// The index is ulong to match the count, and it is not checked against n.
    /// </summary>
    internal static double* At(std.V1D_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V1I_x64* v) => v->n;
    internal static void SetSize(std.V1I_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static int* At(std.V1I_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V1UC_x64* v) => v->n;
    internal static void SetSize(std.V1UC_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// Returns the element's address, so writes through it change the vector directly.
    /// </summary>
    internal static byte* At(std.V1UC_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V1UI_x64* v) => v->n;
    internal static void SetSize(std.V1UI_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static uint* At(std.V1UI_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V2F_x64* v) => v->n;
    internal static void SetSize(std.V2F_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// Gives the row header in place, so the row can be resized through it; the pointer lasts only
    /// until the outer vector itself is resized.
    /// </summary>
    internal static std.V1F_x64* At(std.V2F_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V2D_x64* v) => v->n;
    internal static void SetSize(std.V2D_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V1D_x64* At(std.V2D_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V2I_x64* v) => v->n;
    internal static void SetSize(std.V2I_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V1I_x64* At(std.V2I_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V2UC_x64* v) => v->n;
    internal static void SetSize(std.V2UC_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V1UC_x64* At(std.V2UC_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V2UI_x64* v) => v->n;
    internal static void SetSize(std.V2UI_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V1UI_x64* At(std.V2UI_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V3UC_x64* v) => v->n;
    internal static void SetSize(std.V3UC_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// A slice header: from it At(V2UC_x64*, j) reaches row j, then At(V1UC_x64*, k) reaches
    /// element k.
    /// </summary>
    internal static std.V2UC_x64* At(std.V3UC_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V3I_x64* v) => v->n;
    internal static void SetSize(std.V3I_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V2I_x64* At(std.V3I_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V3UI_x64* v) => v->n;
    internal static void SetSize(std.V3UI_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V2UI_x64* At(std.V3UI_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V3D_x64* v) => v->n;
    internal static void SetSize(std.V3D_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    internal static std.V2D_x64* At(std.V3D_x64* v, ulong i) => v->p + i;
    internal static ulong SizeOf(std.V3F_x64* v) => v->n;
    internal static void SetSize(std.V3F_x64* v, ulong n) => Reallocate(ref v->p, ref v->n, n);
    /// <summary>
    /// Like the other V3 accessors this is plain arithmetic on p, so i equal to n already points
    /// past the last slice.
    /// </summary>
    internal static std.V2F_x64* At(std.V3F_x64* v, ulong i) => v->p + i;
}
