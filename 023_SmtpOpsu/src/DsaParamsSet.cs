/*
 * Combines the key handle, encoding and EC parameter contracts, and adds an EcPoint accessor.
 */
namespace SmtpOpsu
{
    internal interface DsaParamsSet : IKeyHandle, IEncodableKey, IEcKeyData
    {
        EcPoint Point();
    }
}
