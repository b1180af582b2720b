using System.Data.Common;

namespace App.Archiving
{
	/// <summary>
	/// Represents the schema of view columns.
	/// </summary>
	sealed class ViewColumnTable : SchemaTable
	{
		/// <summary>
		/// Adds nothing to SchemaTable; view columns share its column set and defaults.
		/// </summary>
		public ViewColumnTable()
		{
		}	
	}
}
