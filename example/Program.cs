using System;

// Reads an image with the System.Drawing loader, builds a heat colour table, shows the grey plane
// through it as three colour planes and writes them as PNG.
internal static unsafe class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: mono Example.exe INPUT-IMAGE OUTPUT.png");
            return 2;
        }
        F2UC R = default, G = default, B = default, grey = default;
        if (!Module1.LoadRGBF2UC(args[0], ref R, ref G, ref B, ref grey))
        {
            Console.WriteLine("cannot read " + args[0]);
            return 1;
        }
        Console.WriteLine("read " + args[0] + ": " + R.Width() + " x " + R.Height());

        cLUT lut = default;
        lut.N = 256;
        lut.Low = 0;
        lut.High = 255;
        Module1.BuildLUT(ref lut, 3);
        // The grey plane is prepared for display at its own size, through the table, into R, G, B.
        F2UC* pr = &R, pg = &G, pb = &B;
        Module1.F2UCPourAffichage(&grey, pr, pg, pb, grey.Width(), grey.Height(), &lut, 0, 0, 1.0, 1);
        if (!Module1.SaveRGBF2UC(ref R, ref G, ref B, args[1]))
        {
            Console.WriteLine("cannot write " + args[1]);
            return 1;
        }
        Console.WriteLine("wrote " + args[1] + ": " + R.Width() + " x " + R.Height());
        return 0;
    }
}
