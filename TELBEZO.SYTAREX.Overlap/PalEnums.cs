/*
 * Defines the numeric codes passed between the overlap engine, its COM clients and the device
 * interop layer. The three ComVisible enums are what COM clients receive: method-list validation
 * results, engine run state and last-error codes. The three internal enums mirror the caldeRen
 * device enums, and conversion between the two sides is a plain cast, so it goes by number and not
 * by name. Renaming a member is harmless, but renumbering one silently changes what the other side
 * means.
 */
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Result of validating a method list. The values up to BadSLArguments equal those of
    /// garviVan.palParseMethod, which Method casts to this enum.
    /// </summary>
    [ComVisible(true)]
    public enum palParseMethod
    {
        /// <summary>
        /// Keep the values through BadSLArguments = 15 identical to garviVan.palParseMethod: Method
        /// converts by cast, which maps by number, so inserting or renumbering a member here
        /// changes which reason a client sees.
        /// </summary>
        OK = 0,
        NoSyringe = 1,
        NotPresent = 2,
        BadTerm = 3,
        BadObject = 4,
        BadAtom = 5,
        BadAtomArguments = 6,
        IsNotAtomObject = 7,
        NotValidAtomObject = 8,
        BadAtomParam = 9,
        NotValidMethod = 10,
        InvalidDeviceInformation = 11,
        BadListID = 12,
        Unknown = 13,
        InvalidSignature = 14,
        BadSLArguments = 15,
        /// <summary>
        /// InvalidSyringeSize = 16 lies past the range shared with garviVan.palParseMethod; new
        /// codes belong after it, not between the shared ones.
        /// </summary>
        InvalidSyringeSize = 16
    }

    /// <summary>
    /// State of the engine; Unknown is the default a new engine starts in.
    /// </summary>
    [ComVisible(true)]
    public enum palRunStatus
    {
        /// <summary>
        /// Unknown = 0 is the default value of any palRunStatus field, which is why a new engine
        /// reports it before anything assigns another state.
        /// </summary>
        Unknown = 0,
        Initializing = 1,
        Idle = 2,
        Running = 3,
        Stopping = 4,
        Aborting = 5,
        Error = 6
    }

    /// <summary>
    /// Code returned by GetLastError. A device status is reported as the palStatus value plus
    /// 1000 and a device error as the palError value plus 2000 (see LastErrorOffset).
    /// </summary>
    [ComVisible(true)]
    public enum palLastError
    {
        /// <summary>
        /// All four values lie below 1000, so they cannot collide with device statuses offset by
        /// 1000 or device errors offset by 2000. palStatus tops out at 8, giving at most 1008, and
        /// palError runs to 159, giving at most 2159.
        /// </summary>
        None = 0,
        OK = 1,
        Unknown = 2,
        durationExceeded = 3
    }

    /// <summary>
    /// Device status; same members and values as caldeRen.palStatus, which PalPlus casts to it.
    /// </summary>
    internal enum palStatus
    {
        /// <summary>
        /// Values must match caldeRen.palStatus member for member, since the cast maps by number.
        /// Tim's OnStatusEvent raises Error for palStatusMethError through palStatusPortNa (4 to 8)
        /// and ignores 0 to 3.
        /// </summary>
        palStatusOK = 0,
        palStatusReady = 1,
        palStatusInjected = 2,
        palStatusMethodFinish = 3,
        palStatusMethError = 4,
        palStatusError = 5,
        palStatusDisconnected = 6,
        palStatusPortInUse = 7,
        palStatusPortNa = 8
    }

    /// <summary>
    /// Validation code of the device for a started method; same values as
    /// caldeRen.palMethodValidate, which PalPlus casts to it.
    /// </summary>
    internal enum palMethodValidate
    {
        /// <summary>
        /// Must stay equal to caldeRen.palMethodValidate value for value. For example,
        /// palValNotConnected is 3 on both sides, so a cast of the device's answer keeps its
        /// meaning.
        /// </summary>
        palValOK = 0,
        palValBusy = 1,
        palValInvalidMethod = 2,
        palValNotConnected = 3
    }

    /// <summary>
    /// Device error codes; the values equal those of caldeRen.palError, which PalPlus casts to
    /// it, and palErrorNoError is caldeRen.palError.palErrOK.
    /// </summary>
    internal enum palError
    {
        /// <summary>
        /// Tim's OnErrorEvent treats palErrorNoError as the device's acknowledgement of the atom
        /// last sent and releases the waiting run thread; any other value is reported through Tim's
        /// Error event instead.
        /// </summary>
        palErrorNoError = 0,
        palErrorFPGANotPresent = 1,
        palErrorFPGAConfigError = 2,
        palErrorExceptExtEvInputOnly = 3,
        palErrorItemsListFull = 4,
        palErrorDuplObjectName = 5,
        palErrorEmptyStrTabEntry = 6,
        palErrorStrTabIndex = 7,
        palErrorTabStrLength = 8,
        palErrorObjectsListFull = 9,
        palErrorTermFirmw = 10,
        palErrorObjectNotFound = 11,
        palErrorRTCDataNotValid = 12,
        palErrorNumToString = 13,
        palErrorStringToNum = 14,
        palErrorObjectLevel = 15,
        palErrorItemsObjectFull = 16,
        palErrorItemNotFound = 17,
        palErrorPosition = 18,
        palErrorModuleTrigger = 19,
        palErrorModuleCRC = 20,
        palErrorMenuProcIndex = 21,
        palErrorMenuProcADR = 22,
        palErrorFuncProcADR = 23,
        palErrorFuncKey = 24,
        palErrorMenuTableIndex = 25,
        palErrorMenuTablePTR = 26,
        palErrorObjectFocus = 27,
        palErrorItemFocus = 28,
        palErrorSelArrIndex = 29,
        palErrorSelArrUnknown = 30,
        palErrorSelStrIndex = 31,
        palErrorEmptySelStrEntry = 32,
        palErrorSelStrLength = 33,
        palErrorBatchName = 34,
        palErrorObjectPosition = 35,
        palErrorA200SDigit = 36,
        palErrorA200STermination = 37,
        palErrorUnknownObjectClass = 38,
        palErrorSSLStringNoIndex = 39,
        palErrorA200SComVal = 40,
        palErrorA200SParamVal = 41,
        palErrorParserKeyword = 42,
        palErrorParserNumConv = 43,
        palErrorParserEarlyEOL = 44,
        palErrorParserInvNumChar = 45,
        palErrorParserValueRange = 46,
        palErrorInvalidBaudRate = 47,
        /// <summary>
        /// Value 48 is also named in caldeRen.palError, as palErrPalBusy, so the cast from that
        /// member lands here.
        /// </summary>
        palErrorPalBusy = 48,
        palErrorInvalidSampleNumber = 49,
        palErrorPlgMoveDetCount = 50,
        palErrorPlgMoveDetParam = 51,
        palErrorPlgNdlMagCount = 52,
        palErrorPlgNdlMagParam = 53,
        palErrorHeadToolIDCount = 54,
        palErrorHeadToolIDParam = 55,
        palErrorHdPcbRevLevCnt = 56,
        palErrorHdPCBRevLevPar = 57,
        palErrorHeaterPowerCount = 58,
        palErrorHeaterPowerParam = 59,
        palErrorHeadLoadFw = 60,
        palErrorRS232Parameter = 61,
        palErrorRS232AlreadyOpen = 62,
        palErrorRS232NotOpen = 63,
        palErrorRS232TimeOut = 64,
        palErrorRS232RXParity = 65,
        palErrorRS232RXFraming = 66,
        palErrorRS232RXOverRun = 67,
        palErrorRS232RXFifo = 68,
        palErrorChannelSerFunc = 69,
        palErrorUnknownDataType = 70,
        palErrorItemElement = 71,
        palErrorTempChannel = 72,
        palErrorRPMChannel = 73,
        palErrortempOutOfRange = 74,
        palErrorInvalidCycle = 75,
        palErrorHeadTempCount = 76,
        palErrorHeadTempParam = 77,
        palErrorParanthesisLeft = 78,
        palErrorParanthesisRight = 79,
        palErrorCurrentHigh = 80,
        palErrorSpeedHigh = 81,
        palErrorAccelerationHigh = 82,
        palErrorLowLimit = 83,
        palErrorHighLimit = 84,
        palErrorNoSyringeFound = 85,
        palErrorSyringeVol = 86,
        palErrorTrayIndex = 87,
        palErrorObjectClass = 88,
        palErrorTempOutOfLimit = 89,
        palErrorTargetPosition = 90,
        palErrorMotCurFaultA = 91,
        palErrorMotCurFaultB = 92,
        palErrorMotCurFaultBoth = 93,
        palErrorPalErrorStatus = 94,
        palErrorSyrIDMissmatch = 95,
        palErrorHDCommRXTimeout = 96,
        palErrorHDCommRXOverflow = 97,
        palErrorHDCommTXTimeout = 98,
        palErrorHDCommRXBCC = 99,
        palErrorHDCommRXToggle = 100,
        palErrorHDCommParameter = 101,
        palErrorHDCommFWLoad = 102,
        palErrorMotioFault = 103,
        /// <summary>
        /// 104 and 105 are the other codes caldeRen.palError names (palErrUnknownAtom,
        /// palErrNotImplemented). The rest of this list has no caldeRen name, yet still arrives
        /// intact because an enum cast converts any number.
        /// </summary>
        palErrorUnknownAtom = 104,
        palErrorNotImplemented = 105,
        palErrorNameTooLong = 106,
        palErrorObjectNone = 107,
        palErrorNoSyringeInstalled = 108,
        palErrorSoftTimer = 109,
        palErrorSoftTimerTimeout = 110,
        palErrorReportLogIndex = 111,
        palErrorVialTranspMode = 112,
        palErrorBarcodeMode = 113,
        palErrorMemoryFull = 114,
        palErrorNoVial = 115,
        palErrorAddressError = 116,
        palErrorBusError = 117,
        palErrorZeroDivision = 118,
        palErrorSpuriousIRQ = 119,
        palErrorFormatError = 120,
        palErrorPowerFail = 121,
        palErrorUnknownMotor = 122,
        palErrorTempSensor = 123,
        palErrorValvePosition = 124,
        palErrorRestrictedObjClass = 125,
        palErrorHeaterNotSupported = 126,
        palErrorInvalidHFState = 127,
        palErrorInvHostSeqNum = 128,
        palErrorInvalidHFData = 129,
        palErrorHFExtExpected = 130,
        palErrorNotHexDigit = 131,
        palErrorInvalidHFLength = 132,
        palErrorInvalidHFChecksum = 133,
        palErrorUnexpSTX = 134,
        palErrorUnexpEXT = 135,
        palErrorUnexpCHR = 136,
        palErrorNeedleBlocking = 137,
        palErrorWrongSyringe = 138,
        palErrorRefOnLimitSW = 139,
        palErrorRefNoLimitSW = 140,
        palErrorMotLowLimit = 141,
        palErrorMotHighLimit = 142,
        palErrorMotTargetPos = 143,
        palErrorMotCurFault = 144,
        palErrorTimetableFull = 145,
        palErrorNoTray = 146,
        palErrorZCollision = 147,
        palErrorMandatoryParameter = 148,
        palErrorViciVlvDrv = 149,
        palErrorViciVlvPos = 150,
        palErrorViciVlvStat = 151,
        palErrorAUXMotNotSupported = 152,
        palErrorOutExpBox = 153,
        palErrorUsedByOutExp = 154,
        palErrorDilutorStatus = 155,
        palErrorSerValves = 156,
        palErrorValveSerCom = 157,
        palErrorObjectName = 158,
        /// <summary>
        /// 159 is the highest value. A larger device number still casts without error but matches
        /// no named member, so it hits no case in a switch over these members.
        /// </summary>
        palErrorUnknown = 159
    }
}
