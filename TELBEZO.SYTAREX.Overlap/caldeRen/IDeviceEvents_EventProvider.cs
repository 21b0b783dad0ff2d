/*
 * Lets .NET code subscribe to five kinds of device events (ControlEvent, StatusEvent, ErrorEvent,
 * ConfigEvent and SampleTrayEvent) as ordinary delegates, on top of a COM object's connection
 * point. The constructor only stores the object as an IConnectionPointContainer. The first add_
 * call runs Init, which looks up the connection point by the stored interface id and creates the
 * list of sink helpers. Each add_ creates a new sink helper, advises it to the connection point
 * and records its cookie and delegate, so every handler gets its own COM subscription. Each
 * remove_ unadvises the first matching helper and, once the list empties, releases the connection
 * point so that a later add_ runs Init again.
 */
namespace caldeRen
{
    /// <summary>
    /// This class helps providing strongly typed events for the the connectable interface IDeviceEvents
    /// </summary>
    internal sealed partial class IDeviceEvents_EventProvider : IDeviceEvents_Event, System.IDisposable
    {
        /// <summary>Interface id of the IDeviceEvents connection point</summary>
        static System.Guid CLSID_IDeviceEvents = new System.Guid(new byte[] { 220, 44, 157, 12, 9, 226, 111, 71, 187, 31, 163, 4, 239, 132, 27, 251 });

        /// <summary>Instance variable for our reference to the connectable object's IConnectionPointContainer</summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>Instance variable to keep track of event sinks for events exposed through this class</summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>Instance variable for IConnectionPoint on our IDeviceEvents reference</summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>This function initializes the object once an event has been hooked up for it</summary>
        private void Init()
        {
            // FindConnectionPoint takes the interface id by ref, which needs an assignable
            // variable, so the static field is passed directly. The result lands in a local first
            // and is then stored in the field.
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            m_ConnectionPointContainer.FindConnectionPoint(ref CLSID_IDeviceEvents, out tempConnectionPoint);
            m_ConnectionPoint = tempConnectionPoint;
            // A new list is made on every Init, so a full teardown followed by a new add starts
            // from an empty list.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>Method to add an event sink for strongly typed ControlEvent events</summary>
        /// <param name="param0">new event handler for the ControlEvent event</param>
        public void add_ControlEvent(IDeviceEvents_ControlEventEventHandler param0)
        {
            // Locking the instance makes an add, a remove and the lazy Init run one at a time, so
            // two first subscribers cannot both run Init.
            lock (this)
            {
                // The connection point is null before the first add and again after the last
                // handler is removed; either case triggers the lookup.
                if (m_ConnectionPoint == null)
                    Init();
                IDeviceEvents_SinkHelper tempSinkHelper = new IDeviceEvents_SinkHelper();
                int tempCookie = 0;
                // Advise hands back a cookie that names this one subscription; it is the only
                // value Unadvise accepts later, so it is kept on the helper.
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                // Each helper has exactly one delegate field set and the rest left null. This is
                // how the remove_ methods tell event kinds apart in a list they all share.
                tempSinkHelper.m_ControlEventDelegate = param0;
                // The list keeps every advised helper referenced and lets remove_ find it by
                // delegate.
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }
        /// <summary>Method to remove an event sink for the strongly typed ControlEvent event</summary>
        public void remove_ControlEvent(IDeviceEvents_ControlEventEventHandler param0)
        {
            lock (this)
            {
                // The list is null before any add and after the last remove, so removing in that
                // state does nothing.
                if (m_aEventSinkHelpers != null)
                {
                    // The count is read once before the loop. This is safe because the loop breaks
                    // as soon as it removes an entry, so indexes never shift under it.
                    int tempCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < tempCount; i++)
                    {
                        IDeviceEvents_SinkHelper tempSinkHelper = (IDeviceEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Helpers that belong to another event kind have a null ControlEvent
                        // delegate and are skipped.
                        if (null != tempSinkHelper.m_ControlEventDelegate)
                        {
                            // Delegate equality compares target and method. If the same handler
                            // was added twice, there are two helpers, and one call removes only
                            // the first of them.
                            if (tempSinkHelper.m_ControlEventDelegate.Equals(param0))
                            {
                                // The helper leaves the list first, then its own cookie ends the
                                // COM subscription.
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // tempCount is the count before RemoveAt, so 1 means the list is
                                // now empty. For example, one Status and one Control handler give
                                // a count of 2, so removing the Control handler keeps the
                                // connection point.
                                if (tempCount == 1)
                                {
                                    // The connection point is released and both fields are
                                    // cleared, so the next add_ of any kind runs Init again.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // The break limits each call to one removal and keeps the loop
                                // from reading past the shortened list.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Method to add an event sink for strongly typed StatusEvent events</summary>
        /// <param name="param0">new event handler for the StatusEvent event</param>
        public void add_StatusEvent(IDeviceEvents_StatusEventEventHandler param0)
        {
            lock (this)
            {
                // Same lazy start as the other add_ methods; any event kind can be the one that
                // triggers Init.
                if (m_ConnectionPoint == null)
                    Init();
                IDeviceEvents_SinkHelper tempSinkHelper = new IDeviceEvents_SinkHelper();
                int tempCookie = 0;
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                // Only the StatusEvent field is filled, so the null check in remove_StatusEvent
                // skips helpers of every other kind.
                tempSinkHelper.m_StatusEventDelegate = param0;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }
        /// <summary>Method to remove an event sink for the strongly typed StatusEvent event</summary>
        public void remove_StatusEvent(IDeviceEvents_StatusEventEventHandler param0)
        {
            lock (this)
            {
                // A null list means no subscriptions remain; the call returns without touching
                // COM.
                if (m_aEventSinkHelpers != null)
                {
                    int tempCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < tempCount; i++)
                    {
                        IDeviceEvents_SinkHelper tempSinkHelper = (IDeviceEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Helpers for other event kinds fail this check, so a Status handler can
                        // never remove another kind's subscription.
                        if (null != tempSinkHelper.m_StatusEventDelegate)
                        {
                            if (tempSinkHelper.m_StatusEventDelegate.Equals(param0))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // The count from before removal again signals the last helper of
                                // any kind, not just the last StatusEvent one.
                                if (tempCount == 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // One matching helper is removed per call, mirroring one Advise
                                // per add.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Method to add an event sink for strongly typed ErrorEvent events</summary>
        /// <param name="param0">new event handler for the ErrorEvent event</param>
        public void add_ErrorEvent(IDeviceEvents_ErrorEventEventHandler param0)
        {
            lock (this)
            {
                // Init runs here only while no connection point is held.
                if (m_ConnectionPoint == null)
                    Init();
                IDeviceEvents_SinkHelper tempSinkHelper = new IDeviceEvents_SinkHelper();
                int tempCookie = 0;
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                // The ErrorEvent delegate is stored after Advise succeeds. If Advise throws,
                // nothing is added to the list.
                tempSinkHelper.m_ErrorEventDelegate = param0;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>Method to remove an event sink for the strongly typed ErrorEvent event</summary>
        public void remove_ErrorEvent(IDeviceEvents_ErrorEventEventHandler param0)
        {
            lock (this)
            {
                // Removing a handler that was never added, or removing after teardown, leaves
                // everything unchanged.
                if (m_aEventSinkHelpers != null)
                {
                    int tempCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < tempCount; i++)
                    {
                        IDeviceEvents_SinkHelper tempSinkHelper = (IDeviceEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != tempSinkHelper.m_ErrorEventDelegate)
                        {
                            // Matching uses Equals on the stored delegate, so a new delegate
                            // instance over the same method and target still matches.
                            if (tempSinkHelper.m_ErrorEventDelegate.Equals(param0))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // Only a list that held one helper before removal leads to
                                // release. Otherwise the shared connection point stays in use for
                                // the remaining handlers.
                                if (tempCount == 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Method to add an event sink for strongly typed ConfigEvent events</summary>
        /// <param name="param0">new event handler for the ConfigEvent event</param>
        public void add_ConfigEvent(IDeviceEvents_ConfigEventEventHandler param0)
        {
            lock (this)
            {
                // The connection point may have been freed by any remove_ method; this check
                // restores it before advising.
                if (m_ConnectionPoint == null)
                    Init();
                IDeviceEvents_SinkHelper tempSinkHelper = new IDeviceEvents_SinkHelper();
                int tempCookie = 0;
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                // ConfigEvent gets its own helper and cookie even when the same object already
                // subscribes to other event kinds.
                tempSinkHelper.m_ConfigEventDelegate = param0;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>Method to remove an event sink for the strongly typed ConfigEvent event</summary>
        public void remove_ConfigEvent(IDeviceEvents_ConfigEventEventHandler param0)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int tempCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < tempCount; i++)
                    {
                        IDeviceEvents_SinkHelper tempSinkHelper = (IDeviceEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // A null ConfigEvent field marks a helper owned by another event kind.
                        if (null != tempSinkHelper.m_ConfigEventDelegate)
                        {
                            if (tempSinkHelper.m_ConfigEventDelegate.Equals(param0))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // A count of 1 here means this ConfigEvent helper was the only
                                // subscription of any kind.
                                if (tempCount == 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Method to add an event sink for strongly typed SampleTrayEvent events</summary>
        /// <param name="param0">new event handler for the SampleTrayEvent event</param>
        public void add_SampleTrayEvent(IDeviceEvents_SampleTrayEventEventHandler param0)
        {
            lock (this)
            {
                // Same lazy set-up as the other add_ methods.
                if (m_ConnectionPoint == null)
                    Init();
                IDeviceEvents_SinkHelper tempSinkHelper = new IDeviceEvents_SinkHelper();
                int tempCookie = 0;
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                // Only the SampleTrayEvent field is set on this helper.
                tempSinkHelper.m_SampleTrayEventDelegate = param0;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>Method to remove an event sink for the strongly typed SampleTrayEvent event</summary>
        public void remove_SampleTrayEvent(IDeviceEvents_SampleTrayEventEventHandler param0)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int tempCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < tempCount; i++)
                    {
                        IDeviceEvents_SinkHelper tempSinkHelper = (IDeviceEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Non-tray helpers are skipped by this null check.
                        if (null != tempSinkHelper.m_SampleTrayEventDelegate)
                        {
                            if (tempSinkHelper.m_SampleTrayEventDelegate.Equals(param0))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // Releasing happens only when this removal empties the shared
                                // list.
                                if (tempCount == 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The constructor only casts the object and does no COM lookup. An object that lacks
        /// IConnectionPointContainer fails the cast here with an InvalidCastException.
        /// </summary>
        public IDeviceEvents_EventProvider(object param0)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)param0;
        }
        public void Dispose()
        {
            // Finalize is called directly for cleanup, then SuppressFinalize stops the runtime
            // from calling it a second time.
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
