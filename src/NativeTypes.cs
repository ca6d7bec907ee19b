using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native classes as managed code sees them: value types of their size in a 32-bit build, whose
// fields are read and written at byte offsets.
namespace std
{
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Container_base0 { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Fake_allocator { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Fake_proxy_ptr_impl { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Zero_then_variadic_args_t { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_char { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_Container_proxy { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_OBJET_ptr { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base12 { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Container_proxy { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Iterator_base12 { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct exception_ptr { }
	// Iterator base, then the element pointer.
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Vector_iterator { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Vector_const_iterator { }
	// Container base, then first, last and end.
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Vector_compressed_pair { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Vector_val { }
	// A 16-byte buffer, the size at 16 and the capacity at 20.
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 24)] internal struct basic_string_char { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _String_compressed_pair { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _String_val
	{
		[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Bxty { }
	}
}

namespace j { [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct __clr_placement_new_t { } }
namespace e { [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct __clr_placement_new_t { } }
namespace r { [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct __clr_placement_new_t { } }
namespace l { [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct __clr_placement_new_t { } }
namespace ac { [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 1)] internal struct __clr_placement_new_t { } }

// Managed-handle holders: a GCHandle each.
namespace msclr
{
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct auto_gcroot_String { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct auto_gcroot_XmlDocument { }
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct auto_gcroot_CLMManageObject { }
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_String { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_XmlDocument { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_CLMManageObject { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HWND__ { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HDC__ { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HBITMAP__ { }
// The text's pointer.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LMSTRING { }
// The top object's pointer.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 4)] internal struct KERNEL { }
// The document handle, then the string handle.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LMXML { }
// The count, then the pointer to an array of item pointers.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LIST { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct BORDERFRAME_LIST { }
// The name (an LMSTRING) at 8.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 12)] internal struct BORDERFRAME { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _SECURITY_ATTRIBUTES { }
// hwnd, message, wParam, lParam, time, pt.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 28)] internal struct tagMSG { }
// Nine ints: tm_sec, tm_min, tm_hour, tm_mday, tm_mon, tm_year, tm_wday, tm_yday, tm_isdst.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 36)] internal struct tm { }
// tmHeight, tmAscent, tmDescent, tmInternalLeading, tmExternalLeading, tmAveCharWidth, ...
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 60)] internal struct tagTEXTMETRICW { }
// Left, top, width and height at 0, 4, 8 and 12, the scroll offset at 16 and 20, the selected flag at 24.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 6432)] internal struct OBJET { }
// An OBJET, then the page object's GCHandle at 6432 and the cached thumbnail HBITMAP at 6596.
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 6600)] internal struct OBJET_WRP_MANAGE { }

internal enum tagCLSCTX { }
