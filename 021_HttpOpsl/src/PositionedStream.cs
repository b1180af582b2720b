/*
 * Abstract base whose subclasses fix the byte order used to write and read a long through a byte
 * array.
 */
namespace HttpOpsl {
    internal abstract class PositionedStream {
        public abstract void Write(long p0, byte[] p1, int p2, int p3);

        public abstract long Read(byte[] p0, int p1, int p2);

        protected PositionedStream() { }
    }
}
