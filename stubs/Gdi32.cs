// Stand-in for GDI (gdi32) over System.Drawing and libgdiplus. An HBITMAP is one from
// Bitmap.GetHbitmap(), which libgdiplus makes a GDI+ image. A memory DC from _CreateCompatibleDC
// holds its selected HBITMAP at 0 and its own 1x1 bitmap at 4; any other HDC is one from
// Graphics.GetHdc().
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

internal static partial class Module1
{
	internal static readonly HashSet<IntPtr> memoryDCs = new HashSet<IntPtr>();

	[DllImport("gdiplus.dll")]
	internal static extern int GdipGetImageGraphicsContext(IntPtr image, out IntPtr graphics);

	[DllImport("gdiplus.dll")]
	internal static extern int GdipDeleteGraphics(IntPtr graphics);

	[DllImport("gdiplus.dll")]
	internal static extern int GdipDisposeImage(IntPtr image);

	/// <summary>
	/// A Graphics that draws into the DC: for a memory DC, into its selected bitmap. The caller
	/// disposes it.
	/// </summary>
	internal unsafe static Graphics GraphicsOfDC(HDC__* hdc)
	{
		if (!memoryDCs.Contains((IntPtr)hdc))
		{
			return Graphics.FromHdc((IntPtr)hdc);
		}
		GdipGetImageGraphicsContext((IntPtr)(*(int*)hdc), out IntPtr context);
		Graphics graphics = Graphics.FromHdc(context);
		GdipDeleteGraphics(context);
		return graphics;
	}

	internal unsafe static HDC__* _CreateCompatibleDC(HDC__* hdc)
	{
		HDC__* dc = (HDC__*)@new(8u);
		using (Bitmap bitmap = new Bitmap(1, 1))
		{
			*(int*)dc = bitmap.GetHbitmap().ToInt32();
		}
		*(int*)((byte*)dc + 4) = *(int*)dc;
		memoryDCs.Add((IntPtr)dc);
		return dc;
	}

	/// <summary>
	/// Selects a bitmap into a memory DC and returns the one it replaces.
	/// </summary>
	internal unsafe static void* SelectObject(HDC__* hdc, void* h)
	{
		void* old = (void*)*(int*)hdc;
		*(int*)hdc = (int)h;
		return old;
	}

	internal unsafe static int _DeleteDC(HDC__* hdc)
	{
		DeleteObject((void*)*(int*)((byte*)hdc + 4));
		memoryDCs.Remove((IntPtr)hdc);
		delete(hdc, 8u);
		return 1;
	}

	internal unsafe static int DeleteObject(void* ho)
	{
		return GdipDisposeImage((IntPtr)ho) == 0 ? 1 : 0;
	}

	/// <summary>
	/// SRCCOPY from the source memory DC's bitmap into the destination DC.
	/// </summary>
	internal unsafe static int BitBlt(HDC__* hdc, int x, int y, int cx, int cy, HDC__* hdcSrc, int x1, int y1, uint rop)
	{
		using (Image source = Image.FromHbitmap((IntPtr)(*(int*)hdcSrc)))
		using (Graphics graphics = GraphicsOfDC(hdc))
		{
			graphics.CompositingMode = CompositingMode.SourceCopy;
			graphics.DrawImage(source, new Rectangle(x, y, cx, cy), x1, y1, cx, cy, GraphicsUnit.Pixel);
		}
		return 1;
	}

	/// <summary>
	/// The DC's font is the default one: fills tmHeight, tmAscent, tmDescent and tmAveCharWidth in
	/// pixels.
	/// </summary>
	internal unsafe static int GetTextMetricsW(HDC__* hdc, tagTEXTMETRICW* lptm)
	{
		Font font = SystemFonts.DefaultFont;
		FontFamily family = font.FontFamily;
		using (Graphics graphics = GraphicsOfDC(hdc))
		{
			float pixelsPerDesignUnit = font.SizeInPoints * graphics.DpiY / 72f / family.GetEmHeight(font.Style);
			int ascent = (int)Math.Round(family.GetCellAscent(font.Style) * pixelsPerDesignUnit);
			int descent = (int)Math.Round(family.GetCellDescent(font.Style) * pixelsPerDesignUnit);
			*(int*)lptm = ascent + descent;
			*(int*)((byte*)lptm + 4) = ascent;
			*(int*)((byte*)lptm + 8) = descent;
			*(int*)((byte*)lptm + 20) = (int)Math.Round(graphics.MeasureString("x", font, PointF.Empty, StringFormat.GenericTypographic).Width);
		}
		return 1;
	}
}
