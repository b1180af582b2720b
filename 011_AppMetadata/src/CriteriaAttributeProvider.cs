/*
 * Turns a condition tree into a parenthesised filter string for the Criteria and Criteriaq
 * attributes and passes all other names to the base QueryItem. GetAttr picks the column metadata
 * and starts AppendCondition at the root. AppendCondition recurses through compound nodes and, at
 * each comparison, renames the column, finds its data type, substitutes a named value and formats
 * the operand.
 */
using System;
using System.Text;

namespace App.Metadata {
	internal class CriteriaAttributeProvider : QueryItem
	{
		static DateFormatter dateFormatter = new DateFormatter("yyyy-MM-dd'T'HH:mm:ss.S");

		public override string GetAttr(string name, RsbItemCatalog context) {

			ItemList<MelmeTro.RSBItem> csColInfo = context.SelectedItems;

			// FallbackItems, when set, replaces SelectedItems as the source of column data types.
			if (context.FallbackItems != null) {
				csColInfo = context.FallbackItems;
			}

			if (StringHelper.ut(name, "Criteria") || StringHelper.ut(name, "Criteriaq")) {
				// Criteriaq differs only in wrapping every column name in square brackets.
				bool isText = StringHelper.ut(name, "Criteriaq");
				StringBuilder retVal = new StringBuilder();
				if (context.Context != null && context.Context.M() != null && context.Context.M().aef != null) {
					AppendCondition(context.Context.M().aef, retVal, context.NamedItems, csColInfo, context.Context.M().aed, isText);
				}
				string s = retVal.ToString();
				// Every AppendCondition call writes "(" first and ")" last, so when a root
				// condition exists s starts and ends with them before StringHelper.L runs on
				// strings longer than two characters.
				if (s.Length > 2) {
					s = StringHelper.L(s, 1, s.Length - 1);
				}
				return s;
			} else
				return base.GetAttr(name, context);
		}

		private void AppendCondition(Condition conditionDefNode, StringBuilder retVal, ItemList<NamedValue> paramDefS, ItemList<MelmeTro.RSBItem> colMetaInfo, ItemList<ColumnAssignment> transformDefS, bool isTextQuote) {

			// Compound nodes write afb before u inside one pair of parentheses, with AND or OR
			// between them; an operator outside the switch leaves only a space between the
			// operands.
			if (conditionDefNode is CompoundCondition) {
				CompoundCondition compoundCond = (CompoundCondition)conditionDefNode;
				retVal.Append("(");
				AppendCondition(compoundCond.afb, retVal, paramDefS, colMetaInfo, transformDefS, isTextQuote);
				retVal.Append(" ");
				switch (compoundCond.q) {
					case LogicalOperator.And: retVal.Append("AND ");  break;
					case LogicalOperator.Or: retVal.Append("OR ");  break;
				}
				AppendCondition(compoundCond.u, retVal, paramDefS, colMetaInfo, transformDefS, isTextQuote);
				retVal.Append(")");
			}
			else {

				ComparisonCondition simpleCond = (ComparisonCondition)conditionDefNode;
				string col = simpleCond.afd.afo;
				// There is no break, so assignments apply in list order to the already renamed
				// column: a→b then b→c turns a into c, while b→c then a→b leaves b.
				using (ItemEnumerator<ColumnAssignment> transforms = transformDefS.uZ()) {
					while (transforms.MoveNext()) {
						ColumnAssignment xform = transforms.Current;
						if (xform.N.Equals(col)) {
							col = xform.u;
						}
					}
				}

				retVal.Append("(");
				if (isTextQuote) {
					retVal.Append("[" + col + "]");
				} else {
					retVal.Append(col);
				}

				retVal.Append(" ").Append(simpleCond.afe.ToUpper()).Append(" ");

				ColumnValueSpec valueAttr = simpleCond.aff;
				// Stays "string" when no metadata item matches; the first match decides.
				string colInfo = "string";
				using (ItemEnumerator<MelmeTro.RSBItem> items = colMetaInfo.uZ()) {
					while (items.MoveNext()) {
						MelmeTro.RSBItem item = items.Current;
						if (item.GetAttr(MetadataHelper.ColumnNameAttr) != null && NameMatcher.uZ(item.GetAttr(MetadataHelper.ColumnNameAttr), col)) {
							colInfo = item.GetAttr(MetadataHelper.SystemDataTypeAttr).ToLower();
							break;
						}
					}
				}
				// When aff.S() holds and a NamedValue named aff.afo has a non-null Value, that
				// value replaces the operand, typed CHAR for string columns and DATA otherwise.
				if (simpleCond.aff.S() && paramDefS != null) {
					NamedValue paramDefValue = DataTypeHelper.FindNamedItem(paramDefS, simpleCond.aff.afo);
					if (paramDefValue != null && paramDefValue.Value != null) {
						TokenKind outputType = TokenKind.CHAR;
						if (!colInfo.Equals("string")) {
							outputType = TokenKind.DATA;
						}
						valueAttr = new ColumnValueSpec(paramDefValue.Value.ToString(), outputType);
					}
				}

				if (valueAttr.S()) {
					retVal.Append(valueAttr.afo);
				}
				else {
					if (colInfo.Equals("datetime")) {
						// A value DateParser cannot read is left as it was.
						try {
							DateTime dttemp = DateParser.f(valueAttr.afo, false, true).Nv();
							valueAttr = new ColumnValueSpec(dateFormatter.uk(dttemp), valueAttr.q);
						}
						catch { }
					}
					retVal.Append(SqlParser.FormatToken(valueAttr));
				}
				retVal.Append(")");
			}
		}
	}
}
