using System.IO;

namespace shared30l
{
/// <summary>
/// Reads a feed from a file.
/// </summary>
internal sealed class FileCallHandler : IContentStore
	{
		#region Static helper functions
		internal static string[] GetResourceNames(System.Reflection.Assembly assembly, int key1, int key2) {
			return assembly.GetManifestResourceNames();
		}
		#endregion

		#region Constants and fields
		private string caching = "";

		private FeedReader feedError = null;
		private string name = "";
		#endregion 

		#region Constructors
		/// <summary>
		/// Constructs an instance of FileType given a URL.
		/// </summary>
		/// <param name="url">The URL of the file.</param>
		public FileCallHandler(string url) {
			name = url;
		}


		/// <summary>
		/// Constructs an instance of FileType given a URL.
		/// </summary>
		/// <param name="url">The URL of the file.</param>
		/// <param name="x">Meaningless.</param>
		public FileCallHandler(string url, bool x) {
			name = url;
		}
		#endregion 

		#region Instance helper functions
		/// <summary>
		/// Sets the path that is appended to the URL.
		/// </summary>
		/// <param name="path"></param>
		public void Open(string path) {
			caching = path;
		}


		/// <summary>
		/// Reads the file and parses its content.
		/// </summary>
		/// <param name="session">The namespace information.</param>
		/// <param name="flag">Not used.</param>
		public void Commit(QuerySession session, bool flag) {
			// The path set by Open is appended to the URL; if Open was never called, the URL is
			// used unchanged.
			string file = name + caching;
			ByteStream reader = null;

			try {
				byte[] buffer = new byte[2048];
				int read = 0;
				string strBuffer;
				string url = file;

				MelmeTro.RSBFileService fs = (MelmeTro.RSBFileService) session.CreateFormatter(ConfigKeys.FileService);
				reader = (ByteStream) fs.Open(url, "r", false);

				feedError = new FeedReader(session);
				// Reading continues until Read returns -1; the chunks of up to 2048 bytes are
				// collected in order and the whole content is parsed once.
				MemoryStream content = new MemoryStream();
				while((read = reader.Read(buffer)) != -1) {
					content.Write(buffer, 0, read);
				}
				byte[] allBytes = content.ToArray();
				strBuffer = ArraySlicer.G(allBytes, 0, allBytes.Length);
				feedError.ParseText(strBuffer);

				// Parse errors are collected by the reader and raised only after the whole file
				// has been read.
				if (feedError.GetErrorCode() != null) {
					throw new MelmeTro.RSBException(feedError.GetErrorCode(), feedError.GetErrorMessage());
				}
			}
			catch (IOException e) {
				// Only I/O errors are wrapped here; script exceptions from the reader pass through
				// unchanged.
				throw new MelmeTro.RSBException("rsb:call", "The feed file " + file + " could not be read because of the following error. " + ServiceException.DescribeException(e));
			}
			finally  {
				try {
					if (reader != null) {
						reader.Close();
					}
				}
				catch (IOException) {}
			}
		}


		/// <summary>
		/// Capabilities are not supported for this feed provider.
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		public OperationDocument Load(QuerySession session) {
			throw new MelmeTro.RSBException("info_not_available", "Info is not available for file calls.");
		}
		#endregion 
	}
}
