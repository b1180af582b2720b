/*
 * Copies request results between a request and a SQLite file. StoreRecords treats the record at
 * index 0 as the metadata item and the records from index 1 on as result rows. With no table name
 * it writes the meta, data and namespace tables; with a table name it writes only that table.
 * SaveCache goes the other way: it fills context.PeekItem() from the meta row and replays each
 * stored row through context.ProcessItem, with each read guarded by a DbHelper.uS check on its
 * table. Both open the file with DbHelper.uL and DbHelper.uv, call DbHelper.uf in a finally block,
 * and rethrow exceptions from their steps as an RSBException.
 */
namespace App.Metadata
{
    using System;
    using MelmeTro;
    using MelmeTro.oputils.sqlite;

    /// <summary>
    /// Stores result items and their namespaces in a SQLite cache database
    /// and reads them back into a request.
    /// </summary>
    internal sealed class CacheStore
    {
        /// <summary>
        /// Code used by every rethrowing catch in this class; only the caught message is kept, not
        /// the inner exception.
        /// </summary>
        private static string ErrorCode = "rsb:cache";
        private static string MetaTableName = "meta";
        private static string DataTableName = "data";
        private static string NamespaceTableName = "namespace";
        private static string MetaType = "meta";
        private static string ItemType = "item";
        private static string TypeColumn = "type";
        private static string PrefixColumn = "prefix";
        private static string NamespaceColumn = "xnamespace";

        /// <summary>
        /// Reads the file at path back into the request. The meta table is read first, so the meta
        /// item is filled before any row reaches ProcessItem. Rows come from table only when it is
        /// non-empty and passes DbHelper.uS; otherwise the default data table is tried, and if that
        /// check also fails no rows are produced and no error is raised.
        /// </summary>
        public static void SaveCache(RequestContext context, string path, string table)
        {
            // Declared outside the try so the finally block can pass it to DbHelper.uf; it is
            // still null there if DbHelper.uL threw.
            SqliteDatabase db = null;
            try
            {
                try
                {
                    db = DbHelper.uL(path);
                    DbHelper.uv(db);
                    if (DbHelper.uS(db, MetaTableName))
                    {
                        ReadMeta(db, context);
                    }

                    if (table != null && table.Length > 0 && DbHelper.uS(db, table))
                    {
                        ReadItems(db, context, table);
                    }
                    else if (DbHelper.uS(db, DataTableName))
                    {
                        ReadItems(db, context, null);
                    }
                }
                catch (Exception ex)
                {
                    // RSBExceptions from the Read methods, which already carry this code, are
                    // wrapped again here; only their message survives.
                    throw new MelmeTro.RSBException(ErrorCode, ex.Message);
                }
            }
            finally
            {
                DbHelper.uf(db);
            }
        }

        /// <summary>
        /// Does nothing when path is null or empty or records is null or empty. With a single
        /// record only the meta row is written, because WriteItems needs at least two records.
        /// </summary>
        public static void StoreRecords(RequestContext context, ObjectList records, string path, string table)
        {
            SqliteDatabase db;
            if (path != null && path.Length > 0 && records != null && records.GetCount() >= 1)
            {
                db = null;
                try
                {
                    try
                    {
                        db = DbHelper.uL(path);
                        DbHelper.uv(db);
                        // With no table name, all three default tables go through DbHelper.uM
                        // before writing. A named table skips the meta row and the namespace rows,
                        // and only that table goes through DbHelper.uM.
                        if (table == null || table.Length == 0)
                        {
                            DbHelper.uM(db, MetaTableName);
                            DbHelper.uM(db, DataTableName);
                            DbHelper.uM(db, NamespaceTableName);
                            WriteMeta(db, (RsbItem)records.GetAt(0));
                            WriteItems(db, records, null);
                        }
                        else
                        {
                            DbHelper.uM(db, table);
                            WriteItems(db, records, table);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new MelmeTro.RSBException(ErrorCode, ex.Message);
                    }
                }
                finally
                {
                    DbHelper.uf(db);
                }
            }
        }

        /// <summary>
        /// Adds to item every prefix and URI pair stored under the given type. Columns are matched
        /// by name, not position, so their order in the table does not matter. A row lacking either
        /// column passes null for that part to AddNamespace.
        /// </summary>
        private static void ReadNamespaces(SqliteDatabase db, RsbItem item, string type)
        {
            try
            {
                string sql = DbHelper.ut(NamespaceTableName, TypeColumn + "= '" + type + "'");
                db.PrepareStatement(sql);
                db.ExecuteReader();
                while (db.Next())
                {
                    int columnCount = db.GetColumnCount();
                    string prefix = null;
                    string uri = null;
                    for (int i = 0; i < columnCount; i++)
                    {
                        if (db.GetColumnName(i).Equals(PrefixColumn))
                        {
                            prefix = db.GetString(i);
                        }
                        else if (db.GetColumnName(i).Equals(NamespaceColumn))
                        {
                            uri = db.GetString(i);
                        }
                    }

                    item.AddNamespace(prefix, uri);
                }
            }
            catch (Exception ex)
            {
                throw new MelmeTro.RSBException(ErrorCode, ex.Message);
            }
        }

        /// <summary>
        /// Each row's non-null column values become attributes named after their columns. The item
        /// is then passed to context.ProcessItem, and all its attributes are removed before the
        /// next row.
        /// </summary>
        private static void ReadItems(SqliteDatabase db, RequestContext context, string table)
        {
            try
            {
                string sql = DbHelper.ut(table != null && table.Length > 0 ? table : DataTableName, null);
                // ReadNamespaces prepares and runs its own statement on the same db, so the data
                // statement is prepared only after that query has finished.
                if (DbHelper.uS(db, NamespaceTableName))
                {
                    ReadNamespaces(db, context.PeekOutput(), ItemType);
                }

                db.PrepareStatement(sql);
                db.ExecuteReader();
                while (db.Next())
                {
                    RsbItem item = context.PeekOutput();
                    int columnCount = db.GetColumnCount();
                    for (int i = 0; i < columnCount; i++)
                    {
                        string value = db.GetString(i);
                        if (value != null)
                        {
                            item.SetAttribute(db.GetColumnName(i), value);
                        }
                    }

                    context.ProcessItem(item);
                    // A failure to remove attributes is ignored so the remaining rows are still
                    // read; any other exception ends the loop through the outer catch.
                    try
                    {
                        item.RemoveAttributes("*");
                    }
                    catch (MelmeTro.RSBException)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MelmeTro.RSBException(ErrorCode, ex.Message);
            }
        }

        /// <summary>
        /// Namespaces of the meta type are added first, then the columns of the first row only;
        /// further rows are ignored.
        /// </summary>
        private static void ReadMeta(SqliteDatabase db, RequestContext context)
        {
            RsbItem meta = context.PeekItem();
            try
            {
                if (DbHelper.uS(db, NamespaceTableName))
                {
                    ReadNamespaces(db, meta, MetaType);
                }

                string sql = DbHelper.ut(MetaTableName, null);
                db.PrepareStatement(sql);
                db.ExecuteReader();
                if (db.Next())
                {
                    int columnCount = db.GetColumnCount();
                    for (int i = 0; i < columnCount; i++)
                    {
                        string value = db.GetString(i);
                        if (value != null)
                        {
                            meta.SetAttribute(db.GetColumnName(i), value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MelmeTro.RSBException(ErrorCode, ex.Message);
            }
        }

        /// <summary>
        /// DbHelper.f runs for the namespace table only when DbHelper.uS returns false for it,
        /// unlike the data and meta tables, where it is called on every write.
        /// </summary>
        private static void WriteNamespaces(SqliteDatabase db, RsbItem item, string type)
        {
            ObjectList columns = GetNamespaceColumns();
            if (columns != null && columns.GetCount() > 0)
            {
                try
                {
                    if (!DbHelper.uS(db, NamespaceTableName))
                    {
                        DbHelper.f(db, columns, NamespaceTableName);
                    }

                    string sql = DbHelper.uD(NamespaceTableName, columns);
                    db.PrepareStatement(sql);
                    DatePartMap namespaces = item.GetNamespaces();
                    ObjectEnumerator prefixes = namespaces.uZ();
                    while (prefixes.HasNext())
                    {
                        string prefix = (string)prefixes.NextItem();
                        string uri = (string)namespaces.uk(prefix);
                        // The parameter order, type then prefix then URI, must match
                        // GetNamespaceColumns, because DbHelper.uD builds the statement from that
                        // list.
                        db.AddParameter(type);
                        db.AddParameter(prefix);
                        db.AddParameter(uri);
                        db.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw new MelmeTro.RSBException(ErrorCode, ex.Message);
                }
            }
        }

        /// <summary>
        /// Column names come only from the record at index 1. An attribute that appears only on
        /// later records therefore gets no column and is not stored. Item namespaces are also taken
        /// from that record, and only when writing to the default data table.
        /// </summary>
        private static void WriteItems(SqliteDatabase db, ObjectList records, string table)
        {
            string tableName = table == null || table.Length == 0 ? DataTableName : table;
            if (records != null && records.GetCount() >= 2)
            {
                RsbItem first = (RsbItem)records.GetAt(1);
                ObjectList columns = GetColumnNames(first);
                if (columns != null && columns.GetCount() > 0)
                {
                    try
                    {
                        DbHelper.f(db, columns, tableName);
                        if (table == null || table.Length == 0)
                        {
                            WriteNamespaces(db, first, ItemType);
                        }

                        string sql = DbHelper.uD(tableName, columns);
                        db.PrepareStatement(sql);
                        for (int i = 1; i < records.GetCount(); i++)
                        {
                            InsertRow(db, (RsbItem)records.GetAt(i), columns);
                            db.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new MelmeTro.RSBException(ErrorCode, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The rsb:cached_date attribute, in RFC 1123 form from the "r" format in UTC, is set on
        /// meta itself, so the caller's item changes as well. It is added only when meta already
        /// has attributes; an item with none writes nothing, not even its namespaces.
        /// </summary>
        private static void WriteMeta(SqliteDatabase db, RsbItem meta)
        {
            ObjectList columns = GetColumnNames(meta);
            if (columns != null && columns.GetCount() > 0)
            {
                meta.SetAttribute("rsb:cached_date", DateTime.UtcNow.ToString("r"));
                // Recomputed so that the new cached date attribute gets its own column.
                columns = GetColumnNames(meta);
                try
                {
                    DbHelper.f(db, columns, MetaTableName);
                    WriteNamespaces(db, meta, MetaType);
                    string sql = DbHelper.uD(MetaTableName, columns);
                    db.PrepareStatement(sql);
                    InsertRow(db, meta, columns);
                    db.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new MelmeTro.RSBException(ErrorCode, ex.Message);
                }
            }
        }

        private static ObjectList GetNamespaceColumns()
        {
            ObjectList columns = new ObjectList();
            columns.Add(TypeColumn);
            columns.Add(PrefixColumn);
            columns.Add(NamespaceColumn);
            return columns;
        }

        public static ObjectList GetColumnNames(RsbItem item)
        {
            ObjectList names = MakeUniqueNames(item, true);
            return names;
        }

        /// <summary>
        /// With expand true, each name that has several values is replaced by numbered copies. For
        /// names [a, b] where b has three values: at i = 1, b is removed and b#1, b#2 and b#3 are
        /// inserted at 1, 2 and 3 while i climbs to 4. The i-- and i++ then leave i at 4, giving
        /// [a, b#1, b#2, b#3], and the new names are not checked again.
        /// </summary>
        public static ObjectList MakeUniqueNames(RsbItem item, bool expand)
        {
            ObjectList names = item.FindNames((string)null);
            int i = 0;
            while (i < names.GetCount() && expand)
            {
                // An exception for one name is ignored, and that name stays as it is.
                try
                {
                    string name = (string)names.GetItem(i);
                    int count = item.CountAttrValues(name);
                    if (count > 1)
                    {
                        names.RemoveAtIndex(i);
                        for (int index = 1; index <= count; index++)
                        {
                            names.InsertAt(name + "#" + index, i);
                            i++;
                        }

                        i--;
                    }
                }
                catch (Exception)
                {
                }

                i++;
            }

            return names;
        }

        public static void InsertRow(SqliteDatabase db, RsbItem item, ObjectList columns)
        {
            AddRowParameters(db, item, columns, ",");
        }

        /// <summary>
        /// A name with zero or one value uses GetAttribute. A name with several values joins them
        /// in order with separator, reading positions 1 to count, so the values x, y and z give
        /// "x,y,z" through InsertRow.
        /// </summary>
        public static void AddRowParameters(SqliteDatabase db, RsbItem item, ObjectList columns, string separator)
        {
            for (int i = 0; i < columns.GetCount(); i++)
            {
                string name = (string)columns.GetAt(i);
                int count = item.CountAttrValues(name);
                string value = "";
                if (count <= 1)
                {
                    value = item.GetAttribute(name);
                }
                else
                {
                    for (int index = 0; index < count; index++)
                    {
                        if (index > 0)
                        {
                            value += separator;
                        }

                        value += item.GetAttrValueAt(name, index + 1);
                    }
                }

                db.AddParameter(value);
            }
        }
    }
}
