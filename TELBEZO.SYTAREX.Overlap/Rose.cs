/*
 * Runs queued methods through a single scheduler instance, using a driver handed in at start.
 * Callers queue methods with AddMethod, then call Start, which starts a worker thread. The worker
 * sends the first queued method's SET_TEMP commands one at a time, waiting for each confirmation,
 * and then passes every queued method to a VirtualResourceManager. The manager's Done event, or
 * AbortRun, ends the run in OnDone, which raises Done with the driver once all buffers are empty.
 * The abortRun flag is shared by all these steps, and the overlap status XML is cached until a
 * status change clears it.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DRASAREX.Debugging;
using Debug = DRASAREX.Debugging.Debug;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class Rose : ISubEngine, IDisposable
  {
    protected Rose()
    {
    }

    public static Rose Instance()
    {
      return instance;
    }

    /// <summary>
    /// A second call throws ApplicationException until Dispose has cleared the static instance.
    /// </summary>
    public static Rose Create()
    {
      if (instance != null)
      {
        Debug.LogError ("You can create only one instance of Rose... START");
        Debug.LogError ("You can create only one instance of Rose... END");
        throw new System.ApplicationException("You can create only one instance of Rose.");
      }
      instance = new Rose();
      return instance;
    }

    public static bool IsNull()
    {
      return instance == null;
    }

    public void AddMethod(Method method)
    {
      methodQueue.Enqueue(method);
    }

    public int MethodCount 
    {
      get
      {
        return methodQueue == null ? 
          -1 : methodQueue.Count;
      }
    }

    /// <summary>
    /// Start only acts while no driver is held, so a second call during a run is ignored; OnDone
    /// clears the driver again. At least one method must already be queued, because the worker
    /// reads the queue head with Peek, which throws on an empty Queue.
    /// </summary>
    public void Start ( PalDriver driver )
    {
      if ( localDriver == null )
      {
        localDriver = driver;
        // A confirmation left over from an aborted run must not confirm this run's first command.
        atomDone.Reset();

        scheduleThread =
          new Thread(new ThreadStart(ScheduleThreadWorker));
        scheduleThread.Name = "ScheduleThreadWorker";
        scheduleThread.Start();
      }
    }


    private void EnsureTemperatureCondition(Method method)
    {
      // The handlers are attached only while the temperature commands run and are detached at the
      // end; removing a new delegate with the same target and method removes the one that was
      // added.
      localDriver.ErrorInfo += new EventHandler<ErrorEventArgs>(OnErrorEvent);
      localDriver.StatusInfo += new EventHandler<StatusEventArgs>(OnStatusEvent);

      List<string> atomList = new List<string>();

      foreach (ActionBlockListAtom atomObject in method.GetActionBlockList())
      {
        // WaitOne(0, false) only polls the abort flag without blocking; after an abort, the
        // remaining atoms are skipped.
        if (!abortRun.WaitOne(0, false))
        {
          string atom = atomObject.AtomValue();
          if (atom.StartsWith("SET_TEMP("))
          {
            atomList.Add(atom);

            localDriver.SendAtom(atom);
            // Only a no-error reply from OnErrorEvent or the Set in AbortRun releases this wait.
            // Any other reply is passed to RaiseError and the worker keeps waiting.
            atomDone.WaitOne();
          }
        }
      }
      if (!abortRun.WaitOne(0, false))
      {
        TemperatureOvershootWorkaround(atomList);
      }

      localDriver.StatusInfo -= new EventHandler<StatusEventArgs>(OnStatusEvent);
      localDriver.ErrorInfo -= new EventHandler<ErrorEventArgs>(OnErrorEvent);
    }

    /// <summary>
    /// Resends the head command until its confirmation arrives within one second of sending, and
    /// only then drops it. For example, a reply after 3 s leaves the command at index zero and
    /// sends it again, while a reply after 0.4 s removes it and moves on to the next one. The Set
    /// in AbortRun releases the wait, and the loop test then ends the loop.
    /// </summary>
    private void TemperatureOvershootWorkaround(List<string> atomList)
    {
      Stopwatch timer = new Stopwatch();
      while (atomList.Count > 0 && !abortRun.WaitOne(0, false))
      {
        // Always take index zero, since we remove all finished commands from the list
        string atom = atomList[0];
        localDriver.SendAtom(atom);
        timer.Start();
        atomDone.WaitOne();
        if (timer.Elapsed.TotalSeconds < 1.0)
        {
          atomList.RemoveAt(0);
        }
        timer.Reset();
      }
      timer.Stop();
    }

    /// <summary>
    /// A no-error reply releases the worker waiting on atomDone; any other reply goes out through
    /// RaiseError while the worker stays blocked.
    /// </summary>
    private void OnErrorEvent(object sender, ErrorEventArgs args)
    {
      if (args.Error == palError.palErrorNoError)
      {
        atomDone.Set();
      }
      else
      {
        RaiseError(new ErrorArgs(args.Error, args.Description));
      }
    }

    private void OnStatusEvent(object sender, StatusEventArgs args)
    {
    }

    /// <summary>
    /// Only the queue head's temperature commands are sent, and that method stays queued for
    /// ScheduleAndStart. The status change is raised whether or not the run was aborted.
    /// </summary>
    private void ScheduleThreadWorker()
    {
      EnsureTemperatureCondition((Method)methodQueue.Peek());
      if (!abortRun.WaitOne(0, false))
      {
        ScheduleAndStart();
      }
      RaiseOverlapStatusChanged();
    }

    /// <summary>
    /// The loop ends when the queue is empty, either after the last method is dequeued or after
    /// StopRun or AbortRun clears the queue.
    /// </summary>
    private void ScheduleAndStart()
    {
      while ( methodQueue.Count > 0 )
      {
        Method method = (Method) methodQueue.Dequeue ();

        // Generate a vrm method object and queue it up for processing
        MethodResources methodResources = new MethodResources(method);

        // Use the virtual resource manager to schedule the method
        if (vrManager == null)
        {
          vrManager = new VirtualResourceManager();
          vrManager.Done += new EventHandler<DoneEventArgs>(OnDone);
        }
        // FindFit gives the start time that Schedule places the method at, and StartRun then runs
        // it on the held driver.
        DateTime startTimeGuess = vrManager.FindFit(methodResources);
        vrManager.Schedule(methodResources, startTimeGuess);
        vrManager.StartRun(localDriver);
      }
    }

    /// <summary>
    /// Unlike AbortRun, this neither sets the abort flag nor waits for the worker.
    /// </summary>
    public void StopRun()
    {
      methodQueue.Clear();
      if (vrManager != null)
      {
        vrManager.Stop();
      }
      RaiseOverlapStatusChanged();
    }

    public void AbortRun()
    {
      if (localDriver != null)
      {
        // Setting the flag before releasing atomDone makes a waiting worker see the abort as soon
        // as it wakes, so it sends no further commands.
        abortRun.Set();
        methodQueue.Clear();
        atomDone.Set();
        if (vrManager != null && vrManager.Running)
        {
          vrManager.Abort();
        }
        localDriver.AbortAndWait();
        // The worker has seen the flag once it has ended. The flag is reset before OnDone so that
        // OnDone's abort check passes and Done can be raised when the buffers are empty.
        scheduleThread.Join();
        abortRun.Reset();
        OnDone(null, null);
      }
    }

    /// <summary>
    /// True only when no method is queued and, if a manager exists, the manager reports its own
    /// buffers empty.
    /// </summary>
    public bool BuffersEmpty
    {
      get
      {
        bool result = (methodQueue.Count == 0);
        if (vrManager != null)
        {
          result = result && vrManager.BuffersEmpty;
        }
        Debug.LogWarning("result: " + result);

        return result;
      }
    }

    public string GetOverlapStatus ()
    {
      // Locking is a hack but unavoidable hack since we dont
      // want the creation of the report to be disturbed by the runtime
      // overrides trying to modify the report. Thread abortion
      // of the creation would not solve all problems, since the report
      // creation is not locking so far and we would need to much stopping
      // and restarting because a stopped thread cannot be restarted.
      lock ( overlapStatusLocker )
      {
        Thread  toXmlThread =
          new Thread(new ThreadStart(ToXmlThread));
        toXmlThread.Name = "ScheduleToXmlThread";
        toXmlThread.Start();
        // The Join keeps this call synchronous, and the lock it runs under makes
        // RaiseOverlapStatusChanged wait before it clears the cache.
        toXmlThread.Join();


        // The result stays empty when no manager exists yet, since no XML is then built.
        string result = string.Empty;
        if (lastOverlapStatus != null)
        {
          result = lastOverlapStatus.OuterXml;
        }

        return result;
      }
    }

    /// <summary>
    /// The XML is built only when the cache is empty, so repeated status requests between changes
    /// reuse the same document.
    /// </summary>
    private void ToXmlThread()
    {
      if (lastOverlapStatus == null)
      {
        if (vrManager != null)
        {
          lastOverlapStatus = vrManager.ToXml ();
        }
        else
        {
          Debug.LogWarning(
              "vrManager == null" );
        }
      }
    }

    #region IComponent Members

    public event EventHandler<MethodIDEventArgs> MethodStarted
    {
      // Subscription changes are serialised on locker; every event below follows the same pattern.
      add
      {
        lock (locker)
        {
          localMethodStarted += value;
        }
      }
      remove
      {
        lock (locker)
        {
          if (localMethodStarted != null)
          {
            localMethodStarted -= value;
          }
          else 
          {
            Debug.LogWarning(
              "LocalMethodStarted == null" );
          }
        }
      }
    }

    public void RaiseMethodStarted ( MethodIDEventArgs args )
    {
      // Copying the delegate to a local keeps a concurrent remove from emptying it between the
      // null check and the call.
      EventHandler<MethodIDEventArgs> ev = localMethodStarted;
      if ( ev != null )
      {
        ev ( /*sender=*/ this, /*args=*/ args );
      }
    }

    public event EventHandler<MethodIDEventArgs> MethodFinished
    {
      add
      {
        lock (locker)
        {
          localMethodFinished += value;
        }
      }
      remove
      {
        lock (locker)
        {
          if (localMethodFinished != null) 
          {
            localMethodFinished -= value;
          }
          else 
          {
            Debug.LogWarning(
              "LocalMethodFinished == null" );
          }
        }
      }
    }

    public void RaiseMethodFinished ( MethodIDEventArgs args )
    {
      EventHandler<MethodIDEventArgs> ev = localMethodFinished;
      if ( ev != null )
      {
        ev ( /*sender=*/ this, /*args=*/ args );
      }
    }

    public event EventHandler<DoneEventArgs> Done
    {
      add
      {
        lock (locker)
        {
          localDone += value;
        }
      }
      remove
      {
        lock (locker)
        {
          if (localDone != null) 
          {
            localDone -= value;
          }
          else 
          {
            Debug.LogWarning(
              "localDone == null" );
          }
        }
      }
    }

    private void RaiseDone ( DoneEventArgs args )
    {
      EventHandler<DoneEventArgs> ev = localDone;
      if ( ev != null )
      {
        Debug.LogWarning("RaiseDone");
        ev ( /*sender=*/ this, /*args=*/ args );
      }
    }

    /// <summary>
    /// Runs both from the manager's Done event and from AbortRun with null arguments. Clearing
    /// localDriver before raising Done lets a later Start accept a new driver, while the driver
    /// used by this run is passed on in the event arguments.
    /// </summary>
    private void OnDone( object sender, DoneEventArgs args )
    {
      if (!abortRun.WaitOne(0, false) && BuffersEmpty)
      {
        RaiseOverlapStatusChanged();
        PalDriver done = localDriver;
        localDriver = null;
        RaiseDone(new DoneEventArgs(done));
      }
    }

    public event EventHandler<ErrorArgs> Error
    {
      add
      {
        lock (locker)
        {
          localError += value;
        }
      }
      remove
      {
        lock (locker)
        {
          if (localError != null) 
          {
            localError -= value;
          }
          else 
          {
            Debug.LogWarning(
              "LocalError == null" );
          }
        }
      }
    }

    /// <summary>
    /// Errors are dropped while an abort is in progress, so a failing driver reply during AbortRun
    /// reaches no subscriber.
    /// </summary>
    public void RaiseError ( ErrorArgs args )
    {
      if (!abortRun.WaitOne(0, false))
      {
        EventHandler<ErrorArgs> ev = localError;
        if ( ev != null )
        {
          // BeginInvoke runs each subscriber on a pool thread, so the raising thread does not wait
          // for them.
          foreach (EventHandler<ErrorArgs> target in ev.GetInvocationList())
            target.BeginInvoke( /*sender=*/ this, /*args=*/ args, null, null);
        }
      }
    }

    public event EventHandler<OverlapStatusChangedArgs> OverlapStatusChanged
    {
      add
      {
        lock (locker)
        {
          localOverlapStatusChanged += value;
        }
      }
      remove
      {
        lock (locker)
        {
          if (localOverlapStatusChanged != null) 
          {
            localOverlapStatusChanged -= value;
          }
          else 
          {
            Debug.LogWarning(
              "LocalOverlapStatusChanged == null" );
          }
        }
      }
    }

    /// <summary>
    /// Clearing the cache under overlapStatusLocker makes the next GetOverlapStatus build fresh
    /// XML. A status request already under way finishes first, because it holds the same lock.
    /// </summary>
    public void RaiseOverlapStatusChanged ()
    {
      lock ( overlapStatusLocker )
      {
        lastOverlapStatus = null;
      }

      OverlapStatusChangedArgs args =
        new OverlapStatusChangedArgs ();

      EventHandler<OverlapStatusChangedArgs> 
        ev = localOverlapStatusChanged;
      if ( ev != null )
      {
        foreach (EventHandler<OverlapStatusChangedArgs> target in ev.GetInvocationList())
          target.BeginInvoke ( /*sender=*/ this, /*args=*/ args, null, null);
      }
    }

    public event EventHandler<InjectedArgs> Injected
    {
      add
      {
        lock (locker)
        {
          localInjected += value;
        }
      }
      remove
      {
        lock (locker)
        {
          if (localInjected != null) 
          {
            localInjected -= value;
          }
          else 
          {
            Debug.LogWarning(
              "LocalInjected == null" );
          }
        }
      }
    }

    public void RaiseInjected ( InjectedArgs args )
    {
      EventHandler<InjectedArgs> ev = localInjected;
      if ( ev != null )
      {
        ev ( /*sender=*/ this, /*args=*/ args );
      }
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the static instance is cleared; the events and any running threads are left as they
    /// are.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if(!this.disposed)
      {
        if(disposing)
        {
          instance = null;
        }
        disposed = true;
      }
    }

    #endregion

    /// <summary>
    /// Auto-reset: each Set releases one WaitOne and the event then resets itself, so every sent
    /// atom needs its own confirmation.
    /// </summary>
    private readonly AutoResetEvent atomDone = new AutoResetEvent(false);
    /// <summary>
    /// Manual-reset: the event stays set for every poll until AbortRun resets it after the worker
    /// has ended.
    /// </summary>
    private readonly ManualResetEvent abortRun = new ManualResetEvent(false);
    private readonly object locker = new object ();
    /// <summary>
    /// The synchronized wrapper lets callers of AddMethod, the worker thread and StopRun or
    /// AbortRun use the queue at the same time.
    /// </summary>
    private readonly Queue methodQueue = Queue.Synchronized (new Queue ());

    private static Rose instance;
    private bool disposed;
    private PalDriver localDriver;
    private Thread scheduleThread;
    private VirtualResourceManager vrManager;

    /// <summary>
    /// Holds the cached status XML; null means it must be rebuilt, and it is read and written only
    /// under overlapStatusLocker.
    /// </summary>
    private XmlDocument lastOverlapStatus;
    private readonly object overlapStatusLocker = new object();

    #region Events

    private EventHandler<MethodIDEventArgs>     localMethodStarted;
    private EventHandler<MethodIDEventArgs>     localMethodFinished;
    private EventHandler<DoneEventArgs>         localDone;
    private EventHandler<ErrorArgs>             localError;
    private EventHandler<OverlapStatusChangedArgs> localOverlapStatusChanged;
    private EventHandler<InjectedArgs>          localInjected;

    #endregion
  }
}
