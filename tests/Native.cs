using System;

// Objects for the tests, made the way the program makes them: on the native stand-in's low heap,
// where every address fits the module's 32-bit fields.
internal static unsafe class Native
{
	internal static T* Alloc<T>(int size) where T : unmanaged
	{
		byte* memory = (byte*)Module1.@new((uint)size);
		for (int index = 0; index < size; index++)
		{
			memory[index] = 0;
		}
		return (T*)memory;
	}

	internal static DisposableValue* Value(DisposableValue* target, string text)
	{
		fixed (char* chars = text)
		{
			return Module1.ConstructValue(target, chars);
		}
	}

	internal static string Text(DisposableValue* value)
	{
		return new string(Module1.ValueCStr(value));
	}

	internal static void Write(void* target, string text)
	{
		char* chars = (char*)target;
		foreach (char c in text)
		{
			*chars++ = c;
		}
		*chars = '\0';
	}
}
