/*
 * Checks the module's global start and shutdown state through the statics and helpers of Module1:
 * what one load leaves behind, how the DllMain reason decides whether managed code may run, and
 * that an unload clears the state and a new Initialize call restores it. Every test reads and
 * writes shared statics, so each one puts back what it changes.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using CrtImplementationDetails;
using Xunit;

// The module's start and shutdown change global state, so they are tested in this one class.
public class ModuleStateTests
{
	private static unsafe int ExitEntries(void** begin, void** end)
	{
		// Decodes both ends of an exit list and divides the byte distance by the pointer size: on
		// a 64-bit process a distance of 8 bytes gives 1 entry.
		return (int)(((nint)Module1._decode_pointer(end) - (nint)Module1._decode_pointer(begin)) / sizeof(void*));
	}

	[Fact]
	public unsafe void LoadingInitializesTheModuleOnce()
	{
		Assert.Equal(1, Module1.domainCount);
		Assert.True(Module1.processInitialized);
		Assert.True(Module1.nativeInitialized);
		Assert.True(Module1.nativeInitializedFromConstructor);
		Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
		// After one load, each of the two exit lists holds exactly one registered entry.
		Assert.Equal(1, ExitEntries(Module1.__onexitbegin_m, Module1.__onexitend_m));
		Assert.Equal(1, ExitEntries(Module1.__onexitbegin_app_domain, Module1.__onexitend_app_domain));
		// Taking the address of a static field needs fixed, because the field lives in movable
		// managed storage.
		fixed (NativeHandle* handle = &Module1.nativeHandle)
		{
			Assert.NotNull(Module1.GetHandleValue(handle));
		}
		Assert.Equal(1, Module1.exitRegistered);
		Assert.False(Module1.NeedsInitialization());
		// No DllMain reason: managed code is safe. Reasons 0 and 1 refuse it unless the
		// alternate reason is recorded; any other reason allows it.
		Assert.True(Module1.IsSafeForManagedCode());
		try
		{
			Module1.__native_dllmain_reason = 1;
			Assert.False(Module1.IsSafeForManagedCode());
			Module1.__native_dllmain_reason = 0;
			Assert.False(Module1.IsSafeForManagedCode());
			// Any reason other than 0 and 1, such as 2, allows managed code.
			Module1.__native_dllmain_reason = 2;
			Assert.True(Module1.IsSafeForManagedCode());
			// Reason 1 is allowed again once the alternate reason is also 1.
			Module1.__native_dllmain_reason = 1;
			Module1.__native_vcclrit_reason = 1;
			Assert.True(Module1.IsSafeForManagedCode());
		}
		finally
		{
			// Runs even when an assertion fails, so later tests in the process do not inherit a
			// changed reason.
			Module1.__native_dllmain_reason = uint.MaxValue;
			Module1.__native_vcclrit_reason = uint.MaxValue;
		}
	}

	[Fact]
	public unsafe void UnloadingRunsTheExitListsOnceAndTheModuleLoadsAgain()
	{
		// Calls the unload handler directly to simulate the domain unloading.
		Module1.OnDomainUnload(null, EventArgs.Empty);
		Assert.Equal(0, Module1.domainCount);
		Assert.False(Module1.AtExitLockExists());
		Assert.True(Module1.cleanupDone);
		Assert.False(Module1.processInitialized);
		Assert.False(Module1.nativeInitialized);
		Assert.False(Module1.nativeInitializedFromConstructor);
		Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
		Assert.True(Module1.__onexitbegin_m == null && Module1.__onexitbegin_app_domain == null);
		Assert.True(Module1.NeedsInitialization());

		// With cleanupDone reset, a second unload leaves it false and the count at 0, so the exit
		// lists run only once.
		Module1.cleanupDone = false;
		Module1.OnDomainUnload(null, EventArgs.Empty);
		Assert.Equal(0, Module1.domainCount);
		Assert.False(Module1.cleanupDone);

		LanguageSupport languageSupport;
		// The LanguageSupport object is built on the stack and destroyed in finally, even if
		// Initialize throws.
		Module1.ConstructLanguageSupport(&languageSupport);
		try
		{
			Module1.Initialize(&languageSupport);
		}
		finally
		{
			Module1.DestroyLanguageSupport(&languageSupport);
		}
		// Initialize brings back the loaded state the other tests expect, with a fresh at-exit
		// lock.
		Assert.Equal(1, Module1.domainCount);
		Assert.True(Module1.processInitialized && Module1.nativeInitialized);
		Assert.Equal(0, Module1.exitSignaled);
		Assert.True(Module1.AtExitLockExists());
	}

	[Fact]
	public unsafe void ResolveMethodPointerGivesTheMethodsEntry()
	{
		MethodInfo method = typeof(Module1).GetMethod("InitLogging", BindingFlags.Static | BindingFlags.NonPublic);
		// The metadata token is passed as if it were a function pointer, and ResolveMethodPointer
		// must turn it into the entry point the runtime reports for that method.
		delegate*<void*> entry = Module1.ResolveMethodPointer((delegate*<void*>)(void*)method.MetadataToken);
		Assert.Equal(method.MethodHandle.GetFunctionPointer(), (IntPtr)entry);
	}
}
