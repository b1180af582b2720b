/*
 * Holds a connection name paired with its connection string as a plain mutable pair. The
 * constructor stores both values as given, and either property can later replace them without any
 * checks.
 */
namespace System.Data.RSSBus.Excel
{
    public class ConnectionInfo
    {
        private string _connectionName;
        private string _connectionString;


        public ConnectionInfo(string cname, string cstring)
        {
            _connectionName = cname;
            _connectionString = cstring;
        }

        public string ConnectionName
        {
            get { return this._connectionName; }
            set { this._connectionName = value; }
        }

        public string ConnectionString
        {
            get { return this._connectionString; }
            set { this._connectionString = value; }
        }
    }
}
