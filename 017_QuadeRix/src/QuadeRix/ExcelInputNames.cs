/*
 * Gathers, as string constants, the input names the Excel operations read from the calling
 * context, grouped loosely by purpose. The class holds no state; apart from the constants, its
 * only member is an empty public constructor.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Valid values for Excel Ops
    /// </summary>
    internal sealed class ExcelInputNames
    {
        public ExcelInputNames()
        {
        }

        // Excel Services Inputs
        public const string File = "file";
        public const string Sheet = "sheet";
        public const string Range = "range";

        public const string OrderBy = "orderby";
        public const string Criteria = "criteria";
        public const string Limit = "limit";

        /// <summary>
        /// ignorecalcerror is read by CreateWorkbook and passed to SetIgnoreCalcErrors.
        /// </summary>
        public const string IgnoreCalcError = "ignorecalcerror";
        public const string Recalculate = "recalculate";
        public const string AllowFormula = "allowformula";
        public const string FormulaExtension = "formulaextension";

        public const string HeaderLocationName = "headerlocation";
        public const string LogFile = "logfile";

        public const string HeaderNames = "headernames";
        public const string IncludeCustomNames = "includecustomnames";
        public const string Overwrite = "overwrite";

        public const string EmptyValueReadMode = "emptyvaluereadmode";
        public const string NullValueReadMode = "nullvaluereadmode";

        /// <summary>
        /// This is the count input of Delete, which holds the number of rows to remove.
        /// </summary>
        public const string CountName = "count";

        /// <summary>
        /// GetConnectionHandle reads "handle" first and reads ConnectionId only when this input is
        /// empty.
        /// </summary>
        public const string HandleName = "handle";
        /// <summary>
        /// CreateWorkbook turns a true value into SetLoadAllSheets(true).
        /// </summary>
        public const string HasCrossSheetReferences = "hascrosssheetreferences";

        public const string TypeDetectionScheme = "typedetectionscheme";
        /// <summary>
        /// Unlike the other constants, this one is an input value rather than an input name.
        /// </summary>
        public const string NoneValue = "none";

        public const string RowScan = "rowscan";

        public const string ColumnFormat = "columnformat";
        public const string RowScanDepth = "rowScandepth";
    }
}
