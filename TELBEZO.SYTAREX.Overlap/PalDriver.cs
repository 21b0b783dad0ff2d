/*
 * Holds the one driver object for the process. Create builds a single instance whose constructor
 * passes the raw COM driver through the Driver setter, which accepts it only if it implements
 * caldeRen.Control and reports palConnectOnline, then wraps it in PalPlus. Commands such as
 * StartMethod, SendAtom and Abort pass straight to that wrapper, and its status and error events
 * are re-raised through PalDriver's own lock-guarded events. Dispose clears the shared instance so
 * Create can run again. The other classes carry event data, and ErrorArgs folds palStatus and
 * palError codes into palLastError by adding fixed offsets.
 */
using System;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Any PalDriver that finishes construction has passed the Driver setter's checks, so
    /// driverWrapper is set and the forwarding members below can use it without a null check.
    /// </summary>
    internal class PalDriver : IDriver, IDisposable
    {
        /// <summary>
        /// Taken by Instance and Create around their access to the static instance field.
        /// </summary>
        private static readonly object SyncLock = new object();
        /// <summary>
        /// Set by Create and cleared by Dispose. IsNull reads it without taking SyncLock.
        /// </summary>
        private static PalDriver instance;

        /// <summary>
        /// Per-object lock that guards only the two subscriber fields behind StatusInfo and
        /// ErrorInfo.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// The PalPlus wrapper built by the Driver setter. Every command, the Configured value and
        /// both events go through it.
        /// </summary>
        private IDriver driverWrapper;
        /// <summary>
        /// Raw object as passed in. It is stored before validation, so if the setter throws, this
        /// field still holds the rejected value.
        /// </summary>
        private object localDriver;
        /// <summary>
        /// Subscriber lists behind the public ErrorInfo and StatusInfo events, changed only while
        /// locker is held.
        /// </summary>
        private EventHandler<ErrorEventArgs> localErrorInfo;
        private EventHandler<StatusEventArgs> localStatusInfo;
        private DriverOwner mOwner;
        private DriverType mType;

        #region operations

        /// <summary>
        /// Throws NullReferenceException before Create has run or after Dispose, and otherwise
        /// returns the one shared instance.
        /// </summary>
        public static PalDriver Instance()
        {
            if (instance == null)
                throw new NullReferenceException("PalDriver: You must first call Create().");

            lock (SyncLock)
                return instance;
        }

        /// <summary>
        /// Lets callers test for an instance without catching the exception that Instance throws.
        /// </summary>
        public static bool IsNull()
        {
            return instance == null;
        }

        /// <summary>
        /// The check runs before SyncLock is taken. If the Driver setter throws inside the
        /// constructor, the exception leaves before the assignment, so instance stays null and
        /// Create can be called again with another driver.
        /// </summary>
        public static PalDriver Create(object driver)
        {
            if (instance != null)
            {
                // The message is logged before throwing, so a second Create is recorded in the
                // debug log even if the caller catches the exception.
                DRASAREX.Debugging.Debug.LogError("You can create only one instance of PALDriver.");
                throw new ApplicationException("You can create only one instance of PALDriver.");
            }
            
            lock (SyncLock) return instance = new PalDriver(driver);
        }

        /// <summary>
        /// Type and Owner start as None, and the Driver assignment then sets Type to PALplus once
        /// the interface check passes. Because the constructor is protected, instances come only
        /// from Create or a subclass.
        /// </summary>
        protected PalDriver(object driver)
        {
            mType = DriverType.None;
            mOwner = DriverOwner.None;
            Driver = driver;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the type of the driver.
        /// Driver type penotes what kind of driver is being used. PAL+, OverlapDriver, etc..
        /// </summary>
        /// <value>The type of the driver.</value>
        public DriverType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        /// <summary>
        /// Gets or sets the owner of the driver.
        /// The owner is used to describe who controls the driver.
        /// Eitehr SYTAREX.exe if SYTAREX has completed control of the driver,
        /// or Manual=MePal or Manual=HyperPal if these programs have completed control of the driver.
        /// Note that this information is passed thru the command line when SYTAREX is called.
        /// </summary>
        /// <value>The owner.</value>
        public DriverOwner Owner
        {
            get { return mOwner; }
            set { mOwner = value; }
        }

        /// <summary>
        /// this property is used to set the value of the driver to the instance of PAL+ 
        /// (or another concrete driver class) and store it as a generic object, 
        /// so it can accessed by other objects in SYTAREX.exe
        /// </summary>
        public object Driver
        {
            get { return localDriver; }
            // Order matters: the interface check must succeed before PalPlus is built and its
            // events are hooked, and the online check can only run once driverWrapper exists.
            set
            {
                localDriver = value;
                // Both pointers start at zero, so the finally block releases only references that
                // were actually obtained.
                var ptr = IntPtr.Zero;
                var intPointer = IntPtr.Zero;

                try
                {
                    // GetIUnknownForObject and a successful QueryInterface each add a COM
                    // reference, and the finally block releases both whichever way the try block
                    // ends.
                    ptr = Marshal.GetIUnknownForObject(localDriver);
                    // Type.GUID returns the interop type's GuidAttribute value, so the query asks
                    // the COM object for exactly the caldeRen.Control interface.
                    Guid guid = typeof(caldeRen.Control).GUID;
                    int hr = Marshal.QueryInterface(ptr, ref guid, out intPointer);
                    // An HRESULT of 0 (S_OK) means the object supports caldeRen.Control. Any other
                    // result, such as E_NOINTERFACE, is rejected with ArgumentException.
                    if (hr == 0)
                    {
                        // Type and driverWrapper are assigned here, before the online check below,
                        // so they keep these values if that check throws.
                        Type = DriverType.PALplus;
                        driverWrapper = new PalPlus((caldeRen.Control)localDriver);
                        InitEvents();
                    }
                    else
                    {
                        DRASAREX.Debugging.Debug.LogError("Driver only accepts an instance of PAL+.");
                        throw new ArgumentException(
                            "The parameter only accepts an instance of PAL+.",
                            "value");
                    }
                }
                catch (COMException ex)
                {
                    // Only COMException is caught and logged here. The ArgumentException from the
                    // rejection branch passes through untouched, having already logged its own
                    // message.
                    DRASAREX.Debugging.Debug.LogError(ex.ToString());
                    throw;
                }
                finally
                {
                    // This runs even when ArgumentException or COMException leaves the try block,
                    // so neither path keeps the added references.
                    if (ptr != IntPtr.Zero) Marshal.Release(ptr);
                    if (intPointer != IntPtr.Zero) Marshal.Release(intPointer);
                }

                // Runs after the try block; a COM failure above has already been passed on.
                if (driverWrapper.Configured != palConnect.palConnectOnline)
                {
                    // Configured is read from the freshly built wrapper, and any palConnect value
                    // other than palConnectOnline fails the assignment. By then the wrapper
                    // already exists and its events are hooked.
                    DRASAREX.Debugging.Debug.LogError("The driver must be initialized and connected.");
                    throw new ArgumentException(
                        "The driver must be initialized and connected.", "value");
                }
            }
        }

        /// <summary>
        /// Called once per accepted driver. It hooks the current wrapper's two events to the
        /// private forwarders below.
        /// </summary>
        private void InitEvents()
        {
            driverWrapper.StatusInfo += DriverStatusEvent;
            driverWrapper.ErrorInfo += DriverErrorEvent;
        }

        /// <summary>
        /// The wrapper's sender is passed through unchanged, so PalDriver subscribers see the
        /// wrapper, not PalDriver, as the sender.
        /// </summary>
        private void DriverStatusEvent(object sender, StatusEventArgs args)
        {
            OnStatusEvent(sender, args);
        }

        private void DriverErrorEvent(object sender, ErrorEventArgs args)
        {
            OnErrorEvent(sender, args);
        }

        /// <summary>
        /// Gets the configuration of the System Driver
        /// </summary>
        /// <value>The configured.</value>
        public palConnect Configured
        {
            // Read live from the wrapper on every call, not cached at assignment time.
            get { return driverWrapper.Configured; }
        }

        #endregion

        #region methods

        /// <summary>
        /// This and the command methods below forward straight to the PalPlus wrapper, so their
        /// results and exceptions come from it unchanged.
        /// </summary>
        public void ResetDevice()
        {
            driverWrapper.ResetDevice();
        }

        public void Abort()
        {
            driverWrapper.Abort();
        }

        public void AbortAndWait()
        {
            driverWrapper.AbortAndWait();
        }

        /// <summary>
        /// Funtion to start the Ovelap instrument's method
        /// </summary>
        /// <param name="method">The Method file to start</param>
        /// <param name="arguments">The Arguments of the method, ie. "Clean;WashSample=3;WashReagenteR3=3;MethodCause=85;....."</param>
        public palMethodValidate StartMethod(string method, string arguments)
        {
            // The arguments string is handed to the wrapper as given, with no parsing at this
            // level.
            return driverWrapper.StartMethod(method, arguments);
        }

        public void AbortMethod()
        {
            driverWrapper.AbortMethod();
        }

        public void GetStatus()
        {
            driverWrapper.GetStatus();
        }

        public void SendAtom(string atom)
        {
            driverWrapper.SendAtom(atom);
        }

        #endregion

        #region EventObservable

        // Subject pattern 3. Make a generic subject that will allow multiple delegates
        // to call separate observers to the same Status or Error event

        #region Status Events

        public event EventHandler<StatusEventArgs> StatusInfo
        {
            // The add runs under locker, so two concurrent subscribers cannot lose each other's
            // delegates in the read-combine-write step.
            add
            {
                lock (locker)
                {
                    localStatusInfo += value;
                }
            }

            remove
            {
                lock (locker)
                {
                    // Removing from an empty list only logs. Removing a delegate that was never
                    // added from a non-empty list leaves it unchanged, as delegate removal does.
                    if (localStatusInfo != null)
                        localStatusInfo -= value;
                    else
                        DRASAREX.Debugging.Debug.LogError("CANNOT REMOVE EVENT");
                }
            }
        }

        private void OnStatusEvent(object sender, StatusEventArgs args)
        {
            // Copying to a local first means a concurrent remove that empties the field cannot
            // turn the call into a null invoke between the check and the call.
            EventHandler<StatusEventArgs> handler = localStatusInfo;
            if (handler != null) handler(sender, args);
        }

        #endregion

        #region Error Events

        /// <summary>
        /// Follows the same locking pattern as StatusInfo, applied to localErrorInfo.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ErrorInfo
        {
            add
            {
                lock (locker)
                {
                    localErrorInfo += value;
                }
            }

            remove
            {
                lock (locker)
                {
                    // As with StatusInfo, removing from a null list only writes a log line.
                    if (localErrorInfo != null)
                        localErrorInfo -= value;
                    else
                        DRASAREX.Debugging.Debug.LogError("CANNOT REMOVE EVENT");
                }
            }
        }

        private void OnErrorEvent(object sender, ErrorEventArgs args)
        {
            // Raised from the wrapper's ErrorInfo through DriverErrorEvent, with the same
            // local-copy guard as OnStatusEvent.
            EventHandler<ErrorEventArgs> handler = localErrorInfo;
            if (handler != null) handler(sender, args);
        }

        #endregion

        #endregion

        #region ISyringe

        /// <summary>
        /// The cast throws InvalidCastException if the wrapper does not implement ISyringe.
        /// </summary>
        public string SyringeSize
        {
            get { return ((ISyringe) driverWrapper).Syringe; }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// instance is cleared first, without taking SyncLock, so Create can run again. The wrapper
        /// is then disposed through an IDisposable cast, and the raw object held in Driver is left
        /// as it is.
        /// </summary>
        public void Dispose()
        {
            instance = null;
            ((IDisposable) driverWrapper).Dispose();
        }

        #endregion
    }

    #region EventArgs override classes

    #region DoneEventArgs class

    /// <summary>
    /// DoneEventArgs, MethodIDEventArgs and InjectedArgs each hold one value set only in their
    /// constructor and exposed read-only.
    /// </summary>
    internal class DoneEventArgs : EventArgs
    {
        private PalDriver localDriver;
        public DoneEventArgs(PalDriver driver)
        {
            localDriver = driver;
        }
        public PalDriver Driver
        {
            get { return localDriver; }
        }
    }

    #endregion

#region MethodIDEventArgs

    internal class MethodIDEventArgs : EventArgs
    {
        private readonly string externalID;

        public MethodIDEventArgs(string externalID)
        {
            this.externalID = externalID;
        }

        public string ExternalID
        {
            get { return externalID; }
        }
    }

#endregion

#region ErrorArgs

    /// <summary>
    /// Contains essential error information from the PAL+ Driver
    /// </summary>
    internal class ErrorArgs : EventArgs
    {
        /// <summary>
        /// Always holds a palLastError. The palStatus and palError constructors convert into it, so
        /// handlers deal with a single enum.
        /// </summary>
        private palLastError localError;
        private string localDescription;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorArgs"/> class.
        /// </summary>
        /// <param name="error">The palLastError Enum.</param>
        /// <param name="description">The description of the error.</param>
        public ErrorArgs(palLastError error, string description)
        {
            localError = error;
            localDescription = description;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorArgs"/> class.
        /// </summary>
        /// <param name="error">The palStatus Enum which will be converted to a palLastError.</param>
        /// <param name="description">The description of the error.</param>
        public ErrorArgs(palStatus error, string description)
        {
            // Only these five palStatus values convert. Each becomes the palLastError whose
            // integer is the status value plus LastErrorOffset.Status, so a status worth k maps to
            // k plus that offset. Any other status throws ArgumentException.
            switch (error)
            {
                case palStatus.palStatusPortNa:
                case palStatus.palStatusPortInUse:
                case palStatus.palStatusDisconnected:
                case palStatus.palStatusMethError:
                case palStatus.palStatusError:
                    // Casting an int to an enum does not check that the sum names a defined
                    // palLastError member.
                    localError = (palLastError) ((int) error + (int) LastErrorOffset.Status);
                    localDescription = description;
                    return;
                default:
                    throw
                        new ArgumentException(
                            "This Status enum is not meant to be converted into a palLastError");
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorArgs"/> class.
        /// </summary>
        /// <param name="error">The palError Enum which will be converted to a palLastError.</param>
        /// <param name="description">The description.</param>
        public ErrorArgs(palError error, string description)
        {
            // Every palError listed here, palErrorNoError included, converts by adding
            // LastErrorOffset.Error to its integer value. A palError value outside this list
            // throws ArgumentException, so a new enum member must be added here to be accepted.
            switch (error)
            {
                case palError.palErrorNoError:
                case palError.palErrorFPGANotPresent:
                case palError.palErrorFPGAConfigError:
                case palError.palErrorExceptExtEvInputOnly:
                case palError.palErrorItemsListFull:
                case palError.palErrorDuplObjectName:
                case palError.palErrorEmptyStrTabEntry:
                case palError.palErrorStrTabIndex:
                case palError.palErrorTabStrLength:
                case palError.palErrorObjectsListFull:
                case palError.palErrorTermFirmw:
                case palError.palErrorObjectNotFound:
                case palError.palErrorRTCDataNotValid:
                case palError.palErrorNumToString:
                case palError.palErrorStringToNum:
                case palError.palErrorObjectLevel:
                case palError.palErrorItemsObjectFull:
                case palError.palErrorItemNotFound:
                case palError.palErrorPosition:
                case palError.palErrorModuleTrigger:
                case palError.palErrorModuleCRC:
                case palError.palErrorMenuProcIndex:
                case palError.palErrorMenuProcADR:
                case palError.palErrorFuncProcADR:
                case palError.palErrorFuncKey:
                case palError.palErrorMenuTableIndex:
                case palError.palErrorMenuTablePTR:
                case palError.palErrorObjectFocus:
                case palError.palErrorItemFocus:
                case palError.palErrorSelArrIndex:
                case palError.palErrorSelArrUnknown:
                case palError.palErrorSelStrIndex:
                case palError.palErrorEmptySelStrEntry:
                case palError.palErrorSelStrLength:
                case palError.palErrorBatchName:
                case palError.palErrorObjectPosition:
                case palError.palErrorA200SDigit:
                case palError.palErrorA200STermination:
                case palError.palErrorUnknownObjectClass:
                case palError.palErrorSSLStringNoIndex:
                case palError.palErrorA200SComVal:
                case palError.palErrorA200SParamVal:
                case palError.palErrorParserKeyword:
                case palError.palErrorParserNumConv:
                case palError.palErrorParserEarlyEOL:
                case palError.palErrorParserInvNumChar:
                case palError.palErrorParserValueRange:
                case palError.palErrorInvalidBaudRate:
                case palError.palErrorPalBusy:
                case palError.palErrorInvalidSampleNumber:
                case palError.palErrorPlgMoveDetCount:
                case palError.palErrorPlgMoveDetParam:
                case palError.palErrorPlgNdlMagCount:
                case palError.palErrorPlgNdlMagParam:
                case palError.palErrorHeadToolIDCount:
                case palError.palErrorHeadToolIDParam:
                case palError.palErrorHdPcbRevLevCnt:
                case palError.palErrorHdPCBRevLevPar:
                case palError.palErrorHeaterPowerCount:
                case palError.palErrorHeaterPowerParam:
                case palError.palErrorHeadLoadFw:
                case palError.palErrorRS232Parameter:
                case palError.palErrorRS232AlreadyOpen:
                case palError.palErrorRS232NotOpen:
                case palError.palErrorRS232TimeOut:
                case palError.palErrorRS232RXParity:
                case palError.palErrorRS232RXFraming:
                case palError.palErrorRS232RXOverRun:
                case palError.palErrorRS232RXFifo:
                case palError.palErrorChannelSerFunc:
                case palError.palErrorUnknownDataType:
                case palError.palErrorItemElement:
                case palError.palErrorTempChannel:
                case palError.palErrorRPMChannel:
                case palError.palErrortempOutOfRange:
                case palError.palErrorInvalidCycle:
                case palError.palErrorHeadTempCount:
                case palError.palErrorHeadTempParam:
                case palError.palErrorParanthesisLeft:
                case palError.palErrorParanthesisRight:
                case palError.palErrorCurrentHigh:
                case palError.palErrorSpeedHigh:
                case palError.palErrorAccelerationHigh:
                case palError.palErrorLowLimit:
                case palError.palErrorHighLimit:
                case palError.palErrorNoSyringeFound:
                case palError.palErrorSyringeVol:
                case palError.palErrorTrayIndex:
                case palError.palErrorObjectClass:
                case palError.palErrorTempOutOfLimit:
                case palError.palErrorTargetPosition:
                case palError.palErrorMotCurFaultA:
                case palError.palErrorMotCurFaultB:
                case palError.palErrorMotCurFaultBoth:
                case palError.palErrorPalErrorStatus:
                case palError.palErrorSyrIDMissmatch:
                case palError.palErrorHDCommRXTimeout:
                case palError.palErrorHDCommRXOverflow:
                case palError.palErrorHDCommTXTimeout:
                case palError.palErrorHDCommRXBCC:
                case palError.palErrorHDCommRXToggle:
                case palError.palErrorHDCommParameter:
                case palError.palErrorHDCommFWLoad:
                case palError.palErrorMotioFault:
                case palError.palErrorUnknownAtom:
                case palError.palErrorNotImplemented:
                case palError.palErrorNameTooLong:
                case palError.palErrorObjectNone:
                case palError.palErrorNoSyringeInstalled:
                case palError.palErrorSoftTimer:
                case palError.palErrorSoftTimerTimeout:
                case palError.palErrorReportLogIndex:
                case palError.palErrorVialTranspMode:
                case palError.palErrorBarcodeMode:
                case palError.palErrorMemoryFull:
                case palError.palErrorNoVial:
                case palError.palErrorAddressError:
                case palError.palErrorBusError:
                case palError.palErrorZeroDivision:
                case palError.palErrorSpuriousIRQ:
                case palError.palErrorFormatError:
                case palError.palErrorPowerFail:
                case palError.palErrorUnknownMotor:
                case palError.palErrorTempSensor:
                case palError.palErrorValvePosition:
                case palError.palErrorRestrictedObjClass:
                case palError.palErrorHeaterNotSupported:
                case palError.palErrorInvalidHFState:
                case palError.palErrorInvHostSeqNum:
                case palError.palErrorInvalidHFData:
                case palError.palErrorHFExtExpected:
                case palError.palErrorNotHexDigit:
                case palError.palErrorInvalidHFLength:
                case palError.palErrorInvalidHFChecksum:
                case palError.palErrorUnexpSTX:
                case palError.palErrorUnexpEXT:
                case palError.palErrorUnexpCHR:
                case palError.palErrorNeedleBlocking:
                case palError.palErrorWrongSyringe:
                case palError.palErrorRefOnLimitSW:
                case palError.palErrorRefNoLimitSW:
                case palError.palErrorMotLowLimit:
                case palError.palErrorMotHighLimit:
                case palError.palErrorMotTargetPos:
                case palError.palErrorMotCurFault:
                case palError.palErrorTimetableFull:
                case palError.palErrorNoTray:
                case palError.palErrorZCollision:
                case palError.palErrorMandatoryParameter:
                case palError.palErrorViciVlvDrv:
                case palError.palErrorViciVlvPos:
                case palError.palErrorViciVlvStat:
                case palError.palErrorAUXMotNotSupported:
                case palError.palErrorOutExpBox:
                case palError.palErrorUsedByOutExp:
                case palError.palErrorDilutorStatus:
                case palError.palErrorSerValves:
                case palError.palErrorValveSerCom:
                case palError.palErrorObjectName:
                case palError.palErrorUnknown:
                    // Uses the same offset arithmetic as the palStatus constructor but with the
                    // error offset, so error-derived codes land where that offset places them.
                    localError = (palLastError) ((int) error + (int) LastErrorOffset.Error);
                    localDescription = description;
                    return;
                default:
                    throw
                        new ArgumentException(
                            "This palError enum is not meant to be converted into a palLastError");
            }
        }

        public palLastError Error
        {
            get { return localError; }
        }

        public string Description
        {
            get { return localDescription; }
        }
    }

#endregion

#region InjectedArgs

    internal class InjectedArgs : EventArgs
    {
        private readonly string externalID;

        public InjectedArgs(string externalID)
        {
            this.externalID = externalID;
        }

        public string ExternalID
        {
            get { return externalID; }
        }
    }

#endregion

    #endregion
}
