namespace SyleNia
{
    internal interface IChainManager : IChainSource, IPrivateKey, IByteSource, IChainProvider
    {
        BigNumber GetPublicExponent();

        BigNumber GetPrimeP();

        BigNumber GetPrimeQ();

        BigNumber GetExponentP();

        BigNumber GetExponentQ();

        BigNumber GetCoefficient();
    }
}
