namespace SyleNia
{
    internal interface IChainReader : IChainSetProvider, PublicKey2, IByteSource
    {
        BigNumber GetPublicValue();
    }
}
