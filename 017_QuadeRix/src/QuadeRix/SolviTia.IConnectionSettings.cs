/*
 * Public contract for connection parameters as get/set pairs for server, database, user, password
 * and port. It also offers open and close, a command factory and access to the underlying
 * IDbConnection.
 */
namespace QuadeRix {
    public interface IConnectionSettings {
        string GetServer();
        void SetServer(string server);
        string GetDatabase();
        void SetDatabase(string database);
        string GetUser();
        void SetUser(string user);
        string GetPassword();
        void SetPassword(string password);
        int GetPort();
        void SetPort(int port);
        /// <summary>
        /// Unlike the other settings, schema has a getter but no setter in this contract.
        /// </summary>
        string GetSchema();
        void Open();
        void Close();
        DbCommandBase CreateCommand();
        System.Data.IDbConnection GetConnection();
    }
}
