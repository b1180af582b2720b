using System;
using System.Collections;
using System.IO;

namespace FenreNix
{
	/// <summary>
	/// The output of a decoder that splits what it writes into files of at most maxFileSize bytes
	/// each (path.1, path.2 ...; one file, path itself, when maxFileSize is 0); t() tells how many
	/// files it wrote. It also holds the list and type helpers that this part's codecs,
	/// certificates and archives call.
	/// </summary>
	internal class CollectionHelper : ByteSink
	{
		private string path;
		private long maxFileSize;
		private bool overwrite;
		private int fileCount;
		private long written;

		internal CollectionHelper(string path, long maxFileSize, bool overwrite) {
			this.path = path;
			this.maxFileSize = maxFileSize;
			this.overwrite = overwrite;
		}

		public int t() {
			return fileCount;
		}

		public override void Write(byte[] buffer, int offset, int length) {
			while (length > 0) {
				if (wrappedStream == null || (maxFileSize > 0 && written >= maxFileSize)) {
					NextFile();
				}
				int count = maxFileSize > 0 ? (int) Math.Min(length, maxFileSize - written) : length;
				wrappedStream.Write(buffer, offset, count);
				written += count;
				offset += count;
				length -= count;
			}
		}

		private void NextFile() {
			Close();
			fileCount++;
			string name = maxFileSize > 0 ? path + "." + fileCount : path;
			wrappedStream = new FileStream(name, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write);
			written = 0;
		}

		internal static int Add<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : ArrayList {
			return list.Add(item);
		}

		internal static int AddItem<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : ArrayList {
			return list.Add(item);
		}

		internal static int K<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : ArrayList {
			return list.Add(item);
		}

		internal static Type FindType<T0>(T0 typeName, char key1, int key2) where T0 : class {
			return Type.GetType((string) (object) typeName);
		}

		internal static Type O<T0>(T0 typeName, char key1, int key2) where T0 : class {
			return FindType(typeName, key1, key2);
		}

		/// <summary>
		/// A new file name, for a file made in a folder of the caller's.
		/// </summary>
		internal static string M(int key1, int key2) {
			return Path.GetRandomFileName();
		}
	}
}
