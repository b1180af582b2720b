/*
 * Checks a parsed condition tree against a catalog's column metadata and throws an RSBException
 * when a comparison uses an operator that its column's type does not permit. ValidateCondition
 * recurses through compound conditions. It checks each comparison leaf against the item list from
 * catalog.SelectedItems, or from FallbackItems when that is null. Subclasses supply ListAttrs and
 * GetAttr, but the validation itself reads neither.
 */
using System;
using MelmeTro;
namespace App.Metadata
{
public abstract class ConditionValidatorBase	{

	public abstract ItemList<String> ListAttrs() ;

	public abstract String GetAttr(String name, RsbItemCatalog catalog) ;
	
	protected internal ConditionValidatorBase() {
	}
	
	/// <summary>
	/// Returns normally when the condition passes. A null condition, a null item list in both
	/// catalog places, and condition kinds other than compound or comparison all pass without
	/// checks.
	/// </summary>
	public virtual void ValidateCondition(Condition condition, RsbItemCatalog catalog)	{
		if (condition == null) {
			return;
		}
		
		if (condition is CompoundCondition) {
			CompoundCondition compound = (CompoundCondition)condition;
			// Both sides are checked recursively, so a bad comparison anywhere in a nested tree
			// throws.
			ValidateCondition(compound.afb, catalog);
			ValidateCondition(compound.u, catalog);
			return;
		}
		
		if (condition is ComparisonCondition) {
			ItemList<MelmeTro.RSBItem> columns = catalog.SelectedItems;
			
			if (columns == null)
				columns = catalog.FallbackItems;
			if (columns == null)
				return;
			
			ComparisonCondition comparison = (ComparisonCondition)condition;
			String column = comparison.afd.afo;
			String op = comparison.afe;
			// Stays "string" when no catalog item's column-name attribute matches the column
			// through NameMatcher.uZ, so unknown columns get the strict string rules.
			String dataType = "string";
			
			foreach (MelmeTro.RSBItem item in columns) {
				if (item.GetAttr(MetadataHelper.ColumnNameAttr) != null && NameMatcher.uZ(item.GetAttr(MetadataHelper.ColumnNameAttr), column)) {
					dataType = item.GetAttr(MetadataHelper.SystemDataTypeAttr).ToLower();
					break;
				}
			}
			
			// String columns accept only = and LIKE. For example, op ">" on an unmatched column
			// throws the string-column error.
			if (StringHelper.ut(dataType, "string")) {
				if (StringHelper.ut(op, "=") || StringHelper.ut(op, "LIKE"))
					return;
				throw new MelmeTro.RSBException("rsb:query", "The operator '" + op + "' cannot be used on string columns. Column: [" + column + "].");
			}
			
			// A type outside this list, such as boolean, returns without any operator check.
			if (!StringHelper.ut(dataType, "int") && 	
				!StringHelper.ut(dataType, "xs:int") && 
				!StringHelper.ut(dataType, "integer") && 
				!StringHelper.ut(dataType, "xs:integer") && 
				!StringHelper.ut(dataType, "int32") && 
				!StringHelper.ut(dataType, "long") && 
				!StringHelper.ut(dataType, "xs:long") && 
				!StringHelper.ut(dataType, "decimal") && 
				!StringHelper.ut(dataType, "xs:decimal") && 
				!StringHelper.ut(dataType, "double") && 
				!StringHelper.ut(dataType, "xs:double") && 
				!StringHelper.ut(dataType, "time") && 
				!StringHelper.ut(dataType, "xs:time") && 
				!StringHelper.ut(dataType, "datetime") && 
				!StringHelper.ut(dataType, "xs:datetime") && 
				!StringHelper.ut(dataType, "date") && 
				!StringHelper.ut(dataType, "xs:date"))
			{
				return;
			}
			
			// LIKE is not in this list, so LIKE on an xs:int column throws the numeric-column
			// error.
			if (StringHelper.ut(op, "=") || StringHelper.ut(op, ">") || StringHelper.ut(op, "<") || StringHelper.ut(op, ">=") || StringHelper.ut(op, "<=") || StringHelper.ut(op, "!="))
				return;
			throw new MelmeTro.RSBException("rsb:query", "The operator '" + op + "' cannot be used on numeric columns. Column: [" + column + "].");
		}
	}
}
}
