/*
 * xUnit tests that check Module1's allocation helpers, its container and iterator setup, its
 * string and exception_ptr words, and its GCHandle holders. The native structs are stack ints or
 * small stackalloc blocks whose raw words are read back, so the checks rely on the 32-bit sizes of
 * the layouts: a holder is one int, an LMXML two, and a vector pair four.
 */
using System;
using System.Xml;
using Xunit;

public unsafe class MemoryTests
{
	[Fact]
	public void AllocationsGiveUsableBlocks()
	{
		uint capacity = 20;
		byte* bytes = (byte*)Module1.AllocateBytes(16);
		bytes[15] = 1;
		Assert.True(Module1.AllocateChars(null, 10) != null);
		// The capacity goes in by pointer, and the test expects it to be left at 20.
		Assert.True(Module1.AllocateForCapacity(null, &capacity) != null);
		Assert.Equal(20u, capacity);
		Assert.True(Module1.AllocateCharsFor(null, &capacity) != null);
		Assert.True(Module1.AllocateAligned(100) != null);
		std._Container_proxy* proxy = Module1.AllocateProxies(null, 1);
		// One proxy takes 8 bytes, the size of _Container_proxy.
		Assert.Equal(8u, Module1.GetProxyArraySize(1));
		Module1.DeallocateProxy(null, proxy);
		Module1.ReleaseProxy(null, Module1.AllocateProxies(null, 2));
		uint small = 1, large = 2;
		// MinOf and MaxOf return the pointer to the smaller or larger value, not a copy of it.
		Assert.True(Module1.MinOf(&small, &large) == &small);
		Assert.True(Module1.MaxOf(&small, &large) == &large);
	}

	[Fact]
	public void AllocationRules()
	{
		// A zero count gives null rather than a block.
		Assert.True(Module1.AllocateChars(null, 0) == null);
		Assert.True(Module1.AllocateAligned(0) == null);
		Assert.True(Module1.AllocateProxies(null, 0) == null);
		// Both sizes must come back 32-byte aligned. The int just before each block holds an
		// address 4 to 35 bytes lower.
		foreach (uint size in new uint[] { 4096, 5000 })
		{
			int* block = (int*)Module1.AllocateChars(null, size);
			Assert.Equal(0, (int)block & 31);
			Assert.InRange((int)block - block[-1], 4, 35);
		}
		Assert.Equal(0, (int)Module1.AllocateProxies(null, 512) & 31);
		// 536870912 proxies of 8 bytes each come to 4294967296 bytes, one past uint.MaxValue, so
		// both calls must throw instead of wrapping.
		Assert.Throws<OutOfMemoryException>(() => Module1.AllocateProxies(null, 536870912));
		Assert.Throws<OutOfMemoryException>(() => Module1.GetProxyArraySize(536870912));
		Assert.Throws<OutOfMemoryException>(() => (IntPtr)Module1.AllocateLargeAligned(uint.MaxValue - 10));
		uint left = 3, right = 3;
		// With equal values, both MinOf and MaxOf return the left pointer.
		Assert.True(Module1.MinOf(&left, &right) == &left);
		Assert.True(Module1.MaxOf(&left, &right) == &left);
	}

	[Fact]
	public void ContainersAndIteratorsLinkUp()
	{
		// Starting at 7 makes the overwrite visible: afterwards the container holds the proxy's
		// address, and the proxy holds the container's address and then 0.
		int container = 7;
		Module1.AllocateContainerProxy((std._Container_base12*)&container, null);
		int* proxy = (int*)container;
		Assert.Equal(new[] { (int)&container, 0 }, new[] { proxy[0], proxy[1] });
		int* other = stackalloc int[2];
		Module1.ConstructContainerProxy((std._Container_proxy*)other, (std._Container_base12*)&container);
		Assert.Equal(new[] { (int)&container, 0 }, new[] { other[0], other[1] });
		int* slot = proxy;
		int* swapped = other;
		// The exchange stores the new pointer in the slot and returns the old one.
		Assert.True(Module1.ExchangeProxy((std._Container_proxy**)&slot, (void**)&swapped) == proxy);
		Assert.True(slot == other);
		int* address = &container;
		// Setting the second word to 9 shows that InitializeProxy resets it to 0.
		other[1] = 9;
		Module1.InitializeProxy((std._Container_proxy*)other, (std._Container_base12**)&address);
		Assert.Equal(new[] { (int)&container, 0 }, new[] { other[0], other[1] });
		int* iterator = stackalloc int[2];
		int* source = stackalloc int[] { 11, 12 };
		// Copy construction copies only the first word and zeroes the second.
		Module1.ConstructIteratorBase((std._Iterator_base12*)iterator, (std._Iterator_base12*)source);
		Assert.Equal(new[] { 11, 0 }, new[] { iterator[0], iterator[1] });
		source[0] = 13;
		Module1.AssignIteratorBase((std._Iterator_base12*)iterator, (std._Iterator_base12*)source);
		Assert.Equal(13, iterator[0]);
		// The iterator's 12 bytes are zeroed and the fourth word keeps 4, while the 16-byte pair
		// below zeroes all four words.
		int* vector = stackalloc int[] { 1, 2, 3, 4 };
		Module1.ConstructVectorIterator((std._Vector_iterator*)vector);
		Module1.DestroyVectorIterator((std._Vector_iterator*)vector);
		Assert.Equal(new[] { 0, 0, 0, 4 }, new[] { vector[0], vector[1], vector[2], vector[3] });
		Module1.ConstructVectorPair((std._Vector_compressed_pair*)vector, default(std._Zero_then_variadic_args_t));
		Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { vector[0], vector[1], vector[2], vector[3] });
		Module1.ConstructContainerBase((std._Container_base12*)&container);
		Assert.Equal(0, container);
	}

	[Fact]
	public void StringsAndExceptionPointers()
	{
		// Six ints make the 24-byte _String_val, with the capacity word at index 5. A capacity of
		// 15 is reported small and 16 large.
		int* value = stackalloc int[6];
		value[5] = 15;
		Assert.False(Module1.IsLargeString((std._String_val*)value));
		value[5] = 16;
		Assert.True(Module1.IsLargeString((std._String_val*)value));
		// Starting the target at -1 shows that all 8 bytes are copied. Destroying it then zeroes
		// them.
		long source = 0x0102030405060708, target = -1;
		Module1.ConstructExceptionPtr((std.exception_ptr*)&target, (std.exception_ptr*)&source);
		Assert.Equal(source, target);
		Module1.DestroyExceptionPtr((std.exception_ptr*)&target);
		Assert.Equal(0, target);
	}

	[Fact]
	public void HoldersKeepTheirObjects()
	{
		int text, document, page;
		Module1.ConstructString((msclr.auto_gcroot_String*)&text, "a");
		Assert.True(Module1.HasString((msclr.auto_gcroot_String*)&text));
		Module1.SetString((msclr.auto_gcroot_String*)&text, "b");
		// Release hands back the value and empties the holder, and freeing the handle then zeroes
		// the slot.
		Assert.Equal("b", Module1.ReleaseString((msclr.auto_gcroot_String*)&text));
		Assert.Null(Module1.GetStringValue((msclr.auto_gcroot_String*)&text));
		Module1.FreeStringHandle((gcroot_String*)&text);
		Assert.Equal(0, text);
		XmlDocument xml = new XmlDocument();
		Module1.ConstructXmlDocument((msclr.auto_gcroot_XmlDocument*)&document, (XmlDocument)null);
		Module1.AssignXmlDocument((msclr.auto_gcroot_XmlDocument*)&document, xml);
		Assert.Same(xml, Module1.GetXmlDocument((msclr.auto_gcroot_XmlDocument*)&document));
		Assert.Same(xml, Module1.ReleaseXmlDocument((msclr.auto_gcroot_XmlDocument*)&document));
		Assert.False(Module1.HasXmlDocument((msclr.auto_gcroot_XmlDocument*)&document));
		Module1.FreeXmlDocumentHandle((gcroot_XmlDocument*)&document);
		TestPage first = new TestPage();
		Module1.ConstructManageObject((msclr.auto_gcroot_CLMManageObject*)&page, first);
		Assert.Same(first, Module1.GetManageObject((msclr.auto_gcroot_CLMManageObject*)&page));
		// The document slot is reused as a plain gcroot after its handle was freed.
		Module1.AllocManageObjectHandle((gcroot_CLMManageObject*)&document, first);
		Assert.Same(first, Module1.GetHandleManageObject((gcroot_CLMManageObject*)&document));
		Module1.FreeManageObjectHandle((gcroot_CLMManageObject*)&document);
		Module1.FreeManageObjectHandle((gcroot_CLMManageObject*)&page);
	}

	[Fact]
	public void HolderAssignmentMovesAndResetDisposesOnlyAnother()
	{
		int* strings = stackalloc int[2];
		Module1.ConstructString((msclr.auto_gcroot_String*)strings, "old");
		Module1.ConstructString((msclr.auto_gcroot_String*)(strings + 1), "moved");
		// Assigning from another holder moves the value: the target gets "moved" and the source is
		// left empty.
		Module1.AssignString((msclr.auto_gcroot_String*)strings, (msclr.auto_gcroot_String*)(strings + 1));
		Assert.Equal("moved", Module1.GetStringValue((msclr.auto_gcroot_String*)strings));
		Assert.False(Module1.HasString((msclr.auto_gcroot_String*)(strings + 1)));
		int* pair = stackalloc int[4];
		XmlDocument xml = new XmlDocument();
		Module1.ConstructXmlDocument((msclr.auto_gcroot_XmlDocument*)pair, (XmlDocument)null);
		Module1.ConstructString((msclr.auto_gcroot_String*)(pair + 1), "old");
		Module1.ConstructXmlDocument((msclr.auto_gcroot_XmlDocument*)(pair + 2), xml);
		Module1.ConstructString((msclr.auto_gcroot_String*)(pair + 3), "name");
		// An LMXML is two holders, the document and then the string, and assigning moves both of
		// them.
		Module1.AssignXmlHolder((LMXML*)pair, (LMXML*)(pair + 2));
		Assert.Same(xml, Module1.GetXmlDocument((msclr.auto_gcroot_XmlDocument*)pair));
		Assert.Equal("name", Module1.GetStringValue((msclr.auto_gcroot_String*)(pair + 1)));
		Assert.False(Module1.HasXmlDocument((msclr.auto_gcroot_XmlDocument*)(pair + 2)));
		Assert.False(Module1.HasString((msclr.auto_gcroot_String*)(pair + 3)));
		TestPage first = new TestPage(), second = new TestPage();
		int page;
		Module1.ConstructManageObject((msclr.auto_gcroot_CLMManageObject*)&page, first);
		// Setting the object a holder already has disposes nothing. Assigning a different one
		// disposes the old one, and resetting to null disposes the current one and leaves the
		// holder empty.
		Module1.SetManageObject((msclr.auto_gcroot_CLMManageObject*)&page, first);
		Assert.Empty(first.Events);
		Module1.AssignManageObject((msclr.auto_gcroot_CLMManageObject*)&page, second);
		Assert.Equal(new[] { "Dispose" }, first.Events);
		Assert.Same(second, Module1.GetManageObjectConst((msclr.auto_gcroot_CLMManageObject*)&page));
		Module1.ResetManageObject((msclr.auto_gcroot_CLMManageObject*)&page, null);
		Assert.Equal(new[] { "Dispose" }, second.Events);
		Assert.False(Module1.HasManageObject((msclr.auto_gcroot_CLMManageObject*)&page));
	}

	[Fact]
	public void CombineContextJoinsFlags()
	{
		// Context flags combine with bitwise or: 1 | 4 = 5.
		Assert.Equal((tagCLSCTX)5, Module1.CombineContext((tagCLSCTX)1, (tagCLSCTX)4));
	}
}
