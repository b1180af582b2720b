/*
 * Internal stream-style writer for named blocks with a length and for indexed text, with an
 * explicit Flush.
 */
namespace QuadeRix {
    internal interface IStreamWriter {
        void WriteStreamBlock(byte[] data, string name, int length);
        void SetStreamText(int index, string text);
        void Flush();
    }
}
