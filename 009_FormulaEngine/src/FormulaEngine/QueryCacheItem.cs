/*
 * Represents a query whose attributes are answered by the attribute source that was current when
 * the item was built. GetAttr first rewrites the query: when c() is present it becomes SELECT *
 * over c()'s afq and afp, and when Mf() is present its U text is parsed instead, taking
 * precedence. The result is passed to the source in a SelectContext, together with the cached and
 * pending row tables, the parameters and the connection.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Exposes the attributes of a query through the current attribute source.
    /// </summary>
    public class QueryCacheItem : RSBBasicItem
    {
        private NameResolver query = null;
        private ListWrapper<QueryParameter2> parameters = null;
        private CacheConnection connection = null;
        private AttributeSource attributeSource = null;
        /// <summary>
        /// These public tables are handed to every SelectContext that GetAttr builds.
        /// </summary>
        public GenericTable<string, ListWrapper<MelmeTro.RSBItem>> PendingRows = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
        public GenericTable<string, ListWrapper<MelmeTro.RSBItem>> CachedRows = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
        /// <summary>
        /// A new 32-digit hex GUID for each instance, reported as "_hashcode".
        /// </summary>
        public string Key = IdGenerator.NewId();

        /// <summary>
        /// Constructor
        /// </summary>
        internal QueryCacheItem(NameResolver query, ListWrapper<QueryParameter2> parameters, CacheConnection connection)
        {
            this.parameters = parameters;
            this.query = query;
            this.connection = connection;
            // Captured once, so a later change of the current provider does not affect this item.
            this.attributeSource = SchemaProviderRegistry.GetCurrent().t();
        }

        /// <summary>
        /// The query of the item.
        /// </summary>
        public NameResolver GetQuery()
        {
            return this.query;
        }

        /// <summary>
        /// Returns the value of the attribute.
        /// </summary>
        public string GetAttr(string name)
        {
            if (name.Equals("_hashcode"))
                return Key;

            NameResolver selectQuery = this.query;
            string value = "";

            if (this.query != null && this.query.c() != null)
            {
                QueryResult select = new QueryResult();
                select.afq = this.query.c().afq;
                select.afp = this.query.c().afp;
                // The "*" mapping makes the rebuilt query select every column.
                select.afo.Add(new ColumnMapping("*"));
                selectQuery = NameResolver.D(select);
            }

            if (this.query != null && this.query.Mf() != null)
            {
                try
                {
                    // A parse failure is ignored and leaves the query chosen above.
                    selectQuery = NameResolver.a(this.query.Mf().U);
                }
                catch (Exception)
                {
                }
            }

            // Without an attribute source the value stays the empty string.
            if (attributeSource != null)
                value = attributeSource.GetAttr(name, new SelectContext(selectQuery, this.CachedRows, this.PendingRows, this.parameters, this.connection));

            return value;
        }

        /// <summary>
        /// Attributes cannot be set.
        /// </summary>
        public string SetAttr(string name, string value)
        {
            return null;
        }

        /// <summary>
        /// The attributes of the attribute source.
        /// </summary>
        public string[] ListAttrs()
        {
            ListWrapper<string> names = attributeSource.ListAttrs();
            return names.ToArray(typeof(string));
        }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public string GetName()
        {
            return FeedContext.QueryPrefix;
        }
    }
}
