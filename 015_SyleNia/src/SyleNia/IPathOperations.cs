namespace SyleNia
{
    internal interface IPathOperations
    {
        void Open(string path);

        void Create(string path);

        void Copy(
            string source,
            string destination,
            string options,
            bool overwrite);

        void Remove(string path);

        void OnStatus(int code, string text);

        void List(string path, string[] entries);

        void Delete(string path);

        void Enter(string path);

        void Leave(string path);

        void Rename(string source, string destination);

        void Move(
            string source,
            string destination,
            string options,
            bool overwrite);

        void Link(string source, string destination);
    }
}
