namespace SyleNia
{
    internal interface IChainSource : IPrivateKey, IByteSource, IChainProvider
    {
        BigNumber GetPrivateExponent();
    }
}
