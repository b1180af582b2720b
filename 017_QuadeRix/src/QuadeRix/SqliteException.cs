using System.Data.Common;

namespace QuadeRix
{
	/// <summary>
	/// The error an SQLite statement raises (SqliteCommand throws BusConnection8 and
	/// DefaultBusConnection): the SQLite result code as ErrorCode, and the engine's message.
	/// </summary>
	internal class SqliteException : DbException
	{
		public SqliteException(int code) : base("SQLite error " + code, code)
		{
		}

		public SqliteException(int code, string message) : base(message, code)
		{
		}

		public SqliteException(string message) : base(message)
		{
		}
	}
}
