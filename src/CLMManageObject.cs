using System.Drawing;

namespace KernelManageObject
{
	/// <summary>
	/// The managed page object that the bridge in Module1 forwards a native page object to. The
	/// program that hosts the module hands in its page objects.
	/// </summary>
	public abstract class CLMManageObject
	{
		public abstract void DrawThumbnail(Graphics g, int width, int height);

		public abstract void ExportDHTMLOtherScriptPre(KernFileIO.KernFileIO file, int objcount, KernFileIO.KernFileIO filejs);

		public abstract void ExportDHTMLOtherScriptNext(KernFileIO.KernFileIO file, int objcount, KernFileIO.KernFileIO filejs);

		public abstract void ReGenerate();

		public abstract void CopyFrom(CLMManageObject source);

		public abstract void Selected();

		public abstract void UnSelected();

		public abstract void OnParentChanged();

		public abstract void PreSave();

		public abstract int WantLink();

		public abstract void ViewScrollNotify(int x, int y);
	}
}
