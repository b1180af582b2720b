/*
 * Read-only attribute item over a statement's filter tree. ListAttrs walks the tree depth first,
 * left branch before right, collecting each distinct lowercased column named in a leaf. GetAttr
 * walks it the same way to gather every value compared against one column, and returns one of them
 * chosen by an optional "#n" suffix.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	public class ExpressionAttributeItem : RSBBasicItem
	{
		private QueryStatement statement = null;

		private ParamList<ParamDescriptor> parameters = null;

		public ExpressionAttributeItem(QueryStatement statement, ParamList<ParamDescriptor> parameters)
		{
			this.statement = statement;
			this.parameters = parameters;
		}

		public string GetName()
		{
			string name = RequestProcessor.WhereItemName;
			return name;
		}

		public string[] ListAttrs()
		{
			ParamList<string> names;
			string[] result;
			if (this.statement.aea == null || this.statement.aea.act == null)
			{
				result = new string[0];
			}
			else
			{
				names = new ParamList<string>();
				this.CollectNames(this.statement.aea.act, names);
				result = names.mI(typeof(string));
			}
			return result;
		}

		private void CollectNames(FilterNode node, ParamList<string> names)
		{
			string name;
			FilterNode left;
			FilterNode right;
			if (node is FilterLeaf)
			{
				name = ((FilterLeaf)node).adr.aec.ToLower();
				// Duplicates are skipped, so a column tested twice is listed once, at its first
				// position.
				if (!names.Contains(name))
				{
					names.Add(name);
				}
			}
			else if (node is FilterGroup)
			{
				left = ((FilterGroup)node).q;
				right = ((FilterGroup)node).f;
				this.CollectNames(left, names);
				this.CollectNames(right, names);
			}
		}

		public string SetAttr(string name, string value)
		{
			string result = null;
			return result;
		}

		public string GetAttr(string name)
		{
			ParamList<string> values;
			string column;
			int index;
			string result;
			if (this.statement.aea == null || this.statement.aea.act == null)
			{
				result = null;
			}
			else
			{
				values = new ParamList<string>();
				column = name;
				index = 1;
				// A name such as "price#2" splits into column "price" and index 2; without "#" the
				// index stays 1. A non-numeric suffix makes int.Parse throw.
				if ((index = name.IndexOf('#')) > -1)
				{
					column = StringUtil.l(name, 0, index);
					index = int.Parse(StringUtil.mD(name, index + 1));
				}
				// Zero or negative indexes are treated as 1.
				if (index <= 1)
				{
					index = 1;
				}
				this.CollectValues(this.statement.aea.act, parameters, column, values);
				if (values.jm() <= 0)
				{
					result = null;
				}
				else if (values.jm() > 1)
				{
					// With several values the 1-based index selects one. For values ["10","20"],
					// "price#2" yields "20" and "price#3" throws. A single value is returned
					// whatever the index.
					if (index > values.jm())
					{
						throw new RSBException("_where", "Index out of range. The index must be between 1 and " + values.jm() + ".");
					}
					result = values.mA(index - 1);
				}
				else
				{
					result = values.mA(0);
				}
			}
			return result;
		}

		private void CollectValues(FilterNode node, ParamList<ParamDescriptor> parameters, string column, ParamList<string> values)
		{
			FilterLeaf leaf;
			string name;
			ParamDescriptor parameter;
			if (node is FilterLeaf)
			{
				leaf = (FilterLeaf)node;
				name = leaf.adr.aec.ToLower();
				// The requested column is compared through StringUtil.mF against the lowercased
				// leaf column.
				if (StringUtil.mF(column, name))
				{
					// A placeholder is resolved against the parameter list. An unknown parameter
					// adds nothing, and a parameter without a value adds an empty string.
					if (leaf.adt.D())
					{
						parameter = TypeMapper.m(parameters, leaf.adt.aec);
						if (parameter != null)
						{
							values.Add((parameter.yp == null) ? "" : ExpressionUtil.ms(parameter.yp));
						}
					}
					else
					{
						values.Add(leaf.adt.aec);
					}
				}
			}
			else if (node is FilterGroup)
			{
				this.CollectValues(((FilterGroup)node).q, parameters, column, values);
				this.CollectValues(((FilterGroup)node).f, parameters, column, values);
			}
		}
	}
}
