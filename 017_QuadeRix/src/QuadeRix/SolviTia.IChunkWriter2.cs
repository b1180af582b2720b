/*
 * Single-method byte sink taking a buffer with an offset and a count, the same slice shape as
 * Stream.Write.
 */
namespace QuadeRix {
    internal interface IChunkWriter2 {
        void WriteChunk(byte[] buffer, int offset, int count);
    }
}
