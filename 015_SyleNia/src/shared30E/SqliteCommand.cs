/*
 * Runs SQL against SQLite through SqliteNative calls, behind the DbCommand surface. The command
 * text (V), connection (G), transaction (T) and a lazily created parameter collection (S) are held
 * as fields. Every execute path funnels into ExecuteInternal, which prepares the text one
 * statement at a time, binds parameters, steps each statement and finalizes it. For the last
 * statement it either hands a SqliteDataReader back or records the change count. The connection is
 * bracketed by G.YY() before the work and G.Yg() afterwards, even when an exception is thrown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace shared30E
{
  [ToolboxItem(false)]
  internal partial class SqliteCommand : DbCommand, ICloneable
  {
    /// <summary>
    /// Each constructor clears clm.L, the flag that Prepare sets, and turns DesignTimeVisible
    /// (clm.u) on. V starts as an empty string rather than null.
    /// </summary>
    public SqliteCommand()
    {
      clm.L = false;
      clm.u = true;
      V = "";
    }

    public SqliteCommand(string commandText)
    {
      clm.L = false;
      clm.u = true;
      V = commandText;
    }

    /// <summary>
    /// The connection is stored as given; nothing checks it until execution dereferences G.
    /// </summary>
    public SqliteCommand(string commandText, SqliteConnection connection)
    {
      clm.L = false;
      clm.u = true;
      V = commandText;
      G = connection;
    }

    /// <summary>
    /// The transaction is only stored. Execution never reads T, but Clone passes it on.
    /// </summary>
    public SqliteCommand(string commandText, SqliteConnection connection, SqliteTransaction transaction)
    {
      clm.L = false;
      clm.u = true;
      V = commandText;
      G = connection;
      T = transaction;
    }

    /// <summary>
    /// Gets/Sets the SQL text for this command
    /// </summary>
    public override string CommandText
    {
      get { return V; }
      set
      {
        V = value;
        // New text clears the flag set by Prepare, so a changed command counts as unprepared.
        clm.L = false;
      }
    }

    public override int CommandTimeout
    {
      get { return g; }
      set { g = value; }
    }

    public override CommandType CommandType
    {
      get { return clk; }
      set { clk = value; }
    }

    protected override DbConnection DbConnection
    {
      get { return G; }
      set { G = (SqliteConnection)value; }
    }

    /// <summary>
    /// Gets/Sets the associated connection for this command
    /// </summary>
    public new SqliteConnection Connection
    {
      get { return G; }
      set { G = value; }
    }

    public new SqliteParameterCollection Parameters
    {
      get
      {
        // S stays null until this getter runs, which is why BindParameters tests for null first.
        if (S == null)
        {
          S = new SqliteParameterCollection();
        }
        return (SqliteParameterCollection)S;
      }
    }

    protected override DbParameterCollection DbParameterCollection
    {
      get { return Parameters; }
    }

    protected override DbTransaction DbTransaction
    {
      get { return T as DbTransaction; }
      // The getter uses 'as', but the setter casts, so assigning a non-null transaction of another
      // type throws InvalidCastException.
      set { T = (SqliteTransaction)value; }
    }

    public override bool DesignTimeVisible
    {
      get { return clm.u; }
      set { clm.u = value; }
    }

    public override UpdateRowSource UpdatedRowSource
    {
      get { return cll; }
      set { cll = value; }
    }

    internal int GetChanges()
    {
      // Reads the native change count for the connection handle G.T. ExecuteInternal calls this
      // only after the last statement.
      return SqliteNative.oo(G.T);
    }

    /// <summary>
    /// SQLite parameter slots are 1-based. A slot with a name is matched by name in S; an unnamed
    /// slot is matched by position. For example, unnamed slot 3 maps to collection item 2. Each
    /// value is dispatched on its runtime type to an integer, double, text, blob or null bind call.
    /// </summary>
    private void BindParameters(SqliteNative.SqliteStatement statement)
    {
      if (S == null)
      {
        return;
      }
      if (CollectionCounter.L<DbParameterCollection>(S, '˩', 760) == 0)
      {
        return;
      }
      int count = SqliteNative.Tn(statement);
      for (int index = 1; index <= count; index++)
      {
        string name = SqliteNative.Lx(statement, index) as string;
        SqliteParameter parameter;
        if (!ValueEventArgs.IsEmptyOrMissing<string>(name, 6, 74))
        {
          parameter = ParameterLookupByName.V<DbParameterCollection, string>(S, name, 604, 548) as SqliteParameter;
        }
        else
        {
          parameter = ParameterLookupByIndex.h<DbParameterCollection>(S, index - 1, 751, 645) as SqliteParameter;
        }

        object value = ParameterValues.J<DbParameter>(parameter, 342, 293);
        if (value == null)
        {
          // A null value binds the same native null used for DBNull. It then skips the result
          // check and moves to the next slot.
          SqliteNative.Lb(statement, index);
          continue;
        }

        Type type = ValueConverter.L<object>(value, 'ŧ', 339);
        if (TypeChecks.K<Type>(type, 729, 703))
        {
          type = TypeUnwrapper.f<Type>(type, 626, 597);
        }

        NumericCode result;
        if (TypeEquality.w<Type, Type>(type, typeof(string), 77, 19))
        {
          result = (NumericCode)SqliteNative.up(statement, index, (string)value, -1, null);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(DBNull), 500, 426))
        {
          result = (NumericCode)SqliteNative.Lb(statement, index);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(bool), 969, 919))
        {
          // Booleans are stored as the integers 1 and 0.
          result = (NumericCode)SqliteNative.TD(statement, index, (bool)value ? 1 : 0);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(byte), 694, 744))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)(byte)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(char), 250, 164))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)(char)value);
        }
        else if (TypeChecks.K<Type>(type, 605, 571))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(short), 211, 141))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)(short)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(int), 759, 681))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(sbyte), 494, 432))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)(sbyte)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(ushort), 279, 329))
        {
          result = (NumericCode)SqliteNative.TD(statement, index, (int)(ushort)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(DateTime), 10, 84))
        {
          DateTime date = (DateTime)value;
          // DateTime is bound as text in the fixed pattern with milliseconds. The length of -1 is
          // passed, not a counted length.
          result = (NumericCode)SqliteNative.up(statement, index, MelmeTro.BeldeVio.ListAssemblyFeeds.D<string>(ref date, "yyyy-MM-dd HH:mm:ss.fff", 'Û', 129), -1, null);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(decimal), 787, 845))
        {
          // Decimal is bound as formatted text with its measured length. This keeps digits that a
          // double could lose.
          string text = ((decimal)value).ToString((IFormatProvider)ProviderFactory.u(654, '˯'));
          result = (NumericCode)SqliteNative.up(statement, index, text, TextMeasure.I<string>(text, 707, 665), null);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(double), 961, 927))
        {
          result = (NumericCode)SqliteNative.To(statement, index, (double)value);
        }
        else if (TypeEquality.w<Type, Type>(type, typeof(float), 152, 198))
        {
          // Float is widened to double, the only floating bind used here.
          result = (NumericCode)SqliteNative.To(statement, index, (double)(float)value);
        }
        else if (type.Equals(typeof(uint)))
        {
          // Uint goes through the 64-bit bind, because values above int.MaxValue such as
          // 4000000000 would not fit the int overload.
          result = (NumericCode)SqliteNative.Tn(statement, index, (long)(uint)value);
        }
        else if (type.Equals(typeof(long)))
        {
          result = (NumericCode)SqliteNative.Tn(statement, index, (long)value);
        }
        else if (type.Equals(typeof(byte[])))
        {
          byte[] bytes = (byte[])value;
          // The whole array is bound, its length taken from bytes.Length.
          result = (NumericCode)SqliteNative.un(statement, index, bytes, bytes.Length, (SqliteNative.SqliteDestructor)null);
        }
        else if (type.Equals(typeof(Guid)))
        {
          // Guid is bound as its ToString text, with that text's length.
          result = (NumericCode)SqliteNative.up(statement, index, value.ToString(), value.ToString().Length, null);
        }
        else
        {
          // Any type not matched above aborts binding. Slots after this one are left unbound.
          throw new ApplicationException("Unkown Parameter Type");
        }

        // Any nonzero native result also aborts, with the code in the message.
        if (result != NumericCode.Code0)
        {
          throw new ApplicationException("Sqlite error in bind " + result);
        }
      }
    }

    /// <summary>
    /// Compiles the first statement in sql into statement and sets remaining to the unconsumed
    /// tail. A nonzero result throws, carrying G.T.w and the connection's last error text.
    /// </summary>
    private void PrepareStatement(string sql, ref string remaining, ref SqliteNative.SqliteStatement statement)
    {
      NumericCode result = (NumericCode)SqliteNative.xI(G.T, sql, TextMeasure.I<string>(sql, 683, 753), ref statement, ref remaining);
      if (result != NumericCode.Code0)
      {
        throw new CredentialAcquirer(G.T.w, GetLastErrorText());
      }
    }

    private void Step(SqliteNative.SqliteStatement statement)
    {
      int columnCount;
      IntPtr firstHandle, secondHandle;
      TryStep(statement, out columnCount, out firstHandle, out secondHandle);
    }

    /// <summary>
    /// Advances the statement once. Codes 1 and 19 throw with the error text and statement.ckr
    /// joined by a newline; code 5 and code 21 throw their own exception types. The result is true
    /// only for code 100. Both handles always come back as IntPtr.Zero.
    /// </summary>
    internal bool TryStep(SqliteNative.SqliteStatement statement, out int columnCount, out IntPtr firstHandle, out IntPtr secondHandle)
    {
      NumericCode result = (NumericCode)SqliteNative.TG(statement);
      if (result == NumericCode.Code1 || result == NumericCode.Code19)
      {
        throw new CertificateHelpers(G.T.w, MessageFormatter.h<string, string, string>(GetLastErrorText(), "\n", statement.ckr, 339, 332));
      }
      firstHandle = IntPtr.Zero;
      secondHandle = IntPtr.Zero;
      columnCount = SqliteNative.To(statement);
      if (result == NumericCode.Code5)
      {
        throw new SqliteUnsupportedException();
      }
      if (result == NumericCode.Code21)
      {
        throw new CertificateHelpers();
      }
      return result == NumericCode.Code100;
    }

    object ICloneable.Clone()
    {
      // Only text, connection and transaction carry over. Parameters, timeout, CommandType and
      // UpdatedRowSource start fresh.
      return new SqliteCommand(V, G, T);
    }

    /// <summary>
    /// This function does nothing
    /// </summary>
    public override void Cancel()
    {
    }

    /// <summary>
    /// Only sets the flag; no native preparation happens here.
    /// </summary>
    public override void Prepare()
    {
      if (!clm.L)
      {
        clm.L = true;
      }
    }

    protected override DbParameter CreateDbParameter()
    {
      return new SqliteParameter();
    }

    public override int ExecuteNonQuery()
    {
      int changes;
      // Returns the change count of the final statement alone, not a total across statements.
      ExecuteInternal(CommandBehavior.Default, false, out changes);
      int num1 = changes;
      return num1;
    }

    /// <summary>
    /// Executes the query
    /// </summary>
    /// <returns>Returns the value of the first column of the first row of the result set</returns>
    public override object ExecuteScalar()
    {
      // The first value comes from column 0 only when ReaderChecks passes, and the reader is then
      // disposed. Otherwise null is returned.
      DbDataReader source = ExecuteDefaultReader();
      if (source is SqliteDataReader && ReaderChecks.G<DbDataReader>((SqliteDataReader)source, 697, 759))
      {
        object value = ReaderValues.m<DbDataReader>((SqliteDataReader)source, 0, 288, 285);
        ReaderDisposer.T<DbDataReader>((SqliteDataReader)source, 818, '̆');
        return value;
      }
      return null;
    }

    public SqliteDataReader ExecuteSqliteReader(CommandBehavior behavior)
    {
      int changes;
      return ExecuteInternal(behavior, true, out changes);
    }

    public SqliteDataReader ExecuteDefaultReader()
    {
      return ExecuteSqliteReader(CommandBehavior.Default);
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return ExecuteSqliteReader(behavior);
    }

    /// <summary>
    /// The actual implementation of ExecuteReader
    /// </summary>
    /// <param name="behavior">Flags indicating the expected results of this query</param>
    /// <param name="wantResults">True if we want results, false if not</param>
    /// <param name="changes">Returns the # of changes (if any) that the command returns</param>
    public SqliteDataReader ExecuteInternal(CommandBehavior behavior, bool wantResults, out int changes)
    {
      // This guard runs before the text is read and before the connection is touched.
      CommandGuard.k<DbCommand>(this, 646, 714);
      string remaining = ConnectionStrings.A<string>(V, 'Ͳ', 786);
      // Paired with G.Yg() in the outer finally, so the pairing holds on exceptions and on the
      // early reader return.
      G.YY();
      changes = 0;
      try
      {
        // For text such as "INSERT ...; SELECT ...", the first pass steps and finalizes the
        // INSERT. The second pass sees an empty remainder and treats the SELECT as last.
        while (true)
        {
          SqliteNative.SqliteStatement statement = null;
          string sql = remaining;
          PrepareStatement(sql, ref remaining, ref statement);
          if (statement == null)
          {
            // A null handle with a success code, as PrepareStatement can return, would otherwise
            // reach the native calls.
            throw new Exception();
          }
          bool isLast = TextMeasure.I<string>(remaining, 551, 637) == 0;
          try
          {
            // Parameters are bound only when the connection's s value is 3; otherwise statements
            // run unbound.
            if (G.s == 3)
            {
              BindParameters(statement);
            }
            if (isLast && wantResults)
            {
              // Only the last statement can produce a reader. Earlier statements are stepped and
              // discarded even when results are wanted.
              return new SqliteDataReader(this, statement, G.s);
            }
            Step(statement);
            if (isLast)
            {
              changes = GetChanges();
            }
          }
          finally
          {
            // Ay runs on every statement as this block exits, whether by stepping, returning the
            // reader or throwing.
            SqliteNative.Ay(statement);
          }
          if (isLast)
          {
            return null;
          }
        }
      }
      finally
      {
        G.Yg();
      }
    }

    /// <summary>
    /// Returns the connection's Y value as is, with no native call.
    /// </summary>
    public int GetRowCount()
    {
      return G.Y;
    }

    /// <summary>
    /// Returns the error message, if any, from the last SQLite function called.
    /// </summary>
    public string GetErrorMessage()
    {
      // The direct cast throws if the native call yields a non-string; GetLastErrorText returns
      // null instead.
      return (string)SqliteNative.ok(G.T);
    }

    private string GetLastErrorText()
    {
      return SqliteNative.ok(G.T) as string;
    }

    internal static string JoinFourStrings<T0, T1, T2, T3>(T2 first, T0 second, T1 third, T3 fourth, int h, short k)
      where T0 : class
      where T1 : class
      where T2 : class
      where T3 : class
    {
      // Concatenates in argument order. Each argument is cast to string, so a non-string argument
      // throws InvalidCastException.
      return string.Concat((string)(object)first, (string)(object)second, (string)(object)third, (string)(object)fourth);
    }

    internal static IntPtr OpenCertificateStore<T0>(byte[] pfxData, T0 password, char d, char e) where T0 : class
    {
      // The password is cast to string and passed to CertLib with the PFX bytes. The returned
      // handle is handed back unchanged.
      return nsoftware.Sys.Internal.Public.CertLib.OpenPFXStore(pfxData, (string)(object)password);
    }
  }
}
