/*
 * Manages the parallel slots of one named resource: one ResourceIndexResource per index from 1 to
 * the capacity LatestPal reports for the name. FindFit asks every slot for its earliest fit, picks
 * the soonest and writes that slot's index into the method resource, which Schedule then uses to
 * book it on the matching slot. StartTask, Stop, Abort and ToXml pass on to every slot under the
 * list lock, and Done is raised only when a slot finishes while all slots' buffers are empty.
 */
using System;
using System.Collections;
using DRASAREX.Debugging;
using System.Xml;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class ResourceIndexManager
    {
        private readonly System.Object eventLocker = new System.Object();

        private readonly ArrayList resourceIndexList;

        private EventHandler<DoneEventArgs> localDone;

        public ResourceIndexManager(ResourceMethodResource methodResource)
        {
            // name must be set before MaxResourceIndex, which reads it.
            name = methodResource.Name;
            // Zero when LatestPal is missing, leaving no slots.
            capacity = MaxResourceIndex();
            resourceIndexList = ArrayList.Synchronized(new ArrayList(capacity));
            for (int i = 0; i < capacity; i++)
            {
                // Slot indices are 1-based, so capacity 3 gives slots 1, 2 and 3.
                ResourceIndexResource res = new ResourceIndexResource(i + 1);
                res.Done += new EventHandler<DoneEventArgs>(OnDone);
                resourceIndexList.Add(res); 
            }
        }

        #region [Fields]

        private string name;
        private int capacity;

        #endregion

        #region [Properties]


        public string Name
        {
            get { return name; }
        }

        public int Capacity
        {
            get { return capacity; }
        }

        #endregion

        #region [Methods]

        private int MaxResourceIndex()
        {
            int max = 0;


            LatestPal latestPal = LatestPal.Instance();
            if (latestPal != null)
            {
                max = latestPal.MaxResourceIndex(name);
            }

            return max;
        }

        public void Schedule(ResourceMethodResource methodResource)
        {
            lock (resourceIndexList.SyncRoot)
            {
                foreach (ResourceIndexResource rir in resourceIndexList)
                {
                    // Index 0, left when FindFit found no slot, matches no slot, so nothing is
                    // booked.
                    if (rir.ResourceIndex == methodResource.ResourceIndex)
                    {
                        rir.Schedule(methodResource);
                    }
                }
            }
        }

      
        public DateTime FindFit(DateTime startFitTime, ResourceMethodResource methodResource)
        {
            // A default DateTime equals DateTime.MinValue, so the first slot's time is taken;
            // later slots replace it only if strictly earlier, so ties keep the lower index. Slots
            // returning 10:05, 10:02 and 10:02 yield index 2, and with no slots MinValue and index
            // 0 are returned.
            DateTime fitTime = new DateTime();
            int index = 0;
            lock (resourceIndexList.SyncRoot)
            {
                foreach (ResourceIndexResource rir in resourceIndexList)
                {
                    DateTime time = rir.FindFit(startFitTime, methodResource);
                    if (fitTime == DateTime.MinValue)
                    {
                        fitTime = time;
                        index = rir.ResourceIndex;
                    }
                    else if (time < fitTime)
                    {
                        fitTime = time;
                        index = rir.ResourceIndex;
                    }
                }
            }
            methodResource.ResourceIndex = index;
            return fitTime;
        }


        public void StartTask()
        {
            lock (resourceIndexList.SyncRoot)
            {
                foreach (ResourceIndexResource rir in resourceIndexList)
                {
                    rir.StartTask();
                }
            }
        }

        public void Stop()
        {
            lock (resourceIndexList.SyncRoot)
            {
                foreach (ResourceIndexResource rir in resourceIndexList)
                {
                    rir.Stop();
                }
            }
        }

        public void Abort()
        {
            lock (resourceIndexList.SyncRoot)
            {
                foreach (ResourceIndexResource rir in resourceIndexList)
                {
                    rir.Abort();
                }
            }
        }

        public bool BuffersEmpty
        {
            get
            {
                
                // True when every slot is empty, and also when there are no slots.
                bool empty = true;
                lock (resourceIndexList.SyncRoot)
                {
                    foreach (ResourceIndexResource rir in resourceIndexList)
                    {
                        empty = empty && rir.BuffersEmpty;
                    }
                }
                return empty;
            }
        }

        public void ToXml(XmlElement parent)
        {
            lock (resourceIndexList.SyncRoot)
            {
                foreach (ResourceIndexResource rir in resourceIndexList)
                {
                    rir.ToXml(parent);
                }
            }
        }

        #endregion

        #region [Events]

        /// <summary>
        /// The accessors lock so that adds and removes from different threads do not lose handlers.
        /// </summary>
        public event EventHandler<DoneEventArgs> Done
        {
            add
            {
                lock (eventLocker)
                {
                    localDone += value;
                }
            }
            remove
            {
                lock (eventLocker)
                {
                    localDone -= value;
                }
            }
        }
           

        private void RaiseDone(DoneEventArgs args)
        {
            // Copying the delegate keeps a handler removed between check and call from leaving a
            // null to invoke.
            EventHandler<DoneEventArgs> handler = localDone;
            if (handler != null)
            {
                Debug.LogWarning("RaiseDone");
                handler(this, args);
            }
        }

        private void OnDone(object sender, DoneEventArgs args)
        {
            // Any slot finishing raises Done only once all buffers are empty, with new args
            // carrying null; each later slot finish in that state raises it again.
            if (BuffersEmpty == true)
            {
                RaiseDone(new DoneEventArgs(null));
            }
        }

        #endregion
    }
}
