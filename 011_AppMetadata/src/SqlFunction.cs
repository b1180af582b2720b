/*
 * Defines the function objects that FunctionRegistry resolves and SqlFunctionCall evaluates.
 * SqlFunction carries the name, return type and argument bounds that SqlFunctionCall checks, and
 * each subclass computes its string result differently. FormatterFunction delegates to a formatter
 * and reads its bounds from that formatter's definition. ExpressionFunction rebuilds expression
 * text from the call, AttributeFunction reads an item attribute, ScopeIdentityFunction reads a key
 * column from the connection's current rows, and CastFunction passes its first value through.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
namespace App.Metadata
{
public abstract class SqlFunction	{
	
	public String Name;
    public String ReturnType;
    public int MaxArgs;
    public int MinArgs;
		
	public abstract String Evaluate(MelmeTro.RSBItem item, IdentityFunction call, String[] values, String[] args);
    protected internal SqlFunction(String name) {
        this.Name = name;
    }

    /// <summary>
    /// Only positive bounds are stored. Zero or a negative value leaves the field at 0, so passing
    /// 0, 0 gives a function that accepts no arguments.
    /// </summary>
    protected internal SqlFunction(String name, String returnType, int maxArgs, int minArgs) {
        this.Name = name;
        this.ReturnType = returnType;
        if (maxArgs > 0)
            this.MaxArgs = maxArgs;
        if (minArgs > 0)
            this.MinArgs = minArgs;
    }
}
	
internal class FormatterFunction : SqlFunction	{
	
	protected internal MelmeTro.RSBFormatter Formatter;
	
	public FormatterFunction(String name, MelmeTro.RSBFormatter formatter) : base(name) {
		this.Formatter = formatter;
		this.Name = name;
		this.Initialize();
	}
		
	public override String Evaluate(MelmeTro.RSBItem item, IdentityFunction call, String[] values, String[] args) {
		 String result = this.Formatter.Format(values, args);
		 return result;
	}
	/// <summary>
	/// Derives the return type and argument bounds from the formatter's definition. Example: a
	/// SingleValueNotNullFormatter with two inputs, one with aie set, gives MaxArgs 3 and MinArgs
	/// 2. Any input whose o is "*" raises MaxArgs to 255.
	/// </summary>
	private void Initialize()	{
		OperationExporter exporter = new OperationExporter(Utility.GetTypeName(this.Formatter));
		exporter.ParseDefinition(this.Formatter.Info());
		ReturnType = "string";
		
		ObjectList outputs = exporter.GetOutputs();
		if (outputs.GetCount() > 0) {
			ParameterInfo output = (ParameterInfo)outputs.GetItem(0);
			if (output.J != null && output.J.Length > 0)
				ReturnType = output.J;
		}
		
		ObjectList inputs = exporter.GetInputs();
		MaxArgs = inputs.GetCount();
		MinArgs = 0;
		
		bool variadic = false;
		for (int i = 0; i < inputs.GetCount(); i++) {
			ParameterInfo input = (ParameterInfo)inputs.GetItem(i);
			if (input.aie)
				MinArgs++;
			if (input.o.Equals("*"))
				variadic = true;
		}
		if (this.Formatter is MelmeTro.Formatters.SingleValueFormatter) {
			MaxArgs++;
		} else if (this.Formatter is MelmeTro.Formatters.SingleValueNotNullFormatter) {
			MaxArgs++;
			MinArgs++;
		}
		if (variadic)
				MaxArgs = 255;
	}
}

internal sealed class ExpressionFunction : FormatterFunction	{
	
	internal static MelmeTro.Formatters.expr2 ExpressionFormatter = new MelmeTro.Formatters.expr2();
	
	/// <summary>
	/// The base constructor has already run Initialize, so these values replace the bounds it
	/// derived.
	/// </summary>
	public ExpressionFunction() : base("EXPR", ExpressionFormatter) {
		MaxArgs = 255;
		MinArgs = 1;
	}
	
	public override String Evaluate(MelmeTro.RSBItem item, IdentityFunction call, String[] values, String[] args)
	{
		// values is ignored, and the expression text is rebuilt from the call. RenderCall leaves
		// literals out of args for EXPR, so when there are no nested calls, args holds the column
		// values in the same order as @p1, @p2.
		String expression = this.BuildExpression(call);
		
		return Formatter.Format(new String[] {
			expression
		}, args);
	}
		
	private String BuildExpression(IdentityFunction call)	{
		int parameterIndex = 1;	
		TextBuilder builder = new TextBuilder();
		
		for (int i = 0; i < call.q.GetCount(); i++)	{
			object argument = call.q.GetItem(i);
			
			if (argument is ColumnAssignment) {
				builder.uk("@p" + (parameterIndex++));
			} else if (argument is ColumnValueSpec) {
				builder.uk(((ColumnValueSpec)argument).afo);
			}
		}
		
		String expression = builder.Nq();
		return expression;
	}
}
	
internal sealed class AttributeFunction : SqlFunction	{
	public AttributeFunction(String name, String returnType, int maxArgs, int minArgs) : base(name, returnType, maxArgs, minArgs) {
	}
	public override string Evaluate(MelmeTro.RSBItem item, IdentityFunction call, String[] values, string[] args) {
		 String result = "";
		 // Prefers the item attribute named by DataTypeHelper.BuildExpressionName, then falls back
		 // to the first value, and gives an empty string when neither exists.
		 String attribute = DataTypeHelper.BuildExpressionName(call);
		
		if (attribute != null && item.GetAttr(attribute) != null) {
			result = item.GetAttr(attribute);
		} else if (values != null && values.Length > 0) {
			result = values[0];
		}
		
		return result;
	}
}

internal sealed class ScopeIdentityFunction : SqlFunction	{
	private static String FunctionName = "SCOPE_IDENTITY";
	
	private CacheConnection connection;
	public ScopeIdentityFunction(CacheConnection connection) : base(ScopeIdentityFunction.FunctionName, "String", 0, 0) {
		this.connection = connection;
	}
	
	public override String Evaluate(MelmeTro.RSBItem item, IdentityFunction call, String[] values, string[] args) {
		// Takes the first key column, in GetColumnsByMode order, for which current rows exist, and
		// returns that column's value from row 0. An empty filter, no such column or any exception
		// gives null.
		String filter = connection.LastFilter;
		
		if (filter != null && filter.Length > 0) {		
			try	{
				ItemList<MelmeTro.RSBItem> columns = connection.GetColumnsByMode(filter, 0);
				
				foreach (MelmeTro.RSBItem column in columns) {
					bool isKey = MelmeTro.DortaRo.GetAsBool(column.GetAttr(MetadataHelper.IsKeyAttr));
					
					if (!isKey)
						continue;
					
					String columnName = column.GetAttr(MetadataHelper.ColumnNameAttr);					
					ItemList<MelmeTro.RSBItem> rows = connection.GetCurrentItems();
					
					if (rows != null && rows.Nu() > 0)
						return rows.uk(0).GetAttr(columnName);
				}
			} catch (Exception) {
			}
		}
		return null;
	}
}

internal sealed class CastFunction : SqlFunction	{
	public static String CastName = "CAST";

	public int Length;
	public int Scale;

	public CastFunction() :
		base(CastName, "string", 255, 3)
	{
	}

	/// <summary>
	/// Returns the first value unchanged, or null. The target type lives in ReturnType, as set by
	/// ResolveFunction.
	/// </summary>
	public override String Evaluate(MelmeTro.RSBItem item, IdentityFunction call, String[] values, string[] args) {
		String result;
		if (values != null && values.Length >= 1) {
			result = values[0];
		} else {
			result = null;
		}
		return result;
	}
}
}
