/*
 * Converts between TIFF or BMP files and the program's flat image containers: 2D planes and 3D
 * volumes of byte, int and float values. TiffToFDA decodes a TIFF with WPF's TiffBitmapDecoder and
 * picks 2D or 3D output by frame count. It picks which outputs to fill by the first frame's pixel
 * format and reports that choice in Type. TiffMPToF3F reads only multi-frame float stacks. The
 * ...ToTif writers build one BitmapSource per slice and save them all through one
 * TiffBitmapEncoder. The ...ToBmp methods fill GDI+ bitmaps row by row through LockBits, honouring
 * the stride, and one overload saves the color result as a BMP file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Runtime.InteropServices;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

internal partial class Module1
{
    /// <summary>
    /// Fills only the outputs that match the file's layout and leaves the rest as they were, so the
    /// caller must read Type to know which are valid. Type is 200 for Indexed8/Gray8, 210 for
    /// 24/32-bit color, 201 for Gray16 and 202 for Gray32Float. Multi-frame files give 300, 310,
    /// 301 and 302 for the same formats. Returns false for a missing file, zero frames, an unlisted
    /// pixel format or any exception.
    /// </summary>
    internal static bool TiffToFDA(string fn, ref F2UC IM, ref F2UC IR, ref F2UC IG,ref F2UC IB, ref F2I II,ref F2F IF, ref F3UC VUC, ref F3I VI, ref F3F VF, ref F3UC VUCR, ref F3UC VUCG, ref F3UC VUCB, ref int Type)
    {
		FileStream fs = null;
		TiffBitmapDecoder decoder = null;
		BitmapSource frame = null;
		byte[] buff = null;
		byte[] buffBgr24 = null;
		byte[] buffRgb24 = null;
		byte[] buffBgr32 = null;
		ushort[] buff16 = null;
		float[] buffF = null;
		int w, h, frameSize, frameCount;
		int i, j, k, l;
		// Any exception thrown while decoding or copying ends in false, and the stream is closed.
		try
		{
			
			if (File.Exists(fn) == false) { return false; }
			fs = File.Open(fn, FileMode.Open, FileAccess.Read);
			decoder = new TiffBitmapDecoder(fs,
							BitmapCreateOptions.PreservePixelFormat,
							BitmapCacheOption.Default);
			frameCount = decoder.Frames.Count;
			if (frameCount < 1) { return false; }
			// One frame fills the 2D planes; two or more frames fill the 3D volumes instead.
			if (frameCount == 1)
			{
				frame = decoder.Frames[0];
				// frameSize is the pixel count of one frame; every loop below indexes the flat arrays
				// from 0 to frameSize-1 for each plane.
				h = frame.PixelHeight; w = frame.PixelWidth; frameSize = w * h;
				// Indexed8 bytes are copied as raw palette indices, exactly like Gray8; no palette
				// lookup is made, so a non-gray palette is not applied.
				if (frame.Format == PixelFormats.Indexed8 || frame.Format == PixelFormats.Gray8)
				{
					buff = new byte[1 * w * h];
					// A stride of w means one byte per pixel with no row padding, so buff holds
					// exactly w*h bytes in row order.
					frame.CopyPixels(buff, w, 0);
					fs.Close();
					IM.Resize(w, h); IR.Resize(w, h); IG.Resize(w, h); IB.Resize(w, h); 
					for (i = 0; i< frameSize; i++)
					{
						IM[i] = buff[i];IR[i] = buff[i]; IG[i] = buff[i]; IB[i] = buff[i];
					}
					Type = 200; return true;
				}
				if (frame.Format == PixelFormats.Bgr24)
				{
					buffBgr24 = new byte[1 * w * h * 3];
					frame.CopyPixels(buffBgr24, 1 * w * 3, 0);
					fs.Close();
					IM.Resize(w, h); IR.Resize(w, h); IG.Resize(w, h); IB.Resize(w, h);k = 0;
					// i steps three bytes per pixel while k steps one pixel. IM is the integer
					// mean of the three channels: B=10, G=20, R=31 gives 61/3 = 20.
					for (i = 0; i< 3 * frameSize; i +=3)
					{
						IB[k] = buffBgr24[i]; IG[k] = buffBgr24[i+1]; IR[k] = buffBgr24[i+2];
						j = (IB[k]+IG[k]+IR[k])/3; IM[k] = (byte)j; k ++;
					}Type = 210; return true;
				}
				if (frame.Format == PixelFormats.Rgb24)
				{
					buffRgb24 = new byte[1 * w * h * 3];
					frame.CopyPixels(buffRgb24, 1 * w * 3, 0);
					fs.Close();
					IM.Resize(w, h); IR.Resize(w, h); IG.Resize(w, h); IB.Resize(w, h); k = 0;
					for (i = 0; i < 3 * frameSize; i += 3)
					{
						// Same as the Bgr24 branch but with red first and blue last in each byte
						// triple.
						IR[k] = buffRgb24[i]; IG[k] = buffRgb24[i+1]; IB[k] = buffRgb24[i+2];
						j = (IB[k] + IG[k]  + IR[k]) / 3; IM[k] = (byte)j; k ++;
					} Type = 210; return true;;
				}		
				// Four bytes per pixel; the fourth byte is skipped. For Pbgra32 the color bytes
				// are used as stored, without undoing premultiplication.
				if (frame.Format == PixelFormats.Bgr32 || frame.Format == PixelFormats.Bgra32 || frame.Format == PixelFormats.Pbgra32)
				{
					buffBgr32 = new byte[1 * w * h * 4];
					frame.CopyPixels(buffBgr32, 1 * w * 4, 0);
					fs.Close();
					IM.Resize(w, h); IR.Resize(w, h); IG.Resize(w, h); IB.Resize(w, h); k = 0;
					for (i = 0; i < 4 * frameSize; i += 4)
					{
						IB[k] = buffBgr32[i]; IG[k] = buffBgr32[i + 1]; IR[k] = buffBgr32[i + 2];
						j = (IB[k] + IG[k]  + IR[k]) / 3; IM[k] = (byte)j;k ++;
					} Type = 210; return true;
				}
				if (frame.Format == PixelFormats.Gray16)
				{
					buff16 = new ushort[1 * w * h];
					// Stride w*2 because each ushort sample takes two bytes.
					frame.CopyPixels(buff16, 1 * w * 2, 0);
					fs.Close();
					// The full 16-bit values are kept in II. F2ItoF2UC then produces the 8-bit IR,
					// and IG, IB and IM are set from it so all four byte planes agree.
					II.Resize(w, h); IM.Resize(w, h); IR.Resize(w, h); IG.Resize(w, h); IB.Resize(w, h);
					for (i = 0; i < frameSize; i++)
					{ II[i] = buff16[i]; }
					F2ItoF2UC(ref II, ref IR);
					for (i = 0; i < frameSize; i++)
					{IG[i] = IR[i]; IB[i] = IR[i]; IM[i] = IR[i];} Type = 201; return true;
				}
				if (frame.Format == PixelFormats.Gray32Float)
				{
					buffF = new float[1 * w * h];
					frame.CopyPixels(buffF, 1 * w * 4, 0);
					fs.Close();
					IF.Resize(w, h); IM.Resize(w, h); IR.Resize(w, h); IG.Resize(w, h); IB.Resize(w, h);
					for (i = 0; i < frameSize; i++)
					{ IF[i] = buffF[i]; }
					// The float samples stay in IF. F2FtoF2UC produces IR, which is then copied
					// into the other byte planes.
					F2FtoF2UC(ref IF, ref IR);
					for (i = 0; i < frameSize; i++)
					{ IG[i] = IR[i]; IB[i] = IR[i]; IM[i] = IR[i]; } Type = 202; return true;
				}
				// Тип не определен
				fs.Close();
				return false;
			}
			else
			{
				// Width, height and format come from frame 0 only. Every later frame is copied
				// with the same buffer, stride and pixel count.
				frame = decoder.Frames[0];
				h = frame.PixelHeight; w = frame.PixelWidth; frameSize = w * h;
				if (frame.Format == PixelFormats.Indexed8 || frame.Format == PixelFormats.Gray8)
				{
					k = 0;
					for (l = 0; l < frameCount; l++)
					{
						frame = decoder.Frames[l];
						// The buffer and volume are allocated once on the first frame and reused.
						// k runs across all frames, so frame l fills VUC[l*frameSize] to VUC[(l+1)*frameSize-1].
						if (l == 0) { buff = new byte[1 * w * h]; VUC.Resize(w, h, frameCount); }
						frame.CopyPixels(buff, 1 * w, 0);
						for (i = 0; i< frameSize; i++)
						{
							VUC[k] = buff[i]; k++;
						}
					} Type = 300; fs.Close(); return true;
				}
				// Color stacks fill VUCR, VUCG and VUCB per channel, and VUC holds the integer
				// mean of the three, as in the 2D branches.
				if (frame.Format == PixelFormats.Bgr24)
				{
					k = 0;
					for (l = 0; l < frameCount; l++)
					{
						frame = decoder.Frames[l];
						if (l == 0)
						{
							buffBgr24 = new byte[1 * w * h * 3];
							VUC.Resize(w, h, frameCount); VUCR.Resize(w, h, frameCount); VUCB.Resize(w, h, frameCount); VUCG.Resize(w, h, frameCount);
						}
						frame.CopyPixels(buffBgr24, 1 * w * 3, 0);
						for (i = 0; i < 3*frameSize; i += 3)
						{
							VUCB[k] = buffBgr24[i]; VUCG[k] = buffBgr24[i + 1]; VUCR[k] = buffBgr24[i + 2];
							j = (VUCB[k] + VUCG[k] + VUCR[k]) / 3; VUC[k] = (byte)j; k++;
						}

					} Type = 310; fs.Close(); return true;
				}
				if (frame.Format == PixelFormats.Rgb24)
				{
					k = 0;
					for (l = 0; l < frameCount; l++)
					{
						frame = decoder.Frames[l];
						if (l == 0)
						{
							buffRgb24 = new byte[1 * w * h * 3];
							VUC.Resize(w, h, frameCount); VUCR.Resize(w, h, frameCount); VUCB.Resize(w, h, frameCount); VUCG.Resize(w, h, frameCount);
						}
						frame.CopyPixels(buffRgb24, 1 * w * 3, 0);
						for (i = 0; i < 3 * frameSize; i += 3)
						{
							VUCR[k] = buffRgb24[i]; VUCG[k] = buffRgb24[i + 1]; VUCB[k] = buffRgb24[i + 2];
							j = (VUCB[k] + VUCG[k] + VUCR[k]) / 3; VUC[k] = (byte)j; k++;
						}

					} Type = 310; fs.Close(); return true;
				}
				if (frame.Format == PixelFormats.Bgr32 || frame.Format == PixelFormats.Bgra32 || frame.Format == PixelFormats.Pbgra32)
				{
					k = 0;
					for (l = 0; l < frameCount; l++)
					{
						frame = decoder.Frames[l];
						if (l == 0)
						{
							buffBgr32 = new byte[1 * w * h * 4];
							VUC.Resize(w, h, frameCount); VUCR.Resize(w, h, frameCount); VUCB.Resize(w, h, frameCount); VUCG.Resize(w, h, frameCount);
						}
						frame.CopyPixels(buffBgr32, 1 * w * 4, 0);
						for (i = 0; i < 4 * frameSize; i += 4)
						{
							VUCB[k] = buffBgr32[i]; VUCG[k] = buffBgr32[i + 1]; VUCR[k] = buffBgr32[i + 2];
							j = (VUCB[k] + VUCG[k] + VUCR[k]) / 3; VUC[k] = (byte)j; k++;
						}

					} Type = 310; fs.Close(); return true;
				}
				// Raw 16-bit samples go into VI frame by frame. Only after the last frame is VI
				// converted into VUC by F3ItoF3UC, so both volumes are filled on success.
				if (frame.Format == PixelFormats.Gray16)
				{
					k = 0;
					for (l = 0; l < frameCount; l++)
					{
						frame = decoder.Frames[l];
						if (l == 0)
						{
							buff16 = new ushort[1 * w * h];
							VI.Resize(w, h, frameCount);
						}
						frame.CopyPixels(buff16, 1 * w * 2, 0);
						for (i = 0; i< frameSize; i++)
						{
							VI[k] = buff16[i]; k++;
						}

					} Type = 301; F3ItoF3UC(ref VI, ref VUC); fs.Close(); return true;
				}
				// Same pattern for float stacks: VF receives every frame, then F3FtoF3UC derives
				// VUC from it.
				if (frame.Format == PixelFormats.Gray32Float)
				{
					k = 0;
					for (l = 0; l < frameCount; l++)
					{
						frame = decoder.Frames[l];
						if (l == 0)
						{
							buffF = new float[1 * w * h];
							VF.Resize(w, h, frameCount);
						}
						frame.CopyPixels(buffF, 1 * w * 4, 0);
						for (i = 0; i < frameSize; i++)
						{
							VF[k] = buffF[i]; k++;
						}

					} Type = 302; F3FtoF3UC(ref VF, ref VUC); fs.Close(); return true;
				}
				// Any other first-frame format leaves every output unchanged and returns false.
				fs.Close(); return false;
			}
		}
		catch (Exception ex) { if (fs != null) fs.Close(); return false; }
	}

    /// <summary>
    /// Accepts only a TIFF with at least two frames whose first frame is Gray32Float; single-frame
    /// files and other formats return false. There is no try block here, so decoder or copy
    /// exceptions reach the caller.
    /// </summary>
    internal static bool TiffMPToF3F(string fn, ref F3F I)
    {
		FileStream fs = null;
		TiffBitmapDecoder decoder = null;
		BitmapSource frame = null;
		float[] buff = null;
		int w, h, frameCount, j;
		int i, k;
		// Если файл есть?
		if (File.Exists(fn) == false) { return false; }

		fs = File.Open(fn, FileMode.Open, FileAccess.Read);
		decoder = new TiffBitmapDecoder(fs,
						BitmapCreateOptions.PreservePixelFormat,
						BitmapCacheOption.Default);

		// Количество кадров
		frameCount = decoder.Frames.Count;
		if (frameCount <= 1) { fs.Close(); return false; }
		// Читаем кадры
		frame = decoder.Frames[0];
		// Данные?
		if (frame.Format != PixelFormats.Gray32Float) { fs.Close(); return false; }
		// The volume's size comes from frame 0, and each later frame is read with that width and
		// height.
		h = frame.PixelHeight; w = frame.PixelWidth;
		buff = new float[1 * w * h];
		frame.CopyPixels(buff, 1 * w * 4, 0);
		// Размещаем выходной массив
		I.Resize(w, h, frameCount);
		k = 0;
		for (i = 0; i < w * h; i++)
		{
			I[k] = buff[i]; k++;
		}
		// Later frames reuse buff, and k keeps counting across frames. With w*h = 6, slice j
		// occupies I[6*j] to I[6*j+5].
		for (j = 1; j < frameCount; j++)
		{
			frame = decoder.Frames[j];
			frame.CopyPixels(buff, 1 * w * 4, 0);
			for (i = 0; i < w * h; i++)
			{
				I[k] = buff[i]; k++;
			}
		}

		fs.Close(); return true;
	}

    /// <summary>
    /// Writes the plane as a single-frame 8-bit gray TIFF at 96 dpi, one byte per pixel with stride
    /// w. Only ArgumentException is turned into false; other exceptions reach the caller.
    /// </summary>
    internal static bool F2UCToTif(ref F2UC I, string fn)
    {
		int i;
		byte[] buff = null;
		TiffBitmapEncoder tiffEncoder=null;
		BitmapSource frameSource = null;
		// Использование более совершенных механизмов приводит к созданию моих собственных графических форматов, с плавающей точкой и переменной размерностью (3D, 4D,..).

		// 1. Создание графического формата из библиотеки классов

		//этот метод конвертирования тиф в массивы и в тиф обеспечивает чтение файла с переменной размерностью z(2,3,4, ...), но тип графических стандартных файлов - 8 bit unsigned

		try
		{
			int w = I.Width(), h = I.Height();
			buff = new byte[1 * w * h];
			for (i = 0; i < w * h; i++)
			{ buff[i] = I[i]; }
		
			tiffEncoder = new TiffBitmapEncoder();
			System.Windows.Media.PixelFormat pixelFormat;
			pixelFormat = PixelFormats.Gray8;
			frameSource = BitmapSource.Create(w, h, 96, 96,pixelFormat, BitmapPalettes.Gray256, buff,  1 * w);
			tiffEncoder.Frames.Add(BitmapFrame.Create(frameSource));
			// The using block closes the file even if Save throws.
			using (FileStream fs = File.Create(fn)) tiffEncoder.Save(fs);
		}
		catch (System.ArgumentException) { return false; }
		return true;

	}

    /// <summary>
    /// Writes a single-frame Gray16 TIFF. Each value is narrowed to short, which in the default
    /// unchecked context keeps the low 16 bits. So 40000 is stored as -25536, whose bits read back
    /// as 40000 in the unsigned format, while 70000 keeps only 4464.
    /// </summary>
    internal static bool F2IToTif(ref F2I I, string fn)
    {
		int i;
		short[] buff = null;
		TiffBitmapEncoder tiffEncoder = null;
		BitmapSource frameSource = null;
		// Использование более совершенных механизмов приводит к созданию моих собственных графических форматов, с плавающей точкой и переменной размерностью (3D, 4D,..).

		// 1. Создание графического формата из библиотеки классов

		try
		{
			int w = I.Width(), h = I.Height();
			buff = new short[1 * w * h];
			for (i = 0; i < w * h; i++)
			{ buff[i] = (short)I[i]; }

			tiffEncoder = new TiffBitmapEncoder();
			System.Windows.Media.PixelFormat pixelFormat;
			pixelFormat = PixelFormats.Gray16;
			// The stride is in bytes: w samples of two bytes each.
			frameSource = BitmapSource.Create(w, h, 96, 96, pixelFormat, BitmapPalettes.Gray16, buff, 1 * w * sizeof(short));
			tiffEncoder.Frames.Add(BitmapFrame.Create(frameSource));
			FileStream fs = File.Create(fn);
			tiffEncoder.Save(fs);
			fs.Close();
		}
		catch (System.ArgumentException ex) { return false; }
		return true;
	}

    /// <summary>
    /// Each of the Deep() slices becomes one Gray8 frame, in order. Slice si starts at
    /// si*frameSize, so a 4x3 volume has slices at 0, 12, 24 and so on. The single buffer is
    /// refilled for every slice before its frame is created.
    /// </summary>
    internal static bool F3UCToTif(ref F3UC I, string fn)
    {
	    int si, i, j;
		byte[] buff = null;
		TiffBitmapEncoder tiffEncoder = null;
		BitmapSource frameSource = null;
		// Использование более совершенных механизмов приводит к созданию моих собственных графических форматов, с плавающей точкой и переменной размерностью (3D, 4D,..).

		// 1. Создание графического формата из библиотеки классов

		//этот метод конвертирования тиф в массивы и в тиф обеспечивает чтение файла с переменной размерностью z(2,3,4, ...), но тип графических стандартных файлов - 8 bit unsigned

		try
		{
			int w = I.Width(), h = I.Height(), n = I.Deep(), frameSize = w * h;

			tiffEncoder = new TiffBitmapEncoder();
			buff = new byte[1 * w * h];
			System.Windows.Media.PixelFormat pixelFormat;
			pixelFormat = PixelFormats.Gray8;

			for (si = 0; si < n; si++)
			{
				j = si * frameSize;
				for (i = 0; i < w * h; i++)
				{
					buff[i] = I[j]; j++;
				}
				frameSource = BitmapSource.Create(w, h, 96, 96, pixelFormat, BitmapPalettes.Gray256, buff, 1 * w);
				tiffEncoder.Frames.Add(BitmapFrame.Create(frameSource));
			}
			FileStream fs = File.Create(fn);
			tiffEncoder.Save(fs);
			fs.Close();
		}
		catch (System.ArgumentException ex) { return false; }
		return true;
	}

    /// <summary>
    /// Writes three byte volumes as a multi-frame 24-bit color TIFF. Before any file is created,
    /// all three must agree in width, height and depth, or false is returned.
    /// </summary>
    internal static bool F3UCToTif(ref F3UC IR, ref F3UC IG, ref F3UC IB, string fn)
    {
		int si, i, k, ir;
		byte[] buff = null;
		TiffBitmapEncoder tiffEncoder  = null;
		BitmapSource frameSource = null;
		// Использование более совершенных механизмов приводит к созданию моих собственных графических форматов, с плавающей точкой и переменной размерностью (3D, 4D,..).

		// 1. Создание графического формата из библиотеки классов

		//этот метод конвертирования тиф в массивы и в тиф обеспечивает чтение файла с переменной размерностью z(2,3,4, ...), но тип графических стандартных файлов - 8 bit unsigned

		try
		{
			int w = IR.Width(), h = IG.Height(), n = IB.Deep(), frameSize = w * h;
			if (IG.Width() != w || IG.Height() != h || IG.Deep() != n) { return false; }
			if (IB.Width() != w || IB.Height() != h || IB.Deep() != n) { return false; }
			tiffEncoder = new TiffBitmapEncoder();
			buff = new byte[3 * w * h];
			System.Windows.Media.PixelFormat pixelFormat;
			pixelFormat = PixelFormats.Rgb24;

			// ir runs through every voxel across all slices, while k restarts at 0 for each
			// slice's interleaved buffer.
			ir = 0;
			for (si = 0; si < n; si++)
			{
				k = 0;
				for (i = 0; i < w * h; i++)
				{
					// 1. Порядок проживания цветовых коодринат в буфере  в BMP в TIF ПЕРЕПУТАН!!!!
					buff[k] = IR[ir]; k++; 
					buff[k] = IG[ir]; k++; 
					buff[k] = IB[ir]; k++;
					ir++;
				}
				// Rgb24 rows hold three bytes per pixel, so the stride is 3*w.
				frameSource = BitmapSource.Create(w, h, 96, 96, pixelFormat, BitmapPalettes.Gray256, buff, 3 * w);
				tiffEncoder.Frames.Add(BitmapFrame.Create(frameSource));
			}
			FileStream fs = File.Create(fn);
			tiffEncoder.Save(fs);
			fs.Close();
		}
		catch (System.ArgumentException) { return false; }
		return true;

	}

    /// <summary>
    /// Same slice layout as the byte overload, written as Gray16 frames. Each value is narrowed to
    /// short with the low-16-bit behaviour described for F2IToTif.
    /// </summary>
    internal static bool F3IToTif(ref F3I I, string fn)
    {
	    short[] buff = null;
		int si, i, j;
		TiffBitmapEncoder tiffEncoder = null;
		BitmapSource frameSource = null;
		// Использование более совершенных механизмов приводит к созданию моих собственных графических форматов, с плавающей точкой и переменной размерностью (3D, 4D,..).

		// 1. Создание графического формата из библиотеки классов

		try
		{
			int w = I.Width(), h = I.Height(), n = I.Deep(), frameSize = w * h;

			tiffEncoder = new TiffBitmapEncoder();
			buff = new short[1 * w * h];
			System.Windows.Media.PixelFormat pixelFormat;
			pixelFormat = PixelFormats.Gray16;

			for (si = 0; si < n; si++)
			{
				j = si * frameSize;
				for (i = 0; i < w * h; i++)
				{
					buff[i] = (short)I[j]; j++;
				}
				frameSource = BitmapSource.Create(w, h, 96, 96, pixelFormat, BitmapPalettes.Gray16, buff, 1*w*sizeof(short));
				tiffEncoder.Frames.Add(BitmapFrame.Create(frameSource));
			}
			FileStream fs = File.Create(fn);
			tiffEncoder.Save(fs);
			fs.Close();
		}
		catch (System.ArgumentException ex) { return false; }
		return true;
	}

    /// <summary>
    /// Combines three byte planes into a color bitmap. Mismatched sizes or an empty plane return a
    /// 1x1 bitmap instead of null, so callers always get a Bitmap to dispose.
    /// </summary>
    internal static Bitmap F2UCToBmp(ref F2UC TR, ref F2UC TG, ref F2UC TB)
    {
		int i, j, k;
        Bitmap bmp1 = null;
		if (TR.Width() != TG.Width() || TG.Width() != TB.Width()) { return new Bitmap(1, 1, PixelFormat.Format24bppRgb); }
		if (TR.Height() != TG.Height() || TG.Height() != TB.Height()) { return new Bitmap(1, 1, PixelFormat.Format24bppRgb); }
		int w = TR.Width(), h = TR.Height();
		if (w <= 0 || h <= 0) { return new Bitmap(1, 1, PixelFormat.Format24bppRgb); }
		Bitmap bmpFile = new Bitmap(w, h, PixelFormat.Format24bppRgb);
		Rectangle rct = new Rectangle(0, 0, bmpFile.Width, bmpFile.Height);
		BitmapData dataFile = bmpFile.LockBits(rct, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
		// GDI+ rows are padded to a multiple of four bytes. With w = 5 there are 15 data bytes per
		// row but a stride of 16, and the unused padding byte stays zero.
		byte[] paddedBytes = new byte[dataFile.Stride * dataFile.Height];
		k = 0;
		// j is the byte offset of each row start. k keeps counting across rows, so pixel (x, y) is
		// read from index y*w + x.
		for (j = 0; j < h * dataFile.Stride; j += dataFile.Stride)
		{
			for (i = j; i < j + w * 3; i += 3)
			{
				// GDI+ keeps 24-bit pixels in blue, green, red order.
				paddedBytes[i] = TB[k];
				paddedBytes[i+1] = TG[k];
				paddedBytes[i+2] = TR[k];
				k++;
			}
		}

		IntPtr pNative = dataFile.Scan0;

		// The whole locked region, padding included, is copied in one call, so the buffer length
		// must be Stride*Height.
		Marshal.Copy(paddedBytes, 0, pNative, dataFile.Stride * dataFile.Height);

		bmpFile.UnlockBits(dataFile);

		// The clone is a separate 32-bit bitmap, so bmpFile itself is released.
		bmp1 = bmpFile.Clone(rct, PixelFormat.Format32bppPArgb);
		bmpFile.Dispose();
		return bmp1;
	}

    /// <summary>
    /// Overwrites palette entries 0 to 255 with an opaque gray ramp where entry i is (i, i, i). The
    /// ref local writes straight into the Entries array. The palette must have at least 256
    /// entries, as an 8bppIndexed palette does.
    /// </summary>
    internal static ColorPalette GetBmpGrayScalePalette(System.Drawing.Imaging.ColorPalette pal)
    {
		int i;
		for (i = 0; i < 256; i++)
		{
			System.Drawing.Color newColor = System.Drawing.Color.FromArgb(255, i, i, i);

			ref System.Drawing.Color cleanColor = ref pal.Entries[i];
			cleanColor = newColor;
		}
		return pal;
	}

    /// <summary>
    /// Builds an 8-bit indexed bitmap from one plane, using the same padded row copy with one byte
    /// per pixel. With w = 5, a row has 5 data bytes and a stride of 8. An empty plane returns a
    /// 1x1 indexed bitmap.
    /// </summary>
    internal static Bitmap F2UCToBmp(ref F2UC TR)
    {
		int i, j,k;
        Bitmap bmp1 = null;
		int w = TR.Width();
		int h = TR.Height();
		if (w <= 0 || h <= 0) { return new Bitmap(1, 1, PixelFormat.Format8bppIndexed); }
		Bitmap bmpFile = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
		Rectangle rct = new Rectangle(0, 0, bmpFile.Width, bmpFile.Height);
		BitmapData dataFile = bmpFile.LockBits(rct, ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
		byte[] paddedBytes = new byte[dataFile.Stride * dataFile.Height];
		k = 0;
		for (j = 0; j < h * dataFile.Stride; j += dataFile.Stride)
		{
			for (i = j; i < j + w * 1; i += 1)
			{
				paddedBytes[i] = TR[k];
				k++;
			}
		}

		IntPtr pNative = dataFile.Scan0;

		Marshal.Copy(paddedBytes, 0, pNative, dataFile.Stride * dataFile.Height);

		bmpFile.UnlockBits(dataFile);
		// Bitmap.Palette returns a copy, so the edited palette must be assigned back. Without this
		// the image would show the default palette instead of gray.
		bmpFile.Palette = GetBmpGrayScalePalette(bmpFile.Palette);
		// The clone keeps the 8-bit indexed format, unlike the color overload, which clones to
		// 32bppPArgb.
		bmp1 = bmpFile.Clone(rct, PixelFormat.Format8bppIndexed);
		bmpFile.Dispose();
		return bmp1;

	}

    /// <summary>
    /// Saves the bitmap from the color overload as a BMP file. Both the bitmap and the stream are
    /// disposed, and any exception gives false. Mismatched planes still produce a 1x1 file and
    /// return true.
    /// </summary>
    internal static bool F2UCToBmp(ref F2UC TR, ref F2UC TG, ref F2UC TB, string fn)
    {
		try
		{
			using (Bitmap bmp = F2UCToBmp(ref TR, ref TG, ref TB))
			using (System.IO.FileStream fs = new FileStream(fn, FileMode.Create))
				bmp.Save(fs, ImageFormat.Bmp);
		}
		catch (System.Exception) { return false; }
		return true;
	}

}
