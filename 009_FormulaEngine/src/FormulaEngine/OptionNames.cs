/*
 * Gathers the option keys the engine recognises as string fields on one sealed class, so callers
 * share one spelling for each key. The keys cover the file, sheet, query, criteria, limit, header,
 * calculation, read-mode, paging, connection and temp database settings, and every value is
 * written in lowercase.
 */
namespace FormulaEngine
{
    /// <summary>
    /// Every member is static, so callers read a key through the type name; for example,
    /// OptionNames.SheetOption gives "sheet".
    /// </summary>
    internal sealed class OptionNames
    {
        public static string FileOption = "file";
        public static string SheetOption = "sheet";
        public static string QueryOption = "query";
        public static string CriteriaOption = "criteria";
        public static string LimitOption = "limit";
        public static string IgnoreCalcErrorOption = "ignorecalcerror";
        public static string RecalculateOption = "recalculate";
        public static string AllowFormulaOption = "allowformula";
        public static string FormulaExtensionOption = "formulaextension";
        public static string HeaderLocationOption = "headerlocation";
        public static string LogFileOption = "logfile";
        public static string HeaderNamesOption = "headernames";
        public static string HeaderOnlyOption = "headeronly";
        public static string IncludeCustomNamesOption = "includecustomnames";
        public static string OverwriteOption = "overwrite";
        public static string AutoDiscoverColumnTypeOption = "autodiscovercolumntype";
        public static string EmptyValueReadModeOption = "emptyvaluereadmode";
        public static string NullValueReadModeOption = "nullvaluereadmode";
        public static string PageSizeOption = "pagesize";
        public static string ConnectionIdOption = "connectionid";
        public static string TempDbOption = "tempdb";
    }
}
