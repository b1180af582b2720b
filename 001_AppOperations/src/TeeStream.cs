/*
 * Sends each write to a primary stream and then to a cache stream. Errors from the primary
 * propagate. When ignoreErrors is true, a cache error is logged and the cache is dropped, and
 * output continues without it. ToArray2 closes and detaches only the cache, so the cache copy can
 * be finished while the primary stays open.
 */
using System;

namespace App.Operations
{
	// Two cache Streams tied together
	internal sealed class TeeStream : StreamAdapter
	{
		// Data Members.
		private RequestContext context = null;
		/// <summary>
		/// When false, cache write errors propagate to the caller.
		/// </summary>
		public bool ignoreErrors = true;
		private StreamAdapter primary = null;
		private StreamAdapter cache = null;

		// Constructor.
		public TeeStream(StreamAdapter primary, StreamAdapter cache, RequestContext context): base()
		{
			this.primary = primary;
			this.cache = cache;
			this.context = context;
		}

		// Override Methods.
		public override void Close()
		{
			// Each side is closed once and then nulled, so a second Close does nothing.
			if (primary != null) 
			{
				primary.Close();
				primary = null;
			}
			if (this.cache != null) 
			{
				this.cache.Close();
				this.cache = null;
			}
		}

		public void ToArray2()
		{
			if (this.cache != null) 
			{
				this.cache.Close();
				this.cache = null;
			}
		}

		public override void Flush()
		{
			if (primary != null)
			{
				primary.Flush();
			}
			if (this.cache != null)
			{
				this.cache.Flush();
			}
		}

		/// <summary>
		/// The primary is written first, so an exception from it means the cache never sees that
		/// data.
		/// </summary>
		public override void Write(byte[] data)
		{
			if (primary != null) 
			{
				primary.Write(data);
			}
			
			if (this.cache != null) 
			{
				if (this.ignoreErrors)
				{
					try 
					{
						this.cache.Write(data);
					}
					catch (System.Exception e)
					{
						this.context.ata.sr("Could not write to cache stream.", e);
						// Dropping the cache makes every later write go to the primary only.
						this.cache = null;
					}
				}
				else
				{
					this.cache.Write(data);
				}
			}
		}

		/// <summary>
		/// Only this overload and Write(byte[]) are sent to both streams.
		/// </summary>
		public override void Write(int value)
		{
			if (primary != null) 
			{
				primary.Write(value);
			}
			if (this.cache != null) 
			{
				if (this.ignoreErrors)
				{
					try 
					{
						this.cache.Write(value);
					}
					catch (System.Exception e)
					{
						this.context.ata.sr("Could not write to cache stream.", e);
						this.cache = null;
					}
				}
				else
				{
					this.cache.Write(value);
				}
			}
		}
	}
}
