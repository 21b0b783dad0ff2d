#define debug
namespace TELBEZO.SYTAREX.Overlap
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Text;

    using DRASAREX.Debugging;

    internal class InstrumentVirtualResource
    {
        private readonly object syncLock = new object();
        private readonly List<InstrumentMethodResource> vrInstrument;

        private readonly object eventLocker = new object();
        private EventHandler<DoneEventArgs> localDone;

        public InstrumentVirtualResource()
        {
            this.vrInstrument = new List<InstrumentMethodResource>();
        }

        public DateTime FindFit(DateTime startFitTime, InstrumentMethodResource methodResource)
        {
            DateTime fitTime = startFitTime;

            lock (syncLock)
            {
            //OVERLAP start fit
                if (vrInstrument.Count > 0)
                {
                    InstrumentMethodResource lastMethodResource = vrInstrument[vrInstrument.Count - 1];

                    DateTime lastMethodResourceEndTime = lastMethodResource.SafeEndTime;

                    if (lastMethodResourceEndTime > methodResource.CalculateBeginTime(startFitTime))
                    {
                        fitTime = lastMethodResourceEndTime.Subtract(TimeSpan.FromSeconds(methodResource.OffSet));
                    }
                }
            }
            //OVERLAP End fit

            return fitTime;
        }

        public void Stop()
        {
            lock (syncLock)
            {
                for (int i = vrInstrument.Count - 1; i >= 0; i--)
                {
                    vrInstrument[i].SignalToStop(i == 0);
                }

                vrInstrument.RemoveAll(delegate(InstrumentMethodResource mr) { return mr.Stopped; });
            }
        }

        public void Abort()
        {
            lock (syncLock)
            {
                for (int i = vrInstrument.Count - 1; i >= 0; i--)
                {
                    vrInstrument[i].Abort();
                }

                vrInstrument.Clear();
            }
        }

        public void Schedule(InstrumentMethodResource methodResource)
        {
            lock (syncLock)
            {
                vrInstrument.Add(methodResource);
            }
        }

        public void StartTask()
        {
            lock (syncLock)
            {
                if (vrInstrument.Count > 0)
                {
                    InstrumentMethodResource currentMethodResource = vrInstrument[0];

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

                        currentMethodResource.Run();
                    }
                }
            }
        }


        private void OnScheduleTaskCompleted(object sender, ScheduleTaskCompletedArgs args)
        {
            InstrumentMethodResource methodResource = (InstrumentMethodResource)sender;

            methodResource.ScheduleTaskCompleted -= OnScheduleTaskCompleted;
            lock (syncLock)
            {
                vrInstrument.Remove(methodResource);
#if debug
                Debug.LogWarning("remaining: " + vrInstrument.Count.ToString());
#endif
            }


            if (!methodResource.Stopped && !methodResource.Aborted)
            {
                StartTask();
            }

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
                if (this.vrInstrument != null)
                {
                    lock (syncLock)
                    {
                        result = (this.vrInstrument.Count == 0);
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
                foreach (InstrumentMethodResource mr in this.vrInstrument)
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
