namespace SyleNia
{
    internal interface IChainSetProvider
    {
        IChainSet GetParameters();
    }
}
