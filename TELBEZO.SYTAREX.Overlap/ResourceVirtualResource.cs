#define debug
namespace TELBEZO.SYTAREX.Overlap
{
    using System;
    using System.Collections;
    using System.Xml;

    using DRASAREX.Debugging;

    internal class ResourceVirtualResource
    {
        private readonly ArrayList resourceIndexManagers;
        private EventHandler<DoneEventArgs> localDone;
        private readonly object eventLocker = new object();

        public ResourceVirtualResource()
        {
            this.resourceIndexManagers = ArrayList.Synchronized(new ArrayList());
        }


        public DateTime FindFit(DateTime startFitTime, ResourceMethodResource methodResource)
        {
            CreateResourceIndexManager(methodResource);

            DateTime fitTime = default(DateTime);
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    if (rim.Name == methodResource.Name)
                    {
                        fitTime = rim.FindFit(startFitTime, methodResource);
                    }
                }
            }

            return fitTime;
        }

        public void Schedule(ResourceMethodResource methodResource)
        {
            ResourceIndexManager rimToUse = null;
            // find an RIM fitting the resource type of the methodResource
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    if (rim.Name == methodResource.Name)
                    {
                        rimToUse = rim;
                        break;
                    }
                }
            }

            // after the external call for FindFit (synchronized) and ToXml are made
            // so there is no need to lock here, but must be done in the RIM schedule
            if (rimToUse != null)
            {
                rimToUse.Schedule(methodResource);
            }
            else
            {
                string msg = "A Resource Index Manager for " + methodResource.Name + " was not found";
                Debug.LogError(msg);
                throw new ApplicationException(msg);
            }
        }

        private void CreateResourceIndexManager(ResourceMethodResource methodResource)
        {
            ResourceIndexManager rimToUse = null;
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    if (rim.Name == methodResource.Name)
                    {
                        rimToUse = rim;
                        break;
                    }
                }
            }

            // if we haven't found a fitting RIM; create one
            if (rimToUse == null)
            {
                ResourceIndexManager rim = new ResourceIndexManager(methodResource);
                rim.Done += OnDone;
                resourceIndexManagers.Add(rim);
            }
        }

        public void StartTask()
        {
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    rim.StartTask();
                }
            }
        }

        public void Stop()
        {
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    rim.Stop();
                }
            }
        }

        public bool BuffersEmpty
        {
            get
            {
                bool result = true;

                lock (resourceIndexManagers.SyncRoot)
                {
                    foreach (ResourceIndexManager rim in resourceIndexManagers)
                    {
                        result = result && rim.BuffersEmpty;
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
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    rim.ToXml(parent);
                }
            }
        }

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
            EventHandler<DoneEventArgs> handler = this.localDone;
            if (handler != null)
            {
                handler(this, args);
            }
        }


        private void OnDone(object sender, DoneEventArgs args)
        {
            if (BuffersEmpty)
            {
                RaiseDone(new DoneEventArgs(null));
            }
        }

        public void Abort()
        {
            lock (resourceIndexManagers.SyncRoot)
            {
                foreach (ResourceIndexManager rim in resourceIndexManagers)
                {
                    rim.Abort();
                }
            }
        }

    }
}
