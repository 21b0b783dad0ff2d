/*
 * Dispatch-only COM event interface that clients sink to learn of timing, run-status and
 * overlap-status changes and of methods starting, finishing or being injected, these three
 * carrying the method's ID.
 */
using System;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// defines events raised by the IVD COM object
    /// </summary>
    [ComVisible(true), Guid("BA820F3F-0E8E-4486-A9B3-1D0A9C101675"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IColeEvents
    {
        [DispId(1)]
        void TimingInformationChanged();
        [DispId(2)]
        void RunStatusChanged();
        [DispId(3)]
        void OverlapStatusChanged();
        [DispId(4)]
        void MethodStarted(string ID);
        [DispId(5)]
        void MethodFinished(string ID);
        [DispId(6)]
        void Injected(string ID);
    }
}
