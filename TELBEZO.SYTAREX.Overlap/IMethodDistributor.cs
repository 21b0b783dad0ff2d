/*
 * Takes an array of methods and reports errors, injections, method start and finish,
 * overlap-status and run-state changes through events; GetOverlapStatus reads the status on
 * demand.
 */
using System;

namespace TELBEZO.SYTAREX.Overlap
{
    internal interface IMethodDistributor
    {
        void AddMethodList(Method[] list);

        event EventHandler<ErrorArgs> Error;

        string GetOverlapStatus();

        event EventHandler<InjectedArgs> Injected;

        event EventHandler<MethodIDEventArgs> MethodFinished;

        event EventHandler<MethodIDEventArgs> MethodStarted;

        event EventHandler<OverlapStatusChangedArgs> OverlapStatusChanged;

        event EventHandler<RunStateArgs> RunStateChanged;
    }
}
