/*
 * Drives the engine end to end against the device object. Each test builds a Host, which wires
 * every engine and device event into string logs, and feeds a method list through AddMethodList.
 * It then polls the logs with WaitFor and checks their order with AssertInOrder. Engine events can
 * arrive on other threads, so the logs are locked and are only read as copies. Method lists and
 * timing files come from Data, and each Host is disposed at the end of its test so that the engine
 * and its device are released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using TELBEZO.SYTAREX.Overlap;
using Xunit;
using static TELBEZO.Tests.PreviewTests;

namespace TELBEZO.Tests
{
    /// <summary>
    /// Plays the host: makes the device stand-in and the engine, records the engine's events and
    /// the replies of the device.
    /// </summary>
    sealed class Host : IDisposable
    {
        /// <summary>
        /// Exposed so tests can act on the device directly, as when another client starts a method
        /// on it, or can check its COM release after Dispose.
        /// </summary>
        public readonly caldeRen.ControlClass Device;
        public readonly CMainEngine Engine = new CMainEngine();
        /// <summary>
        /// Engine and device status events in arrival order; this log is cleared once Initialize
        /// returns.
        /// </summary>
        readonly List<string> events = new List<string>();
        /// <summary>
        /// Descriptions carried by the device's ErrorEvent; unlike the event log, this one is never
        /// cleared, so it also holds anything reported during Initialize.
        /// </summary>
        readonly List<string> replies = new List<string>();

        public Host(string timing, string syringeSize = "100")
        {
            Device = new caldeRen.ControlClass(syringeSize);
            // Handlers are attached before Initialize so nothing raised during setup is missed,
            // and each goes through Add because events can fire on engine threads.
            Device.ErrorEvent += (error, description) => Add(replies, description);
            Device.StatusEvent += (status, description) => Add(events, "Device " + status);
            Engine.RunStatusChanged += () => Add(events, "RunStatus " + Engine.RunStatus);
            Engine.MethodStarted += id => Add(events, "Started " + id);
            Engine.Injected += id => Add(events, "Injected " + id);
            Engine.MethodFinished += id => Add(events, "Finished " + id);
            Engine.TimingInformationChanged += () => Add(events, "TimingInformationChanged");
            Engine.OverlapStatusChanged += () => Add(events, "OverlapStatusChanged");
            try
            {
                Engine.Initialize(Data("latest-pal.xml"), timing, Device);
            }
            catch (PlatformNotSupportedException)
            {
                // Mono cannot wrap the driver: take the step Initialize takes next.
                typeof(CMainEngine).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Engine, new object[] { Data("latest-pal.xml"), timing, Device });
            }
            // Drops setup events so tests assert only on what the run produces; replies are kept.
            lock (events) events.Clear();
        }

        static void Add(List<string> list, string entry)
        {
            lock (list) list.Add(entry);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can search it while handlers keep adding
        /// entries.
        /// </summary>
        public List<string> Events { get { lock (events) return new List<string>(events); } }

        public List<string> Replies { get { lock (replies) return new List<string>(replies); } }

        public void WaitFor(string entry)
        {
            // Polls every 50 ms for up to 60 seconds; the final Assert.Contains turns a timeout
            // into a failure that prints the whole log.
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (!Events.Contains(entry) && DateTime.UtcNow < end)
                Thread.Sleep(50);
            Assert.Contains(entry, Events);
        }

        public void Dispose()
        {
            Engine.Dispose();
        }
    }

    public class RunTests
    {
        /// <summary>
        /// Checks that the expected entries occur as a subsequence of the log, each one searched
        /// from just past the previous match. IndexOf returns -1 when an entry is absent, and -1
        /// never exceeds at, so a missing entry fails as well. For a log A, B, A and expected A, A
        /// the matches are at indexes 0 and then 2; a log with a single A would fail the second
        /// search.
        /// </summary>
        static void AssertInOrder(List<string> events, params string[] expected)
        {
            int at = -1;
            foreach (string entry in expected)
            {
                int next = events.IndexOf(entry, at + 1);
                Assert.True(next > at, entry + " missing or out of order in: " + string.Join(", ", events));
                at = next;
            }
        }

        [Fact]
        public void NormalMethodRunsOnTheDeviceThroughCore()
        {
            using (Host host = new Host(Data("timing.xml")))
            {
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("normal-list.xml")));
                // Waits for the last method to finish and then for Idle, because the run's end
                // status arrives as a separate event.
                host.WaitFor("Finished Wash-2");
                host.WaitFor("RunStatus Idle");
                AssertInOrder(host.Events, "RunStatus Running", "Started Wash-1", "Injected Wash-1", "Finished Wash-1",
                    "Started Wash-2", "Finished Wash-2", "RunStatus Idle");
                // The plain list is expected to run without ever changing the overlap status.
                Assert.DoesNotContain("OverlapStatusChanged", host.Events);
            }
        }

        [Fact]
        public void MethodWithoutTimingIsTimedThenRunOverlapped()
        {
            // An empty timing document leaves Sample-1 without timing, so the engine has to time
            // it first.
            using (Host host = new Host("<TimingInformation/>"))
            {
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("method-list.xml")));
                host.WaitFor("Finished Sample-2");
                host.WaitFor("RunStatus Idle");
                // Timing is recorded while Sample-1 runs and before it finishes; only after that
                // does the overlap status change and Sample-2 start.
                AssertInOrder(host.Events, "Started Sample-1", "Injected Sample-1", "TimingInformationChanged", "Finished Sample-1",
                    "OverlapStatusChanged", "Started Sample-2", "Finished Sample-2", "RunStatus Idle");
                string timing = host.Engine.TimingInformation;
                // The recorded timing must hold an entry for the incubate method, a total duration
                // of two-odd seconds and an inject duration under one second.
                Assert.Contains("<OverlapMethod TimingInformationID=\"TI-Incubate-1\">", timing);
                Assert.Matches("Property=\"Duration\" Value=\"2\\.[0-9]+\"", timing);
                // The PAL block that WAIT_OVL(2) closes ends when the wait begins.
                Assert.Matches("WAIT_OVL\\(2\\)\" Type=\"Supported\"><ActionBlock Index=\"1\" Type=\"PAL\" Property=\"Duration\" Value=\"[01](\\.[0-9]+)?\"", timing);
                Assert.Matches("Property=\"InjectDuration\" Value=\"0\\.[0-9]+\"", timing);
            }
        }

        [Fact]
        public void MethodsWithTimingRunOverlappedThroughRose()
        {
            using (Host host = new Host(Data("timing.xml")))
            {
                List<string> statusWhileRunning = new List<string>();
                // Records the overlap status at each method start; the first snapshot, taken when
                // Sample-1 starts, is expected to list Sample-2 already.
                host.Engine.MethodStarted += id => { lock (statusWhileRunning) statusWhileRunning.Add(host.Engine.OverlapStatus); };
                int secondSubscriber = 0;
                // A second OverlapStatusChanged handler checks that the event reaches every
                // subscriber, not only the Host's handler.
                host.Engine.OverlapStatusChanged += () => Interlocked.Increment(ref secondSubscriber);
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("method-list.xml")));
                host.WaitFor("Finished Sample-2");
                host.WaitFor("RunStatus Idle");
                AssertInOrder(host.Events, "RunStatus Running", "Started Sample-1", "Injected Sample-1", "Finished Sample-1",
                    "Started Sample-2", "Injected Sample-2", "Finished Sample-2", "RunStatus Idle");
                List<string> replies = host.Replies;
                // The first two replies are checked by position and the rest only by relative
                // order, so other replies may fall between them.
                Assert.Equal("100", replies[0]);
                Assert.Equal("SET_TEMP(4,Cooler)", replies[1]);
                AssertInOrder(replies, "TRANSP_VIAL(Tray1,5,Cooler,1,0)", "INJECT(2,Injector)", "TRANSP_VIAL(Tray1,6,Cooler,1,0)");
                Assert.Contains("<MethodResource ID=\"Sample-2\" Index=\"4\"", statusWhileRunning[0]);
                Assert.Contains("OverlapStatusChanged", host.Events);
                Assert.True(secondSubscriber > 0);
            }
        }

        [Fact]
        public void StopRunLetsTheRunningMethodFinishAndDropsTheRest()
        {
            using (Host host = new Host(Data("timing.xml")))
            {
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("normal-list.xml")));
                host.WaitFor("Started Wash-1");
                // Stop is requested once Wash-1 has started, so Wash-1 should run to completion
                // while Wash-2 is dropped.
                host.Engine.StopRun();
                host.WaitFor("Finished Wash-1");
                // Gives a wrongly kept Wash-2 time to start before the log is checked.
                Thread.Sleep(1000);
                AssertInOrder(host.Events, "RunStatus Stopping", "RunStatus Idle");
                Assert.DoesNotContain("Started Wash-2", host.Events);
                Assert.Equal(palRunStatus.Idle, host.Engine.RunStatus);
            }
        }

        [Fact]
        public void AbortRunAbortsTheDeviceAndEmptiesTheQueues()
        {
            // A second instrument step, so the two are each other's siblings.
            using (Host host = new Host(TimingWithBlockOnInject("Instrument")))
            {
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("method-list.xml")));
                host.WaitFor("Started Sample-1");
                host.Engine.AbortRun();
                host.WaitFor("RunStatus Idle");
                Thread.Sleep(1000);
                // The device reporting ready between Aborting and Idle shows that the abort
                // reached the device, and the overlap status without entries shows that the queues
                // were emptied.
                AssertInOrder(host.Events, "RunStatus Aborting", "Device palStatusReady", "RunStatus Idle");
                Assert.DoesNotContain("Started Sample-2", host.Events);
                Assert.DoesNotContain("<MethodResource", host.Engine.OverlapStatus);
            }
        }

        [Fact]
        public void DeviceErrorIsReportedAndAbortsTheRun()
        {
            using (Host host = new Host("<TimingInformation/>"))
            {
                // Replacing WASH with SPIN gives the device an atom it rejects while Sample-1
                // runs.
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("method-list.xml").Replace("WASH(Wash1)", "SPIN(Wash1)")));
                host.WaitFor("RunStatus Idle");
                AssertInOrder(host.Events, "Started Sample-1", "RunStatus Error", "RunStatus Aborting", "RunStatus Idle");
                palLastError error;
                string description;
                host.Engine.GetLastError(out error, out description);
                // Device errors are expected in palLastError offset by 2000, while device
                // statuses, as in the plain-method error test, are offset by 1000.
                Assert.Equal(2000 + (int)caldeRen.palError.palErrUnknownAtom, (int)error);
                Assert.Equal("Unknown atom: SPIN(Wash1)", description);
                Assert.DoesNotContain("Started Sample-2", host.Events);
            }
        }

        [Fact]
        public void MethodTheDeviceRefusesIsReportedAndEndsTheRun()
        {
            using (Host host = new Host(Data("timing.xml")))
            {
                // Another client starts a method on the device as the run begins.
                MSXML2.DOMDocument40Class other = new MSXML2.DOMDocument40Class();
                other.loadXML("<Method><ATOMLINE>" + string.Concat(Enumerable.Repeat("<ATOM>WASH(Wash1)</ATOM>", 40)) + "</ATOMLINE></Method>");
                // When the run switches to Running, this handler occupies the device with a
                // forty-step method, so the engine's own start of Wash-1 is refused.
                host.Engine.RunStatusChanged += () => { if (host.Engine.RunStatus == palRunStatus.Running) host.Device.StartMethod(other, ""); };
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("normal-list.xml")));
                host.WaitFor("RunStatus Idle");
                AssertInOrder(host.Events, "RunStatus Running", "RunStatus Error", "RunStatus Aborting", "RunStatus Idle");
                palLastError error;
                string description;
                host.Engine.GetLastError(out error, out description);
                // The refusal carries no specific code, so it is reported as Unknown with the
                // method ID in its description.
                Assert.Equal(palLastError.Unknown, error);
                Assert.Contains("Wash-1", description);
                Assert.DoesNotContain("Started Wash-1", host.Events);
            }
        }

        [Fact]
        public void StopDuringATimingRunLeavesTheNextListToRunAlone()
        {
            using (Host host = new Host("<TimingInformation/>"))
            {
                // Stopping while Sample-1 is being timed must leave nothing behind: the next list
                // must run each method exactly once and raise no error.
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("method-list.xml")));
                host.WaitFor("Started Sample-1");
                host.Engine.StopRun();
                host.WaitFor("RunStatus Idle");
                host.WaitFor("Finished Sample-1");
                Thread.Sleep(500);
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("normal-list.xml")));
                host.WaitFor("Finished Wash-2");
                Thread.Sleep(1000);
                Assert.Single(host.Events.FindAll(e => e == "Started Wash-1"));
                Assert.Single(host.Events.FindAll(e => e == "Finished Wash-1"));
                Assert.DoesNotContain("RunStatus Error", host.Events);
            }
        }

        [Fact]
        public void InitializeReportsItsFailureAndRefusesASecondCall()
        {
            CMainEngine engine = new CMainEngine();
            try
            {
                // A null device makes the first call fail, and the second call is still refused
                // with a COMException even though the first one failed.
                Assert.Throws<ArgumentNullException>(() => engine.Initialize(Data("latest-pal.xml"), Data("timing.xml"), null));
                Assert.Throws<COMException>(() => engine.Initialize(Data("latest-pal.xml"), Data("timing.xml"), null));
            }
            finally
            {
                engine.Dispose();
            }
        }

        [Fact]
        public void MethodErrorOfAPlainMethodIsReportedAsItsStatus()
        {
            using (Host host = new Host(Data("timing.xml")))
            {
                Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("normal-list.xml").Replace("ASPIRATE(", "SPIN(")));
                host.WaitFor("RunStatus Idle");
                AssertInOrder(host.Events, "Started Wash-1", "RunStatus Error", "RunStatus Aborting", "RunStatus Idle");
                palLastError error;
                string description;
                host.Engine.GetLastError(out error, out description);
                Assert.Equal(1000 + (int)caldeRen.palStatus.palStatusMethError, (int)error);
                Assert.DoesNotContain("Started Wash-2", host.Events);
            }
        }

        [Fact]
        public void ListForAnotherSyringeIsRefused()
        {
            // The device is created with syringe size 250, which the list does not match, so the
            // list is refused and the run stays Idle.
            using (Host host = new Host(Data("timing.xml"), "250"))
            {
                Assert.Equal(palParseMethod.InvalidSyringeSize, host.Engine.AddMethodList(Data("normal-list.xml")));
                Assert.Equal(palRunStatus.Idle, host.Engine.RunStatus);
            }
        }

        [Fact]
        public void AddMethodListBeforeInitializeIsRefused()
        {
            CMainEngine engine = new CMainEngine();
            try
            {
                // The engine refuses work until Initialize has run.
                Assert.Throws<InvalidOperationException>(() => engine.AddMethodList(Data("normal-list.xml")));
            }
            finally
            {
                engine.Dispose();
            }
        }

        [Fact]
        public void DisposeReleasesTheDeviceAndEndsTheEngine()
        {
            Host host = new Host(Data("timing.xml"));
            Assert.True(Marshal.IsComObject(host.Device));
            Assert.Equal(palParseMethod.OK, host.Engine.AddMethodList(Data("normal-list.xml")));
            host.WaitFor("Finished Wash-2");
            // Disposing the Host disposes the engine, which should release the device's COM object
            // and reject any further calls.
            host.Dispose();
            // A live object would answer 0 here; -1 means the engine has already released it.
            Assert.Equal(-1, Marshal.ReleaseComObject(host.Device));
            Assert.Throws<ObjectDisposedException>(() => host.Engine.AddMethodList(Data("normal-list.xml")));
            Assert.Throws<ObjectDisposedException>(() => host.Engine.StopRun());
        }
    }
}
