namespace SyleNia
{
    internal interface IChainBuilder : IChainSetProvider, IPrivateKey, IByteSource
    {
        BigNumber GetPublicValue();
    }
}
