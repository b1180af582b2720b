using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>One entry of a remote directory listing, as RaiseDirEntry reports it: the raw
	/// listing line, the file name, whether it is a directory, the size and the time text.
	/// </summary>
	internal sealed class TransferRecord : EdiNodeBase
	{
		private string entry;

		private string fileName;

		private bool isDirectory;

		private long fileSize;

		private string fileTime;

		internal TransferRecord()
		{
		}

		internal TransferRecord(string entry, string fileName, bool isDirectory, long fileSize, string fileTime)
		{
			this.entry = entry;
			this.fileName = fileName;
			this.isDirectory = isDirectory;
			this.fileSize = fileSize;
			this.fileTime = fileTime;
		}

		public string GetLabel()
		{
			return entry;
		}

		public string GetOsMajorVersion()
		{
			return fileName;
		}

		public long GetSize()
		{
			return fileSize;
		}

		public string GetNote()
		{
			return fileTime;
		}

		public bool GetIsActive()
		{
			return isDirectory;
		}

		/// <summary>Hashes the data with the given algorithm (the MD4 and MD5 digests of NTLM).</summary>
		internal static byte[] ComputeDigest<T0>(T0 algorithm, byte[] data, int key1, int key2) where T0 : HashAlgorithm
		{
			return algorithm.ComputeHash(data);
		}
	}
}
