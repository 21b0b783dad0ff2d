/*
 * Declares the contracts this code uses to talk to COM components: a numbered set of parse result
 * codes and three imported interfaces that the runtime binds to existing COM objects by their
 * GUIDs. IAtom takes one text value as a BSTR, IDeviceEvents receives five kinds of callbacks that
 * each pair a status or error value with a description string, and clsLibrary___v3 exposes lookups
 * whose results come back as VARIANTs. No logic runs here; everything depends on GUIDs, DispIds
 * and marshalling attributes matching the COM side exactly.
 */
using System;
using System.Data.SqlClient;
using garviVan;
using zenroTro;

namespace garviVan
{
	/// <summary>
	/// Result codes of atom parsing. 
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("3E0A3D24-B6D2-4C4B-B02F-9E33C9C89550")]
	public enum palParseMethod
	{
		/// <summary>
		/// The numbers are set explicitly and run from 0 to 15 without gaps, with zero for success.
		/// Anything that compares raw integers across the COM boundary depends on these values, so
		/// renumbering or reordering members changes what callers see.
		/// </summary>
		palParseMethodOK = 0,
		palParseMethodNoSyringe = 1,
		palParseMethodNotPresent = 2,
		palParseMethodBadTerm = 3,
		palParseMethodBadObject = 4,
		palParseMethodBadAtom = 5,
		palParseMethodBadAtomArguments = 6,
		palParseMethodIsNotAtomObject = 7,
		palParseMethodNotValidAtomObject = 8,
		palParseMethodBadAtomParam = 9,
		palParseMethodNotValidMethod = 10,
		palParseMethodInvalidDeviceInformation = 11,
		palParseMethodBadListID = 12,
		palParseMethodUnknown = 13,
		palParseMethodInvalidSignature = 14,
		palParseMethodBadSLArguments = 15
	}
}

namespace caldeRen
{
	/// <summary>
	/// ComImport means no managed implementation exists; the interface is matched to a COM object
	/// by the GUID below. FDual with FDispatchable allows calls both through the vtable and
	/// late-bound through IDispatch.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("8B7CF455-0C05-477A-9111-9050ED23B7CA")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	public interface IAtom
	{
		/// <summary>
		/// Late-bound callers invoke this method by DispId 1, so the id must stay in step with the
		/// COM server. The managed string is marshalled as a BSTR.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1)]
		void SendAtom([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Atom);
	}
	
	/// <summary>
	/// Because this interface is IDispatch-only, each call goes through IDispatch::Invoke and is
	/// picked out by its DispId, not by declaration order.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("0C9D2CDC-E209-476F-BB1F-A304EF841BFB")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	public interface IDeviceEvents
	{        
		/// <summary>
		/// DispIds 1 to 5 identify the five callbacks. Each callback passes an enum value and a
		/// BSTR description, so both the enum's underlying values and these ids must match the
		/// caller.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1)]
		void ControlEvent([System.Runtime.InteropServices.In()] palBarcodeStatus Status, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Description);
        
		[System.Runtime.InteropServices.DispId(2)]
		void StatusEvent([System.Runtime.InteropServices.In()] palStatus Status, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Description);
        
		[System.Runtime.InteropServices.DispId(3)]
		void ErrorEvent([System.Runtime.InteropServices.In()] palError Error, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Description);
        
		[System.Runtime.InteropServices.DispId(4)]
		void ConfigEvent([System.Runtime.InteropServices.In()] palSetConfig Status, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Description);
        
		[System.Runtime.InteropServices.DispId(5)]
		void SampleTrayEvent([System.Runtime.InteropServices.In()] palSampleTray Status, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String Description);
	}
    
}

namespace zenroTro
{
	/// <summary>
	/// FHidden hides the interface from type-library browsers but does not block calls. The GUID
	/// and DispIds have to match the COM library's exactly.
	/// </summary>
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.Guid("0D0CEA46-73AF-49DC-9CAF-FFD0B282A990")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public interface clsLibrary___v3
	{
		/// <summary>
		/// MarshalAs Struct marshals the return value as a VARIANT, so callers get a plain object
		/// and must check or cast its runtime type.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610809356)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		object GetPredefinedColumns();
		
		/// <summary>
		/// All four parameters are In/Out by reference: the caller passes current values, and the
		/// COM side may replace both objects and their dimension counts, so the caller reads them
		/// back after the call.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610809357)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		object GetPredefinedUdons([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref System.Object varUnitName, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref int lngUnitNameDim, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref System.Object varUdon, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref int lngUdonDim);
		
		/// <summary>
		/// The unit name and lngXFactor are In/Out, so the caller has to read both back after the
		/// call.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610809358)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		object GetUnitName([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String strPredUnitName, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref System.String strUnitName, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref int lngXFactor);
		
		[System.Runtime.InteropServices.DispId(1610809359)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		object GetPredefinedUnitName([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String strUnitName, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref System.String strPredUnitName, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref int lngXFactor);
		
		[System.Runtime.InteropServices.DispId(1610809372)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		object GetPredefinedUdon([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String strUnitName);
		
		[System.Runtime.InteropServices.DispId(1610809385)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		object User_Atoms_Names();
		
		/// <summary>
		/// The atom name is passed as a VARIANT, not a BSTR, so any object the marshaller can turn
		/// into a VARIANT is accepted here.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610809386)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		System.String User_Atoms_Description([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object strAtomName);
        
		[System.Runtime.InteropServices.DispId(1610809399)]
		bool DefaultColumn([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] System.String strColumnHeader);
        
		/// <summary>
		/// Only a setter is declared, so this interface can write the flag but not read it back.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1745027128)]
		bool Ignore_Hidden
		{
			[System.Runtime.InteropServices.DispId(1745027128)]
			[param: System.Runtime.InteropServices.In]
			set;
		}
	}
}
