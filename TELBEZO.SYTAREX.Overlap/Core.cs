using System;
using System.Collections;
using System.Threading;
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class Core : ISubEngine, IDisposable
    {
        protected Core()
        {
        }

        private static Core instance;
        private readonly object locker = new object();

        /// <summary>
        /// Returns null before Create and after Dispose.
        /// </summary>
        public static Core Instance()
        {
            return instance;
        }

        /// <summary>
        /// Only one instance may exist at a time. Create throws if one is present, until Dispose
        /// clears it.
        /// </summary>
        public static Core Create()
        {
            if (instance != null)
            {
                Debug.LogError("You can create only one instance of Core.");
                throw new ApplicationException("You can create only one instance of Core.");
            }

            instance = new Core();
            return instance;
        }


        public static bool IsNull()
        {
            return (instance == null);
        }



        #region RunInformation Delegates

        /// <summary>
        /// A synchronized wrapper, because the queue is filled by callers and drained by the run
        /// thread.
        /// </summary>
        private readonly Queue methodQueue = Queue.Synchronized(new Queue());
        private PalDriver localDriver = null;
        private Method activeMethod = null;
        /// <summary>
        /// Set only while AbortRun is running. Other members read it to tell an abort apart from a
        /// normal finish.
        /// </summary>
        private readonly ManualResetEvent abortRun = new ManualResetEvent(false);

        private bool disposed;

        private EventHandler<MethodIDEventArgs> localMethodStarted;
        public event EventHandler<MethodIDEventArgs> MethodStarted
        {
            // Subscriptions are changed under one lock because the driver and run threads raise
            // events concurrently with callers.
            add { lock (locker) localMethodStarted += value; }
            remove { lock (locker) localMethodStarted -= value; }
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave a null delegate. Handlers run on whichever thread raises the event.
        /// </summary>
        private void RaiseMethodStarted(MethodIDEventArgs args)
        {
            EventHandler<MethodIDEventArgs> handler = this.localMethodStarted;
            if (handler != null)
                handler(this, args);
        }

        private EventHandler<MethodIDEventArgs> localMethodFinished;
        public event EventHandler<MethodIDEventArgs> MethodFinished
        {
            add { lock (locker) localMethodFinished += value; }
            remove { lock (locker) localMethodFinished -= value; }
        }

        private void RaiseMethodFinished(MethodIDEventArgs args)
        {
            EventHandler<MethodIDEventArgs> handler = this.localMethodFinished;
            if (handler != null)
                handler(this, args);
        }

        private EventHandler<DoneEventArgs> localDone;
        public event EventHandler<DoneEventArgs> Done
        {
            add { lock (locker) localDone += value; }
            remove { lock (locker) localDone -= value; }
        }

        private void RaiseDone(DoneEventArgs args)
        {
            EventHandler<DoneEventArgs> handler = this.localDone;
            if (handler != null)
                handler(this, args);
        }

        private EventHandler<ErrorArgs> localError;

        /// <summary>
        /// Raised asynchronously so the run thread is not blocked by the receiving object.
        /// </summary>      
        public event EventHandler<ErrorArgs> Error
        {
            add { lock (locker) localError += value; }
            remove { lock (locker) localError -= value; }
        }

        private void RaiseError(ErrorArgs args)
        {
            // Errors are not reported while an abort is in progress.
            if (!abortRun.WaitOne(0, false))
            {
                EventHandler<ErrorArgs> handler = this.localError;

                // Runs each handler asynchronously so the thread raising the error does not wait on
                // subscribers.
                if (handler != null)
                    foreach (EventHandler<ErrorArgs> target in handler.GetInvocationList())
                        target.BeginInvoke(this, args, null, null);
            }

        }

        private EventHandler<InjectedArgs> localInjected;
        public event EventHandler<InjectedArgs> Injected
        {
            add { lock (locker) localInjected += value; }
            remove { lock (locker) localInjected -= value; }
        }

        private void RaiseInjected(InjectedArgs args)
        {
            EventHandler<InjectedArgs> handler = this.localInjected;
            if (handler != null)
                handler(this, args);
        }


        #endregion

        /// <summary>
        /// Queue a method to run.
        /// </summary>
        /// <param name="method"></param>
        public void AddMethod(Method method)
        {
            methodQueue.Enqueue(method);
        }
        
        /// <summary>
        /// How many methods are currently in the queue.
        /// </summary>
        public int MethodCount
        {
            // -1 signals that there is no queue.
            get
            {
                if (methodQueue == null)
                    return -1;
                else
                    return methodQueue.Count;
            }
        }
        
        /// <summary>
        /// If the method buffers are empty.
        /// </summary>
        public bool BuffersEmpty
        {
            get
            {
                return methodQueue.Count == 0;
            }
        }
        
        /// <summary>
        /// You must create the driver and pass it in.
        /// </summary>
        /// <param name="driver"></param>
        public void Start(PalDriver driver)
        {
            // Start is ignored while a driver is active. Only a finished or aborted run clears
            // localDriver.
            if (localDriver == null)
            {
                // The flag is cleared before the status hook is attached, so early status events
                // are not dropped as if an abort were in progress.
                abortRun.Reset();
                localDriver = driver;

                // Hook into event notifications from the driver
                localDriver.StatusInfo += OnStatusEvent;

                Thread runThread = new Thread(RunThreadWorker);
                runThread.Name = "RunThreadWorker";
                runThread.Start();
            }
        }

        /// <summary>
        /// Sends every queued method in order, then ends when the queue is empty. Methods added
        /// afterwards are not sent until Start runs again. A rejected method clears the rest of the
        /// queue, and the exception is logged and raised as Error rather than passed to the caller
        /// of Start.
        /// </summary>
        private void RunThreadWorker()
        {
            try
            {
                while (methodQueue.Count > 0)
                {
                    Method method = (Method)methodQueue.Dequeue();
                    
                    palMethodValidate retVal = localDriver.StartMethod(method.ToString(), method.Arguments.Arguments);
                    if (retVal == palMethodValidate.palValOK)
                    {
                        activeMethod = method;
                        this.RaiseMethodStarted(new MethodIDEventArgs(this.activeMethod.ExternalID));
                    }
                    else
                    {
                        // Clears the remaining methods so that none run after a failed start.
                        methodQueue.Clear();
                        Debug.LogError(String.Format("An error occured while starting a method ID: {0}, error: {1}",
                                                    method.ExternalID, retVal));
                        throw new ApplicationException(String.Format("An error occured while starting a method ID: {0}, error: {1}",
                                                    method.ExternalID, retVal));
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                this.RaiseError(new ErrorArgs(palLastError.Unknown, e.Message));
            }
        }

        /// <summary>
        /// Detaches from the driver first so that no further status events reach this instance for
        /// the finished run.
        /// </summary>
        private void MethodStatusFinished()
        {
            // Detach
            if (localDriver != null)
                localDriver.StatusInfo -= this.OnStatusEvent;

            // MethodFinished is suppressed during an abort, but Done below is still raised.
            if (activeMethod != null && !abortRun.WaitOne(0, false))
                this.RaiseMethodFinished(new MethodIDEventArgs(this.activeMethod.ExternalID));

            activeMethod = null;
            // Done receives the driver before the field is cleared. Clearing it lets Start accept
            // a new driver.
            this.RaiseDone(new DoneEventArgs(localDriver));
            localDriver = null;
        }


        /// <summary>
        /// Stops sending further queued methods while a driver is active.
        /// </summary>
        public void StopRun()
        {
            // The method already handed to the driver keeps running. Only the methods still
            // waiting are dropped.
            if (localDriver != null)
                methodQueue.Clear();
        }

       
        /// <summary>
        /// Aborts the current run and empties the queue.
        /// </summary>
        public void AbortRun()
        {
            // WaitOne with a zero timeout only tests the flag without blocking. A second AbortRun
            // while one is in progress does nothing.
            if (!abortRun.WaitOne(0, false))
            {
                // Set the abort run event.
                abortRun.Set();

                // Empty the buffer
                methodQueue.Clear();

                // Abort the driver and give up control of the thread until aborted
                if (localDriver != null)
                    localDriver.AbortAndWait();

                // Run the finished as if it received the message normally
                MethodStatusFinished();

                // Reset the abort run event.
                abortRun.Reset();
            }
            // else the port has already been aborted
        }

        #region Catch up/down Events


        private void OnErrorEvent(object sender, ErrorEventArgs args)
        {
            if (args.Error != palError.palErrorNoError)
            {
                this.RaiseError(new ErrorArgs(palLastError.Unknown, args.Description));
            }
        }

        private void OnStatusEvent(object sender, StatusEventArgs args)
        {
            // While an abort is in progress, driver status is ignored because AbortRun performs
            // the finishing steps itself.
            if (!abortRun.WaitOne(0, false))
            {
                switch (args.Status)
                {
                    // Plain OK status carries nothing to report.
                    case palStatus.palStatusOK:
                        break;
                    case palStatus.palStatusMethError:
                        this.RaiseError(new ErrorArgs(args.Status, args.Description));
                        break;
                    case palStatus.palStatusInjected:
                        this.RaiseInjected(new InjectedArgs(this.activeMethod.ExternalID));
                        break;
                    // The driver's finish status is the only normal path that ends a run and frees
                    // the engine for another Start.
                    case palStatus.palStatusMethodFinish:
                        MethodStatusFinished();
                        break;
                    case palStatus.palStatusDisconnected:
                        this.RaiseError(new ErrorArgs(args.Status, args.Description));
                        break;
                    case palStatus.palStatusError:
                        this.RaiseError(new ErrorArgs(args.Status, args.Description));
                        break;
                    case palStatus.palStatusPortInUse:
                        this.RaiseError(new ErrorArgs(args.Status, args.Description));
                        break;
                    case palStatus.palStatusPortNa:
                        this.RaiseError(new ErrorArgs(args.Status, args.Description));
                        break;
                }
            }
        }
        #endregion


        #region Implements IDisposable Properly

        /// <summary>
        /// Dispose(bool disposing) Executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, you should not reference other
        /// objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Lets Create make a new instance after this one is disposed.
                    instance = null;
                }

                this.disposed = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// This class implements a Dispose(void) and a Dispose(bool) pattern.
        /// </summary>
        public void Dispose()
        {
            // The call tells Dispose that the method call originated from outside the class.
            Dispose(true);

            // Ensures that object's Finalizer method is not called.
            GC.SuppressFinalize(this);
        }
        #endregion

        #endregion
    }
}
