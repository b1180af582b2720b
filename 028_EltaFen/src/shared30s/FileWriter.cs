/*
 * Opens a write-only stream for a path, appending or truncating, and stores it in akl; every
 * constructor chains into the path, append and share overload, which turns any open failure into
 * an IOException.
 */
using System;

namespace shared30s {
	using System.IO;
	using System.Net;

	internal sealed class FileWriter : WriterBase {
		internal FileWriter(FileOpener opener)
			: this(opener.xH(), false) {
		}

		internal FileWriter(FileOpener opener, bool append)
			: this(opener.xY(), append) {
		}

		internal FileWriter(string path)
			: this(path, false) {
		}

		/// <summary>
		/// Sharing defaults to FileShare.None.
		/// </summary>
		internal FileWriter(string path, bool append)
			: this(path, append, FileShare.None) {
		}

		internal FileWriter(string path, bool append, FileShare share) {
			try {
				akl = FileOpener.u(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
			} catch (Exception e) {
				// The caught exception is kept as the inner exception.
				throw new IOException(MessageFormatter.K<Exception>(e, 510, 'ƹ'), e as Exception);
			}
		}

		static internal string ReadStatusText<TResponse>(TResponse response, short seed, int key) where TResponse : HttpWebResponse {
			return response.StatusDescription;
		}

		internal sealed class WriterState {
			internal WriterSettings Primary;
			internal WriteTarget Secondary;
		}
	}
}
