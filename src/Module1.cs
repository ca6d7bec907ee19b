/*
 * Bridges native structures to managed code. Thin wrappers forward to wide-character Windows and C
 * runtime calls, and helpers reproduce standard-library allocation and container bookkeeping on
 * raw memory. GCHandle slots let native structs own managed strings, XmlDocuments and
 * CLMManageObject instances. Each slot is one 32-bit word holding a GCHandle: Get, Set and Reset
 * read or retarget it, Alloc and Construct create it, Free releases it, and the overloads taking
 * another slot move the object out of that slot. Objet callbacks reach their managed object
 * through the slot at byte offset 6432 and cache a GDI thumbnail in the word at offset 6596.
 * Pointers and handles are written as 32-bit values throughout.
 */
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
	/// <summary>
	/// Like the other Win32 wrappers in this class, forwards its arguments unchanged to the
	/// wide-character (W) entry point, so every string pointer must address a zero-terminated
	/// UTF-16 buffer, and the raw Win32 result is returned as is.
	/// </summary>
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

	/// <summary>
	/// Forwards to the C runtime, which returns a pointer to the last occurrence of _C in the
	/// zero-terminated wide string, or null when it is absent.
	/// </summary>
	internal unsafe static ushort* wcsrchr(ushort* _String, ushort _C)
	{
		return Crt.wcsrchr(_String, _C);
	}

	/// <summary>
	/// Placement form of new: nothing is allocated, _Size is ignored and the caller's buffer is
	/// returned. The matching delete below does nothing, so the caller keeps ownership of the
	/// storage.
	/// </summary>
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

	/// <summary>
	/// Merges the two flag sets with a bitwise OR, e.g. 1 and 4 give 5.
	/// </summary>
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
		__ExceptionPtrDestroy(ptr);
	}

	/// <summary>
	/// Both 4-byte words of the target are zeroed before the copy, so __ExceptionPtrCopy starts
	/// from an empty value rather than from leftover memory.
	/// </summary>
	[SpecialName]
	internal unsafe static std.exception_ptr* ConstructExceptionPtr(std.exception_ptr* target, std.exception_ptr* _Rhs)
	{
		*(int*)target = 0;
		*(int*)((byte*)target + 4) = 0;
		__ExceptionPtrCopy(target, _Rhs);
		return target;
	}

	/// <summary>
	/// Plain allocation with no zero-size or large-block branch; AllocateAligned below adds those
	/// cases.
	/// </summary>
	internal unsafe static void* AllocateBytes(uint _Bytes)
	{
		return @new(_Bytes);
	}

	/// <summary>
	/// Has no body, so nothing is orphaned, swapped or allocated for this container base, and
	/// callers can invoke these three methods unconditionally.
	/// </summary>
	internal unsafe static void ContainerOrphanAll(std._Container_base0* container)
	{
	}

	internal unsafe static void ContainerSwapAll(std._Container_base0* container, std._Container_base0* other)
	{
	}

	internal unsafe static void ContainerAllocProxy(std._Container_base0* container, std._Fake_allocator* allocator)
	{
	}

	/// <summary>
	/// Copies the first word from _Right and sets the second to zero, so the new iterator does not
	/// share _Right's second field. AssignIteratorBase below copies only the first word and leaves
	/// the second unchanged.
	/// </summary>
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

	/// <summary>
	/// _time64 returns the current time and, when _Time is not null, also stores it there;
	/// GetCurrentTime below behaves the same way.
	/// </summary>
	internal unsafe static long GetTime(long* _Time)
	{
		return _time64(_Time);
	}

	/// <summary>
	/// Returns one of the two pointers, not a value. On a tie _Left wins: 5 and 5 give _Left, while
	/// 7 and 3 give _Right.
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

	internal unsafe static std.allocator_char* ForwardAllocator(std.allocator_char* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void DestroyStringBuffer(std._String_val._Bxty* buffer)
	{
	}

	internal unsafe static std.allocator_char* ConstructAllocator(std.allocator_char* allocator, std.allocator_char* _Al)
	{
		return allocator;
	}

	/// <summary>
	/// The allocator is taken to sit at offset zero of the string object, so the container's own
	/// address is reused as the allocator pointer. The const variant and GetStringAllocator do the
	/// same.
	/// </summary>
	internal unsafe static std.allocator_char* GetAllocator(std.basic_string_char* container)
	{
		return (std.allocator_char*)container;
	}

	internal unsafe static std.allocator_char* GetAllocatorConst(std.basic_string_char* container)
	{
		return (std.allocator_char*)container;
	}

	internal unsafe static std.allocator_char* MoveAllocator(std.allocator_char* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Requests one more character than *_Capacity, then undoes the increment, so the caller's
	/// capacity comes back unchanged: a capacity of 31 allocates 32 bytes and leaves 31.
	/// </summary>
	internal unsafe static sbyte* AllocateForCapacity(std.allocator_char* _Al, uint* _Capacity)
	{
		*_Capacity += 1;
		sbyte* result = AllocateChars(_Al, *_Capacity);
		*_Capacity -= 1;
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

	internal unsafe static std._String_val* AddressOfStringValue(std._String_val* _Val)
	{
		return _Val;
	}

	internal unsafe static void ConstructCharPointerCopy(sbyte** _Obj, sbyte** source)
	{
		*(int*)_Obj = *(int*)source;
	}

	internal unsafe static std.allocator_char* GetStringAllocator(std._String_compressed_pair* value)
	{
		return (std.allocator_char*)value;
	}

	internal unsafe static std.allocator_char* GetStringAllocatorConst(std._String_compressed_pair* value)
	{
		return (std.allocator_char*)value;
	}

	internal unsafe static void ConstructStringBuffer(std._String_val._Bxty* buffer)
	{
	}

	internal unsafe static void DestroyStringValue(std._String_val* value)
	{
	}

	/// <summary>
	/// Reports the long form when the 32-bit value at byte offset 20 exceeds 15: 15 gives false and
	/// 16 gives true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLargeString(std._String_val* value)
	{
		return *(uint*)((byte*)value + 20) > 15u;
	}

	/// <summary>
	/// Ties return _Left: 4 and 4 give _Left, while 2 and 9 give _Right. As with MinOf, the result
	/// aliases one of the inputs.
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

	internal unsafe static void SwapAllocatorProxies(std.basic_string_char* container, std.basic_string_char* _Right)
	{
	}

	internal unsafe static uint GetMaxStringSize(std.basic_string_char* container)
	{
		return int.MaxValue;
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal unsafe static sbyte* AllocateCharsFor(std.allocator_char* _Al, uint* _Count)
	{
		return AllocateChars(_Al, *_Count);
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
		return int.MaxValue;
	}

	internal unsafe static uint GetAllocatorMaxSize(std.allocator_char* allocator)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Picks one of three paths by size. A count of 0 returns null without allocating, and 1 to
	/// 4095 bytes use plain new. A count of 4096 or more goes through AllocateLargeAligned: e.g.
	/// 100 calls new(100), while 5000 allocates a 5035-byte block. In the large case the returned
	/// address is not the start of the underlying block.
	/// </summary>
	internal unsafe static sbyte* AllocateChars(std.allocator_char* allocator, uint _Count)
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

	/// <summary>
	/// Same size rules as AllocateChars, but the result is returned as an untyped pointer.
	/// </summary>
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
	/// Over-allocates by 35 bytes so the result can be rounded up to a 32-byte boundary while
	/// leaving at least 4 bytes in front of it to hold the raw block address.
	/// </summary>
	internal unsafe static void* AllocateLargeAligned(uint _Bytes)
	{
		uint blockSize = _Bytes + 35u;
		// A sum that does not exceed _Bytes means the addition wrapped, e.g. 0xFFFFFFF0 + 35 gives
		// 19, so the request is rejected instead of allocating a tiny block.
		if (blockSize <= _Bytes)
		{
			_Throw_bad_array_new_length();
		}
		uint block = (uint)@new(blockSize);
		// A null block is not returned to the caller; it is passed to _invoke_watson instead.
		if (block == 0u)
		{
			_invoke_watson(null, null, null, 0u, 0u);
		}
		// The mask clears the low five bits. For block 4100, (4100 + 35) & ~31 gives 4128, leaving
		// 28 bytes before the result, and 4128 + _Bytes stays within the block end at 4135 +
		// _Bytes.
		void* result = (void*)((block + 35u) & 4294967264u);
		*((int*)result - 1) = (int)block;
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
	/// Moves both members out of _right: the XmlDocument slot at offset 0 and the String slot at
	/// offset 4. Each goes through the transferring overload, which clears its source, so _right
	/// ends up holding nulls.
	/// </summary>
	internal unsafe static LMXML* AssignXmlHolder(LMXML* target, LMXML* _right)
	{
		AssignXmlDocument((msclr.auto_gcroot_XmlDocument*)target, (msclr.auto_gcroot_XmlDocument*)_right);
		AssignString((msclr.auto_gcroot_String*)((byte*)target + 4), (msclr.auto_gcroot_String*)((byte*)_right + 4));
		return target;
	}

	/// <summary>
	/// Only carriage return, line feed, tab and space count. The terminating zero is not a space,
	/// so ltrim stops at the end of a blank string.
	/// </summary>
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
	/// Advances the caller's pointer in place and copies nothing. A string made only of whitespace
	/// ends with the pointer on its terminator.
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
	/// When the kernel has no top objet, the outputs are left untouched, so callers must preset
	/// left, top, width and height.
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
			PruneDown(Directory.GetParent(name).FullName);
		}
	}

	/// <summary>
	/// Copies the zero-terminated wide path into a managed string before the recursive prune.
	/// </summary>
	internal unsafe static void PruneDown(ushort* dirname)
	{
		PruneDown(new string((char*)dirname));
	}

	/// <summary>
	/// Returns 0 only for a non-null, empty filename; a null pointer or any non-empty name returns
	/// 1.
	/// </summary>
	internal unsafe static int KernMinifyFile(KERNEL* kernel, ushort* filename)
	{
		if (filename != null && *filename == 0)
		{
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// An empty name returns null at once. Otherwise each entry's name is read from the string at
	/// byte offset 8 and compared case-insensitively. The first match in list order is returned, or
	/// null if there is none.
	/// </summary>
	internal unsafe static BORDERFRAME* FindBorderFrame(BORDERFRAME_LIST* list, ushort* name)
	{
		if (*name == 0)
		{
			return null;
		}
		for (int i = 0; i < GetListCount((LIST*)list); i++)
		{
			ushort* frameName = GetLMStringText((LMSTRING*)((byte*)GetBorderFrameAt(list, i) + 8));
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
			// Lengths are compared first, so _wcsicmp only runs on names of equal length: "Solid"
			// matches "solid", but "Solids" is rejected by length alone.
			if (frameEnd - frameName == nameEnd - name && _wcsicmp(frameName, name) == 0)
			{
				return GetBorderFrameAt(list, i);
			}
		}
		return null;
	}

	/// <summary>
	/// Searches the shared global list gListBorderFrames.
	/// </summary>
	internal unsafe static BORDERFRAME* KernFindFrameBorder(ushort* name)
	{
		return FindBorderFrame(gListBorderFrames, name);
	}

	internal unsafe static string GetStringValue(msclr.auto_gcroot_String* root)
	{
		return GetHandleString((gcroot_String*)root);
	}

	/// <summary>
	/// Transfers ownership. The string is read from _right, _right's handle is retargeted to null
	/// while the handle itself stays allocated, and then target is reset to that string. SetString
	/// has the same effect.
	/// </summary>
	internal unsafe static msclr.auto_gcroot_String* AssignString(msclr.auto_gcroot_String* target, msclr.auto_gcroot_String* _right)
	{
		string t = GetHandleString((gcroot_String*)_right);
		SetHandleString((gcroot_String*)_right, null);
		ResetString(target, t);
		return target;
	}

	internal unsafe static msclr.auto_gcroot_String* AssignString(msclr.auto_gcroot_String* target, string _right)
	{
		ResetString(target, _right);
		return target;
	}

	/// <summary>
	/// Unlike AssignString, this writes a fresh GCHandle into target's slot without freeing what
	/// was there, so call it only on a slot that holds no handle.
	/// </summary>
	[SpecialName]
	internal unsafe static msclr.auto_gcroot_String* ConstructString(msclr.auto_gcroot_String* target, msclr.auto_gcroot_String* _right)
	{
		string t = GetHandleString((gcroot_String*)_right);
		SetHandleString((gcroot_String*)_right, null);
		*(int*)target = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return target;
	}

	/// <summary>
	/// Wraps _ptr in a new normal GCHandle stored as a 32-bit value. The string stays reachable
	/// until FreeStringHandle releases the handle.
	/// </summary>
	internal unsafe static msclr.auto_gcroot_String* ConstructString(msclr.auto_gcroot_String* target, string _ptr)
	{
		*(int*)target = ((IntPtr)GCHandle.Alloc(_ptr)).ToInt32();
		return target;
	}

	internal unsafe static XmlDocument GetXmlDocument(msclr.auto_gcroot_XmlDocument* root)
	{
		return GetHandleXmlDocument((gcroot_XmlDocument*)root);
	}

	/// <summary>
	/// Same transfer as the string version, except that ResetXmlDocument may dispose the document
	/// target held before, as described there.
	/// </summary>
	internal unsafe static msclr.auto_gcroot_XmlDocument* AssignXmlDocument(msclr.auto_gcroot_XmlDocument* target, msclr.auto_gcroot_XmlDocument* _right)
	{
		XmlDocument t = GetHandleXmlDocument((gcroot_XmlDocument*)_right);
		SetHandleXmlDocument((gcroot_XmlDocument*)_right, null);
		ResetXmlDocument(target, t);
		return target;
	}

	internal unsafe static msclr.auto_gcroot_XmlDocument* AssignXmlDocument(msclr.auto_gcroot_XmlDocument* target, XmlDocument _right)
	{
		ResetXmlDocument(target, _right);
		return target;
	}

	[SpecialName]
	internal unsafe static msclr.auto_gcroot_XmlDocument* ConstructXmlDocument(msclr.auto_gcroot_XmlDocument* target, msclr.auto_gcroot_XmlDocument* _right)
	{
		XmlDocument t = GetHandleXmlDocument((gcroot_XmlDocument*)_right);
		SetHandleXmlDocument((gcroot_XmlDocument*)_right, null);
		*(int*)target = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return target;
	}

	internal unsafe static msclr.auto_gcroot_XmlDocument* ConstructXmlDocument(msclr.auto_gcroot_XmlDocument* target, XmlDocument _ptr)
	{
		*(int*)target = ((IntPtr)GCHandle.Alloc(_ptr)).ToInt32();
		return target;
	}

	/// <summary>
	/// Rebuilds the GCHandle from the slot's 32-bit word and returns its target. A zero word makes
	/// the GCHandle conversion throw, so the slot must hold a handle created by an Alloc or
	/// Construct method.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetHandleString(gcroot_String* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		return (string)handle.Target;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot, so the freed handle value cannot be read back from it.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeStringHandle(gcroot_String* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static gcroot_String* AllocStringHandle(gcroot_String* root, string t)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasString(msclr.auto_gcroot_String* root)
	{
		return GetHandleString((gcroot_String*)root) != null;
	}

	/// <summary>
	/// Hands the string to the caller and nulls the handle's target without disposing anything; the
	/// handle stays allocated for reuse.
	/// </summary>
	internal unsafe static string ReleaseString(msclr.auto_gcroot_String* root)
	{
		string result = GetHandleString((gcroot_String*)root);
		SetHandleString((gcroot_String*)root, null);
		return result;
	}

	internal unsafe static msclr.auto_gcroot_String* SetString(msclr.auto_gcroot_String* target, msclr.auto_gcroot_String* _right)
	{
		string t = GetHandleString((gcroot_String*)_right);
		SetHandleString((gcroot_String*)_right, null);
		ResetString(target, t);
		return target;
	}

	internal unsafe static msclr.auto_gcroot_String* SetString(msclr.auto_gcroot_String* target, string _right)
	{
		ResetString(target, _right);
		return target;
	}

	[SecuritySafeCritical]
	internal unsafe static XmlDocument GetHandleXmlDocument(gcroot_XmlDocument* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		return (XmlDocument)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeXmlDocumentHandle(gcroot_XmlDocument* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static gcroot_XmlDocument* AllocXmlDocumentHandle(gcroot_XmlDocument* root, XmlDocument t)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasXmlDocument(msclr.auto_gcroot_XmlDocument* root)
	{
		return GetHandleXmlDocument((gcroot_XmlDocument*)root) != null;
	}

	internal unsafe static XmlDocument ReleaseXmlDocument(msclr.auto_gcroot_XmlDocument* root)
	{
		XmlDocument result = GetHandleXmlDocument((gcroot_XmlDocument*)root);
		SetHandleXmlDocument((gcroot_XmlDocument*)root, null);
		return result;
	}

	internal unsafe static msclr.auto_gcroot_XmlDocument* SetXmlDocument(msclr.auto_gcroot_XmlDocument* target, msclr.auto_gcroot_XmlDocument* _right)
	{
		XmlDocument t = GetHandleXmlDocument((gcroot_XmlDocument*)_right);
		SetHandleXmlDocument((gcroot_XmlDocument*)_right, null);
		ResetXmlDocument(target, t);
		return target;
	}

	internal unsafe static msclr.auto_gcroot_XmlDocument* SetXmlDocument(msclr.auto_gcroot_XmlDocument* target, XmlDocument _right)
	{
		ResetXmlDocument(target, _right);
		return target;
	}

	/// <summary>
	/// Changes only the handle's target. No handle is allocated or freed, so the slot must already
	/// hold one.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot_String* SetHandleString(gcroot_String* root, string t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		handle.Target = t;
		return root;
	}

	/// <summary>
	/// Skips the write when the current string equals _new_ptr; the string operator here compares
	/// contents, not references. Strings are never disposed, unlike in the XmlDocument and
	/// CLMManageObject variants.
	/// </summary>
	internal unsafe static void ResetString(msclr.auto_gcroot_String* root, string _new_ptr)
	{
		if (GetHandleString((gcroot_String*)root) != _new_ptr)
		{
			SetHandleString((gcroot_String*)root, _new_ptr);
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot_XmlDocument* SetHandleXmlDocument(gcroot_XmlDocument* root, XmlDocument t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		handle.Target = t;
		return root;
	}

	/// <summary>
	/// Acts only when the stored document differs by reference from _new_ptr. In that case the old
	/// object, if it implements IDisposable, is disposed before the handle is retargeted, so
	/// assigning the same document twice leaves it intact.
	/// </summary>
	internal unsafe static void ResetXmlDocument(msclr.auto_gcroot_XmlDocument* root, XmlDocument _new_ptr)
	{
		if (GetHandleXmlDocument((gcroot_XmlDocument*)root) != _new_ptr)
		{
			if (GetHandleXmlDocument((gcroot_XmlDocument*)root) != null)
			{
				(GetHandleXmlDocument((gcroot_XmlDocument*)root) as IDisposable)?.Dispose();
			}
			SetHandleXmlDocument((gcroot_XmlDocument*)root, _new_ptr);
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

	/// <summary>
	/// Points the proxy's first word at its container and clears the second word.
	/// </summary>
	internal unsafe static std._Container_proxy* ConstructContainerProxy(std._Container_proxy* proxy, std._Container_base12* _Mycont_)
	{
		*(int*)proxy = (int)_Mycont_;
		*(int*)((byte*)proxy + 4) = 0;
		return proxy;
	}

	internal unsafe static void DestroyContainerBase(std._Container_base12* container)
	{
	}

	internal unsafe static std._Vector_iterator* ConstructVectorIterator(std._Vector_iterator* iterator)
	{
		ConstructVectorConstIterator((std._Vector_const_iterator*)iterator);
		return iterator;
	}

	internal unsafe static void DestroyVectorIterator(std._Vector_iterator* iterator)
	{
		DestroyVectorConstIterator((std._Vector_const_iterator*)iterator);
	}

	/// <summary>
	/// The word at byte offset 6596 caches a GDI bitmap handle. The bitmap is deleted when present,
	/// and the word is zeroed in every case so that GetThumbnail rebuilds the thumbnail on its next
	/// call.
	/// </summary>
	internal unsafe static void DeleteThumbnail(OBJET_WRP_MANAGE* pObject)
	{
		uint thumbnail = *(uint*)((byte*)pObject + 6596);
		if (thumbnail != 0)
		{
			DeleteObject((void*)thumbnail);
		}
		*(int*)((byte*)pObject + 6596) = 0;
	}

	/// <summary>
	/// Returns the cached bitmap when there is one, ignoring paramw and paramh. Only the first call
	/// after the cache is cleared draws a bitmap, at the size that call requests.
	/// </summary>
	internal unsafe static HBITMAP__* GetThumbnail(OBJET_WRP_MANAGE* objet, int paramw, int paramh)
	{
		uint thumbnail = *(uint*)((byte*)objet + 6596);
		HBITMAP__* result;
		if (thumbnail != 0)
		{
			result = (HBITMAP__*)thumbnail;
		}
		else
		{
			// Fills a white background, lets the managed object behind the slot at offset 6432
			// draw over it, then converts the image to a GDI bitmap.
			Bitmap bitmap = new Bitmap(paramw, paramh);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.FillRectangle(Brushes.White, 0, 0, paramw, paramh);
			GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).DrawThumbnail(graphics, paramw, paramh);
			// GetHbitmap creates a separate GDI bitmap, so the handle stays valid after the
			// Graphics and Bitmap are disposed. It is cached in the objet and deleted later by
			// DeleteThumbnail or RegenerateObjet.
			void* hbitmap = bitmap.GetHbitmap().ToPointer();
			graphics.Dispose();
			bitmap.Dispose();
			*(int*)((byte*)objet + 6596) = (int)hbitmap;
			result = (HBITMAP__*)hbitmap;
		}
		return result;
	}

	/// <summary>
	/// Wraps the two raw file handles in KernFileIO objects for the managed exporter. *objcount is
	/// passed by value, so the managed side cannot change the caller's count, and 1 is returned in
	/// every case.
	/// </summary>
	internal unsafe static int ExportScriptPre(OBJET_WRP_MANAGE* objet, int fp, int* objcount, int fpjs)
	{
		KernFileIO.KernFileIO file = new KernFileIO.KernFileIO();
		file.hfile = fp;
		KernFileIO.KernFileIO filejs = new KernFileIO.KernFileIO();
		filejs.hfile = fpjs;
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).ExportDHTMLOtherScriptPre(file, *objcount, filejs);
		return 1;
	}

	/// <summary>
	/// Same wrapping as ExportScriptPre, but calls the exporter's Next stage instead of its Pre
	/// stage.
	/// </summary>
	internal unsafe static int ExportScriptNext(OBJET_WRP_MANAGE* objet, int fp, int* objcount, int fpjs)
	{
		KernFileIO.KernFileIO file = new KernFileIO.KernFileIO();
		file.hfile = fp;
		KernFileIO.KernFileIO filejs = new KernFileIO.KernFileIO();
		filejs.hfile = fpjs;
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).ExportDHTMLOtherScriptNext(file, *objcount, filejs);
		return 1;
	}

	/// <summary>
	/// Draws the objet into an off-screen DC backed by a w by h bitmap, then copies the result to
	/// hdc at 0,0.
	/// </summary>
	internal unsafe static void TestDraw(OBJET_WRP_MANAGE* objet, HDC__* hdc, int w, int h)
	{
		HDC__* memoryDC = _CreateCompatibleDC(hdc);
		Bitmap bitmap = new Bitmap(w, h);
		// The GDI bitmap remains valid after the managed Bitmap that produced it is disposed.
		HBITMAP__* hbitmap = (HBITMAP__*)bitmap.GetHbitmap().ToPointer();
		bitmap.Dispose();
		// SelectObject returns the bitmap the DC held before, which is kept in hbitmap so it can
		// be restored.
		hbitmap = (HBITMAP__*)SelectObject(memoryDC, hbitmap);
		PrepareObjetDC((OBJET*)objet, memoryDC);
		PrepareObjetDCAt((OBJET*)objet, memoryDC, 0, 0);
		DrawObjet(objet, memoryDC, 0, 0, w, h, false);
		BitBlt(hdc, 0, 0, w, h, memoryDC, 0, 0, 13369376u);
		// Restoring the old bitmap hands ours back, and only then is it deleted, since GDI does
		// not delete a bitmap that is still selected into a DC.
		hbitmap = (HBITMAP__*)SelectObject(memoryDC, hbitmap);
		DeleteObject(hbitmap);
		_DeleteDC(memoryDC);
	}

	/// <summary>
	/// Drops the cached thumbnail first, as DeleteThumbnail does, so the regenerated object is
	/// redrawn on the next GetThumbnail call.
	/// </summary>
	internal unsafe static void RegenerateObjet(OBJET_WRP_MANAGE* objet)
	{
		uint thumbnail = *(uint*)((byte*)objet + 6596);
		if (thumbnail != 0)
		{
			DeleteObject((void*)thumbnail);
		}
		*(int*)((byte*)objet + 6596) = 0;
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).ReGenerate();
	}

	/// <summary>
	/// Copies the native part with AssignObjet, then has this objet's managed object copy from the
	/// source's. The source is read at offset 6432 too, so it must carry a managed handle there.
	/// </summary>
	internal unsafe static OBJET* CopyObjet(OBJET_WRP_MANAGE* objet, OBJET* source)
	{
		AssignObjet((OBJET*)objet, source);
		CLMManageObject sourceObject = GetHandleManageObject((gcroot_CLMManageObject*)((byte*)source + 6432));
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).CopyFrom(sourceObject);
		return (OBJET*)objet;
	}

	/// <summary>
	/// The native selection runs before the managed notification. OnObjetUnselected reverses this
	/// order, notifying the managed object before the native unselect.
	/// </summary>
	internal unsafe static void OnObjetSelected(OBJET_WRP_MANAGE* objet)
	{
		SelectObjet((OBJET*)objet);
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).Selected();
	}

	internal unsafe static void OnObjetUnselected(OBJET_WRP_MANAGE* objet)
	{
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).UnSelected();
		UnselectObjet((OBJET*)objet);
	}

	internal unsafe static void OnObjetParentChanged(OBJET_WRP_MANAGE* objet)
	{
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).OnParentChanged();
	}

	/// <summary>
	/// Returns 0 in every case after the managed PreSave call.
	/// </summary>
	internal unsafe static int PreSaveObjet(OBJET_WRP_MANAGE* objet)
	{
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).PreSave();
		return 0;
	}

	/// <summary>
	/// True only for a positive WantLink result; zero or a negative value means no link.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ObjetWantsLink(OBJET_WRP_MANAGE* objet)
	{
		return GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).WantLink() > 0;
	}

	/// <summary>
	/// Scrolls the native object first, then passes the same offsets to the managed object.
	/// </summary>
	internal unsafe static void ScrollObjetView(OBJET_WRP_MANAGE* objet, int x, int y)
	{
		ScrollObjet((OBJET*)objet, x, y);
		GetHandleManageObject((gcroot_CLMManageObject*)((byte*)objet + 6432)).ViewScrollNotify(x, y);
	}

	internal unsafe static CLMManageObject GetManageObject(msclr.auto_gcroot_CLMManageObject* root)
	{
		return GetHandleManageObject((gcroot_CLMManageObject*)root);
	}

	internal unsafe static CLMManageObject GetManageObjectConst(msclr.auto_gcroot_CLMManageObject* root)
	{
		return GetHandleManageObject((gcroot_CLMManageObject*)root);
	}

	internal unsafe static msclr.auto_gcroot_CLMManageObject* AssignManageObject(msclr.auto_gcroot_CLMManageObject* root, CLMManageObject _right)
	{
		ResetManageObject(root, _right);
		return root;
	}

	/// <summary>
	/// Writes a new handle over whatever the slot held, so use it only on a slot with no live
	/// handle.
	/// </summary>
	internal unsafe static msclr.auto_gcroot_CLMManageObject* ConstructManageObject(msclr.auto_gcroot_CLMManageObject* root, CLMManageObject _ptr)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(_ptr)).ToInt32();
		return root;
	}

	internal unsafe static void DestroyStringStorage(std._String_compressed_pair* value)
	{
		DestroyStringBuffer((std._String_val._Bxty*)value);
	}

	internal unsafe static void DestroyStringHolder(std._String_val* _Al)
	{
		DestroyStringBuffer((std._String_val._Bxty*)_Al);
	}

	internal unsafe static std.allocator_Container_proxy* ConstructProxyAllocator(std.allocator_Container_proxy* allocator, std.allocator_OBJET_ptr* other)
	{
		return allocator;
	}

	/// <summary>
	/// Exchange: returns the old proxy pointer and stores the new one, copied as a 32-bit word.
	/// </summary>
	internal unsafe static std._Container_proxy* ExchangeProxy(std._Container_proxy** _Val, void** _New_val)
	{
		std._Container_proxy* result = *_Val;
		*(int*)_Val = *(int*)_New_val;
		return result;
	}

	/// <summary>
	/// Frees with size 8, the byte size AllocateProxies gives one proxy; ReleaseProxy does the
	/// same.
	/// </summary>
	internal unsafe static void DeallocateProxy(std.allocator_Container_proxy* _Al, std._Container_proxy* _Ptr)
	{
		delete(_Ptr, 8u);
	}

	internal unsafe static std._Vector_compressed_pair* ConstructVectorPair(std._Vector_compressed_pair* pair, std._Zero_then_variadic_args_t tag)
	{
		ConstructVectorValue((std._Vector_val*)pair);
		return pair;
	}

	/// <summary>
	/// Allocates one proxy, links it to the container through its first word and clears its second
	/// word. The proxy is then stored in the container's first word, so the two point at each
	/// other.
	/// </summary>
	internal unsafe static void AllocateContainerProxy(std._Container_base12* container, std.allocator_Container_proxy* _Al)
	{
		std._Container_proxy* proxy = AllocateProxies(_Al, 1u);
		*(int*)proxy = (int)container;
		*(int*)((byte*)proxy + 4) = 0;
		*(int*)container = (int)proxy;
		*(int*)proxy = (int)container;
	}

	/// <summary>
	/// Every objet callback above reaches its managed object through this getter. The cast throws
	/// if the handle's target is not a CLMManageObject.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static CLMManageObject GetHandleManageObject(gcroot_CLMManageObject* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		return (CLMManageObject)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeManageObjectHandle(gcroot_CLMManageObject* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		handle.Free();
		*(int*)root = 0;
	}

	internal unsafe static gcroot_CLMManageObject* AllocManageObjectHandle(gcroot_CLMManageObject* root, CLMManageObject t)
	{
		*(int*)root = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasManageObject(msclr.auto_gcroot_CLMManageObject* root)
	{
		return GetHandleManageObject((gcroot_CLMManageObject*)root) != null;
	}

	internal unsafe static msclr.auto_gcroot_CLMManageObject* SetManageObject(msclr.auto_gcroot_CLMManageObject* root, CLMManageObject _right)
	{
		ResetManageObject(root, _right);
		return root;
	}

	[SpecialName]
	internal unsafe static std.allocator_char* CopyAllocator(std.allocator_char* allocator, std.allocator_char* other)
	{
		return allocator;
	}

	internal unsafe static void ReleaseProxy(std.allocator_Container_proxy* _Al, std._Container_proxy* _Ptr)
	{
		delete(_Ptr, 8u);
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

	internal unsafe static void DestroyObjetPointer(std.allocator_OBJET_ptr* allocator, OBJET** _Ptr)
	{
	}

	internal unsafe static std.allocator_OBJET_ptr* GetVectorAllocator(std._Vector_compressed_pair* pair)
	{
		return (std.allocator_OBJET_ptr*)pair;
	}

	/// <summary>
	/// 536870911 is the largest count whose byte size, count times 8, fits in 32 bits; 536870912
	/// would wrap to 0, so larger counts are rejected. Sizes then follow the AllocateChars rules: 1
	/// proxy is 8 bytes from new, while 600 proxies take 4800 bytes through AllocateLargeAligned.
	/// </summary>
	internal unsafe static std._Container_proxy* AllocateProxies(std.allocator_Container_proxy* allocator, uint _Count)
	{
		if (_Count > 536870911u)
		{
			_Throw_bad_array_new_length();
		}
		uint bytes = _Count * 8u;
		void* result;
		if (bytes == 0u)
		{
			result = null;
		}
		else if (bytes >= 4096u)
		{
			result = AllocateLargeAligned(bytes);
		}
		else
		{
			result = @new(bytes);
		}
		return (std._Container_proxy*)result;
	}

	internal unsafe static std.allocator_OBJET_ptr* AddressOfVectorAllocator(std.allocator_OBJET_ptr* allocator)
	{
		return allocator;
	}

	/// <summary>
	/// Replaces the managed object only when the new one differs by reference. The previous object,
	/// if it implements IDisposable, is disposed before the handle is retargeted.
	/// </summary>
	internal unsafe static void ResetManageObject(msclr.auto_gcroot_CLMManageObject* root, CLMManageObject _new_ptr)
	{
		if (GetHandleManageObject((gcroot_CLMManageObject*)root) != _new_ptr)
		{
			if (GetHandleManageObject((gcroot_CLMManageObject*)root) != null)
			{
				(GetHandleManageObject((gcroot_CLMManageObject*)root) as IDisposable)?.Dispose();
			}
			SetHandleManageObject((gcroot_CLMManageObject*)root, _new_ptr);
		}
	}

	/// <summary>
	/// Clears the proxy pointer in the first word; it stays zero until AllocateContainerProxy links
	/// a proxy.
	/// </summary>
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

	internal unsafe static void ConstructObjetPointer(std.allocator_OBJET_ptr* allocator, OBJET** _Ptr, OBJET** source)
	{
		*(int*)_Ptr = *(int*)source;
	}

	internal unsafe static OBJET** AddressOfObjetPointer(OBJET** _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Same overflow guard as AllocateProxies, but returns the byte size without allocating, e.g. a
	/// count of 3 gives 24.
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
