/*
 * Opens a file read-only as the base stream, rethrowing any failure as an IOException.
 */
using System;
using System.IO;

namespace AS2Connector34y {
	internal sealed class FileStreamHolder:StreamWrapper {
		internal FileStreamHolder(string a) {
			try {
				this.BaseStream = ManagedFile.OpenStream(a, FileMode.Open, FileAccess.Read, FileShare.Read);
			} catch (Exception d) {
				throw new IOException(d.Message, d);
			}
		}
	}
}
