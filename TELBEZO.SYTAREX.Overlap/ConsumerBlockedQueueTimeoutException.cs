/*
 * Thrown by ConsumerBlockingQueue.Dequeue when its timed wait for an item expires.
 */
using System;


namespace TELBEZO.SYTAREX.Overlap
{
	internal class ConsumerBlockedQueueTimeoutException : Exception
	{
		public ConsumerBlockedQueueTimeoutException()
			: base("Queue method timed out on wait.")
		{}
	}
}
