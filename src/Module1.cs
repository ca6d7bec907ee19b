using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using KernelManageObject;

internal static partial class Module1
{
	internal unsafe static int CreateDirectory(ushort* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
	{
		return CreateDirectoryW(lpPathName, lpSecurityAttributes);
	}

	internal unsafe static int DeleteFile(ushort* lpFileName)
	{
		return DeleteFileW(lpFileName);
	}

	internal unsafe static int MoveFile(ushort* lpExistingFileName, ushort* lpNewFileName)
	{
		return MoveFileW(lpExistingFileName, lpNewFileName);
	}

	internal unsafe static int MessageBox(HWND__* hWnd, ushort* lpText, ushort* lpCaption, uint uType)
	{
		return MessageBoxW(hWnd, lpText, lpCaption, uType);
	}

	internal unsafe static ushort* wcsrchr(ushort* _String, ushort _C)
	{
		return Crt.wcsrchr(_String, _C);
	}

	[SpecialName]
	internal unsafe static void* @new(uint _Size, void* _Where, j.__clr_placement_new_t _Tag)
	{
		return _Where;
	}

	[SpecialName]
	internal unsafe static void delete(void* _Where, void* _Other, j.__clr_placement_new_t _Tag)
	{
	}

	internal unsafe static sbyte* strchr(sbyte* _String, int _Ch)
	{
		return Crt.strchr(_String, _Ch);
	}

	internal unsafe static sbyte* strrchr(sbyte* _String, int _Ch)
	{
		return Crt.strrchr(_String, _Ch);
	}

	internal unsafe static sbyte* strstr(sbyte* _String, sbyte* _SubString)
	{
		return Crt.strstr(_String, _SubString);
	}

	internal unsafe static uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, ushort* lpBuffer, uint nSize, sbyte** Arguments)
	{
		return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	internal unsafe static uint GetPrivateProfileString(ushort* lpAppName, ushort* lpKeyName, ushort* lpDefault, ushort* lpReturnedString, uint nSize, ushort* lpFileName)
	{
		return GetPrivateProfileStringW(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
	}

	internal unsafe static int DispatchMessage(tagMSG* lpMsg)
	{
		return DispatchMessageW(lpMsg);
	}

	internal unsafe static int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		return SendMessageW(hWnd, Msg, wParam, lParam);
	}

	internal static tagCLSCTX CombineContext(tagCLSCTX left, tagCLSCTX right)
	{
		return left | right;
	}

	internal unsafe static void* @new(uint _Size, void* _Where)
	{
		return _Where;
	}

	internal unsafe static void DestroyExceptionPtr(std.exception_ptr* ptr)
	{
		__ExceptionPtrDestroy((void*)ptr);
	}

	[SpecialName]
	internal unsafe static std.exception_ptr* ConstructExceptionPtr(std.exception_ptr* target, std.exception_ptr* _Rhs)
	{
		*(int*)target = 0;
		*(int*)((byte*)target + 4) = 0;
		__ExceptionPtrCopy((void*)target, (void*)_Rhs);
		return target;
	}

	internal unsafe static void* AllocateBytes(uint _Bytes)
	{
		return @new(_Bytes);
	}

	internal unsafe static void ContainerOrphanAll(std._Container_base0* container)
	{
	}

	internal unsafe static void ContainerSwapAll(std._Container_base0* container, std._Container_base0* other)
	{
	}

	internal unsafe static void ContainerAllocProxy(std._Container_base0* container, std._Fake_allocator* allocator)
	{
	}

	[SpecialName]
	internal unsafe static std._Iterator_base12* ConstructIteratorBase(std._Iterator_base12* iterator, std._Iterator_base12* _Right)
	{
		*(int*)((byte*)iterator + 4) = 0;
		*(int*)iterator = *(int*)_Right;
		return iterator;
	}

	internal unsafe static std._Iterator_base12* AssignIteratorBase(std._Iterator_base12* iterator, std._Iterator_base12* _Right)
	{
		*(int*)iterator = *(int*)_Right;
		return iterator;
	}

	internal unsafe static std._Fake_proxy_ptr_impl* ConstructFakeProxy(std._Fake_proxy_ptr_impl* proxy, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return proxy;
	}

	internal unsafe static void ReleaseFakeProxy(std._Fake_proxy_ptr_impl* proxy)
	{
	}

	internal unsafe static long GetTime(long* _Time)
	{
		return _time64(_Time);
	}

	/// <summary>
	/// When the values are equal the left pointer is returned.
	/// </summary>
	internal unsafe static uint* MinOf(uint* _Left, uint* _Right)
	{
		uint* result;
		if (*_Right >= *_Left)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static std.kb* ForwardAllocator(std.kb* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void DestroyStringBuffer(std.jy._Bxty* buffer)
	{
	}

	internal unsafe static std.kb* ConstructAllocator(std.kb* allocator, std.kb* _Al)
	{
		return allocator;
	}

	internal unsafe static std.kb* GetAllocator(std.hr* container)
	{
		return (std.kb*)container;
	}

	internal unsafe static std.kb* GetAllocatorConst(std.hr* container)
	{
		return (std.kb*)container;
	}

	internal unsafe static std.kb* MoveAllocator(std.kb* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The capacity is raised by one only for this allocation, leaving room for a terminator, and
	/// is restored afterwards. The caller therefore sees its capacity unchanged, while the buffer
	/// actually holds capacity + 1 chars.
	/// </summary>
	internal unsafe static sbyte* AllocateForCapacity(std.kb* _Al, uint* _Capacity)
	{
		*(int*)_Capacity = *(int*)_Capacity + 1;
		uint num = (uint)(*(int*)_Capacity);
		sbyte* result = AllocateChars(_Al, num);
		*(int*)_Capacity = *(int*)_Capacity - 1;
		return result;
	}

	internal unsafe static void ConstructCharPointer(sbyte** _Obj, sbyte** source)
	{
		*(int*)_Obj = *(int*)source;
	}

	internal unsafe static sbyte* UnfancyCharPointer(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.jy* AddressOfStringValue(std.jy* _Val)
	{
		return _Val;
	}

	internal unsafe static void ConstructCharPointerCopy(sbyte** _Obj, sbyte** source)
	{
		*(int*)_Obj = *(int*)source;
	}

	internal unsafe static std.kb* GetStringAllocator(std.ju* value)
	{
		return (std.kb*)value;
	}

	internal unsafe static std.kb* GetStringAllocatorConst(std.ju* value)
	{
		return (std.kb*)value;
	}

	internal unsafe static void ConstructStringBuffer(std.jy._Bxty* buffer)
	{
	}

	internal unsafe static void DestroyStringValue(std.jy* value)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLargeString(std.jy* value)
	{
		// A stored capacity above 15 means the characters live in a heap buffer and not in the
		// inline small buffer.
		return *(uint*)((byte*)value + 20) > 15u;
	}

	/// <summary>
	/// When the values are equal the left pointer is returned.
	/// </summary>
	internal unsafe static uint* MaxOf(uint* _Left, uint* _Right)
	{
		uint* result;
		if (*_Left >= *_Right)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static void SwapAllocatorProxies(std.hr* container, std.hr* _Right)
	{
	}

	internal unsafe static uint GetMaxStringSize(std.hr* container)
	{
		return 2147483647u;
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal unsafe static sbyte* AllocateCharsFor(std.kb* _Al, uint* _Count)
	{
		return AllocateChars(_Al, (uint)(*(int*)_Count));
	}

	internal unsafe static sbyte** AddressOfCharPointer(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static sbyte** ForwardCharPointer(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte** MoveCharPointer(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void DestroyCharPointer(sbyte** _Obj)
	{
	}

	internal static int GetMaxIntValue()
	{
		return 2147483647;
	}

	internal unsafe static uint GetAllocatorMaxSize(std.kb* allocator)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Requests of 4096 bytes or more go through the aligned path, smaller ones through plain new.
	/// A zero count returns null without allocating, so callers must accept null for an empty
	/// request.
	/// </summary>
	internal unsafe static sbyte* AllocateChars(std.kb* allocator, uint _Count)
	{
		void* result;
		if (_Count == 0u)
		{
			result = null;
		}
		else if (_Count >= 4096u)
		{
			result = AllocateLargeAligned(_Count);
		}
		else
		{
			result = @new(_Count);
		}
		return (sbyte*)result;
	}

	internal unsafe static void* AllocateAligned(uint _Bytes)
	{
		void* result;
		if (_Bytes == 0u)
		{
			result = null;
		}
		else if (_Bytes >= 4096u)
		{
			result = AllocateLargeAligned(_Bytes);
		}
		else
		{
			result = @new(_Bytes);
		}
		return result;
	}

	internal static uint GetArraySize(uint _Count)
	{
		return _Count;
	}

	/// <summary>
	/// Over-allocates 35 bytes so the result can be rounded up to a 32-byte boundary with at least
	/// 4 spare bytes below it. For example, a raw block at 0x1004 gives (0x1004 + 35) &amp; ~31 =
	/// 0x1020, leaving 28 bytes of slack in front.
	/// </summary>
	internal unsafe static void* AllocateLargeAligned(uint _Bytes)
	{
		// If adding 35 wraps past uint.MaxValue the sum is not larger than the request, so the
		// size is rejected before any allocation.
		uint num = _Bytes + 35u;
		if (num <= _Bytes)
		{
			_Throw_bad_array_new_length();
		}
		// Pointers are truncated to 32 bits here and throughout this file, so this code assumes a
		// 32-bit process.
		uint num2 = (uint)@new(num);
		if (num2 == 0u)
		{
			_invoke_watson(null, null, null, 0u, 0u);
		}
		// Masking with 0xFFFFFFE0 clears the low five bits, so the returned pointer is always
		// 32-byte aligned and lies between 4 and 35 bytes past the raw block.
		void* result = (void*)((num2 + 35u) & 4294967264u);
		*((int*)result - 1) = (int)num2;
		return result;
	}

	[SpecialName]
	internal unsafe static void* @new(uint _Size, void* _Where, e.__clr_placement_new_t _Tag)
	{
		return _Where;
	}

	[SpecialName]
	internal unsafe static void delete(void* _Where, void* _Other, e.__clr_placement_new_t _Tag)
	{
	}

	internal unsafe static ushort* wcschr(ushort* _String, ushort _C)
	{
		return Crt.wcschr(_String, _C);
	}

	internal unsafe static ushort* wcsstr(ushort* _String, ushort* _SubStr)
	{
		return Crt.wcsstr(_String, _SubStr);
	}

	internal unsafe static int SetCurrentDirectory(ushort* lpPathName)
	{
		return SetCurrentDirectoryW(lpPathName);
	}

	internal unsafe static int CopyFile(ushort* lpExistingFileName, ushort* lpNewFileName, int bFailIfExists)
	{
		return CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
	}

	internal unsafe static int GetTextMetrics(HDC__* hdc, tagTEXTMETRICW* lptm)
	{
		return GetTextMetricsW(hdc, lptm);
	}

	internal unsafe static tm* LocalTime(long* _Time)
	{
		return _localtime64(_Time);
	}

	internal unsafe static long GetCurrentTime(long* _Time)
	{
		return _time64(_Time);
	}

	/// <summary>
	/// An LMXML holder carries a document handle at offset 0 and a string handle at offset 4. Both
	/// are moved out of the source.
	/// </summary>
	internal unsafe static LMXML* AssignXmlHolder(LMXML* target, LMXML* _right)
	{
		AssignXmlDocument((msclr.pk*)target, (msclr.pk*)_right);
		AssignString((msclr.pj*)((byte*)target + 4), (msclr.pj*)((byte*)_right + 4));
		return target;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool isSpaceChar(ushort* cp)
	{
		switch (*cp)
		{
		case 13:
		case 10:
		case 9:
		case 32:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Advances the caller's pointer past any CR, LF, tab or space. The string must end with a
	/// non-space character, for example its terminator, or the scan runs off the end.
	/// </summary>
	internal unsafe static void ltrim(ushort** cp)
	{
		if (isSpaceChar(*cp))
		{
			do
			{
				*cp = *cp + 1;
			}
			while (isSpaceChar(*cp));
		}
	}

	/// <summary>
	/// The position outputs are left untouched when there is no top object.
	/// </summary>
	internal unsafe static void KernGetDefaultPosition(KERNEL* pKernel, int* left, int* top, int* width, int* height)
	{
		OBJET* pTop = KernGetTopObjet(pKernel);
		if (pTop != null)
		{
			KernGetDefaultPosition2(pKernel, pTop, left, top, width, height);
		}
	}

	/// <summary>
	/// Deletes the folder only when it holds nothing at all, then walks up to the parent and
	/// repeats, so pruning stops at the first folder that holds a file or a subfolder.
	/// </summary>
	internal static void PruneDown(string name)
	{
		if (Directory.Exists(name) && Directory.GetFileSystemEntries(name).Length == 0)
		{
			Directory.Delete(name);
			// At a drive root GetParent returns null, so this line throws if pruning ever climbs
			// that far.
			PruneDown(Directory.GetParent(name).FullName);
		}
	}

	internal unsafe static void PruneDown(ushort* dirname)
	{
		PruneDown(new string((char*)dirname));
	}

	/// <summary>
	/// Returns 0 only for a non-null, empty file name. A null name or any non-empty name returns 1,
	/// and the file is never touched.
	/// </summary>
	internal unsafe static int KernMinifyFile(KERNEL* kernel, ushort* filename)
	{
		if (filename != null && *filename == 0)
		{
			return 0;
		}
		return 1;
	}

	internal unsafe static BORDERFRAME* FindBorderFrame(BORDERFRAME_LIST* list, ushort* name)
	{
		// An empty name never matches a frame, so the list is not searched.
		if (*name == 0)
		{
			return null;
		}
		for (int num = 0; num < GetListCount((LIST*)list); num++)
		{
			ushort* frameName = GetLMStringText((LMSTRING*)((byte*)GetBorderFrameAt(list, num) + 8));
			ushort* frameEnd = frameName;
			while (*frameEnd != 0)
			{
				frameEnd++;
			}
			ushort* nameEnd = name;
			while (*nameEnd != 0)
			{
				nameEnd++;
			}
			// Comparing lengths first skips the case-insensitive comparison for names that cannot
			// match. Only an exact case-insensitive match returns a frame; the first match in list
			// order wins.
			if (frameEnd - frameName == nameEnd - name && _wcsicmp(GetLMStringText((LMSTRING*)((byte*)GetBorderFrameAt(list, num) + 8)), name) == 0)
			{
				return GetBorderFrameAt(list, num);
			}
		}
		return null;
	}

	internal unsafe static BORDERFRAME* KernFindFrameBorder(ushort* name)
	{
		return FindBorderFrame(gListBorderFrames, name);
	}

	internal unsafe static string GetStringValue(msclr.pj* root)
	{
		return GetHandleString((pl*)root);
	}

	/// <summary>
	/// This has move semantics: the source handle is emptied before the target takes the string, so
	/// the source reads as null afterwards.
	/// </summary>
	internal unsafe static msclr.pj* AssignString(msclr.pj* target, msclr.pj* _right)
	{
		string t = GetHandleString((pl*)_right);
		SetHandleString((pl*)_right, null);
		ResetString(target, t);
		return target;
	}

	internal unsafe static msclr.pj* AssignString(msclr.pj* target, string _right)
	{
		ResetString(target, _right);
		return target;
	}

	/// <summary>
	/// The source handle keeps its allocation but loses its target, and a new handle is allocated
	/// for the target. Both handles must still be freed.
	/// </summary>
	[SpecialName]
	internal unsafe static msclr.pj* ConstructString(msclr.pj* target, msclr.pj* _right)
	{
		string t = GetHandleString((pl*)_right);
		SetHandleString((pl*)_right, null);
		*(int*)target = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return target;
	}

	internal unsafe static msclr.pj* ConstructString(msclr.pj* target, string _ptr)
	{
		*(int*)target = ((IntPtr)GCHandle.Alloc(_ptr)).ToInt32();
		return target;
	}

	internal unsafe static XmlDocument GetXmlDocument(msclr.pk* root)
	{
		return GetHandleXmlDocument((pm*)root);
	}

	internal unsafe static msclr.pk* AssignXmlDocument(msclr.pk* target, msclr.pk* _right)
	{
		XmlDocument t = GetHandleXmlDocument((pm*)_right);
		SetHandleXmlDocument((pm*)_right, null);
		ResetXmlDocument(target, t);
		return target;
	}

	internal unsafe static msclr.pk* AssignXmlDocument(msclr.pk* target, XmlDocument _right)
	{
		ResetXmlDocument(target, _right);
		return target;
	}

	[SpecialName]
	internal unsafe static msclr.pk* ConstructXmlDocument(msclr.pk* target, msclr.pk* _right)
	{
		XmlDocument t = GetHandleXmlDocument((pm*)_right);
		SetHandleXmlDocument((pm*)_right, null);
		*(int*)target = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return target;
	}

	internal unsafe static msclr.pk* ConstructXmlDocument(msclr.pk* target, XmlDocument _ptr)
	{
		*(int*)target = ((IntPtr)GCHandle.Alloc(_ptr)).ToInt32();
		return target;
	}

	[SecuritySafeCritical]
	internal unsafe static string GetHandleString(pl* root)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		return (string)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeStringHandle(pl* root)
	{
		// Freeing zeroes the slot so that a later read sees IntPtr.Zero instead of a released
		// handle.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		gCHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static pl* AllocStringHandle(pl* root, string t)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasString(msclr.pj* root)
	{
		return GetHandleString((pl*)root) != null;
	}

	internal unsafe static string ReleaseString(msclr.pj* root)
	{
		string result = GetHandleString((pl*)root);
		SetHandleString((pl*)root, null);
		return result;
	}

	internal unsafe static msclr.pj* SetString(msclr.pj* target, msclr.pj* _right)
	{
		string t = GetHandleString((pl*)_right);
		SetHandleString((pl*)_right, null);
		ResetString(target, t);
		return target;
	}

	internal unsafe static msclr.pj* SetString(msclr.pj* target, string _right)
	{
		ResetString(target, _right);
		return target;
	}

	[SecuritySafeCritical]
	internal unsafe static XmlDocument GetHandleXmlDocument(pm* root)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		return (XmlDocument)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeXmlDocumentHandle(pm* root)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		gCHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static pm* AllocXmlDocumentHandle(pm* root, XmlDocument t)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasXmlDocument(msclr.pk* root)
	{
		return GetHandleXmlDocument((pm*)root) != null;
	}

	internal unsafe static XmlDocument ReleaseXmlDocument(msclr.pk* root)
	{
		XmlDocument result = GetHandleXmlDocument((pm*)root);
		SetHandleXmlDocument((pm*)root, null);
		return result;
	}

	internal unsafe static msclr.pk* SetXmlDocument(msclr.pk* target, msclr.pk* _right)
	{
		XmlDocument t = GetHandleXmlDocument((pm*)_right);
		SetHandleXmlDocument((pm*)_right, null);
		ResetXmlDocument(target, t);
		return target;
	}

	internal unsafe static msclr.pk* SetXmlDocument(msclr.pk* target, XmlDocument _right)
	{
		ResetXmlDocument(target, _right);
		return target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static pl* SetHandleString(pl* root, string t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		gCHandle.Target = t;
		return root;
	}

	/// <summary>
	/// The string is only reassigned when it differs from the held one. Strings are never disposed.
	/// </summary>
	internal unsafe static void ResetString(msclr.pj* root, string _new_ptr)
	{
		if (GetHandleString((pl*)root) != _new_ptr)
		{
			SetHandleString((pl*)root, _new_ptr);
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static pm* SetHandleXmlDocument(pm* root, XmlDocument t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		gCHandle.Target = t;
		return root;
	}

	/// <summary>
	/// The old document is disposed only when it differs from the new one, so assigning the same
	/// document twice never disposes the live instance.
	/// </summary>
	internal unsafe static void ResetXmlDocument(msclr.pk* root, XmlDocument _new_ptr)
	{
		if (GetHandleXmlDocument((pm*)root) != _new_ptr)
		{
			if (GetHandleXmlDocument((pm*)root) != null)
			{
				IDisposable disposable = GetHandleXmlDocument((pm*)root) as IDisposable;
				disposable?.Dispose();
			}
			SetHandleXmlDocument((pm*)root, _new_ptr);
		}
	}

	[SpecialName]
	internal unsafe static void* @new(uint _Size, void* _Where, r.__clr_placement_new_t _Tag)
	{
		return _Where;
	}

	[SpecialName]
	internal unsafe static void* @new(uint _Size, void* _Where, l.__clr_placement_new_t _Tag)
	{
		return _Where;
	}

	[SpecialName]
	internal unsafe static void delete(void* _Where, void* _Other, l.__clr_placement_new_t _Tag)
	{
	}

	[SpecialName]
	internal unsafe static void* @new(uint _Size, void* _Where, ac.__clr_placement_new_t _Tag)
	{
		return _Where;
	}

	internal unsafe static std._Container_proxy* ConstructContainerProxy(std._Container_proxy* proxy, std._Container_base12* _Mycont_)
	{
		*(int*)proxy = (int)_Mycont_;
		*(int*)((byte*)proxy + 4) = 0;
		return proxy;
	}

	internal unsafe static void DestroyContainerBase(std._Container_base12* container)
	{
	}

	internal unsafe static std.rr* ConstructVectorIterator(std.rr* iterator)
	{
		ConstructVectorConstIterator((std.rs*)iterator);
		return iterator;
	}

	internal unsafe static void DestroyVectorIterator(std.rr* iterator)
	{
		DestroyVectorConstIterator((std.rs*)iterator);
	}

	/// <summary>
	/// Offset 6596 caches the thumbnail HBITMAP. Clearing it after DeleteObject makes the next
	/// GetThumbnail render a fresh one.
	/// </summary>
	internal unsafe static void DeleteThumbnail(OBJET_WRP_MANAGE* pObject)
	{
		uint num = *(uint*)((byte*)pObject + 6596);
		if (num != 0)
		{
			DeleteObject((void*)num);
		}
		*(int*)((byte*)pObject + 6596) = 0;
	}

	/// <summary>
	/// A cached bitmap is returned as is, and paramw and paramh are then ignored even if they
	/// differ from the cached size. The cache owns the bitmap, so callers must not delete it.
	/// </summary>
	internal unsafe static HBITMAP__* GetThumbnail(OBJET_WRP_MANAGE* objet, int paramw, int paramh)
	{
		uint num = *(uint*)((byte*)objet + 6596);
		HBITMAP__* result;
		if (num != 0)
		{
			result = (HBITMAP__*)(void*)num;
		}
		else
		{
			// The canvas is filled white first because a new Bitmap starts fully transparent.
			Bitmap bitmap = new Bitmap(paramw, paramh);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.FillRectangle(Brushes.White, 0, 0, paramw, paramh);
			// Offset 6432 holds the GCHandle of the managed page object that every bridge method
			// below forwards to.
			GetHandleManageObject((ry*)((byte*)objet + 6432)).DrawThumbnail(graphics, paramw, paramh);
			void* ptr = bitmap.GetHbitmap().ToPointer();
			graphics.Dispose();
			bitmap.Dispose();
			*(int*)((byte*)objet + 6596) = (int)ptr;
			result = (HBITMAP__*)ptr;
		}
		return result;
	}

	/// <summary>
	/// The file handles are wrapped in KernFileIO objects for the managed exporter. The objcount
	/// value is only read, never updated, and the result is always 1.
	/// </summary>
	internal unsafe static int ExportScriptPre(OBJET_WRP_MANAGE* objet, int fp, int* objcount, int fpjs)
	{
		KernFileIO.KernFileIO kernFileIO = new KernFileIO.KernFileIO();
		kernFileIO.hfile = fp;
		KernFileIO.KernFileIO kernFileIO2 = new KernFileIO.KernFileIO();
		kernFileIO2.hfile = fpjs;
		GetHandleManageObject((ry*)((byte*)objet + 6432)).ExportDHTMLOtherScriptPre(kernFileIO, *objcount, kernFileIO2);
		return 1;
	}

	internal unsafe static int ExportScriptNext(OBJET_WRP_MANAGE* objet, int fp, int* objcount, int fpjs)
	{
		KernFileIO.KernFileIO kernFileIO = new KernFileIO.KernFileIO();
		kernFileIO.hfile = fp;
		KernFileIO.KernFileIO kernFileIO2 = new KernFileIO.KernFileIO();
		kernFileIO2.hfile = fpjs;
		GetHandleManageObject((ry*)((byte*)objet + 6432)).ExportDHTMLOtherScriptNext(kernFileIO, *objcount, kernFileIO2);
		return 1;
	}

	internal unsafe static void TestDraw(OBJET_WRP_MANAGE* objet, HDC__* hdc, int w, int h)
	{
		HDC__* ptr = _CreateCompatibleDC(hdc);
		// The bitmap is selected into the memory DC, drawn into, and copied to the target.
		// Selecting the original bitmap back before deleting is required, because a GDI bitmap
		// cannot be deleted while it is selected.
		Bitmap bitmap = new Bitmap(w, h);
		HBITMAP__* ptr2 = (HBITMAP__*)bitmap.GetHbitmap().ToPointer();
		bitmap.Dispose();
		ptr2 = (HBITMAP__*)SelectObject(ptr, (void*)ptr2);
		PrepareObjetDC((OBJET*)objet, ptr);
		PrepareObjetDCAt((OBJET*)objet, ptr, 0, 0);
		DrawObjet(objet, ptr, 0, 0, w, h, false);
		// 13369376 is SRCCOPY (0x00CC0020), a straight copy of the memory DC into the target DC.
		BitBlt(hdc, 0, 0, w, h, ptr, 0, 0, 13369376u);
		ptr2 = (HBITMAP__*)SelectObject(ptr, (void*)ptr2);
		DeleteObject((void*)ptr2);
		_DeleteDC(ptr);
	}

	/// <summary>
	/// The cached thumbnail is dropped before regenerating so that it will not show stale content.
	/// </summary>
	internal unsafe static void RegenerateObjet(OBJET_WRP_MANAGE* objet)
	{
		uint num = *(uint*)((byte*)objet + 6596);
		if (num != 0)
		{
			DeleteObject((void*)num);
		}
		*(int*)((byte*)objet + 6596) = 0;
		GetHandleManageObject((ry*)((byte*)objet + 6432)).ReGenerate();
	}

	/// <summary>
	/// The native part is copied first, then the managed page object copies its state from the
	/// source's managed object.
	/// </summary>
	internal unsafe static OBJET* CopyObjet(OBJET_WRP_MANAGE* objet, OBJET* source)
	{
		AssignObjet((OBJET*)objet, source);
		CLMManageObject cLMManageObject = GetHandleManageObject((ry*)((byte*)source + 6432));
		GetHandleManageObject((ry*)((byte*)objet + 6432)).CopyFrom(cLMManageObject);
		return (OBJET*)objet;
	}

	/// <summary>
	/// Selection runs native first, then managed. Unselection runs in reverse, managed first and
	/// native last, so the two form a symmetric pair.
	/// </summary>
	internal unsafe static void OnObjetSelected(OBJET_WRP_MANAGE* objet)
	{
		SelectObjet((OBJET*)objet);
		GetHandleManageObject((ry*)((byte*)objet + 6432)).Selected();
	}

	internal unsafe static void OnObjetUnselected(OBJET_WRP_MANAGE* objet)
	{
		GetHandleManageObject((ry*)((byte*)objet + 6432)).UnSelected();
		UnselectObjet((OBJET*)objet);
	}

	internal unsafe static void OnObjetParentChanged(OBJET_WRP_MANAGE* objet)
	{
		GetHandleManageObject((ry*)((byte*)objet + 6432)).OnParentChanged();
	}

	/// <summary>
	/// Always returns 0 whatever PreSave does.
	/// </summary>
	internal unsafe static int PreSaveObjet(OBJET_WRP_MANAGE* objet)
	{
		GetHandleManageObject((ry*)((byte*)objet + 6432)).PreSave();
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ObjetWantsLink(OBJET_WRP_MANAGE* objet)
	{
		// Any positive WantLink result counts as wanting a link. Zero or negative counts as not.
		return GetHandleManageObject((ry*)((byte*)objet + 6432)).WantLink() > 0;
	}

	/// <summary>
	/// The native view scrolls before the managed object is told about the new offset.
	/// </summary>
	internal unsafe static void ScrollObjetView(OBJET_WRP_MANAGE* objet, int x, int y)
	{
		ScrollObjet((OBJET*)objet, x, y);
		GetHandleManageObject((ry*)((byte*)objet + 6432)).ViewScrollNotify(x, y);
	}

	internal unsafe static CLMManageObject GetManageObject(msclr.rt* root)
	{
		return GetHandleManageObject((ry*)root);
	}

	internal unsafe static CLMManageObject GetManageObjectConst(msclr.rt* root)
	{
		return GetHandleManageObject((ry*)root);
	}

	internal unsafe static msclr.rt* AssignManageObject(msclr.rt* root, CLMManageObject _right)
	{
		ResetManageObject(root, _right);
		return root;
	}

	internal unsafe static msclr.rt* ConstructManageObject(msclr.rt* root, CLMManageObject _ptr)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(_ptr)).ToInt32();
		return root;
	}

	internal unsafe static void DestroyStringStorage(std.ju* value)
	{
		DestroyStringBuffer((std.jy._Bxty*)value);
	}

	internal unsafe static void DestroyStringHolder(std.jy* _Al)
	{
		DestroyStringBuffer((std.jy._Bxty*)_Al);
	}

	internal unsafe static std.ru* ConstructProxyAllocator(std.ru* allocator, std.rv* value)
	{
		return allocator;
	}

	/// <summary>
	/// Swaps in the new proxy pointer and returns the old one, which the caller still owns.
	/// </summary>
	internal unsafe static std._Container_proxy* ExchangeProxy(std._Container_proxy** _Val, void** _New_val)
	{
		std._Container_proxy* result = *_Val;
		*(int*)_Val = *(int*)_New_val;
		return result;
	}

	internal unsafe static void DeallocateProxy(std.ru* _Al, std._Container_proxy* _Ptr)
	{
		delete((void*)_Ptr, 8u);
	}

	internal unsafe static std.rw* ConstructVectorPair(std.rw* pair, std._Zero_then_variadic_args_t tag)
	{
		ConstructVectorValue((std.rx*)pair);
		return pair;
	}

	/// <summary>
	/// The proxy and its container point at each other. The proxy's second field starts at 0 so
	/// that no iterators are registered.
	/// </summary>
	internal unsafe static void AllocateContainerProxy(std._Container_base12* container, std.ru* _Al)
	{
		std._Container_proxy* ptr = AllocateProxies(_Al, 1u);
		*(int*)ptr = (int)container;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)container = (int)ptr;
		*(int*)ptr = (int)container;
	}

	[SecuritySafeCritical]
	internal unsafe static CLMManageObject GetHandleManageObject(ry* root)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		return (CLMManageObject)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeManageObjectHandle(ry* root)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)root);
		gCHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ry* AllocManageObjectHandle(ry* root, CLMManageObject t)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasManageObject(msclr.rt* root)
	{
		return GetHandleManageObject((ry*)root) != null;
	}

	internal unsafe static msclr.rt* SetManageObject(msclr.rt* root, CLMManageObject _right)
	{
		ResetManageObject(root, _right);
		return root;
	}

	[SpecialName]
	internal unsafe static std.kb* CopyAllocator(std.kb* allocator, std.kb* other)
	{
		return allocator;
	}

	internal unsafe static void ReleaseProxy(std.ru* _Al, std._Container_proxy* _Ptr)
	{
		delete((void*)_Ptr, 8u);
	}

	internal unsafe static std._Container_proxy* AddressOfProxy(std._Container_proxy* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void InitializeProxy(std._Container_proxy* _Obj, std._Container_base12** container)
	{
		*(int*)_Obj = *(int*)container;
		*(int*)((byte*)_Obj + 4) = 0;
	}

	internal unsafe static void DestroyObjetPointer(std.rv* value, OBJET** _Ptr)
	{
	}

	internal unsafe static std.rv* GetVectorValue(std.rw* pair)
	{
		return (std.rv*)pair;
	}

	/// <summary>
	/// Each proxy takes 8 bytes. Counts above 536870911 are rejected because 536870912 * 8 would
	/// overflow 32 bits.
	/// </summary>
	internal unsafe static std._Container_proxy* AllocateProxies(std.ru* allocator, uint _Count)
	{
		if (_Count > 536870911u)
		{
			_Throw_bad_array_new_length();
		}
		uint num = _Count * 8u;
		void* result;
		if (num == 0u)
		{
			result = null;
		}
		else if (num >= 4096u)
		{
			result = AllocateLargeAligned(num);
		}
		else
		{
			result = @new(num);
		}
		return (std._Container_proxy*)result;
	}

	internal unsafe static std.rv* AddressOfVectorValue(std.rv* value)
	{
		return value;
	}

	/// <summary>
	/// The replaced object is disposed if it implements IDisposable, but only when the new object
	/// is a different instance, so setting the same object again is harmless.
	/// </summary>
	internal unsafe static void ResetManageObject(msclr.rt* root, CLMManageObject _new_ptr)
	{
		if (GetHandleManageObject((ry*)root) != _new_ptr)
		{
			if (GetHandleManageObject((ry*)root) != null)
			{
				IDisposable disposable = GetHandleManageObject((ry*)root) as IDisposable;
				disposable?.Dispose();
			}
			SetHandleManageObject((ry*)root, _new_ptr);
		}
	}

	internal unsafe static std._Container_base12* ConstructContainerBase(std._Container_base12* container)
	{
		*(int*)container = 0;
		return container;
	}

	internal unsafe static std._Container_proxy* ForwardProxy(std._Container_proxy* _Val)
	{
		return _Val;
	}

	internal unsafe static std._Container_base12** ForwardContainerBase(std._Container_base12** _Arg)
	{
		return _Arg;
	}

	internal unsafe static OBJET** ForwardObjetPointer(OBJET** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructObjetPointer(std.rv* value, OBJET** _Ptr, OBJET** source)
	{
		*(int*)_Ptr = *(int*)source;
	}

	internal unsafe static OBJET** AddressOfObjetPointer(OBJET** _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// This uses the same overflow limit as AllocateProxies: 536870911 * 8 = 4294967288 still fits
	/// in a uint.
	/// </summary>
	internal static uint GetProxyArraySize(uint _Count)
	{
		if (_Count > 536870911u)
		{
			_Throw_bad_array_new_length();
		}
		return _Count * 8u;
	}
}
