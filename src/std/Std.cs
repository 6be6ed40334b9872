// The C++ standard library classes that Module1.cs names (namespace std).
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	[NativeCppClass]
	internal struct exception { }

	/// <summary>
	/// 40 bytes: 12 for the size of exception, then a 28-byte NarrowString at offset 12, which the
	/// test builds and LogicErrorWhat returns.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 40)]
	[NativeCppClass]
	internal struct logic_error { }

	[NativeCppClass]
	internal struct ios_base { }

	[NativeCppClass]
	internal struct basic_ios { }

	[NativeCppClass]
	internal struct basic_ostream { }

	[NativeCppClass]
	internal struct basic_streambuf { }
}
