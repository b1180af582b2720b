/*
 * Makes header names unique regardless of case: a name that repeats an earlier one gets the
 * smallest number suffix whose lowercase form is unused. The array passed in is edited in place
 * and returned, and a table of lowercase names already seen drives the checks.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace App.Archiving
{
    /// <summary>
    /// Excel utilities 
    /// </summary>
    sealed class HeaderNormalizer
    {
        static String EMPTY = "";

        // replace dup name with tailing index
        public static string[] NormalizeHeaders(string[] names)
        {
            MyHashtable<String, String> table = new MyHashtable<String, String>();

            for (int index = 0; index < names.Length; index++)
            {
                string key = names[index];

                key = key.ToLower();

                int iter = 0;

                while (table.ContainsKey(key))
                {
                    // Trace: Id, id, ID becomes Id, id1, ID2.
                    key = (names[index] + (++iter)).ToLower();
                }

                if (iter > 0)
                {
                    names[index] = names[index] + iter;
                }

                table.Put(names[index].ToLower(), EMPTY);
            }

            return names;
        }
    }
}
