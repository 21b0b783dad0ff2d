/*
 * Receives device callbacks through the IDeviceEvents interface and passes each one, with both of
 * its arguments, to the matching delegate field. A callback whose delegate is null is dropped
 * silently. The fields are public so the code that creates this helper can set the delegates
 * directly, and the constructor starts them all unset with a cookie of zero.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using caldeRen;

namespace caldeRen
{
    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented interface to COM rather than a
    /// generated class interface, and FHidden marks the type as hidden in the type library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IDeviceEvents_SinkHelper : IDeviceEvents
    {
        public IDeviceEvents_ErrorEventEventHandler m_ErrorEventDelegate;
        public int m_dwCookie;
        public IDeviceEvents_StatusEventEventHandler m_StatusEventDelegate;
        public IDeviceEvents_ControlEventEventHandler m_ControlEventDelegate;
        public IDeviceEvents_ConfigEventEventHandler m_ConfigEventDelegate;
        public IDeviceEvents_SampleTrayEventEventHandler m_SampleTrayEventDelegate;

        internal IDeviceEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_ControlEventDelegate = null;
            m_StatusEventDelegate = null;
            m_ErrorEventDelegate = null;
            m_ConfigEventDelegate = null;
            m_SampleTrayEventDelegate = null;
        }

        /// <summary>
        /// Each callback invokes its delegate synchronously on the calling thread, so an exception
        /// from a handler propagates out of this method.
        /// </summary>
        public void ControlEvent(palBarcodeStatus  param0,  string param1)
        {
            if (m_ControlEventDelegate != null)
            {
                m_ControlEventDelegate(param0,param1);
            } 
            return;
            
        }
        public void StatusEvent(palStatus  param0,  string param1)
        {
            if (m_StatusEventDelegate != null)
            {
                m_StatusEventDelegate(param0,param1);
            } 
            return;
            
        }
        public void ErrorEvent(palError  param0,  string param1)
        {
            if (m_ErrorEventDelegate != null)
            {
                m_ErrorEventDelegate(param0,param1);
            } 
            return;
            
        }
        public void ConfigEvent(palSetConfig  param0,  string param1)
        {
            if (m_ConfigEventDelegate != null)
            {
                m_ConfigEventDelegate(param0,param1);
            } 
            return;
            
        }
        public void SampleTrayEvent(palSampleTray  param0,  string param1)
        {
            if (m_SampleTrayEventDelegate != null)
            {
                m_SampleTrayEventDelegate(param0,param1);
            } 
            return;
            
        }
        
    }
}
