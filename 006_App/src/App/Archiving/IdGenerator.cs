namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class IdGenerator
	{
		public static string NewId()
		{
			// The full new GUID is kept, as 32 hex digits.
			string id = Guid.NewGuid().ToString("N");
			return id;
		}

		public IdGenerator()
		{
		}
	}
}
