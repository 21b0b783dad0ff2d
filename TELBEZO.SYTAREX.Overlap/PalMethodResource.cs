/*
 * Runs one block of driver command strings (atoms) on its own thread at a scheduled start time.
 * Each atom goes to a PAL driver, and the thread waits for the driver's no-error report before
 * sending the next one. Run subscribes to the driver's events and starts the thread. The thread
 * waits for BeginTime and executes unless a stop was signalled; its finally block then
 * unsubscribes and sets TaskCompleted. SignalToStop and Abort set shared volatile flags and abort
 * the thread, while the siblings list tells a stopping resource whether another started resource
 * is still live. Atoms need SetResourceIndex and then ApplyResourceIndex before running.
 */
namespace TELBEZO.SYTAREX.Overlap
{
    using System;
    using System.Collections;
    using System.Collections.Generic;      //List<T>
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Xml;

    using DRASAREX.Debugging;
    using Debug = DRASAREX.Debugging.Debug;

    /// <summary>
    /// Instances sort by BeginTime through CompareTo, so a sorted list holds the earliest start
    /// first.
    /// </summary>
    internal class PalMethodResource : MethodResource, IComparable<PalMethodResource>
    {
        /// <summary>
        /// Holds the other resources registered through AddSiblings, wrapped as a synchronized list
        /// because the run thread, SignalToStop and Abort all clear it.
        /// </summary>
        private readonly ArrayList siblings;

        /// <summary>
        /// Guards taskRun and localDriver, so that starting the thread and attaching or detaching
        /// the driver happen one at a time.
        /// </summary>
        private readonly object syncRun = new object();
        /// <summary>
        /// Held by the run thread for the whole of Execute.
        /// </summary>
        private readonly object syncStop = new object();
        /// <summary>
        /// Set by SignalToStop and by Abort, and tested once without blocking just before Execute,
        /// so a stop that arrives during the start wait skips every atom.
        /// </summary>
        private readonly AutoResetEvent stopSet = new AutoResetEvent(false);
        /// <summary>
        /// Signalled by OnErrorEvent when the driver reports palErrorNoError; it releases the wait after
        /// each SendAtom.
        /// </summary>
        private readonly AutoResetEvent atomDone = new AutoResetEvent(false);
        /// <summary>
        /// Stays non-null once created and is never reset, so Run starts at most one thread per
        /// instance.
        /// </summary>
        private Thread taskRun;
        /// <summary>
        /// Kept in the order AddAtom received them; Execute sends them in that order.
        /// </summary>
        private readonly List<string> atoms;
        private PalDriver localDriver;

        // all volatile fields are assumed to be shared by multiple threads
        private volatile bool lastPALresource;
        /// <summary>
        /// Text that ApplyResourceIndex substitutes for the placeholder in every atom.
        /// </summary>
        private int resourceIndex;
        /// <summary>
        /// Set only as the last step of RunThread's finally block.
        /// </summary>
        private bool taskCompleted;
        private volatile bool stopped;
        private volatile bool aborted;
        private volatile bool isExecuting;

        public PalMethodResource(int index, double offset, Guid guid, string externalID)
            : base(index, offset, guid, externalID)
        {
            atoms = new List<string>();
            siblings = ArrayList.Synchronized(new ArrayList());
        }

        public bool LastPalResource
        {
            set
            {
                lastPALresource = value;
            }
            get
            {
                return lastPALresource;
            }
        }

        public void SetResourceIndex(int index)
        {
            resourceIndex = index;
        }

        public void ApplyResourceIndex()
        {
            for (int i = 0; i < atoms.Count; i++)
            {
                // For example, with resourceIndex 3, "X(SL.OVL.ResourceIndex)" becomes "X(3)".
                // Once replaced, the placeholder is gone, so calling this again or changing the
                // index afterwards leaves the atoms unchanged.
                atoms[i] = atoms[i].Replace("SL.OVL.ResourceIndex", resourceIndex.ToString());
            }
        }

        public bool TaskCompleted
        {
            get { return taskCompleted; }
        }

        public void AddAtom(string atom)
        {
            // A null atom throws here, because StartsWith is called on it.
            if (atom.StartsWith("WAIT_OVL(") || atom.StartsWith("SET_BUSY("))
            {
                // WAIT_OVL and SET_BUSY are not sent by this resource
                return;
            }

            atoms.Add(atom);
        }

        public bool Running
        {
            // Still true after the thread has finished, because taskRun is never cleared; pair it
            // with TaskCompleted to tell whether the thread is live.
            get { return taskRun != null; }
        }

        public void Run(PalDriver driver)
        {
            if (!stopped)
            {
                lock (syncRun)
                {
                    // Both checks must pass, and UnsubscribeDriverEvents clears localDriver after
                    // a run, so a second call never starts another thread.
                    if (taskRun == null && localDriver == null)
                    {
                        localDriver = driver;
                        // Subscribes before the thread starts, so OnErrorEvent is in place before
                        // the first SendAtom.
                        SubscribeDriverEvents();
                        taskRun = new Thread(RunThread);
                        taskRun.Name = string.Format("PAL RunThread {0}.{1}", this.ExternalID, this.Index);
                        taskRun.Start();
                    }
                }
            }
        }

        private void SubscribeDriverEvents()
        {
            lock (syncRun)
            {
                if (localDriver != null)
                {
                    localDriver.ErrorInfo += OnErrorEvent;
                    localDriver.StatusInfo += OnStatusEvent;
                }
            }
        }

        private void UnsubscribeDriverEvents()
        {
            try
            {
                lock (syncRun)
                {
                    if (localDriver != null)
                    {
                        localDriver.ErrorInfo -= OnErrorEvent;
                        localDriver.StatusInfo -= OnStatusEvent;
                        // Clearing the driver here stops the handlers from being removed twice.
                        localDriver = null;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        public void SignalToStop(bool lastResource)
        {
            // Checked before this resource's thread ends, since its finally clears the siblings.
            bool siblingsHandleReset = GetSiblingsHandleReset();
            // The event is set before the flag, so the zero-timeout check in RunThread sees the
            // stop even while WaitForStart is still looping.
            stopSet.Set();
            stopped = true;

            if (!taskCompleted)
            {
                if (taskRun != null)
                {
                    Debug.LogWarning("taskRun.Abort()");
                    // Join blocks until the thread's finally block has run, so TaskCompleted is
                    // set and the siblings are cleared before the checks below.
                    taskRun.Abort();

                    Debug.LogWarning("taskRun.Join() start");
                    taskRun.Join();
                    Debug.LogWarning("taskRun.Join() done");
                }
                else
                {
                    // With no thread started, the parameterless Run is called here in place of the
                    // run thread's finally block.
                    Run();
                }
            }

            Debug.LogWarning(string.Format("{0} {1} lastResource {2}", this.ExternalID, this.Index, lastResource));
            if (lastResource)
            {
                Debug.LogWarning(string.Format("{0} {1} siblingsHandleReset {2}", this.ExternalID, this.Index, siblingsHandleReset));
                // The driver singleton is aborted only when this is the last resource and no
                // sibling is still running.
                if (!siblingsHandleReset)
                {
                    AbortAndWait();
                }
            }
            siblings.Clear();
        }
         
        private void AbortAndWait()
        {
            PalDriver palDriver = PalDriver.Instance();
            if (palDriver != null)
            {
                palDriver.AbortAndWait();
            }
        }

        public bool Stopped
        {
            get { return stopped; }
        }

        public bool Aborted
        {
            get { return aborted; }
        }

        public void AddSiblings(Array sibs)
        {
            siblings.AddRange(sibs);
            // Removes the first occurrence of this instance, so the list keeps only the other
            // resources.
            siblings.Remove(this);
        }

        private void RunThread()
        {
            try
            {
                if (!aborted && !stopped)
                {
                    try
                    {
                        WaitForStart();

                        lock (syncStop)
                        {
                            StringBuilder status = new StringBuilder();
                            status.AppendFormat("{0} {1} ", this.ExternalID, this.Index);
                            status.AppendFormat("Running: {0} ", this.Running);
                            status.AppendFormat("Aborted: {0} ", this.Aborted);
                            status.AppendFormat("Stopped: {0} ", this.Stopped);

                            // A zero timeout makes this a non-blocking test; if the event is set,
                            // the test also resets it.
                            if (!stopSet.WaitOne(0, false))
                            {
                                Execute();
                            }
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        Debug.LogWarning(string.Format("{0} {1} Thread Aborted: {2} ", this.ExternalID, this.Index, e.ToString()));
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("{0} {1} Thread was aborted or stopped, skipping execution.", this.ExternalID, this.Index));
                }
            }
            finally
            {
                // This runs on every exit, including a thread abort, so unsubscribing, the end of
                // IsExecuting, completion handling and TaskCompleted always happen once the thread
                // ends.
                siblings.Clear();
                UnsubscribeDriverEvents();
                isExecuting = false;
                Run();
                taskCompleted = true;
            }
        }

        private void WaitForStart()
        {
            // BeginTime is compared against the current UTC time, with polling every 250 ms; the
            // loop ends early on a stop or an abort.
            while (DateTime.Now.ToUniversalTime() < this.BeginTime && !stopped && !aborted)
            {
                try
                {
                    Thread.Sleep(250); // 0.25 s
                }
                catch (ThreadInterruptedException e)
                {
                    Debug.LogWarning(string.Format("{0} {1} Thread Interrupted: {2}", this.ExternalID, this.Index, e.ToString()));
                }
            }
        }

        public bool IsExecuting
        {
            get 
            {
                return this.isExecuting;
            }
        }

        private void Execute()
        {
            this.isExecuting = true;
            // Only the block with Index 1 reports the start of the method.
            if (Index == 1)
            {
                RaiseMethodStarted();
            }

            Stopwatch runMonitor = new Stopwatch();
            runMonitor.Start();

            bool waitTimedOut = false;
            foreach (string atom in atoms)
            {
                if (!stopped) // this stop has to be checked
                {
                    // An injection marker is reported through the Rose instance and is never sent
                    // to the driver.
                    if (atom.StartsWith("SET_INJECTED("))
                    {
                        RaiseMethodInjected();
                        continue;
                    }

                    if (!stopped)
                    {
                        localDriver.SendAtom(atom);

                        double elapsedTime = runMonitor.Elapsed.TotalSeconds;
                        // This is the remaining time budget. For example, with Duration 60,
                        // SchedulingSafetyMargin 5 and 20 s elapsed, the wait lasts at most 45 s
                        // before CANCEL is sent.
                        double maxWaitTime = this.Duration + this.SchedulingSafetyMargin - elapsedTime;

                        waitTimedOut = !atomDone.WaitOne(TimeSpan.FromSeconds(maxWaitTime), false);
                        if (waitTimedOut)
                        {
                            localDriver.SendAtom("CANCEL");
                        }
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Received Stop: Skipping Atom: {0} of count {1} (inner)", atom, atoms.Count));
                    }

                    // The total budget is checked after each atom, and the loop breaks once it is
                    // used up, so later atoms are not sent.
                    if (!IsDurationOK(waitTimedOut, runMonitor, atom)) // we allow for a timeout but report back
                    {
                        break;
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("Received Stop: Skipping Atom: {0} of count {1} (outer)", atom, atoms.Count));
                }
            }

            runMonitor.Stop();

            // Only the resource flagged as the last PAL block reports the end of the method.
            if (lastPALresource)
            {
                RaiseMethodFinished();
            }
            isExecuting = false;
        }

        private bool IsDurationOK(bool waitTimedout, Stopwatch runMonitor, string atom)
        {
            bool durationOk = false;

            double elapsedTime = runMonitor.Elapsed.TotalSeconds;
            double maxWaitTime = this.Duration + this.SchedulingSafetyMargin;
            // For example, with Duration 60 and margin 5, an elapsed time of 65 s or more fails
            // the check and raises durationExceeded.
            durationOk = elapsedTime < maxWaitTime;
            if (!durationOk)
            {
                Rose rose = Rose.Instance();
                if (rose != null)
                {
                    rose.RaiseError(new ErrorArgs(palLastError.durationExceeded, 
                        string.Format("The run duration exceeds the scheduled duration ({0:#.##} s > {1} s);" +
                        "scheduling safety margin: {2} s; action block: {3}.{4}; last executed atom: {5}",
                        elapsedTime, Duration,
                        SchedulingSafetyMargin, 
                        ExternalID, Index, 
                        atom)));
                }
                else
                {
                    Debug.LogWarning("Cannot RaiseError, Rose is null");
                }
            }

            return durationOk;
        }

        private void OnErrorEvent(object sender, ErrorEventArgs args)
        {
            // Any other error leaves atomDone unset, so Execute keeps waiting until its time
            // budget runs out and then sends CANCEL, unless a later no-error report arrives.
            if (args.Error == palError.palErrorNoError)
            {
                atomDone.Set();                
            }
            else
            {
                Debug.LogError(string.Format("{0} {1} {2} {3}",
                    args.Error,
                    this.ExternalID,
                    this.Index,
                    args.Description));


                Rose rose = Rose.Instance();
                if (rose != null)
                {
                    rose.RaiseError(new ErrorArgs(args.Error,
                        this.ExternalID + " " + this.Index + " " + args.Description));
                }
                else
                {
                    Debug.LogWarning("Rsoe is null");
                }
            }
        }

        private void OnStatusEvent(object sender, StatusEventArgs args)
        {
        }

        private void RaiseMethodInjected()
        {
            Rose rose = Rose.Instance();
            if (rose != null)
            {
                rose.RaiseInjected(new InjectedArgs(ExternalID));
            }
            else
            {
                Debug.LogError("Rose==null");
            }
        }

        private void RaiseMethodStarted()
        {
            Rose rose = Rose.Instance();
            if (rose != null)
            {
                rose.RaiseMethodStarted(new MethodIDEventArgs(ExternalID));
            }
            else
            {
                Debug.LogError("Rose==null");
            }
        }

        private void RaiseMethodFinished()
        {
            Rose rose = Rose.Instance();
            if (rose != null)
            {
                rose.RaiseMethodFinished(new MethodIDEventArgs(ExternalID));
            }
            else
            {
                Debug.LogError("Rose==null");
            }
        }

        public void ToXml(XmlElement parent)
        {
            base.ToXml(parent);
        }

        public void Abort()
        {
            aborted = true;
            // Unlike SignalToStop, this does not join the thread, so the run thread may still be
            // finishing after Abort returns.
            if (!TaskCompleted)
            {
                if (taskRun != null)
                {
                    stopSet.Set();

                    Debug.LogWarning("taskRun.Abort()");
                    taskRun.Abort();
                }
                siblings.Clear();
            }
        }

        private bool GetSiblingsHandleReset()
        {
            bool result = false;
            lock (siblings.SyncRoot)
            {
                foreach (MethodResource obj in siblings)
                {
                    if (obj is PalMethodResource)
                    {
                        PalMethodResource mr = (PalMethodResource)obj;
                        // A sibling counts only while its thread has been created and has not
                        // completed. The loop breaks on the first match, so the result is true if
                        // any PalMethodResource sibling is live.
                        result = mr.Running && !mr.TaskCompleted;
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        #region IComparable<PalMethodResource> Members

        public int CompareTo(PalMethodResource other)
        {
            return this.BeginTime.CompareTo(other.BeginTime);
        }

        #endregion

        #region object override

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region IEquatable<PalMethodResource> Members

        public bool Equals(PalMethodResource other)
        {
            // Two resources are equal when their GUIDs match; a null argument throws.
            return this.GUID == other.GUID;
        }

        #endregion
    }
}
