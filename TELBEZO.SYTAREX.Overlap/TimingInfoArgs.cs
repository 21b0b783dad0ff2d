/*
 * Empty event argument type, so TimingInfoChanged handlers receive no data.
 */
using System;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class TimingInfoArgs : EventArgs
    {
    }
}
