/*
 * Wraps one parsed function call with its resolved SqlFunction and renders it against an item.
 * Create resolves through the registry and validates argument counts at once, so any returned
 * instance has a known function and a count within its bounds. Render evaluates arguments
 * recursively, creating and validating a nested SqlFunctionCall for each inner call. It then
 * splits the collected values between the values and args parameters of Evaluate.
 */
using System;
using System.IO;
using MelmeTro;

namespace App.Metadata
{
public class SqlFunctionCall	{
	
	protected internal IdentityFunction Call;
	
	protected internal FunctionRegistry Registry;
	protected internal SqlFunction Function;
        
	private SqlFunctionCall() {
	}
        
	public static SqlFunctionCall Create(IdentityFunction call, FunctionRegistry registry) {
		SqlFunctionCall result = new SqlFunctionCall();
		result.Registry = registry;
		result.Call = call;
		result.Function = registry.ResolveFunction(call);
		result.Validate();
		return result;
	}
        
	private void Validate()	{
		SqlFunction function = Function;
		if (function == null)
			throw new MelmeTro.RSBException("sql:function", "Unknown function encountered. Function: '" + Call.u + "'.");
		// Example: SUM has MaxArgs 1, so a two-argument SUM throws the at-most error here.
		if (Call.q.GetCount() > function.MaxArgs)
			throw new MelmeTro.RSBException("sql:function", "Function '" + Call.u + "' accepts at most " + function.MaxArgs + " arguments.");
		if (Call.q.GetCount() < function.MinArgs)
			throw new MelmeTro.RSBException("sql:function", "Function '" + Call.u + "' accepts at least " + function.MinArgs + " arguments.");
	}
        
	public SqlFunction GetFunction()	{
		SqlFunction function = Function;
		return function;
	}

	
	public String Render(MelmeTro.RSBItem item)	{
		String result = RenderCall(this, item);
		return result;
	}
	
	
	private static String RenderCall(SqlFunctionCall call, MelmeTro.RSBItem item)	{
		// Returns null instead of throwing when the call, its registry or its function is missing.
		if (call == null || call.Registry == null)
			return null;
		IdentityFunction node = call.Call;
		SqlFunction function = call.Function;
		if (function == null)
			return null;
		ItemList<String> values = new ItemList<String>();
		
		for (int i = 0; i < node.q.GetCount(); i++)	{
			object argument = node.q.GetItem(i);
			
			if (argument is IdentityFunction)	{
				values.Add(RenderCall(SqlFunctionCall.Create((IdentityFunction)argument, call.Registry), item));
			} else if (argument is ColumnAssignment) {
				ColumnAssignment column = (ColumnAssignment)argument;
				String name = column.u;
				// With a non-empty aev, only the last dotted segment is kept: u "t.price" with aev
				// "o" reads attribute "o_price". Otherwise the name is used whole.
				String[] parts = name.Split('.');
				
				if (parts.Length > 0 && column.aev != null && !column.aev.Equals(""))
					name = column.aev + '_' + parts[parts.Length - 1];
				
				values.Add(item.GetAttr(name));
			} else if (argument is ColumnValueSpec) {
				if (function.Name.Equals("EXPR"))
					continue;
				
				values.Add(((ColumnValueSpec)argument).afo);
			}
		}
		
		// Dispatch: with Nu at 0, values is null and args is empty. EXPR gets everything in args.
		// A single item goes in values. Otherwise item 0 goes alone in values and the rest in
		// args, so when Nu gives 3, items a, b, c become values [a] and args [b, c].
		if (values.Nu() == 0) {
			String[] noValues = null;
			return function.Evaluate(item, node, noValues, new String[0]);
		}
		
		if (function.Name.Equals("EXPR")) {
			return function.Evaluate(item, node, null, values.uW(typeof(String)));
		}
		
		if (values.Nu() == 1) {
			return function.Evaluate(item, node, values.uW(typeof(String)), new String[0]);
		}
		
		String[] firstValue = new String[1];
		
		firstValue[0] = values.uk(0);
		
		String[] leading = firstValue;
		String[] rest = new String[values.Nu() - 1];
		
		TimeUtil2.CopyArray(values.uW(typeof(String)), 1, rest, 0, rest.Length);
		
		return function.Evaluate(item, node, leading, rest);
	}
 }
	
}
