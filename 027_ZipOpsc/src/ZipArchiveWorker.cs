using System;
using System.IO;
using FenreNix;

namespace ZipOpsc
{
	/// <summary>
	/// The GZIP worker of ArchiveWrapper and of the tar worker's .tar.gz input, on the archive
	/// engine's GZipInputStream and GzipWriter. The archive is a file (ResetArchive) or a stream
	/// (SetInputStream, SetOutputStream); SetFileName names the one file it holds. PrepareFiles
	/// reads the header: the stored name (GetFileName) and the modified time in milliseconds
	/// since 1970 (GetCompressedSize). Extract and CreateArchive write the inflated file to the
	/// output stream or to the named file in the output path; Compress writes the named file as
	/// the archive. The engine's errors come out as ZipException.
	/// </summary>
	internal sealed class ZipArchiveWorker : IDisposable
	{
		private readonly IBlockWriter progress;
		private string archivePath = "";
		private string fileName = "";
		private string outputPath = "";
		private int level = 4;
		private int mode;
		private long modified;
		private ReadStream input;
		private ReadStream output;
		private bool aborted;

		public ZipArchiveWorker(object sink, object owner)
		{
			progress = owner as IBlockWriter;
		}

		public void ResetArchive(string path) { archivePath = path; }
		public void j(int value) { level = value; }
		public void SetMode(int value) { mode = value; }
		public void SetOutputPath(string path) { outputPath = path; }
		public void SetTempPath(string path) { SetFileName(path); }
		public void SetFileName(string name) { fileName = name; }
		public string GetFileName() { return fileName; }
		public long GetCompressedSize() { return modified; }
		public void SetInputStream(ReadStream stream) { input = stream; }
		public void SetOutputStream(ReadStream stream) { output = stream; }
		public void SetStreamHandle(ReadStream stream) { output = stream; }
		public string y(string name) { throw new ZipException(202, "Unknown config property name \"" + name + "\"."); }
		public void Abort() { aborted = true; }
		public void Dispose() { }

		private GZipInputStream OpenInput()
		{
			if (input == null && archivePath == "") throw new ZipException(119, "A valid archive filename must be specified.");
			GZipInputStream gzip = new GZipInputStream(input ?? new ReadStream(new FileStream(archivePath, FileMode.Open, FileAccess.Read)));
			gzip.ReadHeader();
			return gzip;
		}

		public void PrepareFiles()
		{
			try
			{
				GZipInputStream gzip = OpenInput();
				string stored = gzip.SkipHeaderByte();
				fileName = !string.IsNullOrEmpty(stored) ? stored : Path.GetFileNameWithoutExtension(archivePath);
				modified = gzip.GetModifiedMillis();
				if (input == null) gzip.Close();
			}
			catch (CodecException error) { throw new ZipException(error.GetCode(), error.Message); }
		}

		public void Extract() { CreateArchive(); }

		public void CreateArchive()
		{
			try
			{
				GZipInputStream gzip = OpenInput();
				Stream target = output != null ? (Stream)output : new FileStream(Path.Combine(outputPath, fileName), FileMode.Create);
				byte[] buffer = new byte[8192];
				int count;
				while (!aborted && (count = gzip.Read(buffer, 0, buffer.Length)) > 0)
				{
					target.Write(buffer, 0, count);
					if (progress != null) progress.WriteBlock(buffer, 0, count);
				}
				if (output == null) target.Close();
				if (input == null) gzip.Close();
			}
			catch (CodecException error) { throw new ZipException(error.GetCode(), error.Message); }
		}

		public void Compress()
		{
			try
			{
				ReadStream target = output ?? new ReadStream(new FileStream(archivePath, FileMode.Create));
				GzipWriter gzip = new GzipWriter(target);
				gzip.SetFileName(Path.GetFileName(fileName));
				gzip.SetModificationTime(DateTimeConverter.ToUnixMilliseconds(File.GetLastWriteTime(fileName).Ticks));
				byte[] data = File.ReadAllBytes(fileName);
				gzip.Write(data, 0, data.Length);
				gzip.Close();
			}
			catch (CodecException error) { throw new ZipException(error.GetCode(), error.Message); }
		}
	}
}
