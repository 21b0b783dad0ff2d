/*
 * Wires the five IDeviceEvents_Event events to the provider's add_ and remove_ methods through
 * explicit interface accessors, and adds a Finalize that drops every subscription together.
 */
namespace caldeRen
{
    internal sealed partial class IDeviceEvents_EventProvider
    {
        event IDeviceEvents_ControlEventEventHandler IDeviceEvents_Event.ControlEvent { add { add_ControlEvent(value); } remove { remove_ControlEvent(value); } }
        event IDeviceEvents_StatusEventEventHandler IDeviceEvents_Event.StatusEvent { add { add_StatusEvent(value); } remove { remove_StatusEvent(value); } }
        event IDeviceEvents_ErrorEventEventHandler IDeviceEvents_Event.ErrorEvent { add { add_ErrorEvent(value); } remove { remove_ErrorEvent(value); } }
        event IDeviceEvents_ConfigEventEventHandler IDeviceEvents_Event.ConfigEvent { add { add_ConfigEvent(value); } remove { remove_ConfigEvent(value); } }
        event IDeviceEvents_SampleTrayEventEventHandler IDeviceEvents_Event.SampleTrayEvent { add { add_SampleTrayEvent(value); } remove { remove_SampleTrayEvent(value); } }

#pragma warning disable 0465, 0114
        /// <summary>
        /// Unadvises every sink that is still registered and releases the connection point, as
        /// removing the last handler does.
        /// </summary>
        public void Finalize()
        {
            // The lock is taken on the provider itself, so teardown cannot interleave with other
            // code that locks the same instance.
            lock (this)
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (IDeviceEvents_SinkHelper tempSinkHelper in m_aEventSinkHelpers)
                    {
                        // Each sink helper holds the cookie from its advise; unadvising with it
                        // stops the connection point from calling that sink.
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    // Nulling both fields makes the check above false on a repeat call, so calling
                    // Finalize twice releases the connection point only once.
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
#pragma warning restore 0465, 0114
    }
}
