namespace SyleNia
{
    internal interface IChainProvider
    {
        BigNumber GetModulus();
    }
}
