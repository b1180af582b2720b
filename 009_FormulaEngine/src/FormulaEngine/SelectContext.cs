/*
 * Bundles the resolver, per-table column-item lists, filter parameters and cache connection used
 * while a select statement runs. The constructor picks the active table's primary and secondary
 * item lists. It looks them up by the lowercased name from command.p() when that is present.
 * Otherwise it takes them from the tables only when exactly one primary table exists.
 */
using System;


using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Holds the state shared while a select statement executes.
    /// </summary>
    public class SelectContext
    {
        #region members

        public NameResolver Connection;
        public ListWrapper<RSBItem> PrimaryItems;
        public ListWrapper<RSBItem> SecondaryItems;
        public GenericTable<string, ListWrapper<RSBItem>> ParentTables;
        public GenericTable<string, ListWrapper<RSBItem>> TablesByName;
        public ListWrapper<QueryParameter2> Filters;
        public CacheConnection Settings;

        #endregion members

        #region private methods

        /// <summary>
        /// Walks the table's keys and keeps the list stored under the last key visited; if the loop
        /// body never runs, null is returned.
        /// </summary>
        private ListWrapper<RSBItem> GetLastList(GenericTable<string, ListWrapper<RSBItem>> tables)
        {
            ListWrapper<RSBItem> items = null;
            ArrayListCursor kvp = tables.KeyList();
            while (kvp.IsAtEnd())
            {
                string key = (string)kvp.NextItem();
                items = tables.Lookup(key);
            }
            return items;
        }

        #endregion

        #region public methods

        public SelectContext(
            NameResolver command,
            GenericTable<string, ListWrapper<RSBItem>> primary,
            GenericTable<string, ListWrapper<RSBItem>> detail,
            ListWrapper<QueryParameter2> connectionProperties,
            CacheConnection model)
        {
            Connection = command;
            TablesByName = primary;
            ParentTables = detail;

            string modelName;
            // Lookups use the lowercased name, so both tables must be keyed in lower case; a name
            // found in neither leaves the lists null.
            if (command.p() != null)
            {
                modelName = command.p().afp.ToLower();
                SecondaryItems = detail.Lookup(modelName);
                PrimaryItems = primary.Lookup(modelName);
            }
            else if (primary.CountEntries() == 1)
            {
                // With no name and a single primary table, that table's list is taken; with zero
                // or several primary tables both lists stay null.
                PrimaryItems = GetLastList(primary);
                SecondaryItems = GetLastList(detail);
            }
            Filters = connectionProperties;
            Settings = model;
        }
        #endregion
    }
}
