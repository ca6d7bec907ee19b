// A plain stand-in for the native page engine that this module is linked into: the KERNEL and its
// top object, lists, strings, and the OBJET calls that the bridge makes. Offsets are those of
// src/NativeTypes.cs.
using System;
using System.Drawing;

internal static partial class Module1
{
	/// <summary>
	/// The engine's list of border frames, which its caller fills.
	/// </summary>
	internal unsafe static BORDERFRAME_LIST* gListBorderFrames;

	internal unsafe static OBJET* KernGetTopObjet(KERNEL* pKernel)
	{
		return (OBJET*)*(int*)pKernel;
	}

	internal unsafe static void KernGetDefaultPosition2(KERNEL* pKernel, OBJET* pTop, int* left, int* top, int* width, int* height)
	{
		*left = *(int*)pTop;
		*top = *(int*)((byte*)pTop + 4);
		*width = *(int*)((byte*)pTop + 8);
		*height = *(int*)((byte*)pTop + 12);
	}

	internal unsafe static int GetListCount(LIST* list)
	{
		return *(int*)list;
	}

	internal unsafe static BORDERFRAME* GetBorderFrameAt(BORDERFRAME_LIST* list, int index)
	{
		int* items = (int*)*(int*)((byte*)list + 4);
		return (BORDERFRAME*)items[index];
	}

	internal unsafe static ushort* GetLMStringText(LMSTRING* text)
	{
		return (ushort*)*(int*)text;
	}

	internal unsafe static void AssignObjet(OBJET* objet, OBJET* source)
	{
		Buffer.MemoryCopy(source, objet, 6432, 6432);
	}

	internal unsafe static void SelectObjet(OBJET* objet)
	{
		*(int*)((byte*)objet + 24) = 1;
	}

	internal unsafe static void UnselectObjet(OBJET* objet)
	{
		*(int*)((byte*)objet + 24) = 0;
	}

	internal unsafe static void ScrollObjet(OBJET* objet, int x, int y)
	{
		*(int*)((byte*)objet + 16) = x;
		*(int*)((byte*)objet + 20) = y;
	}

	internal unsafe static void PrepareObjetDC(OBJET* objet, HDC__* hdc)
	{
	}

	internal unsafe static void PrepareObjetDCAt(OBJET* objet, HDC__* hdc, int x, int y)
	{
	}

	/// <summary>
	/// Draws the object's page object into the DC at (x, y).
	/// </summary>
	internal unsafe static void DrawObjet(OBJET_WRP_MANAGE* objet, HDC__* hdc, int x, int y, int w, int h, bool selection)
	{
		using (Graphics graphics = GraphicsOfDC(hdc))
		{
			graphics.TranslateTransform(x, y);
			GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).DrawThumbnail(graphics, w, h);
		}
	}
}
