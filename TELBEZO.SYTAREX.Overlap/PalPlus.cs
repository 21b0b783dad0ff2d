using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TELBEZO.SYTAREX.Overlap
{
	internal partial class PalPlus : IDriver, ISyringe, IDisposable
	{
		#region Variable Declarations
		private caldeRen.Control localDriver;
		private readonly caldeRen.IControl localIControl;
		private readonly caldeRen.IAtom localIAtom;
		private readonly caldeRen.IStatus localIStatus;
		private readonly caldeRen.IMethod localIMethod;

		private EventHandler<StatusEventArgs> statusInfoEvent;		// Event is raised when a status event occurs.
		private EventHandler<ErrorEventArgs> errorInfoEvent;			// Event is raised when an error event occurs.
		#endregion

		#region IDriver Members

		public event EventHandler<StatusEventArgs> IDriver_StatusEvent
		{
			// Locks on syncLock, as StatusInfo does, since both change the same field.
			add
			{
				lock (syncLock)
				{
					statusInfoEvent += value;
				}
			}
			remove
			{
				lock (syncLock)
				{
					statusInfoEvent -= value;
				}
			}
		}

		public event EventHandler<ErrorEventArgs> IDriver_ErrorEvent
		{
			// Locks on syncLock, as ErrorInfo does, since both change the same field.
			add
			{
				lock (syncLock)
				{
					errorInfoEvent += value;
				}
			}
			remove
			{
				lock (syncLock)
				{
					errorInfoEvent -= value;
				}
			}
		}

		#endregion

        /// <summary>
        /// This event occurs when the syringe size changes on the pump
        /// </summary>

        public event EventHandler<SyringSizeEventArgs> SyringeSizeChanged;

		/// <summary>
		/// It starts unsignaled, and each Set releases one waiter before resetting.
		/// </summary>
		readonly AutoResetEvent syringeReply = new AutoResetEvent(false);	// Syringe size event

		/// <summary>
		/// Object for synchronization
		/// </summary>
		private readonly object syncLock = new object();
		private string mSyringe = string.Empty;

		#region Constructor
        public PalPlus(caldeRen.Control driver)
        {
            localDriver = driver;
            localIControl = localDriver;
            // Each cast throws InvalidCastException if the driver object does not expose that
            // interface.
            localIAtom = (caldeRen.IAtom)localDriver;
            localIStatus = (caldeRen.IStatus)localDriver;
            localIMethod = (caldeRen.IMethod)localDriver;
            localDriver.StatusEvent += OnStatusEventHandler;
            localDriver.ErrorEvent += OnErrorEventHandler;
        }
		#endregion

		#region IDriver event handlers
		private void OnStatusEventHandler(caldeRen.palStatus value, string description)
		{
            RaiseStatusEvent((palStatus)value, description);
		}
		private void OnErrorEventHandler(caldeRen.palError value, string description)
		{
            RaiseErrorEvent((palError)value, description);
		}
		private void SyringePollingEventParser(caldeRen.palError value, string description)
		{
			// Only palErrOK replies update the size and wake a waiter; any other code leaves the
			// waiter blocked.
			switch (value)
			{
                case caldeRen.palError.palErrOK:
					{
						// The size is stored before the event is set, so a thread woken by
						// syringeReply reads the new value.
						mSyringe = description.TrimEnd();
						syringeReply.Set();
						break;
					}
				default:
					{
						//not interested in other event values!
						break;
					}
			}
		}
		#endregion

        public palConnect Configured
        {
            get
            {
                return (palConnect)localIControl.Configured;
            }
        }

		#region Wrapper Functions: Start

		/*	This function is only to be used for for re-initializing the pump. No other function.
            Before the DLL is used it needs to be initialized with this function.
			The user has to enable the DLL event notification and call this function.
			After a successful call, IPAL is on-line, undefined / unknown if there are errors - use the IG_GetStatus function.	*/
		public void ResetDevice()
		{
		    localIControl.ResetDevice();
		}

		/*	This function stops any motor movement - similar to pressing the STOP key at the device
            All asynchronous events are released.	*/
		public void Abort()
		{
		    localIControl.Abort();
		}

		/* Starts the method stored in the controller, but first loads it */
		public palMethodValidate StartMethod(string method, string arguments)
		{
		    MSXML2.DOMDocument40Class doc = new MSXML2.DOMDocument40Class();
		    doc.loadXML(method);
			
            // The driver's result is cast to the local enum, which relies on both enums sharing
            // numeric values.
			try
			{
				return (palMethodValidate)localIMethod.StartMethod(doc, arguments);
			}
			finally
			{
				// This releases the document's wrapper whatever its reference count, also when the
				// driver throws, so doc must not be used after this line.
				System.Runtime.InteropServices.Marshal.FinalReleaseComObject(doc);
			}
		}

		/* AbortMethod stops the running method / should also be called to reset the pump controller.*/
		public void AbortMethod()
		{
		    localIMethod.AbortMethod();
		}

		/* GetStatus causes the controller to send status messages about the composition of the modules etc. */
		public void GetStatus()
		{
			localIStatus.GetStatus();
		}

		/* Sends command text to controller */
		public void SendAtom(string atom)
		{
			localIAtom.SendAtom(atom);
		}
		#endregion

		#region Wrapper Functions: end
		/// <summary>
		/// Local function for notifying the status message.
		/// </summary>
		/// <param name="status"></param>
		/// <param name="description"></param>
		private void RaiseStatusEvent(palStatus status, string description)
		{
		    // Copying the delegate first means a handler removed on another thread after the null
		    // check cannot cause a null invocation.
		    EventHandler<StatusEventArgs> statusEvent = statusInfoEvent;
		    if (statusEvent != null)
		    {
                statusEvent(this, new StatusEventArgs(status, description));
		    }

		}
		/// <summary>
		/// Local function for notifying the error message.
		/// </summary>
		/// <param name="error"></param>
		/// <param name="description"></param>
		private void RaiseErrorEvent(palError error, string description)
		{
		    // Copying the delegate first means a handler removed on another thread after the null
		    // check cannot cause a null invocation.
		    EventHandler<ErrorEventArgs> errorEvent = errorInfoEvent;
		    if (errorEvent != null)
		    {
				errorEvent(this, new ErrorEventArgs(error, description));
		    }
		}

        #region IDriver Members

        /// <summary>
        /// Add or remove a callback notification for obtaining the pump status.
        /// </summary>
        public event EventHandler<StatusEventArgs> StatusInfo
		{
			add
			{
				lock (syncLock)
				{
					statusInfoEvent += value;
				}
			}
			remove
			{
				lock (syncLock)
				{
					statusInfoEvent -= value;
				}
			}
		}
		/// <summary>
		///  Add or remove a callback notification for obtaining the pump error messages.
		/// </summary>
		public event EventHandler<ErrorEventArgs> ErrorInfo
		{
			add
			{
				lock (syncLock)
				{
					errorInfoEvent += value;
				}
			}
			remove
			{
				
				lock (syncLock)
				{
					errorInfoEvent -= value;
				}
			}
		}

		public void EnablePolling()
		{
		}

		public void DisablePolling()
		{
		}
		#endregion

		#endregion

		protected void OnSyringeSizeChanged(SyringSizeEventArgs args)
		{
		    EventHandler<SyringSizeEventArgs> syringeSizedChanged = SyringeSizeChanged;
		    if (syringeSizedChanged != null)
		    {
                syringeSizedChanged(this, args);
		    }
		}

		#region Dispose
		// Dispose() calls Dispose(true)
		public void Dispose()
		{
			Dispose(true);
			// tell the GC that the Finalize process no longer needs
			// to be run for this object.
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			// This is true only when called from Dispose().
			if (disposing)
			{
				DisposeManagedResources();
			}
			DisposeUnmanagedResources();
		}

		protected void DisposeManagedResources() { }

		protected void DisposeUnmanagedResources()
		{
			// Nulling the field afterwards means a second Dispose or the finalizer skips the
			// release.
			if (localDriver != null)
			{
			    DisablePolling();
			    System.Runtime.InteropServices.Marshal.ReleaseComObject(localDriver);
			    localDriver = null;
			}
		}
		~PalPlus()
		{
			// The finalizer passes false, so only the COM release runs.
			Dispose(false);
		}
		#endregion
		/// <summary>
		/// Abort thread synchronization
		/// </summary>
		readonly AutoResetEvent abortSet = new AutoResetEvent(false);

		public void AbortAndWait()
		{
			// The caller is blocked by Join until SendAbortAndWait returns.
			Thread abortThread = new Thread(new ThreadStart(SendAbortAndWait));
			abortThread.Name = "SendAbortAndWait";
			abortThread.Start();
			// wait until the pump is finished moving.
			abortThread.Join();
		}

		private void OnAbortStatusEvent(caldeRen.palStatus value, string description)
		{
			// Ready and MethodFinish each release one thread waiting on abortSet; other statuses
			// are ignored.
			switch (value)
			{
                case caldeRen.palStatus.palStatusReady:
                case caldeRen.palStatus.palStatusMethodFinish:
					{
						abortSet.Set();
						break;
					}
			}
		}
	}
}
