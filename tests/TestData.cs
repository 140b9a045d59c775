/*
 * These helpers turn literal values into buffers and copy buffers back into managed arrays, so
 * tests can compare them with Assert.Equal.
 */
using System;
using System.IO;

/// <summary>
/// Builds the flat arrays the tests feed to Module1, and a temporary folder for their files.
/// </summary>
internal static unsafe class TestData
{
    internal static F2UC Bytes(int w, int h, params byte[] values)
    {
        F2UC a = default(F2UC);
        a.Resize(w, h);
        // Exactly w*h values are copied by flat index. A shorter params array throws, and extra
        // values are ignored.
        for (int i = 0; i < w * h; i++) a[i] = values[i];
        return a;
    }

    internal static F2D Doubles(int w, int h, params double[] values)
    {
        F2D a = default(F2D);
        Module1.Resize(&a, w, h);
        for (int i = 0; i < w * h; i++) a[i] = values[i];
        return a;
    }

    internal static byte[] Values(F2UC a)
    {
        byte[] v = new byte[a.nx * a.ny];
        for (int i = 0; i < v.Length; i++) v[i] = a[i];
        return v;
    }

    internal static double[] Values(F2D a)
    {
        double[] v = new double[a.nx * a.ny];
        for (int i = 0; i < v.Length; i++) v[i] = a[i];
        return v;
    }

    internal static string TempFolder()
    {
        // A fresh GUID in N format makes each folder name unique per call, and nothing here
        // deletes the folder.
        string dir = Path.Combine(Path.GetTempPath(), "module1-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
