/*
 * Keeps the ordered queue of method resources booked on one resource index and runs them one at a
 * time. Schedule appends entries, and FindFit checks a candidate against the queue. StartTask runs
 * the head entry, and that entry's completion event removes it and starts the next one unless it
 * was stopped or aborted. Done is raised once the queue is empty, with syncLock guarding the queue
 * and eventLocker guarding only Done subscriptions.
 */
using System;
using System.Collections.Generic;
using DRASAREX.Debugging;
using System.Xml;
using System.Text;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class ResourceIndexResource
    {
        private readonly object syncLock = new object();
        private readonly object eventLocker = new object();
        /// <summary>
        /// Index 0 is the running or next task; an entry stays here until its completion handler
        /// removes it, so a running task still counts as buffered.
        /// </summary>
        private readonly List<ResourceMethodResource> resourceList;
        private int resourceIndex;
        private EventHandler<DoneEventArgs> localDone;
        public ResourceIndexResource(int resourceIndex)
        {
            this.resourceIndex = resourceIndex;
            resourceList = new List<ResourceMethodResource>();
        }
        public int ResourceIndex
        {
            get { return resourceIndex; }
        }
        public void Schedule(ResourceMethodResource methodResource)
        {
            lock (syncLock)
            {
                resourceList.Add(methodResource);
            }
        }
        public DateTime FindFit(DateTime startFitTime, ResourceMethodResource methodResource)
        {
            // Locked against Schedule and the removal of a completed task.
            lock (syncLock)
            {
                return MethodResourceHelper.FindFit<ResourceMethodResource>(startFitTime, methodResource, resourceList);
            }
        }

        public void StartTask()
        {
            lock (syncLock)
            {
                if (resourceList.Count > 0)
                {
                    // Only the head is considered; if it is already running, aborted or stopped,
                    // nothing starts and a warning is logged.
                    ResourceMethodResource resourceMethodResource = resourceList[0];
                    if (!resourceMethodResource.Running && !resourceMethodResource.Aborted && !resourceMethodResource.Stopped)
                    {
                        StringBuilder begin = new StringBuilder("Starting ID: ");
                        begin.Append(resourceMethodResource.ExternalID);
                        begin.Append(" Begin: ");
                        begin.Append(resourceMethodResource.BeginTime.ToString());
                        begin.Append(" End: ");
                        begin.Append(resourceMethodResource.EndTime.ToString());
                        // The handler is attached before Run so the completion event reaches it
                        // even if Run raises it at once.
                        resourceMethodResource.ScheduleTaskCompleted += new EventHandler<ScheduleTaskCompletedArgs>(OnScheduleTaskCompleted);
                        resourceMethodResource.Run();
                    }
                    else
                    {
                        StringBuilder status = new StringBuilder();
                        status.AppendFormat("Skipping Task: Running: {0} ", resourceMethodResource.Running);
                        status.AppendFormat("Aborted: {0} ", resourceMethodResource.Aborted);
                        status.AppendFormat("Stopped: {0} ", resourceMethodResource.Stopped);
                        Debug.LogWarning(status.ToString());
                    }
                }
            }
        }
        public void Stop()
        {
            lock (syncLock)
            {
                // Keeps every entry whose Stopped flag is not set.
                resourceList.RemoveAll(delegate(ResourceMethodResource mr) { return mr.Stopped; });
            }
        }
        public void Abort()
        {
            lock (syncLock)
            {
                // Drops every entry without raising Done or detaching completion handlers.
                resourceList.Clear();
            }
        }
        void OnScheduleTaskCompleted(object sender, ScheduleTaskCompletedArgs args)
        {
            ResourceMethodResource mr = (ResourceMethodResource) sender;
            mr.ScheduleTaskCompleted -= new EventHandler<ScheduleTaskCompletedArgs>(OnScheduleTaskCompleted);

            lock (syncLock)
            {
                resourceList.Remove(mr);
                Debug.LogWarning("remaining: " + resourceList.Count);
            }
            // A stopped or aborted entry does not chain to the next task, so the queue then waits
            // for another StartTask call.
            if (!mr.Stopped && !mr.Aborted)
            {
                StartTask();
            }

            // Checked after StartTask, so Done fires only when no successor is left in the queue.
            if (BuffersEmpty)
            {
                RaiseDone(new DoneEventArgs(null));
            }
        }
        public bool BuffersEmpty
        {
            get
            {
                bool result = true;
                if (resourceList != null)
                    lock (syncLock)
                    {
                        result = (resourceList.Count == 0);
                    }
                return result;
            }
        }
        public void ToXml(XmlElement parent)
        {
            lock (syncLock)
            {
                // Each entry writes itself under parent, in queue order.
                foreach (ResourceMethodResource mr in resourceList)
                {
                    mr.ToXml(parent);
                }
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

        void RaiseDone(DoneEventArgs args)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler<DoneEventArgs> handler = this.localDone;
            if (handler != null)
            {
                handler(this, args);
            }

        }
    }
}
