using System;
using System.Threading;
using System.Security.Principal;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MelmeTro;

namespace EltaFen
{
	/// <summary>
	/// Provides an interface for iterating over a list of items.
	/// </summary>
	/// <remarks>
	/// All calls are passed on to the underlying operation iterator.
	/// </remarks>
	internal sealed class ItemIterator : RSBIterator, System.Collections.Generic.IEnumerable<MelmeTro.RSBItem>
	{
        OperationIterator iter = null;

        /// <summary>
        /// Constructs a new ItemIterator from its parts.
        /// </summary>
        /// <param name="info">Context of the operation.</param>
        /// <param name="regex">Name of the operation to iterate.</param>
        /// <param name="pRSSItem">Item that holds the input of this iteration.</param>
        public ItemIterator(OperationContext info, String regex, RSBItem pRSSItem) 
        {
            iter = new OperationIterator(info, regex, pRSSItem);
        }

        /// <summary>
        /// Constructs a new ItemIterator from its parts.
        /// </summary>
        /// <param name="info">Context of the operation.</param>
        /// <param name="rssOperation">Operation that produces the items.</param>
        /// <param name="pRSSItem">Item that holds the input of this iteration.</param>
        public ItemIterator(OperationContext info, RSBOperation rssOperation, RSBItem pRSSItem) 
        {
            iter = new OperationIterator(info, rssOperation, pRSSItem);
        }

		/// <summary>
		/// Gets the maximum queue size for the iterator queue.
		/// </summary>
		public int GetQueueSize() 
		{
			return iter.GetQueueSize();
		}

		/// <summary>
		/// Sets the maximum queue size for the iterator queue.
		/// </summary>
		/// <param name="qSize">queue size.</param>
		public void SetQueueSize(int qSize) 
		{
			iter.SetQueueSize(qSize);
		}
	
		/// <summary>
		/// Gets the overflow policy for the iterator queue.
		/// </summary>
		public int GetOverflowPolicy() 
		{
			return iter.GetOverflowPolicy();
		}

		/// <summary>
		/// Sets the overflow policy for the iterator queue.
		/// </summary>
		public void SetOverflowPolicy(int policy) 
		{
			iter.SetOverflowPolicy(policy);
		}

		/// <summary>
		/// Gets the timeout for the iterator.
		/// </summary>
		public int GetTimeout() 
		{
			return iter.GetTimeoutSeconds();
		}

		/// <summary>
		/// Sets the timeout for the iterator.
		/// </summary>
		/// <param name="timeout">Timeout period.</param>
		public void SetTimeout(int timeout) 
		{
			iter.SetTimeoutSeconds(timeout);
		}

        public OperationIterator GetQueue()
        {
            FeedBase l_item = iter;
            return l_item as OperationIterator;
        }

		/// <summary>
		/// Tests whether there are any more items, waiting without a time limit.
		/// </summary>
		public bool HasNext() 
		{
			bool r = iter.TryWaitForItem(-1);
			return r;
		}


		/// <summary>
		/// Tests whether there are any more items, waiting up to the given timeout.
		/// </summary>
		public bool HasNext(int timeout) 
		{
			bool r = iter.TryWaitForItem(timeout);
			return r;
		}

		/// <summary>
		/// Returns the next item.
		/// </summary>
		public RSBItem Next() 
		{
			Object l_item = iter.ReadNextItem();

			return (RSBItem)l_item;
		}

		/// <summary>
		/// Pushes the specified context into the queue of the iterator.
		/// </summary>
		public void Push(RSBContext ctxToPush) 
		{
			iter.SendNextItem(ctxToPush);
		}

		/// <summary>
		/// Signals that the client is finished pulling items off the iterator.
		/// </summary>
		public void End() 
		{
			iter.HandleWorkerError(null);
		}

		/// <summary>
		/// Signals that the client is finished pulling items off the iterator,
		/// passing on the given error.
		/// </summary>
		public void End(RSBException b) 
		{
			iter.HandleWorkerError(b);
		}

		/// <summary>
		/// Returns an item that represents the current status of the iterator.
		/// </summary>
		public RSBItem GetStatus() 
		{
			RSBItem status = (RSBItem)iter.GetStatus();
			return status;
		}

		///<summary>Tests the iterator to see if it has finished.</summary>
		public bool IsFinished() 
		{
			bool bIsFinished = iter.IsFinished();
			return bIsFinished;
        }

        public System.Collections.Generic.IEnumerator<RSBItem> GetEnumerator()
        {
            object l_ret_val = new ItemEnumerator(iter);
            return l_ret_val as System.Collections.Generic.IEnumerator<RSBItem>;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            object l_ret_val = GetEnumerator();
            return l_ret_val as System.Collections.IEnumerator;
        }

        public sealed class ItemEnumerator : System.Collections.Generic.IEnumerator<RSBItem>
        {
            private OperationIterator l_iter;
            private RSBItem m_value;
            public ItemEnumerator(OperationIterator it)
            {
                l_iter = it;
                m_value = (RSBItem)null;
            }
            #region IEnumerator<rSBItem> Members
            public RSBItem Current
            {
                get { return m_value; }
            }

            #endregion
            #region IDisposable Members
            public void Dispose()
            {
                try
                {
                    l_iter.HandleWorkerError(null);
                }
                catch (RSBException)
                {
                }
            }

            #endregion
            #region System.Collections.IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get { return m_value; }
            }

            public bool MoveNext()
            {
                if (l_iter.TryWaitForItem(-1))
                {
                    m_value = l_iter.ReadNextItem() as RSBItem;
                    return true;
                }
                else
                {
                    m_value = (RSBItem)null;
                    return false;
                }
            }

            public void Reset()
            {
                throw new RSBException("rsb:iterator", "Reset is not supported.");
            }
            #endregion
        }

    }
}
