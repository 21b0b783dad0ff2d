using System;
using System.Collections;


namespace TELBEZO.SYTAREX.Overlap
{
	/// <summary>
	/// 버퍼 큐.  
	/// 주의사항: Enqeue메서드를 호출할 때, 큐의 상태를 파악하여 Deque를 호출하기 바랍니다.
	///			Enque 후 Count == 0이면 yield, Count가 1이면 Dequeue를 호출하기 바랍니다.
	/// </summary>
	internal sealed class ConsumerBlockingQueue : ICollection
	{
		readonly Queue buffer;

		public ConsumerBlockingQueue()  
		{
			// The inner queue is synchronized, but every compound step here still locks SyncRoot
			// so a count check and the following dequeue or pulse act as one unit.
			buffer = Queue.Synchronized(new Queue());
		}						   	


		public void Enqueue(object value)
		{
			lock(buffer.SyncRoot)  
			{
				buffer.Enqueue(value);  

				// Consumers only wait while the queue is empty, so a pulse is needed only on the
				// empty-to-non-empty transition.
				if(buffer.Count == 1) // the queue was empty before this
					System.Threading.Monitor.PulseAll(buffer.SyncRoot);
			}
		}

		public void EnqueueList(object[] value)
		{
			lock(buffer.SyncRoot)  
			{
				int countBefore = buffer.Count;

				foreach(object o in value)
				buffer.Enqueue(o);  

				// A null array throws before any item is added; an empty array adds nothing and
				// sends no pulse.
				if(countBefore == 0 && buffer.Count > 0) // the queue was empty before this
					System.Threading.Monitor.PulseAll(buffer.SyncRoot);
			}
		}


		public object Dequeue()  
		{
			return Dequeue(-1);
		}


		/// <summary>
		/// A timeout of -1 waits forever; otherwise a wait that runs out throws
		/// ConsumerBlockedQueueTimeoutException rather than returning null.
		/// </summary>
		public object Dequeue(int millisecondsTimeout)
		{
			lock(buffer.SyncRoot) 
			{
				// 큐에 Element가 없으면, 연산을 지연시킨다.
				while(Count == 0)  
				{
					try 
					{
						// Looping rather than using a single if makes a woken consumer recheck
						// Count, since another consumer may have taken the only item first.
						if(!System.Threading.Monitor.Wait(buffer.SyncRoot,millisecondsTimeout))
							throw new ConsumerBlockedQueueTimeoutException();
					}
					catch 
					{
						// Before the exception leaves, other waiters are woken so that they
						// recheck the queue state themselves.
						System.Threading.Monitor.PulseAll(buffer.SyncRoot);
						throw;
					}
				}

				return buffer.Dequeue();
			}
		}


		public bool TryDequeue(out object value)
		{
			lock(buffer.SyncRoot) 
			{
				if(Count == 0)  
				{
					value = null;

					return false;
				}

				value = buffer.Dequeue();
			}

			return true;
		}


		/// <summary>
		/// 큐에 들어있는 다음 Element를 얻는다. <br></br>
		/// 주의: Queue가 비어 있으면 InvalidOperationException 예외가 발생한다.
		/// </summary>
		public object Peek()
		{
			lock(buffer.SyncRoot) 
			{
				if(Count == 0)
					throw new InvalidOperationException("The Queue is empty.");

				return buffer.Peek();
			}
		}


		public bool TryPeek(out object value)
		{
			lock(buffer.SyncRoot) 
			{
				if(Count == 0)  
				{
					value = null;

					return false;
				}

				value = buffer.Peek();
			}

			return true;
		}


		public void Clear()
		{
			lock(buffer.SyncRoot) 
			{
				buffer.Clear();
			}
		}


		public bool IsSynchronized
		{ 
			get
			{
				return true;
			}
		}


		public int Count
		{  
			get
			{
				return buffer.Count;
			}
		}


		public void CopyTo(Array array, int index)
		{
			lock(buffer.SyncRoot) 
			{
				buffer.CopyTo(array,index);
			}
		}


		public object SyncRoot
		{  
			get
			{
				return buffer.SyncRoot;
			}
		}


		public IEnumerator GetEnumerator()
		{
			// Enumeration throws, so callers must use CopyTo or Dequeue to read the contents.
			throw new NotImplementedException("Not Implemented.");
		}


	}
}
