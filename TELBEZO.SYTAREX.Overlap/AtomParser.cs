using DRASAREX.Debugging;
using System;
using System.Runtime.InteropServices;

using garviVan;

namespace TELBEZO.SYTAREX.Overlap
{
	/// <summary>
	/// AtomParser is used to parse atom files and build XML output istances.
	/// There can be only one AtomParser instance during the program life.
	/// </summary>
	internal class AtomParser: IDisposable
	{
		#region Fields

		/// <summary>
		/// Synchronization object.
		/// </summary>
		private static readonly object SyncLock = new object();

		/// <summary>
		/// Single instance varible.
		/// </summary>
		private static AtomParser instance = null;

		/// <summary>
		/// ComObject reference.
		/// </summary>
		private garviVan.ParserClass atomParser;

		#endregion

		#region Static Members
		/// <summary>
		/// Method returns the single instance of AtomParser class.
		/// </summary>
		/// <returns></returns>
		public static AtomParser Instance()
		{
			// Create takes the same lock again; Monitor locks are reentrant, so the nested lock on
			// this thread does not block.
			lock(SyncLock)
			{
				if(instance == null)
				{
					// Create throws if an instance already exists, so it is only reached after the
					// null check under the lock.
					Create();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Method checks whether there is still instance of AtomParser class.
		/// </summary>
		/// <returns></returns>
		public static bool IsNull()
		{
			return instance == null;
		}
		
		/// <summary>
		/// Method to create a single instance of AtomParser class.
		/// </summary>
		/// <returns></returns>
		private static AtomParser Create()
		{
			lock(SyncLock)
			{
				if(instance != null)
				{
					Debug.LogError("You can create only one instance of AtomParser.");
					throw new ApplicationException("You can create only one instance of AtomParser.");
				}
				instance = new AtomParser();
				return instance;
			}
		}
		#endregion
		
		#region .ctors

		/// <summary>
		/// Constructor.
		/// Create COM object garviVan.ParserClass.
		/// </summary>
		protected AtomParser()
		{
			this.atomParser = new garviVan.ParserClass();
		}
		
		#endregion

		/// <summary>
		/// Parses the input method .
		/// </summary>
		/// <param name="latestPalXml">Xml which describes the latest published pal file.</param>
		/// <param name="methodXml">Input .m file (PAL).</param>
		/// <param name="methodArguments">Xml which describes actual arguments.
		/// Can be NULL.</param>
		/// <param name="methodValid">Output, try parse result.</param>
		/// <param name="description">Output, atom description.</param>
		/// <param name="atomListXml">Output, Xml description of atoms.</param>
		public void ParseMethod(string latestPalXml, string methodXml, string methodArguments,
			out garviVan.palParseMethod methodValid, out string description, out string atomListXml)
		{
			this.atomParser.ParseMethod(latestPalXml, methodXml, methodArguments,
				out methodValid, out description, out atomListXml);
		}
		
		#region IDisposable Members

		/// <summary>
		/// Dispose ComObject.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// The COM object is already released at this point, so the finalizer must not run
			// Dispose(false) again.
			GC.SuppressFinalize(this);
		}
		#endregion
		
		#region Helper methods
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Clearing the static instance here lets a later Instance() call build a new
				// parser with a new COM object.
				DisposeManagedResources();
			}
			// Runs on both paths; the finalizer path releases the COM object but leaves the static
			// instance reference alone.
			DisposeUnmanagedResources();
		}
		
		/// <summary>
		/// Dispose managed resources.
		/// </summary>
		protected void DisposeManagedResources()
		{
			// Managed resources.
			
			lock(SyncLock)
			{
				if(instance == this)
					instance = null;
			}

		}
		
		/// <summary>
		/// Dispose unmanaged resources.
		/// </summary>
		protected void DisposeUnmanagedResources()
		{
			if (this.atomParser != null)
			{
				// Release COM object.
			    Marshal.FinalReleaseComObject(this.atomParser);
				// Nulling the field makes any later release call skip the COM release.
				this.atomParser = null;
			}
		}
		
		#endregion
		
		/// <summary>
		/// Destructor.
		/// </summary>
		~AtomParser()
		{
			Dispose(false);
		}
		
	}
}
