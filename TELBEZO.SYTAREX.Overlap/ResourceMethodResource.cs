using System;
using System.Xml;
using System.Collections;
using System.Threading;
using System.Globalization;
// Debug is in DRASAREX
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Resource Method Resource Class
    /// </summary>
    internal class ResourceMethodResource : MethodResource
    {
        #region Ctor

        public ResourceMethodResource(int index, double offset, Guid guid, string externalID, string atom)
            : base(index, offset, guid, externalID)
        {
            SetResourceName(atom);
            siblings = ArrayList.Synchronized(new ArrayList());
        }

        #endregion

        #region thread management

        private Thread taskRun;
        private readonly object syncRun = new object();
        private readonly ArrayList siblings;

        private readonly System.Object eventLocker = new System.Object();

        private void SetResourceName(string atom)
        {
            char[] delimiterChars = { '(', ',', ')' };
            // Splitting on '(' ',' ')' means the token just before the marker is taken as the
            // name. If the marker is the first token, i - 1 is -1 and this throws. If the marker
            // is absent, name stays null. If it appears more than once, the last match wins.
            string[] typeTokens = atom.Split(delimiterChars);
            for (int i = 0; i < typeTokens.Length; i++)
            {
                if (typeTokens[i] == "SL.OVL.ResourceIndex")
                {
                    name = typeTokens[i - 1];
                }
            }
        }

        #region Fields
        private readonly object syncStop = new object();//methodpackage
        private readonly AutoResetEvent stopSet = new AutoResetEvent(false);//methodpackage
        private readonly AutoResetEvent runSleep = new AutoResetEvent(false);//methodpackage
        /// <summary>
        /// Resource Index
        /// </summary>
        private int resourceIndex;
        /// <summary>
        /// Resource name
        /// </summary>
        private string name;
        private volatile bool stopped = false;//methodpackage
        private volatile bool aborted = false;//methodpackage
        /// <summary>
        /// The current state of the Method Resource being processed. 
        /// The initial and current states are determined by the Orchestrator Method that orginally started this scheduled event.
        /// </summary>
        private volatile bool isExecuting;

        #endregion

        /// <summary>
        /// Overridden Run() of MethodPackage parent
        /// </summary>
        public override void Run()
        {
            lock (syncRun)
            {
                // Only the first call starts a thread. Later calls do nothing, even after the
                // thread has ended, so a resource runs at most once.
                if (taskRun == null)
                {
                    taskRun = new Thread(RunThread);
                    taskRun.Name = String.Format("Resource RunThread {0}.{1}", ExternalID, Index);
                    taskRun.Start();
                }
            }
        }

        /// <summary>
        /// Issues a command to stop resource command generation
        /// </summary>
        /// <param name="lastResource">Bool notifier</param>
        public void SignalToStop(bool lastResource)
        {
            stopped = true;

            // Both flags and stopSet are set before waking the thread. That way the re-check in
            // RunThread under syncStop skips Execute even if the stop lands between WaitForStart
            // and Execute.
            stopSet.Set();
            if (taskRun != null)
            {
                // Interrupt breaks a thread that is blocked in a wait. It is caught as
                // ThreadInterruptedException below, and the finally block still signals
                // completion. It comes before runSleep is set, so it reaches the waiting thread.
                taskRun.Interrupt();
                runSleep.Set();
            }
            else
            {
                // If no thread was ever started, nothing else will raise completion, so it is
                // raised here directly. When a thread exists, its finally block raises it instead.
                base.Run(); // signal completion
            }

            siblings.Clear();
        }

        /// <summary>
        /// Stopped flag
        /// </summary>
        public bool Stopped
        {
            get
            {
                return stopped;
            }
        }

        /// <summary>
        /// Aborted flag
        /// </summary>
        public bool Aborted
        {
            get
            {
                return aborted;
            }
        }

        /// <summary>
        /// A convenience method to add sibling resources to a parent, which 
        /// ensures that the sibling is removed if it exists (can't see a reason why this would ever be called, 
        /// because we don't allow duplicate entries, anyway...however have this just in case as a check)
        /// </summary>
        /// <param name="sibs">ArrayList obj</param>
        /// <remarks>UI/Searched</remarks>
        public void AddSiblings(Array sibs)
        {
            siblings.AddRange(sibs);
            // Remove drops only the first matching reference, so this entry is taken out once even
            // if sibs held it more than once.
            siblings.Remove(this);  //	just in case
        }

        /// <summary>
        /// Call back for Methodpackage Running thread
        /// </summary>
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
                            // A zero timeout only tests the event. Because it is an
                            // AutoResetEvent, a successful test also resets it.
                            if (!(stopSet.WaitOne(0, false)))
                            {
                                Execute();
                            }
                        }
                    }
                    catch (ThreadAbortException exc)
                    {
                        Debug.LogWarning(String.Format("{0} {1} Thread Aborted: {2}", ExternalID, Index, exc.ToString()));
                    }
                    catch (ThreadInterruptedException exc)
                    {
                        Debug.LogWarning(String.Format("{0} {1} Thread Interrupted: {2}", ExternalID, Index, exc.ToString()));
                    }
                }
            }
            finally
            {
                // Completion is raised in finally, so it fires exactly once per started thread,
                // including on abort, interrupt or an early stop. An interrupt still pending is
                // taken here, so it cannot fire inside the completion handlers.
                try { Thread.Sleep(0); } catch (ThreadInterruptedException) { }
                siblings.Clear();

                base.Run(); // signal completion
            }
        }

        /// <summary>
        /// Work out monitoring time
        /// </summary>
        private void WaitForStart()
        {
            using (AutoResetEvent startSet = new AutoResetEvent(false))
            {
                // The loop polls every 250 ms and compares UTC now with BeginTime, so a stop or
                // abort is noticed within about a quarter second. If BeginTime is already past, it
                // returns at once.
                while (DateTime.Now.ToUniversalTime() < BeginTime && !stopped && !aborted)
                    startSet.WaitOne(250, false);
            }
        }

        /// <summary>
        /// Flag notifier. Is the current state of the Method Resource being processed
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                return isExecuting;
            }
        }

        /// <summary>
        /// Keeps the thread alive for the duration of the Resource Method
        /// </summary>
        /// <example>
        /// If the Resource method's Duration is set to 8 seconds, we wait 8000 miliseconds
        /// </example>
        private void Execute()
        {
            try
            {
                isExecuting = true;
                // Waits the full Duration unless runSleep is set by SignalToStop or Abort.
                // Example: a Duration of 8 waits 8000 ms.
                runSleep.WaitOne(TimeSpan.FromSeconds(Duration), false);
            }
            finally
            {
                isExecuting = false;
            }
        }

        #endregion

        #region xml
        /// <summary>
        /// Xml creation
        /// </summary>
        /// <param name="parent">The parent document</param>
        public new void ToXml(XmlElement parent)
        {
            XmlElement childMethodResource = base.ToXml(parent);
            XmlAttribute attResourceIndex = childMethodResource.OwnerDocument.CreateAttribute( "ResourceIndex" );
            attResourceIndex.Value = this.resourceIndex.ToString(CultureInfo.InvariantCulture);
            childMethodResource.Attributes.Append( attResourceIndex );
        }
        #endregion

        #region Events

        /// <summary>
        /// Event raised when Resource index is changed
        /// </summary>
        private EventHandler<ResourceIndexChangedArgs> localResourceIndexChanged;


        /// <summary>
        /// Issed when the index of a resource changes.
        /// </summary>
        public event EventHandler<ResourceIndexChangedArgs> ResourceIndexChanged
        {
            add { lock (eventLocker) { localResourceIndexChanged += value; } }
            remove { lock (eventLocker) { localResourceIndexChanged -= value; } }
        }

        private void RaiseResourceIndexChanged(ResourceIndexChangedArgs args)
        {
            EventHandler<ResourceIndexChangedArgs> handler = localResourceIndexChanged;
            if (handler != null)
                handler(this, args);
        }

        #endregion

        /// <summary>
        /// Get/Set Resource Index
        /// </summary>
        public int ResourceIndex
        {
            get
            {
                return resourceIndex;
            }
            set
            {
                resourceIndex = value;
                // Raised on every assignment, even when the value is unchanged.
                this.RaiseResourceIndexChanged(new ResourceIndexChangedArgs(resourceIndex));
            }
        }

        /// <summary>
        /// Resource Name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Get Running
        /// </summary>
        public bool Running
        {
            get
            {
                return !(taskRun == null);
            }
        }

        /// <summary>
        /// Aborts thread
        /// </summary>
        public void Abort()
        {
            aborted = true;

            stopSet.Set();
            // Unlike SignalToStop, this does not interrupt the thread and does not raise
            // completion when no thread exists.
            if (taskRun != null)
            {
                runSleep.Set();
            }

            siblings.Clear();
        }
    }
}
