/*
 * Helpers over native structures seen as raw memory. One points an existing GCHandle slot at a
 * managed page object. The others zero the words of a vector iterator or value, and each returns
 * the pointer it was given.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using KernelManageObject;

internal static partial class Module1
{
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot_CLMManageObject* SetHandleManageObject(gcroot_CLMManageObject* root, CLMManageObject t)
	{
		// The slot must already hold an allocated handle, because converting zero to a GCHandle
		// throws.
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		handle.Target = t;
		return root;
	}

	internal unsafe static std._Vector_const_iterator* ConstructVectorConstIterator(std._Vector_const_iterator* iterator)
	{
		*(int*)iterator = 0;
		*(int*)((byte*)iterator + 4) = 0;
		*(int*)((byte*)iterator + 8) = 0;
		return iterator;
	}

	internal unsafe static void DestroyVectorConstIterator(std._Vector_const_iterator* iterator)
	{
	}

	internal unsafe static std._Vector_val* ConstructVectorValue(std._Vector_val* value)
	{
		*(int*)value = 0;
		*(int*)((byte*)value + 4) = 0;
		*(int*)((byte*)value + 8) = 0;
		*(int*)((byte*)value + 12) = 0;
		return value;
	}
}
