/*
 * Implements an ADO.NET command that runs its text through native calls on a SqliteConnection,
 * holding the text, connection, transaction and a lazily created parameter collection.
 * ExecuteNonQuery, ExecuteScalar and every reader method go through ExecuteReaderCore. That method
 * compiles the text one statement at a time, binds parameters when conn1.t is 3, and then either
 * hands the final statement to a SqliteDataReader or steps and releases each statement. conn1.Y()
 * is called before the loop and conn1.F() after it, even when an exception is thrown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Common;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace shared30h
{
	[ToolboxItem(false)]
	class SqliteCommand : DbCommand, ICloneable
	{
		private string cmdText;
		private int timeout;
		/// <summary>
		/// Stays null until Parameters is first read, so bind treats null and an empty collection
		/// the same way.
		/// </summary>
		private SqliteParameterCollection parameters;
		private UpdateRowSource updateRowSource;
		private CommandType cmdType;
		/// <summary>
		/// Only Prepare sets this and only the CommandText setter clears it; no execution path
		/// reads it beyond Prepare itself.
		/// </summary>
		private bool prepared;
		private bool designTimeVisible;
		private SqliteConnection conn1;
		private SqliteTransaction myTrans;

		public SqliteCommand() 
		{
			prepared = false;
			designTimeVisible = true;
			cmdText = "";
		}
		public SqliteCommand(string cmd) 
		{
			prepared = false;
			designTimeVisible = true;
			cmdText = cmd;
		}
		public SqliteCommand(string cmd, SqliteConnection conn) 
		{
			prepared = false;
			designTimeVisible = true;
			cmdText = cmd;
			conn1 = conn;
		}
		public SqliteCommand(string cmd, SqliteConnection conn, SqliteTransaction tran)
		{
			prepared = false;
			designTimeVisible = true;
			cmdText = cmd;
			conn1 = conn;
			myTrans = tran;
		}

		public override string CommandText
		{
			get	{ return cmdText; }
			set
			{
				// Changing the text clears the prepared flag, so the next Prepare call sets it
				// again for the new text.
				cmdText = value;
				prepared = false;
			}
		}

		public override int CommandTimeout
		{
			get { return timeout; }
			set	{ timeout = value; }
		}

		public override CommandType CommandType
		{
			get { return cmdType; }
			set { cmdType = value; }
		}

        // ADO.NET

		protected override DbConnection DbConnection
		{
			get { return conn1; }
			set {conn1 = (SqliteConnection) value;}											 
		}

		new public SqliteConnection Connection
		{
			get { return conn1; }
			set{conn1 = value;}												 
		}

		new public SqliteParameterCollection Parameters
		{
			get
			{
				// The collection is created on first access, so a caller can add parameters
				// without creating one first.
				if(parameters == null)
					parameters = new SqliteParameterCollection();

				return parameters;
			}
		}

        protected override DbParameterCollection DbParameterCollection
        {
            get { return Parameters; }
        }

		protected override DbTransaction DbTransaction
		{
			get	{ return (DbTransaction)myTrans;}
			set { myTrans = (SqliteTransaction) value; }
		}

		public override bool DesignTimeVisible
		{
			get	{ return designTimeVisible; }
			set {	designTimeVisible = value; }
		}

		public override UpdateRowSource UpdatedRowSource
		{
			get { return updateRowSource;	 }
			set	{ updateRowSource = value; }
		}

		// internal 

		internal int LastChangeCount()
		{
			// Reads a value from the connection's T member; ExecuteReaderCore uses it as the
			// change count after the final statement.
			return NativeMethods.RD(conn1.T);
		}

		/// <summary>
		/// Binds one parameter to each slot, counting slots from 1 up to the count yU reports.
		/// </summary>
		private void bind(NativeMethods.Statement st)
		{
			if(parameters == null)
				return;
			if(parameters.Count == 0)
				return;

			int n = NativeMethods.yU(st);
			for(int i = 1; i <= n; ++i)
			{
				string  ss = NativeMethods.TA(st,i);
				SqliteParameter par;
				// A slot whose name starts with ':', '$' or '@' is looked up by that name; any
				// other slot uses its position, so unnamed slot 3 reads parameters[2].
				if(!string.IsNullOrEmpty(ss) && ((ss[0] == ':')||(ss[0] == '$')||(ss[0] == '@')))
					par = (SqliteParameter) parameters[ss];
				else
					par = (SqliteParameter) parameters[i-1];
				// A null Value calls Kz and skips the result check below.
				if(par.Value == null)
				{
					NativeMethods.Kz(st,i);
					continue;
				}

				Type tt = par.Value.GetType();
				// Enums are bound as their underlying integer type.
				if(tt.IsEnum)
					tt = Enum.GetUnderlyingType(tt);

				ResultCode tc;
			
				switch(Type.GetTypeCode(tt))
				{
					case TypeCode.String:
						// Strings pass -1 as the length, while the Decimal and Guid cases pass the
						// string's own length.
						tc = NativeMethods.VX(st,i,(String)par.Value,-1,null);
						break;

					case TypeCode.DBNull:
						tc = NativeMethods.Kz(st,i);
						break;
					case TypeCode.Boolean:
						bool bool_tmp = (bool) par.Value;
						tc = NativeMethods.qx(st,i,(bool_tmp==true) ? 1 : 0);
						break;
					case TypeCode.Byte:
						tc = NativeMethods.qx(st,i,(int)(byte) par.Value);
						break;
					case TypeCode.Char:
						tc = NativeMethods.qx(st,i,(int)(Char) par.Value);
						break;
					case TypeCode.Int32:
						tc = NativeMethods.qx(st,i,(int) par.Value);
						break;
					case TypeCode.Int16:
						tc = NativeMethods.qx(st,i,(int) (Int16) par.Value);
						break;
					case TypeCode.SByte:
						tc = NativeMethods.qx(st,i,(int)(sbyte) par.Value);
						break;
					case TypeCode.UInt16:
						tc = NativeMethods.qx(st,i,(int)(UInt16) par.Value);
						break;
					case TypeCode.DateTime:
						DateTime dtime_tmp = (DateTime) par.Value;
                        // DateTime is bound as text in a fixed invariant-culture format with
                        // milliseconds.
                        tc = NativeMethods.VX(st, i, dtime_tmp.ToString ("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), -1, null);
						break;
					case TypeCode.Decimal:
						Decimal decimal_tmp = (Decimal) par.Value;
						// Uses the invariant culture, so 12.5m always becomes "12.5" with length
						// 4, whatever the thread culture.
						string ss1 = decimal_tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        tc = NativeMethods.VX(st, i, ss1, ss1.Length, null);
						break;
					case TypeCode.Double:
						tc = NativeMethods.ql(st,i,(Double) par.Value);
						break;
					case TypeCode.Single:
						tc = NativeMethods.ql(st,i,(Single) par.Value);
						break;
					case TypeCode.UInt32:
						UInt32 uint32 = (UInt32) (par as SqliteParameter).Value;
						tc = NativeMethods.qN(st,i,(Int64) uint32);
						break;
					case TypeCode.Int64:
						Int64 int64 = (Int64)(par as SqliteParameter).Value;
						tc = NativeMethods.qN(st,i,int64);
						break;
					// Only byte[] and Guid are handled here; any other type, such as UInt64 or
					// TimeSpan, throws.
					default:
						if(tt.Equals(typeof(byte[]))== true)
						{
							byte[] b = (byte[]) (par as SqliteParameter).Value;
							tc = NativeMethods.Vy(st, i, b, b.Length, null);
						}
						else if(tt.Equals(typeof(Guid))== true)
						{
							string ss2 = (par as SqliteParameter).Value.ToString();
							tc = NativeMethods.VX(st, i, ss2, ss2.Length, null);
						}
						else
							throw new ApplicationException("Unkown Parameter Type");
						break;
				}
				// Any bind result other than ResultCode.D stops binding and throws with the code's
				// name.
				if(tc != ResultCode.D)
					throw new ApplicationException("Sqlite error in bind "+ tc.ToString());
			}
		}

		private void compileSQLText(String text,
												ref String stail, 
                                                ref NativeMethods.Statement st)
		{
			// Passing tail by ref lets qF write back the text it has not consumed, which drives
			// the statement loop in ExecuteReaderCore.
			ResultCode leaveCode = NativeMethods.qF(conn1.T, text, text.Length, ref st,
                                ref stail);
			if(leaveCode != ResultCode.D)
                throw new SqliteException(conn1.T.y, getSql());
		}

		private void execute_clear(NativeMethods.Statement st) 
		{
			int row_id;
			System.IntPtr val, val2;
			// Steps the statement once and discards the row id and both pointers.
			TryStepRow(st, out row_id, out val, out val2);
		}

		internal bool TryStepRow(NativeMethods.Statement st, out int row_id, out System.IntPtr val, 
			out System.IntPtr val2) 
		{
			ResultCode leaveCode = (ResultCode) NativeMethods.Vs(st);
			// These two codes throw before the out values are set, with the SQL text and st.cyd in
			// the message.
			if(leaveCode == ResultCode.u || leaveCode == ResultCode.S)
			{
				throw new SqliteOperationException(conn1.T.y, getSql() + "\n" + st.cyd);
			}
		
			// store these
			val = System.IntPtr.Zero;
			val2 = System.IntPtr.Zero;
			
			// get values
			row_id = NativeMethods.VD(st);

			// T and h throw, uu returns true, and any other code returns false.
			if(leaveCode == ResultCode.T)
			{
				throw new SqliteStepException();
			}
			else if(leaveCode == ResultCode.h)
			{
				throw new SqliteOperationException();
			}
			else if(leaveCode == ResultCode.uu)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		internal static System.Threading.Thread GetCurrentThread(int key, short salt)
		{
			// Ignores key and salt and returns the calling thread.
			return System.Threading.Thread.CurrentThread;
		}

		#region ICloneable Members

		object System.ICloneable.Clone()
		{
			// The clone shares the text, connection and transaction; it starts with no parameters
			// and default timeout, command type and row source.
			SqliteCommand clonedCmd = new SqliteCommand(cmdText, conn1, myTrans);
			return clonedCmd;
		}

		#endregion

		public override void Cancel() {}

        public override void Prepare()
        {
            // Prepare only sets the flag, so calling it twice has no further effect.
            if (prepared == true) 
                return;
                         
            {
                prepared = true;
            }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

		public override int ExecuteNonQuery() 
		{
			int val;

            ExecuteReaderCore(CommandBehavior.Default, false, out val);

            return val;
        }

        public override object ExecuteScalar()
        {
            // Returns the first column of the first row; if there is no row, it returns null.
            SqliteDataReader dr = ExecuteReader();
            if ((dr != null) && (dr.Read()))
            {
                object retval = dr.GetValue(0);
                dr.Close();
                return retval;
            }
            else
            {
                return null;
            }
        }

        public SqliteDataReader GetReader(CommandBehavior behavior)
        {
            int n;
            SqliteDataReader dr = ExecuteReaderCore(behavior, true, out n);
            return dr;
        }
        
        public new SqliteDataReader ExecuteReader()
		{
			return GetReader(CommandBehavior.Default);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return GetReader(behavior) as DbDataReader;
		}

		/// <summary>
		/// With want_result false, the method returns null and n holds the change count read after
		/// the last statement.
		/// </summary>
		public SqliteDataReader ExecuteReaderCore(CommandBehavior behavior, bool want_result,  out int n)
		{
			Prepare();
			// Both copies are trimmed; tail is copied into text at the start of each pass, so the
			// first pass compiles the whole trimmed text.
			string tail = cmdText.Trim();
			string text =  cmdText.Trim();
			conn1.Y();
			n = 0;
			try
			{
				while (true)
				{
					NativeMethods.Statement st = null;
					text = tail;
					compileSQLText(text, ref tail, ref st);
					
					if(st == null)
					{
						throw new Exception();
					}
						
					// An empty tail marks the last statement. For "INSERT ...; SELECT ..." with
					// want_result set, the INSERT is stepped and released and the SELECT goes to
					// the reader.
					bool step = tail.Length == 0;
					
					try
					{
						// Parameters are bound only when conn1.t is 3, so on any other value the
						// statements run unbound.
						if(conn1.t == 3) 
							bind(st);
						
						// Only the last statement can become a reader; earlier statements are
						// always stepped once.
						if(step && want_result)
						{
							SqliteDataReader sdr = new SqliteDataReader(this, st, conn1.t);
							return sdr;
						}
						
						execute_clear(st);
						// The change count is read only after the last statement, so it reflects
						// that statement alone.
						if(step)
							n = LastChangeCount();
					}
					finally
					{
						// clean
						NativeMethods.VR(st);
					}

					if(step)
						break;
				}
			} 
			finally
			{
				// Runs on every exit, including the early return of a reader and any exception
				// thrown while compiling, binding or stepping.
				conn1.F();
			}

			return null;
		}	

        public int TotalChanges()
        {
            return conn1.g;
        }
        
		/// <summary>
		/// Returns the same value as the private getSql, which the exception messages use.
		/// </summary>
		public String ExpandSql() 
		{
			return NativeMethods.Wl(conn1.T);
		}

		private String getSql()
		{
			return NativeMethods.Wl(conn1.T);
		}
	}
}
