/*
 * Extends ILineSink with a prompt callback carrying a writable accept array, a status callback,
 * and four name-value callbacks.
 */
using System;
namespace SFTPConnector10U {
    public interface ISessionSink : ILineSink
    {
        void OnPrompt(string name, string text, Boolean[] accept);

        void OnStatus(int code, String text);

        void OnEntry(String name, String value, String text);

        void OnPair(String name, String value);

        void OnField(String name, String value);

        void OnValue(String name, String value);
    }
}
