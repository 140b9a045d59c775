// The flat pixel arrays, unmanaged with the data pointer first. Element (y, x) is
// pix[y * nx + x] and voxel (z, y, x) is pix[(z * ny + y) * nx + x]. The memory comes from
// Module1.malloc and goes back through Module1.free, so a zero-initialised array is empty.

internal unsafe struct FUC
{
    internal byte* pix;
    internal int nx;

    internal ref byte this[int i] => ref pix[i];
}

internal unsafe struct FI
{
    internal int* pix;
    internal int nx;
}

internal unsafe struct FF
{
    internal float* pix;
    internal int nx;
}

internal unsafe struct FD
{
    internal double* pix;
    internal int nx;
}

internal unsafe struct F2UC
{
    internal byte* pix;
    internal int nx;
    internal int ny;

    internal int w => nx;
    internal int h => ny;
    internal F2UC v => this;
    internal ref byte this[int i] => ref pix[i];
    internal ref byte this[int y, int x] => ref pix[y * nx + x];
    internal int Width() => nx;
    internal int Height() => ny;

    internal void Resize(int W, int H)
    {
        fixed (F2UC* T = &this) Module1.Resize(T, W, H);
    }
}

internal unsafe struct F2I
{
    internal int* pix;
    internal int nx;
    internal int ny;

    internal ref int this[int i] => ref pix[i];
    internal int Width() => nx;
    internal int Height() => ny;

    internal void Resize(int W, int H)
    {
        fixed (F2I* T = &this) Module1.Resize(T, W, H);
    }
}

internal unsafe struct F2F
{
    internal float* pix;
    internal int nx;
    internal int ny;

    internal ref float this[int i] => ref pix[i];

    internal void Resize(int W, int H)
    {
        fixed (F2F* T = &this) Module1.Resize(T, W, H);
    }
}

internal unsafe struct F2D
{
    internal double* pix;
    internal int nx;
    internal int ny;

    internal int w => nx;
    internal int h => ny;
    internal F2D v => this;
    internal ref double this[int i] => ref pix[i];
}

internal unsafe struct F2CX
{
    internal CompX* pix;
    internal int nx;
    internal int ny;
}

internal unsafe struct F3UC
{
    internal byte* pix;
    internal int nx;
    internal int ny;
    internal int nz;

    internal ref byte this[int i] => ref pix[i];
    internal int Width() => nx;
    internal int Height() => ny;
    internal int Deep() => nz;

    internal void Resize(int W, int H, int Z)
    {
        fixed (F3UC* T = &this) Module1.Resize(T, W, H, Z);
    }
}

internal unsafe struct F3I
{
    internal int* pix;
    internal int nx;
    internal int ny;
    internal int nz;

    internal ref int this[int i] => ref pix[i];
    internal int Width() => nx;
    internal int Height() => ny;
    internal int Deep() => nz;

    internal void Resize(int W, int H, int Z)
    {
        fixed (F3I* T = &this) Module1.Resize(T, W, H, Z);
    }
}

internal unsafe struct F3F
{
    internal float* pix;
    internal int nx;
    internal int ny;
    internal int nz;

    internal ref float this[int i] => ref pix[i];

    internal void Resize(int W, int H, int Z)
    {
        fixed (F3F* T = &this) Module1.Resize(T, W, H, Z);
    }
}

internal unsafe struct F3D
{
    internal double* pix;
    internal int nx;
    internal int ny;
    internal int nz;
}

internal unsafe struct F3CX
{
    internal CompX* pix;
    internal int nx;
    internal int ny;
    internal int nz;
}

/// <summary>
/// A complex value: the real part, then the imaginary part (offsets 0 and 8).
/// </summary>
internal struct CompX
{
    internal double re;
    internal double im;
}

/// <summary>
/// A colour table: one byte table per channel, N entries, the input levels Low..High that it
/// spreads over them, and the type BuildLUT filled it with.
/// </summary>
internal struct cLUT
{
    internal FUC R;
    internal FUC G;
    internal FUC B;
    internal int N;
    internal int Low;
    internal int High;
    internal int type;
}
