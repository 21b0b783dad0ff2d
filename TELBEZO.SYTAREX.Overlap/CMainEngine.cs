/*
 * Exposes a COM engine that takes method lists as strings, validates each on a worker thread, and
 * hands accepted methods to a MethodDistributor whose events it relays to COM clients. Exactly one
 * of Initialize or InitializeForPreview must come first. Either one builds the LatestPal and
 * TimingInformation singletons, and Initialize also builds the PalDriver singleton. AddMethodList
 * starts or extends a run. StopRun and AbortRun change runStatus and forward to the distributor,
 * whose RunStateChanged and Error events feed back through SetRunStatus. Preview validates a list
 * against a short-lived PreviewMethodDistributor and returns its overlap status.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DRASAREX.Debugging;


namespace TELBEZO.SYTAREX.Overlap
{
	/// <summary>
	/// COM clients see only IMainEngine, because ClassInterfaceType.None generates no class
	/// interface. Event sinks connect through IColeEvents, whose members interop binds by name to
	/// the public events declared here.
	/// </summary>
	[Guid("CCD408B6-59BC-4edd-BD39-BD2506952678")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IMainEngine))]
    [ComSourceInterfaces(typeof(IColeEvents))]
    [ComVisible(true)]
    public class CMainEngine : IMainEngine, IDisposable
    {
        #region field

        /// <summary>
        /// Created on the first accepted method list and reused for every later list. Until then it
        /// is null, and OverlapStatus logs an error and returns an empty string.
        /// </summary>
        private MethodDistributor methodDistributor;
        
        /// <summary>
        /// Read from the PalDriver only while the engine is Idle, so every list added during one
        /// run is checked against the size seen when the run began. SetRunStatus clears it on each
        /// change to Idle.
        /// </summary>
        private volatile string syringeSize;

        /// <summary>
        /// Written by ThreadWorkerValidate and read by AddMethodList after Join, so the two
        /// accesses happen on different threads.
        /// </summary>
        private volatile palParseMethod validateResult = palParseMethod.Unknown;

        /// <summary>
        /// Makes the compare, assign, syringe reset and event raise in SetRunStatus one step across
        /// threads.
        /// </summary>
        private readonly object lockRunStatusUpdate = new object();

        private readonly object lockTimingInfoUpdate = new object();

        private readonly object lockOverlapStatusUpdate = new object();

        /// <summary>
        /// Lets AddMethodList calls run one at a time, so only one validation worker at a time
        /// writes validateResult and feeds the distributor.
        /// </summary>
        private readonly object lockAddMethodList = new object();

        /// <summary>
        /// Set by OnError and reported by GetLastError until a later error replaces it. Reading it
        /// does not reset it.
        /// </summary>
        private volatile ErrorArgs lastError;

        /// <summary>
        /// Changed only through SetRunStatus. The public methods read it without the lock to decide
        /// whether an operation is allowed.
        /// </summary>
        private volatile palRunStatus runStatus;

        /// <summary>
        /// Created by the preview worker only when validation succeeds. Preview sets it back to
        /// null after reading the overlap status.
        /// </summary>
        private PreviewMethodDistributor previewDistributor;

        /// <summary>
        /// A new event for each Preview call. The preview worker waits on it, and
        /// OnPreviewOverlapStatusChanged sets it.
        /// </summary>
        private AutoResetEvent syncPreview;
        
        private volatile palParseMethod previewValidateResult = palParseMethod.Unknown;

        private volatile bool disposed;

        /// <summary>
        /// Starts at None and becomes Run or Preview on the first successful entry into the
        /// matching initializer. After that, every further Initialize or InitializeForPreview call
        /// is rejected.
        /// </summary>
        private InitializationMode initMode;

        #endregion field



        #region delegate

        /// <summary>
        /// Handler types for the COM events, hidden from COM themselves. The ID argument carries
        /// the ExternalID taken from the distributor's event args.
        /// </summary>
        [ComVisible(false)]
        public delegate void InjectedHandler(string ID);

        [ComVisible(false)]
        public delegate void MethodFinishedHandler(string ID);

        [ComVisible(false)]
        public delegate void MethodStartedHandler(string ID);

        [ComVisible(false)]
        public delegate void OverlapStatusHandler();

        [ComVisible(false)]
        public delegate void RunStatusChangedHandler();

        [ComVisible(false)]
        public delegate void TimingInformationChangedHandler();

        #endregion delegate



        #region public event

        public CMainEngine()
        {
            // Goes through SetRunStatus, which raises RunStatusChanged only if Unknown differs
            // from the field's initial value. No handler can be attached yet anyway.
            SetRunStatus(palRunStatus.Unknown);
        }


        public event RunStatusChangedHandler RunStatusChanged;

        private void RaiseRunStatusChanged()
        {
            // The delegate is copied first so an unsubscribe between the null check and the call
            // cannot leave a null delegate. Handlers run synchronously on the thread that changed
            // the status.
            RunStatusChangedHandler handler = RunStatusChanged;

            if (handler != null) handler();
        }
        

        public event TimingInformationChangedHandler TimingInformationChanged;

        private void RaiseTimingInformationChanged()
        {
            TimingInformationChangedHandler handler = TimingInformationChanged;

            if (handler != null) handler();
        }


        public event OverlapStatusHandler OverlapStatusChanged;

        private void RaiseOverlapStatusChanged()
        {
            lock (lockOverlapStatusUpdate)
            {
                OverlapStatusHandler handler = OverlapStatusChanged;

                // BeginInvoke runs each handler on a pool thread, so the distributor is not
                // blocked by the client; the lock guards only the read of the delegate.
                if (handler != null)
                    foreach (OverlapStatusHandler target in handler.GetInvocationList())
                        target.BeginInvoke(null, null);
            }
        }


        public event MethodStartedHandler MethodStarted;

        private void RaiseMethodStarted(string ID)
        {
            MethodStartedHandler handler = MethodStarted;

            if (handler != null) handler(ID);
        }


        public event MethodFinishedHandler MethodFinished;

        private void RaiseMethodFinished(string ID)
        {
            MethodFinishedHandler handler = MethodFinished;

            if (handler != null) handler(ID);
        }


        public event InjectedHandler Injected;

        private void RaiseInjected(string ID)
        {
            InjectedHandler handler = Injected;

            if (handler != null) handler(ID);
        }


        #endregion public event



        #region public method

        public void Initialize(string latestPalXml, 
                                string timingInformationXml,
                                object driver)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            // Every exception is logged and passed on to the caller, including the COMExceptions
            // for repeated or conflicting calls.
            try
            {
                switch (initMode)
                {
                    case InitializationMode.None:
                        // The mode is set before the driver is wrapped and Init runs, so even a
                        // failed first call makes every later Initialize or InitializeForPreview
                        // throw.
                        initMode = InitializationMode.Run;
                        // GetUniqueObjectForIUnknown builds a runtime callable wrapper of its own
                        // for this engine rather than reusing the caller's. Release then drops the
                        // extra reference that GetIUnknownForObject added.
                        IntPtr pdriver = Marshal.GetIUnknownForObject(driver);
                        object wrappedPalDriverForEM = Marshal.GetUniqueObjectForIUnknown(pdriver);
                        Marshal.Release(pdriver);
                        // Drops this method's reference to the caller's wrapper, then runs three
                        // rounds of full collection plus pending finalizers before Init receives
                        // the new wrapper.
                        driver = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        Init(latestPalXml, timingInformationXml, wrappedPalDriverForEM);
                        break;

                    case InitializationMode.Run:
                        Debug.LogError("You can call Initialize only once.");
                        throw new COMException("You can call Initialize only once.");

                    case InitializationMode.Preview:
                        Debug.LogError("Initialize and InitializePreview are mutually exclusive.");
                        throw new COMException("Initialize and InitializePreview are mutually exclusive.");
                }
            }
            catch (Exception err)
            {
                Debug.LogError(err.ToString());
                throw;
            }
        }
                

        /// <summary>
        /// As with Initialize, exceptions here reach the caller.
        /// </summary>
        public void InitializeForPreview(string latestPalXml,
                                            string timingInformationXml)
        {
            // Unlike Initialize, failures here are not logged by this method before they reach the
            // caller.
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            switch (initMode)
            {
                case InitializationMode.None:
                    // Set before InitPreview runs, so a failed call still locks the engine into
                    // preview mode. No PalDriver is created, so a later AddMethodList throws "You
                    // must first call Initialize" unless a PalDriver singleton already exists.
                    initMode = InitializationMode.Preview;
                    InitPreview(latestPalXml, timingInformationXml);
                    break;

                case InitializationMode.Run:
                    Debug.LogError("Initialize and InitializePreview are mutually exclusive.");
                    throw new COMException("Initialize and InitializePreview are mutually exclusive.");

                case InitializationMode.Preview:
                    Debug.LogError("You can call InitializePreview only once.");
                    throw new COMException("You can call InitializePreview only once.");
            }
        }


        /// <summary>
        /// MethodList 내의 메서드들을 실행한다.
        /// </summary>
        /// <param name="methodList"></param>
        /// <returns></returns>
        public palParseMethod AddMethodList(string methodList)
        {
            lock (lockAddMethodList)
            {
                // Dispose되었을 때
                if (disposed)
                    throw new ObjectDisposedException(GetType().Name);

                // Lists are refused before initialization finishes and while the engine is
                // Stopping, Aborting or in Error. Lists added while Running join the current run.
                if (runStatus != palRunStatus.Idle && runStatus != palRunStatus.Running)
                {
                    Debug.LogError("COLE must be Running or Idle to accept a MethodList");
                    throw new InvalidOperationException("COLE must be Running or Idle to accept a MethodList");
                }

                if (PalDriver.IsNull())
                {
                    Debug.LogError("You must first call Initialize.");
                    throw new InvalidOperationException("You must first call Initialize.");
                }

                // The worker is joined right away, so the call stays synchronous for the client.
                // The result comes back only through validateResult, read after Join.
                Thread nt = new Thread(ThreadWorkerValidate);
                nt.Name = @"ThreadWorkerValidate";

                nt.Start(methodList);
                nt.Join();

                return validateResult;
            }
        }


        public void AbortRun()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            // 가능한 상태가 아니면 아무 일도 하지 않는다.
            if (runStatus != palRunStatus.Running) return;

            // The status changes before the distributor is told, so AddMethodList, StopRun and a
            // second AbortRun all see a non-running state at once.
            SetRunStatus(palRunStatus.Aborting);

            Abort();
        }


        public palParseMethod Preview(string methodList, out string overlapStatus)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            // A fresh unsignaled event for each call. The preview worker blocks on it after a
            // successful validation.
            syncPreview = new AutoResetEvent(false);

            // 쓰레드 작업을 시작한다.
            Thread nt = new Thread(ThreadWorkerPreviewValidate);
            nt.Name = @"ThreadWorkerValidate";

            // Join returns only after the worker finishes. When validation succeeds, that means
            // after the preview distributor has raised OverlapStatusChanged and released
            // syncPreview.
            nt.Start(methodList);
            nt.Join();

            // previewDistributor stays null when validation failed, and the overlap status is then
            // an empty string.
            if (previewDistributor != null)
                overlapStatus = previewDistributor.GetOverlapStatus();
            else
                overlapStatus = string.Empty;

            // Both are cleared so the next Preview call builds a new distributor and a new event.
            previewDistributor = null;
            syncPreview = null;

            return previewValidateResult;
        }


        public void StopRun()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            if (runStatus != palRunStatus.Running) return;

            // Only a Running engine moves to Stopping. The distributor reports later states
            // through RunStateChanged.
            SetRunStatus(palRunStatus.Stopping);

            if (methodDistributor != null)
                methodDistributor.StopRun();
        }


        public string TimingInformation
        {
            get
            {
                lock (lockTimingInfoUpdate)
                {
                    string timingInfo = "";
                    // Returns an empty string when the singleton has not been created.
                    TimingInformation info = TELBEZO.SYTAREX.Overlap.TimingInformation.Instance();

                    if (info != null)
                        timingInfo = info.ToString();

                    return timingInfo;
                }
            }
        }


        public palRunStatus RunStatus { get { return runStatus; } }


        public string OverlapStatus
        {
            get
            {
                // This getter has no disposed check and no lock. It returns an empty string until
                // the first accepted list creates the distributor.
                string overlapStatus = string.Empty;

                if (methodDistributor != null)
                {
                    overlapStatus = methodDistributor.GetOverlapStatus();
                }
                else
                {
                    Debug.LogError(@"unable to get overlap status: methodDistributor == null");
                }

                return overlapStatus;
            }
        }


        /// <summary>
        /// This method is not intended for use in a loop, but instead should be called after receiving an error to get information about what caused the error.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="description"></param>
        public void GetLastError(out palLastError error, out string description)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            // The stored error stays in place after this call, so repeated calls return the same
            // error until OnError stores a newer one.
            if (lastError != null)
            {
                error = lastError.Error;
                description = lastError.Description;
                Debug.LogError(string.Format(@"{0} - {1}", error, description));
            }
            else
            {
                error = palLastError.None;
                description = string.Empty;
            }
        }

        #endregion public method



        #region private method

        private enum InitializationMode
        {
            None,
            Run,
            Preview
        }


        #region init
        
        private void Init(string latestPalXml, string timingInformationXml, object driver)
        {
            // Dispose되었을 때
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            // Status moves to Initializing before the checks. If a check throws, the status stays
            // Initializing, and AddMethodList then refuses lists.
            SetRunStatus(palRunStatus.Initializing);

            if (latestPalXml.Length == 0)
            {
                Debug.LogError("LatestPalXml cannot be empty.");
                throw new ArgumentException(@"Parameter cannot be empty.", "latestPalXml");
            }

            if (driver == null)
            {
                Debug.LogError("Driver has to be an instance of PAL+.");
                throw new ArgumentException(@"Parameter has to be an instance of PAL+.", "driver");
            }

            // Singleton - LatestPal
            LatestPal.Create(latestPalXml);

            // TimingInformation s/b Singleton
            TimingInformation timingInformation = TELBEZO.SYTAREX.Overlap.TimingInformation.Create(timingInformationXml);
            // Forwards the singleton's TimingInfoChanged as TimingInformationChanged. Dispose
            // removes this subscription.
            timingInformation.TimingInfoChanged += OnTimingInfoChanged;

            // Singleton - PalDriver
            PalDriver palDriver = PalDriver.Create(driver);
            palDriver.Owner = DriverOwner.MainEngine;
            
            // Reaching Idle through SetRunStatus also clears syringeSize.
            SetRunStatus(palRunStatus.Idle);
        }
        
        
        private void InitPreview(string latestPalXml,
                                  string timingInformationXml)
        {
            // Same steps as Init without a driver. The disposed check is done by
            // InitializeForPreview before this runs.
            SetRunStatus(palRunStatus.Initializing);

            if (latestPalXml.Length == 0)
            {
                Debug.LogError("LatestPalXml cannot be empty.");
                throw new ArgumentException(@"Parameter cannot be empty.", "latestPalXml");
            }

            // Singleton - LatestPal
            LatestPal.Create(latestPalXml);

            // TimingInformation s/b Singleton
            TimingInformation timingInformation = TELBEZO.SYTAREX.Overlap.TimingInformation.Create(timingInformationXml);
            timingInformation.TimingInfoChanged += OnTimingInfoChanged;

            SetRunStatus(palRunStatus.Idle);
        }

        #endregion init


        #region add method list
        
        private void ThreadWorkerValidate(object methodList)
        {
            // methodList 생성
            ValidateMethodList validatedList = new ValidateMethodList((string)methodList);

            // The size is read only while Idle. For example, with the driver reporting size S, the
            // first list sees Idle, stores S and moves to Running. A second list arrives while
            // Running and is checked against S even if the driver's value changed. When the run
            // returns to Idle, S is cleared and the next list reads the size again.
            if (runStatus == palRunStatus.Idle)
            {
                PalDriver palDriver = PalDriver.Instance();

                if (palDriver != null)
                {
                    syringeSize = palDriver.SyringeSize;
                }
            }

            // 확인된 주사기 크기 값 이외에 주사기가 설정된 methodList이면..
            bool isSyringeValid = PalDriver.IsNull() || validatedList.IsSyringeValid(syringeSize);

            if (isSyringeValid)
            {
                // MethodList에 들어있는 method를 조사해서 list에 담는다.
                List<Method> list;
                // Validation uses the LatestPal and TimingInformation singletons and fills list
                // with the parsed methods.
                validateResult = validatedList.ValidateMethods(LatestPal.Instance(), TELBEZO.SYTAREX.Overlap.TimingInformation.Instance(), out list);

                // runStatus is checked again because distributor events can change it between
                // AddMethodList's check and this point. A valid list arriving in another state is
                // only logged and is not run.
                if (validateResult == palParseMethod.OK &&
                    (runStatus == palRunStatus.Idle || runStatus == palRunStatus.Running))
                {
                    SetRunStatus(palRunStatus.Running);

                    // MethodDistributor
                    if (methodDistributor == null)
                    {
                        // The first accepted list wires all six distributor events. Later lists
                        // reuse the same subscriptions, and Dispose removes them.
                        methodDistributor = new MethodDistributor();
                        methodDistributor.RunStateChanged += OnRunStateChanged;
                        methodDistributor.MethodFinished += OnMethodFinished;
                        methodDistributor.MethodStarted += OnMethodStarted;
                        methodDistributor.Error += OnError;
                        methodDistributor.Injected += OnInjected;
                        methodDistributor.OverlapStatusChanged += OnOverlapStatusChanged;
                    }

                    // The distributor receives an array copy, so clearing the list here does not
                    // empty what was handed over.
                    methodDistributor.AddMethodList(list.ToArray());
                    list.Clear();
                }
                else
                {
                    Debug.LogWarning(string.Empty);
                    Debug.LogWarning(string.Format(@"validateResult : {0}, runStatus: {1}", validateResult, runStatus));
                    Debug.LogWarning(string.Empty);
                }
            }
            else
            {
                // ValidateMethods is not called in this branch, so the syringe result replaces
                // whatever the previous list produced.
                validateResult = palParseMethod.InvalidSyringeSize;
            }
        }


        private void ThreadWorkerPreviewValidate(object methodList)
        {
            // methodList 생성
            ValidateMethodList validatedList = new ValidateMethodList((string)methodList);

            List<Method> list;
            // Preview skips the syringe and runStatus checks and validates only against the two
            // singletons.
            previewValidateResult = validatedList.ValidateMethods(LatestPal.Instance(), TELBEZO.SYTAREX.Overlap.TimingInformation.Instance(), out list);

            if (previewValidateResult == palParseMethod.OK)
            {
                // MethodDistributor
                if (previewDistributor == null)
                {
                    previewDistributor = new PreviewMethodDistributor();
                    previewDistributor.OverlapStatusChanged += OnPreviewOverlapStatusChanged;
                }

                previewDistributor.AddMethodList(list.ToArray());
                list.Clear();

                // Waits without a timeout until OnPreviewOverlapStatusChanged sets the event.
                syncPreview.WaitOne();				
            }
        }


        #endregion add method list


        #region abort
        
        private void Abort()
        {
            if (methodDistributor != null)
            {
                methodDistributor.AbortRun();
            }
        }

        #endregion abort


        private void SetRunStatus(palRunStatus value)
        {
            lock (lockRunStatusUpdate)
            {
                // Setting the current status again raises no event and leaves syringeSize
                // unchanged.
                if (runStatus != value)
                {
                    runStatus = value;

                    if (runStatus == palRunStatus.Idle)
                        syringeSize = null;

                    // Handlers run while lockRunStatusUpdate is held, so status changes from other
                    // threads wait until the handlers return.
                    RaiseRunStatusChanged();
                }
            }
        }


        private void OnRunStateChanged(object sender, RunStateArgs args)
        {
            // The distributor's own status, including a return to Idle after a run ends, becomes
            // the engine's runStatus.
            SetRunStatus(args.RunStatus);
        }


        private void OnMethodFinished(object sender, MethodIDEventArgs args)
        {
            RaiseMethodFinished(args.ExternalID);
        }


        private void OnMethodStarted(object sender, MethodIDEventArgs args)
        {
            RaiseMethodStarted(args.ExternalID);
        }


        private void OnTimingInfoChanged(object sender, TimingInfoArgs args)
        {						
            RaiseTimingInformationChanged();
        }


        private void OnError(object sender, ErrorArgs args)
        {
            // The error is stored before the status changes, so a client that reacts to
            // RunStatusChanged with Error can already read it through GetLastError.
            lastError = args;
            SetRunStatus(palRunStatus.Error);
        }


        private void OnOverlapStatusChanged(object sender, OverlapStatusChangedArgs args)
        {
            RaiseOverlapStatusChanged();
        }


        private void OnPreviewOverlapStatusChanged(object sender, OverlapStatusChangedArgs args)
        {				
            // The event exists only during a Preview call. A change reported outside one is only
            // logged.
            if (syncPreview != null)
            {
                Debug.LogWarning(@"syncPreview.Set()");
                syncPreview.Set();
            }
            else
            {
                Debug.LogWarning(@"syncPreview == null");
            }
        }


        private void OnInjected(object sender, InjectedArgs args)
        {
            RaiseInjected(args.ExternalID);
        }

        #endregion private method



        #region destructor

        /// <summary>
        /// 클래스의 모든 자원을 해제한다.
        /// </summary>
        public void Dispose()
        {
            // Set first, so public methods that check the flag start throwing
            // ObjectDisposedException.
            disposed = true;

            // 절대 지우지 말아라
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            // 절대 자원 해제 절대 주석 달지 말아라
            
            TimingInformation timingInformation = TELBEZO.SYTAREX.Overlap.TimingInformation.IsNull() ? null : TELBEZO.SYTAREX.Overlap.TimingInformation.Instance();

            // The subscription is removed before the singleton is disposed, so no
            // TimingInformationChanged is relayed from a disposed source.
            if (timingInformation != null)
            {
                timingInformation.TimingInfoChanged -= OnTimingInfoChanged;
                timingInformation.Dispose();
            }

            PalDriver palDriver = PalDriver.IsNull() ? null : PalDriver.Instance();

            if (palDriver != null)
            {
                palDriver.Dispose();
            }

            AtomParser atomParser = AtomParser.Instance();

            if (atomParser != null)
            {
                atomParser.Dispose();
            }

            LatestPal latestPalData = LatestPal.IsNull() ? null : LatestPal.Instance();

            if (latestPalData != null)
            {
                latestPalData.Dispose();
            }

            if (methodDistributor != null)
            {
                // All six handlers are detached before Dispose, so events raised while the
                // distributor shuts down do not reach this engine.
                methodDistributor.RunStateChanged -= OnRunStateChanged;
                methodDistributor.MethodFinished -= OnMethodFinished;
                methodDistributor.MethodStarted -= OnMethodStarted;
                methodDistributor.Error -= OnError;
                methodDistributor.Injected -= OnInjected;
                methodDistributor.OverlapStatusChanged -= OnOverlapStatusChanged;

                methodDistributor.Dispose();
                methodDistributor = null;
            }

            if (previewDistributor != null)
            {
                // The preview distributor is only unhooked and dropped here, with no Dispose call.
                previewDistributor.OverlapStatusChanged -= OnPreviewOverlapStatusChanged;
                previewDistributor = null;
            }
        }

        #endregion destructor
    }
}
