/*
 * Serializes access to shared data across threads and processes through one static named mutex,
 * taken by constructing an instance in a using block and released by Dispose. InitMutexOnce,
 * optionally given the WPF Application so its Exit event triggers shutdown, creates the mutex once
 * through privateInitMutex. Each constructor waits on that mutex with a timeout, records the
 * locking thread and registers a weak reference to itself. ApplicationShutdownInfo disposes every
 * registered instance still alive and closes the mutex, after which constructors return without
 * locking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace DentalConfig
{
  /// <summary>
  /// Thrown only when a synchronizer is constructed after shutdown while a debugger is attached;
  /// otherwise the constructor just returns unlocked.
  /// </summary>
  public class DAccessSynchronizerAfterShutdownException : Exception
  {
    public DAccessSynchronizerAfterShutdownException()
    { }
  }

  /// <summary>
  /// A System-Wide lock for thread-safe read/write access on profiles,catalogues, DTI(s)
  /// All threads waiting for this lock will wait (with timeout)
  /// 
  /// Call InitMutexOnce when Main-Application starts!
  /// </summary>
  /// <example>
  /// using(new DAccessSynchronizer())
  /// {
  ///  //do something
  /// }
  /// </example>
  public class DAccessSynchronizer : IDisposable
  {
    /// <summary>
    /// Shared by all instances. It is replaced by privateInitMutex, set to null at shutdown, and
    /// swapped for an unnamed process-local mutex by the constructor's error path.
    /// </summary>
    static Mutex global_mutex;
    static bool _mutex_created_by_this_app;
    static bool _ApplicationStartedInfoWasCalled;
    static object initializeOnceSyncObject = new object();
    /// <summary>
    /// Volatile so InitMutexOnce can test it without taking the lock.
    /// </summary>
    static volatile bool wasInitialized;
    static bool _IsShutdown;
    public static void ApplicationStartedInfo()
    {
      _ApplicationStartedInfoWasCalled = true;
    }

    public bool ApplicationStartedInfoWasCalled
    {
      get { return _ApplicationStartedInfoWasCalled; }
    }
    /// <summary>
    /// The mutex this instance acquired. It is null when acquisition failed, after shutdown or
    /// after Dispose, and it drives IsLocked.
    /// </summary>
    private Mutex m_lockedMutex;

    static string global_mutexNameNow;
    static Application _initializedApp;
    /// <summary>
    /// Tracing is enabled only when the command line contains the switch and BuildNumberDay is
    /// zero.
    /// </summary>
    static bool DAccessSynchronizerDebugMutex = Environment.CommandLine.Contains("/DAccessSynchronizerDebugMutex") && BuildInfo.BuildNumberDay==0;
    /// <summary>
    /// Weak, so a finished thread can still be collected; the debug properties read it.
    /// </summary>
    static WeakReference global_currentLockingThreadRef;

    private static void On_AppCurrent_Exit(object sender, ExitEventArgs e)
    {
      ApplicationShutdownInfo();
    }

    /// <summary>
    /// Registry of live instances so shutdown can release locks still held; weak references do not
    /// keep abandoned instances alive.
    /// </summary>
    static List<WeakReference> syncsRefs = new List<WeakReference>();

    public static bool IsShutdown
    {
      get { return _IsShutdown; }
    }
    /// <summary>
    /// The flag is set first so constructors starting now return without waiting. Dispose re-enters
    /// the syncsRefs lock on the same thread, which Monitor allows.
    /// </summary>
    public static void ApplicationShutdownInfo()
    {
      _IsShutdown = true;
      lock (syncsRefs)
      {
        // Iterates over a copy because each Dispose removes its own entry from syncsRefs.
        foreach (var syncRef in new List<WeakReference>(syncsRefs))
        {
          var sync = syncRef.Target as DAccessSynchronizer;
          if (sync != null)
            sync.Dispose();
        }
        var tempMutex = global_mutex;
        global_mutex = null;
        if (tempMutex != null)
        {
          try
          {
            tempMutex.Close();
          }
          catch (Exception) { }
        }
      }
    }

    /// <summary>
    /// Closes any earlier mutex, then grants the world SID full control so processes under other
    /// accounts can open it. It tries the base name, then the base name with 1, 2 and so on up to
    /// 9999 appended. For each name it probes with a wait of up to 5 s, releases if acquired, and
    /// keeps that mutex. Any exception closes the mutex and moves on to the next name, so if the
    /// base name fails, the second try uses the base name plus "1".
    /// </summary>
    static void privateInitMutex()
    {
      if (_IsShutdown)
        return;
      if (global_mutex != null)
      {
        try
        {
          global_mutex.Close();
          global_mutex = null;
        }
        catch (Exception) { }
      }
      try
      {
        Mutex tempMutex = null;
        string mutexName = @"Global\welnodorDAccessSynchronizer";
        bool resultMutexExisted = false;
        try
        {
          //SIEHE http://msdn.microsoft.com/en-us/library/System.Threading.Mutex.aspx#3 !!

          if (DAccessSynchronizerDebugMutex)
            Trace.WriteLine("DAccessSynchronizer Initializing Mutex...");

          SecurityIdentifier sid = new SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
          MutexSecurity mSec = new MutexSecurity();
          MutexAccessRule rule = new MutexAccessRule(sid, MutexRights.FullControl, AccessControlType.Allow);
          mSec.AddAccessRule(rule);

          for (int i = 0; i < 10000; i++)
          {
            try
            {
              string tempName = i == 0 ? mutexName : mutexName + i.ToString();
              resultMutexExisted = false;
              if (DAccessSynchronizerDebugMutex)
                Trace.WriteLine("DAccessSynchronizer Trying initializing Mutex:" + tempName);
              var globalMutex = new Mutex(false, tempName, out resultMutexExisted);
              globalMutex.SetAccessControl(mSec);
              try
              {
                bool success = false;
                try
                {
                  // A timeout only leaves success false and the mutex is still kept; only
                  // exceptions make the loop skip a name.
                  success = globalMutex.WaitOne(5000);
                }
                catch (AbandonedMutexException)
                {
                  // An abandoned wait still grants ownership, so it must be released like a normal
                  // acquisition.
                  resultMutexExisted = true;
                  success = true;
                }
                if (success)
                  globalMutex.ReleaseMutex();
                global_mutexNameNow = tempName;
                tempMutex = globalMutex;
                break;
              }
              catch (Exception)
              {
                if (globalMutex != null)
                {
                  try { globalMutex.Close(); }
                  catch (Exception) { }
                }
                globalMutex = null;
              }

            }
            catch (Exception)
            {
              tempMutex = null;
            }

          }
          _mutex_created_by_this_app = resultMutexExisted;
          if (DAccessSynchronizerDebugMutex)
            Trace.WriteLine("DAccessSynchronizer created ...mutexWasCreated=" + _mutex_created_by_this_app.ToString());
        }
        catch (Exception exc)
        {
          if (DAccessSynchronizerDebugMutex)
            Trace.WriteLine("DAccessSynchronizer creation failed ... err. " + exc);
          // Appending the current time text gives a name that differs from the ones that failed.
          mutexName += "_" + DateTime.Now.ToString(); ;
          tempMutex = new Mutex(false, mutexName, out _mutex_created_by_this_app);
          global_mutexNameNow = mutexName;
        }
        global_mutex = tempMutex;
      }
      catch (Exception exc)
      {
        ErrorReporting.HandleException(new DAccessSynchronizerSyncException("DAccessSynchronizer mutex creation failed", exc), false);
      }
      // Last resort: an unnamed mutex only synchronizes threads of this process, and
      // GlobalMutexName becomes empty.
      if (global_mutex == null)
      {
        global_mutex = new Mutex();
        global_mutexNameNow = "";
        _mutex_created_by_this_app = true;
        if (DAccessSynchronizerDebugMutex)
          Trace.WriteLine("DAccessSynchronizer failed ...creating process private mutex only");
      }
    }

    public static string GlobalMutexName
    {
      get { return global_mutexNameNow; }
    }

    public void Dispose()
    {
      Dispose(true);
    }
    /// <summary>
    /// The field is cleared before releasing so a second Dispose releases nothing. ReleaseMutex
    /// throws when called from a thread that does not own the mutex; that error is reported, not
    /// rethrown. The break is needed because removing during foreach would throw on the next step.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      var tempLocked = m_lockedMutex;
      m_lockedMutex = null;

      if (tempLocked != null)
      {
        try
        {
          tempLocked.ReleaseMutex();
          global_currentLockingThreadRef = null;
        }
        catch (Exception exc)
        {
          ErrorReporting.HandleException(new DAccessSynchronizerSyncException("DAccessSynchronizer-ReleaseError", exc), !DAccessSynchronizerDebugMutex);
        }
      }
      lock (syncsRefs)
      {
        foreach (var refs in syncsRefs)
        {
          if (refs.Target == this)
          {
            syncsRefs.Remove(refs);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Unsubscribing first keeps repeated calls from attaching the Exit handler twice.
    /// </summary>
    public static void InitMutexOnce(Application app)
    {
      if (!object.ReferenceEquals(_initializedApp, app) && app != null && app!=null)
      {
        app.Exit -= On_AppCurrent_Exit;
        app.Exit += On_AppCurrent_Exit;
      }
      InitMutexOnce();
    }
    /// <summary>
    /// Double-checked initialization. The flag is set before privateInitMutex runs, so a failed
    /// creation is not retried; nothing is created once shutdown has begun.
    /// </summary>
    static void InitMutexOnce()
    {
      if (wasInitialized)
        return;

      lock (initializeOnceSyncObject)
      {
        if (_IsShutdown)
          return;

        if (!wasInitialized)
        {
          wasInitialized = true;
          privateInitMutex();
        }
      }
    }
    /// <summary>
    /// TimeSpan.Zero selects the 30 s default wait and the self-catching failure path.
    /// </summary>
    public DAccessSynchronizer()
      : this(TimeSpan.Zero)
    {
    }
    /// <summary>
    /// A positive argument sets the wait and lets a timeout DAccessSynchronizerSyncException reach
    /// the caller. Zero or negative waits 30 s, and on any failure the constructor installs a new
    /// unnamed mutex owned by this thread, reports the error and continues as locked. For example,
    /// a 5 s argument throws after 5 s, while the default falls back after 30 s.
    /// </summary>
    public DAccessSynchronizer(TimeSpan manualTimeoutSecondsAndSelfExceptionCatch)
    {
      lock (syncsRefs)
      {
        if (_IsShutdown)
          return;
      }

      if (_IsShutdown)
      {
        if (Debugger.IsAttached)
          throw new DAccessSynchronizerAfterShutdownException();
        else
          return;
      }
      if (!wasInitialized)
      {
        if (BuildInfo.BuildNumberDay == 0)
          Trace.WriteLine("Please call InitMutexOnce on application startup before using DAccessSynchronizer");
        InitMutexOnce();
      }
      if (global_mutex == null)
        return;
      try
      {
        // A local copy, because shutdown can null the static field at any moment.
        var global_mutexLocal = global_mutex;
        if (global_mutexLocal == null)
          return;
        if (DAccessSynchronizerDebugMutex)
          Trace.WriteLine("DAccessSynchronizer invoking WaitOne");

        // Only a warning; in builds where BuildNumberDay is zero it still proceeds.
        if (BuildInfo.BuildNumberDay == 0 && _initializedApp != null && !_initializedApp.Dispatcher.CheckAccess())
        {
          if (BuildInfo.BuildNumberDay == 0)
          {
            Trace.WriteLine("Please use DAccessSynchronizer only from Applications Main Thread (otherwise abonded mutexes could appear). Use System.Windows.Application.Current.Dispatcher.Invoke() to run small parts of program in main thread. ");
          }
        }
        // Registered before waiting so shutdown can find and dispose an instance that is still
        // blocked or holding.
        lock (syncsRefs)
        {
          syncsRefs.Add(new WeakReference(this));
        }
        try
        {

          if (global_mutexLocal.WaitOne(manualTimeoutSecondsAndSelfExceptionCatch.TotalMilliseconds > 0 ? manualTimeoutSecondsAndSelfExceptionCatch : new TimeSpan(0, 0, 30)))
          {
            global_currentLockingThreadRef = new WeakReference(Thread.CurrentThread);
            m_lockedMutex = global_mutexLocal;
          }
          else
          {
            throw new DAccessSynchronizerSyncException("DAccessSynchronizer-Timeout");
          }
        }

        catch (AbandonedMutexException)
        {
          // An abandoned mutex is owned after the wait, so it is treated as a normal lock.
          global_currentLockingThreadRef = new WeakReference(Thread.CurrentThread);
          m_lockedMutex = global_mutexLocal;
          _mutex_created_by_this_app = true;
        }

      }
      catch (Exception exc)
      {
        // Only the caller-chosen-timeout mode propagates the sync exception; every other failure
        // falls through to the local fallback.
        if (manualTimeoutSecondsAndSelfExceptionCatch.TotalMilliseconds > 0 && exc is DAccessSynchronizerSyncException)
          throw;

        var abandEx = exc as AbandonedMutexException;
        if (abandEx != null)
        {
          if (abandEx.Mutex != null)
          {
            try
            {
              abandEx.Mutex.ReleaseMutex();
            }
            catch (Exception exc2)
            {
              ErrorReporting.HandleException(exc2, true);
            }
          }
        }
        // The new unnamed mutex starts owned by this thread. From now on every instance
        // synchronizes only within this process.
        global_mutex = m_lockedMutex = new Mutex(true);
        _mutex_created_by_this_app = true;
        global_currentLockingThreadRef = new WeakReference(Thread.CurrentThread);
        ErrorReporting.HandleException(new DAccessSynchronizerSyncException("DAccessSynchronizer-WaitError:" + exc.Message, exc), !DAccessSynchronizerDebugMutex);
      }
    }

    /// <summary>
    /// The thread that last acquired the lock, or null after a release or once that thread has been
    /// collected.
    /// </summary>
    public static Thread DebugCurrentLockingThread
    {
      get
      {
        var weak = global_currentLockingThreadRef;
        if (weak == null)
          return null;
        return weak.Target as Thread;
      }
    }

    public static bool DebugIsLockedByThisProcess
    {
      get { return DebugCurrentLockingThread != null; }
    }

    /// <summary>
    /// True only when this instance holds a mutex, including the fallback mutex from the error
    /// path.
    /// </summary>
    public bool IsLocked
    {
      get { return m_lockedMutex != null; }
    }
  }
}
