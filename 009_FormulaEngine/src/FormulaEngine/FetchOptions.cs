/*
 * Settings bag for a fetch. Every string starts null, Priority starts at -1, and the timeout
 * defaults to 60 seconds.
 */
namespace FormulaEngine
{
    internal sealed class FetchOptions
    {
        public int Priority = -1;
        public string Name = null;
        public string Url = null;
        public string UserName = null;
        public string Password = null;
        public string Proxy = null;
        public string Realm = null;

        public int TimeoutSeconds = 60;

        public FetchOptions()
        {
        }
    }

}
