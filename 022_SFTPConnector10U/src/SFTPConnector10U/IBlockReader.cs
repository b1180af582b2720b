/*
 * Declares a write of a named buffer range and a check for whether writing is enabled.
 */
using System;
namespace SFTPConnector10U {
    public interface IBlockReader {
        void WriteDataFile(string name, Byte[] buffer, int offset, int count);

        Boolean IsEnabled();
    }
}
