/*
 * Holds one selected item of a request, which may be a plain column, a function or a literal, with
 * an optional table name, alias and source token.
 */
using System.Data.SqlTypes;
namespace FormulaEngine {
public class ColumnMapping {
	public ColumnMapping(string name) : this(name, "") {
	}

	public ColumnMapping(string name, string alias) : this(name, alias, ColumnSpec.Empty) {
	}

	public ColumnMapping(string name, string alias, ColumnSpec token) : this("", name, alias, token) {
	}

	public ColumnRole Kind = ColumnRole.Column;
	public string TableName;
	public string Name;
	public string Alias;
	public ColumnSpec Token;
	/// <summary>
	/// Every constructor ends here, so Kind is always set to Column and callers change it
	/// afterwards.
	/// </summary>
	public ColumnMapping(string tableName, string name, string alias, ColumnSpec token) {
		this.Kind = ColumnRole.Column;
		TableName = tableName;
		this.Name = name;
		this.Alias = alias;
		Token = token;
	}

	public virtual ColumnMapping Clone() {
		ColumnMapping copy = new ColumnMapping(TableName, this.Name, this.Alias, Token);
		// Set after construction because the constructor resets Kind to Column.
		copy.Kind = this.Kind;
		return copy;
	}


}
}
