/*
 * Exposes three string-based methods to COM clients through a COM-visible interface with a fixed
 * GUID.
 */
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Security
{
	/// <summary>
	/// Summary description for IEnhancedDigest.
	/// </summary>
	[ComVisible(true)]
	[Guid("0711D96E-A7C3-4dbe-B2C5-3EED77FCDF18")]
	public interface IEnhancedDigest
    {
        /// <summary>
        /// Reordering or changing these signatures alters the COM vtable layout that clients bound
        /// to this GUID expect.
        /// </summary>
        string AddDigest(string xmlData, string SecretKey, string XPath);
        bool VerifyDigest(string xmlData, string SecretKey, string XPath);
        string CreateTIKey(string MethodInformation);
    }
}
