/*
 * Renames repeated headers in place, comparing case-insensitively, and returns the same array it
 * was given.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine {
    sealed class HeaderDeduplicator {
        private static string EmptyValue = "";

        public static string [] DeduplicateHeaders(string[] headers)
        {
            MyHashtable<string, string> seen = new MyHashtable<string, string>();
            for (int i = 0; i < headers.Length; i++)
            {
                string header = headers[i];
                string key = header.ToLower();
                int suffix = 0;
                while (seen.ContainsKey(key))
                {
                    // The smallest free suffix is used. [Name, name, Name] becomes [Name, name1,
                    // Name2], because "name1" is already taken when the third entry is checked.
                    key = (header + (++suffix)).ToLower();
                }
                if (suffix > 0)
                {
                    header += suffix;
                }
                headers[i] = header;
                seen.Put(header.ToLower(), HeaderDeduplicator.EmptyValue);
            }
            string[] result = headers;
            return result;
        }
    }
}
