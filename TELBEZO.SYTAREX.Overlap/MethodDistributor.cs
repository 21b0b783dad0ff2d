/*
 * Moves queued methods onto three sub-engines and runs them one at a time from a single background
 * worker thread. AddMethodList starts the worker on first use and enqueues the list. The worker
 * peeks at the head method, places it with Core, Tim or Rose according to its MethodType, and
 * calls StartRun, which runs Rose, Tim and Core in that order. Each Run method subscribes to its
 * engine's events, hands it the PalDriver and blocks on runSync until the engine's Done handler
 * sets it. Engine events are re-raised to this class's subscribers, and an engine error aborts the
 * whole run.
 */
using DRASAREX;
using DRASAREX.Debugging;
using System;
using System.Threading;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class MethodDistributor : IMethodDistributor, IDisposable
    {
        //This enum is a collection of exit points that are valuable during debugging.
        private enum ExitPoint
        {
            Zero,
            One,
            Two,
            Three,
            Four,
            Five,
            Six
        }

        /// <summary>
        /// Null while no worker exists; StopDistribution clears it after Join so the next
        /// AddMethodList starts a fresh thread.
        /// </summary>
        private Thread distributeMethods;
        /// <summary>
        /// Items are dequeued only by the worker through the MoveTo methods after a Peek; AbortRun,
        /// StopRun and Dispose empty it with Clear.
        /// </summary>
        private readonly ConsumerBlockingQueue methodQueue = new ConsumerBlockingQueue();

        #region EventHandling

        /// <summary>
        /// Guards only the add and remove accessors; raising copies the delegate to a local first,
        /// so an unsubscribe between the null check and the call cannot cause a
        /// NullReferenceException.
        /// </summary>
        private readonly object locker = new object();

        private EventHandler<RunStateArgs> localRunStateChanged;
        public event EventHandler<RunStateArgs> RunStateChanged { add { lock (locker) { localRunStateChanged += value; } }	remove { lock (locker) { localRunStateChanged -= value; } } }
        private void RaiseRunStateChanged(RunStateArgs args) { EventHandler<RunStateArgs> handler = localRunStateChanged; if (handler != null) { handler(this, args); } }

        /// <summary>
        /// Wraps the status in RunStateArgs and raises RunStateChanged synchronously on the calling
        /// thread.
        /// </summary>
        private void SetRunState(palRunStatus runState)
        {
            RaiseRunStateChanged(new RunStateArgs(runState));
        }

        private EventHandler<MethodIDEventArgs> localMethodStarted;
        public event EventHandler<MethodIDEventArgs> MethodStarted { add { lock (locker) { localMethodStarted += value; } } remove { lock (locker) { localMethodStarted -= value; } } }
        private void RaiseMethodStarted(MethodIDEventArgs args) { EventHandler<MethodIDEventArgs> handler = localMethodStarted; if (handler != null) { handler(this, args); } }

        private EventHandler<MethodIDEventArgs> localMethodFinished;
        public event EventHandler<MethodIDEventArgs> MethodFinished { add { lock (locker) { localMethodFinished += value; } } remove { lock (locker) { localMethodFinished -= value; } } }
        private void RaiseMethodFinished(MethodIDEventArgs args) { EventHandler<MethodIDEventArgs> handler = localMethodFinished; if (handler != null) { handler(this, args); } }

        private EventHandler<OverlapStatusChangedArgs> localOverlapStatusChanged;
        public event EventHandler<OverlapStatusChangedArgs> OverlapStatusChanged { add { lock (locker) { localOverlapStatusChanged += value; } } remove { lock (locker) { localOverlapStatusChanged -= value; } } }
        private void RaiseOverlapStatusChanged(OverlapStatusChangedArgs args) { EventHandler<OverlapStatusChangedArgs> handler = localOverlapStatusChanged; if (handler != null) { handler(this, args); } }

        private EventHandler<ErrorArgs> localError;
        public event EventHandler<ErrorArgs> Error { add { lock (locker) { localError += value; } } remove { lock (locker) { localError -= value; } } }
        private void RaiseError(ErrorArgs args) { EventHandler<ErrorArgs> handler = localError; if (handler != null) { handler(this, args);}}
  
        private EventHandler<InjectedArgs> localInjected;
        public event EventHandler<InjectedArgs> Injected { add { lock (locker) { localInjected += value; } } remove { lock (locker) { localInjected -= value; } } }
        private void RaiseInjected(InjectedArgs args) { EventHandler<InjectedArgs> handler = localInjected; if (handler != null) { handler(this, args); } }
        #endregion

        /// <summary>
        /// Subscribers hear the error first; then the state moves to Aborting, and AbortRun stops
        /// the worker, empties the queue and aborts every engine.
        /// </summary>
        private void OnError(object sender, ErrorArgs args)
        {
            Debug.LogError("start");
            RaiseError(args);
            Debug.LogError("aborting");
            SetRunState(palRunStatus.Aborting);
            AbortRun();
            Debug.LogError("end");
        }

        /// <summary>
        /// These handlers forward engine events unchanged, so subscribers never attach to
        /// individual engines, whose subscriptions come and go with each run.
        /// </summary>
        private void OnMethodStarted(object sender, MethodIDEventArgs args)
        {
            RaiseMethodStarted(args);
        }

        private void OnMethodFinished(object sender, MethodIDEventArgs args)
        {
            RaiseMethodFinished(args);
        }

        private void OnOverlapStatusChanged(object sender, OverlapStatusChangedArgs args)
        {
            RaiseOverlapStatusChanged(args);
        }

        private void OnInjected(object sender, InjectedArgs args)
        {
            RaiseInjected(args);
        }


        public MethodDistributor()
        {
            //The subengines must be created here to avoid cross-thread exceptions
            //while using sub engine information in the public interface properties.
            Rose.Create();
            Tim.Create();
            Core.Create();
        }

        /// <summary>
        /// The worker starts before the list is enqueued; a second call while the worker is alive
        /// only enqueues.
        /// </summary>
        public void AddMethodList(Method[] list)
        {
            if (distributeMethods == null)
            {
                distributeMethods = new System.Threading.Thread(DistributeMethodsWorker);
                distributeMethods.Name = "DistributeMethodsWorker";
                distributeMethods.Start();
            }
            this.methodQueue.EnqueueList(list);
        }

        /// <summary>
        /// Auto-reset, so each Done handler's Set releases exactly one WaitOne blocked in a Run
        /// method.
        /// </summary>
        private AutoResetEvent runSync = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset stop flag polled with WaitOne(0); it stays set until the worker resets it
        /// on exit.
        /// </summary>
        private readonly ManualResetEvent exitThread = new ManualResetEvent(false);
        /// <summary>
        /// Polls about once per millisecond until exitThread is set. A Normal method goes to Core
        /// and everything pending runs. A Timing method waits while Core still holds methods. It
        /// also stays at the head, with the engines run instead, while Tim already queues a method
        /// with the same digest; otherwise it goes to Tim. An Overlap method waits until Tim and
        /// Core are empty and then moves to Rose without a run, so consecutive Overlap methods
        /// gather in Rose until a later method or an empty queue triggers StartRun.
        /// </summary>
        private void DistributeMethodsWorker()
        {
            ExitPoint exitpoint = ExitPoint.Zero;
            while (!exitThread.WaitOne(0))
            {
                //There are methods waiting to be run.
                if (methodQueue.Count > 0)
                {
                    // Peek rather than Dequeue: the method stays at the head until a MoveTo call
                    // places it, so each waiting branch re-examines it on the next pass.
                    Method method = (Method)methodQueue.Peek();
                    // Re-evaluated on every pass, so the type can change between passes, for
                    // example from Timing to Overlap once the TimingInformation store reports its
                    // ID as available.
                    MethodType methodType = method.GetMethodType();
                    if (methodType == MethodType.Normal)
                    {
                        MoveToCore();
                        StartRun(exitpoint);
                    }
                    else if (methodType == MethodType.Timing)
                    {
                        //A method is currently being run so we wait.
                        if (EngineMethodCount(Core.Instance()) > 0)
                        {
                            StartRun(ExitPoint.One);
                        }
                        else if (AlreadyInTQ(method))
                        {
                            StartRun(ExitPoint.Two);
                        }
                        else
                        {
                            MoveToTim();
                            StartRun(ExitPoint.Three);
                        }
                    }
                    else if (EngineMethodCount(Tim.Instance()) > 0)
                    {
                        //TQ has some methods in the queue.
                        StartRun(ExitPoint.Four);
                    }
                    else if (EngineMethodCount(Core.Instance()) > 0)
                    {
                        StartRun(ExitPoint.Five);
                    }
                    else
                    {
                        MoveToRose();
                    }
                }
                //Wait for the engines to finish.
                else if (EngineMethodCount(Tim.Instance()) + EngineMethodCount(Rose.Instance()) + EngineMethodCount(Core.Instance()) > 0)
                {
                    StartRun(ExitPoint.Six);
                }

                //Don't run too fast.
                Thread.Sleep(1);
            }
            // Both events are reset on exit so a worker started later sees neither a stale stop
            // flag nor a leftover Set from StopDistribution.
            Debug.LogWarning("runSync.Reset()");
            runSync.Reset();
            Debug.LogWarning("exitThread.Reset()");
            exitThread.Reset();
        }

        /// <summary>
        /// A missing engine counts as holding zero methods.
        /// </summary>
        int EngineMethodCount(ISubEngine engine)
        {
            int result = 0;
            if (engine != null)
            {
                result = engine.MethodCount;
            }
            return result;
        }

        /// <summary>
        /// Engines run strictly one after another because each Run method blocks on runSync.
        /// exitThread is checked before each step, so a stop between engines skips the rest.
        /// Running is raised even when every engine is empty, in which case each Run returns at
        /// once.
        /// </summary>
        private void StartRun(ExitPoint exit)
        {
            if (!exitThread.WaitOne(0))
            {
                SetRunState(palRunStatus.Running);
            }
            if (!exitThread.WaitOne(0))
            {
                RunRose();
            }
            if (!exitThread.WaitOne(0))
            {
                RunTim();
            }
            if (!exitThread.WaitOne(0))
            {
                RunCore();
            }
        }

        /// <summary>
        /// Dequeues the method the worker just peeked at; when Rose is missing or a stop is
        /// pending, the method stays queued.
        /// </summary>
        private void MoveToRose()
        {
            if (!exitThread.WaitOne(0))
            {
                Rose rose = Rose.Instance();
                if (rose != null)
                {
                    rose.AddMethod((Method)methodQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Does nothing when Rose holds no methods. Handlers are attached before Start so no early
        /// event is missed, and Rose_Done detaches them all, so repeated runs never stack duplicate
        /// subscriptions. Only Rose also forwards OverlapStatusChanged.
        /// </summary>
        private void RunRose()
        {
            Rose rose = Rose.Instance();
            if (rose != null)
            {
                if (rose.MethodCount > 0)
                {
                    rose.Done += Rose_Done;
                    rose.MethodStarted += OnMethodStarted;
                    rose.MethodFinished += OnMethodFinished;
                    rose.Error += OnError;
                    rose.Injected += OnInjected;
                    rose.OverlapStatusChanged += OnOverlapStatusChanged;
                    PalDriver pal = PalDriver.Instance();
                    if (pal != null)
                    {
                        // The driver's owner is set before the engine starts, and each Done
                        // handler hands it back to MainEngine.
                        pal.Owner = DriverOwner.Rose;
                        rose.Start(pal);
                    }

                    Debug.LogWarning("runSync.WaitOne() - start");
                    runSync.WaitOne();//Wait here until the engine is done
                    Debug.LogWarning("runSync.WaitOne() - end");
                }
            }
        }

        /// <summary>
        /// Runs when Rose reports completion: returns the driver to MainEngine, detaches every
        /// handler RunRose attached, wakes the worker, and reports Idle once both the method queue
        /// and Rose's buffers are empty.
        /// </summary>
        private void Rose_Done(object sender, DoneEventArgs args)
        {
            if (args.Driver != null)
            {
                args.Driver.Owner = DriverOwner.MainEngine;
            }
            if (sender != null)
            {
                Rose engine = (Rose)sender;
                engine.MethodFinished -= OnMethodFinished;
                engine.MethodStarted -= OnMethodStarted;
                engine.Error -= OnError;
                engine.Injected -= OnInjected;
                engine.OverlapStatusChanged -= OnOverlapStatusChanged;
                engine.Done -= Rose_Done;
            }

            // Skipped once StopDistribution has cleared distributeMethods, so a Done arriving
            // after the worker was joined leaves no Set behind to wake a later worker early.
            if ((runSync != null) && (distributeMethods != null))
            {
                Debug.LogWarning("runSync.Set()");
                runSync.Set();
            }

            if (methodQueue.Count == 0 && EngineBuffersEmpty(Rose.Instance()))
            {
                Debug.LogWarning("SetRunState(palRunStatus.Idle)");
                SetRunState(palRunStatus.Idle);
            }
        }

        private void MoveToTim()
        {
            if (!exitThread.WaitOne(0))
            {
                Tim tim = Tim.Instance();
                if (tim != null)
                {
                    tim.AddMethod((Method)methodQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Matches by Digest, not by Method ID, so two list entries built from the same method XML
        /// count as the same.
        /// </summary>
        private bool AlreadyInTQ(Method method)
        {
            bool result = false;
            Tim tim = Tim.Instance();
            if (tim != null)
            {
                result = tim.DigestIsInQueue(method.Digest);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as RunRose without overlap status forwarding; Tim_Done undoes the
        /// subscriptions and releases runSync.
        /// </summary>
        private void RunTim()
        {
            Tim tim = Tim.Instance();
            if (tim != null)
            {
                if (tim.MethodCount > 0)
                {

                    tim.Done += Tim_Done;
                    tim.MethodStarted += OnMethodStarted;
                    tim.MethodFinished += OnMethodFinished;
                    tim.Error += OnError;
                    tim.Injected += OnInjected;
                    PalDriver pal = PalDriver.Instance();
                    if (pal != null)
                    {
                        pal.Owner = DriverOwner.Core;
                        tim.Start(pal);
                    }
                    Debug.LogWarning("runSync.WaitOne() - start");
                    runSync.WaitOne();//Wait here until the engine is done
                    Debug.LogWarning("runSync.WaitOne() - end");

                }
            }
        }

        /// <summary>
        /// Mirrors Rose_Done for Tim; in addition, when runSync is null a new event is created
        /// instead of a Set.
        /// </summary>
        private void Tim_Done(object sender, DoneEventArgs args)
        {
            if (args.Driver != null)
            {
                args.Driver.Owner = DriverOwner.MainEngine;
            }
            if (sender != null)
            {
                Tim engine = (Tim)sender;
                engine.Done -= Tim_Done;
                engine.MethodFinished -= OnMethodFinished;
                engine.MethodStarted -= OnMethodStarted;
                engine.Error -= OnError;
                engine.Injected -= OnInjected;
            }
            if (runSync != null && distributeMethods != null)
            {

                Debug.LogWarning("runSync.Set()");
                runSync.Set();
            }
            else if (runSync == null)
            {
                Debug.LogWarning("new sync");
                runSync = new AutoResetEvent(false);
            }
            if (methodQueue.Count == 0 && EngineBuffersEmpty(Tim.Instance()))
            {
                SetRunState(palRunStatus.Idle);
            }
        }

        /// <summary>
        /// Normal methods go straight to Core, without the waiting checks used for Timing and
        /// Overlap methods.
        /// </summary>
        private void MoveToCore()
        {
            if (!exitThread.WaitOne(0))
            {
                Core core = Core.Instance();
                if (core != null)
                {
                    core.AddMethod((Method)methodQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Same pattern as RunTim; Core_Done releases the worker.
        /// </summary>
        private void RunCore()
        {
            Core core = Core.Instance();
            if (core != null)
            {
                if (core.MethodCount > 0)
                {
                    core.Done += Core_Done;
                    core.MethodStarted += OnMethodStarted;
                    core.MethodFinished += OnMethodFinished;
                    core.Error += OnError;
                    core.Injected += OnInjected;
                    PalDriver pal = PalDriver.Instance();
                    if (pal != null)
                    {
                        pal.Owner = DriverOwner.Core;
                        core.Start(pal);
                    }
                    Debug.LogWarning("runSync.WaitOne() - start");
                    runSync.WaitOne();//Wait here until the engine is done
                    Debug.LogWarning("runSync.WaitOne() - end");
                }
            }
        }

        /// <summary>
        /// Mirrors Tim_Done for Core; Idle is reported only when the queue and Core's buffers are
        /// both empty.
        /// </summary>
        private void Core_Done(object sender, DoneEventArgs args)
        {
            if (args.Driver != null)
            {
                args.Driver.Owner = DriverOwner.MainEngine;
            }
            if (sender != null)
            {
                Core engine = (Core)sender;
                engine.Done -= Core_Done;
                engine.MethodFinished -= OnMethodFinished;
                engine.MethodStarted -= OnMethodStarted;
                engine.Error -= OnError;
                engine.Injected -= OnInjected;
            }
            if (runSync != null && distributeMethods != null)
            {
                Debug.LogWarning("runSync.Set()");
                runSync.Set();

            }
            if ((methodQueue.Count == 0) && EngineBuffersEmpty(Core.Instance()))
            {
                SetRunState(palRunStatus.Idle);
            }
        }

        #region AbortRun
        /// <summary>
        /// The worker is stopped first so it cannot move more methods into engines while the queue
        /// is cleared and the engines abort. Idle is raised only if every engine reports empty
        /// buffers afterwards.
        /// </summary>
        internal void AbortRun()
        {
            StopDistribution();
            methodQueue.Clear();
            AbortEngine(Rose.Instance());
            AbortEngine(Tim.Instance());
            AbortEngine(Core.Instance());
            if (EngineBuffersEmpty(Rose.Instance()) && EngineBuffersEmpty(Tim.Instance()) && EngineBuffersEmpty(Core.Instance()))
            {
                SetRunState(palRunStatus.Idle);
            }
        }

        /// <summary>
        /// Treats a missing engine as empty, so its absence never blocks the move to Idle.
        /// </summary>
        private bool EngineBuffersEmpty(ISubEngine engine)
        {
            bool result = true;
            if (engine != null)
            {
                result = engine.BuffersEmpty;
            }
            return result;
        }

        private void AbortEngine(ISubEngine engine)
        {
            if (engine != null)
            {
                engine.AbortRun();
            }
            else
            {
                Debug.LogWarning("engine is null");
            }
        }
        #endregion AbortRun

        #region StopRun
        private void StopEngine(ISubEngine engine)
        {
            if (engine != null)
            {
                engine.StopRun();
            }
            else
            {
                Debug.LogWarning("engine is null");
            }
        }

        /// <summary>
        /// runSync is set so a worker blocked in a Run method wakes up and sees exitThread.
        /// Otherwise Join would wait until the engine finished. Join must not run on the worker
        /// thread itself. Without a worker nothing is set, since no worker would reset it.
        /// </summary>
        private void StopDistribution()
        {
            if (distributeMethods != null)
            {
                exitThread.Set();
                runSync.Set();
                distributeMethods.Join();
                distributeMethods = null;
            }
        }

        /// <summary>
        /// Same sequence as AbortRun, but each engine gets StopRun instead of AbortRun.
        /// </summary>
        internal void StopRun()
        {
            StopDistribution();
            methodQueue.Clear();
            StopEngine(Rose.Instance());
            StopEngine(Tim.Instance());
            StopEngine(Core.Instance());
            if (EngineBuffersEmpty(Rose.Instance()) && EngineBuffersEmpty(Tim.Instance()) && EngineBuffersEmpty(Core.Instance()))
            {
                SetRunState(palRunStatus.Idle);
            }
        }
        #endregion StopRun

        /// <summary>
        /// Returns an empty string and logs a warning when Rose does not exist.
        /// </summary>
        public string GetOverlapStatus()
        {
            string result = "";
            Rose rose = Rose.Instance();
            if (rose != null)
            {
                result = rose.GetOverlapStatus();
            }
            else
            {
                Debug.LogWarning("Rose is null");
            }
            return result;
        }

        #region IDisposable Members

        /// <summary>
        /// Stops the worker before disposing the engines, so no Run method is still blocked on an
        /// engine being disposed; a missing engine only logs a warning.
        /// </summary>
        public void Dispose()
        {
            StopDistribution();
            methodQueue.Clear();

            SingletonDispose(Rose.Instance());
            SingletonDispose(Tim.Instance());
            SingletonDispose(Core.Instance());
        }

        private void SingletonDispose(IDisposable engine)
        {
            if (engine != null)
            {
                engine.Dispose();
            }
            else
            {
                Debug.LogWarning("engine is null");
            }
        }

        #endregion
    }
}
