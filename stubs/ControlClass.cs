// Stand-in for the PAL sample robot and its driver COM server (caldeRen), which are not here. It
// is online, answers each atom on its own thread with ErrorEvent(palErrOK, ...) (the syringe query
// with its syringe size), runs a started method atom by atom and reports Injected and MethodFinish,
// and reports Ready after an abort. An atom it does not know gets palErrUnknownAtom. It is a COM
// object to the runtime, so the engine can release it.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace caldeRen
{
    [ComImport, Guid("9E4B2D6A-7C1F-4A38-B5E0-3F8D1C6A2B94")]
    public class ControlClassCom
    {
    }

    public class ControlClass : ControlClassCom, Control, IAtom, IStatus, IMethod
    {
        /// <summary>
        /// The atoms this device carries out; the syringe query is answered apart.
        /// </summary>
        private static readonly string[] KnownAtoms = { "SET_TEMP", "TRANSP_VIAL", "MOVE_TO_OBJECT", "ASPIRATE", "DISPENSE", "INJECT", "WASH", "CANCEL" };
        private static readonly TimeSpan AtomTime = TimeSpan.FromMilliseconds(50);

        static ControlClass()
        {
            // QueryInterface on the object is answered by this identity, which implements Control.
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new Identity()));
        }

        private readonly string syringeSize;
        private readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();
        private volatile bool aborted;
        private volatile bool busy;

        public ControlClass(string syringeSize)
        {
            this.syringeSize = syringeSize;
            Thread worker = new Thread(() => { foreach (Action job in jobs.GetConsumingEnumerable()) job(); });
            worker.Name = "PAL device";
            worker.IsBackground = true;
            worker.Start();
        }

        public event IDeviceEvents_ControlEventEventHandler ControlEvent;
        public event IDeviceEvents_StatusEventEventHandler StatusEvent;
        public event IDeviceEvents_ErrorEventEventHandler ErrorEvent;
        public event IDeviceEvents_ConfigEventEventHandler ConfigEvent;
        public event IDeviceEvents_SampleTrayEventEventHandler SampleTrayEvent;

        public palConnect Configured
        {
            get { return palConnect.palConnectOnline; }
        }

        public void ResetDevice()
        {
            Abort();
        }

        /// <summary>
        /// Stops the running method and drops the atoms not yet carried out, then reports Ready.
        /// </summary>
        public void Abort()
        {
            aborted = true;
            jobs.Add(() =>
            {
                aborted = false;
                busy = false;
                RaiseStatus(palStatus.palStatusReady, "Aborted");
            });
        }

        public void SendAtom(string atom)
        {
            jobs.Add(() =>
            {
                if (aborted) return;
                string description;
                palError error = Execute(atom, out description);
                RaiseError(error, description);
            });
        }

        public void GetStatus()
        {
            jobs.Add(() => RaiseStatus(busy ? palStatus.palStatusOK : palStatus.palStatusReady, string.Empty));
        }

        public palMethodValidate StartMethod(object document, string arguments)
        {
            if (busy)
                return palMethodValidate.palValBusy;
            XmlDocument method = new XmlDocument();
            try
            {
                method.LoadXml(((MSXML2.DOMDocument40Class)document).xml);
            }
            catch (XmlException)
            {
                return palMethodValidate.palValInvalidMethod;
            }
            XmlNodeList atoms = method.SelectNodes("/Method/ATOMLINE/ATOM");
            if (atoms.Count == 0)
                return palMethodValidate.palValInvalidMethod;
            busy = true;
            jobs.Add(() => RunMethod(atoms));
            return palMethodValidate.palValOK;
        }

        public void AbortMethod()
        {
            Abort();
        }

        private void RunMethod(XmlNodeList atoms)
        {
            foreach (XmlNode node in atoms)
            {
                if (aborted) return;
                string atom = node.InnerText.Trim();
                if (atom.StartsWith("SET_INJECTED("))
                {
                    RaiseStatus(palStatus.palStatusInjected, atom);
                    continue;
                }
                string description;
                palError error = Execute(atom, out description);
                if (error != palError.palErrOK)
                {
                    busy = false;
                    RaiseError(error, description);
                    RaiseStatus(palStatus.palStatusMethError, description);
                    return;
                }
            }
            busy = false;
            RaiseStatus(palStatus.palStatusMethodFinish, string.Empty);
        }

        private palError Execute(string atom, out string description)
        {
            Thread.Sleep(AtomTime);
            if (atom == "GET_SYRINGE()")
            {
                description = syringeSize;
                return palError.palErrOK;
            }
            string name = Regex.Match(atom, @"^\w+").Value;
            if (Array.IndexOf(KnownAtoms, name) < 0)
            {
                description = "Unknown atom: " + atom;
                return palError.palErrUnknownAtom;
            }
            description = atom;
            return palError.palErrOK;
        }

        private void RaiseStatus(palStatus status, string description)
        {
            IDeviceEvents_StatusEventEventHandler handler = StatusEvent;
            if (handler != null) handler(status, description);
        }

        private void RaiseError(palError error, string description)
        {
            IDeviceEvents_ErrorEventEventHandler handler = ErrorEvent;
            if (handler != null) handler(error, description);
        }

        /// <summary>
        /// Answers QueryInterface for Control; its members are never called.
        /// </summary>
        private sealed class Identity : Control
        {
            public event IDeviceEvents_ControlEventEventHandler ControlEvent;
            public event IDeviceEvents_StatusEventEventHandler StatusEvent;
            public event IDeviceEvents_ErrorEventEventHandler ErrorEvent;
            public event IDeviceEvents_ConfigEventEventHandler ConfigEvent;
            public event IDeviceEvents_SampleTrayEventEventHandler SampleTrayEvent;
            public palConnect Configured { get { return palConnect.palConnectNone; } }
            public void ResetDevice() { }
            public void Abort() { }
        }
    }
}
