/*
 * Holds lowercase option names such as file, sheet, limit and pagesize as static string fields of
 * one sealed class. The fields are public static and not readonly, so an assignment anywhere
 * changes the value that every reader sees.
 */
namespace App.Operations
{
	internal sealed class OptionKeys  
	{
		public static string FileKey = "file";
		public static string SheetKey = "sheet";
		public static string QueryKey = "query";
		public static string CriteriaKey = "criteria";
		public static string LimitKey = "limit";
		public static string IgnoreCalcErrorKey = "ignorecalcerror";
		public static string RecalculateKey = "recalculate";
		public static string AllowFormulaKey = "allowformula";
		public static string FormulaExtensionKey = "formulaextension";
		public static string HeaderLocationKey = "headerlocation";
		public static string LogFileKey = "logfile";
		public static string HeaderNamesKey = "headernames";
		public static string HeaderOnlyKey = "headeronly";
		public static string IncludeCustomNamesKey = "includecustomnames";
		public static string OverwriteKey = "overwrite";
		public static string AutoDiscoverColumnTypeKey = "autodiscovercolumntype";
		public static string EmptyValueReadModeKey = "emptyvaluereadmode";
		public static string NullValueReadModeKey = "nullvaluereadmode";
		public static string PageSizeKey = "pagesize";
		public static string ConnectionIdKey = "connectionid";
		public static string TempDbKey = "tempdb";
	}
}
