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
			// Only the hash of a new GUID is kept, so ids are 32 bits of hex and can collide.
			string id = Guid.NewGuid().GetHashCode().ToString("x");
			return id;
		}

		public IdGenerator()
		{
		}
	}
}
