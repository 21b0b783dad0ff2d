namespace caldeRen
{
	/// <summary>
	/// Connection and motion control of the device. Calls bind by GUID and DispId.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("6C0E2B7D-4A1F-4E55-9C3B-2D8E7F1A6B40")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	public interface IControl
	{
		[System.Runtime.InteropServices.DispId(1)]
		palConnect Configured { [System.Runtime.InteropServices.DispId(1)] get; }

		[System.Runtime.InteropServices.DispId(2)]
		void ResetDevice();

		[System.Runtime.InteropServices.DispId(3)]
		void Abort();
	}

	/// <summary>
	/// Asks the device to report its status through StatusEvent.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("A3D4E5F6-1B2C-4D3E-8F90-5A6B7C8D9E01")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	public interface IStatus
	{
		[System.Runtime.InteropServices.DispId(1)]
		void GetStatus();
	}

	/// <summary>
	/// Runs a whole method on the device. The document is an MSXML DOM holding the method's XML.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("B7E8F9A0-2C3D-4E5F-9A1B-6C7D8E9F0A12")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	public interface IMethod
	{
		[System.Runtime.InteropServices.DispId(1)]
		palMethodValidate StartMethod([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Document, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Arguments);

		[System.Runtime.InteropServices.DispId(2)]
		void AbortMethod();
	}

	/// <summary>
	/// The device's coclass interface: its default interface plus the IDeviceEvents source events.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("4F6A9DA4-D6F1-4DE2-8359-92BDBFC9A685")]
	public interface Control : IControl, IDeviceEvents_Event
	{
	}

	/// <summary>
	/// Strongly typed events of the IDeviceEvents source interface, served by
	/// IDeviceEvents_EventProvider for a real COM object.
	/// </summary>
	[System.Runtime.InteropServices.ComEventInterface(typeof(IDeviceEvents), typeof(IDeviceEvents_EventProvider))]
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IDeviceEvents_Event
	{
		event IDeviceEvents_ControlEventEventHandler ControlEvent;
		event IDeviceEvents_StatusEventEventHandler StatusEvent;
		event IDeviceEvents_ErrorEventEventHandler ErrorEvent;
		event IDeviceEvents_ConfigEventEventHandler ConfigEvent;
		event IDeviceEvents_SampleTrayEventEventHandler SampleTrayEvent;
	}

	public delegate void IDeviceEvents_ControlEventEventHandler(palBarcodeStatus Status, string Description);
	public delegate void IDeviceEvents_StatusEventEventHandler(palStatus Status, string Description);
	public delegate void IDeviceEvents_ErrorEventEventHandler(palError Error, string Description);
	public delegate void IDeviceEvents_ConfigEventEventHandler(palSetConfig Status, string Description);
	public delegate void IDeviceEvents_SampleTrayEventEventHandler(palSampleTray Status, string Description);

	public enum palConnect
	{
		palConnectNone = 0,
		palConnectOnline = 1,
		palConnectOffline = 2,
		palConnectEmulate = 3
	}

	public enum palMethodValidate
	{
		palValOK = 0,
		palValBusy = 1,
		palValInvalidMethod = 2,
		palValNotConnected = 3
	}

	public enum palStatus
	{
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
	/// Device error codes; the values are those of TELBEZO.SYTAREX.Overlap.palError.
	/// </summary>
	public enum palError
	{
		palErrOK = 0,
		palErrPalBusy = 48,
		palErrUnknownAtom = 104,
		palErrNotImplemented = 105
	}

	public enum palBarcodeStatus
	{
		palBarcodeOK = 0,
		palBarcodeError = 1
	}

	public enum palSetConfig
	{
		palSetConfigOK = 0,
		palSetConfigError = 1
	}

	public enum palSampleTray
	{
		palSampleTrayPresent = 0,
		palSampleTrayRemoved = 1
	}
}
