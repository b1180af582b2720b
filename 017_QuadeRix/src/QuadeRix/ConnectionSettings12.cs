/*
 * Holds a server name, database name, user and password as four text buffers, with the user and
 * password kept in the c and s members of a nested credentials slot. Each getter and setter
 * forwards straight to its buffer, and Clone returns a shallow copy.
 */
using System;
using System.Data.Common;


namespace QuadeRix {
internal sealed class ConnectionSettings12  :  ICloneable {

  // Fields
  UdpConnection.ReceiveSlot credentials;
  TextBuffer2 server;
  TextBuffer2 database;

  // Constructors
  public ConnectionSettings12() {
    credentials = new UdpConnection.ReceiveSlot();
    credentials.c = new TextBuffer2();
    server = new TextBuffer2();
    database = new TextBuffer2();
    credentials.s = new TextBuffer2();
  }

  public ConnectionSettings12(string user, string serverName, string databaseName, string password) {
    credentials = new UdpConnection.ReceiveSlot();
    credentials.c = new TextBuffer2();
    server = new TextBuffer2();
    database = new TextBuffer2();
    credentials.s = new TextBuffer2();
    // User and password go into credentials.c and credentials.s, while server and database get
    // their own buffers.
    credentials.c.Set(user);
    server.Set(serverName);
    database.Set(databaseName);
    credentials.s.Set(password);
  }


  // Methods
  public string GetServer() {
    // The direct cast throws InvalidCastException if GetText returns a non-string, while the
    // getters using as return null instead.
    return (string) server.GetText();
  }

  public string GetUser() {
    return credentials.c.GetText() as string;
  }

  public string GetDatabase() {
    return database.GetText() as string;
  }

  public string GetPassword() {
    return credentials.s.GetText() as string;
  }

  public void SetServer(string value) {
    server.Set(value);
  }

  public void SetUser(string value) {
    credentials.c.Set(value);
  }

  public void SetDatabase(string value) {
    database.Set(value);
  }

  public void SetPassword(string value) {
    credentials.s.Set(value);
  }

  public object Clone() {
    // MemberwiseClone copies each field as is, so reference fields in the copy point at the same
    // objects as the original.
    return MemberwiseClone();
  }

    /// <summary>
    /// Returns a new parameter made by the command's own CreateParameter, with T0 allowing any
    /// DbCommand subclass.
    /// </summary>
    internal static object CreateParameter<T0>(T0 command, int key1, int key2) where T0 : System.Data.Common.DbCommand
    {
        return command.CreateParameter();
    }
}
}
