/*
 * Holds the module's startup flags and its two at-exit lists of function pointers, and runs
 * startup and shutdown. Functions are appended to the appdomain list under AtExitLock, doubling
 * its storage when it is full. RunExitList later calls a list's functions from newest to oldest,
 * then frees the list.
 */
using System;
using System.Runtime.InteropServices;

// The module's runtime state, and its start and stop for CrtWrapper.
internal partial class Module1
{
  // uint.MaxValue means the reason is unset.
  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static uint __native_vcclrit_reason = uint.MaxValue;

  /// <summary>
  /// kb turns true once qh has run _initatexit_m, so later qh calls skip that step; kd and kh are
  /// set together with kr = 1.
  /// </summary>
  internal static bool kb;
  internal static bool kd;
  internal static bool kh;
  // The native startup state: 0 is not started, 1 started.
  internal static int kr;
  internal static int ke;

  /// <summary>
  /// qv clears all of these before appdomain startup; ExitCallbackArmed is set to 1 only after
  /// RegisterAtExit has returned.
  /// </summary>
  internal static int ExitCallbackArmed;
  internal static int ExitGuard;
  internal static bool ShutdownPending;
  internal static int WorkProgress;
  internal static int SecondaryProgress;
  internal static int CleanupProgress;
  internal static int MainProgress;

  // The at-exit lists hold function pointers (delegate*<void>) and are indexed as IntPtr*. Begin
  // equal to end means a list is empty; the sizes count entries.
  internal static unsafe void* kp;
  /// <summary>
  /// kp and ko bound the list that _exit_callback runs.
  /// </summary>
  internal static unsafe void* ko;
  internal static int kn;
  /// <summary>
  /// _atexit_m_appdomain appends to this list, and _app_exit_callback runs it; the size is its
  /// capacity in entries.
  /// </summary>
  internal static unsafe void* __onexitbegin_app_domain;
  internal static unsafe void* __onexitend_app_domain;
  internal static int __exit_list_size_app_domain;
  /// <summary>
  /// Must be created by rj before any append, since lock on null throws; _exit_callback sets it
  /// back to null, after which rk reports false.
  /// </summary>
  internal static object AtExitLock;

  internal static unsafe void __crt_dll_initialize()
  {
    // i is a stack local, so its address stays fixed for the native calls, and the finally
    // disposes it even when initialization throws.
    b.LanguageSupport i;
    ConstructNative(&i);
    try
    {
      InitializeNativeModule(&i);
    }
    finally
    {
      DisposeNative(&i);
    }
  }

  internal static void __crt_dll_terminate()
  {
    OnAppDomainUnload(null, EventArgs.Empty);
  }

  internal static unsafe void qv(b.LanguageSupport* i)
  {
    ClearExitCallbackArmed();
    ClearExitGuard();
    ClearShutdownPending();
    ResetWorkProgress();
    ResetSecondaryProgress();
    ResetCleanupProgress();
    ResetMainProgress();
    if (NeedsInitialization())
    {
      InitializeDefaultAppDomain(i);
    }
    // From here on, the stage message names the appdomain step, so a failure reports that stage.
    SetErrorMessage((cs*) i, "The C++ module failed to load during appdomain initialization.\n");
    _initatexit_app_domain();
    RegisterAtExit();
    ExitCallbackArmed = 1;
    RegisterUnloadEvents(i);
  }

  internal static void qh()
  {
    // qf always returns true, so this block runs only while kd is false and kr is 0; a throw
    // leaves kr at 0.
    if (qf() && !kd && kr == 0)
    {
      if (!IsSafeForManagedCode())
      {
        throw new InvalidOperationException("Managed code cannot start the native part inside DllMain.");
      }
      kr = 1;
      kd = true;
      kh = true;
    }
    if (qe() && !kb)
    {
      _initatexit_m();
      kb = true;
    }
  }

  internal static void qy()
  {
    unsafe
    {
      OnProcessExit(null);
    }
  }

  internal static bool qe()
  {
    return true;
  }

  internal static bool qf()
  {
    return true;
  }

  internal static bool rk()
  {
    return AtExitLock != null;
  }

  internal static void rj()
  {
    AtExitLock = new object();
  }

  internal static unsafe int _atexit_m_appdomain(delegate*<void> f)
  {
    // For example, with capacity 4 and 4 entries, the capacity becomes 8 and the new entry goes at
    // index 4. The reallocation may move the block, so begin is stored again and end is recomputed
    // from the new base.
    lock (AtExitLock)
    {
      IntPtr* s = (IntPtr*) __onexitbegin_app_domain;
      int t = (int) ((IntPtr*) __onexitend_app_domain - s);
      if (t == __exit_list_size_app_domain)
      {
        __exit_list_size_app_domain *= 2;
        s = (IntPtr*) Marshal.ReAllocHGlobal((IntPtr) s, (IntPtr) (__exit_list_size_app_domain * sizeof(IntPtr)));
        __onexitbegin_app_domain = s;
      }
      s[t] = (IntPtr) f;
      __onexitend_app_domain = s + t + 1;
    }
    return 0;
  }

  internal static void rm()
  {
    Wrappers.MDisposableResources.Dispose();
  }

  /// <summary>
  /// The same handler runs for both appdomain unload and process exit.
  /// </summary>
  internal static void RegisterUnloadHandler(EventHandler h)
  {
    AppDomain.CurrentDomain.DomainUnload += h;
    AppDomain.CurrentDomain.ProcessExit += h;
  }

  internal static void ReportError(string message, Exception inner)
  {
    throw new InvalidOperationException(message, inner);
  }

  internal static void ChainException(Exception inner, Exception nested)
  {
    // Keeps both exceptions, with the first one's message.
    throw new AggregateException(inner.Message, inner, nested);
  }

  internal static unsafe void _app_exit_callback()
  {
    RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
  }

  internal static unsafe void _exit_callback()
  {
    RunExitList(ref kp, ref ko);
    AtExitLock = null;
  }

  /// <summary>
  /// Calls a list's functions, the last registered first, then frees it and clears its ends.
  /// </summary>
  internal static unsafe void RunExitList(ref void* begin, ref void* end)
  {
    if (begin == null)
    {
      return;
    }
    // Walks back from end; for entries f0, f1 and f2 it calls f2, then f1, then f0.
    for (IntPtr* i = (IntPtr*) end; i > (IntPtr*) begin;)
    {
      ((delegate*<void>) *--i)();
    }
    Marshal.FreeHGlobal((IntPtr) begin);
    // Nulling both ends makes a repeat call return early instead of freeing the block twice.
    begin = null;
    end = null;
  }
}
