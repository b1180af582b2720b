using System;
using System.Text;
using System.Data.SqlClient;
using shared30f;

#region Class SqliteHelper
//-----------------------------------------------------------------------------
//
// Class:   SqliteHelper
//
// Purpose: Sqlite Utilities
//
//-----------------------------------------------------------------------------
#endregion

namespace shared30f
{
	/// <summary>
	/// Summary description for SqliteHelper.
	/// </summary>
	internal sealed class IQd
	{
		private const string c_szCACHE_FILENAME	= "cache.db";

		// Via: http://www.sqlite.org/faq.html
		private const string	c_szMASTER_TABLE	= "sqlite_master";

		private IQd()
		{
		}


		public static IQs OpenDatabase( string szDbFile )
		{
			// When the path is non-null and the GC check passes, GC.N is added only if missing and
			// then "cache.db" is added, so "data" becomes "data" + GC.N + "cache.db". Any other
			// path, null included, is passed to IQs unchanged.
			if( szDbFile != null && new GC( szDbFile ).Gp() )
			{
				if( !szDbFile.EndsWith( GC.N ) )
				{
					szDbFile = szDbFile + GC.N;
				}
				szDbFile = szDbFile + c_szCACHE_FILENAME;
			}

			return new IQs( szDbFile );
		}


		public static bool CheckTable( IQs conn, string szTable )
		{
			// Doubled quotes keep the name inside one string literal, so a"b is matched as "a""b"
			// against sqlite_master.
			string set = GetDataSet(c_szMASTER_TABLE, "[name]=\""+( szTable == null ? szTable : szTable.Replace( "\"", "\"\"" ) )+"\"");
			conn.T(set);
			conn.H();
			bool ret = conn.Y();
			return ret;
		}


		public static string GetDataSet( string szTable, string szFilter )
		{
			StringBuilder sql = new StringBuilder("SELECT * FROM "+szTable);
			// A null or empty filter gives "SELECT * FROM t;" with no WHERE clause.
			if( szFilter != null && szFilter != string.Empty )
			{
				sql.Append(" WHERE "+szFilter);
			}
			sql.Append(";");
			string ret = sql.ToString();
			return ret;
		}


		public static void DropTable( IQs conn, string szDropTableSql )
		{
			string szSql = "DROP TABLE IF EXISTS " + szDropTableSql + " ;";
			conn.T( szSql );
			conn.M();
		}


		public static void ExecSql( IQs conn, string szSql)
		{
			if( conn.E() )
			{
				conn.r();
			}
			conn.T(szSql);
			conn.M();
		}


		public static void ExecSql( IQs conn, string szSql, Gu prms )
		{
			conn.T(szSql);
			// Values are passed to H by position, not by name, so prms.Lt(0) fills the first
			// placeholder.
			for( int i=0; i<prms.f(); i++ )
			{
				conn.H( prms.Lt(i) );
			}
			conn.M();
		}


		public static void Close(IQs conn)
		{
			// Exceptions from C are discarded and a null conn is skipped, so callers need no check
			// of their own.
			try
			{
				if( conn != null )
				{
					conn.C();
				}
			}
			catch( Exception )
			{
			}
		}


		public static void SetPragram(IQs sqlhelper)
		{
			if(sqlhelper==null)
				return;

			ExecSql(sqlhelper,"PRAGMA journal_mode = OFF;");
			ExecSql(sqlhelper,"PRAGMA synchronous = OFF;");
			ExecSql(sqlhelper,"PRAGMA auto_vacuum = 1;");
			ExecSql(sqlhelper,"PRAGMA count_changes = 0;");
		}

		public static void CreateTable(IQs sqlhelper,Gu cols,string szTableName)
		{
			// Every column is declared TEXT; a null or empty list creates no table.
			if(cols==null || cols.f()<=0)
				return;
			StringBuilder strTemp = new StringBuilder();
			strTemp.Append( "CREATE TABLE [" + szTableName + "] (" );
			for( int i = 0; i < cols.f(); i++ )
			{
				string col = (string)cols.Lt(i);
				if( i > 0 )
				{
					strTemp.Append( "," );
				}
				strTemp.Append( "[" + col + "] TEXT" );
			}
			strTemp.Append( ");" );
			ExecSql( sqlhelper, strTemp.ToString() );
		}



		public static string InsertSQL(string sTableName,Gu cols)
		{
			if(cols==null || cols.f()<=0)
				return null;
			StringBuilder strTemp = new StringBuilder();
			strTemp.Append( "INSERT INTO [" + sTableName + "] (" );
			for(int i=0;i<cols.f();i++)
			{
				string szCol = (string)cols.Lt(i);
				if(i > 0)
				{
					strTemp.Append(",");
				}
				strTemp.Append("[" + szCol + "]");
			}
			strTemp.Append(") VALUES (");
			// For columns a and b this yields INSERT INTO [t] ([a],[b]) VALUES (@p1,@p2);.
			int cnt=1;
			for(int i=0;i<cols.f();i++)
			{
				if(i > 0)
				{
					strTemp.Append(",");
				}
				strTemp.Append("@p" + (cnt++));
			}
			strTemp.Append(");");
			return strTemp.ToString();
		}

		internal static void SetHeaderText<T0, T1>(T0 header, T1 text, short check, int seed)
			where T0 : System.Windows.Forms.ColumnHeader
			where T1 : class
		{
			// The cast goes through object because a generic T1 cannot be cast straight to string;
			// a non-string text throws InvalidCastException.
			header.Text = (string)(object)text;
		}
	}
}
