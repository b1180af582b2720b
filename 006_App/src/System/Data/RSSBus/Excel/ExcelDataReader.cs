using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using App.Archiving;
using App.Data.Sql;

namespace System.Data.RSSBus.Excel
{
	/// <summary>
	/// Reads the results of a command's statements, one result set a statement: the first is run
	/// when the reader is made, each NextResult runs the next (statements that change rows
	/// run on to the next one that gives rows). Closing the reader raises Closed.
	/// </summary>
	public sealed class ExcelDataReader : DbDataReader
	{
		private readonly CommandNode[] queries;
		private readonly QueryRequest request;
		private int next;
		private DataTableReader current;
		private bool closed;
		private int recordsAffected = -1;

		public event EventHandler Closed;

		internal ExcelDataReader(CommandNode[] queries, QueryRequest request)
		{
			this.queries = queries;
			this.request = request;
			NextResult();
		}

		private DataTableReader OpenReader
		{
			get
			{
				if (closed)
					throw ErrorFactory.CreateError(300);
				return current;
			}
		}

		public override bool NextResult()
		{
			if (closed)
				throw ErrorFactory.CreateError(300);
			if (queries == null || next >= queries.Length)
				return false;
			// Statements that change rows give no result set; they run on until one gives rows.
			int affected;
			do
			{
				current = request.NativeConnection.Execute(queries[next++], request.queryParams, out affected).CreateDataReader();
				if (affected >= 0)
					recordsAffected = Math.Max(recordsAffected, 0) + affected;
			} while (affected >= 0 && next < queries.Length);
			return true;
		}

		public override void Close()
		{
			if (closed)
				return;
			closed = true;
			if (current != null)
				current.Close();
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		public override bool Read() { return OpenReader != null && OpenReader.Read(); }
		public override bool IsClosed { get { return closed; } }
		public override int Depth { get { return 0; } }
		public override int RecordsAffected { get { return recordsAffected; } }
		public override bool HasRows { get { return OpenReader != null && OpenReader.HasRows; } }
		public override int FieldCount { get { return OpenReader == null ? 0 : OpenReader.FieldCount; } }
		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public override DataTable GetSchemaTable() { return OpenReader.GetSchemaTable(); }
		public override string GetName(int ordinal) { return OpenReader.GetName(ordinal); }
		public override int GetOrdinal(string name) { return OpenReader.GetOrdinal(name); }
		public override string GetDataTypeName(int ordinal) { return OpenReader.GetDataTypeName(ordinal); }
		public override Type GetFieldType(int ordinal) { return OpenReader.GetFieldType(ordinal); }
		public override object GetValue(int ordinal) { return OpenReader.GetValue(ordinal); }
		public override int GetValues(object[] values) { return OpenReader.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return OpenReader.IsDBNull(ordinal); }
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
		public override Guid GetGuid(int ordinal) { return new Guid(GetString(ordinal)); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return OpenReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return OpenReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
	}
}
