/*
 * Collects all written data in an in-memory byte buffer and stores it only when Close runs, so a
 * stream that is never closed stores nothing. The first constructor targets the ASP.NET
 * application cache: a key, an expiry in minutes, a priority name and a dependency file list. The
 * second targets a file: a path and the context used to reach the file service.
 */
using System;
using System.Web;
using System.Web.Caching;

using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class CacheWriteStream : StreamAdapter2
	{
		/// <summary>
		/// When minutes is 10, the entry expires 10 minutes after Close. When it is 0 or less, the
		/// entry has no absolute expiry and is inserted with the priority kept in Key. Priority is
		/// used only in that case.
		/// </summary>
		public CacheWriteStream(string cacheKey, int minutes, string priority, string dependencyFiles)
		{
			this.expiry = new ExtendedCertificatesAndCertificates.Holder();
			this.buffer = null;
			this.expiry.Value = 0;
			this.Key = "";
			this.dependencyFiles = null;
			this.cacheKey = null;
			this.useMemoryCache = true;
			this.context = null;
			this.filePath = null;
			this.buffer = new ByteBuffer3();
			this.expiry.Value = minutes;
			this.dependencyFiles = dependencyFiles;
			this.cacheKey = cacheKey;
			this.Key = priority;
		}

		/// <summary>
		/// Setting useMemoryCache to false sends Close down the file branch.
		/// </summary>
		public CacheWriteStream(string filePath, BusContext context)
		{
			this.expiry = new ExtendedCertificatesAndCertificates.Holder();
			this.buffer = null;
			this.expiry.Value = 0;
			this.Key = "";
			this.dependencyFiles = null;
			this.cacheKey = null;
			this.useMemoryCache = true;
			this.context = null;
			this.filePath = null;
			this.useMemoryCache = false;
			this.buffer = new ByteBuffer3();
			this.context = context;
			this.filePath = filePath;
		}

		public string GetFilePath()
		{
			return this.filePath;
		}

		public string GetCacheKey()
		{
			return this.cacheKey;
		}

		/// <summary>
		/// True only for streams made with the cache-key constructor.
		/// </summary>
		public bool IsCacheable()
		{
			return this.useMemoryCache;
		}

		public void SetFilePath(string path)
		{
			this.filePath = path;
		}

		public void SetCacheKey(string key)
		{
			this.cacheKey = key;
		}

		/// <summary>
		/// Each item in the list from ValueConverter.di(files, ",") is passed through
		/// ValueConverter.dV together with the context to give one path. The single CacheDependency
		/// built from all the paths removes the entry when any of those files changes.
		/// </summary>
		public static CacheDependency CreateDependency(string files, BusContext context)
		{
			object list = ValueConverter.di(files, ",");
			string[] paths = new string[(list as ObjectList).t()];
			for (int i = 0; i < (list as ObjectList).t(); i++)
			{
				paths[i] = ValueConverter.dV(context, (string)(list as ObjectList).v(i));
			}
			return new CacheDependency(paths);
		}

		/// <summary>
		/// HttpContext.Current must be non-null on the cache branch, so Close has to run during a
		/// request. A null cacheKey in cache mode, or a null filePath in file mode, throws the
		/// bytes away.
		/// </summary>
		public override void Close()
		{
			byte[] data = this.buffer.ToArray();
			bool flag = this.useMemoryCache;
			if (flag)
			{
				flag = (this.cacheKey != null);
				if (flag)
				{
					CacheDependency cacheDependency = null;
					flag = (this.dependencyFiles != null);
					if (flag)
					{
						cacheDependency = CacheWriteStream.CreateDependency(this.dependencyFiles, this.context);
					}
					flag = (this.expiry.Value > 0);
					if (flag)
					{
						HttpContext.Current.Cache.Insert(this.cacheKey, data, cacheDependency, DateTime.Now.AddMinutes((double)this.expiry.Value), Cache.NoSlidingExpiration);
					}
					else
					{
						HttpContext.Current.Cache.Insert(this.cacheKey, data, cacheDependency, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheElement.ToCachePriority(this.Key), null);
					}
				}
			}
			else
			{
				flag = (this.filePath != null);
				if (flag)
				{
					RSBFileService fileService = this.context.CreateServiceByName("file.service") as RSBFileService;
					try
					{
						StreamAdapter2 output = fileService.OpenWrite(this.filePath, "wf", true) as StreamAdapter2;
						output.WriteBytes(data, 0, data.Length);
						output.Close();
					}
					catch (RSBException ex)
					{
						throw new System.IO.IOException(ex.GetMessage());
					}
				}
			}
		}

		/// <summary>
		/// Writes only append to the buffer, and nothing is stored before Close.
		/// </summary>
		public override void Write(byte[] data)
		{
			this.buffer.Append(data);
		}

		public override void Write(int value)
		{
			this.buffer.AppendInt32(value);
		}

		internal static string FormatMessage<T0, T1>(T0 format, T1 argument, short key1, int key2) where T0 : class
		{
			return string.Format((string)(object)format, (object)argument);
		}

		private ByteBuffer3 buffer;

		private string dependencyFiles;

		private string cacheKey;

		private bool useMemoryCache;

		private BusContext context;

		private string filePath;

		private ExtendedCertificatesAndCertificates.Holder expiry;
	}
}
