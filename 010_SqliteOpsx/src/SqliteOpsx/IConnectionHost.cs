using System;
using System.Data;

namespace SqliteOpsx
{
    /// <summary>
    /// A database connection with its settings, as the statements and commands use it;
    /// DbConnectionBase implements it.
    /// </summary>
    public interface IConnectionHost
    {
        void SetProvider(String value);
        void SetDataSource(String value);
        void SetUserId(String value);
        void SetPassword(String value);
        int GetState();
        void Open();
        void Close();
        IDbConnection GetConnection();
        DbCommandBase CreateCommand();
    }
}
