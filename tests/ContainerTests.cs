/*
 * Exercises the value, patch and uint vectors, the BSTR wrappers and logic_error's message, all
 * through the raw offsets of their 16-byte and 28-byte layouts. Values go in by constructing at
 * the vector's end pointer and then moving that pointer by hand. The tests check the counts, the
 * iterator comparison, the move and copy helpers, and the teardown.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class ContainerTests
{
	/// <summary>
	/// Adds index * 28 to the begin pointer at offset 4; index 3 lands 84 bytes past begin.
	/// </summary>
	private static DisposableValue* At(ValueVector* vector, int index)
	{
		return (DisposableValue*)(*(int*)((nint)vector + 4) + index * 28);
	}

	// Constructs copies of the texts at the vector's used end, as an insert does.
	private static void Push(ValueVector* vector, params string[] texts)
	{
		// One scratch value is refilled for each text; the vector's copy must outlive DestroyValue
		// on that source.
		DisposableValue* source = Native.Alloc<DisposableValue>(28);
		foreach (string text in texts)
		{
			Native.Value(source, text);
			Module1.ConstructValueAt((CopyOnlyBlock*)vector, (DisposableValue*)(*(int*)((nint)vector + 8)), source);
			*(int*)((nint)vector + 8) += 28;
			Module1.DestroyValue(source);
		}
		Module1.delete(source);
	}

	[Fact]
	public void StringVectorHoldsMovesAndFreesItsValues()
	{
		ValueVector* vector = Native.Alloc<ValueVector>(16);
		// Zero reserves nothing and returns false, and a count too large throws through
		// ThrowVectorTooLong. Four makes room for all four pushes below.
		Assert.False(Module1.BuyValues(vector, 0));
		Assert.Throws<InvalidOperationException>(() => Module1.BuyValues(vector, 153391690));
		Assert.True(Module1.BuyValues(vector, 4));
		Push(vector, "first", "a longer second value", "third");
		Assert.Equal(3u, Module1.GetValueVectorCount(vector));

		ValueIterator begin, end;
		Module1.BeginValues(vector, &begin);
		Module1.EndValues(vector, &end);
		Assert.True(Module1.IteratorsDiffer((Sequence.const_iterator*)&begin, (Sequence.const_iterator*)&end));
		Assert.False(Module1.IteratorsDiffer((Sequence.const_iterator*)&begin, (Sequence.const_iterator*)&begin));
		ValueVector* other = Native.Alloc<ValueVector>(16);
		ValueIterator otherEnd;
		Module1.EndValues(other, &otherEnd);
		// Comparing iterators of two different vectors does not throw here; the test sees the
		// mismatch only as last Win32 error 22.
		Module1.IteratorsDiffer((Sequence.const_iterator*)&begin, (Sequence.const_iterator*)&otherEnd);
		Assert.Equal(22, Marshal.GetLastWin32Error());

		// Moving the first two up by one slot swaps them into place: the first slot then holds
		// the value that stood at the old end.
		Push(vector, "fourth");
		// Moves slots [0, 2) to end at slot 3, so they land in slots 1 and 2, and returns the new
		// first slot, 1.
		DisposableValue* start = Module1.MoveValuesBackward(At(vector, 0), At(vector, 2), At(vector, 3));
		Assert.True(start == At(vector, 1));
		Assert.Equal(new[] { "third", "first", "a longer second value", "fourth" },
			new[] { Native.Text(At(vector, 0)), Native.Text(At(vector, 1)), Native.Text(At(vector, 2)), Native.Text(At(vector, 3)) });

		// DestroyValueRange leaves the end pointer alone, so the test moves it back to slot 2
		// itself.
		Module1.DestroyValueRange(vector, At(vector, 2), At(vector, 4));
		*(int*)((nint)vector + 8) = (int)At(vector, 2);
		Assert.Equal(2u, Module1.GetValueVectorCount(vector));
		Module1.TidyValues(vector);
		Assert.Equal(0u, Module1.GetValueVectorCount(vector));
		// After TidyValues both the count and the capacity end at 12 are zero.
		Assert.Equal(0, *(int*)((nint)vector + 12));
	}

	[Fact]
	public void PatchVectorCopiesRecordsBackward()
	{
		PatchVector* vector = Native.Alloc<PatchVector>(16);
		// Room for four 32-byte records; begin and end start together, and the capacity end is 128
		// bytes on.
		PatchStruct* storage = Native.Alloc<PatchStruct>(4 * 32);
		*(int*)((nint)vector + 4) = (int)storage;
		*(int*)((nint)vector + 8) = (int)storage;
		*(int*)((nint)vector + 12) = (int)storage + 4 * 32;
		PatchStruct* source = Native.Alloc<PatchStruct>(32);
		string[] names = { "KB100", "KB200 with a long name", "KB300" };
		for (int index = 0; index < 3; index++)
		{
			*(int*)source = 100 + index;
			Native.Value((DisposableValue*)((nint)source + 4), names[index]);
			// The source's int is 100 + index and its name is at source + 4, built fresh for each
			// record.
			Module1.ConstructPatchAt((CopyOnlyRecord*)vector, (PatchStruct*)(*(int*)((nint)vector + 8)), source);
			*(int*)((nint)vector + 8) += 32;
			Module1.DestroyPatchStruct(source);
		}
		Assert.Equal(3u, Module1.GetPatchVectorCount(vector));

		// Copies records 0 and 1 into the slots ending at byte 96, that is slots 1 and 2, and
		// returns slot 1 at byte 32.
		PatchStruct* start = Module1.CopyPatchesBackward(storage, (PatchStruct*)((nint)storage + 64), (PatchStruct*)((nint)storage + 96));
		Assert.True(start == (PatchStruct*)((nint)storage + 32));
		Assert.Equal(100, *(int*)((nint)storage + 32));
		Assert.Equal(101, *(int*)((nint)storage + 64));
		Assert.Equal("KB100", Native.Text((DisposableValue*)((nint)storage + 36)));
		Assert.Equal("KB200 with a long name", Native.Text((DisposableValue*)((nint)storage + 68)));
		// Unlike MoveValuesBackward, this copy leaves the source record's name in place.
		Assert.Equal("KB100", Native.Text((DisposableValue*)((nint)storage + 4)));

		Module1.TidyPatches(vector);
		Assert.Equal(0u, Module1.GetPatchVectorCount(vector));
	}

	[Fact]
	public void UIntVectorCountsFillsAndCopies()
	{
		UIntVector* vector = Native.Alloc<UIntVector>(16);
		// A zeroed vector has begin equal to end, so its count is 0.
		Assert.Equal(0u, Module1.GetCount(vector));
		uint* storage = Native.Alloc<uint>(6 * 4);
		uint fill = 7;
		// Writes 7 into three slots and returns one past the last, storage + 3.
		uint* end = Module1.FillValues(vector, storage, 3, &fill);
		Assert.True(end == storage + 3);
		*(int*)((nint)vector + 4) = (int)storage;
		*(int*)((nint)vector + 8) = (int)end;
		Assert.Equal(3u, Module1.GetCount(vector));

		storage[1] = 8;
		storage[2] = 9;
		// Appends the three values 7, 8, 9 after themselves and returns the new end, storage + 6.
		Assert.True(Module1.CopyValues(vector, storage, storage + 3, storage + 3) == storage + 6);
		Assert.Equal(new uint[] { 7, 8, 9, 7, 8, 9 }, new[] { storage[0], storage[1], storage[2], storage[3], storage[4], storage[5] });
		// Copies the three values so they end at storage + 4, into slots 1 to 3, which turns
		// 7,8,9,7,8,9 into 7,7,8,9,8,9 and returns storage + 1.
		Assert.True(Module1.CopyValuesBackward(storage, storage + 3, storage + 4) == storage + 1);
		Assert.Equal(new uint[] { 7, 7, 8, 9, 8, 9 }, new[] { storage[0], storage[1], storage[2], storage[3], storage[4], storage[5] });
	}

	[Fact]
	public void BstrCopiesOrOwnsAndFreesOnTheLastRelease()
	{
		fixed (char* text = "patch\0data")
		{
			// Ten characters with an embedded null make 20 bytes, and all of them, null included,
			// are kept.
			char* bstr = Module1.SysAllocStringByteLen((sbyte*)text, 20);
			_bstr_t copied, owned;
			Module1.ConstructBstr(&copied, bstr, true);
			_bstr_t.Data_t* data = (_bstr_t.Data_t*)(*(int*)&copied);
			char* copy = (char*)(*(int*)data);
			Assert.True(copy != bstr);
			Assert.Equal(20u, Module1.SysStringByteLen(copy));
			Assert.Equal(new string(bstr, 0, 10), new string(copy, 0, 10));
			Assert.Equal(1, *(int*)((nint)data + 8));

			// Passing false keeps the given BSTR instead of copying it.
			Module1.ConstructBstr(&owned, bstr, false);
			_bstr_t.Data_t* ownedData = (_bstr_t.Data_t*)(*(int*)&owned);
			Assert.True((char*)(*(int*)ownedData) == bstr);
			*(int*)((nint)ownedData + 8) = 2;
			Assert.Equal(1u, Module1.ReleaseBstrData(ownedData));
			Assert.Equal("patch", new string(bstr));
			Module1.FreeBstr(&owned);
			Assert.Equal(0, *(int*)&owned);
			// Freeing an already cleared _bstr_t must do nothing.
			Module1.FreeBstr(&owned);

			Module1.FreeBstr(&copied);
			Assert.Equal(0, *(int*)&copied);
		}

		_variant_t variant;
		fixed (char* text = "value")
		{
			*(ushort*)&variant = 8;
			*(int*)((nint)(&variant) + 8) = (int)Module1.SysAllocStringByteLen((sbyte*)text, 10);
		}
		Module1.ClearVariant(&variant);
		Assert.Equal(0, *(ushort*)&variant);
	}

	[Fact]
	public void LogicErrorWhatGivesItsMessage()
	{
		// The 28-byte message sits at offset 12, after the 12-byte exception part.
		std.logic_error* error = Native.Alloc<std.logic_error>(40);
		fixed (byte* message = System.Text.Encoding.ASCII.GetBytes("invalid vector<T> subscript\0"))
		{
			Module1.ConstructNarrowString((NarrowString*)((nint)error + 12), (sbyte*)message);
		}
		Assert.Equal("invalid vector<T> subscript", new string(Module1.LogicErrorWhat(error)));
		Module1.DestroyNarrowString((NarrowString*)((nint)error + 12));
	}
}
