/*
 * Times an instrument step of one method. Run starts a single worker thread that raises the
 * overlap status when no sibling ends later, waits until BeginTime, sleeps for Duration and then
 * reports completion through base Run. Siblings are the other resources of the same method;
 * stopping or aborting this step passes the signal on to them. The volatile stopped and aborted
 * flags and the stopSet and runSleep events carry stop and abort requests from other threads to
 * the worker.
 */
using System;
using System.Collections;
using System.Threading;
using DRASAREX.Debugging;
using System.Xml;

namespace TELBEZO.SYTAREX.Overlap
{
    class InstrumentMethodResource : MethodResource
    {

        #region [Fields]
        /// <summary>
        /// Null until Run starts the worker and never reset afterwards; SignalToStop and Abort use
        /// it to know whether a worker exists to wake.
        /// </summary>
        private Thread taskRun;
        private readonly ArrayList siblings;
        private volatile bool stopped;
        private volatile bool aborted;
        private volatile bool isExecuting;
        private readonly System.Object syncRun = new System.Object();
        /// <summary>
        /// Set by SignalToStop and Abort; RunThread tests it without waiting just before Execute,
        /// so a stop during WaitForStart skips the timed phase.
        /// </summary>
        private readonly AutoResetEvent stopSet = new AutoResetEvent(false);
        /// <summary>
        /// Wakes Execute before Duration elapses; a Set made before Execute waits is kept by the
        /// event and ends the wait at once.
        /// </summary>
        private readonly AutoResetEvent runSleep = new AutoResetEvent(false);

        #endregion

        #region [Constructor]

        public InstrumentMethodResource(int index, double offset, Guid guid, string externalID)
            : base(index, offset, guid, externalID)
        {
            // Synchronized because the worker clears the list while stop and abort calls on other
            // threads walk it under SyncRoot.
            siblings = ArrayList.Synchronized(new ArrayList());
        }
        #endregion

        #region [Properties]

      
        public bool Running
        {
            get
            {
                return taskRun != null;
            }
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// Run the task
        /// </summary>
        public override void Run()
        {
            // The lock makes concurrent Run calls start at most one worker; later calls do
            // nothing.
            lock (syncRun)
            {
                if (taskRun == null)
                {
                    taskRun = new Thread(RunThread);
                    taskRun.Name = string.Format("Instrument RunThread {0}.{1}", ExternalID, Index);
                    taskRun.Start();
                }
            }
        }

        public void SignalToStop(bool lastResource)
        {
            // Ignored while the timed phase runs, so a stop cannot shorten an executing step;
            // within this class only Abort can.
            if (!isExecuting)
            {
                stopped = true;
                stopSet.Set();
                // Stops PAL and Resource siblings from last to first, then clears the list so a
                // repeated stop reaches them only once; instrument siblings are not stopped here.
                if (siblings.Count > 0)
                {
                    lock (siblings.SyncRoot)
                    {
                        for (int i = siblings.Count - 1; i >= 0; i--)
                        {
                            MethodResource ms = (MethodResource)siblings[i];
                            Debug.LogWarning(string.Format("Stopping sibling {0} {1}", ms.ExternalID, ms.Index));
                            if (ms is PalMethodResource)
                            {
                                ((PalMethodResource)ms).SignalToStop(lastResource);
                            }
                            if (ms is ResourceMethodResource)
                            {
                                ((ResourceMethodResource)ms).SignalToStop(lastResource);
                            }
                        }
                    }
                    siblings.Clear();
                }
                //If the thread has not been set to work, set the done state.
                if (taskRun != null)
                {
                    // A worker still in WaitForStart notices stopped within one 250 ms poll and
                    // then skips Execute because stopSet is set.
                    runSleep.Set();
                }
                else
                {
                    base.Run();
                }
            }
        }

        public bool Stopped
        {
            get
            {
                return stopped;
            }
        }

        public bool Aborted
        {
            get
            {
                return aborted;
            }
        }

        public void AddSiblings(Array sibs)
        {
            siblings.AddRange(sibs);
            // The array passed in holds every resource of the method including this one; removing
            // this instance keeps stop and abort from looping back to it.
            siblings.Remove(this);  //Remove this engine from our lists of siblings.
        }


        /// <summary>
        /// Run
        /// </summary>
        private void RunThread()
        {
            try
            {
                if (aborted == false && stopped == false)
                {
                    try
                    {
                       
                        RaiseOverlapStatusChanged();

                        WaitForStart();

                        // A zero timeout tests the event without blocking and, being auto-reset,
                        // consumes the signal.
                        if (stopSet.WaitOne(0, false) == false)
                        {
                            Execute();
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        Debug.LogWarning(string.Format("{0} {1} Thread Aborted: {2}", ExternalID, Index, e.ToString()));

                    }
                    catch (ThreadInterruptedException e)
                    {
                        Debug.LogWarning(string.Format("{0} {1} Thread Interrupted: {2}", ExternalID, Index, e.ToString()));
                    }
                }
            }
            finally
            {
                // Completion is reported here whether the step ran, was skipped because of a stop
                // or abort, or was ended by an interrupt or thread abort.
                siblings.Clear();
                base.Run();
            }

        }

        /// <summary>
        /// Wait until it is time to run.
        /// </summary>
        private void WaitForStart()
        {
            // The event is never signalled, so each WaitOne is a 250 ms sleep and a stop or abort
            // is noticed within about that time. BeginTime is compared with the current UTC time;
            // a step due 2 s from now loops about eight times.
            using (AutoResetEvent waitCanceler = new AutoResetEvent(false))
            {
                while (DateTime.Now.ToUniversalTime() < BeginTime &&
                     stopped == false && aborted == false)
                {
                    waitCanceler.WaitOne(250, false);
                }
            }

        }

        public bool IsExecuting
        {
            get { return isExecuting; }
        }

        /// <summary>
        /// Wait until the method is over or we're aborted.
        /// </summary>
        private void Execute()
        {
            try
            {
                isExecuting = true;
                // Sleeps Duration seconds, for example 12.5 s for Duration 12.5, unless Abort sets
                // runSleep; isExecuting meanwhile makes SignalToStop a no-op.
                runSleep.WaitOne(TimeSpan.FromSeconds(Duration), false);
            }
            finally
            {
                isExecuting = false;
            }
        }


        public void ToXml(XmlElement parent)
        {
            base.ToXml(parent);
        }

        public void Abort()
        {
            // A step that is already aborted returns at once; this ends the recursion between
            // instrument steps that are each other's siblings.
            if (aborted)
                return;
            // Unlike SignalToStop this acts while executing, aborts instrument siblings too and
            // keeps the sibling list. When no worker exists nothing reports completion here; a
            // later Run sees aborted and reports it from the finally block.
            aborted = true;
            stopSet.Set();
            if (siblings.Count > 0)
            {
                lock (siblings.SyncRoot)
                {
                    for (int i = siblings.Count - 1; i >= 0; i--)
                    {
                        MethodResource ms = (MethodResource)siblings[i];
                        Debug.LogWarning(string.Format("Aborting sibling {0} {1}", ms.ExternalID, ms.Index));
                        if (ms is PalMethodResource)
                        {
                            ((PalMethodResource)ms).Abort();
                        }
                        if (ms is ResourceMethodResource)
                        {
                            ((ResourceMethodResource)ms).Abort();
                        }
                        // Siblings here can be other instrument steps, which are aborted too.
                        if (ms is InstrumentMethodResource)
                        {
                            ((InstrumentMethodResource)ms).Abort();
                        }
                    }
                }
            }
            if (taskRun != null)
            {
                runSleep.Set();
            }
        }



        /// <summary>
        /// Raises the overlap status through the Rose singleton only when no sibling's EndTime is
        /// later than this one's: sibling EndTimes of 10 and 12 against 14 here raise it, a sibling
        /// at 15 does not, and equal EndTimes both raise.
        /// </summary>
        private void RaiseOverlapStatusChanged()
        {
            if (siblings != null)
            {
                bool isEarlier = false;
                lock (siblings.SyncRoot)
                {
                    foreach (MethodResource resource in siblings)
                    {
                        if (resource.EndTime > this.EndTime)
                        {
                            isEarlier = true;
                            break;
                        }
                    }
                }
                if (isEarlier == false)
                {
                    Rose rose = Rose.Instance();
                    if (rose != null)
                    {
                        rose.RaiseOverlapStatusChanged();
                    }
                    else
                    {
                        Debug.LogError("Rose==null");
                    }
                }
            }
        }

        #endregion
    }
}
