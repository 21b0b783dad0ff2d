using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using DRASAREX.Debugging;
using Debug = DRASAREX.Debugging.Debug;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// The timing run: carries out overlap methods that have no timing information yet, atom by
    /// atom, records when each action block opens and closes, and stores the result as the
    /// method's TimingInformation.
    /// </summary>
    internal class Tim : ISubEngine, IDisposable
    {
        protected Tim()
        {
        }

        private static Tim instance;
        private readonly object locker = new object();

        /// <summary>
        /// Returns null before Create and after Dispose.
        /// </summary>
        public static Tim Instance()
        {
            return instance;
        }

        public static Tim Create()
        {
            if (instance != null)
            {
                Debug.LogError("You can create only one instance of Tim.");
                throw new ApplicationException("You can create only one instance of Tim.");
            }

            instance = new Tim();
            return instance;
        }

        public static bool IsNull()
        {
            return (instance == null);
        }

        private readonly Queue methodQueue = Queue.Synchronized(new Queue());
        private PalDriver localDriver;
        /// <summary>
        /// Set by AbortRun and cleared by Start; while set, the run thread stops and errors are not
        /// reported.
        /// </summary>
        private readonly ManualResetEvent abortRun = new ManualResetEvent(false);
        /// <summary>
        /// Set by OnErrorEvent when the driver reports no error for the atom last sent.
        /// </summary>
        private readonly AutoResetEvent atomDone = new AutoResetEvent(false);
        private bool disposed;

        #region Events

        private EventHandler<MethodIDEventArgs> localMethodStarted;
        public event EventHandler<MethodIDEventArgs> MethodStarted
        {
            add { lock (locker) localMethodStarted += value; }
            remove { lock (locker) localMethodStarted -= value; }
        }

        private void RaiseMethodStarted(MethodIDEventArgs args)
        {
            EventHandler<MethodIDEventArgs> handler = localMethodStarted;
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
            EventHandler<MethodIDEventArgs> handler = localMethodFinished;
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
            EventHandler<DoneEventArgs> handler = localDone;
            if (handler != null)
                handler(this, args);
        }

        private EventHandler<ErrorArgs> localError;
        public event EventHandler<ErrorArgs> Error
        {
            add { lock (locker) localError += value; }
            remove { lock (locker) localError -= value; }
        }

        /// <summary>
        /// Raised asynchronously, as Core does, and not while an abort is in progress.
        /// </summary>
        private void RaiseError(ErrorArgs args)
        {
            if (!abortRun.WaitOne(0, false))
            {
                EventHandler<ErrorArgs> handler = localError;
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
            EventHandler<InjectedArgs> handler = localInjected;
            if (handler != null)
                handler(this, args);
        }

        #endregion

        public void AddMethod(Method method)
        {
            methodQueue.Enqueue(method);
        }

        public int MethodCount
        {
            get { return methodQueue.Count; }
        }

        public bool BuffersEmpty
        {
            get { return methodQueue.Count == 0; }
        }

        /// <summary>
        /// True when a queued method has this digest.
        /// </summary>
        public bool DigestIsInQueue(string digest)
        {
            foreach (Method method in methodQueue.ToArray())
            {
                if (method.Digest == digest)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the queued methods one after another on a thread of its own. Ignored while a
        /// driver is held.
        /// </summary>
        public void Start(PalDriver driver)
        {
            if (localDriver == null)
            {
                abortRun.Reset();
                localDriver = driver;
                localDriver.ErrorInfo += OnErrorEvent;
                localDriver.StatusInfo += OnStatusEvent;

                Thread runThread = new Thread(RunThreadWorker);
                runThread.Name = "TimingThreadWorker";
                runThread.Start();
            }
        }

        private void RunThreadWorker()
        {
            try
            {
                while (methodQueue.Count > 0 && !abortRun.WaitOne(0, false))
                {
                    RunMethod((Method)methodQueue.Dequeue());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

            // After an abort, AbortRun finishes the run.
            if (!abortRun.WaitOne(0, false))
            {
                Finish();
            }
        }

        /// <summary>
        /// Carries out the method's atoms, writing into each atom's action blocks the seconds since
        /// the method began at which the atom starts (Offset) and ends (Duration), then stores the
        /// list as the method's timing information. The blocks that a WAIT_OVL closes end when the
        /// wait begins: the PAL is free during the wait.
        /// </summary>
        private void RunMethod(Method method)
        {
            method.PrepareForTimingInformation();
            RaiseMethodStarted(new MethodIDEventArgs(method.ExternalID));

            AtomList list = method.GetActionBlockList();
            Stopwatch clock = Stopwatch.StartNew();
            ActionBlockListAtom pendingBusy = null;
            double busyStart = 0;
            foreach (ActionBlockListAtom atom in list)
            {
                if (abortRun.WaitOne(0, false))
                    return;

                double start = clock.Elapsed.TotalSeconds;
                while (atom.HasOpenActionBlock)
                    atom.SetOffset(Seconds(start));

                string atomValue = atom.AtomValue();
                if (atomValue.StartsWith("SET_BUSY("))
                {
                    pendingBusy = atom;
                    busyStart = start;
                }
                else if (atomValue.StartsWith("SET_INJECTED("))
                {
                    RaiseInjected(new InjectedArgs(method.ExternalID));
                    if (pendingBusy != null)
                    {
                        pendingBusy.SetInjectDuration(Seconds(start - busyStart));
                        pendingBusy = null;
                    }
                }
                else if (atomValue.StartsWith("WAIT_OVL("))
                {
                    while (atom.HasCloseActionBlock)
                        atom.SetDuration(Seconds(start));
                    double wait = Convert.ToDouble(atom.GetParameterValue(1), CultureInfo.InvariantCulture);
                    abortRun.WaitOne(TimeSpan.FromSeconds(wait), false);
                }
                else if (atom.Type != AtomType.Unsupported)
                {
                    localDriver.SendAtom(atomValue);
                    atomDone.WaitOne();
                }

                double end = clock.Elapsed.TotalSeconds;
                while (atom.HasCloseActionBlock)
                    atom.SetDuration(Seconds(end));
            }

            if (abortRun.WaitOne(0, false))
                return;

            list.CalculateTimeSpans();
            TimingInformation.Instance().AddActionBlockList(method.TimingInformationID, list.DocumentElement);
            RaiseMethodFinished(new MethodIDEventArgs(method.ExternalID));
        }

        private static string Seconds(double seconds)
        {
            return seconds.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Detaches from the driver, hands it on with Done and drops it.
        /// </summary>
        private void Finish()
        {
            if (localDriver != null)
            {
                localDriver.ErrorInfo -= OnErrorEvent;
                localDriver.StatusInfo -= OnStatusEvent;
            }

            RaiseDone(new DoneEventArgs(localDriver));
            localDriver = null;
        }

        /// <summary>
        /// The method being timed runs to its end; the queued ones are dropped.
        /// </summary>
        public void StopRun()
        {
            methodQueue.Clear();
        }

        public void AbortRun()
        {
            if (!abortRun.WaitOne(0, false))
            {
                abortRun.Set();
                methodQueue.Clear();
                // Releases a run thread that waits for an atom's reply.
                atomDone.Set();

                if (localDriver != null)
                    localDriver.AbortAndWait();

                Finish();
            }
        }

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
            switch (args.Status)
            {
                case palStatus.palStatusMethError:
                case palStatus.palStatusError:
                case palStatus.palStatusDisconnected:
                case palStatus.palStatusPortInUse:
                case palStatus.palStatusPortNa:
                    RaiseError(new ErrorArgs(args.Status, args.Description));
                    break;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!disposed)
            {
                instance = null;
                disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
