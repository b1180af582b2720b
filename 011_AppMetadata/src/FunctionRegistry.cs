/*
 * Resolves SQL function calls to SqlFunction objects that are later validated and evaluated. A
 * static map, built once in the static constructor, holds built-in string, date and math functions
 * backed by formatter instances, plus any aggregates named in ExcelAdoDefaults.ExcludedSheets.
 * Each instance keeps its own map for aggregates from RegisterAggregates, functions from
 * AddUserFunction and formatters found on demand. ResolveFunction builds CAST specially and
 * otherwise consults the static map before the instance map, so a built-in shadows a user function
 * with the same upper-case name. IsAggregate relies on aggregates being AttributeFunction
 * instances.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
namespace App.Metadata
{
public class FunctionRegistry	{	

	/// <summary>
	/// Walked by both RegisterAggregates and UnregisterAggregates.
	/// </summary>
	private static String[] aggregateNames = {"SUM", "COUNT", "AVG", "MIN", "MAX", "TOTAL"};
	
	/// <summary>
	/// Shared by every registry instance and filled only in the static constructor.
	/// </summary>
	private static ItemMap<String, SqlFunction> builtinFunctions = new ItemMap<String, SqlFunction>();
	
	/// <summary>
	/// Per-instance map. Keys are upper case to match the upper-cased lookups in ResolveFunction
	/// and TryLoadFormatter.
	/// </summary>
	private ItemMap<String, SqlFunction> userFunctions = new ItemMap<String, SqlFunction>();

	/// <summary>
	/// When false, TryLoadFormatter never looks outside the two maps, so unknown names resolve to
	/// null.
	/// </summary>
	private bool allowFormatterLookup = false;
	
	/// <summary>
	/// Fetched lazily on the first formatter lookup and reused by this instance for later lookups.
	/// </summary>
	private RequestContext requestContext;

	public FunctionRegistry(bool allowLookup) {
		allowFormatterLookup = allowLookup;
	}
	
	/// <summary>
	/// Each of the six names gets an AttributeFunction in the instance map. All take one argument
	/// and return double, except COUNT returns int. COUNT's minimum of 0 leaves MinArgs at 0, so
	/// COUNT with no arguments passes validation, while the others need exactly one. Built-ins
	/// under the same key still win in ResolveFunction.
	/// </summary>
	public void RegisterAggregates() {
		foreach (String name in aggregateNames) {
			if (name.Equals("SUM"))
				userFunctions.ue("SUM", new AttributeFunction("SUM", "double", 1, 1));
			else if (name.Equals("AVG"))
				userFunctions.ue("AVG", new AttributeFunction("AVG", "double", 1, 1));
			else if (name.Equals("MIN"))
				userFunctions.ue("MIN", new AttributeFunction("MIN", "double", 1, 1));
			else if (name.Equals("MAX"))
				userFunctions.ue("MAX", new AttributeFunction("MAX", "double", 1, 1));
			else if (name.Equals("COUNT"))
				userFunctions.ue("COUNT", new AttributeFunction("COUNT", "int", 1, 0));
			else if (name.Equals("TOTAL"))
				userFunctions.ue("TOTAL", new AttributeFunction("TOTAL", "double", 1, 1));
		}
	}
	
	/// <summary>
	/// Walks the same six names as RegisterAggregates and passes each one to userFunctions.ua.
	/// </summary>
	public void UnregisterAggregates() {
		foreach (String str in aggregateNames)
			userFunctions.ua(str);
	}

	/// <summary>
	/// Each formatter below is a single instance shared by every FunctionRegistry through the
	/// static map.
	/// </summary>
	private static MelmeTro.Formatters.ascii asciiFormatter = new MelmeTro.Formatters.ascii();
	private static MelmeTro.Formatters.char2 charFormatter = new MelmeTro.Formatters.char2();
	private static MelmeTro.Formatters.charindex charIndexFormatter = new MelmeTro.Formatters.charindex();
	private static MelmeTro.Formatters.len lenFormatter = new MelmeTro.Formatters.len();
	private static MelmeTro.Formatters.ltrim ltrimFormatter = new MelmeTro.Formatters.ltrim();
	private static MelmeTro.Formatters.nchar ncharFormatter = new MelmeTro.Formatters.nchar();
	private static MelmeTro.Formatters.rtrim rtrimFormatter = new MelmeTro.Formatters.rtrim();
	private static MelmeTro.Formatters.soundex soundexFormatter = new MelmeTro.Formatters.soundex();
	private static MelmeTro.Formatters.space spaceFormatter = new MelmeTro.Formatters.space();
	private static MelmeTro.Formatters.unicode unicodeFormatter = new MelmeTro.Formatters.unicode();
	private static MelmeTro.Formatters.concat concatFormatter = new MelmeTro.Formatters.concat();
	private static MelmeTro.Formatters.patindex patIndexFormatter = new MelmeTro.Formatters.patindex();
	private static MelmeTro.Formatters.str strFormatter = new MelmeTro.Formatters.str();
	private static MelmeTro.Formatters.quotename quoteNameFormatter = new MelmeTro.Formatters.quotename();
	private static MelmeTro.Formatters.stuff stuffFormatter = new MelmeTro.Formatters.stuff();
	private static MelmeTro.Formatters.replace replaceFormatter = new MelmeTro.Formatters.replace();
	private static MelmeTro.Formatters.substring substringFormatter = new MelmeTro.Formatters.substring();
	private static MelmeTro.Formatters.format formatFormatter = new MelmeTro.Formatters.format();
	private static MelmeTro.Formatters.replicate replicateFormatter = new MelmeTro.Formatters.replicate();
	private static MelmeTro.Formatters.left leftFormatter = new MelmeTro.Formatters.left();
	private static MelmeTro.Formatters.reverse reverseFormatter = new MelmeTro.Formatters.reverse();
	private static MelmeTro.Formatters.upper upperFormatter = new MelmeTro.Formatters.upper();
	private static MelmeTro.Formatters.right rightFormatter = new MelmeTro.Formatters.right();
	private static MelmeTro.Formatters.lower lowerFormatter = new MelmeTro.Formatters.lower();
	private static MelmeTro.Formatters.current_timestamp currentTimestampFormatter = new MelmeTro.Formatters.current_timestamp();
	private static MelmeTro.Formatters.datefromparts dateFromPartsFormatter = new MelmeTro.Formatters.datefromparts();
	private static MelmeTro.Formatters.datename dateNameFormatter = new MelmeTro.Formatters.datename();
	private static MelmeTro.Formatters.datepart datePartFormatter = new MelmeTro.Formatters.datepart();
	private static MelmeTro.Formatters.datetime2fromparts dateTime2FromPartsFormatter = new MelmeTro.Formatters.datetime2fromparts();
	private static MelmeTro.Formatters.datetimefromparts dateTimeFromPartsFormatter = new MelmeTro.Formatters.datetimefromparts();
	private static MelmeTro.Formatters.eomonth eoMonthFormatter = new MelmeTro.Formatters.eomonth();
	private static MelmeTro.Formatters.getdate getDateFormatter = new MelmeTro.Formatters.getdate();
	private static MelmeTro.Formatters.getutcdate getUtcDateFormatter = new MelmeTro.Formatters.getutcdate();
	private static MelmeTro.Formatters.isdate isDateFormatter = new MelmeTro.Formatters.isdate();
	private static MelmeTro.Formatters.smalldatetimefromparts smallDateTimeFromPartsFormatter = new MelmeTro.Formatters.smalldatetimefromparts();
	private static MelmeTro.Formatters.sysdatetime sysDateTimeFormatter = new MelmeTro.Formatters.sysdatetime();
	private static MelmeTro.Formatters.sysutcdatetime sysUtcDateTimeFormatter = new MelmeTro.Formatters.sysutcdatetime();
	private static MelmeTro.Formatters.timefromparts timeFromPartsFormatter = new MelmeTro.Formatters.timefromparts();
	private static MelmeTro.Formatters.year2 yearFormatter = new MelmeTro.Formatters.year2();
	private static MelmeTro.Formatters.month2 monthFormatter = new MelmeTro.Formatters.month2();
	private static MelmeTro.Formatters.day2 dayFormatter = new MelmeTro.Formatters.day2();
	private static MelmeTro.Formatters.datediff2 dateDiffFormatter = new MelmeTro.Formatters.datediff2();
	private static MelmeTro.Formatters.dateadd2 dateAddFormatter = new MelmeTro.Formatters.dateadd2();
	private static MelmeTro.Formatters.AbsFormatter absFormatter = new MelmeTro.Formatters.AbsFormatter();
	private static MelmeTro.Formatters.acos acosFormatter = new MelmeTro.Formatters.acos();
	private static MelmeTro.Formatters.asin asinFormatter = new MelmeTro.Formatters.asin();
	private static MelmeTro.Formatters.atan atanFormatter = new MelmeTro.Formatters.atan();
	private static MelmeTro.Formatters.Atan2Formatter atan2Formatter = new MelmeTro.Formatters.Atan2Formatter();
	private static MelmeTro.Formatters.ceiling2 ceilingFormatter = new MelmeTro.Formatters.ceiling2();
	private static MelmeTro.Formatters.cos cosFormatter = new MelmeTro.Formatters.cos();
	private static MelmeTro.Formatters.cot cotFormatter = new MelmeTro.Formatters.cot();
	private static MelmeTro.Formatters.degrees degreesFormatter = new MelmeTro.Formatters.degrees();
	private static MelmeTro.Formatters.exp expFormatter = new MelmeTro.Formatters.exp();
	private static MelmeTro.Formatters.floor2 floorFormatter = new MelmeTro.Formatters.floor2();
	private static MelmeTro.Formatters.log logFormatter = new MelmeTro.Formatters.log();
	private static MelmeTro.Formatters.log10 log10Formatter = new MelmeTro.Formatters.log10();
	private static MelmeTro.Formatters.pi piFormatter = new MelmeTro.Formatters.pi();
	private static MelmeTro.Formatters.power powerFormatter = new MelmeTro.Formatters.power();
	private static MelmeTro.Formatters.radians radiansFormatter = new MelmeTro.Formatters.radians();
	private static MelmeTro.Formatters.rand2 randFormatter = new MelmeTro.Formatters.rand2();
	private static MelmeTro.Formatters.round2 roundFormatter = new MelmeTro.Formatters.round2();
	private static MelmeTro.Formatters.sign signFormatter = new MelmeTro.Formatters.sign();
	private static MelmeTro.Formatters.sin sinFormatter = new MelmeTro.Formatters.sin();
	private static MelmeTro.Formatters.sqrt2 sqrtFormatter = new MelmeTro.Formatters.sqrt2();
	private static MelmeTro.Formatters.square squareFormatter = new MelmeTro.Formatters.square();
	private static MelmeTro.Formatters.tan tanFormatter = new MelmeTro.Formatters.tan();

	/// <summary>
	/// C# runs every static field initializer before this body, so all the formatter fields above
	/// are already set when used here.
	/// </summary>
	static FunctionRegistry()	{
		builtinFunctions.ue("ASCII", new FormatterFunction("ASCII", asciiFormatter));
		builtinFunctions.ue("CHAR", new FormatterFunction("CHAR", charFormatter));
		builtinFunctions.ue("CHARINDEX", new FormatterFunction("CHARINDEX", charIndexFormatter));
		builtinFunctions.ue("LEN", new FormatterFunction("LEN", lenFormatter));
		builtinFunctions.ue("LTRIM", new FormatterFunction("LTRIM", ltrimFormatter));
		builtinFunctions.ue("NCHAR", new FormatterFunction("NCHAR", ncharFormatter));
		builtinFunctions.ue("RTRIM", new FormatterFunction("RTRIM", rtrimFormatter));
		builtinFunctions.ue("SOUNDEX", new FormatterFunction("SOUNDEX", soundexFormatter));
		builtinFunctions.ue("SPACE", new FormatterFunction("SPACE", spaceFormatter));
		builtinFunctions.ue("UNICODE", new FormatterFunction("UNICODE", unicodeFormatter));
		builtinFunctions.ue("CONCATENATE", new FormatterFunction("CONCATENATE", concatFormatter));
		// CONCAT and CONCATENATE wrap the same concat formatter, so they share its argument bounds
		// and its output.
		builtinFunctions.ue("CONCAT", new FormatterFunction("CONCAT", concatFormatter));
		builtinFunctions.ue("PATINDEX", new FormatterFunction("PATINDEX", patIndexFormatter));
		builtinFunctions.ue("STR", new FormatterFunction("STR", strFormatter));
		builtinFunctions.ue("QUOTENAME", new FormatterFunction("QUOTENAME", quoteNameFormatter));
		builtinFunctions.ue("STUFF", new FormatterFunction("STUFF", stuffFormatter));
		builtinFunctions.ue("REPLACE", new FormatterFunction("REPLACE", replaceFormatter));
		builtinFunctions.ue("SUBSTRING", new FormatterFunction("SUBSTRING", substringFormatter));
		builtinFunctions.ue("FORMAT", new FormatterFunction("FORMAT", formatFormatter));
		builtinFunctions.ue("REPLICATE", new FormatterFunction("REPLICATE", replicateFormatter));
		builtinFunctions.ue("LEFT", new FormatterFunction("LEFT", leftFormatter));
		builtinFunctions.ue("REVERSE", new FormatterFunction("REVERSE", reverseFormatter));
		builtinFunctions.ue("UPPER", new FormatterFunction("UPPER", upperFormatter));
		builtinFunctions.ue("RIGHT", new FormatterFunction("RIGHT", rightFormatter));
		builtinFunctions.ue("LOWER", new FormatterFunction("LOWER", lowerFormatter));
		builtinFunctions.ue("CURRENT_TIMESTAMP", new FormatterFunction("CURRENT_TIMESTAMP", currentTimestampFormatter));
		builtinFunctions.ue("DATEFROMPARTS", new FormatterFunction("DATEFROMPARTS", dateFromPartsFormatter));
		builtinFunctions.ue("DATENAME", new FormatterFunction("DATENAME", dateNameFormatter));
		builtinFunctions.ue("DATEPART", new FormatterFunction("DATEPART", datePartFormatter));
		builtinFunctions.ue("DATETIME2FROMPARTS", new FormatterFunction("DATETIME2FROMPARTS", dateTime2FromPartsFormatter));
		builtinFunctions.ue("DATETIMEFROMPARTS", new FormatterFunction("DATETIMEFROMPARTS", dateTimeFromPartsFormatter));
		builtinFunctions.ue("EOMONTH", new FormatterFunction("EOMONTH", eoMonthFormatter));
		builtinFunctions.ue("GETDATE", new FormatterFunction("GETDATE", getDateFormatter));
		builtinFunctions.ue("GETUTCDATE", new FormatterFunction("GETUTCDATE", getUtcDateFormatter));
		builtinFunctions.ue("ISDATE", new FormatterFunction("ISDATE", isDateFormatter));
		builtinFunctions.ue("SMALLDATETIMEFROMPARTS", new FormatterFunction("SMALLDATETIMEFROMPARTS", smallDateTimeFromPartsFormatter));
		builtinFunctions.ue("SYSDATETIME", new FormatterFunction("SYSDATETIME", sysDateTimeFormatter));
		builtinFunctions.ue("SYSUTCDATETIME", new FormatterFunction("SYSUTCDATETIME", sysUtcDateTimeFormatter));
		builtinFunctions.ue("TIMEFROMPARTS", new FormatterFunction("TIMEFROMPARTS", timeFromPartsFormatter));
		builtinFunctions.ue("YEAR", new FormatterFunction("YEAR", yearFormatter));
		builtinFunctions.ue("MONTH", new FormatterFunction("MONTH", monthFormatter));
		builtinFunctions.ue("DAY", new FormatterFunction("DAY", dayFormatter));
		builtinFunctions.ue("DATEDIFF", new FormatterFunction("DATEDIFF", dateDiffFormatter));
		builtinFunctions.ue("DATEADD", new FormatterFunction("DATEADD", dateAddFormatter));
		builtinFunctions.ue("ABS", new FormatterFunction("ABS", absFormatter));
		builtinFunctions.ue("ACOS", new FormatterFunction("ACOS", acosFormatter));
		builtinFunctions.ue("ASIN", new FormatterFunction("ASIN", asinFormatter));
		builtinFunctions.ue("ATAN", new FormatterFunction("ATAN", atanFormatter));
		builtinFunctions.ue("ATN2", new FormatterFunction("ATN2", atan2Formatter));
		builtinFunctions.ue("CEILING", new FormatterFunction("CEILING", ceilingFormatter));
		builtinFunctions.ue("COS", new FormatterFunction("COS", cosFormatter));
		builtinFunctions.ue("COT", new FormatterFunction("COT", cotFormatter));
		builtinFunctions.ue("DEGREES", new FormatterFunction("DEGREES", degreesFormatter));
		builtinFunctions.ue("EXP", new FormatterFunction("EXP", expFormatter));
		builtinFunctions.ue("FLOOR", new FormatterFunction("FLOOR", floorFormatter));
		builtinFunctions.ue("LOG", new FormatterFunction("LOG", logFormatter));
		builtinFunctions.ue("LOG10", new FormatterFunction("LOG10", log10Formatter));
		builtinFunctions.ue("PI", new FormatterFunction("PI", piFormatter));
		builtinFunctions.ue("POWER", new FormatterFunction("POWER", powerFormatter));
		builtinFunctions.ue("RADIANS", new FormatterFunction("RADIANS", radiansFormatter));
		builtinFunctions.ue("RAND", new FormatterFunction("RAND", randFormatter));
		builtinFunctions.ue("ROUND", new FormatterFunction("ROUND", roundFormatter));
		builtinFunctions.ue("SIGN", new FormatterFunction("SIGN", signFormatter));
		builtinFunctions.ue("SIN", new FormatterFunction("SIN", sinFormatter));
		builtinFunctions.ue("SQRT", new FormatterFunction("SQRT", sqrtFormatter));
		builtinFunctions.ue("SQUARE", new FormatterFunction("SQUARE", squareFormatter));
		builtinFunctions.ue("TAN", new FormatterFunction("TAN", tanFormatter));
		// EXPR uses its own formatter and fixed argument bounds rather than one of the fields
		// above.
		builtinFunctions.ue("EXPR", new ExpressionFunction());
		
		// Each upper-cased entry naming SUM, AVG, MIN, MAX, COUNT or COUNT_DISTINCT adds a static
		// aggregate seen by every instance; other entries are skipped. TOTAL is not handled here,
		// and COUNT_DISTINCT exists only through this path. Example: the entry "sum" becomes "SUM"
		// and gets a one-argument double AttributeFunction.
		if (ExcelAdoDefaults.ExcludedSheets != null)
			for (int i = 0; i < ExcelAdoDefaults.ExcludedSheets.Length; i++)	{
				String name = ExcelAdoDefaults.ExcludedSheets[i].ToUpper();
				if (name.Equals("SUM"))
					builtinFunctions.ue("SUM", new AttributeFunction("SUM", "double", 1, 1));
				else if (name.Equals("AVG"))
					builtinFunctions.ue("AVG", new AttributeFunction("AVG", "double", 1, 1));
				else if (name.Equals("MIN"))
					builtinFunctions.ue("MIN", new AttributeFunction("MIN", "double", 1, 1));
				else if (name.Equals("MAX"))
					builtinFunctions.ue("MAX", new AttributeFunction("MAX", "double", 1, 1));
				else if (name.Equals("COUNT"))
					builtinFunctions.ue("COUNT", new AttributeFunction("COUNT", "int", 1, 0));
				else if (name.Equals("COUNT_DISTINCT"))
					builtinFunctions.ue("COUNT_DISTINCT", new AttributeFunction("COUNT_DISTINCT", "int", 1, 1));
			}
		
	}
	
	/// <summary>
	/// Upper-cases the name so lookups in any case find it. A built-in under the same key still
	/// takes precedence in ResolveFunction.
	/// </summary>
	public void AddUserFunction(String name, SqlFunction function) {
		userFunctions.ue(name.ToUpper(), function);
	}
	
	/// <summary>
	/// Throws for an unresolved call rather than returning false. A CAST call is never an
	/// aggregate, because ResolveFunction returns a CastFunction for it.
	/// </summary>
	public bool IsAggregate(IdentityFunction call){
		SqlFunction function = this.ResolveFunction(call);
		
		if (function == null)
			throw new MelmeTro.RSBException("rsb:function", "Unknown function " + call.u);
		
		bool isAggregate = function is AttributeFunction;
		return isAggregate;
	}
	
	public SqlFunction ResolveFunction(IdentityFunction call) {
		// CAST bypasses both maps: a new CastFunction is built per call from items 1, 2 and 3 of
		// call.q. These must be ColumnValueSpec values, and items 2 and 3 must parse with
		// int.Parse or the call throws.
		if (call.u.ToUpper().Equals("CAST"))	{
			CastFunction cast = new CastFunction();
			
			cast.ReturnType = ((ColumnValueSpec)call.q.GetItem(1)).afo;
			cast.Length = int.Parse(((ColumnValueSpec)call.q.GetItem(2)).afo);
			cast.Scale = int.Parse(((ColumnValueSpec)call.q.GetItem(3)).afo);
			
			// Matching is case-insensitive, and the error keeps the original text. Examples: INT64
			// and integer become int, DATETIME2 becomes datetime, and nvarchar matches nothing and
			// throws.
			String type = cast.ReturnType.ToLower();
			
			if (type.Equals("varchar") || type.Equals("string"))
				cast.ReturnType = "string";
			else if (type.StartsWith("int"))
				cast.ReturnType = "int";
			else if (type.Equals("long"))
				cast.ReturnType = "long";
			else if (type.Equals("double"))
				cast.ReturnType = "double";
			else if (type.Equals("decimal"))
				cast.ReturnType = "decimal";
			else if (type.Equals("bool") || type.Equals("boolean"))
				cast.ReturnType = "boolean";
			else if (type.StartsWith("date") || type.Equals("timestamp"))
				cast.ReturnType = "datetime";
			else if (type.Equals("time"))
				cast.ReturnType = "time";
			else
				throw new MelmeTro.RSBException("sql:function", "Unknown datatype [" + cast.ReturnType + "].");
			
			return cast;
		}
		
		// May add a formatter-backed function to userFunctions before the lookups below.
		TryLoadFormatter(call.u);
		
		String key = call.u.ToUpper();
		
		// Built-ins are checked first, so they shadow user functions with the same key. Null tells
		// callers the function is unknown.
		if (builtinFunctions.ContainsKey(key))
			return builtinFunctions.uk(key);
		if (userFunctions.ContainsKey(key))
			return userFunctions.uk(key);
		
		return null;
	}
	
	/// <summary>
	/// Looks up a formatter only when the name is not already known and lookup is allowed. The
	/// formatter is requested under the name as given but stored under its upper-case key.
	/// </summary>
	private void TryLoadFormatter(String name) {
		String key = name.ToUpper();
		
		if (builtinFunctions.ContainsKey(key)) {
			return;
		}
		if (!allowFormatterLookup || userFunctions.ContainsKey(key)) {
			return;
		}
		
		// Any exception from getting the context or the formatter is ignored, which leaves the
		// name unresolved, so ResolveFunction returns null.
		try	{
			MelmeTro.RSBFormatter formatter = null;

			if (requestContext == null)
				requestContext = ((OperationContext)new CacheProvider2(null, null).crj).GetContext();
			
			formatter = requestContext.GetFormatter(name);
			
			// A null formatter adds nothing, so the name stays unresolved and is looked up again
			// on the next call.
			if (formatter != null)
				userFunctions.ue(key, new FormatterFunction(key, formatter));
	    } catch (Exception)	{
	    }
	}
}
	
}
