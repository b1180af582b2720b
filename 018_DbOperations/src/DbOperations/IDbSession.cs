/*
 * Contract for a database session: get and set the connection string, database, data source, user
 * and timeout; read the server version; create commands; expose the ADO.NET connection; open and
 * close.
 */
using System.Data;

namespace DbOperations
{
    public interface IDbSession
    {
        string GetConnectionString();
string GetDatabase();
string GetDataSource();
string GetUserName();
int GetTimeout();
string GetServerVersion();
DbCommandBase CreateCommand();
System.Data.IDbConnection GetUnderlyingConnection();
void SetConnectionString(string p0);
void SetDatabase(string p0);
void SetDataSource(string p0);
void SetUserName(string p0);
void SetTimeout(int p0);
void Open();
void Close();
    }
}
