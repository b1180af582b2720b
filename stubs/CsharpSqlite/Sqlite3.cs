// Stand-in for the engine class of the managed C# SQLite port (Community.CsharpSqlite.Sqlite3), which
// neither NuGet nor Debian serves: only the parser-state type that SqlStatement names. SQL runs on the
// engine of System.Data.SQLite.
namespace Community.CsharpSqlite
{
    public partial class Sqlite3
    {
        public class Parse
        {
        }
    }
}
