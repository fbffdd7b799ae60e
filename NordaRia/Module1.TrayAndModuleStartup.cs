/*
 * Keeps managed objects reachable from native memory by storing a GCHandle value as a 64-bit
 * integer in the first eight bytes of a native slot. Matching Init, Get and Release helpers
 * allocate, read and free these handles for tray items, bubble windows and error-message strings.
 * Module start-up sets an error message before each stage and increments the shared count dwh. On
 * failure, Cleanup undoes that increment before ModuleLoadException is thrown with the last
 * message, and unload paths call gel only when dwh reaches zero. A reference-counted lock object,
 * created on first use, gates allocation of the exit-callback lists.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;
using NordaRia.Windows;

internal partial class Module1
{
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ReleaseTrayItemRoot(amr* root)
	{
		// The slot holds a handle made by an InitTrayItemRoot overload; after Free the slot is
		// zeroed so it no longer carries the released handle value.
		IntPtr value = new IntPtr(*(long*)root);
		GCHandle gchandle = (GCHandle)value;
		gchandle.Free();
		*(long*)root = 0L;
		return;
	}

	[SpecialName]
	internal unsafe static amr* InitTrayItemRoot(amr* root, amr* source)
	{
		// Copying allocates a second handle to the same target, so root and source each own a
		// separate handle and each must be released on its own.
		IntPtr value = new IntPtr(*(long*)source);
		*(long*)root = ((IntPtr)GCHandle.Alloc(((GCHandle)value).Target)).ToInt64();
		return root;
	}

	internal unsafe static amr* InitTrayItemRoot(amr* root, TrayItem item)
	{
		// The handle keeps the TrayItem reachable from native code until ReleaseTrayItemRoot frees
		// it.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(item);
		*(long*)root = intPtr.ToInt64();
		return root;
	}

	[SpecialName]
	internal unsafe static ams* InitBubbleWindowRoot(ams* root, ams* source)
	{
		// Same copy rule as InitTrayItemRoot: root receives its own new handle to the source's
		// target.
		IntPtr value = new IntPtr(*(long*)source);
		*(long*)root = ((IntPtr)GCHandle.Alloc(((GCHandle)value).Target)).ToInt64();
		return root;
	}

	internal unsafe static void* DeleteBubbleWindowRef(TrayItemBubbleWindowRef* windowRef, uint flags)
	{
		// The handle is released on every call; bit 1 of flags only decides whether the 8-byte
		// block is deleted too. For example flags 1 frees both, while flags 0 or 2 frees only the
		// handle, and the pointer is returned either way.
		Module1.ReleaseBubbleWindowRoot((ams*)windowRef);
		if ((flags & 1u) != 0u)
		{
			Module1.delete((void*)windowRef, 8UL);
		}
		return (void*)windowRef;
	}

	internal unsafe static void* DeleteBubbleWindowControl(GcTrayItemBubbleWindowControl* control, uint flags)
	{
		// Same flag rule as DeleteBubbleWindowRef, with gsk run first and a 64-byte block deleted
		// when bit 1 is set.
		Module1.gsk(control);
		if ((flags & 1u) != 0u)
		{
			Module1.delete((void*)control, 64UL);
		}
		return (void*)control;
	}

	internal unsafe static void DestroyBubbleWindowRef(TrayItemBubbleWindowRef* windowRef)
	{
		// Releases the handle but leaves the 8-byte block allocated.
		Module1.ReleaseBubbleWindowRoot((ams*)windowRef);
	}

	internal unsafe static void OnBubbleWindowClosed(void* pData, int exitCode)
	{
		// A null pData skips notification; otherwise exitCode is cast directly to
		// TrayItemBubbleWindowCloseReason for FireClosed.
		if (pData != null)
		{
			Module1.GetBubbleWindow((ams*)pData).FireClosed(new TrayItemBubbleWindowClosedEventArgs((TrayItemBubbleWindowCloseReason)exitCode));
		}
	}

	[SecuritySafeCritical]
	internal unsafe static TrayItemBubbleWindow GetBubbleWindow(ams* root)
	{
		IntPtr value = new IntPtr(*(long*)root);
		// The cast needs the handle target to be a TrayItemBubbleWindow, as stored by the
		// InitBubbleWindowRoot overloads.
		return (TrayItemBubbleWindow)((GCHandle)value).Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void ReleaseBubbleWindowRoot(ams* root)
	{
		IntPtr value = new IntPtr(*(long*)root);
		GCHandle gchandle = (GCHandle)value;
		gchandle.Free();
		*(long*)root = 0L;
	}

	internal unsafe static ams* InitBubbleWindowRoot(ams* root, TrayItemBubbleWindow window)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(window);
		*(long*)root = intPtr.ToInt64();
		return root;
	}

	/// <summary>
	/// The icon type lives as an int in the control's first four bytes, the same offset GetIconType
	/// reads.
	/// </summary>
	internal unsafe static void SetIconType(GcTrayItemBubbleWindowControl* control, int nIconType)
	{
		*(int*)control = nIconType;
	}

	internal unsafe static int GetIconType(GcTrayItemBubbleWindowControl* control)
	{
		return *(int*)control;
	}

	internal unsafe static long SendMessage(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
	{
		return Module1.SendMessageW(hWnd, Msg, wParam, lParam);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		Module1.__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// True only when __scrt_native_dllmain_reason is greater than 1.
		return Module1.__scrt_native_dllmain_reason > 1U;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[SecuritySafeCritical]
	internal static bool NeedsInitialization()
	{
		// Initialization is needed if gdq holds and dwg is clear, or if gdr holds, dwm is clear
		// and native startup is uninitialized; ExitCallback clears dwg and dwm, so this can become
		// true again.
		return (Module1.gdq() && !Module1.dwg) || (Module1.gdr() && !Module1.dwm && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsModuleInitialized()
	{
		return Module1.dwe;
	}

	internal static void ResetEnteredFlag()
	{
		Module1.dwi = 0;
	}

	internal static void ResetUninitializedFlag()
	{
		Module1.dvz = 0;
	}

	internal static void ResetInitializedFlag()
	{
		Module1.dwk = false;
	}

	internal static void ResetNativeProgress()
	{
		Module1.dwl = Progress.NotStarted;
	}

	internal static void ResetProcessProgress()
	{
		Module1.dwb = Progress.NotStarted;
	}

	internal static void ResetAppDomainProgress()
	{
		Module1.dwn = Progress.NotStarted;
	}

	internal static void ResetVtableProgress()
	{
		Module1.dwd = Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* support)
	{
		// The message is set before gdu runs so that, if gdu throws, the catch in
		// InitializeLanguageSupport reports this stage through GetErrorMessage.
		Module1.SetErrorMessage((amz*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.gdu();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeUninitializer(LanguageSupport* support)
	{
		Module1.SetErrorMessage((amz*)support, "The C++ module failed to load during registration for the unload events.\n");
		// DomainUnload then runs on unload, decrementing dwh and running the app exit callbacks.
		Module1.RegisterModuleUninitializer(new EventHandler(Module1.DomainUnload));
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		Module1._app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int ExitCallback(void* cookie)
	{
		// _cexit and the startup-state reset happen only while dwj is set, and dwj is cleared
		// afterward, so a second call skips them.
		Module1._exit_callback();
		Module1.dwg = false;
		if (Module1.dwj)
		{
			Module1._cexit();
			Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			Module1.dwj = false;
		}
		Module1.dwm = false;
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object sender, EventArgs e)
	{
		// dwi must be nonzero, and Interlocked.Exchange lets only the first caller that finds dvz
		// at 0 proceed; later calls see 1 and do nothing until ResetUninitializedFlag restores 0.
		if (Module1.dwi != 0 && Interlocked.Exchange(ref Module1.dvz, 1) == 0)
		{
			// dwh drops before the exit callbacks, and only the caller that reaches zero runs gel:
			// with dwh at 2, this call leaves 1 and skips gel.
			bool lastReference = Interlocked.Decrement(ref Module1.dwh) == 0;
			Module1.RunAppExitCallback();
			if (lastReference)
			{
				Module1.gel();
			}
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Undoes the increment made in InitializeLanguageSupport the same way DomainUnload
			// does.
			bool lastReference = Interlocked.Decrement(ref Module1.dwh) == 0;
			Module1.RunAppExitCallback();
			if (lastReference)
			{
				Module1.gel();
			}
		}
		catch (Exception ex)
		{
			// A failure during cleanup is thrown with the original failure as the inner exception
			// and this one as the nested exception.
			Module1.ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			// Throws of non-Exception objects land here and are reported with a null nested
			// exception.
			Module1.ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* support)
	{
		// The handle starts with a null target; it must exist before SetErrorMessage or
		// GetErrorMessage and is freed by DestroyLanguageSupport.
		Module1.AllocErrorMessageHandle((amz*)support);
		return support;
	}

	[SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(LanguageSupport* support)
	{
		Module1.FreeErrorMessageHandle((amz*)support);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void InitializeLanguageSupport(LanguageSupport* support)
	{
		// Records whether dwh was raised, so a failure before the increment does not reach Cleanup
		// and lower a count it never raised.
		bool incremented = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			Module1.SetErrorMessage((amz*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment and the flag sit in the finally block of a constrained region, so
				// they happen together and a thread abort cannot fall between them.
				Interlocked.Increment(ref Module1.dwh);
				incremented = true;
			}
			Module1.gei(support);
		}
		catch (Exception ex)
		{
			if (incremented)
			{
				Module1.Cleanup(support, ex);
			}
			// The message reported is whichever text was last set through SetErrorMessage,
			// starting with the generic one set above.
			Module1.ThrowModuleLoadException(Module1.GetErrorMessage((amz*)support), ex);
		}
		catch
		{
			if (incremented)
			{
				Module1.Cleanup(support, null);
			}
			Module1.ThrowModuleLoadException(Module1.GetErrorMessage((amz*)support), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetErrorMessage(amz* message)
	{
		IntPtr value = new IntPtr(*(long*)message);
		// A handle fresh from AllocErrorMessageHandle yields null here.
		return (string)((GCHandle)value).Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static amz* SetErrorMessage(amz* message, string t)
	{
		IntPtr value = new IntPtr(*(long*)message);
		GCHandle gchandle = (GCHandle)value;
		// Changes the target of the existing handle, so the slot value stays the same and no new
		// handle is allocated.
		gchandle.Target = t;
		return message;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeErrorMessageHandle(amz* message)
	{
		IntPtr value = new IntPtr(*(long*)message);
		GCHandle gchandle = (GCHandle)value;
		gchandle.Free();
		*(long*)message = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static amz* AllocErrorMessageHandle(amz* message)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)message = intPtr.ToInt64();
		return message;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		// A zero __lock_handle means no stored handle, and null is returned instead of a boxed
		// GCHandle.
		if (Module1.__lock_handle != 0L)
		{
			long value = Module1.__lock_handle;
			return (ValueType)GCHandle.FromIntPtr(new IntPtr((void*)value));
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		// __lock_handle is cleared before gey receives the new object.
		Module1.__lock_handle = 0L;
		Module1.gey(value);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		// The lock counts as created whenever gez returns a non-null object; TryEnterLock,
		// TryExitLock and InitializeLock all depend on this test.
		return Module1.gez() != null;
	}

	/// <summary>
	/// The first reference creates the lock object and resets the count. For example, two calls
	/// leave __lock_ref_count at 2, and gfa runs only on the second RemoveLockRef.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockRef()
	{
		if (!Module1.IsLockCreated())
		{
			Module1.SetLockObject(new object());
			Module1.__lock_ref_count = 0;
		}
		Module1.__lock_ref_count++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RemoveLockRef()
	{
		// gfa runs only when this decrement lands exactly on zero; with the count at 1, this call
		// triggers it.
		Module1.__lock_ref_count--;
		if (Module1.__lock_ref_count == 0)
		{
			Module1.gfa();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// Monitor.Enter gets whatever gez returns, so the lock must exist first; TryEnterLock
		// checks that before entering.
		Monitor.Enter(Module1.gez());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(Module1.gez());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool result = false;
		// With no lock this returns false without entering.
		if (Module1.IsLockCreated())
		{
			Module1.EnterLock();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (Module1.IsLockCreated())
		{
			Module1.ExitLock();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		// Adding a reference creates the lock on first use; the return value reports whether it
		// now exists.
		Module1.AddLockRef();
		return Module1.IsLockCreated();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		Module1.RemoveLockRef();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		// result stays 0, and nothing is allocated, when the lock cannot be initialized.
		int result = 0;
		if (Module1.InitializeLock())
		{
			// 256 bytes hold 32 eight-byte entries, which is why __exit_list_size is 32. Start and end being
			// equal marks the list as empty, and the start pointer is kept encoded.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			Module1.__onexitbegin_m = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
			Module1.__onexitend_m = Module1.__onexitbegin_m;
			Module1.__exit_list_size = 32UL;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		// Same 256-byte, 32-entry setup as _initatexit_m, but this variant returns 1 even when the
		// lock is unavailable and nothing was allocated.
		if (Module1.InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32UL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// Tokens are resolved against the module that defines ThisModule.
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		// The pointer value is taken as a metadata token: it is cut to int, resolved as a method
		// handle in this module, and that method's entry point is returned.
		return (delegate*<void*>)Module1.GetThisModuleHandle().ResolveMethodHandle((int)((long)((void*)methodToken))).GetFunctionPointer().ToPointer();
	}
}
