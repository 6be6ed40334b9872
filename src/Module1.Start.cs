using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

// The module's start-up and shutdown, as a C++/CLI module constructor and its CRT support do them.
internal static partial class Module1
{
	// Per-process initializers ran.
	internal static bool processInitialized;

	// Native initializers ran.
	internal static bool nativeInitialized;

	// Native initializers ran here, so the native runtime is shut down with them.
	internal static bool nativeInitializedFromConstructor;

	// The number of app domains that loaded the module.
	internal static int domainCount;

	// The process exit list: begin and end, both encoded, and its capacity in 4-byte slots.
	internal unsafe static void** __onexitbegin_m;

	internal unsafe static void** __onexitend_m;

	internal static uint __exit_list_size;

	internal static __enative_startup_state __native_startup_state;

	// Nothing loads this module through DllMain, so no reason is ever recorded.
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal unsafe static readonly IntPtr[] nativeInitializers = new IntPtr[1] { (IntPtr)(delegate*<void>)(&InitLogging) };

	internal unsafe static readonly IntPtr[] processInitializers = new IntPtr[1] { (IntPtr)(delegate*<void>)(&RegisterExit) };

	internal unsafe static readonly IntPtr[] domainInitializers = new IntPtr[8]
	{
		(IntPtr)(delegate*<void>)(&ResetExitRegistered),
		(IntPtr)(delegate*<void>)(&ResetExitSignaled),
		(IntPtr)(delegate*<void>)(&ResetCleanupDone),
		(IntPtr)(delegate*<void>)(&ResetInitState),
		(IntPtr)(delegate*<void>)(&ResetStartupState),
		(IntPtr)(delegate*<void>)(&ResetUnloadState),
		(IntPtr)(delegate*<void>)(&ResetShutdownState),
		(IntPtr)(delegate*<void>)(&RegisterDomainExit)
	};

	unsafe static Module1()
	{
		LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		try
		{
			Initialize(&languageSupport);
		}
		finally
		{
			DestroyLanguageSupport(&languageSupport);
		}
	}

	internal unsafe static void RunInitializationSteps(LanguageSupport* self)
	{
		InitializeDefaultAppDomain(self);
		SetSlotText((HandleSlot*)self, "The C++ module failed to load during appdomain initialization.\n");
		_initatexit_app_domain();
		_initterm_m(domainInitializers);
		InitializeUninitializer(self);
		exitRegistered = 1;
	}

	internal static void RunDefaultDomainInitializers()
	{
		if (!NeedsInitialization())
		{
			return;
		}
		if (HasNativeInitializers() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized)
		{
			__native_startup_state = __enative_startup_state.__initializing;
			_initterm_m(nativeInitializers);
			__native_startup_state = __enative_startup_state.__initialized;
			nativeInitialized = true;
			nativeInitializedFromConstructor = true;
		}
		if (HasProcessInitializers() && !processInitialized)
		{
			_initatexit_m();
			_initterm_m(processInitializers);
			processInitialized = true;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasProcessInitializers()
	{
		return processInitializers.Length != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasNativeInitializers()
	{
		return nativeInitializers.Length != 0;
	}

	internal unsafe static void _initterm_m(IntPtr[] initializers)
	{
		foreach (IntPtr entry in initializers)
		{
			((delegate*<void>)entry)();
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AtExitLockExists()
	{
		fixed (NativeHandle* handle = &nativeHandle)
		{
			return GetHandleValue(handle) != null;
		}
	}

	internal unsafe static void CreateAtExitLock()
	{
		fixed (NativeHandle* handle = &nativeHandle)
		{
			// Like the slots, the lock's GCHandle is kept as a 32-bit integer.
			*(int*)handle = (int)GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
		}
	}

	internal unsafe static int _atexit_m(delegate*<void> func)
	{
		return AppendExitEntry(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size, func);
	}

	internal unsafe static int _atexit_m_appdomain(delegate*<void> func)
	{
		return AppendExitEntry(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain, func);
	}

	/// <summary>
	/// Appends an entry under the at-exit lock. The capacity counts the table's 4-byte slots, and an
	/// entry takes the size of a pointer, so a full table doubles before the entry is stored.
	/// </summary>
	internal unsafe static int AppendExitEntry(ref void** begin, ref void** end, ref uint capacity, delegate*<void> func)
	{
		if (!AtExitLockExists() || begin == null)
		{
			return -1;
		}
		fixed (NativeHandle* handle = &nativeHandle)
		{
			lock (((GCHandle)GetHandleValue(handle)).Target)
			{
				void** first = (void**)_decode_pointer(begin);
				void** last = (void**)_decode_pointer(end);
				nint used = (nint)last - (nint)first;
				if (used + sizeof(void*) > capacity * 4)
				{
					first = (void**)Marshal.ReAllocHGlobal((IntPtr)first, (IntPtr)(capacity * 8)).ToPointer();
					last = (void**)((nint)first + used);
					capacity *= 2;
				}
				*last = func;
				begin = (void**)_encode_pointer(first);
				end = (void**)_encode_pointer(last + 1);
			}
		}
		return 0;
	}

	internal unsafe static void _exit_callback()
	{
		RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
	}

	internal unsafe static void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
	}

	/// <summary>
	/// Runs an exit list last-to-first and frees it. A list that was never allocated is skipped.
	/// </summary>
	internal unsafe static void RunExitList(ref void** begin, ref void** end, ref uint capacity)
	{
		if (begin == null)
		{
			return;
		}
		void** first = (void**)_decode_pointer(begin);
		void** last = (void**)_decode_pointer(end);
		begin = null;
		end = null;
		capacity = 0;
		while (last > first)
		{
			last--;
			((delegate*<void>)(*last))();
		}
		Marshal.FreeHGlobal((IntPtr)first);
	}

	internal unsafe static void ReleaseAtExitLock()
	{
		fixed (NativeHandle* handle = &nativeHandle)
		{
			ValueType lockHandle = GetHandleValue(handle);
			if (lockHandle != null)
			{
				((GCHandle)lockHandle).Free();
				*(int*)handle = 0;
			}
		}
	}

	internal static void MarkCleanupDone()
	{
		cleanupDone = true;
	}

	internal unsafe static void UninitializeLastDomain()
	{
		UninitializeDomain(null);
	}
}
