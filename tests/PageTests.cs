/*
 * Checks Module1's page-object entry points by handing them native memory shaped by hand, or built
 * by TestPage.NewObjet, whose handle leads back to a managed TestPage. Thumbnail, drawing and
 * export tests read the pixels or file lines the page produced. The event tests read the log
 * TestPage keeps, where each entry also records the native selected flag and scroll offset seen at
 * that moment. Border-frame tests replace Module1.gListBorderFrames with a list built in allocated
 * memory.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using static Native;

public unsafe class PageTests
{
	[Fact]
	public void DefaultPositionIsTheTopObjectsRectangle()
	{
		// The top object's first four ints are its rectangle, and kernel holds that object's
		// address, so a KERNEL here begins with a 4-byte pointer to its top object.
		int* top = stackalloc int[] { 10, 20, 300, 400 };
		int kernel = (int)top;
		int left = -1, upper = -1, width = -1, height = -1;
		Module1.KernGetDefaultPosition((KERNEL*)&kernel, &left, &upper, &width, &height);
		Assert.Equal(new[] { 10, 20, 300, 400 }, new[] { left, upper, width, height });
		// With a null top pointer nothing is written: left keeps the -1 it is reset to, and the
		// others keep the values from the first call.
		kernel = 0;
		left = -1;
		Module1.KernGetDefaultPosition((KERNEL*)&kernel, &left, &upper, &width, &height);
		Assert.Equal(new[] { -1, 20, 300, 400 }, new[] { left, upper, width, height });
	}

	[Fact]
	public void MinifyFileAsWritten()
	{
		// An empty file name gives 0 and a plain name gives 1, with a null first argument in both
		// calls.
		Assert.Equal(0, Module1.KernMinifyFile(null, Wide("")));
		Assert.Equal(1, Module1.KernMinifyFile(null, Wide("page.html")));
	}

	private static BORDERFRAME* Frame(string name)
	{
		// The name pointer goes in the third 4-byte slot, at byte offset 8.
		int* frame = (int*)Module1.AllocateBytes(12);
		frame[2] = (int)Wide(name);
		return (BORDERFRAME*)frame;
	}

	private static BORDERFRAME*[] UseFrames(params string[] names)
	{
		BORDERFRAME*[] frames = new BORDERFRAME*[names.Length];
		int* items = (int*)Module1.AllocateBytes((uint)(4 * names.Length));
		for (int i = 0; i < names.Length; i++)
		{
			frames[i] = Frame(names[i]);
			items[i] = (int)frames[i];
		}
		// The list is two ints, the count and then a pointer to an array of frame pointers, and it
		// becomes the global that KernFindFrameBorder searches.
		int* list = (int*)Module1.AllocateBytes(8);
		list[0] = names.Length;
		list[1] = (int)items;
		Module1.gListBorderFrames = (BORDERFRAME_LIST*)list;
		return frames;
	}

	[Fact]
	public void FindsBorderFrameByName()
	{
		BORDERFRAME*[] frames = UseFrames("Shadow", "shadow2", "Rounded");
		// Matching ignores case: SHADOW finds Shadow and rounded finds Rounded.
		Assert.True(Module1.KernFindFrameBorder(Wide("SHADOW")) == frames[0]);
		Assert.True(Module1.KernFindFrameBorder(Wide("rounded")) == frames[2]);
	}

	[Fact]
	public void BorderFrameRules()
	{
		// Shadow and SHADOW both match shadow; the asserts below show that the earlier entry wins
		// and that the whole name must match, so neither a prefix nor a longer text finds
		// anything.
		BORDERFRAME*[] frames = UseFrames("Shadow", "shadow2", "SHADOW");
		Assert.True(Module1.KernFindFrameBorder(Wide("")) == null);
		Assert.True(Module1.KernFindFrameBorder(Wide("shadow")) == frames[0]);
		Assert.True(Module1.KernFindFrameBorder(Wide("Shadow2")) == frames[1]);
		Assert.True(Module1.KernFindFrameBorder(Wide("Shado")) == null);
		Assert.True(Module1.KernFindFrameBorder(Wide("Shadow22")) == null);
	}

	private static Color Pixel(HBITMAP__* hbitmap, int x, int y)
	{
		// FromHbitmap builds a managed Bitmap from the handle, which is disposed after one pixel
		// is read.
		using (Bitmap bitmap = Image.FromHbitmap((IntPtr)hbitmap))
		{
			return bitmap.GetPixel(x, y);
		}
	}

	[Fact]
	public void ThumbnailIsThePageOnWhite()
	{
		OBJET_WRP_MANAGE* objet = new TestPage().NewObjet();
		HBITMAP__* thumbnail = Module1.GetThumbnail(objet, 10, 8);
		// TestPage fills a 4 by 4 square at (2,2), so (3,3) lies inside it, and (8,7), the last
		// pixel of the 10 by 8 thumbnail, shows the white background.
		Assert.Equal(Color.Red.ToArgb(), Pixel(thumbnail, 3, 3).ToArgb());
		Assert.Equal(Color.White.ToArgb(), Pixel(thumbnail, 8, 7).ToArgb());
		Module1.DeleteThumbnail(objet);
		// After deletion the int at byte 6596 of the native object reads zero.
		Assert.Equal(0, *(int*)((byte*)objet + 6596));
	}

	[Fact]
	public void ThumbnailIsCachedUntilDeletedOrRegenerated()
	{
		TestPage page = new TestPage();
		OBJET_WRP_MANAGE* objet = page.NewObjet();
		HBITMAP__* first = Module1.GetThumbnail(objet, 10, 8);
		page.Color = Color.Blue;
		// A different size and a changed colour still return the first handle with red pixels, so
		// the cached thumbnail is reused as it is.
		Assert.True(Module1.GetThumbnail(objet, 20, 20) == first);
		Assert.Equal(Color.Red.ToArgb(), Pixel(first, 3, 3).ToArgb());
		// RegenerateObjet calls ReGenerate once and drops the cached thumbnail, so the next call
		// paints blue; DeleteThumbnail below has the same effect on the cache.
		Module1.RegenerateObjet(objet);
		Assert.Equal(new[] { "ReGenerate:0,0,0" }, page.Events);
		Assert.Equal(Color.Blue.ToArgb(), Pixel(Module1.GetThumbnail(objet, 10, 8), 3, 3).ToArgb());
		Module1.DeleteThumbnail(objet);
		page.Color = Color.Lime;
		Assert.Equal(Color.Lime.ToArgb(), Pixel(Module1.GetThumbnail(objet, 10, 8), 3, 3).ToArgb());
	}

	[Fact]
	public void ExportWritesToBothFiles()
	{
		OBJET_WRP_MANAGE* objet = new TestPage().NewObjet();
		string html = Path.GetTempFileName(), js = Path.GetTempFileName();
		// The count is passed by pointer, and each callback receives its value, 4.
		int count = 4;
		using (FileStream htmlFile = File.Create(html))
		using (FileStream jsFile = File.Create(js))
		{
			// Raw OS handles are cast to int; TestPage wraps them without taking ownership, so the
			// using blocks still close the files.
			int fp = (int)htmlFile.SafeFileHandle.DangerousGetHandle(), fpjs = (int)jsFile.SafeFileHandle.DangerousGetHandle();
			Assert.Equal(1, Module1.ExportScriptPre(objet, fp, &count, fpjs));
			Assert.Equal(1, Module1.ExportScriptNext(objet, fp, &count, fpjs));
		}
		// Both calls return 1, and each writes one line per file, in call order.
		Assert.Equal(new[] { "pre html 4", "next html 4" }, File.ReadAllLines(html));
		Assert.Equal(new[] { "pre js 4", "next js 4" }, File.ReadAllLines(js));
	}

	[Fact]
	public void TestDrawPaintsIntoTheTargetDC()
	{
		OBJET_WRP_MANAGE* objet = new TestPage().NewObjet();
		using (Bitmap target = new Bitmap(10, 10))
		{
			using (Graphics graphics = Graphics.FromImage(target))
			{
				graphics.Clear(Color.White);
				IntPtr hdc = graphics.GetHdc();
				Module1.TestDraw(objet, (HDC__*)hdc, 10, 10);
				// ReleaseHdc pairs with GetHdc and has to come before the bitmap is read through
				// GDI+.
				graphics.ReleaseHdc(hdc);
			}
			Assert.Equal(Color.Red.ToArgb(), target.GetPixel(3, 3).ToArgb());
		}
	}

	[Fact]
	public void EventsReachThePageObjectInOrder()
	{
		TestPage page = new TestPage(), other = new TestPage { Color = Color.Blue };
		OBJET_WRP_MANAGE* objet = page.NewObjet();
		OBJET_WRP_MANAGE* source = other.NewObjet();
		*(int*)source = 77;
		// CopyObjet returns its target, copies the source's first int (77) and passes the source's
		// managed page, here the blue one, to CopyFrom.
		Assert.True(Module1.CopyObjet(objet, (OBJET*)source) == objet);
		Assert.Equal(77, *(int*)objet);
		Module1.OnObjetSelected(objet);
		Module1.ScrollObjetView(objet, 5, 6);
		Module1.OnObjetUnselected(objet);
		Module1.OnObjetParentChanged(objet);
		Assert.Equal(0, Module1.PreSaveObjet(objet));
		// Each entry ends with the selected flag, scroll x and scroll y: the flag is set before
		// Selected runs but cleared only after UnSelected returns, and the offset is stored before
		// ViewScrollNotify runs.
		Assert.Equal(new[] { "CopyFrom Blue:0,0,0", "Selected:1,0,0", "ViewScrollNotify 5 6:1,5,6", "UnSelected:1,5,6", "OnParentChanged:0,5,6", "PreSave:0,5,6" }, page.Events);
	}

	[Fact]
	public void WantsLinkOnlyWhenPositive()
	{
		TestPage page = new TestPage();
		OBJET_WRP_MANAGE* objet = page.NewObjet();
		foreach (int link in new[] { -1, 0, 1 })
		{
			page.Link = link;
			// Only a positive WantLink result counts, so -1 and 0 both give false.
			Assert.Equal(link > 0, Module1.ObjetWantsLink(objet));
		}
	}
}
