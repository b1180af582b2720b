using System;
using System.IO;

namespace shared30l
{
    /// <summary>
    /// Encodes and decodes as a big integer.
    /// </summary>
    internal sealed class FileTimestampSetter : Asn1BigInteger
    {
        public FileTimestampSetter()
        {
        }

        /// <summary>
        /// The two int arguments are ignored.
        /// </summary>
        internal static void SetLastWriteTime(FileSystemInfo info, DateTime time, int guard1, int guard2)
        {
            info.LastWriteTime = time;
        }
    }
}
