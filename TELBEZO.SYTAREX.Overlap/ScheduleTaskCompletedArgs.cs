/*
 * Event arguments that carry no data.
 */
namespace TELBEZO.SYTAREX.Overlap
{
    using System;

    internal class ScheduleTaskCompletedArgs : EventArgs
    {
        public ScheduleTaskCompletedArgs()
        {
        }
    }
}
