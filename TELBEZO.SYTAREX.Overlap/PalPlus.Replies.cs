namespace TELBEZO.SYTAREX.Overlap
{
	internal partial class PalPlus
	{
		/// <summary>
		/// The atom that asks the device for its syringe; the device answers with an error event
		/// whose description is the syringe size.
		/// </summary>
		private const string SyringeQueryAtom = "GET_SYRINGE()";

		#region ISyringe Members

		/// <summary>
		/// Asks the device for its syringe and waits for the answer.
		/// </summary>
		public string Syringe
		{
			get
			{
				localDriver.ErrorEvent += SyringePollingEventParser;
				localIAtom.SendAtom(SyringeQueryAtom);
				syringeReply.WaitOne();
				localDriver.ErrorEvent -= SyringePollingEventParser;
				return mSyringe;
			}
		}

		#endregion

		/// <summary>
		/// Aborts the device and waits until it reports that it is ready again.
		/// </summary>
		private void SendAbortAndWait()
		{
			localDriver.StatusEvent += OnAbortStatusEvent;
			localIControl.Abort();
			abortSet.WaitOne();
			localDriver.StatusEvent -= OnAbortStatusEvent;
		}
	}
}
