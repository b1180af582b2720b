/*
 * Builds a cell-address string from numeric row and column arguments, an optional reference type,
 * an optional style flag and an optional sheet name. Each argument is converted through StringUtil
 * with the skip-header option, and a failed conversion or an out-of-range value returns
 * ErrorValue.Value instead of a string. The reference type sets which of row and column are
 * relative, the style flag picks A1 or R1C1 text, and a sheet name, when given, is joined to the
 * address with "!".
 */
namespace App.Metadata
{
    internal sealed class AddressFunction : ArgFunction
    {
        /// <summary>
        /// At least two arguments are needed, the row and the column.
        /// </summary>
        public override bool AcceptsCount(int count)
        {
            bool result = count > 1;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            // One-element buffer reused as the output slot for each integer conversion below.
            int[] number = new int[1];
            if (!StringUtil.TryToInt(args[0], number, options.GetSkipHeader()) || number[0] < 0)
            {
                return ErrorValue.Value;
            }
            int row = number[0];
            if (!StringUtil.TryToInt(args[1], number, options.GetSkipHeader()) || number[0] < 0)
            {
                return ErrorValue.Value;
            }
            int column = number[0];
            // Types 2 and 4 make the column relative and types 3 and 4 make the row relative, so 1
            // and any other value leave both absolute.
            int referenceType = 1;
            if (args.Length > 2)
            {
                if (!StringUtil.TryToInt(args[2], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                referenceType = number[0];
            }
            bool a1Style = true;
            if (args.Length > 3)
            {
                bool[] style = new bool[1];
                if (!StringUtil.TryToBool(args[3], style, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                a1Style = style[0];
            }
            string sheetName = null;
            if (args.Length > 4)
            {
                sheetName = StringUtil.ToText(args[4]);
                // Names containing a bracket are left as written; any other name is wrapped in
                // single quotes with inner quotes doubled, so Q1's becomes 'Q1''s'.
                if (sheetName.IndexOf("[") == -1 && sheetName.IndexOf("]") == -1)
                {
                    sheetName = "'" + sheetName.Replace("'", "''") + "'";
                }
            }
            bool relativeColumn = referenceType == 4 || referenceType == 2;
            bool relativeRow = referenceType == 4 || referenceType == 3;
            // A row below 1 passes only in R1C1 style with a relative row, and since negatives
            // were rejected above, that means row 0.
            if (row < 1 && (a1Style || !relativeRow))
            {
                return ErrorValue.Value;
            }
            if (column < 1 && (a1Style || !relativeColumn))
            {
                return ErrorValue.Value;
            }
            string rowPart = "";
            string columnPart = "";
            string address = "";
            if (a1Style)
            {
                // ColumnLetter takes a zero-based index, hence column - 1. With column name X and
                // row 5, type 1 gives $X$5, type 2 gives X$5, type 3 gives $X5 and type 4 gives
                // X5.
                string columnName = StringUtil.ColumnLetter(column - 1);
                if (relativeColumn)
                {
                    columnPart = columnName;
                }
                else
                {
                    columnPart = "$" + columnName;
                }
                if (relativeRow)
                {
                    rowPart = string.Concat(row);
                }
                else
                {
                    rowPart = string.Concat("$", row);
                }
                address = columnPart + rowPart;
            }
            else
            {
                // Relative R1C1 parts are written as bracketed offsets, so a relative row 2 gives
                // R[2], and a relative value of 0 gives a bare R or C; absolute parts give forms
                // like R2C3.
                if (relativeColumn)
                {
                    if (column > 0)
                    {
                        columnPart = string.Concat("C[", column, "]");
                    }
                    else
                    {
                        columnPart = "C";
                    }
                }
                else
                {
                    columnPart = string.Concat("C", column);
                }
                if (relativeRow)
                {
                    if (row > 0)
                    {
                        rowPart = string.Concat("R[", row, "]");
                    }
                    else
                    {
                        rowPart = "R";
                    }
                }
                else
                {
                    rowPart = string.Concat("R", row);
                }
                // In R1C1 style the row part comes first.
                address = rowPart + columnPart;
            }
            if (!StringUtil.IsNullOrEmpty(sheetName))
            {
                address = sheetName + "!" + address;
            }
            return address;
        }
        public override int GetMinArgs()
        {
            int result = 5;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "ADDRESS";
            return result;
        }
    }
}
