/*
 * Small contracts between parts of the metadata layer: an options hook that extends
 * IExtensionBase, a set of schema-changing operations, and an index-based value setter.
 */
namespace App.Metadata
{
	internal interface IOptionsHandler : IExtensionBase
	{
		/// <summary>
		/// The option is an integer code with any number of string values attached.
		/// </summary>
		void SetOptions(int option, string[] values);
	}

	internal interface ISchemaEditor
	{
		void AddBinary(byte[] data);
		void AddTable(string tableName);
		/// <summary>
		/// Unlike DropColumn and RenameColumn, this takes the table name explicitly.
		/// </summary>
		void AddColumn(string tableName, string columnName, string dataType, bool allowNull);
		void DropTable(string tableName);
		void SetPrecision(int precision, string columnName);
		void AddIndex(string indexName, string[] columns);
		void DropIndex(string indexName);
		void DropColumn(string columnName);
		void DropView(string viewName);
		void RenameTable(string oldName, string newName);
		void AlterColumn(string tableName, string columnName, string dataType, bool allowNull);
		void RenameColumn(string oldName, string newName);
	}

	internal interface IValueSetter
	{
		void Set(int index, string value);
		/// <summary>
		/// The overload without a value sets the slot at that index without supplying any text.
		/// </summary>
		void Set(int index);
	}
}
