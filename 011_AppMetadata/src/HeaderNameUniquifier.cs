/*
 * Makes header names distinct without regard to case by appending the smallest free number,
 * changing the given array in place and returning it.
 */
using System;
using System.Data.OleDb;
using MelmeTro;
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
internal sealed class HeaderNameUniquifier
{
        private static readonly string EmptyValue = "";

        public static string[] MakeUnique(string[] names)
        {
            MyHashtable<string, string> seen = new MyHashtable<string, string>();
            for (int i = 0; i < names.Length; ++i)
            {
                string name = names[i];
                string candidate = name.ToLower();
                int suffix = 0;
                // E.g. Id, id, ID become Id, id1, ID2, since each lowercase candidate is checked
                // against all names kept so far.
                while (seen.ContainsKey(candidate))
                {
                    candidate = (name + (++suffix)).ToLower();
                }
                if (suffix > 0)
                    name = name + suffix;
                names[i] = name;
                seen.Put(name.ToLower(), EmptyValue);
            }
            return names;
        }
}
}
