namespace SyleNia
{
    internal interface IChainSet
    {
        BigNumber GetPrime();
        BigNumber GetSubprime();
        BigNumber GetGenerator();
    }
}
