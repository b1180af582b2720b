/*
 * Read-only attribute item that reports the column list of a query statement and the value
 * assigned to each column. Parameter placeholders are resolved against the supplied parameter
 * list.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	public class ColumnAttributeItem : RSBBasicItem
	{
		private QueryStatement statement = null;

		private ParamList<ParamDescriptor> parameters = null;

		public ColumnAttributeItem(QueryStatement statement, ParamList<ParamDescriptor> parameters)
		{
			this.statement = statement;
			this.parameters = parameters;
		}

		public string GetName()
		{
			string name = RequestProcessor.UpdateItemName;
			return name;
		}

		public string[] ListAttrs()
		{
			ParamList<string> names;
			QueryParameter column;
			string[] result;
			// With neither statement.s() nor statement.G() set there are no columns to report, so
			// an empty array is returned.
			if (this.statement.s() == null && this.statement.G() == null)
			{
				result = new string[0];
			}
			else
			{
				names = new ParamList<string>();
				using (DependencyEnumerator<QueryParameter> columns = this.statement.aea.acr.mz())
				{
					while (columns.MoveNext())
					{
						column = columns.Current;
						names.Add(column.m);
						// A column whose value is the NullMarker.m instance also gets a
						// "null:"-prefixed name; the check is a reference comparison.
						if ((object)column.adl == (object)NullMarker.m)
						{
							names.Add("null:" + column.m);
						}
					}
				}
				result = names.mI(typeof(string));
			}
			return result;
		}

		public string SetAttr(string name, string value)
		{
			string result = null;
			return result;
		}

		public string GetAttr(string name)
		{
			QueryParameter column;
			ParamDescriptor parameter;
			if ((this.statement.s() == null && this.statement.G() == null) || name == null || name.Length <= 0)
			{
				return null;
			}
			using (DependencyEnumerator<QueryParameter> columns = this.statement.aea.acr.mz())
			{
				while (columns.MoveNext())
				{
					column = columns.Current;
					// Names match case-insensitively. A placeholder value (D() true) is looked up
					// by name in the parameters. When that parameter is missing or has no value,
					// the loop keeps scanning later columns and may end in null.
					if (column.m.ToLower().Equals(name.ToLower()))
					{
						if (column.adl.D())
						{
							parameter = TypeMapper.m(parameters, column.adl.aec);
							if (parameter != null && parameter.yp != null)
							{
								return parameter.yp.ToString();
							}
						}
						else
						{
							// A literal value is returned exactly as written in the statement.
							return column.adl.aec;
						}
					}
				}
			}
			return null;
		}
	}
}
