namespace QuadeRix {
	/// <summary>
	/// Reads a file from its start; the file may be read by others while this stream holds it.
	/// </summary>
	internal sealed class FileReadStream : StreamWrapper {
		internal sealed class NameRegistry {
			internal int e;
			internal TextBuffer2 q;
		}
		internal FileReadStream(FileWrapper file) : this(file.GetPath()) {
		}
		internal FileReadStream(string path) {
			try {
				baseStream = FileWrapper.OpenStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			} catch (System.Exception ex) {
				throw new System.IO.IOException(ExceptionMessageReader.GetExceptionMessage<System.Exception>(ex, 650, 729), ex);
			}
		}
	}
}
