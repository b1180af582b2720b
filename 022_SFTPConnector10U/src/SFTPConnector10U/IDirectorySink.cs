/*
 * Extends ILineSink with callbacks for reply, I/O and status codes, errors, headers, directory
 * entries with owner and group, percent progress, and raw data blocks tagged with a direction and
 * a 64-bit offset.
 */
using System;
namespace SFTPConnector10U {
    public interface IDirectorySink : ILineSink

    {
        void OnReplyCode(int code, String text);

        void OnIoCode(int code, string text);

        void OnStatusCode(int code);

        void OnError(int code, string text);

        void OnHeader(string name, string value);

        void OnEntry(String name, String path, String owner, String group, String modified, Boolean isDirectory);

        void OnProgress(int percent);

        void OnDataBlock(int direction, Int64 offset, int length, Byte[] data);
    }
}
