/*
 * Minimal sink holding only the code-and-message OnResult that several other sinks here also
 * declare.
 */
namespace QuadeRix {
    internal interface IStatusSink2 {
        void OnResult(int code, string message);
    }
}
