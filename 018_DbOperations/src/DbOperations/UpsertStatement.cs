/*
 * Parses an UPSERT statement by reusing InsertStatement's parsing and then setting the inherited
 * InsertKeyword to "UPSERT". CreateInstance gives a blank UpsertStatement of the same type. The
 * static helpers pass calls through to ADO.NET and FileStream members and ignore their trailing
 * numeric and char arguments.
 */
using System;
using System.Data.Common;
using System.IO;
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro.DbOps;
using MelmeTro;

namespace DbOperations {
	/// <summary>
	/// Upsert {table|query}{ ( fields, expr) }
	/// </summary>
	public class UpsertStatement : InsertStatement {
		public UpsertStatement() {
			this.InsertKeyword = "UPSERT";
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="UpsertStatement"/> class.
		/// </summary>
		/// <param name="aTokenizer">Tokenizer.</param>
		public UpsertStatement(SqlParser aTokenizer)
		: base(aTokenizer) {
			// This runs after the base constructor has finished parsing, so it replaces whatever
			// keyword the base set.
			this.InsertKeyword = "UPSERT";
		}

		protected internal override SelectQuery2 CreateInstance() {
			return new UpsertStatement();
		}

		internal static DbCommand GetSelectCommand<T0>(T0 adapter, int u, short w) where T0 : DbDataAdapter {
			return adapter.SelectCommand;
		}

		/// <summary>
		/// The name is cast through object to string, so a non-string argument throws
		/// InvalidCastException.
		/// </summary>
		internal static DbParameter FindParameter<T0, T1>(T1 parameters, T0 name, char g, char n) where T0 : class where T1 : DbParameterCollection {
			return parameters[(string) (object) name];
		}

		internal static bool TypesEqual<T0, T1>(T0 first, T1 second, char l, short b) where T0 : Type where T1 : Type {
			return ((Type) first).Equals((Type) second);
		}

		/// <summary>
		/// FileStream.Unlock needs the same position and length that FileStream.Lock was given.
		/// </summary>
		internal static void UnlockRange<T0>(T0 stream, long position, long length, int r, char z) where T0 : FileStream {
			stream.Unlock(position, length);
		}

		internal static DateTime ToLocal(ref DateTime value, int l, short r) {
			return value.ToLocalTime();
		}
	}
}
