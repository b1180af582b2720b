/*
 * Abstract base for a database session that stores four string settings and an integer counter
 * through get/set pairs, and holds an IDbConnection that a subclass creates in Open and this class
 * releases in Close. Subclasses supply CreateCommand and override Open. GetServerVersion and
 * GetUnderlyingConnection read the connection field directly, so they see null before Open and
 * after Close. The counter starts at 0 and Close puts it back to 0. Static generic helpers at the
 * end pass their arguments straight to framework calls.
 */
using System;
using System.Data;
using System.Data.Common;

using MelmeTro;

using DbOperations;

namespace DbOperations
{
  public abstract class DbConnectionBase : IDbSession
  {
    public abstract DbCommandBase CreateCommand();

    /// <summary>
    /// Set by a subclass's Open and cleared by Close; GetServerVersion checks it for null, while
    /// GetUnderlyingConnection returns it as it is.
    /// </summary>
    protected IDbConnection Connection = null;

    // Number of connections to the database.
    private int _ConnectionCount = 0;

    private string _Driver;
    private string _Password;
    private string _URL;
    private string _User;

    public DbConnectionBase()
    {
      SetTimeout (0);
    }

    #region Get/Set
    public string GetConnectionString()
    {
      // Returns the value stored by SetConnectionString; the cast through object with as gives
      // back the same string, or null if none was set.
      object co = _Driver;
      return (co as string);
    }

    public void SetConnectionString(string driver)
    {
      this._Driver = driver;
    }

    public string GetUserName()
    {
      // Returns the value stored by SetUserName.
      object co = _Password;
      return (co as string);
    }

    public void SetUserName(string password)
    {
      this._Password = password;
    }

    public string GetDatabase()
    {
      object co = _URL;
      return (co as string);
    }

    public void SetDatabase(string url)
    {
      this._URL = url;
    }

    public string GetDataSource()
    {
      object co = _User;
      return (co as string);
    }

    public void SetDataSource(string user)
    {
      this._User = user;
    }

    public int GetTimeout()
    {
      // Returns the value last passed to SetTimeout: 0 from construction and after Close.
      int rv = _ConnectionCount;
      return rv;
    }

    public void SetTimeout(int connectionCount)
    {
      this._ConnectionCount = connectionCount;
    }

    public string GetServerVersion()
    {
      object co;

      if(Connection != null)
      {
        // Reads the current database name from the open connection; with no connection the method
        // returns null.
        co = Connection.Database;
      }
      else
      {
        co = null;
      }

      return (co as string);
    }
    #endregion Get/Set

    /// <summary>
    /// Empty here; subclasses override it to create and open Connection.
    /// </summary>
    public virtual void Open()
    {
    }

    /// <summary>
    /// Close the connection to the database.
    /// </summary>
    public void Close()
    {
      if(Connection != null)
      {
        Connection.Close();
        // Clearing the field means a second Close finds null and skips the close call.
        Connection = null;
      }
      // Resets the counter so GetTimeout reads 0 once closed.
      SetTimeout(0);
    }

		/// <summary>
    /// Return the IDBConnection object.
    /// </summary>
    /// <returns>The IDBConnection object.</returns>
    public IDbConnection GetUnderlyingConnection()
    {
      object rv = Connection;
      return (IDbConnection)rv;
    }


    internal static void LockConnection<T0>(T0 target, int check1, int check2)
    {
      // Enters the monitor on target and returns while still holding it, so the caller must later
      // call Monitor.Exit on the same object from the same thread.
      System.Threading.Monitor.Enter(target);
    }

    internal static ConnectionState GetConnectionState<T0>(T0 connection, char check1, int check2) where T0 : DbConnection
    {
      ConnectionState state = connection.State;
      return state;
    }

    internal static string SubstringOf<T0>(T0 value, int startIndex, int length, int check1, int check2) where T0 : class
    {
      string text = value as string;
      // Throws NullReferenceException when value is not a string, and ArgumentOutOfRangeException
      // when the range falls outside it; for example "abcdef" with 2 and 3 gives "cde".
      return text.Substring(startIndex, length);
    }

    internal static string FormatValue<T0>(ref byte value, T0 format, short check1, int check2) where T0 : class
    {
      // For example, value 255 with format "X2" gives "FF".
      return value.ToString(format as string);
    }

    internal static Type GetBaseType<T0>(T0 type, int check1, int check2) where T0 : Type
    {
      return type.BaseType;
    }

  }
}
