/*
 * Connects native structures to the managed runtime. Native memory keeps GCHandle values as 32-bit
 * integers at fixed offsets, and the helpers here turn them back into handles so they can reach
 * managed targets, read or set error strings, or free them. Startup goes through
 * InitializeNativeModule: it stores an error message in the handle-backed slot and counts the load
 * in ke, and on failure it undoes that count and reports the stored message. OnProcessExit and
 * OnAppDomainUnload run the exit callbacks and reset the module's flags. The at-exit setup
 * allocates 32-entry function-pointer tables in unmanaged memory.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;

internal partial class Module1 
{
  internal static unsafe void PauseSerialization(Wrappers.SerializationAdapter* i)
  {
    // The word at byte offset 0x1c of the adapter holds a GCHandle to its ISerializationTarget,
    // read as a 32-bit value.
    IntPtr s = new IntPtr(*(int*) ((byte*) i + 0x1c));
    GCHandle t = (GCHandle) s;
    ((Wrappers.ISerializationTarget) t.Target).Paused = true;
  }

  internal static unsafe void ResumeSerialization(Wrappers.SerializationAdapter* i)
  {
    IntPtr s = new IntPtr(*(int*) ((byte*) i + 0x1c));
    GCHandle t = (GCHandle) s;
    ((Wrappers.ISerializationTarget) t.Target).Paused = false;
  }

  internal static unsafe void InitCountingTarget(Wrappers.SerializationAdapter* i)
  {
    *((sbyte*) ((byte*) i + 4)) = 0;
    // The byte at offset 4 is cleared first, and then the GCHandle stored at offset 0x20 is used
    // to reach the ICountingTarget.
    IntPtr s = new IntPtr(*(int*) ((byte*) i + 0x20));
    GCHandle t = (GCHandle) s;
    ((Wrappers.ICountingTarget) t.Target).Init();
  }

  [DebuggerStepThrough]
  internal static unsafe void ReleaseCoHandle(co* i)
  {
    IntPtr s = new IntPtr(*(int*) i);
    GCHandle t = (GCHandle) s;
    // After Free the slot is zeroed, so no stale handle value stays behind in native memory.
    t.Free();
    *((int*) i) = 0;
  }

  internal static unsafe Wrappers.SerializationAdapter** GetElementAddress(at* s, uint i)
  {
    av* t;
    uint @as = i;
    Wrappers.SerializationAdapter** by;
    // Offset 8 of the list holds its element count, and an index at or past it gives null. For
    // example, with a count of 3, index 3 returns null.
    if (i >= *(uint*) ((byte*) s + 8))
    {
      by = null;
    }
    else
    {
      // Offset 4 holds the first node, and each node's next pointer sits at offset 8. For index 2
      // the loop follows two next pointers, and the node address itself is returned as the element
      // address.
      t = (av*) *(int*) ((byte*) s + 4);
      if (i != 0)
      {
        do
        {
          t = (av*) *(int*) ((byte*) t + 8);
          @as--;
        }
        while (@as != 0);
      }
      by = (Wrappers.SerializationAdapter**) t;
    }
    return by;
  }

  [DebuggerStepThrough]
  internal static unsafe void ReleaseCpHandle(cp* i)
  {
    IntPtr s = new IntPtr(*(int*) i);
    GCHandle t = (GCHandle) s;
    t.Free();
    *((int*) i) = 0;
  }

  internal static unsafe void AssignAnsiString(string s, std.NativeBlock* os)
  {
    // The ANSI copy exists in unmanaged memory only for the AssignFromString call and is freed
    // right after it.
    IntPtr @as = Marshal.StringToHGlobalAnsi(s);
    AssignFromString(os, (sbyte*) @as.ToPointer());
    Marshal.FreeHGlobal(@as);
  }

  internal static bool IsSafeForManagedCode()
  {
    // Returns true when the dllmain reason is the max value or the vcclrit reason is anything but
    // the max value. Otherwise it returns false only while the dllmain reason is 0 or 1.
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

  internal static unsafe int DoNothing(void* cookie)
  {
    // Does nothing besides returning 0.
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  internal static bool NeedsInitialization()
  {
    // Because && binds tighter than ||, this is true when qe() holds and kb is unset, or when qf()
    // holds, kd is unset and kr is zero.
    return qe() && !kb || qf() && !kd && kr == 0;
  }

  internal static void ClearExitCallbackArmed()
  {
    ExitCallbackArmed = 0;
  }

  internal static void ClearExitGuard()
  {
    ExitGuard = 0;
  }

  internal static void ClearShutdownPending()
  {
    ShutdownPending = false;
  }

  internal static void ResetWorkProgress()
  {
    WorkProgress = 0;
  }

  internal static void ResetSecondaryProgress()
  {
    SecondaryProgress = 0;
  }

  internal static void ResetCleanupProgress()
  {
    CleanupProgress = 0;
  }

  internal static void ResetMainProgress()
  {
    MainProgress = 0;
  }

  internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* i)
  {
    // Replaces the stored error text before qh() runs, so any later GetErrorMessage on this object
    // returns this text.
    SetErrorMessage((cs*) i, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    qh();
  }

  [DebuggerStepThrough]
  internal static unsafe void RegisterUnloadEvents(b.LanguageSupport* i)
  {
    SetErrorMessage((cs*) i, "The C++ module failed to load during registration for the unload events.\n");
    RegisterUnloadHandler(new EventHandler(Module1.OnAppDomainUnload));
  }

  internal static void RunAppExitCallback()
  {
    _app_exit_callback();
  }

  internal static unsafe int OnProcessExit(void* cookie)
  {
    // Runs the exit callback and then clears kb and kd. _cexit runs, and kr is zeroed, only when
    // kh is set; kh is then cleared.
    _exit_callback();
    kb = false;
    if (kh)
    {
      _cexit();
      kr = 0;
      kh = false;
    }
    kd = false;
    return 0;
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
  internal static void OnAppDomainUnload(object source, EventArgs arguments)
  {
    // Acts only when the callback is armed, and the exchange lets only the first caller through,
    // since later calls see ExitGuard as 1. qy() runs only when the decrement brings ke to zero.
    if ((ExitCallbackArmed != 0) && (Interlocked.Exchange(ref ExitGuard, 1) == 0))
    {
      bool i = Interlocked.Decrement(ref ke) == 0;
      _app_exit_callback();
      if (i)
      {
        qy();
      }
    }
  }

  [DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void CleanupAfterFailure(b.LanguageSupport* i, Exception innerException)
  {
    try
    {
      // Undoes the increment made in InitializeNativeModule. An exception thrown here is chained
      // onto the original one instead of replacing it.
      bool t = Interlocked.Decrement(ref ke) == 0;
      RunAppExitCallback();
      if (t)
      {
        qy();
      }
    }
    catch (Exception s)
    {
      ChainException(innerException, s);
    }
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
  internal static unsafe void InitializeNativeModule(b.LanguageSupport* i)
  {
    bool s = false;
    // Because the increment and the flag sit in the finally of an empty try, they happen together.
    // The catch then calls CleanupAfterFailure only when ke was actually incremented.
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      SetErrorMessage((cs*) i, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref ke);
        s = true;
      }
      qv(i);
    }
    catch (Exception t)
    {
      if (s)
      {
        CleanupAfterFailure(i, t);
      }
      // Reports with the message that was stored last, which qv(i) may have replaced.
      ReportError(GetErrorMessage((cs*) i), t);
    }
  }

  internal static unsafe b.LanguageSupport* ConstructNative(b.LanguageSupport* i)
  {
    AllocateHandle((cs*) i);
    return i;
  }

  internal static unsafe void DisposeNative(b.LanguageSupport* i)
  {
    FreeNativeHandle((cs*) i);
  }

  [DebuggerStepThrough]
  internal static unsafe cs* AllocateHandle(cs* i)
  {
    // Allocates an empty handle whose target later holds the error message string, and stores its
    // value as a 32-bit int in the first word.
    IntPtr s = (IntPtr) GCHandle.Alloc(null);
    *((int*) i) = (int) s;
    return i;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeNativeHandle(cs* i)
  {
    IntPtr s = new IntPtr(*(int*) i);
    GCHandle t = (GCHandle) s;
    t.Free();
    *((int*) i) = 0;
  }

  [DebuggerStepThrough]
  internal static unsafe cs* SetErrorMessage(cs* i, string t)
  {
    IntPtr s = new IntPtr(*(int*) i);
    GCHandle @as = (GCHandle) s;
    // Only the handle's target changes, so the handle value kept in native memory stays the same.
    @as.Target = t;
    return i;
  }

  internal static unsafe string GetErrorMessage(cs* i)
  {
    IntPtr s = new IntPtr(*(int*) i);
    GCHandle t = (GCHandle) s;
    return (string) t.Target;
  }

  internal static unsafe void RegisterAtExit()
  {
    _atexit_m_appdomain(&Module1.rm);
  }

  [DebuggerStepThrough]
  internal static bool EnsureAtExitReady()
  {
    // Calls rj() only when rk() is false, then checks rk() again so the result shows whether the
    // setup took effect.
    if (!rk())
    {
      rj();
    }
    return rk();
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m()
  {
    int s = 0;
    if (EnsureAtExitReady())
    {
      // The list has room for 32 function pointers. Begin equal to end means the list is
      // empty.
      kp = Marshal.AllocHGlobal(32 * sizeof(IntPtr)).ToPointer();
      ko = kp;
      kn = 32;
      // Returns 1 only when the table was allocated, and 0 otherwise.
      s = 1;
    }
    return s;
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    if (EnsureAtExitReady())
    {
      __onexitbegin_app_domain = Marshal.AllocHGlobal(32 * sizeof(IntPtr)).ToPointer();
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32;
    }
    // Unlike _initatexit_m, returns 1 even when EnsureAtExitReady fails and nothing is allocated.
    return 1;
  }

  [DebuggerStepThrough]
  internal static unsafe ValueType GetHandleValue(b.cw* i)
  {
    uint s = *(uint*) i;
    // A zero word gives null; any other value is returned as a boxed GCHandle.
    if (s != 0)
    {
      return GCHandle.FromIntPtr((IntPtr) s);
    }
    return null;
  }

  [DebuggerStepThrough]
  internal static ModuleHandle GetModuleHandle()
  {
    return typeof(b.ThisModule).Module.ModuleHandle;
  }

  [DebuggerStepThrough]
  internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
  {
    // The pointer value is treated as a metadata method token, resolved in this module, and turned
    // into a callable native function pointer.
    return (delegate*<void*>) GetModuleHandle().ResolveMethodHandle((int) methodToken).GetFunctionPointer().ToPointer();
  }
}
