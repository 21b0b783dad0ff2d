/*
 * Carries one palRunStatus value, fixed in the constructor and exposed read-only, as an event
 * argument.
 */
using System;
using System.IO.Ports;
using System.Xml.XPath;
using log4net;

namespace TELBEZO.SYTAREX.Overlap
{
    class RunStateArgs:EventArgs
    {
        private palRunStatus runStatus;

        public RunStateArgs(palRunStatus runStatus)
        {
            this.runStatus = runStatus;
        }

        public palRunStatus RunStatus
        {
            get
            {
                return runStatus;
            }
        }
    }
}
