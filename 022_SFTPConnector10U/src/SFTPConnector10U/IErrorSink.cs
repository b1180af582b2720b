/*
 * Declares callbacks for an error code with text, a header pair, and named values given singly or
 * as an array.
 */
namespace SFTPConnector10U {
    public interface IErrorSink
    {
        void OnError(int code, string text);

        void OnHeader(string name, string value);

        void OnValue(string name, string value);

        void OnValues(string name, string[] values);
    }
}
