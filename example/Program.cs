/*
 * Drives one native page object from the host side. It allocates and zeroes a raw OBJET_WRP_MANAGE
 * block and puts a PageObject into its GCHandle holder at offset 6432. It then asks Module1 for a
 * thumbnail, for the two script exports and for the select, scroll and unselect calls. The
 * thumbnail goes to thumbnail.png and the exports to page.html and page.js in the output folder,
 * and the object's raw fields are echoed to the console. Teardown frees the thumbnail, then the
 * handle, then the block.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using KernelManageObject;
using Microsoft.Win32.SafeHandles;

namespace Example
{
	/// <summary>
	/// A small page object: a coloured rectangle with its name, one line per export file, and a
	/// line on the console for each event.
	/// </summary>
	internal class PageObject : CLMManageObject
	{
		/// <summary>
		/// Used as the drawn label, as the HTML element id and as the script variable name.
		/// </summary>
		private readonly string name;

		internal PageObject(string name)
		{
			this.name = name;
		}

		public override void DrawThumbnail(Graphics g, int width, int height)
		{
			// Insets the fill by 8 pixels on each side, so a 160 by 120 thumbnail gets a 144 by
			// 104 rectangle.
			g.FillRectangle(Brushes.SteelBlue, 8, 8, width - 16, height - 16);
			g.DrawString(name, SystemFonts.DefaultFont, Brushes.White, 12, 12);
		}

		public override void ExportDHTMLOtherScriptPre(KernFileIO.KernFileIO file, int objcount, KernFileIO.KernFileIO filejs)
		{
			Write(file, "<div id=\"" + name + "\"></div>");
			Write(filejs, "var " + name + " = document.getElementById(\"" + name + "\");");
		}

		public override void ExportDHTMLOtherScriptNext(KernFileIO.KernFileIO file, int objcount, KernFileIO.KernFileIO filejs)
		{
			Write(file, "<p>" + name + " is object " + objcount + "</p>");
			Write(filejs, name + ".title = \"object " + objcount + "\";");
		}

		private static void Write(KernFileIO.KernFileIO file, string line)
		{
			// ownsHandle is false, so disposing the stream flushes the line but leaves the handle
			// open for the caller that owns it.
			using (FileStream stream = new FileStream(new SafeFileHandle((IntPtr)file.hfile, false), FileAccess.Write))
			using (StreamWriter writer = new StreamWriter(stream))
			{
				writer.WriteLine(line);
			}
		}

		public override void ReGenerate() { Console.WriteLine("  page object: ReGenerate"); }

		public override void CopyFrom(CLMManageObject source) { Console.WriteLine("  page object: CopyFrom"); }

		public override void Selected() { Console.WriteLine("  page object: Selected"); }

		public override void UnSelected() { Console.WriteLine("  page object: UnSelected"); }

		public override void OnParentChanged() { Console.WriteLine("  page object: OnParentChanged"); }

		public override void PreSave() { Console.WriteLine("  page object: PreSave"); }

		public override int WantLink() { return 0; }

		public override void ViewScrollNotify(int x, int y) { Console.WriteLine("  page object: ViewScrollNotify " + x + ", " + y); }
	}

	internal static class Program
	{
		/// <summary>
		/// Example output-folder name: does the host's part for one native page object.
		/// </summary>
		private unsafe static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: Example output-folder name");
				return 2;
			}
			Directory.CreateDirectory(args[0]);
			// AllocHGlobal does not clear memory, so the loop below zeroes all 6600 bytes,
			// including the holder at 6432 and the thumbnail slot at 6596.
			OBJET_WRP_MANAGE* objet = (OBJET_WRP_MANAGE*)Marshal.AllocHGlobal(sizeof(OBJET_WRP_MANAGE));
			for (int i = 0; i < sizeof(OBJET_WRP_MANAGE); i++)
			{
				((byte*)objet)[i] = 0;
			}
			Module1.ConstructManageObject((msclr.auto_gcroot_CLMManageObject*)((byte*)objet + 6432), new PageObject(args[1]));

			HBITMAP__* thumbnail = Module1.GetThumbnail(objet, 160, 120);
			using (Image image = Image.FromHbitmap((IntPtr)thumbnail))
			{
				image.Save(Path.Combine(args[0], "thumbnail.png"), ImageFormat.Png);
			}
			Console.WriteLine("GetThumbnail returned 0x" + ((int)thumbnail).ToString("x") + "; saved thumbnail.png");

			int objcount = 1;
			using (FileStream html = File.Create(Path.Combine(args[0], "page.html")))
			using (FileStream js = File.Create(Path.Combine(args[0], "page.js")))
			{
				// The handles are passed as 32-bit ints, the form that KernFileIO.hfile holds.
				int fp = html.SafeFileHandle.DangerousGetHandle().ToInt32();
				int fpjs = js.SafeFileHandle.DangerousGetHandle().ToInt32();
				Console.WriteLine("ExportScriptPre returned " + Module1.ExportScriptPre(objet, fp, &objcount, fpjs));
				Console.WriteLine("ExportScriptNext returned " + Module1.ExportScriptNext(objet, fp, &objcount, fpjs));
			}

			Module1.OnObjetSelected(objet);
			// Offset 24 is the OBJET's selected flag, and offsets 16 and 20 below hold its scroll
			// offset.
			Console.WriteLine("OnObjetSelected: selected flag " + *(int*)((byte*)objet + 24));
			Module1.ScrollObjetView(objet, 10, 20);
			Console.WriteLine("ScrollObjetView: offset " + *(int*)((byte*)objet + 16) + ", " + *(int*)((byte*)objet + 20));
			Module1.OnObjetUnselected(objet);
			Console.WriteLine("OnObjetUnselected: selected flag " + *(int*)((byte*)objet + 24));

			// FreeManageObjectHandle reads the slot inside the block, so the block has to be freed
			// last.
			Module1.DeleteThumbnail(objet);
			Module1.FreeManageObjectHandle((gcroot_CLMManageObject*)((byte*)objet + 6432));
			Marshal.FreeHGlobal((IntPtr)objet);
			return 0;
		}
	}
}
