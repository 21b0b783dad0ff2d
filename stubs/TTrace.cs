// Stand-in for the TraceTool client library (TTrace), whose trace viewer is not here: each message
// is written as one line to System.Diagnostics.Trace, with the kind of node as its category.
using System;

namespace TraceTool
{
    public static class TTrace
    {
        public static readonly TraceOptions Options = new TraceOptions();
        public static readonly TraceNode Debug = new TraceNode("Debug");
        public static readonly TraceNode Error = new TraceNode("Error");
        public static readonly TraceNode Warning = new TraceNode("Warning");
        public static readonly TraceNode Watches = new TraceNode("Watch");
    }

    public class TraceOptions
    {
        public SendMode SendMode { get; set; }
    }

    public class TraceNode
    {
        private readonly string kind;

        public TraceNode(string kind)
        {
            this.kind = kind;
        }

        public void Send(string leftMsg, string rightMsg)
        {
            System.Diagnostics.Trace.WriteLine(leftMsg + rightMsg, kind);
        }

        public void Send(string name, object value)
        {
            Send(name + " = ", Convert.ToString(value));
        }

        public void SendXml(string leftMsg, string xml)
        {
            Send(leftMsg, xml);
        }

        public void SendValue(string leftMsg, object value, bool objTree, int maxLevel)
        {
            Send(leftMsg, Convert.ToString(value));
        }
    }
}
