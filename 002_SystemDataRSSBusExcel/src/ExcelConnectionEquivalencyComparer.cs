/*
 * Decides whether two Excel connection property sets describe the same connection by checking a
 * fixed list of keys one after another and returning false at the first difference. Flag-like keys
 * are converted to bool before comparison, while text keys are compared as strings ignoring case.
 * Keys outside the list never affect the result, so two sets that differ only in such a key count
 * as equivalent.
 */
namespace System.Data.RSSBus.Excel
{
    using System;
    using Microsoft.VisualStudio.Data.Framework;
    using Microsoft.VisualStudio.Data.Services;
    using Microsoft.VisualStudio.Data.Services.SupportEntities;

    /// <summary>
    /// Holds no state; the overridden AreEquivalent checks twenty-four keys, eight as booleans and
    /// sixteen as text.
    /// </summary>
    public class ExcelConnectionEquivalencyComparer : DataConnectionEquivalencyComparer
    {
        /// <summary>
        /// Determines if a connection string is equivalent via its Connection String builder.
        /// </summary>
        /// <param name="connectionProperties1">The connection string builder to check.</param>
        /// <param name="connectionProperties2">The connection string builder to compare against.</param>
        /// <returns>
        /// True if the connection strings are equivalent.
        /// </returns>
        /// <remarks>
        /// The connection string builders will be populated with all the properties from the original connection string.
        /// </remarks>
        protected override bool AreEquivalent(IVsDataConnectionProperties connectionProperties1, IVsDataConnectionProperties connectionProperties2)
        {

            // Boolean keys go through Convert.ToBoolean, so a null value reads as false and
            // matches an explicit false, while "True" and "true" both parse to true; a string that
            // is not a boolean makes Convert.ToBoolean throw FormatException rather than return
            // false.
            bool bb = Convert.ToBoolean(connectionProperties1["Allow Formula"]);
            bool bbb = Convert.ToBoolean(connectionProperties2["Allow Formula"]);
            if (!(bb == bbb))
            {
                return false;
            }

            bool bb1 = Convert.ToBoolean(connectionProperties1["Auto Cache"]);
            bool bbb1 = Convert.ToBoolean(connectionProperties2["Auto Cache"]);
            if (!(bb1 == bbb1))
            {
                return false;
            }

            bool bb2 = Convert.ToBoolean(connectionProperties1["Auto Discover Column Type"]);
            bool bbb2 = Convert.ToBoolean(connectionProperties2["Auto Discover Column Type"]);
            if (!(bb2 == bbb2))
            {
                return false;
            }

            // Text keys are read with as string, so a value that is not a string becomes null;
            // string.Compare treats two nulls as equal and null against any string as different,
            // and OrdinalIgnoreCase makes "ABC" and "abc" match. An empty string and null
            // therefore count as different.
            string str = connectionProperties1["Cache Connection"] as string;
            string str2 = connectionProperties2["Cache Connection"] as string;
            if (!(string.Compare(str, str2, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }


            string str3 = connectionProperties1["Cache Location"] as string;
            string str4 = connectionProperties2["Cache Location"] as string;
            if (!(string.Compare(str3, str4, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            // Cache Metadata sits among the cache text keys but is a flag, so it takes the boolean
            // path: "False" on one side and a null value on the other are equal.
            bool bb3 = Convert.ToBoolean(connectionProperties1["Cache Metadata"]);
            bool bbb3 = Convert.ToBoolean(connectionProperties2["Cache Metadata"]);
            if (!(bb3 == bbb3))
            {
                return false;
            }


            string str5 = connectionProperties1["Cache Provider"] as string;
            string str6 = connectionProperties2["Cache Provider"] as string;
            if (!(string.Compare(str5, str6, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            string str7 = connectionProperties1["Empty Value Mode"] as string;
            string str8 = connectionProperties2["Empty Value Mode"] as string;
            if (!(string.Compare(str7, str8, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            // The workbook path is compared only by characters, ignoring case: "C:\Data\a.xlsx"
            // and "c:\data\A.XLSX" match, but a relative path and its absolute form, or paths that
            // differ in slash direction, do not.
            string str9 = connectionProperties1["Excel File"] as string;
            string str10 = connectionProperties2["Excel File"] as string;
            if (!(string.Compare(str9, str10, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            bool bb4 = Convert.ToBoolean(connectionProperties1["Header"]);
            bool bbb4 = Convert.ToBoolean(connectionProperties2["Header"]);
            if (!(bb4 == bbb4))
            {
                return false;
            }

            bool bb5 = Convert.ToBoolean(connectionProperties1["Ignore Calc Error"]);
            bool bbb5 = Convert.ToBoolean(connectionProperties2["Ignore Calc Error"]);
            if (!(bb5 == bbb5))
            {
                return false;
            }

            // Location is checked separately from Excel File, so both must agree for the sets to
            // be equivalent.
            string str11 = connectionProperties1["Location"] as string;
            string str12 = connectionProperties2["Location"] as string;
            if (!(string.Compare(str11, str12, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            string str13 = connectionProperties1["Logfile"] as string;
            string str14 = connectionProperties2["Logfile"] as string;
            if (!(string.Compare(str13, str14, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            string str15 = connectionProperties1["Null Value Mode"] as string;
            string str16 = connectionProperties2["Null Value Mode"] as string;
            if (!(string.Compare(str15, str16, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }


            // Offline is a flag; a mismatch here ends the comparison even if every key checked
            // before it matched.
            bool bb6 = Convert.ToBoolean(connectionProperties1["Offline"]);
            bool bbb6 = Convert.ToBoolean(connectionProperties2["Offline"]);
            if (!(bb6 == bbb6))
            {
                return false;
            }

            string str17 = connectionProperties1["Orientation"] as string;
            string str18 = connectionProperties2["Orientation"] as string;
            if (!(string.Compare(str17, str18, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            // Other is compared as one whole string, so the same settings written in a different
            // order or with different spacing count as a difference.
            string str19 = connectionProperties1["Other"] as string;
            string str20 = connectionProperties2["Other"] as string;
            if (!(string.Compare(str19, str20, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            string str21 = connectionProperties1["Pseudo Columns"] as string;
            string str22 = connectionProperties2["Pseudo Columns"] as string;
            if (!(string.Compare(str21, str22, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            string str23 = connectionProperties1["Query Cache"] as string;
            string str24 = connectionProperties2["Query Cache"] as string;
            if (!(string.Compare(str23, str24, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            bool bb7 = Convert.ToBoolean(connectionProperties1["Recalculate"]);
            bool bbb7 = Convert.ToBoolean(connectionProperties2["Recalculate"]);
            if (!(bb7 == bbb7))
            {
                return false;
            }

            string str25 = connectionProperties1["RTK"] as string;
            string str26 = connectionProperties2["RTK"] as string;
            if (!(string.Compare(str25, str26, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            // Tables is likewise one string: a list naming the same tables in another order is
            // treated as different.
            string str27 = connectionProperties1["Tables"] as string;
            string str28 = connectionProperties2["Tables"] as string;
            if (!(string.Compare(str27, str28, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }



            string str29 = connectionProperties1["Verbosity"] as string;
            string str30 = connectionProperties2["Verbosity"] as string;
            if (!(string.Compare(str29, str30, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            // Version is the last key checked; because every check must pass, the order of checks
            // changes only where the method stops, not what it returns.
            string str31 = connectionProperties1["Version"] as string;
            string str32 = connectionProperties2["Version"] as string;
            if (!(string.Compare(str31, str32, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }

            // Reached only when all twenty-four keys matched under their respective rules.
            return true;
        }
    }
}
