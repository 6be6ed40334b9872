// The C++/CLI start-up support types, in the namespace that C++/CLI names <CrtImplementationDetails>.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct LanguageSupport { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct HandleSlot { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct NativeHandle { }

	internal class ThisModule { }

	/// <summary>
	/// Thrown when the module fails to load. The nested form keeps the load failure as its inner
	/// exception and the exception raised while undoing the load in NestedException.
	/// </summary>
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		internal Exception NestedException { get; }

		internal ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		internal ModuleLoadException(Exception innerException, Exception nestedException)
			: base("A nested exception occurred while undoing a failed load of the C++ module.\n", innerException)
		{
			NestedException = nestedException;
		}
	}
}

namespace CrtImplementationDetails.Progress
{
	internal enum State
	{
		NotStarted,
		Started,
		Completed
	}
}
