namespace SyleNia
{
    internal interface IFilter
    {
        bool Accept(
            FileHandle file,
            string name);
    }
}
