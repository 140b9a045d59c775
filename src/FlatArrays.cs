// The flat pixel arrays, unmanaged with the data pointer first. Element (y, x) is
// pix[y * nx + x] and voxel (z, y, x) is pix[(z * ny + y) * nx + x]. The memory comes from
// Module1.cea and goes back through Module1.cdr, so a zero-initialised array is empty.
global using F2UC = ea;
global using F2I = eb;
global using F2F = ec;
global using F3UC = ef;
global using F3I = eg;
global using F3F = eh;

internal unsafe struct ds
{
    internal byte* pix;
    internal int nx;

    internal ref byte this[int i] => ref pix[i];
}

internal unsafe struct dt
{
    internal int* pix;
    internal int nx;
}

internal unsafe struct du
{
    internal float* pix;
    internal int nx;
}

internal unsafe struct dw
{
    internal double* pix;
    internal int nx;
}

internal unsafe struct ea
{
    internal byte* pix;
    internal int nx;
    internal int ny;

    internal int w => nx;
    internal int h => ny;
    internal ea v => this;
    internal ref byte this[int i] => ref pix[i];
    internal ref byte this[int y, int x] => ref pix[y * nx + x];
    internal int Width() => nx;
    internal int Height() => ny;

    internal void Resize(int W, int H)
    {
        fixed (ea* T = &this) Module1.Resize(T, W, H);
    }
}

internal unsafe struct eb
{
    internal int* pix;
    internal int nx;
    internal int ny;

    internal ref int this[int i] => ref pix[i];
    internal int Width() => nx;
    internal int Height() => ny;

    internal void Resize(int W, int H)
    {
        fixed (eb* T = &this) Module1.Resize(T, W, H);
    }
}

internal unsafe struct ec
{
    internal float* pix;
    internal int nx;
    internal int ny;

    internal ref float this[int i] => ref pix[i];

    internal void Resize(int W, int H)
    {
        fixed (ec* T = &this) Module1.Resize(T, W, H);
    }
}

internal unsafe struct ed
{
    internal double* pix;
    internal int nx;
    internal int ny;

    internal int w => nx;
    internal int h => ny;
    internal ed v => this;
    internal ref double this[int i] => ref pix[i];
}

internal unsafe struct ee
{
    internal CompX* pix;
    internal int nx;
    internal int ny;
}

internal unsafe struct ef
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
        fixed (ef* T = &this) Module1.Resize(T, W, H, Z);
    }
}

internal unsafe struct eg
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
        fixed (eg* T = &this) Module1.Resize(T, W, H, Z);
    }
}

internal unsafe struct eh
{
    internal float* pix;
    internal int nx;
    internal int ny;
    internal int nz;

    internal ref float this[int i] => ref pix[i];

    internal void Resize(int W, int H, int Z)
    {
        fixed (eh* T = &this) Module1.Resize(T, W, H, Z);
    }
}

internal unsafe struct ei
{
    internal double* pix;
    internal int nx;
    internal int ny;
    internal int nz;
}

internal unsafe struct ej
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
    internal ds R;
    internal ds G;
    internal ds B;
    internal int N;
    internal int Low;
    internal int High;
    internal int type;
}
