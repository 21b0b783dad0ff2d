/*
 * Sends diagnostic messages to a TraceTool viewer and, when a log4net logger is present, to that
 * logger as well, each prefixed with the calling method's type, name, thread name and managed
 * thread id. Log, LogXml, LogValue and Watch are conditional, so the DEBUG defined here covers
 * only this file, and callers keep or drop those calls by their own symbols. Failures inside Log
 * and LogError are swallowed, while failures in LogWarning, LogXml and LogValue are passed to
 * LogError.
 */
#define DEBUG

using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Diagnostics;
using System.Reflection;
using log4net;
using System.Text;
using System.Threading;
using TraceTool;

namespace DRASAREX.Debugging
{
    public static class Debug
    {
        /// <summary>
        /// Checked for null before each use, so the TraceTool send still happens when no logger is
        /// present.
        /// </summary>
        static ILog moLogger;

        static Debug()
        {
            // Runs once, before any method here is used, so every send goes over the socket.
            TTrace.Options.SendMode = SendMode.Socket;
        }

        [Conditional("DEBUG")]
        public static void Log(string msg)
        {
            try
            {
                // Frame 1 is the caller of the logging method, not the method itself; false skips
                // file and line info.
                StackFrame sf = new StackFrame(1, false);
                MethodBase mb = sf.GetMethod();
                StringBuilder msgPart = new StringBuilder();
                // The prefix reads like "Ns.Type.Method - 'Worker' 7 - ", and the name between the
                // quotes is empty on an unnamed thread.
                msgPart.AppendFormat("{0}.{1} - '{2}' {3} - ", mb.DeclaringType.FullName, mb.Name, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                // TraceTool receives the prefix and the message as separate arguments; the message
                // is appended afterwards only for log4net, which gets one joined line.
                TTrace.Debug.Send(msgPart.ToString(), msg);
                msgPart.Append(msg);
                if (moLogger != null)
                {
                    moLogger.Debug(msgPart.ToString());
                }
            }
            catch (Exception)
            {
                // Nothing to do, ignore.
            } // end try-catch
        }

        public static void LogError(string msg)
        {
            try
            {
                StackFrame sf = new StackFrame(1, false);
                MethodBase mb = sf.GetMethod();
                StringBuilder msgPart = new StringBuilder();
                msgPart.AppendFormat("{0}.{1} - '{2}' {3} - ", mb.DeclaringType.FullName, mb.Name, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                TTrace.Error.Send(msgPart.ToString(), msg);
                msgPart.Append(msg);
                if (moLogger != null)
                {
                    // log4net gets errors at Debug level, like ordinary messages; only TraceTool
                    // marks them as errors.
                    moLogger.Debug(msgPart.ToString());
                }
            }
            catch (Exception)
            {
                // Nothing to do, ignore.
            } // end try-catch
        }

        public static void LogWarning(string msg)
        {
            try
            {
                StackFrame sf = new StackFrame(1, false);
                MethodBase mb = sf.GetMethod();
                StringBuilder msgPart = new StringBuilder();
                msgPart.AppendFormat("{0}.{1} - '{2}' {3} - ", mb.DeclaringType.FullName, mb.Name, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                TTrace.Warning.Send(msgPart.ToString(), msg);
                msgPart.Append(msg);
                if (moLogger != null)
                {
                    moLogger.Debug(msgPart.ToString());
                }
            }
            catch (Exception err)
            {
                // LogError swallows its own failures, so this handler cannot recurse.
                LogError(err.ToString());
            } // end try-catch
        }

        /// <summary>
        /// Kept only in callers that define DEBUGOBJECTS, not DEBUG.
        /// </summary>
        [Conditional("DEBUGOBJECTS")]
        public static void LogXml(string xml)
        {
            try
            {
                StackFrame sf = new StackFrame(1, false);
                MethodBase mb = sf.GetMethod();
                StringBuilder msgPart = new StringBuilder();
                msgPart.AppendFormat("{0}.{1} - '{2}' {3} - ", mb.DeclaringType.FullName, mb.Name, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                TTrace.Debug.SendXml(msgPart.ToString(), xml);
                msgPart.Append(xml);
                if (moLogger != null)
                {
                    moLogger.Debug(msgPart.ToString());
                }
            }
            catch (Exception err)
            {
                LogError(err.ToString());
            } // end try-catch
        }

        [Conditional("DEBUGOBJECTS")]
        public static void LogValue(object obj)
        {
            try
            {
                StackFrame sf = new StackFrame(1, false);
                MethodBase mb = sf.GetMethod();
                StringBuilder msgPart = new StringBuilder();
                msgPart.AppendFormat("{0}.{1} - '{2}' {3} - ", mb.DeclaringType.FullName, mb.Name, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                TTrace.Debug.SendValue(msgPart.ToString(), obj, true, 3);
            }
            catch (Exception err)
            {
                LogError(err.ToString());
            } // end try-catch
        }

        [Conditional("DEBUGOBJECTS")]
        public static void Watch(string name, object watchObject)
        {
            // This method has no try block, so a TraceTool failure reaches the caller.
            TTrace.Watches.Send(name, watchObject);
        }
    }
}
