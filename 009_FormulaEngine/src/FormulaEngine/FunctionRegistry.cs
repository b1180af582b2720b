/*
 * Resolves function names to FunctionDefinition objects from two tables. A static table is filled
 * once at type initialization with the built-in formatter-backed functions, EXPR, and the
 * aggregates named in the settings' Aliases. A per-instance table holds aggregates, user
 * registrations and functions found dynamically. GetDefinition handles CAST separately by building
 * a fresh CastFunction from the call's literals. Every other name is upper-cased, optionally
 * searched for dynamically, then looked up in the static table before the instance one, so a
 * static name cannot be overridden. FunctionBinding.Create relies on GetDefinition and treats a
 * null result as an unknown function.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// database function manager
    /// </summary>
    public class FunctionRegistry
    {

        /// <summary>
        /// supported group by function
        /// </summary>
        private static string[] AggregateNames = { "SUM", "COUNT", "AVG", "MIN", "MAX", "TOTAL" };
        /// <summary>
        /// Per-instance definitions keyed by upper-case name: aggregates from RegisterAggregates,
        /// entries from Register and formatters found by LookupDynamic; consulted only after the
        /// static table.
        /// </summary>
        private GenericTable<string, FunctionDefinition> customFunctions;
        /// <summary>
        /// is aggressive look up required ?
        /// if true, engine will try to find function dynamicaly
        /// </summary>
        private bool aggressive = false;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="aggressive">perform function lookup in the system</param>
        public FunctionRegistry(bool aggressive)
        {
            this.customFunctions = new GenericTable<string, FunctionDefinition>();
            // With aggressive false, LookupDynamic never searches, so only static, aggregate and
            // registered functions resolve.
            this.aggressive = aggressive;
        }

        // init system reserved functions.
        public void RegisterAggregates()
        {
            // Each name in AggregateNames is stored in this instance's table; COUNT keeps MinArgs
            // 0 because a 0 limit is not stored, while the others need exactly one argument. A
            // same-named static aggregate added from the settings' Aliases shadows these, and
            // TOTAL exists only here.
            foreach (string fun in FunctionRegistry.AggregateNames)
            {
                if (fun.Equals("SUM")) customFunctions.Exchange("SUM", new AggregateFunction("SUM", "double", 1, 1));
                else if (fun.Equals("AVG")) customFunctions.Exchange("AVG", new AggregateFunction("AVG", "double", 1, 1));
                else if (fun.Equals("MIN")) customFunctions.Exchange("MIN", new AggregateFunction("MIN", "double", 1, 1));
                else if (fun.Equals("MAX")) customFunctions.Exchange("MAX", new AggregateFunction("MAX", "double", 1, 1));
                else if (fun.Equals("COUNT")) customFunctions.Exchange("COUNT", new AggregateFunction("COUNT", "int", 1, 0));
                else if (fun.Equals("TOTAL")) customFunctions.Exchange("TOTAL", new AggregateFunction("TOTAL", "double", 1, 1));
            }
        }

        public void UnregisterAggregates()
        {
            foreach (string fun in FunctionRegistry.AggregateNames)
            {
                // Removes every aggregate name from this instance's table, including a function
                // stored under such a name through Register; static aggregates stay resolvable.
                this.customFunctions.TakeValue(fun);
            }
        }

        /// <summary>
        /// The function registry, holds all supported functions
        /// </summary>
        private static GenericTable<string, FunctionDefinition> staticFunctions = new GenericTable<string, FunctionDefinition>();

        /// <summary>
        /// Aggressively looks for the function, if its not found in the
        /// registry
        /// </summary>
        private FeedContext feedContext;

        // _Init system supported functions
        #region String Functions
        private static MelmeTro.Formatters.ascii asciiFormatter = new MelmeTro.Formatters.ascii();
        /// <summary>
        /// These string formatters, like the date and math groups below, are created once as static
        /// fields, so every registry and every evaluation of a function goes through the same
        /// instance.
        /// </summary>
        private static MelmeTro.Formatters.char2 charFormatter = new MelmeTro.Formatters.char2();
        private static MelmeTro.Formatters.charindex charIndexFormatter = new MelmeTro.Formatters.charindex();
        private static MelmeTro.Formatters.LengthFormatter lenFormatter = new MelmeTro.Formatters.LengthFormatter();
        private static MelmeTro.Formatters.ltrim ltrimFormatter = new MelmeTro.Formatters.ltrim();
        private static MelmeTro.Formatters.nchar ncharFormatter = new MelmeTro.Formatters.nchar();
        private static MelmeTro.Formatters.rtrim rtrimFormatter = new MelmeTro.Formatters.rtrim();
        private static MelmeTro.Formatters.soundex soundexFormatter = new MelmeTro.Formatters.soundex();
        private static MelmeTro.Formatters.space spaceFormatter = new MelmeTro.Formatters.space();
        private static MelmeTro.Formatters.unicode unicodeFormatter = new MelmeTro.Formatters.unicode();
        private static MelmeTro.Formatters.concat concatFormatter = new MelmeTro.Formatters.concat();
        private static MelmeTro.Formatters.patindex patIndexFormatter = new MelmeTro.Formatters.patindex();
        private static MelmeTro.Formatters.StrFormatter strFormatter = new MelmeTro.Formatters.StrFormatter();
        private static MelmeTro.Formatters.quotename quoteNameFormatter = new MelmeTro.Formatters.quotename();
        private static MelmeTro.Formatters.stuff stuffFormatter = new MelmeTro.Formatters.stuff();
        private static MelmeTro.Formatters.replace replaceFormatter = new MelmeTro.Formatters.replace();
        private static MelmeTro.Formatters.substring substringFormatter = new MelmeTro.Formatters.substring();
        private static MelmeTro.Formatters.format formatFormatter = new MelmeTro.Formatters.format();
        private static MelmeTro.Formatters.replicate replicateFormatter = new MelmeTro.Formatters.replicate();
        private static MelmeTro.Formatters.LeftFormatter leftFormatter = new MelmeTro.Formatters.LeftFormatter();
        private static MelmeTro.Formatters.reverse reverseFormatter = new MelmeTro.Formatters.reverse();
        private static MelmeTro.Formatters.upper upperFormatter = new MelmeTro.Formatters.upper();
        private static MelmeTro.Formatters.right rightFormatter = new MelmeTro.Formatters.right();
        private static MelmeTro.Formatters.lower lowerFormatter = new MelmeTro.Formatters.lower();

        #endregion

        #region Date Time Functions
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// these all exist by the time registration uses them.
        /// </summary>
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
        private static MelmeTro.Formatters.Day dayFormatter = new MelmeTro.Formatters.Day();
        private static MelmeTro.Formatters.datediff2 dateDiffFormatter = new MelmeTro.Formatters.datediff2();
        private static MelmeTro.Formatters.dateadd2 dateAddFormatter = new MelmeTro.Formatters.dateadd2();
        #endregion

        #region Math Functions
        /// <summary>
        /// Field names play no part in lookup; the key comes from the string given in the static
        /// constructor, e.g. ceilingFormatter is found as 'CEILING'.
        /// </summary>
        private static MelmeTro.Formatters.Abs2 absFormatter = new MelmeTro.Formatters.Abs2();
        private static MelmeTro.Formatters.acos acosFormatter = new MelmeTro.Formatters.acos();
        private static MelmeTro.Formatters.asin asinFormatter = new MelmeTro.Formatters.asin();
        private static MelmeTro.Formatters.atan atanFormatter = new MelmeTro.Formatters.atan();
        private static MelmeTro.Formatters.Atn2Function atn2Formatter = new MelmeTro.Formatters.Atn2Function();
        private static MelmeTro.Formatters.ceiling2 ceilingFormatter = new MelmeTro.Formatters.ceiling2();
        private static MelmeTro.Formatters.cos cosFormatter = new MelmeTro.Formatters.cos();
        private static MelmeTro.Formatters.cot cotFormatter = new MelmeTro.Formatters.cot();
        private static MelmeTro.Formatters.degrees degreesFormatter = new MelmeTro.Formatters.degrees();
        private static MelmeTro.Formatters.exp expFormatter = new MelmeTro.Formatters.exp();
        private static MelmeTro.Formatters.floor2 floorFormatter = new MelmeTro.Formatters.floor2();
        private static MelmeTro.Formatters.LogFormatter logFormatter = new MelmeTro.Formatters.LogFormatter();
        private static MelmeTro.Formatters.Log10Formatter log10Formatter = new MelmeTro.Formatters.Log10Formatter();
        private static MelmeTro.Formatters.PiFormatter piFormatter = new MelmeTro.Formatters.PiFormatter();
        private static MelmeTro.Formatters.power powerFormatter = new MelmeTro.Formatters.power();
        private static MelmeTro.Formatters.radians radiansFormatter = new MelmeTro.Formatters.radians();
        private static MelmeTro.Formatters.rand2 randFormatter = new MelmeTro.Formatters.rand2();
        private static MelmeTro.Formatters.round2 roundFormatter = new MelmeTro.Formatters.round2();
        private static MelmeTro.Formatters.SignFormatter signFormatter = new MelmeTro.Formatters.SignFormatter();
        private static MelmeTro.Formatters.SineFormatter sinFormatter = new MelmeTro.Formatters.SineFormatter();
        private static MelmeTro.Formatters.SqrtFormatter sqrtFormatter = new MelmeTro.Formatters.SqrtFormatter();
        private static MelmeTro.Formatters.square squareFormatter = new MelmeTro.Formatters.square();
        private static MelmeTro.Formatters.TanFormatter tanFormatter = new MelmeTro.Formatters.TanFormatter();
        #endregion

        #region register functions

        // register all supported functions
        static FunctionRegistry()
        {
            // Runs once, before first use of the type and after all static field initializers.
            // Each FormatterFunction loads its signature from its formatter here, so an exception
            // from any of them makes every later use of FunctionRegistry throw
            // TypeInitializationException.
            FunctionRegistry.staticFunctions.Exchange("ASCII", new FormatterFunction("ASCII", FunctionRegistry.asciiFormatter));
            FunctionRegistry.staticFunctions.Exchange("CHAR", new FormatterFunction("CHAR", FunctionRegistry.charFormatter));
            FunctionRegistry.staticFunctions.Exchange("CHARINDEX", new FormatterFunction("CHARINDEX", FunctionRegistry.charIndexFormatter));
            FunctionRegistry.staticFunctions.Exchange("LEN", new FormatterFunction("LEN", FunctionRegistry.lenFormatter));
            FunctionRegistry.staticFunctions.Exchange("LTRIM", new FormatterFunction("LTRIM", FunctionRegistry.ltrimFormatter));
            FunctionRegistry.staticFunctions.Exchange("NCHAR", new FormatterFunction("NCHAR", FunctionRegistry.ncharFormatter));
            FunctionRegistry.staticFunctions.Exchange("RTRIM", new FormatterFunction("RTRIM", FunctionRegistry.rtrimFormatter));
            FunctionRegistry.staticFunctions.Exchange("SOUNDEX", new FormatterFunction("SOUNDEX", FunctionRegistry.soundexFormatter));
            FunctionRegistry.staticFunctions.Exchange("SPACE", new FormatterFunction("SPACE", FunctionRegistry.spaceFormatter));
            FunctionRegistry.staticFunctions.Exchange("UNICODE", new FormatterFunction("UNICODE", FunctionRegistry.unicodeFormatter));
            // CONCATENATE and CONCAT are two keys over the same formatter, each wrapped in its own
            // FormatterFunction with its own Kind.
            FunctionRegistry.staticFunctions.Exchange("CONCATENATE", new FormatterFunction("CONCATENATE", FunctionRegistry.concatFormatter));
            FunctionRegistry.staticFunctions.Exchange("CONCAT", new FormatterFunction("CONCAT", FunctionRegistry.concatFormatter));
            FunctionRegistry.staticFunctions.Exchange("PATINDEX", new FormatterFunction("PATINDEX", FunctionRegistry.patIndexFormatter));
            FunctionRegistry.staticFunctions.Exchange("STR", new FormatterFunction("STR", FunctionRegistry.strFormatter));
            FunctionRegistry.staticFunctions.Exchange("QUOTENAME", new FormatterFunction("QUOTENAME", FunctionRegistry.quoteNameFormatter));
            FunctionRegistry.staticFunctions.Exchange("STUFF", new FormatterFunction("STUFF", FunctionRegistry.stuffFormatter));
            FunctionRegistry.staticFunctions.Exchange("REPLACE", new FormatterFunction("REPLACE", FunctionRegistry.replaceFormatter));
            FunctionRegistry.staticFunctions.Exchange("SUBSTRING", new FormatterFunction("SUBSTRING", FunctionRegistry.substringFormatter));
            FunctionRegistry.staticFunctions.Exchange("FORMAT", new FormatterFunction("FORMAT", FunctionRegistry.formatFormatter));
            FunctionRegistry.staticFunctions.Exchange("REPLICATE", new FormatterFunction("REPLICATE", FunctionRegistry.replicateFormatter));
            FunctionRegistry.staticFunctions.Exchange("LEFT", new FormatterFunction("LEFT", FunctionRegistry.leftFormatter));
            FunctionRegistry.staticFunctions.Exchange("REVERSE", new FormatterFunction("REVERSE", FunctionRegistry.reverseFormatter));
            FunctionRegistry.staticFunctions.Exchange("UPPER", new FormatterFunction("UPPER", FunctionRegistry.upperFormatter));
            FunctionRegistry.staticFunctions.Exchange("RIGHT", new FormatterFunction("RIGHT", FunctionRegistry.rightFormatter));
            FunctionRegistry.staticFunctions.Exchange("LOWER", new FormatterFunction("LOWER", FunctionRegistry.lowerFormatter));

            // Keys are upper-case because GetDefinition upper-cases the call name before looking
            // up, so 'getdate' in a query resolves to GETDATE.
            FunctionRegistry.staticFunctions.Exchange("CURRENT_TIMESTAMP", new FormatterFunction("CURRENT_TIMESTAMP", FunctionRegistry.currentTimestampFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATEFROMPARTS", new FormatterFunction("DATEFROMPARTS", FunctionRegistry.dateFromPartsFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATENAME", new FormatterFunction("DATENAME", FunctionRegistry.dateNameFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATEPART", new FormatterFunction("DATEPART", FunctionRegistry.datePartFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATETIME2FROMPARTS", new FormatterFunction("DATETIME2FROMPARTS", FunctionRegistry.dateTime2FromPartsFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATETIMEFROMPARTS", new FormatterFunction("DATETIMEFROMPARTS", FunctionRegistry.dateTimeFromPartsFormatter));
            FunctionRegistry.staticFunctions.Exchange("EOMONTH", new FormatterFunction("EOMONTH", FunctionRegistry.eoMonthFormatter));
            FunctionRegistry.staticFunctions.Exchange("GETDATE", new FormatterFunction("GETDATE", FunctionRegistry.getDateFormatter));
            FunctionRegistry.staticFunctions.Exchange("GETUTCDATE", new FormatterFunction("GETUTCDATE", FunctionRegistry.getUtcDateFormatter));
            FunctionRegistry.staticFunctions.Exchange("ISDATE", new FormatterFunction("ISDATE", FunctionRegistry.isDateFormatter));
            FunctionRegistry.staticFunctions.Exchange("SMALLDATETIMEFROMPARTS", new FormatterFunction("SMALLDATETIMEFROMPARTS", FunctionRegistry.smallDateTimeFromPartsFormatter));
            FunctionRegistry.staticFunctions.Exchange("SYSDATETIME", new FormatterFunction("SYSDATETIME", FunctionRegistry.sysDateTimeFormatter));
            FunctionRegistry.staticFunctions.Exchange("SYSUTCDATETIME", new FormatterFunction("SYSUTCDATETIME", FunctionRegistry.sysUtcDateTimeFormatter));
            FunctionRegistry.staticFunctions.Exchange("TIMEFROMPARTS", new FormatterFunction("TIMEFROMPARTS", FunctionRegistry.timeFromPartsFormatter));
            FunctionRegistry.staticFunctions.Exchange("YEAR", new FormatterFunction("YEAR", FunctionRegistry.yearFormatter));
            FunctionRegistry.staticFunctions.Exchange("MONTH", new FormatterFunction("MONTH", FunctionRegistry.monthFormatter));
            FunctionRegistry.staticFunctions.Exchange("DAY", new FormatterFunction("DAY", FunctionRegistry.dayFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATEDIFF", new FormatterFunction("DATEDIFF", FunctionRegistry.dateDiffFormatter));
            FunctionRegistry.staticFunctions.Exchange("DATEADD", new FormatterFunction("DATEADD", FunctionRegistry.dateAddFormatter));

            // Math functions follow the same pattern; their accepted argument counts, PI and RAND
            // included, come from the formatters' declared inputs rather than from here.
            FunctionRegistry.staticFunctions.Exchange("ABS", new FormatterFunction("ABS", FunctionRegistry.absFormatter));
            FunctionRegistry.staticFunctions.Exchange("ACOS", new FormatterFunction("ACOS", FunctionRegistry.acosFormatter));
            FunctionRegistry.staticFunctions.Exchange("ASIN", new FormatterFunction("ASIN", FunctionRegistry.asinFormatter));
            FunctionRegistry.staticFunctions.Exchange("ATAN", new FormatterFunction("ATAN", FunctionRegistry.atanFormatter));
            FunctionRegistry.staticFunctions.Exchange("ATN2", new FormatterFunction("ATN2", FunctionRegistry.atn2Formatter));
            FunctionRegistry.staticFunctions.Exchange("CEILING", new FormatterFunction("CEILING", FunctionRegistry.ceilingFormatter));
            FunctionRegistry.staticFunctions.Exchange("COS", new FormatterFunction("COS", FunctionRegistry.cosFormatter));
            FunctionRegistry.staticFunctions.Exchange("COT", new FormatterFunction("COT", FunctionRegistry.cotFormatter));
            FunctionRegistry.staticFunctions.Exchange("DEGREES", new FormatterFunction("DEGREES", FunctionRegistry.degreesFormatter));
            FunctionRegistry.staticFunctions.Exchange("EXP", new FormatterFunction("EXP", FunctionRegistry.expFormatter));
            FunctionRegistry.staticFunctions.Exchange("FLOOR", new FormatterFunction("FLOOR", FunctionRegistry.floorFormatter));
            FunctionRegistry.staticFunctions.Exchange("LOG", new FormatterFunction("LOG", FunctionRegistry.logFormatter));
            FunctionRegistry.staticFunctions.Exchange("LOG10", new FormatterFunction("LOG10", FunctionRegistry.log10Formatter));
            FunctionRegistry.staticFunctions.Exchange("PI", new FormatterFunction("PI", FunctionRegistry.piFormatter));
            FunctionRegistry.staticFunctions.Exchange("POWER", new FormatterFunction("POWER", FunctionRegistry.powerFormatter));
            FunctionRegistry.staticFunctions.Exchange("RADIANS", new FormatterFunction("RADIANS", FunctionRegistry.radiansFormatter));
            FunctionRegistry.staticFunctions.Exchange("RAND", new FormatterFunction("RAND", FunctionRegistry.randFormatter));
            FunctionRegistry.staticFunctions.Exchange("ROUND", new FormatterFunction("ROUND", FunctionRegistry.roundFormatter));
            FunctionRegistry.staticFunctions.Exchange("SIGN", new FormatterFunction("SIGN", FunctionRegistry.signFormatter));
            FunctionRegistry.staticFunctions.Exchange("SIN", new FormatterFunction("SIN", FunctionRegistry.sinFormatter));
            FunctionRegistry.staticFunctions.Exchange("SQRT", new FormatterFunction("SQRT", FunctionRegistry.sqrtFormatter));
            FunctionRegistry.staticFunctions.Exchange("SQUARE", new FormatterFunction("SQUARE", FunctionRegistry.squareFormatter));
            FunctionRegistry.staticFunctions.Exchange("TAN", new FormatterFunction("TAN", FunctionRegistry.tanFormatter));

            // add this function in place to convert FUNC("sum(x)*count(y)") into "sum(x)*count(y)"
            staticFunctions.Exchange("EXPR", new ExprFunction());

            // register the aggregate functions named in the settings
            if (ExcelDriverSettings.Aliases != null)
            {
                // Each alias is upper-cased before matching, so 'sum' and 'Sum' both register SUM;
                // names other than the six handled here, TOTAL included, are ignored.
                foreach (string f in ExcelDriverSettings.Aliases)
                {
                    string symbol = f.ToUpper();
                    // Entries added here are static and shadow the instance aggregates from
                    // RegisterAggregates in every registry; COUNT_DISTINCT, unlike COUNT, needs
                    // one argument.
                    if (symbol.Equals("SUM")) staticFunctions.Exchange("SUM", new AggregateFunction("SUM", "double", 1, 1));
                    else if (symbol.Equals("AVG")) staticFunctions.Exchange("AVG", new AggregateFunction("AVG", "double", 1, 1));
                    else if (symbol.Equals("MIN")) staticFunctions.Exchange("MIN", new AggregateFunction("MIN", "double", 1, 1));
                    else if (symbol.Equals("MAX")) staticFunctions.Exchange("MAX", new AggregateFunction("MAX", "double", 1, 1));
                    else if (symbol.Equals("COUNT")) staticFunctions.Exchange("COUNT", new AggregateFunction("COUNT", "int", 1, 0));
                    else if (symbol.Equals("COUNT_DISTINCT")) staticFunctions.Exchange("COUNT_DISTINCT", new AggregateFunction("COUNT_DISTINCT", "int", 1, 1));

                }
            }
        }
        #endregion

        /// <summary>
        /// add a custom scalar function
        /// </summary>
        /// <param name="name">function name</param>
        /// <param name="scalarFunction">scalar function implementation</param>
        public void Register(string name, FunctionDefinition scalarFunction)
        {
            // The name is upper-cased to match lookups; a name already in the static table, such
            // as LEN or EXPR, is stored but never returned, and CAST is intercepted before either
            // table.
            this.customFunctions.Exchange(name.ToUpper(), scalarFunction);
        }

        /// <summary>
        /// returns whether the passed function is aggregated or not
        /// </summary>
        public bool IsAggregateCall(FunctionCall cv)
        {
            // Unknown names throw RSBException with code "rsb:function" instead of returning
            // false; only AggregateFunction counts, so CAST, EXPR and every formatter-backed
            // function report false.
            FunctionDefinition cfv = this.GetDefinition(cv);
            if (cfv == null)
            {
                throw new MelmeTro.RSBException("rsb:function", "Unknown function " + cv.Name);
            }
            return cfv is AggregateFunction;

        }

        /// <summary>
        /// Locates the function on registry or create a function.
        /// </summary>
        public FunctionDefinition GetDefinition(FunctionCall cv)
        {
            // CAST is matched through ToUpper and never cached: each call builds a new
            // CastFunction. Arguments 1, 2 and 3 must be ColumnSpec literals, and 2 and 3 must
            // parse as integers, or the cast or int.Parse throws.
            if (cv.Name.ToUpper().Equals(CastFunction.CastName))
            {
                CastFunction cast = new CastFunction();
                cast.ReturnType = ((ColumnSpec)cv.Arguments.GetItem(1)).Value;
                cast.Precision = int.Parse(((ColumnSpec)cv.Arguments.GetItem(2)).Value);
                cast.Scale = int.Parse(((ColumnSpec)cv.Arguments.GetItem(3)).Value);
                // The declared type is lower-cased and mapped: 'INTEGER' becomes 'integer', starts
                // with 'int' and yields 'int', while 'DATETIME2' and 'timestamp' both yield
                // 'datetime'.
                string castType = cast.ReturnType.ToLower();
                if (castType.Equals("varchar") || castType.Equals("string"))
                {
                    cast.ReturnType = "string";
                }
                else if (castType.StartsWith("int"))
                {
                    cast.ReturnType = "int";
                }
                else if (castType.Equals("long"))
                {
                    cast.ReturnType = "long";
                }
                else if (castType.Equals("double"))
                {
                    cast.ReturnType = "double";
                }
                else if (castType.Equals("decimal"))
                {
                    cast.ReturnType = "decimal";
                }
                else if (castType.Equals("bool") || castType.Equals("boolean"))
                {
                    cast.ReturnType = "boolean";
                }
                else if (castType.StartsWith("date") || castType.Equals("timestamp"))
                {
                    cast.ReturnType = "datetime";
                }
                else if (castType.Equals("time"))
                {
                    cast.ReturnType = "time";
                }
                else
                {
                    // Any other type, such as 'text', throws RSBException with code "sql:function"
                    // naming the type as written in the call.
                    throw new MelmeTro.RSBException("sql:function", "Unknown datatype [" + cast.ReturnType + "].");
                }
                return cast;
            }
            else
            {
                // Dynamic lookup runs before the table search, so a function it finds is already
                // in the instance table when checked below.
                LookupDynamic(cv.Name);
                string symbol = cv.Name.ToUpper();
                // Static entries win over instance entries with the same name; with no match in
                // either, null is returned, which FunctionBinding reports as an unknown function
                // and IsAggregateCall turns into an exception.
                if (staticFunctions.ContainsKey(symbol))
                {
                    return staticFunctions.Lookup(symbol);
                }
                else if (customFunctions.ContainsKey(symbol))
                {
                    return customFunctions.Lookup(symbol);
                }
            }
            return null;
        }

        /// <summary>
        /// try to locate the function dynamically
        /// and register it.
        /// </summary>
        /// <param name="name">function name</param>
        private void LookupDynamic(string name)
        {
            // Searches only when the name is not static, aggressive lookup is on and this instance
            // has no entry yet, so a name found once is not searched again.
            string symbol = name.ToUpper();
            MelmeTro.RSBFormatter formatter = null;
            // skip if we have a static function  by that name.
            if (staticFunctions.ContainsKey(symbol)) return;
            if (!(this.aggressive && !this.customFunctions.ContainsKey(symbol))) return;
            // Any failure while obtaining the host or the formatter is swallowed, leaving the name
            // unresolved so GetDefinition returns null.
            try
            {
                // The host is created on first need and reused by this registry; if creating it
                // throws, the field stays null and the next lookup tries again.
                if (this.feedContext == null)
                {
                    this.feedContext = ((ScriptContext)new SolviTiaion(null, null).context).GetHost();
                }
                // The formatter is requested with the name as written in the call, but stored
                // under the upper-case key.
                formatter = this.feedContext.CreateFormatter(name);
                // A null formatter stores nothing, so the same name is searched again on every
                // later GetDefinition call.
                if (formatter != null)
                {
                    // Wrapping in FormatterFunction loads the formatter's signature, so a dynamic
                    // function gets argument limits the same way the built-ins do.
                    this.customFunctions.Exchange(symbol, new FormatterFunction(symbol, formatter));
                }
            }
            catch (Exception) { }
        }
    }
}
