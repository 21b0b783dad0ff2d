#define debug
namespace TELBEZO.SYTAREX.Overlap
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Text;

    using DRASAREX.Debugging;

    internal class PalVirtualResource
    {
        private readonly object syncLock = new object();
        private PalDriver localDriver;
        private readonly List<PalMethodResource> vrPAL;
        private readonly object eventLocker = new object();
        private System.EventHandler<DoneEventArgs> localDone;

        public PalVirtualResource()
        {
            this.vrPAL = new List<PalMethodResource>();
        }

        public DateTime FindFit(DateTime startFitTime, PalMethodResource methodResource)
        {
            // Locked, since a completed task is removed from the list on its own thread.
            lock (syncLock)
            {
                return MethodResourceHelper.FindFit<PalMethodResource>(startFitTime, methodResource, vrPAL);
            }
        }

        public void Schedule(PalMethodResource methodResource)
        {
            // Schedule will only be called after the call to FindFit and both
            // calls are synchronized. Apply the resource index to the atom 
            // side effect will assign the atom to the found index
            methodResource.ApplyResourceIndex();
            lock (syncLock)
            {
                this.vrPAL.Add(methodResource);
                this.vrPAL.Sort();
            }
        }

        public void StartTask(PalDriver driver)
        {
            this.localDriver = driver;
            lock (syncLock)
            {
                if (vrPAL.Count > 0)
                {
                    PalMethodResource currentMethodResource = vrPAL[0];

                    if (currentMethodResource.Running || currentMethodResource.Aborted || 
                        currentMethodResource.Stopped)
                    {
                        StringBuilder status = new StringBuilder();
                        status.AppendFormat("Skipping Task: Running: {0} ", currentMethodResource.Running);
                        status.AppendFormat("Aborted: {0} ", currentMethodResource.Aborted);
                        status.AppendFormat("Stopped: {0} ", currentMethodResource.Stopped);

#if debug
                        Debug.LogWarning(status.ToString());
#endif
                    }
                    else
                    {
                        StringBuilder begin = new StringBuilder("Starting ID: ");
                        begin.Append(currentMethodResource.ExternalID);
                        begin.Append(" Begin: ");
                        begin.Append(currentMethodResource.BeginTime.ToString());
                        begin.Append(" End: ");
                        begin.Append(currentMethodResource.EndTime.ToString());

                        currentMethodResource.ScheduleTaskCompleted += OnScheduleTaskCompleted;

                        currentMethodResource.Run(localDriver);
                    }
                }
            }
        }

        private void OnScheduleTaskCompleted(object sender, ScheduleTaskCompletedArgs args)
        {
            PalMethodResource methodResource = (PalMethodResource)sender;

            methodResource.ScheduleTaskCompleted -= OnScheduleTaskCompleted;
            lock (syncLock)
            {
                vrPAL.Remove(methodResource);
#if debug
                Debug.LogWarning("remaining: " + vrPAL.Count.ToString());
#endif
            }
				
            if (!methodResource.Stopped && !methodResource.Aborted)
            {
                StartTask(localDriver);
            }

            if (BuffersEmpty)
            {
                RaiseDone(new DoneEventArgs(localDriver));
                localDriver = null;
            }
        }

        public bool BuffersEmpty
        {
            get
            {
                bool result = true;
                if (this.vrPAL != null)
                {
                    lock (syncLock)
                    {
                        result = (this.vrPAL.Count == 0);
                    }
                }
#if debug
                Debug.LogWarning("result: " + result);
#endif
                return result;
            }
        }

        public void ToXml(XmlElement parent)
        {
            lock (syncLock)
            {
                foreach (PalMethodResource mr in this.vrPAL)
                {
                    mr.ToXml(parent);
                }
            }
        }

        public void Stop()
        {
            lock (syncLock)
            {
                this.vrPAL.RemoveAll(delegate(PalMethodResource mr) { return mr.Stopped; });
            }
        }

        public void Abort()
        {
            lock (syncLock)
            {
                this.vrPAL.Clear();
            }

        }
        public event EventHandler<DoneEventArgs> Done
        {
            add
            {
                lock (eventLocker)
                {
                    this.localDone += value;
                }
            }
            remove
            {
                lock (eventLocker)
                {
                    this.localDone -= value;
                }
            }
        }

        private void RaiseDone(DoneEventArgs args)
        {
            EventHandler<DoneEventArgs> handler = this.localDone;
            if (handler != null)
            {
                Debug.LogWarning("RaiseDone");
                handler(this, args);
            }
        }
    }
}
