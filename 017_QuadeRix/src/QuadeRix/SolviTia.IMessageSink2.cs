/*
 * Internal sink for a result given as a code and a message, and for a batch report carrying a
 * string array.
 */
namespace QuadeRix {
    internal interface IMessageSink2 {
        void OnResult(int code, string message);
        void ReportBatch(string name, string value, string[] items);
    }
}
