/*
 * Mirrors a native error record so that it can be passed between managed and unmanaged code.
 */
using System;
using System.Runtime.InteropServices;

namespace MSXML2
{
#pragma warning disable 0108, 1591

/// <summary>
/// Fields stay in declared order with 4-byte packing, and the three string fields marshal as BSTRs
/// regardless of the Ansi character set.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Ansi, Pack=4)]
public struct _xml_error
{
	public uint _nLine;
	
	[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
	public System.String _pchBuf;
	
	public uint _cchBuf;
	
	public uint _ich;
	
	[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
	public System.String _pszFound;
	
	[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
	public System.String _pszExpected;
	
	public uint _reserved1;
	
	public uint _reserved2;
}

#pragma warning restore 1591
}
