using System;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.OverlapEngine  {
	/// <summary>
    /// Displays the conditions of Overlap Signal Method Resources.
	/// </summary>
	[ComVisible(true)]
    [Guid("4CCFAB52-EAB5-44dd-8366-DF2CAC7ED090") ]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISchedulerDisplay {

        /// <summary>
        /// Late-bound COM callers use dispatch id 1, so it must stay stable.
        /// </summary>
        [DispId(1)] 
        string OverlapStatusXml { get; set; }
    }
}
