/*
 * Opens a file for writing; every constructor chains to the last, defaulting to overwrite and no
 * sharing.
 */
namespace QuadeRix {
	internal sealed class FileWriteStream : StreamWrapper {
		internal FileWriteStream(FileWrapper file) : this(file.GetPath(), false) {
		}
		internal FileWriteStream(FileWrapper file, bool append) : this(file.GetPathOrFallback(), append) {
		}
		internal FileWriteStream(string path) : this(path, false) {
		}
		internal FileWriteStream(string path, bool append) : this(path, append, System.IO.FileShare.None) {
		}
		internal FileWriteStream(string path, bool append, System.IO.FileShare share) {
			try {
				// Append writes after existing content; otherwise Create empties or creates the
				// file.
				baseStream = FileWrapper.OpenStream(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
			} catch (System.Exception ex) {
				// Any failure is rethrown as an IOException, keeping the original as its inner
				// exception.
				throw new System.IO.IOException(ExceptionMessageReader.GetExceptionMessage<System.Exception>(ex, 650, 729), ex);
			}
		}
	}
}
