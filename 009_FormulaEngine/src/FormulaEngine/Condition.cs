/*
 * Base of the criteria trees: single or composite nodes that can negate themselves, render SQL and
 * give a value.
 */
using System.Text;
using System.Data.SqlTypes;
namespace FormulaEngine {
public abstract class Condition { 
	public abstract bool IsComposite();
	public abstract Condition Negated();
	public abstract void AppendSql(StringBuilder builder, SqlNameFormatter formatter);
	public abstract object GetValue();
}
 }
