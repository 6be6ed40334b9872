// The native types that Module1.cs names, declared as a decompiler shows a C++/CLI assembly's
// native classes: opaque value types whose size is all the managed code relies on. The sizes
// follow the offsets that the code reads (32-bit layouts); a type that is only passed around
// by pointer has none.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// 28 bytes per value: AllocateValues asks for count * 28, and the tests step through a value
/// vector 28 bytes at a time, so slot 2 starts 56 bytes past the vector's begin.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct DisposableValue { }

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NarrowString { }

/// <summary>
/// A 4-byte integer at 0 is followed by a 28-byte DisposableValue at 4, which gives the 32 bytes;
/// the patch vector tests step by 32 and read each name at record + 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct PatchStruct { }

/// <summary>
/// The 16-byte vectors keep begin at 4, end at 8 and the end of capacity at 12, the offsets that
/// the report loops, Main and the tests read and write; a begin and an end three elements apart
/// give a count of 3.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct UIntVector { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct ValueVector { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct PatchVector { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct PatchInfoVector { }

/// <summary>
/// 8 bytes; the tests cast it to Sequence.const_iterator to compare two iterators with
/// IteratorsDiffer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ValueIterator { }

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct PatchEntry { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct NamedValue { }

/// <summary>
/// 4 bytes holding only a pointer to its Data_t, which the tests read at offset 0 of the _bstr_t.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct _bstr_t
{
	/// <summary>
	/// The BSTR pointer sits at 0 and the reference count at 8; a freshly copied string starts with
	/// a count of 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	[NativeCppClass]
	internal struct Data_t { }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct tagVARIANT { }

/// <summary>
/// The tests write a 16-bit type at 0 and a BSTR pointer at 8, and ClearVariant sets the type back
/// to 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _variant_t { }

/// <summary>
/// The open stream pointer is at 8 and the file name, a 28-byte DisposableValue, at 64, which ends
/// exactly at 92.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 92)]
[NativeCppClass]
internal struct CFileManager { }

/// <summary>
/// ConstructHTTPDownloader clears all 1616 bytes, and the handles at 8, 12 and 16 are the ones
/// CloseHandles closes and clears.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1616)]
[NativeCppClass]
internal struct CHTTPDownloader { }

/// <summary>
/// The tests check that each command copy keeps bytes 0 to 3 of the target at zero and copies every
/// other byte, so a 2104-byte CCheckUpdates copies 2100 bytes; the four command types below follow
/// the same pattern.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 2104)]
[NativeCppClass]
internal struct CCheckUpdates { }

[StructLayout(LayoutKind.Sequential, Size = 2096)]
[NativeCppClass]
internal struct CDownload { }

[StructLayout(LayoutKind.Sequential, Size = 1568)]
[NativeCppClass]
internal struct CImport { }

[StructLayout(LayoutKind.Sequential, Size = 1044)]
[NativeCppClass]
internal struct CInstall { }

[StructLayout(LayoutKind.Sequential, Size = 524)]
[NativeCppClass]
internal struct CUninstall { }

/// <summary>
/// Program.Patch allocates and clears all 7752 bytes before it writes the text fields, so the
/// fields it leaves unset read as zero-length text.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 7752)]
[NativeCppClass]
internal struct CPatchInfo { }

/// <summary>
/// Its product vector keeps begin, end and capacity end at 4, 8 and 12; the report loops walk from
/// begin to end one 4-byte pointer at a time.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CProductList { }

/// <summary>
/// The name starts at 4 and the vector of patch pointers at 692; that vector's 16 bytes end the
/// object at 708.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 708)]
[NativeCppClass]
internal struct CProduct { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct Sequence
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct iterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct const_iterator { }
}

[NativeCppClass]
internal struct PatchTreeBase
{
	[StructLayout(LayoutKind.Sequential, Size = 36)]
	[NativeCppClass]
	internal struct _Node { }
}

[NativeCppClass]
internal struct StringTreeBase
{
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	[NativeCppClass]
	internal struct _Node { }
}

[NativeCppClass]
internal struct CCryptography { }

[NativeCppClass]
internal struct CDownloadManager { }

[NativeCppClass]
internal struct CEmail { }

[NativeCppClass]
internal struct CEtpkiCrypt { }

[NativeCppClass]
internal struct CopyOnlyBlock { }

[NativeCppClass]
internal struct CopyOnlyRecord { }

[NativeCppClass]
internal struct CopyOnlyValue { }

[NativeCppClass]
internal struct CReportGenerator { }

[NativeCppClass]
internal struct PatchTree { }

[NativeCppClass]
internal struct PatchNodeAllocator { }

[NativeCppClass]
internal struct StringTree { }

[NativeCppClass]
internal struct StringNodeAllocator { }

[NativeCppClass]
internal struct HINSTANCE__ { }

[NativeCppClass]
internal struct HKEY__ { }

[NativeCppClass]
internal struct HRSRC__ { }

[NativeCppClass]
internal struct HWND__ { }

[NativeCppClass]
internal struct ICommandBase { }

[NativeCppClass]
internal struct IDownloader { }

[NativeCppClass]
internal struct IUnknown { }

[NativeCppClass]
internal struct tagMSG { }

[NativeCppClass]
internal struct tm { }

[NativeCppClass]
internal struct _CERT_CONTEXT { }

[NativeCppClass]
internal struct _CRYPT_VERIFY_MESSAGE_PARA { }

[NativeCppClass]
internal struct _EXCEPTION_POINTERS { }

[NativeCppClass]
internal struct _GUID { }

[NativeCppClass]
internal struct _iobuf { }

[NativeCppClass]
internal struct _RTL_CRITICAL_SECTION { }

[NativeCppClass]
internal struct _SECURITY_ATTRIBUTES { }

[NativeCppClass]
internal struct _stat64i32 { }

[NativeCppClass]
internal struct _s__ThrowInfo { }

[NativeCppClass]
internal struct _ULARGE_INTEGER { }

[NativeCppClass]
internal struct _wfinddata64i32_t { }

[NativeCppClass]
internal struct _WIN_CERTIFICATE { }

/// <summary>
/// Main passes REPORT_PATCHES to GenerateReport and then reads Patches.xml from the report folder.
/// </summary>
internal enum REPORT_TYPE
{
	REPORT_PRODUCTS,
	REPORT_PATCHES,
	REPORT_HISTORY
}

/// <summary>
/// RunDefaultDomainInitializers runs the native initializers only from __uninitialized. It holds
/// __initializing while they run and sets __initialized afterwards.
/// </summary>
internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}
