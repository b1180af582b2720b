/*
 * Resolves column names through nested scopes. Each Push opens a case-insensitive name table,
 * Define binds in the innermost one, and Lookup searches from innermost to outermost, so inner
 * bindings shadow outer ones.
 */
using System;
using System.Collections.Generic;

namespace App.Data.Sql
{
    internal sealed class ScopeStack
    {
        private List<Dictionary<string, ColumnItem>> scopes = new List<Dictionary<string, ColumnItem>>();

        internal void Push()
        {
            scopes.Add(new Dictionary<string, ColumnItem>(StringComparer.OrdinalIgnoreCase));
        }

        internal void Pop()
        {
            scopes.RemoveAt(scopes.Count - 1);
        }

        /// <summary>
        /// Needs at least one prior Push; defining a name that already exists in the same scope
        /// overwrites it.
        /// </summary>
        internal void Define(string name, ColumnItem item)
        {
            scopes[scopes.Count - 1][name] = item;
        }

        internal ColumnItem Lookup(string name)
        {
            for (int i = scopes.Count - 1; i >= 0; i--)
            {
                if (scopes[i].ContainsKey(name))
                {
                    return scopes[i][name];
                }
            }
            // Returns null when no open scope defines the name.
            return null;
        }
    }
}
