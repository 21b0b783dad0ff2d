/*
 * Routes method resources by runtime type to three virtual resources (instrument, PAL and general
 * resource) and treats them as one scheduler. FindFit asks each matching resource in turn for a
 * start time and restarts whenever one moves it. Schedule stamps the given start time on every
 * resource before booking it. StartRun starts all three, passing the driver only to the PAL one,
 * and Done carries that driver once all three queues are empty, raised either from Stop or from
 * any resource's own Done.
 */
using System;
using DRASAREX.Debugging;
using System.Xml;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class VirtualResourceManager
    {
        PalDriver localDriver;
        private readonly object eventLocker = new object();
        private readonly InstrumentVirtualResource vrInstrument;
        private readonly PalVirtualResource vrPAL;
        private readonly ResourceVirtualResource vrResource;
        private EventHandler<DoneEventArgs> localDone;
        private volatile bool running;
        /// <summary>
        /// Each resource's Done goes to OnDone, which raises this manager's Done only when all
        /// three queues are empty.
        /// </summary>
        public VirtualResourceManager()
        {

            vrInstrument = new InstrumentVirtualResource();
            vrInstrument.Done += new EventHandler<DoneEventArgs>(OnDone);
            vrPAL = new PalVirtualResource();
            vrPAL.Done += new EventHandler<DoneEventArgs>(OnDone);
            vrResource = new ResourceVirtualResource();
            vrResource.Done += new EventHandler<DoneEventArgs>(OnDone);
        }
        public void StartRun(PalDriver driver)
        {
            running = true;
            localDriver = driver;
            vrInstrument.StartTask();
            vrPAL.StartTask(driver);
            vrResource.StartTask();
        }
        /// <summary>
        /// Example: starting at T, the instrument answers T+3, so the pass restarts at T+3; if
        /// every resource then answers T+3 unchanged, testmore stays false and T+3 is returned.
        /// </summary>
        public DateTime FindFit(MethodResources methodResources, DateTime startFitTime)
        {
            DateTime best = new DateTime();
            bool testmore = false;
            do
            {
                foreach (MethodResource methodResource in methodResources)
                {
                    testmore = false;
                    if (methodResource is InstrumentMethodResource)
                    {
                        best = vrInstrument.FindFit(startFitTime, (InstrumentMethodResource)methodResource);
                    }
                    if (methodResource is PalMethodResource)
                    {
                        best = vrPAL.FindFit(startFitTime, (PalMethodResource)methodResource);
                    }
                    if (methodResource is ResourceMethodResource)
                    {
                        best = vrResource.FindFit(startFitTime, (ResourceMethodResource)methodResource);
                    }
                    // Any move ends the pass so that resources already checked are asked again at
                    // the later time, since a later start can clash with entries they had cleared.
                    if (best != startFitTime)
                    {
                        startFitTime = best;
                        testmore = true;
                        break;
                    }
                }
            }
            while (testmore);
            return startFitTime;
        }
        //The return is a future time for overlap start that fits the method's needs
        public DateTime FindFit(MethodResources methodResources)
        {
            // Five seconds past the current UTC time.
            DateTime startFitTime = DateTime.UtcNow.Add(new TimeSpan(0, 0, 5));
            return FindFit(methodResources, startFitTime);
        }
        /// <summary>
        /// Done is raised here only if stopping empties every queue; otherwise it can come later
        /// through OnDone.
        /// </summary>
        public void Stop()
        {
            Debug.LogWarning("vrInstrument.Stop()");
            vrInstrument.Stop();
            Debug.LogWarning("vrInstrument.BuffersEmpty: " + vrInstrument.BuffersEmpty);
            Debug.LogWarning("vrPAL.Stop()");
            vrPAL.Stop();
            Debug.LogWarning("vrPAL.BuffersEmpty: " + vrPAL.BuffersEmpty);
            Debug.LogWarning("vrResource.Stop()");
            vrResource.Stop();
            Debug.LogWarning("vrResource.BuffersEmpty: " + vrResource.BuffersEmpty);
            if (BuffersEmpty)
            {
                running = false;
                RaiseDone(new DoneEventArgs(localDriver));
                // Cleared so that a later Done carries no driver.
                localDriver = null;
            }
        }
        public void Schedule(MethodResources methodResources, DateTime methodStartTime)
        {
            foreach (MethodResource methodResource in methodResources)
            {
                // Every resource in the set receives the same method start time before it is
                // booked.
                methodResource.MethodStartTime = methodStartTime;
                if (methodResource is InstrumentMethodResource)
                {
                    vrInstrument.Schedule((InstrumentMethodResource)methodResource);
                }
                if (methodResource is PalMethodResource)
                {
                    vrPAL.Schedule((PalMethodResource)methodResource);
                }
                if (methodResource is ResourceMethodResource)
                {
                    vrResource.Schedule((ResourceMethodResource)methodResource);
                }
            }
        }
        public bool BuffersEmpty
        {
            get
            {
                // True only when all three queues are empty.
                bool result = true;
                if (vrInstrument != null)
                    result = result && vrInstrument.BuffersEmpty;
                if (vrPAL != null)
                    result = result && vrPAL.BuffersEmpty;
                if (vrResource != null)
                    result = result && vrResource.BuffersEmpty;
                return result;
            }
        }
        /// <summary>
        /// Builds an OverlapStatus root with Instrument, PAL and Resource children, each filled
        /// with its resource's queued entries.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty));
            XmlElement root = doc.CreateElement("OverlapStatus");
            doc.AppendChild(root);
            XmlElement el = doc.CreateElement("Instrument");
            root.AppendChild(el);
            vrInstrument.ToXml(el);
            el = doc.CreateElement("PAL");
            root.AppendChild(el);
            vrPAL.ToXml(el);
            el = doc.CreateElement("Resource");
            root.AppendChild(el);
            vrResource.ToXml(el);
            return doc;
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
            // Local copy so a concurrent unsubscribe cannot null the delegate between the check
            // and the call.
            EventHandler<DoneEventArgs> handler = this.localDone;
            if (handler != null)
            {
                Debug.LogWarning("RaiseDone");
                handler(this, args);
            }
        }
        /// <summary>
        /// Settable from outside; StartRun sets it and both Done paths clear it.
        /// </summary>
        public bool Running { get { return running; } set { running = value; } }
        private void OnDone(object sender, DoneEventArgs args)
        {
            // A resource finishing while another still has entries is ignored here.
            if (BuffersEmpty)
            {
                running = false;
                RaiseDone(new DoneEventArgs(localDriver));
                localDriver = null;
            }
        }
        public void Abort()
        {
            // Clears all three queues; neither Done nor Running is changed.
            vrPAL.Abort();
            vrResource.Abort();
            vrInstrument.Abort();
        }
    }
}
