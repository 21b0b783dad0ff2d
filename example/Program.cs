/*
 * Command-line driver that runs one library feature per call. Main prints usage and exits with 2
 * when there are no arguments; otherwise it passes them to Run and turns any exception into an
 * error line on standard output with exit code 1. Run switches on the first argument. It either
 * calls EnhancedDigest, shows a SchedulerDisplay in a form, calls the control's register or
 * unregister function and lists its registry keys, or drives a CMainEngine. Preview plans a method
 * list with no device. RunList prints engine events, runs a list on a caldeRen.ControlClass device
 * and prints the final state; every engine made here is disposed in a finally block.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TELBEZO.SYTAREX.Overlap;
using TELBEZO.SYTAREX.OverlapEngine;
using TELBEZO.SYTAREX.Security;

namespace TELBEZO.Example
{
    /// <summary>
    /// Plays the host's part for each job: one command a job, see README.md.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms, which Display starts with Application.Run, needs the main thread to be a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Usage goes to standard error with exit code 2, the same code Run returns for an
            // unknown command.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: digest-add|digest-verify FILE KEY XPATH | tikey TEXT | display FILE | register | unregister | preview LATESTPAL TIMING METHODLIST | run LATESTPAL TIMING METHODLIST [stop|abort]");
                return 2;
            }
            try
            {
                // Too few arguments for a command surface here as an IndexOutOfRangeException from
                // args[n], so they give exit code 1, not 2.
                return Run(args);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
                return 1;
            }
        }

        static int Run(string[] args)
        {
            // One digest object is made for every command, though only the first three cases use
            // it.
            IEnhancedDigest digest = new EnhancedDigest();
            switch (args[0])
            {
                case "digest-add":
                    // The arguments are the path of the XML file, the key and the XPath; the XML
                    // comes back with the digest added and is printed.
                    Console.WriteLine(digest.AddDigest(File.ReadAllText(args[1]), args[2], args[3]));
                    return 0;
                case "digest-verify":
                    // VerifyDigest's boolean result prints as True or False.
                    Console.WriteLine(digest.VerifyDigest(File.ReadAllText(args[1]), args[2], args[3]));
                    return 0;
                case "tikey":
                    Console.WriteLine(digest.CreateTIKey(args[1]));
                    return 0;
                case "display":
                    Display(File.ReadAllText(args[1]));
                    return 0;
                case "register":
                    // The attribute type picks which static method Register calls, so one method
                    // serves both register and unregister.
                    Register(typeof(ComRegisterFunctionAttribute));
                    return 0;
                case "unregister":
                    Register(typeof(ComUnregisterFunctionAttribute));
                    return 0;
                case "preview":
                    // All three arguments are paths, and the engine gets the contents of the
                    // files; the same holds for run.
                    Preview(File.ReadAllText(args[1]), File.ReadAllText(args[2]), File.ReadAllText(args[3]));
                    return 0;
                case "run":
                    // The fifth argument is optional; the empty string means the list runs to its
                    // end with no stop or abort.
                    RunList(File.ReadAllText(args[1]), File.ReadAllText(args[2]), File.ReadAllText(args[3]), args.Length > 4 ? args[4] : "");
                    return 0;
            }
            Console.Error.WriteLine("unknown command: " + args[0]);
            return 2;
        }

        /// <summary>
        /// Hosts the control in a form and hands it the status, as a hosting program does.
        /// </summary>
        static void Display(string overlapStatusXml)
        {
            Form form = new Form();
            form.Text = "SchedulerDisplay";
            form.ClientSize = new System.Drawing.Size(824, 300);
            SchedulerDisplay display = new SchedulerDisplay();
            display.Dock = DockStyle.Fill;
            form.Controls.Add(display);
            // The status XML is set after the control is docked in the form; Application.Run then
            // blocks until the form is closed.
            display.OverlapStatusXml = overlapStatusXml;
            Application.Run(form);
        }

        /// <summary>
        /// Does regasm's part: calls the control's static method marked with the given attribute,
        /// then prints the keys found under its CLSID.
        /// </summary>
        static void Register(Type attribute)
        {
            Type type = typeof(SchedulerDisplay);
            // Public and non-public static methods are searched; each one carrying the attribute
            // directly (inherit is false) is called with the control's Type as its only argument.
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.IsDefined(attribute, false))
                    m.Invoke(null, new object[] { type });
            }
            // The "B" format puts the GUID in braces, which is how keys under CLSID are named.
            string clsid = @"CLSID\" + type.GUID.ToString("B");
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
            {
                Console.WriteLine("HKEY_CLASSES_ROOT\\" + clsid);
                // A missing key (for example after unregister) prints just the header line.
                foreach (string name in key == null ? new string[0] : key.GetSubKeyNames())
                {
                    // GetValue("") reads each subkey's default value; a null value prints as
                    // nothing after the equals sign.
                    using (RegistryKey sub = key.OpenSubKey(name))
                        Console.WriteLine("  " + name + " = " + sub.GetValue(""));
                }
            }
        }
    
        /// <summary>
        /// Plans the list without a device and prints the parse result and the schedule.
        /// </summary>
        static void Preview(string latestPal, string timing, string methodList)
        {
            CMainEngine engine = new CMainEngine();
            try
            {
                // The engine is disposed in the finally block even when initialization throws, for
                // example on an empty LatestPAL.
                engine.InitializeForPreview(latestPal, timing);
                string overlapPreview;
                // The parse result is printed first, then the planned overlap XML returned through
                // the out parameter.
                Console.WriteLine(engine.Preview(methodList, out overlapPreview));
                Console.WriteLine(overlapPreview);
            }
            finally
            {
                engine.Dispose();
            }
        }

        /// <summary>
        /// Runs the list on the device stand-in, printing every event, and optionally stops or
        /// aborts it once the first method has started; then prints the final state.
        /// </summary>
        static void RunList(string latestPal, string timing, string methodList, string interrupt)
        {
            // The device returns this string as the description for the GET_SYRINGE() atom.
            const string SyringeSize = "100";
            caldeRen.ControlClass device = new caldeRen.ControlClass(SyringeSize);
            CMainEngine engine = new CMainEngine();
            // started is set by the first MethodStarted event; idle is set only once the engine
            // has been Running and then goes back to Idle.
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent idle = new ManualResetEvent(false);
            bool ran = false;
            // Handlers are attached before Initialize, so events raised during initialization are
            // printed too.
            engine.RunStatusChanged += () =>
            {
                palRunStatus status = engine.RunStatus;
                Console.WriteLine("RunStatusChanged: " + status);
                if (status == palRunStatus.Running) ran = true;
                // An Idle report before any Running, such as one raised during initialization, is
                // ignored because ran is still false.
                if (status == palRunStatus.Idle && ran) idle.Set();
            };
            engine.MethodStarted += id => { Console.WriteLine("MethodStarted: " + id); started.Set(); };
            engine.MethodFinished += id => Console.WriteLine("MethodFinished: " + id);
            engine.Injected += id => Console.WriteLine("Injected: " + id);
            engine.OverlapStatusChanged += () => Console.WriteLine("OverlapStatusChanged: " + engine.OverlapStatus);
            engine.TimingInformationChanged += () => Console.WriteLine("TimingInformationChanged");
            try
            {
                Console.WriteLine("Device syringe size: " + SyringeSize);
                try
                {
                    // If Initialize throws PlatformNotSupportedException, the non-public instance
                    // method Init is called by reflection with the same three arguments.
                    engine.Initialize(latestPal, timing, device);
                }
                catch (PlatformNotSupportedException)
                {
                    Console.WriteLine("Initialize: Mono cannot wrap the driver; calling its Init step directly.");
                    typeof(CMainEngine).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(engine, new object[] { latestPal, timing, device });
                }
                // On any result other than OK nothing is waited for, and the final state is
                // printed at once.
                palParseMethod result = engine.AddMethodList(methodList);
                Console.WriteLine("AddMethodList: " + result);
                if (result == palParseMethod.OK)
                {
                    // Any non-empty interrupt other than "abort" leads to StopRun. If no method
                    // starts within two minutes, neither call is made.
                    if (interrupt.Length > 0 && started.WaitOne(TimeSpan.FromMinutes(2)))
                    {
                        Console.WriteLine(interrupt == "abort" ? "AbortRun" : "StopRun");
                        if (interrupt == "abort") engine.AbortRun(); else engine.StopRun();
                    }
                    // A timeout here is not treated as a failure; the final state is printed
                    // either way.
                    idle.WaitOne(TimeSpan.FromMinutes(5));
                    // After a stop the engine is Idle while the step that was running goes on to its end.
                    if (interrupt.Length > 0) Thread.Sleep(2000);
                }
                palLastError error;
                string description;
                engine.GetLastError(out error, out description);
                Console.WriteLine("RunStatus: " + engine.RunStatus);
                // The error is printed as its integer value, then its name, then the description.
                Console.WriteLine("LastError: " + (int)error + " " + error + " " + description);
                Console.WriteLine("OverlapStatus: " + engine.OverlapStatus);
                Console.WriteLine("TimingInformation: " + engine.TimingInformation);
            }
            finally
            {
                engine.Dispose();
            }
        }
    }
}
