namespace SyleNia
{
    internal interface IBlockChainWriter : IBlockWriter
    {
        void SetSink(IBlockWriter sink);
    }
}
