/*
 * Checks that Log, LogError and LogWarning reach System.Diagnostics.Trace listeners. Each line is
 * expected to carry the category, the caller's full method name, the thread name in quotes and the
 * managed thread ID.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using Log = DRASAREX.Debugging.Debug;

namespace TELBEZO.Tests
{
    public class DebugTests
    {
        [Fact]
        public void MessagesArriveWithCallerAndThread()
        {
            StringWriter text = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(text);
            // Trace.Listeners is global, so the listener is removed in finally even when a call
            // throws.
            Trace.Listeners.Add(listener);
            try
            {
                Log.Log("plain");
                Log.LogError("broken");
                Log.LogWarning("careful");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // An unnamed test thread has a null Name, which concatenates as empty, giving '' in
            // the expected text.
            string prefix = "TELBEZO.Tests.DebugTests.MessagesArriveWithCallerAndThread - '" + Thread.CurrentThread.Name + "' " + Thread.CurrentThread.ManagedThreadId + " - ";
            // TextWriterTraceListener writes a message sent with a category as "category:
            // message", which gives the "Debug: " prefix here.
            Assert.Contains("Debug: " + prefix + "plain", text.ToString());
            Assert.Contains("Error: " + prefix + "broken", text.ToString());
            Assert.Contains("Warning: " + prefix + "careful", text.ToString());
        }
    }
}
