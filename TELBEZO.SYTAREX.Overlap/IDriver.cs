/*
 * Internal driver contract: it reports its connection mode, resets or aborts the device, starts a
 * method with arguments and returns a validation result, sends single atoms, and delivers status
 * and error data through events.
 */
using System;

namespace TELBEZO.SYTAREX.Overlap
{
    internal interface IDriver
    {
        palConnect Configured
        {
            get;
        }
        void ResetDevice();
        void Abort();

        palMethodValidate StartMethod(string method,
                                      string arguments);
        
        void AbortMethod();

        void GetStatus();

        void SendAtom(string atom);

        void AbortAndWait();

        event System.EventHandler<StatusEventArgs>
            StatusInfo;

        event System.EventHandler<ErrorEventArgs>
            ErrorInfo;
    }

    internal enum palConnect
    {
        palConnectNone = 0,
        palConnectOnline = 1,
        palConnectOffline = 2,
        palConnectEmulate = 3
    }
}
