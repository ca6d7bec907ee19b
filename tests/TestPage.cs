using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using KernelManageObject;
using Microsoft.Win32.SafeHandles;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A page object, as the host hands one in: it paints a square, writes one line per export file
/// and logs each event with the native selected flag and scroll offset at that moment.
/// </summary>
internal unsafe class TestPage : CLMManageObject, IDisposable
{
	internal readonly List<string> Events = new List<string>();
	internal Color Color = Color.Red;
	internal int Link;
	internal OBJET_WRP_MANAGE* Native;

	/// <summary>
	/// A zeroed native page object in unmanaged memory whose handle at 6432 holds this page.
	/// </summary>
	internal OBJET_WRP_MANAGE* NewObjet()
	{
		Native = (OBJET_WRP_MANAGE*)Marshal.AllocHGlobal(sizeof(OBJET_WRP_MANAGE));
		for (int i = 0; i < sizeof(OBJET_WRP_MANAGE); i++)
		{
			((byte*)Native)[i] = 0;
		}
		Module1.ConstructManageObject((msclr.auto_gcroot_CLMManageObject*)((byte*)Native + 6432), this);
		return Native;
	}

	private void Log(string name)
	{
		int* state = (int*)((byte*)Native + 16);
		Events.Add(name + ":" + state[2] + "," + state[0] + "," + state[1]);
	}

	public override void DrawThumbnail(Graphics g, int width, int height)
	{
		using (Brush brush = new SolidBrush(Color))
		{
			g.FillRectangle(brush, 2, 2, 4, 4);
		}
	}

	public override void ExportDHTMLOtherScriptPre(KernFileIO.KernFileIO file, int objcount, KernFileIO.KernFileIO filejs)
	{
		Write(file, "pre html " + objcount);
		Write(filejs, "pre js " + objcount);
	}

	public override void ExportDHTMLOtherScriptNext(KernFileIO.KernFileIO file, int objcount, KernFileIO.KernFileIO filejs)
	{
		Write(file, "next html " + objcount);
		Write(filejs, "next js " + objcount);
	}

	private static void Write(KernFileIO.KernFileIO file, string line)
	{
		using (StreamWriter writer = new StreamWriter(new FileStream(new SafeFileHandle((IntPtr)file.hfile, false), FileAccess.Write)))
		{
			writer.WriteLine(line);
		}
	}

	public override void ReGenerate() => Log("ReGenerate");
	public override void CopyFrom(CLMManageObject source) => Log("CopyFrom " + ((TestPage)source).Color.Name);
	public override void Selected() => Log("Selected");
	public override void UnSelected() => Log("UnSelected");
	public override void OnParentChanged() => Log("OnParentChanged");
	public override void PreSave() => Log("PreSave");
	public override int WantLink() => Link;
	public override void ViewScrollNotify(int x, int y) => Log("ViewScrollNotify " + x + " " + y);
	public void Dispose() => Events.Add("Dispose");
}

internal static unsafe class Native
{
	/// <summary>
	/// A terminated UTF-16 copy of the text in unmanaged memory, which the test run never frees.
	/// </summary>
	internal static ushort* Wide(string text) => (ushort*)Marshal.StringToHGlobalUni(text);

	internal static string Read(ushort* text) => text == null ? null : new string((char*)text);
}
