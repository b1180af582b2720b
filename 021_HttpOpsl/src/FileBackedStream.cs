/*
 * Opens a file as a read-only stream adapter, from either a path or a FileHandle's path, while
 * still letting others read and write the file.
 */
#define TRIAL
#define STANDARD
using System;
using System.IO;

namespace HttpOpsl {
    sealed class FileBackedStream : StreamAdapter {
        internal FileBackedStream(FileHandle c) : this(c.GetPath()) {
        }

        internal FileBackedStream(string c) {
            try
            {
                stream = FileHandle.OpenStream(c, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch(System.IO.IOException)
            {
                // IOException is rethrown as is, keeping its stack trace.
                throw;
            }
            catch(System.Exception c7)
            {
                // Any other failure is wrapped in IOException with the original as inner
                // exception, so construction fails only with IOException.
                throw new System.IO.IOException(ExceptionHelper.L(c7, 210, 'î'), c7);
            }
        }

        internal sealed class DataHolder {
            internal byte[] Data = default;

            internal DataHolder() {
            }
        }
    }
}
