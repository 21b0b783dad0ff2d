/*
 * Declares three hidden COM interfaces with identical members, signatures and DispIds, differing
 * only in GUID. ComImport and InternalCall leave them with no managed body, so each call is
 * forwarded to the COM object behind the reference. Strings are marshaled as BSTRs, and object
 * parameters and results as VARIANTs. With no InterfaceType attribute the interfaces are dual, so
 * declaration order sets the vtable slots and the members must not be reordered.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace zenroTro
#pragma warning disable 1591

{
	/// <summary>
	/// The GUID is the interface ID that a cast requests from the COM object through
	/// QueryInterface. FHidden only marks the type as hidden in the type library and does not
	/// change how calls are made.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[Guid("2527E43F-303C-4039-BCF8-0CDF85D5A13A")]
	[ComImport()]
	public interface clsLibrary___v0
	{
		// Methods: 
		
		[DispId(1610809356)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedColumns();
		
		/// <summary>
		/// Each ref object parameter travels as a VARIANT in both directions, so the callee can
		/// replace the caller's value. The new contents, converted back to objects, are visible
		/// after the call, as are changes to the two ref int values.
		/// </summary>
		[DispId(1610809357)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUdons([In, Out, MarshalAs(UnmanagedType.Struct)] ref  object varUnitName, [In, Out] ref  int lngUnitNameDim, [In, Out, MarshalAs(UnmanagedType.Struct)] ref  object varUdon, [In, Out] ref  int lngUdonDim);
		
		/// <summary>
		/// The first name goes in by value as a BSTR, while the second name and the integer are
		/// passed by reference and may come back changed; the VARIANT result arrives as object.
		/// </summary>
		[DispId(1610809358)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetUnitName([In, MarshalAs(UnmanagedType.BStr)] string strPredUnitName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref  string strUnitName, [In, Out] ref  int lngXFactor);
		
		/// <summary>
		/// Same shape as GetUnitName with the two string parameters swapped: the plain name goes in
		/// by value and the predefined one is passed by reference.
		/// </summary>
		[DispId(1610809359)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUnitName([In, MarshalAs(UnmanagedType.BStr)] string strUnitName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref  string strPredUnitName, [In, Out] ref  int lngXFactor);
		
		[DispId(1610809372)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUdon([In, MarshalAs(UnmanagedType.BStr)] string strUnitName);
		
		[DispId(1610809385)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object User_Atoms_Names();
		
		/// <summary>
		/// The name is taken as a VARIANT rather than a BSTR, so any value the marshaler can turn
		/// into a VARIANT is accepted, and the BSTR result becomes a managed string.
		/// </summary>
		[DispId(1610809386)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		string User_Atoms_Description([In, MarshalAs(UnmanagedType.Struct)] object strAtomName);
		
		/// <summary>
		/// With no MarshalAs on the return, the bool uses the COM default of VARIANT_BOOL.
		/// </summary>
		[DispId(1610809399)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool DefaultColumn([In, MarshalAs(UnmanagedType.BStr)] string strColumnHeader);
		
		// Properties: 
		
		[DispId(1745027128)]
		bool Ignore_Hidden
		{
			// Only a setter is declared, so the value can be written but not read through this
			// interface.
			[DispId(1745027128)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}
	}
	/// <summary>
	/// Same members and DispIds as clsLibrary___v0 under a different GUID, so a cast to it succeeds
	/// only on objects that report this interface.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[Guid("EF64764E-44E1-4EBD-B78C-97D143D19C84")]
	[ComImport()]
	public interface clsLibrary___v1
	{
		// Methods: 
		
		[DispId(1610809356)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedColumns();
		
		[DispId(1610809357)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUdons([In, Out, MarshalAs(UnmanagedType.Struct)] ref  object varUnitName, [In, Out] ref  int lngUnitNameDim, [In, Out, MarshalAs(UnmanagedType.Struct)] ref  object varUdon, [In, Out] ref  int lngUdonDim);
		
		[DispId(1610809358)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetUnitName([In, MarshalAs(UnmanagedType.BStr)] string strPredUnitName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref  string strUnitName, [In, Out] ref  int lngXFactor);
		
		[DispId(1610809359)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUnitName([In, MarshalAs(UnmanagedType.BStr)] string strUnitName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref  string strPredUnitName, [In, Out] ref  int lngXFactor);
		
		[DispId(1610809372)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUdon([In, MarshalAs(UnmanagedType.BStr)] string strUnitName);
		
		[DispId(1610809385)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object User_Atoms_Names();
		
		[DispId(1610809386)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		string User_Atoms_Description([In, MarshalAs(UnmanagedType.Struct)] object strAtomName);
		
		[DispId(1610809399)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool DefaultColumn([In, MarshalAs(UnmanagedType.BStr)] string strColumnHeader);
		
		// Properties: 
		
		[DispId(1745027128)]
		bool Ignore_Hidden
		{
			[DispId(1745027128)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}

	}
	/// <summary>
	/// Third copy of the same member list under its own GUID; a signature changed in one of these
	/// interfaces is not changed in the others.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[Guid("F46F8D17-7F07-482B-A319-508B1185DEE0")]
	[ComImport()]
	public interface clsLibrary___v2
	{
		// Methods: 
		
		[DispId(1610809356)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedColumns();
		
		[DispId(1610809357)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUdons([In, Out, MarshalAs(UnmanagedType.Struct)] ref  object varUnitName, [In, Out] ref  int lngUnitNameDim, [In, Out, MarshalAs(UnmanagedType.Struct)] ref  object varUdon, [In, Out] ref  int lngUdonDim);
		
		[DispId(1610809358)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetUnitName([In, MarshalAs(UnmanagedType.BStr)] string strPredUnitName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref  string strUnitName, [In, Out] ref  int lngXFactor);
		
		[DispId(1610809359)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUnitName([In, MarshalAs(UnmanagedType.BStr)] string strUnitName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref  string strPredUnitName, [In, Out] ref  int lngXFactor);
		
		[DispId(1610809372)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetPredefinedUdon([In, MarshalAs(UnmanagedType.BStr)] string strUnitName);
		
		[DispId(1610809385)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object User_Atoms_Names();
		
		[DispId(1610809386)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		string User_Atoms_Description([In, MarshalAs(UnmanagedType.Struct)] object strAtomName);
		
		[DispId(1610809399)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool DefaultColumn([In, MarshalAs(UnmanagedType.BStr)] string strColumnHeader);
		
		// Properties: 
		
		[DispId(1745027128)]
		bool Ignore_Hidden
		{
			[DispId(1745027128)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}
	}

#pragma warning restore 1591
}
