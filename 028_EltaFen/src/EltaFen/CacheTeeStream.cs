/*
 * Sends every write and flush to a target stream and also to a CacheWriteStream, so a response is
 * delivered and cached in one pass. Close closes both sides. CloseCache ends only the cache side,
 * and GetCacheStream returns null once the cache has been closed or dropped.
 */
using System;
using System.IO;

using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class CacheTeeStream : StreamAdapter2
	{
		/// <summary>
		/// When true, which is the default, a failed cache write is handed to context.Session.p and
		/// the cache is dropped. When false, the exception reaches the caller.
		/// </summary>
		public bool swallowCacheErrors = true;

		internal sealed class CacheState
		{
			internal bool enabled;
			internal string key;
			internal ConnectionOptions store;
			internal string path;
			internal Formatter headerWriter;
			internal Formatter contentWriter;
			internal Formatter footerWriter;
			internal Formatter bodyWriter;
			internal Formatter trailerWriter;
		}

		public CacheTeeStream(StreamAdapter2 target, CacheWriteStream cache, BusContext context)
		{
			this.target = target;
			this.cache = cache;
			this.context = context;
		}

		/// <summary>
		/// Each side is set to null after it is closed, so a second Close, or any later Flush or
		/// Write, skips it.
		/// </summary>
		public override void Close()
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.Close();
				this.target = null;
			}
			flag = (this.cache != null);
			if (flag)
			{
				this.cache.Close();
				this.cache = null;
			}
		}

		public void CloseCache()
		{
			bool flag = this.cache != null;
			if (flag)
			{
				this.cache.Close();
				this.cache = null;
			}
		}

		public CacheWriteStream GetCacheStream()
		{
			return this.cache;
		}

		public override void Flush()
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.Flush();
			}
			flag = (this.cache != null);
			if (flag)
			{
				this.cache.Flush();
			}
		}

		/// <summary>
		/// The target is written before the cache, so a cache failure never stops response data
		/// that has already gone out. After the cache is dropped, later writes go only to the
		/// target.
		/// </summary>
		public override void Write(byte[] data)
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.Write(data);
			}
			flag = (this.cache != null);
			if (flag)
			{
				flag = this.swallowCacheErrors;
				if (flag)
				{
					try
					{
						this.cache.Write(data);
					}
					catch (Exception ex)
					{
						this.context.Session.p("Could not write to cache stream.", ex);
						this.cache = null;
					}
					return;
				}
				this.cache.Write(data);
			}
		}

		/// <summary>
		/// Uses the same order and cache error handling as the byte-array overload.
		/// </summary>
		public override void Write(int value)
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.Write(value);
			}
			flag = (this.cache != null);
			if (flag)
			{
				flag = this.swallowCacheErrors;
				if (flag)
				{
					try
					{
						this.cache.Write(value);
					}
					catch (Exception ex)
					{
						this.context.Session.p("Could not write to cache stream.", ex);
						this.cache = null;
					}
					return;
				}
				this.cache.Write(value);
			}
		}

		internal static string CombinePath<T0, T1>(T1 first, T0 second, short key1, char key2) where T0 : class where T1 : class
		{
			return Path.Combine((string)(object)first, (string)(object)second);
		}

		private BusContext context = null;

		private StreamAdapter2 target = null;

		private CacheWriteStream cache = null;
	}
}
