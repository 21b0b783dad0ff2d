/*
 * Syringe source whose polling can be switched on and off; SyringeSizeChanged reports size
 * changes.
 */
using System;

namespace TELBEZO.SYTAREX.Overlap
{
    internal interface ISyringe
    {
        void EnablePolling();
        void DisablePolling();

        string Syringe
        {
            get;
        }

        event EventHandler<SyringSizeEventArgs> SyringeSizeChanged;
    }
}
