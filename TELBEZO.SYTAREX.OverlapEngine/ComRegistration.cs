/*
 * Marks a COM-visible class as an ActiveX control under HKEY_CLASSES_ROOT\CLSID\{guid} and removes
 * that mark again; unregistering deletes only the four subkeys that registering adds and leaves
 * the CLSID key itself. Every failure is rethrown as ComRegistrationException carrying the
 * original exception.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TELBEZO.SYTAREX.OverlapEngine
{
	/// <summary>
	/// Writes and removes the registry entries that mark a COM-visible class as an ActiveX control.
	/// </summary>
	internal static class ComRegistration
	{
		public static void RegisterControl(Type t)
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ClsidKey(t)))
				{
					key.CreateSubKey("Control").Close();
					using (RegistryKey misc = key.CreateSubKey("MiscStatus"))
					{
						misc.SetValue("", "131457");
					}
					using (RegistryKey typeLib = key.CreateSubKey("TypeLib"))
					{
						// The assembly's Guid attribute is its type-library id.
						GuidAttribute libId = (GuidAttribute)Attribute.GetCustomAttribute(t.Assembly, typeof(GuidAttribute));
						// If the assembly has no Guid attribute, libId is null and this line
						// throws; the catch below wraps that failure like any other.
						typeLib.SetValue("", new Guid(libId.Value).ToString("B"));
					}
					using (RegistryKey version = key.CreateSubKey("Version"))
					{
						Version v = t.Assembly.GetName().Version;
						version.SetValue("", string.Format("{0}.{1}", v.Major, v.Minor));
					}
				}
			}
			catch (Exception ex)
			{
				throw new ComRegistrationException("Registering " + t.FullName + " as a control failed.", ex);
			}
		}

		public static void UnregisterControl(Type t)
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(ClsidKey(t), true))
				{
					if (key != null)
					{
						// Passing false makes each delete a no-op when the subkey is missing, so
						// unregistering twice succeeds.
						key.DeleteSubKey("Control", false);
						key.DeleteSubKey("MiscStatus", false);
						key.DeleteSubKey("TypeLib", false);
						key.DeleteSubKey("Version", false);
					}
				}
			}
			catch (Exception ex)
			{
				throw new ComRegistrationException("Unregistering " + t.FullName + " as a control failed.", ex);
			}
		}

		private static string ClsidKey(Type t)
		{
			return @"CLSID\" + t.GUID.ToString("B");
		}
	}
}
