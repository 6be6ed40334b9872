/*
 * Bridges managed code to a native library. It declares the entry points the rest of the program
 * calls into: C runtime, Win32 file, registry, event, crypto, certificate, COM and WinHTTP
 * functions, plus native string, stream and exception helpers. It also keeps the module's startup
 * and teardown bookkeeping. Startup goes through Initialize, which counts the domain, and teardown
 * through OnDomainUnload or Cleanup, which uncount it, run the exit callbacks, and uninitialize
 * once the count reaches zero. A GCHandle stored in the first four bytes of a LanguageSupport or
 * HandleSlot carries the current failure message between these steps. The remaining helpers hold
 * native pointers as 32-bit ints and read, copy and free native objects, vectors of 28-byte or
 * 32-byte elements and linked tree nodes by fixed byte offsets, so every offset and element size
 * must match the native layout exactly.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;
using CrtImplementationDetails.Progress;
using std;

internal static partial class Module1
{
	/// <summary>
	/// Set to 1 by the first OnDomainUnload call that passes its exitRegistered check, through
	/// Interlocked.Exchange. OnDomainUnload is attached to both DomainUnload and ProcessExit, and
	/// this flag lets its exit work run once. ResetExitSignaled puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitSignaled;

	/// <summary>
	/// Progress marker for shutdown; ResetShutdownState returns it to State.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static State shutdownState;

	/// <summary>
	/// Cleared by ResetCleanupDone.
	/// </summary>
	[FixedAddressValueType]
	internal static bool cleanupDone;

	[FixedAddressValueType]
	internal static State startupState;

	/// <summary>
	/// OnDomainUnload does nothing at all while this is 0, so this field gates every exit step that
	/// handler performs; ResetExitRegistered clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitRegistered;

	[FixedAddressValueType]
	internal static State initState;

	[FixedAddressValueType]
	internal static State unloadState;

	/// <summary>
	/// Number of entries the per-domain exit table can hold. _initatexit_app_domain sets it to 32,
	/// which matches 128 bytes of 4-byte slots.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static NativeHandle nativeHandle;

	/// <summary>
	/// Start of the per-domain exit table, stored already passed through _encode_pointer, so it has
	/// to go through _decode_pointer before it can be used as an address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void** __onexitbegin_app_domain;

	/// <summary>
	/// End of the same table. It is set equal to the start when the table is created, and begin
	/// equal to end is how an empty table looks.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void** __onexitend_app_domain;

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int errorNumber);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint milliseconds);

	/// <summary>
	/// Managed overload that wraps the failure in a ModuleLoadException carrying the given message
	/// and inner exception. Initialize throws through this overload, not through the native
	/// one-argument overload below.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static void ThrowModuleLoadException(string message, Exception innerException)
	{
		throw new ModuleLoadException(message, innerException);
	}

	/// <summary>
	/// Native overload taking only a message; the two-argument form above is handled in managed
	/// code, while this one goes to the library.
	/// </summary>
	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string message);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RaiseModuleLoadFailure();

	/// <summary>
	/// Cleanup calls this when teardown itself throws, so the caller sees both the original load
	/// failure and the teardown failure in one exception.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadException(innerException, nestedException);
	}

	/// <summary>
	/// The same handler is attached to two events, so it can be invoked twice in one domain;
	/// OnDomainUnload guards against running its work twice with exitSignaled.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static void RegisterModuleUninitializer(EventHandler handler)
	{
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	/// <summary>
	/// _encode_pointer and _decode_pointer form a pair: the exit-table pointers set up by
	/// _initatexit_m and _initatexit_app_domain are stored encoded and must be decoded with the
	/// matching call.
	/// </summary>
	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encode_pointer(void* pointer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _decode_pointer(void* pointer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encoded_null();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern NarrowString* ConstructNarrowString(NarrowString* target, NarrowString* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyNarrowString(NarrowString* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* NarrowStringCStr(NarrowString* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* ConstructValue(DisposableValue* target);

	/// <summary>
	/// Bound to the ConstructValueFromText entry point so that it can share the ConstructValue name
	/// with the default and copy overloads.
	/// </summary>
	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall, EntryPoint = "ConstructValueFromText")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* ConstructValue(DisposableValue* target, char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* ConstructValue(DisposableValue* target, DisposableValue* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyValue(DisposableValue* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* AssignValue(DisposableValue* target, DisposableValue* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* AppendValue(DisposableValue* target, char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* ValueCStr(DisposableValue* target);

	/// <summary>
	/// Native allocator. Memory from it is handed back with delete, as CreateDownloader and
	/// ConstructBstr do on their failure paths.
	/// </summary>
	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(uint size);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int DeleteFileW(char* fileName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcscat_s(char* destination, uint size, char* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* LockResource(void* resourceData);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int memcpy_s(void* destination, uint destinationSize, void* source, uint count);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int MoveFileW(char* existingFileName, char* newFileName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void delete(void* pointer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int _purecall();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern long _wtoi64(char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint GetLastError();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint GetPrivateProfileIntW(char* appName, char* keyName, int defaultValue, char* fileName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WritePrivateProfileStringW(char* appName, char* keyName, char* value, char* fileName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DeleteArray(void* pointer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CoInitialize(void* reserved);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _invalid_parameter_noinfo();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint SizeofResource(HINSTANCE__* module, HRSRC__* resourceInfo);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HINSTANCE__* LoadLibraryW(char* fileName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int LoadStringW(HINSTANCE__* instance, uint id, char* buffer, int bufferMax);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HINSTANCE__* GetModuleHandleW(char* moduleName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* malloc(uint size);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void free(void* pointer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void CoUninitialize();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* LoadResource(HINSTANCE__* module, HRSRC__* resourceInfo);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int FreeLibrary(HINSTANCE__* module);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HRSRC__* FindResourceW(HINSTANCE__* module, char* name, char* type);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* NewArray(uint size);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool ValuesEqual(DisposableValue* left, DisposableValue* right);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern exception* ConstructException(exception* target, exception* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyException(exception* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* ExceptionWhat(exception* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcsncpy_s(char* destination, uint size, char* source, uint count);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wcsicmp(char* left, char* right);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ImageGetCertificateHeader(void* fileHandle, uint certificateIndex, _WIN_CERTIFICATE* certificateHeader);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CryptHashData(uint hash, byte* data, uint dataLength, uint flags);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ImageEnumerateCertificates(void* fileHandle, ushort typeFilter, uint* certificateCount, uint* indices, uint indexCount);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CloseHandle(void* handle);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int CryptDestroyHash(uint hash);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcsncmp(char* left, char* right, uint count);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CryptCreateHash(uint provider, uint algorithm, uint key, uint flags, uint* hash);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _waccess(char* path, int mode);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateFileW(char* fileName, uint desiredAccess, uint shareMode, _SECURITY_ATTRIBUTES* securityAttributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CertFreeCertificateContext(_CERT_CONTEXT* context);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int CryptReleaseContext(uint provider, uint flags);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint CertGetNameStringW(_CERT_CONTEXT* context, uint type, uint flags, void* typePara, char* name, uint nameLength);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ImageGetCertificateData(void* fileHandle, uint certificateIndex, _WIN_CERTIFICATE* certificate, uint* requiredLength);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CryptAcquireContextW(uint* provider, char* container, char* providerName, uint providerType, uint flags);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CryptVerifyMessageSignature(_CRYPT_VERIFY_MESSAGE_PARA* verifyPara, uint signerIndex, byte* signedBlob, uint signedBlobLength, byte* decoded, uint* decodedLength, _CERT_CONTEXT** signerCertificate);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinVerifyTrust(HWND__* window, _GUID* actionId, void* data);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CryptGetHashParam(uint hash, uint parameter, byte* data, uint* dataLength, uint flags);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint NarrowLength(sbyte* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool EqualIntType(int* left, int* right);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool StreamGood(ios_base* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int StreamFlags(ios_base* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int StreamWidth(ios_base* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int StreamWidth(ios_base* stream, int width);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern basic_ostream* EndLine(basic_ostream* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void SetStreamState(basic_ios* stream, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern basic_streambuf* GetStreamBuffer(basic_ios* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern basic_ostream* WriteInt64(basic_ostream* stream, long value);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern basic_ostream* FlushStream(basic_ostream* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int PutChar(basic_streambuf* buffer, sbyte value);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void LockBuffer(basic_streambuf* buffer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte GetFillChar(basic_ios* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void UnlockBuffer(basic_streambuf* buffer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern basic_ostream* GetTiedStream(basic_ios* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void FinishOutput(basic_ostream* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int PutChars(basic_streambuf* buffer, sbyte* text, int count);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxDetectRethrow(void* exceptionPointers);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetDiskFreeSpaceExW(char* directoryName, _ULARGE_INTEGER* freeBytesAvailable, _ULARGE_INTEGER* totalBytes, _ULARGE_INTEGER* totalFreeBytes);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* exceptionObject, int result);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _itow_s(int value, char* buffer, uint size, int radix);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _wsplitpath(char* path, char* drive, char* directory, char* fileName, char* extension);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buildObject);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* wcsstr(char* text, char* pattern);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _ltow_s(int value, char* buffer, uint size, int radix);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool UncaughtException();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* SetValue(DisposableValue* target, DisposableValue* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* SetValue(DisposableValue* target, char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint ValueLength(DisposableValue* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcscpy_s(char* destination, uint size, char* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint GetPrivateProfileStringW(char* appName, char* keyName, char* defaultValue, char* returnedString, uint size, char* fileName);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetComputerNameW(char* buffer, uint* size);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern CEtpkiCrypt* ConstructCrypt(CEtpkiCrypt* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void ProcessCrypt(CEtpkiCrypt* target, sbyte* first, sbyte* second, sbyte* third);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* AssignValue(DisposableValue* target, char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CompareValue(DisposableValue* target, char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int fclose(_iobuf* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _i64tow_s(long value, char* buffer, uint size, int radix);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* _wsetlocale(int category, char* locale);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int fseek(_iobuf* stream, int offset, int origin);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern tm* _localtime64(long* time);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int _configthreadlocale(int type);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint fwrite(void* buffer, uint size, uint count, _iobuf* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ferror(_iobuf* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wctime64_s(char* buffer, uint size, long* time);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint wcsftime(char* buffer, uint size, char* format, tm* time);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint fread(void* buffer, uint size, uint count, _iobuf* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int _findclose(int handle);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wstat64i32(char* path, _stat64i32* buffer);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int fflush(_iobuf* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wfindfirst64i32(char* fileSpec, _wfinddata64i32_t* fileInfo);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int feof(_iobuf* stream);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wfopen_s(_iobuf** stream, char* fileName, char* mode);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint ValueSize(DisposableValue* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WaitForMultipleObjects(uint count, void** handles, int waitAll, uint milliseconds);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateEventW(_SECURITY_ATTRIBUTES* attributes, int manualReset, int initialState, char* name);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ResetEvent(void* eventHandle);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int TerminateThread(void* thread, uint exitCode);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int PeekMessageW(tagMSG* message, HWND__* window, uint filterMin, uint filterMax, uint removeMessage);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SHCreateDirectoryExW(HWND__* window, char* path, _SECURITY_ATTRIBUTES* attributes);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetEvent(void* eventHandle);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WaitForSingleObject(void* handle, uint milliseconds);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint wcsnlen(char* text, uint maxCount);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int PostThreadMessageW(uint threadId, uint message, uint wParam, int lParam);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wtoi(char* text);

	/// <summary>
	/// Bound to the ConstructNarrowStringFromText entry point so that it can share the
	/// ConstructNarrowString name with the copy overload.
	/// </summary>
	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall, EntryPoint = "ConstructNarrowStringFromText")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern NarrowString* ConstructNarrowString(NarrowString* target, sbyte* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* AppendChar(DisposableValue* target, [MarshalAs(UnmanagedType.U2)] char value);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* CharAt(DisposableValue* target, uint index);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint FindText(DisposableValue* target, char* text, uint offset);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint FindChar(DisposableValue* target, [MarshalAs(UnmanagedType.U2)] char value, uint offset);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* AssignRange(DisposableValue* target, DisposableValue* source, uint offset, uint count);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int RegCloseKey(HKEY__* key);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern long _time64(long* time);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int RegOpenKeyExW(HKEY__* key, char* subKey, uint options, uint desiredAccess, HKEY__** result);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* section);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int MultiByteToWideChar(uint codePage, uint flags, sbyte* multiByte, int multiByteLength, char* wideChar, int wideCharLength);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint GetModuleFileNameW(HINSTANCE__* module, char* fileName, uint size);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int IsDBCSLeadByte(byte value);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetLocaleInfoW(uint locale, uint type, char* data, int dataLength);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int RegQueryValueExW(HKEY__* key, char* valueName, uint* reserved, uint* type, byte* data, uint* dataLength);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern exception* ConstructException(exception* target, sbyte** message);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern exception* ConstructException(exception* target);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int memmove_s(void* destination, uint destinationSize, void* source, uint count);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern ushort GetSystemDefaultLangID();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern DisposableValue* AppendValue(DisposableValue* target, DisposableValue* source);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpQueryAuthSchemes(void* request, uint* supportedSchemes, uint* firstScheme, uint* authTarget);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpAddRequestHeaders(void* request, char* headers, uint headersLength, uint modifiers);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpSetCredentials(void* request, uint authTargets, uint authScheme, char* userName, char* password, void* authParams);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpReadData(void* request, void* buffer, uint bytesToRead, uint* bytesRead);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wtol(char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* _itow(int value, char* buffer, int radix);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* WinHttpOpenRequest(void* connect, char* verb, char* objectName, char* version, char* referrer, char** acceptTypes, uint flags);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* WinHttpOpen(char* agent, uint accessType, char* proxyName, char* proxyBypass, uint flags);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpQueryHeaders(void* request, uint infoLevel, char* name, void* buffer, uint* bufferLength, uint* index);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpCloseHandle(void* handle);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* WinHttpConnect(void* session, char* serverName, ushort serverPort, uint reserved);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpSendRequest(void* request, char* headers, uint headersLength, void* optional, uint optionalLength, uint totalLength, uint context);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpSetOption(void* handle, uint option, void* buffer, uint bufferLength);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WinHttpReceiveResponse(void* request, void* reserved);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void SwapValues(DisposableValue* left, DisposableValue* right);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void SysFreeString(char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint SysStringByteLen(char* text);

	/// <summary>
	/// Declared without DllImport. ConstructBstr calls it when the copied string or its data block
	/// cannot be allocated.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _com_issue_error(int result);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void VariantInit(tagVARIANT* variant);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* SysAllocStringByteLen(sbyte* text, uint length);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* GetProcessHeap();

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int HeapFree(void* heap, uint flags, void* memory);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int InterlockedDecrement(int* addend);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CoCreateInstance(_GUID* classId, IUnknown* outer, uint context, _GUID* interfaceId, void** result);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int VariantClear(tagVARIANT* variant);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* SysAllocString(char* text);

	[DllImport("native", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool IsEmpty(DisposableValue* target);

	/// <summary>
	/// Decides from the two recorded entry reasons whether managed code may run now. An unset
	/// DllMain reason (uint.MaxValue) gives true, and so does any set vcclrit reason. Otherwise the
	/// answer is false exactly when the DllMain reason is 1 or 0. Example: DllMain reason 2 with no
	/// vcclrit reason returns true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
	}

	/// <summary>
	/// Always returns 0.
	/// </summary>
	internal unsafe static int KeepCookieAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when an initializer set is present but has not run: process initializers while
	/// processInitialized is false, or native initializers while nativeInitialized is false and the
	/// native startup state is still __uninitialized. Native startup already past __uninitialized
	/// does not count.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (HasProcessInitializers() && !processInitialized) || (HasNativeInitializers() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	/// <summary>
	/// Plain store of 0. After it, OnDomainUnload skips all exit work until exitRegistered is set
	/// nonzero again.
	/// </summary>
	internal static void ResetExitRegistered()
	{
		exitRegistered = 0;
	}

	/// <summary>
	/// Re-arms OnDomainUnload: the next call whose exitRegistered check passes will win the
	/// Interlocked.Exchange again and run the exit steps.
	/// </summary>
	internal static void ResetExitSignaled()
	{
		exitSignaled = 0;
	}

	internal static void ResetCleanupDone()
	{
		cleanupDone = false;
	}

	/// <summary>
	/// Returns initState to State.NotStarted; the Reset methods for the startup, unload and
	/// shutdown states do the same for their own fields.
	/// </summary>
	internal static void ResetInitState()
	{
		initState = State.NotStarted;
	}

	internal static void ResetStartupState()
	{
		startupState = State.NotStarted;
	}

	internal static void ResetUnloadState()
	{
		unloadState = State.NotStarted;
	}

	internal static void ResetShutdownState()
	{
		shutdownState = State.NotStarted;
	}

	/// <summary>
	/// Stores this step's failure message before running the default-domain initializers. If
	/// RunDefaultDomainInitializers throws, any catch that reads the slot afterwards reports this
	/// step rather than the previous one.
	/// </summary>
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* self)
	{
		SetSlotText((HandleSlot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		RunDefaultDomainInitializers();
	}

	/// <summary>
	/// Same pattern: the message is set first, then OnDomainUnload is attached to both unload
	/// events. A failure during registration is reported with this step's text.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* self)
	{
		SetSlotText((HandleSlot*)self, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(OnDomainUnload);
	}

	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks and clears processInitialized. Native runtime teardown through
	/// _cexit happens only when nativeInitializedFromConstructor is set. In that case the startup
	/// state is put back to __uninitialized, so NeedsInitialization can report true again.
	/// nativeInitialized is cleared in both cases. Always returns 0.
	/// </summary>
	internal unsafe static int UninitializeDomain(void* cookie)
	{
		_exit_callback();
		processInitialized = false;
		if (nativeInitializedFromConstructor)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeInitializedFromConstructor = false;
		}
		nativeInitialized = false;
		return 0;
	}

	/// <summary>
	/// Exit work runs only when exitRegistered is nonzero and this call is the first to swap
	/// exitSignaled from 0 to 1. It then decrements domainCount and runs the app exit callbacks.
	/// Only the call that brings the count to 0 goes on to UninitializeLastDomain. Example: a count
	/// of 1 becomes 0, so both steps run; a count of 2 becomes 1, and only the callbacks run.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		if (exitRegistered != 0 && Interlocked.Exchange(ref exitSignaled, 1) == 0)
		{
			// The decrement is done before the callbacks, but its result is only acted on
			// afterwards, so the callbacks always run before the last-domain uninitialization.
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			_app_exit_callback();
			if (lastDomain)
			{
				UninitializeLastDomain();
			}
		}
	}

	/// <summary>
	/// Undoes the domainCount increment made by Initialize and runs the same exit sequence as
	/// OnDomainUnload, without the exitRegistered and exitSignaled checks. Any exception during
	/// this teardown is rethrown as a ModuleLoadException that carries both the original failure
	/// (innerException, which may be null) and the new one. The parameterless catch covers throws
	/// that are not Exception objects and passes a null nested exception.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Cleanup(LanguageSupport* self, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				UninitializeLastDomain();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Runs module startup inside constrained regions. The domain count is raised inside the
	/// finally of an empty try, which a thread abort cannot interrupt, and counted records that the
	/// increment happened. On failure, Cleanup runs only if counted is true, so the count is never
	/// decremented without a matching increment. Whatever fails, the caller receives a
	/// ModuleLoadException whose message is the text last stored in the slot.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(LanguageSupport* self)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Default message. Later steps such as InitializeDefaultAppDomain and
			// InitializeUninitializer overwrite it with their own text before doing their work.
			SetSlotText((HandleSlot*)self, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref domainCount);
				counted = true;
			}
			RunInitializationSteps(self);
		}
		catch (Exception fault)
		{
			if (counted)
			{
				Cleanup(self, fault);
			}
			// The slot text is read after Cleanup has run; Cleanup does not touch the slot, so the
			// message still names the step that failed.
			ThrowModuleLoadException(GetSlotText((HandleSlot*)self), fault);
		}
		catch
		{
			if (counted)
			{
				Cleanup(self, null);
			}
			ThrowModuleLoadException(GetSlotText((HandleSlot*)self), null);
		}
	}

	/// <summary>
	/// Allocates the GCHandle that the failure-message calls rely on. It has to run before
	/// SetSlotText or GetSlotText is used on the same object, and DestroyLanguageSupport releases
	/// it.
	/// </summary>
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* self)
	{
		AllocateSlot((HandleSlot*)self);
		return self;
	}

	internal unsafe static void DestroyLanguageSupport(LanguageSupport* self)
	{
		FreeSlot((HandleSlot*)self);
	}

	/// <summary>
	/// Creates a normal GCHandle with no target and stores its value, cast to int, in the first
	/// four bytes of the slot. That int is the only record of the handle, so the handle is freed
	/// only through FreeSlot.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static HandleSlot* AllocateSlot(HandleSlot* self)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)handle.ToPointer();
		return self;
	}

	/// <summary>
	/// Rebuilds the GCHandle from the stored int, frees it and zeroes the slot, so the slot no
	/// longer refers to any handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeSlot(HandleSlot* self)
	{
		IntPtr handle = new IntPtr(*(int*)self);
		GCHandle gCHandle = (GCHandle)handle;
		gCHandle.Free();
		*(int*)self = 0;
	}

	/// <summary>
	/// Replaces the handle's target in place. The handle and the stored int stay the same, and a
	/// previously stored text is simply no longer referenced.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static HandleSlot* SetSlotText(HandleSlot* self, string text)
	{
		IntPtr handle = new IntPtr(*(int*)self);
		GCHandle gCHandle = (GCHandle)handle;
		gCHandle.Target = text;
		return self;
	}

	/// <summary>
	/// Returns the current target cast to string; it is null if no text has been set since
	/// AllocateSlot.
	/// </summary>
	internal unsafe static string GetSlotText(HandleSlot* self)
	{
		IntPtr handle = new IntPtr(*(int*)self);
		GCHandle gCHandle = (GCHandle)handle;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Registers ReleaseAtExitLock in the per-domain exit list through _atexit_m_appdomain, so that
	/// it is called when that list runs.
	/// </summary>
	internal unsafe static void RegisterDomainExit()
	{
		_atexit_m_appdomain((delegate*<void>)(&ReleaseAtExitLock));
	}

	/// <summary>
	/// Creates the at-exit lock on first use, then checks again. It returns false if
	/// CreateAtExitLock did not leave a lock in place.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureInitialized()
	{
		if (!AtExitLockExists())
		{
			CreateAtExitLock();
		}
		return AtExitLockExists();
	}

	/// <summary>
	/// Sets up the module exit table. 128 bytes from AllocHGlobal give room for 32 four-byte
	/// pointers, which is why __exit_list_size is 32. The start pointer is stored encoded, and end
	/// is set equal to it, meaning no entries yet. Returns 1 on success; returns 0 when the lock is
	/// missing, and in that case nothing is allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (EnsureInitialized() == true)
		{
			IntPtr table = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (void**)_encode_pointer((void*)table);
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup for the per-domain table, but it returns 1 even when the lock is missing, in
	/// which case the table fields are left as they were.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (EnsureInitialized() == true)
		{
			IntPtr table = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (void**)_encode_pointer((void*)table);
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32;
		}
		return 1;
	}

	/// <summary>
	/// Reads the first four bytes as an unsigned handle value. 0 gives null; anything else is
	/// turned back into a GCHandle and returned boxed as a ValueType.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetHandleValue(NativeHandle* self)
	{
		uint handleValue = (uint)(*(int*)self);
		if (handleValue != 0)
		{
			IntPtr handle = new IntPtr((long)handleValue);
			return (ValueType)GCHandle.FromIntPtr(handle);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the incoming pointer value as a metadata method token of the module that defines
	/// ThisModule. It resolves that token through the module handle and returns the method's native
	/// entry point. A token from another module will not resolve here.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Returns DeleteFileW's result unchanged: nonzero on success, 0 on failure.
	/// </summary>
	internal unsafe static int DeleteFile(char* lpFileName)
	{
		return DeleteFileW(lpFileName);
	}

	/// <summary>
	/// The what() text of a logic_error is the NarrowString stored 12 bytes into the object; the
	/// returned pointer belongs to that string.
	/// </summary>
	internal unsafe static sbyte* LogicErrorWhat(logic_error* self)
	{
		return NarrowStringCStr((NarrowString*)((nint)self + 12));
	}

	/// <summary>
	/// Returns the target with nothing copied from source; AssignCommand, AssignDownloadManager and
	/// AssignCryptography below behave the same way.
	/// </summary>
	internal unsafe static IDownloader* AssignDownloader(IDownloader* self, IDownloader* source)
	{
		return self;
	}

	/// <summary>
	/// Like every CPatchInfo getter here, this reads at a fixed byte offset, so the numbers must
	/// stay in step with the native layout; the status is the int at 7676.
	/// </summary>
	internal unsafe static int GetPatchStatus(CPatchInfo* self)
	{
		return *(int*)((nint)self + 7676);
	}

	/// <summary>
	/// Returns a pointer into the object, not a copy. The text lives at 220 and the version starts
	/// at 320, leaving 100 bytes: at most 50 UTF-16 characters, including the terminator.
	/// </summary>
	internal unsafe static char* GetPatchId(CPatchInfo* self)
	{
		return (char*)((nint)self + 220);
	}

	/// <summary>
	/// Text at 2868; the hash starts at 3068, so at most 100 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchUrl(CPatchInfo* self)
	{
		return (char*)((nint)self + 2868);
	}

	/// <summary>
	/// Text at 1348; the target path starts at 1868, 520 bytes later, so at most 260 characters
	/// fit.
	/// </summary>
	internal unsafe static char* GetPatchFileName(CPatchInfo* self)
	{
		return (char*)((nint)self + 1348);
	}

	internal unsafe static ICommandBase* AssignCommand(ICommandBase* self, ICommandBase* source)
	{
		return self;
	}

	internal unsafe static CDownloadManager* AssignDownloadManager(CDownloadManager* self, CDownloadManager* source)
	{
		return self;
	}

	internal unsafe static CCryptography* AssignCryptography(CCryptography* self, CCryptography* source)
	{
		return self;
	}

	/// <summary>
	/// Member-wise copy into an existing object: the four ints at 4 to 16, four 260-character
	/// arrays and the int at 2100. The first four bytes of self are not written.
	/// </summary>
	internal unsafe static CCheckUpdates* CopyCheckUpdates(CCheckUpdates* self, CCheckUpdates* source)
	{
		*(int*)((nint)self + 4) = *(int*)((nint)source + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)source + 8);
		*(int*)((nint)self + 12) = *(int*)((nint)source + 12);
		*(int*)((nint)self + 16) = *(int*)((nint)source + 16);
		// distance lets each loop read the source twin of the destination slot: for a destination
		// address d, the source is d + distance.
		nint distance = (nint)source - (nint)self;
		ushort* first = (ushort*)((nint)self + 20);
		// 260 UTF-16 units of 2 bytes each are 520 bytes. That is why the arrays start at 20, 540,
		// 1060 and 1580, and why the final int sits at 1580 + 520 = 2100. The whole array is
		// copied, including anything past the terminator.
		uint firstRemaining = 260u;
		do
		{
			*first = *(ushort*)(distance + (nint)first);
			first++;
			firstRemaining--;
		}
		while (firstRemaining > 0);
		ushort* second = (ushort*)((nint)self + 540);
		uint secondRemaining = 260u;
		do
		{
			*second = *(ushort*)((nint)second + distance);
			second++;
			secondRemaining--;
		}
		while (secondRemaining > 0);
		ushort* third = (ushort*)((nint)self + 1060);
		uint thirdRemaining = 260u;
		do
		{
			*third = *(ushort*)((nint)third + distance);
			third++;
			thirdRemaining--;
		}
		while (thirdRemaining > 0);
		ushort* fourth = (ushort*)((nint)self + 1580);
		uint fourthRemaining = 260u;
		do
		{
			*fourth = *(ushort*)((nint)fourth + distance);
			fourth++;
			fourthRemaining--;
		}
		while (fourthRemaining > 0);
		*(int*)((nint)self + 2100) = *(int*)((nint)source + 2100);
		return self;
	}

	/// <summary>
	/// Constant type code 101. The sibling classes return 102 to 105 and 115 from their own type
	/// methods.
	/// </summary>
	internal unsafe static uint GetCheckUpdatesType(CCheckUpdates* self)
	{
		return 101u;
	}

	/// <summary>
	/// Zeroes both words of the iterator, the container pointer at 0 and the position at 4, so the
	/// iterator belongs to no container.
	/// </summary>
	internal unsafe static Sequence.iterator* ResetIterator(Sequence.iterator* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Text at 320; the description starts at 840, so at most 260 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchVersion(CPatchInfo* self)
	{
		return (char*)((nint)self + 320);
	}

	/// <summary>
	/// Text at 840; the patch type int sits at 940, so at most 50 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchDescription(CPatchInfo* self)
	{
		return (char*)((nint)self + 840);
	}

	/// <summary>
	/// Text at 3068; the signature starts at 3568, so at most 250 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchHash(CPatchInfo* self)
	{
		return (char*)((nint)self + 3068);
	}

	/// <summary>
	/// Text at 948; the language starts at 1048, so at most 50 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchProduct(CPatchInfo* self)
	{
		return (char*)((nint)self + 948);
	}

	/// <summary>
	/// Text at 2368; the URL starts at 2868, so at most 250 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchLocalPath(CPatchInfo* self)
	{
		return (char*)((nint)self + 2368);
	}

	/// <summary>
	/// Text at 1868; the local path starts at 2368, so at most 250 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchTargetPath(CPatchInfo* self)
	{
		return (char*)((nint)self + 1868);
	}

	/// <summary>
	/// The size is a signed 32-bit int at 7664, so it cannot express sizes above 2147483647.
	/// </summary>
	internal unsafe static int GetPatchSize(CPatchInfo* self)
	{
		return *(int*)((nint)self + 7664);
	}

	/// <summary>
	/// Text at 1048; the file name starts at 1348, so at most 150 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchLanguage(CPatchInfo* self)
	{
		return (char*)((nint)self + 1048);
	}

	/// <summary>
	/// Text at 7688, after the status int at 7676.
	/// </summary>
	internal unsafe static char* GetPatchDate(CPatchInfo* self)
	{
		return (char*)((nint)self + 7688);
	}

	/// <summary>
	/// Text at 3568; the size int is at 7664, 4096 bytes later, so at most 2048 characters fit.
	/// </summary>
	internal unsafe static char* GetPatchSignature(CPatchInfo* self)
	{
		return (char*)((nint)self + 3568);
	}

	/// <summary>
	/// Same member-wise pattern as CopyCheckUpdates: one int at 4, four 260-character arrays at 8,
	/// 528, 1048 and 1568, then two ints at 2088 and 2092. 2088 is 1568 + 520.
	/// </summary>
	internal unsafe static CDownload* CopyDownload(CDownload* self, CDownload* source)
	{
		*(int*)((nint)self + 4) = *(int*)((nint)source + 4);
		nint distance = (nint)source - (nint)self;
		ushort* first = (ushort*)((nint)self + 8);
		uint firstRemaining = 260u;
		do
		{
			*first = *(ushort*)(distance + (nint)first);
			first++;
			firstRemaining--;
		}
		while (firstRemaining > 0);
		ushort* second = (ushort*)((nint)self + 528);
		uint secondRemaining = 260u;
		do
		{
			*second = *(ushort*)((nint)second + distance);
			second++;
			secondRemaining--;
		}
		while (secondRemaining > 0);
		ushort* third = (ushort*)((nint)self + 1048);
		uint thirdRemaining = 260u;
		do
		{
			*third = *(ushort*)((nint)third + distance);
			third++;
			thirdRemaining--;
		}
		while (thirdRemaining > 0);
		ushort* fourth = (ushort*)((nint)self + 1568);
		uint fourthRemaining = 260u;
		do
		{
			*fourth = *(ushort*)((nint)fourth + distance);
			fourth++;
			fourthRemaining--;
		}
		while (fourthRemaining > 0);
		*(int*)((nint)self + 2088) = *(int*)((nint)source + 2088);
		*(int*)((nint)self + 2092) = *(int*)((nint)source + 2092);
		return self;
	}

	/// <summary>
	/// Constant type code 102.
	/// </summary>
	internal unsafe static uint GetDownloadType(CDownload* self)
	{
		return 102u;
	}

	/// <summary>
	/// Both iterators must belong to the same non-null container, the first word. Otherwise
	/// _invalid_parameter_noinfo is called before the positions are compared, and if that call
	/// returns, the comparison still runs. The result is true when the positions at offset 4
	/// differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorsDiffer(Sequence.const_iterator* self, Sequence.const_iterator* _Right)
	{
		uint container = (uint)(*(int*)self);
		if (container == 0 || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((nint)self + 4) != *(int*)((nint)_Right + 4);
	}

	internal unsafe static IDownloader* CreateDownloader(CDownloadManager* self, int iDownloaderType)
	{
		if (iDownloaderType != 500)
		{
			return null;
		}
		CHTTPDownloader* memory = (CHTTPDownloader*)@new(1616u);
		// constructed stays false only if ConstructHTTPDownloader throws. The finally then hands
		// the raw memory to delete before the exception reaches the caller.
		bool constructed = false;
		CHTTPDownloader* downloader;
		try
		{
			if (memory != null)
			{
				downloader = ConstructHTTPDownloader(memory);
			}
			else
			{
				// If @new returned null, the result is null too, with no exception.
				downloader = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)memory);
			}
		}
		return (IDownloader*)downloader;
	}

	/// <summary>
	/// Constant type code 105.
	/// </summary>
	internal unsafe static uint GetEmailType(CEmail* self)
	{
		return 105u;
	}

	internal unsafe static void CloseFile(CFileManager* self)
	{
		// The stream pointer at offset 8 is cleared after fclose whether or not it succeeds: a
		// failed close still releases the stream, so a later OpenFile reopens the file.
		uint stream = (uint)(*(int*)((nint)self + 8));
		if (stream != 0)
		{
			// Flushes buffered output before closing the stream.
			fflush((_iobuf*)stream);
			fclose((_iobuf*)(*(int*)((nint)self + 8)));
			*(int*)((nint)self + 8) = 0;
		}
	}

	/// <summary>
	/// Opens the file named by the DisposableValue at offset 64, but only when no stream is held at
	/// offset 8. Returns 108 if a stream was already open or the open succeeded, and 109 if
	/// _wfopen_s left the stream null. An already-open stream is kept even when mode differs from
	/// the one it was opened with.
	/// </summary>
	internal unsafe static int OpenFile(CFileManager* self, char* mode)
	{
		_iobuf** stream = (_iobuf**)((nint)self + 8);
		if (*(int*)stream == 0)
		{
			_wfopen_s(stream, ValueCStr((DisposableValue*)((nint)self + 64)), mode);
			if (*(int*)stream == 0)
			{
				return 109;
			}
		}
		return 108;
	}

	/// <summary>
	/// Seeks from the start of the file (origin 0 is SEEK_SET) to the offset read through the
	/// pointer, and returns fseek's result: 0 on success. A stream must already be open at offset
	/// 8.
	/// </summary>
	internal unsafe static int SeekFile(CFileManager* self, uint* in_dwOffsetToSeek)
	{
		return fseek((_iobuf*)(*(int*)((nint)self + 8)), *(int*)in_dwOffsetToSeek, 0);
	}

	/// <summary>
	/// Reads up to in_SizeToRead bytes into the buffer and stores the count read. It returns 110
	/// when the full amount was read, 111 when fewer bytes were read because end of file was
	/// reached, and 112 on a stream error or a short read without end of file. Example: asking for
	/// 100 bytes with 40 left stores 40 and returns 111.
	/// </summary>
	internal unsafe static int ReadFile(CFileManager* self, byte* out_pBuffer, long in_SizeToRead, long* out_BytesRead)
	{
		*(ulong*)out_BytesRead = fread((void*)out_pBuffer, 1u, (uint)in_SizeToRead, (_iobuf*)(*(int*)((nint)self + 8)));
		if (ferror((_iobuf*)(*(int*)((nint)self + 8))) == 0)
		{
			long bytesRead = *out_BytesRead;
			if (bytesRead < in_SizeToRead)
			{
				int result = ((feof((_iobuf*)(*(int*)((nint)self + 8))) == 0) ? 112 : 111);
				return result;
			}
			if (bytesRead == in_SizeToRead)
			{
				return 110;
			}
		}
		return 112;
	}

	/// <summary>
	/// Adds MarkCleanupDone to the module exit list through _atexit_m, so that it is called when
	/// that list runs.
	/// </summary>
	internal unsafe static void RegisterExit()
	{
		_atexit_m((delegate*<void>)(&MarkCleanupDone));
	}

	/// <summary>
	/// Appends a single backslash only when TrimTailBackSlash returns 0. Returns 1 if it appended
	/// and 0 if not.
	/// </summary>
	internal unsafe static int AppendBackSlash(DisposableValue* sPath)
	{
		if (TrimTailBackSlash(sPath) == 0)
		{
			AppendChar(sPath, '\\');
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Frees the first iSize entries with free and sets each to null, so the array itself can be
	/// reused. Entries must come from malloc; null entries are fine because free ignores null. With
	/// iSize of 0 or less, nothing is touched.
	/// </summary>
	internal unsafe static void FreeSplitsOutput(char** out_szOutPut, int iSize)
	{
		int index = 0;
		if (0 < iSize)
		{
			do
			{
				free((void*)(*(int*)(index * 4 + (nint)out_szOutPut)));
				*(int*)(index * 4 + (nint)out_szOutPut) = 0;
				index++;
			}
			while (index < iSize);
		}
	}

	internal static void InitLogging()
	{
	}

	/// <summary>
	/// Element count from the first pointer (offset 4) and last pointer (offset 8), divided by 4; a
	/// null first means an empty vector. Example: first 0x1000 and last 0x100C give 12 bytes, so
	/// the count is 3.
	/// </summary>
	internal unsafe static uint GetCount(UIntVector* self)
	{
		uint first = (uint)(*(int*)((nint)self + 4));
		int result = ((first == 0) ? 0 : ((*(int*)((nint)self + 8) - (int)first) >> 2));
		return (uint)result;
	}

	/// <summary>
	/// Writes *_Val into _Count consecutive slots starting at _Ptr and returns the slot just past
	/// the last one. A _Count of 0 writes nothing and returns _Ptr.
	/// </summary>
	internal unsafe static uint* FillValues(UIntVector* self, uint* _Ptr, uint _Count, uint* _Val)
	{
		uint* current = _Ptr;
		for (uint remaining = _Count; remaining > 0; remaining--)
		{
			*current = *_Val;
			current++;
		}
		return (uint*)((int)(_Count << 2) + (nint)_Ptr);
	}

	/// <summary>
	/// count is not used; the block is released with a single delete.
	/// </summary>
	internal unsafe static void DeallocateValues(CopyOnlyValue* self, uint* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Copies [_First, _Last) to _Ptr with memmove_s, which allows the two ranges to overlap, and
	/// returns the end of the destination. Example: 3 values copied to 0x2000 return 0x200C.
	/// </summary>
	internal unsafe static uint* CopyValues(UIntVector* self, uint* _First, uint* _Last, uint* _Ptr)
	{
		uint count = (uint)(int)(((nint)_Last - (nint)_First) >> 2);
		int byteCount = (int)count * 4;
		nint result = byteCount + (nint)_Ptr;
		if (count > 0)
		{
			memmove_s((void*)_Ptr, (uint)byteCount, (void*)_First, (uint)byteCount);
		}
		return (uint*)result;
	}

	/// <summary>
	/// _Dest is the end of the destination. The range is placed so that it ends there, and its
	/// start is returned. Example: 2 values with _Dest 0x2010 land at 0x2008 to 0x2010, and 0x2008
	/// is returned.
	/// </summary>
	internal unsafe static uint* CopyValuesBackward(uint* _First, uint* _Last, uint* _Dest)
	{
		int count = (int)(((nint)_Last - (nint)_First) >> 2);
		int byteCount = count * 4;
		uint* start = (uint*)((nint)_Dest - byteCount);
		if (count > 0)
		{
			memmove_s((void*)start, (uint)byteCount, (void*)_First, (uint)byteCount);
		}
		return start;
	}

	/// <summary>
	/// Returns 0 without touching the handle; ConfigureHandle and QueryHandle below do the same.
	/// </summary>
	internal unsafe static int CloseRequestHandle(CHTTPDownloader* self, void** in_hResourceHandle)
	{
		return 0;
	}

	/// <summary>
	/// Returns the fixed code 19; GetSecureProtocolCode returns 23. Neither reads any state.
	/// </summary>
	internal unsafe static int GetProtocolCode(CHTTPDownloader* self)
	{
		return 19;
	}

	internal unsafe static int GetSecureProtocolCode(CHTTPDownloader* self)
	{
		return 23;
	}

	internal unsafe static void ReleaseOpenHandle(CHTTPDownloader* self, void** in_OpenHandle)
	{
	}

	internal unsafe static int ConfigureHandle(CHTTPDownloader* self, void** in_Handle)
	{
		return 0;
	}

	internal unsafe static int QueryHandle(CHTTPDownloader* self, void** in_Handle)
	{
		return 0;
	}

	/// <summary>
	/// Always returns 10, whatever the handle.
	/// </summary>
	internal unsafe static int GetResourceStatus(CHTTPDownloader* self, void* in_hResourceHandle)
	{
		return 10;
	}

	/// <summary>
	/// Closes the three WinHTTP handles held at offsets 8, 12 and 16, zeroing each one after
	/// closing it, so a second call finds all three at 0 and closes nothing.
	/// </summary>
	internal unsafe static void CloseHandles(CHTTPDownloader* self)
	{
		uint session = (uint)(*(int*)((nint)self + 8));
		if (session != 0)
		{
			WinHttpCloseHandle((void*)session);
			*(int*)((nint)self + 8) = 0;
		}
		uint connection = (uint)(*(int*)((nint)self + 12));
		if (connection != 0)
		{
			WinHttpCloseHandle((void*)connection);
			*(int*)((nint)self + 12) = 0;
		}
		uint request = (uint)(*(int*)((nint)self + 16));
		if (request != 0)
		{
			WinHttpCloseHandle((void*)request);
			*(int*)((nint)self + 16) = 0;
		}
	}

	/// <summary>
	/// Copies three 260-character arrays at 4, 524 and 1044, then the int at 1564 (1044 + 520). The
	/// first four bytes of self are left as they were.
	/// </summary>
	internal unsafe static CImport* CopyImport(CImport* self, CImport* source)
	{
		ushort* first = (ushort*)((nint)self + 4);
		nint distance = (nint)source - (nint)self;
		uint firstRemaining = 260u;
		do
		{
			*first = *(ushort*)(distance + (nint)first);
			first++;
			firstRemaining--;
		}
		while (firstRemaining > 0);
		ushort* second = (ushort*)((nint)self + 524);
		uint secondRemaining = 260u;
		do
		{
			*second = *(ushort*)((nint)second + distance);
			second++;
			secondRemaining--;
		}
		while (secondRemaining > 0);
		ushort* third = (ushort*)((nint)self + 1044);
		uint thirdRemaining = 260u;
		do
		{
			*third = *(ushort*)((nint)third + distance);
			third++;
			thirdRemaining--;
		}
		while (thirdRemaining > 0);
		*(int*)((nint)self + 1564) = *(int*)((nint)source + 1564);
		return self;
	}

	/// <summary>
	/// Constant type code 115.
	/// </summary>
	internal unsafe static uint GetImportType(CImport* self)
	{
		return 115u;
	}

	/// <summary>
	/// Does nothing. The construct-at helpers call it when construction fails, so the storage they
	/// were given is not freed.
	/// </summary>
	internal unsafe static void delete(void* pointer, void* place)
	{
	}

	/// <summary>
	/// Copies only the two 260-character arrays at 4 and 524.
	/// </summary>
	internal unsafe static CInstall* CopyInstall(CInstall* self, CInstall* source)
	{
		ushort* first = (ushort*)((nint)self + 4);
		nint distance = (nint)source - (nint)self;
		uint firstRemaining = 260u;
		do
		{
			*first = *(ushort*)(distance + (nint)first);
			first++;
			firstRemaining--;
		}
		while (firstRemaining > 0);
		ushort* second = (ushort*)((nint)self + 524);
		uint secondRemaining = 260u;
		do
		{
			*second = *(ushort*)((nint)second + distance);
			second++;
			secondRemaining--;
		}
		while (secondRemaining > 0);
		return self;
	}

	/// <summary>
	/// The PatchEntry's ValueVector starts 4 bytes into the entry; TidyValues destroys its elements
	/// and frees their storage.
	/// </summary>
	internal unsafe static void DestroyPatchEntry(PatchEntry* self)
	{
		TidyValues((ValueVector*)((nint)self + 4));
	}

	/// <summary>
	/// Only the DisposableValue at offset 4 is destroyed; the int at offset 0 needs no teardown.
	/// </summary>
	internal unsafe static void DestroyPatchStruct(PatchStruct* self)
	{
		DestroyValue((DisposableValue*)((nint)self + 4));
	}

	/// <summary>
	/// Constant type code 103.
	/// </summary>
	internal unsafe static uint GetInstallType(CInstall* self)
	{
		return 103u;
	}

	internal unsafe static void DestroyValueVector(ValueVector* self)
	{
		TidyValues(self);
	}

	/// <summary>
	/// Same pattern as GetCount, with 28-byte elements: 84 bytes between first and last means 3
	/// values.
	/// </summary>
	internal unsafe static uint GetValueVectorCount(ValueVector* self)
	{
		uint first = (uint)(*(int*)((nint)self + 4));
		int result = ((first == 0) ? 0 : ((*(int*)((nint)self + 8) - (int)first) / 28));
		return (uint)result;
	}

	internal unsafe static void DestroyPatchVector(PatchVector* self)
	{
		TidyPatches(self);
	}

	/// <summary>
	/// Elements are 32 bytes, hence the shift by 5: 96 bytes between first and last means 3
	/// patches.
	/// </summary>
	internal unsafe static uint GetPatchVectorCount(PatchVector* self)
	{
		uint first = (uint)(*(int*)((nint)self + 4));
		int result = ((first == 0) ? 0 : ((*(int*)((nint)self + 8) - (int)first) >> 5));
		return (uint)result;
	}

	/// <summary>
	/// Patch tree node layout: left link at 0, parent at 4, right at 8, the stored PatchEntry from
	/// 12, a colour byte at 32, and at 33 the byte that EraseTree treats as the end marker.
	/// </summary>
	internal unsafe static PatchTreeBase._Node** LeftNode(PatchTreeBase._Node* _Pnode)
	{
		return (PatchTreeBase._Node**)_Pnode;
	}

	internal unsafe static PatchTreeBase._Node** RightNode(PatchTreeBase._Node* _Pnode)
	{
		return (PatchTreeBase._Node**)((nint)_Pnode + 8);
	}

	/// <summary>
	/// The tree keeps its head node pointer at offset 4, and the root is the head's parent link, 4
	/// bytes into the head.
	/// </summary>
	internal unsafe static PatchTreeBase._Node** RootNode(PatchTree* self)
	{
		return (PatchTreeBase._Node**)(*(int*)((nint)self + 4) + 4);
	}

	/// <summary>
	/// Builds an iterator of (owner vector, position) that points at the first element. The result
	/// is cleared first. The check calls _invalid_parameter_noinfo if first lies beyond last; if
	/// that call returns, the iterator is filled in as normal.
	/// </summary>
	internal unsafe static ValueIterator* BeginValues(ValueVector* self, ValueIterator* result)
	{
		DisposableValue* first = (DisposableValue*)(*(int*)((nint)self + 4));
		*(int*)result = 0;
		if ((nuint)(nint)first > (uint)(*(int*)((nint)self + 8)))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)result = (int)self;
		*(int*)((nint)result + 4) = (int)first;
		return result;
	}

	/// <summary>
	/// Same as BeginValues, but positioned at last, one past the final element.
	/// </summary>
	internal unsafe static ValueIterator* EndValues(ValueVector* self, ValueIterator* result)
	{
		DisposableValue* last = (DisposableValue*)(*(int*)((nint)self + 8));
		*(int*)result = 0;
		if ((uint)(*(int*)((nint)self + 4)) > (nuint)(nint)last)
		{
			_invalid_parameter_noinfo();
		}
		*(int*)result = (int)self;
		*(int*)((nint)result + 4) = (int)last;
		return result;
	}

	/// <summary>
	/// Clears the three pointers, then allocates room for _Capacity 28-byte values. first and last
	/// are set to the start, and end to start + _Capacity * 28. A capacity of zero returns false
	/// and leaves the vector empty. Example: a capacity of 3 gives end = start + 84.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BuyValues(ValueVector* self, uint _Capacity)
	{
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		*(int*)((nint)self + 12) = 0;
		if (_Capacity == 0)
		{
			return false;
		}
		// 153391689 * 28 = 4294967292, the largest multiple of 28 that fits in 32 bits, so any
		// larger capacity would overflow the byte count.
		if (153391689 < _Capacity)
		{
			ThrowVectorTooLong();
		}
		DisposableValue* storage = AllocateValues((CopyOnlyBlock*)self, _Capacity);
		*(int*)((nint)self + 4) = (int)storage;
		*(int*)((nint)self + 8) = (int)storage;
		*(int*)((nint)self + 12) = (int)((int)_Capacity * 28 + (nint)storage);
		return true;
	}

	/// <summary>
	/// Destroys each value from first to last, frees the block, then zeroes all three pointers.
	/// When first is already 0, only the zeroing happens, so repeated calls do nothing more.
	/// </summary>
	internal unsafe static void TidyValues(ValueVector* self)
	{
		uint first = (uint)(*(int*)((nint)self + 4));
		if (first != 0)
		{
			DisposableValue* last = (DisposableValue*)(*(int*)((nint)self + 8));
			for (DisposableValue* current = (DisposableValue*)first; (nint)current != (nint)last; current = (DisposableValue*)((nint)current + 28))
			{
				DestroyValue(current);
			}
			delete((void*)(*(int*)((nint)self + 4)));
		}
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		*(int*)((nint)self + 12) = 0;
	}

	/// <summary>
	/// Same as TidyValues for 32-byte PatchStruct elements, destroying only each element's
	/// DisposableValue at offset 4.
	/// </summary>
	internal unsafe static void TidyPatches(PatchVector* self)
	{
		uint first = (uint)(*(int*)((nint)self + 4));
		if (first != 0)
		{
			PatchStruct* last = (PatchStruct*)(*(int*)((nint)self + 8));
			for (PatchStruct* current = (PatchStruct*)first; (nint)current != (nint)last; current = (PatchStruct*)((nint)current + 32))
			{
				DestroyValue((DisposableValue*)((nint)current + 4));
			}
			delete((void*)(*(int*)((nint)self + 4)));
		}
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		*(int*)((nint)self + 12) = 0;
	}

	/// <summary>
	/// count is not used; one delete frees the block.
	/// </summary>
	internal unsafe static void DeallocateValueBlock(CopyOnlyBlock* self, DisposableValue* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static sbyte* NodeColor(PatchTreeBase._Node* _Pnode)
	{
		return (sbyte*)((nint)_Pnode + 32);
	}

	internal unsafe static PatchTreeBase._Node** ParentNode(PatchTreeBase._Node* _Pnode)
	{
		return (PatchTreeBase._Node**)((nint)_Pnode + 4);
	}

	/// <summary>
	/// count is not used; the node is freed with one delete, after DestroyNodeValue has torn down
	/// its contents.
	/// </summary>
	internal unsafe static void DeallocateNode(PatchNodeAllocator* self, PatchTreeBase._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Destroys the values in place but neither frees their storage nor moves the vector's last
	/// pointer; the caller updates those.
	/// </summary>
	internal unsafe static void DestroyValueRange(ValueVector* self, DisposableValue* _First, DisposableValue* _Last)
	{
		for (DisposableValue* current = _First; (nint)current != (nint)_Last; current = (DisposableValue*)((nint)current + 28))
		{
			DestroyValue(current);
		}
	}

	/// <summary>
	/// Same as DestroyValueRange for 32-byte PatchStruct elements, destroying only the value at
	/// offset 4 of each.
	/// </summary>
	internal unsafe static void DestroyPatchRange(PatchVector* self, PatchStruct* _First, PatchStruct* _Last)
	{
		for (PatchStruct* current = _First; (nint)current != (nint)_Last; current = (PatchStruct*)((nint)current + 32))
		{
			DestroyValue((DisposableValue*)((nint)current + 4));
		}
	}

	internal unsafe static void DeallocatePatches(CopyOnlyRecord* self, PatchStruct* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Frees a subtree. It recurses only into right children and follows left children in the loop,
	/// so recursion depth grows only along right-hand chains. Each visited node has its
	/// PatchEntry's ValueVector (node + 16) torn down the way TidyValues does, and is then deleted.
	/// The walk stops at a node whose byte at 33 is nonzero, and that node is not freed here.
	/// </summary>
	internal unsafe static void EraseTree(PatchTree* self, PatchTreeBase._Node* _Rootnode)
	{
		PatchTreeBase._Node* next = _Rootnode;
		if (*(sbyte*)((nint)_Rootnode + 33) == 0)
		{
			do
			{
				EraseTree(self, (PatchTreeBase._Node*)(*(int*)((nint)next + 8)));
				// The left link is read here because the node it comes from is deleted further
				// down in the same pass.
				next = (PatchTreeBase._Node*)(*(int*)next);
				PatchEntry* entry = (PatchEntry*)((nint)_Rootnode + 12);
				ValueVector* values = (ValueVector*)((nint)entry + 4);
				uint first = (uint)(*(int*)((nint)values + 4));
				if (first != 0)
				{
					DisposableValue* last = (DisposableValue*)(*(int*)((nint)values + 8));
					for (DisposableValue* current = (DisposableValue*)first; (nint)current != (nint)last; current = (DisposableValue*)((nint)current + 28))
					{
						DestroyValue(current);
					}
					delete((void*)(*(int*)((nint)values + 4)));
				}
				*(int*)((nint)values + 4) = 0;
				*(int*)((nint)values + 8) = 0;
				*(int*)((nint)values + 12) = 0;
				delete((void*)_Rootnode);
				_Rootnode = next;
			}
			while (*(sbyte*)((nint)next + 33) == 0);
		}
	}

	/// <summary>
	/// Tears down the entry's vector but leaves the node memory for DeallocateNode.
	/// </summary>
	internal unsafe static void DestroyNodeValue(PatchNodeAllocator* self, PatchTreeBase._Node* _Ptr)
	{
		PatchEntry* entry = (PatchEntry*)((nint)_Ptr + 12);
		TidyValues((ValueVector*)((nint)entry + 4));
	}

	/// <summary>
	/// Moves [_First, _Last) so that it ends at _Dest by swapping each value with its destination
	/// slot. It walks from the back, so a destination that overlaps the source on the right is
	/// handled. The source slots end up holding the former destination contents. Example: values at
	/// 100 and 128 (last 156) with _Dest 184 give offset 28; 128 swaps with 156, then 100 with 128,
	/// and 128 is returned.
	/// </summary>
	internal unsafe static DisposableValue* MoveValuesBackward(DisposableValue* _First, DisposableValue* _Last, DisposableValue* _Dest)
	{
		DisposableValue* result = (DisposableValue*)((nint)_Dest - ((nint)_Last - (nint)_First) / 28 * 28);
		DisposableValue* current = _Last;
		if ((nint)_First != (nint)_Last)
		{
			int offset = (int)((nint)_Dest - (nint)_Last);
			do
			{
				current = (DisposableValue*)((nint)current - 28);
				SwapValues((DisposableValue*)(offset + (nint)current), current);
			}
			while ((nint)current != (nint)_First);
		}
		return result;
	}

	/// <summary>
	/// Same backward walk for 32-byte PatchStruct values, but copying. The int at 0 is stored
	/// directly, and the DisposableValue at 4 is assigned over the destination's existing value,
	/// which therefore has to be constructed already.
	/// </summary>
	internal unsafe static PatchStruct* CopyPatchesBackward(PatchStruct* _First, PatchStruct* _Last, PatchStruct* _Dest)
	{
		PatchStruct* result = (PatchStruct*)((nint)_Dest - (((nint)_Last - (nint)_First) >> 5) * 32);
		PatchStruct* current = _Last;
		if ((nint)_First != (nint)_Last)
		{
			int offset = (int)((nint)_Dest - (nint)_Last);
			do
			{
				current = (PatchStruct*)((nint)current - 32);
				*(int*)(offset + (nint)current) = *(int*)current;
				PatchStruct* name = (PatchStruct*)((nint)current + 4);
				AssignValue((DisposableValue*)(offset + (nint)name), (DisposableValue*)name);
			}
			while ((nint)current != (nint)_First);
		}
		return result;
	}

	/// <summary>
	/// Copy-constructs a value in caller-provided storage; a null _Ptr does nothing. If
	/// ConstructValue throws, constructed stays false and the two-argument delete is called, which
	/// frees nothing.
	/// </summary>
	internal unsafe static void ConstructValueAt(CopyOnlyBlock* self, DisposableValue* _Ptr, DisposableValue* _Val)
	{
		DisposableValue* target = _Ptr;
		void* place = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr == null)
			{
				constructed = true;
				return;
			}
			ConstructValue(_Ptr, _Val);
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(target, place);
			}
		}
	}

	/// <summary>
	/// Same as ConstructValueAt for a PatchStruct: it copies the int at 0, then copy-constructs the
	/// value at 4.
	/// </summary>
	internal unsafe static void ConstructPatchAt(CopyOnlyRecord* self, PatchStruct* _Ptr, PatchStruct* _Val)
	{
		PatchStruct* target = _Ptr;
		void* place = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr == null)
			{
				constructed = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			ConstructValue((DisposableValue*)((nint)_Ptr + 4), (DisposableValue*)((nint)_Val + 4));
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(target, place);
			}
		}
	}

	/// <summary>
	/// Destroys the value at offset 4; the storage itself stays allocated.
	/// </summary>
	internal unsafe static void DestroyPatchAt(CopyOnlyRecord* self, PatchStruct* _Ptr)
	{
		DestroyValue((DisposableValue*)((nint)_Ptr + 4));
	}

	/// <summary>
	/// Builds the 12-byte shared data block behind a _bstr_t: the wide string at 0, a narrow-copy
	/// pointer at 4 that starts null, and a reference count at 8 that starts at 1. With fCopy and a
	/// non-null string, the text is duplicated byte for byte using SysStringByteLen, so embedded
	/// nulls are kept. Otherwise the block takes the given BSTR as it is. A failed copy and a
	/// failed block allocation both end in _com_issue_error with the same code.
	/// </summary>
	internal unsafe static _bstr_t* ConstructBstr(_bstr_t* self, char* bstr, [MarshalAs(UnmanagedType.U1)] bool fCopy)
	{
		_bstr_t.Data_t* data = (_bstr_t.Data_t*)@new(12u);
		bool constructed = false;
		try
		{
			if (data != null)
			{
				*(int*)((nint)data + 4) = 0;
				*(int*)((nint)data + 8) = 1;
				if (fCopy && bstr != null)
				{
					char* copy = SysAllocStringByteLen((sbyte*)bstr, SysStringByteLen(bstr));
					*(int*)data = (int)copy;
					if (copy == null)
					{
						_com_issue_error(-2147024882);
					}
				}
				else
				{
					*(int*)data = (int)bstr;
				}
			}
			else
			{
				data = null;
			}
			constructed = true;
		}
		finally
		{
			// If anything in the try throws after the block was allocated, the block is deleted
			// before the exception leaves.
			if (!constructed)
			{
				delete(data);
			}
		}
		*(int*)self = (int)data;
		// self is written before this check, so it already holds null when _com_issue_error is
		// reached.
		if (data == null)
		{
			_com_issue_error(-2147024882);
		}
		return self;
	}

	/// <summary>
	/// Drops this object's reference and clears its pointer. The shared data is freed only when
	/// ReleaseBstrData brings the count to 0.
	/// </summary>
	internal unsafe static void FreeBstr(_bstr_t* self)
	{
		uint data = (uint)(*(int*)self);
		if (data != 0)
		{
			ReleaseBstrData((_bstr_t.Data_t*)data);
			*(int*)self = 0;
		}
	}

	/// <summary>
	/// Atomically decrements the count at offset 8. On reaching 0 it frees the wide string with
	/// SysFreeString, the narrow copy with delete, and then the block itself. Returns the new
	/// count, so 0 tells the caller the block is gone. Example: with two holders the count is 2,
	/// and the first release returns 1 and frees nothing.
	/// </summary>
	internal unsafe static uint ReleaseBstrData(_bstr_t.Data_t* self)
	{
		uint references = (uint)InterlockedDecrement((int*)((nint)self + 8));
		if (references == 0 && self != null)
		{
			uint text = (uint)(*(int*)self);
			if (text != 0)
			{
				SysFreeString((char*)text);
			}
			uint narrowText = (uint)(*(int*)((nint)self + 4));
			if (narrowText != 0)
			{
				delete((void*)narrowText);
			}
			delete(self);
		}
		return references;
	}

	internal unsafe static void ClearVariant(_variant_t* self)
	{
		VariantClear((tagVARIANT*)self);
	}

	/// <summary>
	/// Returns the target unchanged; ConstructReportGenerator and DestroyReportGenerator below
	/// likewise do no work.
	/// </summary>
	internal unsafe static CReportGenerator* AssignReportGenerator(CReportGenerator* self, CReportGenerator* source)
	{
		return self;
	}

	internal unsafe static CReportGenerator* ConstructReportGenerator(CReportGenerator* self)
	{
		return self;
	}

	internal unsafe static void DestroyReportGenerator(CReportGenerator* self)
	{
	}

	/// <summary>
	/// Dispatches on reportType to the products, patches or history generator; any other value
	/// generates nothing. Returns 1 in every case, so the result does not show whether a report was
	/// produced.
	/// </summary>
	internal unsafe static int GenerateReport(CReportGenerator* self, CProductList* productList, REPORT_TYPE reportType)
	{
		switch (reportType)
		{
		case REPORT_TYPE.REPORT_PRODUCTS:
			GenerateProductsReport(self, productList);
			break;
		case REPORT_TYPE.REPORT_PATCHES:
			GeneratePatchesReport(self, productList);
			break;
		case REPORT_TYPE.REPORT_HISTORY:
			GenerateHistoryReport(self, productList);
			break;
		}
		return 1;
	}

	/// <summary>
	/// The base path is written by GetAPMPath straight into the caller's buffer; no buffer size is
	/// passed along.
	/// </summary>
	internal unsafe static void GetReportXmlBasePath(CReportGenerator* self, char* out_szReportXmlBasePath)
	{
		GetAPMPath(out_szReportXmlBasePath);
	}

	/// <summary>
	/// Copies the single 260-character array at offset 4; the first four bytes of self are left as
	/// they were.
	/// </summary>
	internal unsafe static CUninstall* CopyUninstall(CUninstall* self, CUninstall* source)
	{
		ushort* first = (ushort*)((nint)self + 4);
		nint distance = (nint)source - (nint)self;
		uint remaining = 260u;
		do
		{
			*first = *(ushort*)(distance + (nint)first);
			first++;
			remaining--;
		}
		while (remaining > 0);
		return self;
	}

	/// <summary>
	/// Constant type code 104.
	/// </summary>
	internal unsafe static uint GetUninstallType(CUninstall* self)
	{
		return 104u;
	}

	/// <summary>
	/// The product's list of patch infos is embedded 692 bytes into the object; the returned
	/// pointer aliases it rather than copying it.
	/// </summary>
	internal unsafe static PatchInfoVector* GetProductItems(CProduct* self)
	{
		return (PatchInfoVector*)((nint)self + 692);
	}

	/// <summary>
	/// A NamedValue begins with its DisposableValue, so destroying it means destroying that value.
	/// </summary>
	internal unsafe static void DestroyNamedValue(NamedValue* self)
	{
		DestroyValue((DisposableValue*)self);
	}

	/// <summary>
	/// The patch type is the int at 940, directly after the space for the 50-character description.
	/// </summary>
	internal unsafe static int GetPatchType(CPatchInfo* self)
	{
		return *(int*)((nint)self + 940);
	}

	/// <summary>
	/// String tree nodes use the same links as patch tree nodes (left 0, parent 4, right 8, value
	/// from 12) but are larger: colour at 44 and the end-marker byte at 45.
	/// </summary>
	internal unsafe static sbyte* StringNodeColor(StringTreeBase._Node* _Pnode)
	{
		return (sbyte*)((nint)_Pnode + 44);
	}

	internal unsafe static StringTreeBase._Node** StringLeftNode(StringTreeBase._Node* _Pnode)
	{
		return (StringTreeBase._Node**)_Pnode;
	}

	internal unsafe static StringTreeBase._Node** StringParentNode(StringTreeBase._Node* _Pnode)
	{
		return (StringTreeBase._Node**)((nint)_Pnode + 4);
	}

	internal unsafe static StringTreeBase._Node** StringRightNode(StringTreeBase._Node* _Pnode)
	{
		return (StringTreeBase._Node**)((nint)_Pnode + 8);
	}

	/// <summary>
	/// As with RootNode: the head pointer is at offset 4, and the root is read through the head's
	/// parent link.
	/// </summary>
	internal unsafe static StringTreeBase._Node** StringRootNode(StringTree* self)
	{
		return (StringTreeBase._Node**)(*(int*)((nint)self + 4) + 4);
	}

	/// <summary>
	/// count is not used; the node is freed with one delete.
	/// </summary>
	internal unsafe static void DeallocateStringNode(StringNodeAllocator* self, StringTreeBase._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Destroys the node's NamedValue but not the node itself; DeallocateStringNode frees that
	/// memory.
	/// </summary>
	internal unsafe static void DestroyStringNodeValue(StringNodeAllocator* self, StringTreeBase._Node* _Ptr)
	{
		NamedValue* value = (NamedValue*)((nint)_Ptr + 12);
		DestroyValue((DisposableValue*)value);
	}

	/// <summary>
	/// Same right-recursive, left-iterative teardown as EraseTree. It destroys each node's
	/// NamedValue, deletes the node, and stops at any node whose byte at 45 is nonzero.
	/// </summary>
	internal unsafe static void EraseStringTree(StringTree* self, StringTreeBase._Node* _Rootnode)
	{
		StringTreeBase._Node* next = _Rootnode;
		if (*(sbyte*)((nint)_Rootnode + 45) == 0)
		{
			do
			{
				EraseStringTree(self, (StringTreeBase._Node*)(*(int*)((nint)next + 8)));
				// The left link is read here because the node it comes from is deleted later in
				// the same pass.
				next = (StringTreeBase._Node*)(*(int*)next);
				NamedValue* value = (NamedValue*)((nint)_Rootnode + 12);
				DestroyValue((DisposableValue*)value);
				delete((void*)_Rootnode);
				_Rootnode = next;
			}
			while (*(sbyte*)((nint)next + 45) == 0);
		}
	}
}
