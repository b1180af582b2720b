/*
 * Declares two static maps keyed by keyword text, giving an integer code and a priority.
 */
using System.Collections.Generic;

namespace App.Data.Sql {
    internal sealed class TokenTables {
        internal static Dictionary<string, int> KeywordCodes;
        internal static Dictionary<string, int> KeywordPriorities;
    }
}
