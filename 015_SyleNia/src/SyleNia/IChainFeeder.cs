namespace SyleNia
{
    internal interface IChainFeeder : PublicKey2, IByteSource, IChainProvider
    {
        BigNumber GetPublicExponent();
    }
}
