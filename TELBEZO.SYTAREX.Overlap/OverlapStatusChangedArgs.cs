/*
 * Event argument type that adds no data to EventArgs.
 */
using System;
using zenroTro;
using log4net;

namespace TELBEZO.SYTAREX.Overlap
{
    class OverlapStatusChangedArgs:EventArgs
    {
        public OverlapStatusChangedArgs()
        {
        }
    }
}
