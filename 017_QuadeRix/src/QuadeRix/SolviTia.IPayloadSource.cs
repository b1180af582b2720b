/*
 * A single accessor that returns a byte array.
 */
namespace QuadeRix {
    internal interface IPayloadSource {
        byte[] GetPayload();
    }
}
