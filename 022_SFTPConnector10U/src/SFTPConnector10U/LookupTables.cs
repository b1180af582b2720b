/*
 * Holds two static string-to-int dictionaries shared process-wide; both are null until some code
 * assigns them.
 */
using System.Collections.Generic;
namespace SFTPConnector10U {
    internal sealed class LookupTables {
        internal static Dictionary<string, int> CodeMap;
        internal static Dictionary<string, int> IndexMap;
    }
}
