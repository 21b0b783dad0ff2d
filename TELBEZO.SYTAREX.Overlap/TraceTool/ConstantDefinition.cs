using System;

namespace TraceTool
{
    public enum SendMode : Int32
	{
        WinMsg = 0x01,  // Send the message by Windows message
        Socket = 0X02   // Send the message by Socket
	}
    /// <summary>
    /// Field order must mirror the Win32 COPYDATASTRUCT.
    /// </summary>
    public struct COPYDATASTRUCT
   {
       public IntPtr dwData;
       public Int32 cbData;
       public string lpData;
   }
}
