/*
 * Disposable sub-engine contract: methods are added and counted, Start takes a PAL driver, StopRun
 * and AbortRun end the run, BuffersEmpty reports buffer state, and events report completion,
 * method start and finish, errors and injections.
 */
using System;

using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
    interface ISubEngine : IDisposable
    {
        void AddMethod(Method method);
        int MethodCount
        {
            get;
        }
        
        void Start(PalDriver driver);
        void StopRun();
        void AbortRun();
        
        bool BuffersEmpty
        {
            get;
        }
        
        event EventHandler<DoneEventArgs>
            Done;

        event EventHandler<MethodIDEventArgs> MethodStarted;
        
        event EventHandler<MethodIDEventArgs> MethodFinished;
        
        event EventHandler<ErrorArgs> Error;
        
        event EventHandler<InjectedArgs> Injected;
    }  
}
