namespace SyleNia
{
    internal interface IFileListing
    {
        string[] GetEntries();

        bool HasMore();
    }
}
