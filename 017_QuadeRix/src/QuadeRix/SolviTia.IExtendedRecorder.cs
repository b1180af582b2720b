/*
 * Adds to IFileErrorSink one flag write that takes a name, a value and three booleans.
 */
namespace QuadeRix {
    internal interface IExtendedRecorder : IFileErrorSink {
        void WriteFlags(string name, string value, bool first, bool second, bool third);
    }
}
