/*
 * Carries out each file-service call by choosing a backend from the path and delegating to it.
 * GetService builds a new backend on every call, so the router keeps no per-path state, only the
 * request context needed for local files. Methods declared by ExpressionEvaluator cast the chosen
 * backend, which throws InvalidCastException if that backend is not an ExpressionEvaluator.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class FileServiceRouter : ExpressionEvaluator, RSBFileService
	{
		private static string servicePrefix = "SP";
		private RequestContext context;
		
		public FileServiceRouter(RequestContext context)
		{
			this.context = context;
		}

		public System.IO.Stream Open(string path, string mode, bool truncate)
		{
			RSBFileService service = GetService(path);
			System.IO.Stream stream = service.Open(path, mode, truncate);
			return stream;
		}

		public System.IO.Stream OpenWrite(string path, string mode, bool truncate)
		{
			RSBFileService service = GetService(path);
			System.IO.Stream stream = service.OpenWrite(path, mode, truncate);
			return stream;
		}

		public void Move(string source, string target)
		{
			RSBFileService service = GetService(source);
			service.Move(source, target);
		}

		/// <summary>
		/// Like Move, renaming is routed by the source path alone, and the target is passed through
		/// unchanged.
		/// </summary>
		public void RenameFile(string source, string target, string options)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(source);
			service.RenameFile(source, target, options);
		}

		public void Delete(string path)
		{
			RSBFileService service = GetService(path);
			service.Delete(path);
		}

		/// <summary>
		/// The copy runs on the backend chosen from the source path.
		/// </summary>
		public void CopyFile(string source, string target, string options)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(source);
			ExpressionEvaluator targetService = (ExpressionEvaluator)GetService(target);
			service.CopyFile(source, target, options);
		}

		public void RemoveFile(string path, string options)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(path);
			service.RemoveFile(path, options);
		}

		public void CreateDir(string path)
		{
			RSBFileService service = GetService(path);
			service.CreateDir(path);
		}

		public void EnsureDirectory(string path, string options)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(path);
			service.EnsureDirectory(path, options);
		}

		public string GetFileName(string path)
		{
			RSBFileService service = GetService(path);
			string fileName = service.GetFileName(path);
			return fileName;
		}

		public long GetLastModified(string path)
		{
			RSBFileService service = GetService(path);
			long modified = service.GetLastModified(path);
			return modified;
		}

		private RSBFileService GetService(string path)
		{
			Uri uri = null;

            bool matches = Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri);
			if (matches == true)
			{
                matches = uri.IsAbsoluteUri == true && !uri.IsFile;
				if (matches == false)
				{
					return new LocalFileService(context);
				}


                matches = uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
				if (matches == true)
				{
					return new HttpFileService();
				}

                matches = uri.Scheme == "mscs" || uri.Scheme == "mscss";
				if (matches == true)
				{
					return new SecureFileService();
				}

                matches = uri.Scheme == "s3" || uri.Scheme == "s3s";
                if (matches == true)
				{
					return new S3FileService();
				}

				throw new NotSupportedException("URI scheme not supported by File Service");
			}

			return new LocalFileService(context);
		}

		public FileEntry[] ListEntries(string path, string pattern, string type)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(path);
			FileEntry[] entries = service.ListEntries(path, pattern, type);
			return entries;
		}

		public bool FileExists(string path, string options)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(path);
			bool exists = service.FileExists(path, options);
			return exists;
		}

		public string GetEntryType(string path, string options)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(path);
			string type = service.GetEntryType(path, options);
			return type;
		}

		public string GetParentPath(string path)
		{
			ExpressionEvaluator service = (ExpressionEvaluator)GetService(path);
			string parent = service.GetParentPath(path);
			return parent;
		}
	}
}
