/*
 * Wraps a file path for existence checks, size, copy and delete, and adds Java-style list, table
 * and cursor helpers over ArrayList and Hashtable. FileReference builds a FileInfo once in its
 * constructor. An empty or invalid path leaves that FileInfo null, so most queries then fall back
 * to "", false or 0, while GetFullPath throws a prepared FileNotFoundException. A path that names
 * an existing directory counts as existing and is removed with Directory.Delete.
 * PropertyTable.GetKeys hands a key snapshot to ListCursor, which walks it forward once and throws
 * OutOfElementsException past the end.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using MelmeTro;

namespace HttpOpsl
{
    public class FileReference
    {
        private FileInfo _fInfo;
        private string _szPath;
        /// <summary>
        /// Holds the exception GetFullPath throws; it is built once in the constructor with the
        /// path text in its message.
        /// </summary>
        private QuadeRix.MelmeTroClient.FileState _expt = new QuadeRix.MelmeTroClient.FileState();

        internal FileReference(string szFile)
        {
            // The raw string is kept so GetPath can still return it when no FileInfo could be
            // built.
            _szPath = szFile;
            if (string.IsNullOrEmpty(szFile))
            {
                _fInfo = null;
            }
            else
            {
                // The FileInfo constructor throws for malformed paths (bad characters, too long,
                // unsupported format); any such failure leaves _fInfo null instead of escaping the
                // constructor.
                try
                {
                    _fInfo = new FileInfo(szFile);
                }
                catch (Exception)
                {
                    _fInfo = null;
                }
            }

            // This is built even for an empty or null path, giving the message "File  not found.",
            // since a null string concatenates as empty.
            _expt.NotFoundError = new FileNotFoundException( "File " + szFile + " not found.");
        }

        /// <summary>
        /// Path.Combine receives the directory first. For example ("a.txt", @"C:\tmp") becomes
        /// @"C:\tmp\a.txt".
        /// </summary>
        internal FileReference(string szFile, string szDir)
            : this(CombinePath(szFile, szDir))
        {
        }

        private static string CombinePath(string szFile, string szDir)
        {
            // When both parts are empty the result is "", so the constructor leaves _fInfo null.
            // If only one part is empty, Path.Combine returns the other, and a null part makes
            // Path.Combine throw ArgumentNullException.
            if (szFile == "" && szDir == "")
                return "";
            return Path.Combine(szDir, szFile);
        }

        internal string GetDirectory()
        {
            return _fInfo == null ? "" : _fInfo.DirectoryName;
        }
        internal string GetExtension()
        {
            return _fInfo == null ? "" : _fInfo.Extension;
        }

        internal bool Exists()
        {
            if (_fInfo == null)
                return false;
            // FileInfo.Exists is false when the path is a directory, so IsAccessible adds that
            // case. Exists is therefore true for an existing file or an existing directory.
            return _fInfo.Exists || IsAccessible();
        }
        
        /// <summary>
        /// Returns false instead of throwing: a null _fInfo, a non-empty directory or a locked file
        /// all land in the catch. FileInfo.Delete does not throw when the file is absent, so a
        /// missing file still yields true.
        /// </summary>
        internal bool TryDelete()
        {
            try
            {
                if (IsAccessible())
                    Directory.Delete(_fInfo.FullName);
                else
                    _fInfo.Delete();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal long Size()
        {
            try
            {
                // FileInfo.Length throws for a directory, and the catch turns that into 0. A
                // missing path also gives 0.
                return Exists() ? _fInfo.Length : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        
        internal static FileReference Create(string szDir)
        {
            // With no directory, Path.GetTempFileName creates a zero-byte file in the temp folder
            // and returns its path. Otherwise only a random name is combined with szDir, and no
            // file is created.
            return new FileReference( (string)(string.IsNullOrEmpty(szDir) ? Path.GetTempFileName() : Path.Combine(szDir, Path.GetRandomFileName())));
        }

        internal bool TryCopyTo( FileReference dest)
        {
            try
            {
                // CopyTo does not overwrite, so an existing destination fails and returns false. A
                // destination without a FileInfo throws from GetFullPath, which also returns
                // false, as does a null _fInfo on this side.
                _fInfo.CopyTo(dest.GetFullPath());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        internal string GetFullPath()
        {
            string szPath;
            // Callers that need a usable path get the stored FileNotFoundException instead of an
            // empty string.
            if (_fInfo == null)
            {
                throw _expt.NotFoundError;
            }
            szPath = (string)_fInfo.FullName;
            return szPath;
        }

        internal string GetPath()
        {
            // When no FileInfo exists, this falls back to the raw constructor string, which may be
            // empty or malformed.
            return _fInfo == null ? _szPath : (string)_fInfo.FullName;
        }

        internal bool IsAccessible()
        {
            return ( _fInfo == null ? false : Directory.Exists(_fInfo.FullName) );
        }

        internal static Stream OpenStream(string szPath, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            // The caller owns the returned stream and must dispose it.
            return new FileStream(szPath, fileMode, fileAccess, fileShare);
        }
    }

    /// <summary>
    /// Every accessor maps directly onto ArrayList, so index errors surface as
    /// ArgumentOutOfRangeException.
    /// </summary>
    public class ObjectList : System.Collections.ArrayList
    {
        /// <summary>The settings a security context handle was created with.</summary>
        internal sealed class ListState
        {
            internal int depth;
            internal bool isDone;
            internal int index;
            internal string label;
        }

        public ObjectList()
            : base()
        {
        }

        public ObjectList(System.Collections.ICollection c)
            : base(c)
        {
        }

        public int GetCount()
        {
            return this.Count;
        }

        /// <summary>
        /// The argument order is object first and then index; InsertAt below takes index first and
        /// forwards here.
        /// </summary>
        public virtual void InsertItem(Object obj, int i)
        {
            this.Insert(i, obj);
        }

        public virtual void AddItem(Object obj)
        {
            this.Add(obj);
        }

        public virtual void AppendAll(System.Collections.ICollection c)
        {
            this.AddRange(c);
        }

        public virtual void InsertAt(int i, Object obj)
        {
            this.InsertItem(obj, i);
        }

        /// <summary>
        /// Replaces the element in place through the indexer without shifting anything, so i must
        /// be below Count.
        /// </summary>
        public virtual void SetAt(int i, Object obj)
        {
            this.InsertValue(obj, i);
        }


        public virtual void InsertValue(Object obj, int i)
        {
            this[i] = obj;
        }

        public Object GetItem(int i)
        {
            Object obj = this[i];
            return obj;
        }

        /// <summary>
        /// Only the first element equal to obj (by Equals) is removed; the return value says
        /// whether one was found.
        /// </summary>
        public virtual bool RemoveItem(Object obj)
        {
            int indexOf = this.IndexOf(obj);
            bool retVal = (indexOf == -1) ? false : true;
            if (retVal == true)
            {
                this.RemoveAt(indexOf);
            }
            return (retVal);
        }

        internal virtual void RemoveIndex(int i)
        {
            this.RemoveAt(i);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("[");
            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0) { sb.Append(", "); }
                // A null element appends nothing, so [a, null, b] prints as "[a, , b]".
                sb.Append(this[i]);
            }
            sb.Append("]");
            return (sb.ToString());
        }

        public override Object Clone()
        {
            // The copy is shallow: the new list holds the same element references.
            ObjectList ll = new ObjectList(this);
            return (ll);
        }
    }

    /// <summary>
    /// Items are stored as object, and GetItem casts back to T. An item of another type added
    /// through base ArrayList methods throws InvalidCastException when read.
    /// </summary>
    public class TypedList<T> : System.Collections.ArrayList
    {
        public TypedList()
            : base()
        {
        }

        public TypedList(System.Collections.ICollection c)
            : base(c)
        {
        }


        public int GetCount()
        {
            return this.Count;
        }

        public virtual void InsertItemAt(T obj, int i)
        {
            this.Insert(i, obj);
        }

        public virtual void AddItem(T obj)
        {
            this.Add(obj);
        }

        public virtual void AppendAll(System.Collections.ICollection c)
        {
            this.AddRange(c);
        }

        /// <summary>
        /// SetItemAt inserts and shifts later items, while InsertAt below overwrites the slot at
        /// index i.
        /// </summary>
        public virtual void SetItemAt(int i, T obj)
        {
            this.InsertItemAt(obj, i);
        }

        public virtual void InsertAt(T obj, int i)
        {
            this[i] = obj;
        }

        public T GetItem(int i)
        {
            T obj = (T)this[i];
            return obj;
        }

        public virtual bool RemoveItem(T obj)
        {
            int indexOf = this.IndexOf(obj);
            bool retVal = (indexOf == -1) ? false : true;
            if (retVal == true)
            {
                this.RemoveAt(indexOf);
            }
            return (retVal);
        }

        public virtual void RemoveIndex(int i)
        {
            this.RemoveAt(i);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("[");
            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0) { sb.Append(", "); }
                sb.Append(this[i]);
            }
            sb.Append("]");
            return (sb.ToString());
        }

        public override Object Clone()
        {
            TypedList<T> ll = new TypedList<T>(this);
            return (ll);
        }
    }

	internal sealed class ArrayCopier {
            internal static void CopyArray(System.Array source, int sourceIndex, System.Array target, int targetIndex, int length) {
                    // Array.Copy handles overlapping ranges within the same array as if copied
                    // through a temporary buffer.
                    System.Array.Copy(source, sourceIndex, target, targetIndex, length);
            }
            public ArrayCopier() {
            }
        }

    /// <summary>
    /// position only moves forward and is never reset, so each cursor walks its list once. With the
    /// parameterless constructor the list is null, so HasMore is false and Next throws.
    /// </summary>
    public class ListCursor
    {
        /// <summary>A position or count that a reader, cipher or frame keeps.</summary>
        internal struct CursorState
        {
            internal int index;
        }

        private int position;
        private System.Collections.ArrayList items;

        internal ListCursor()
        {
            position = 0;
            items = null;
        }

        internal ListCursor(System.Collections.ArrayList list)
        {
            position = 0;
            items = list;
        }

        public virtual Object Next()
        {
            if (items == null || position >= items.Count)
            {
                throw new OutOfElementsException();
            }
            // The post-increment returns the current item and then advances. For example, with 2
            // items the calls return items[0] and items[1], and the third call throws.
            return items[position++];
        }

        public virtual bool HasMore()
        {
            return items != null && position < items.Count;
        }
    }

    /// <summary>
    /// The Hashtable indexer yields null for a missing key, so Get, Set and Remove return null both
    /// for an absent key and for a stored null value.
    /// </summary>
    public class PropertyTable : System.Collections.Hashtable
    {
        public PropertyTable()
            : base()
        {
        }

        public Object Get(Object key)
        {
            Object obj = this[key];
            return (obj);
        }

        public Object Set(Object key, Object value)
        {
            Object previousValue = this[key];
            this[key] = value;
            return (previousValue);
        }

        public new Object Remove(Object key)
        {
            Object previousValue = this[key];
            base.Remove(key);
            return (previousValue);
        }

        public int GetSize()
        {
            int i = this.Count;
            return (i);
        }

        public ListCursor GetKeys()
        {
            // The keys are copied into a new ArrayList, so later changes to the table do not
            // affect the cursor. The order is whatever the Hashtable enumerates.
            ListCursor enm = new ListCursor(new System.Collections.ArrayList(this.Keys));
            return enm;
        }

        public override Object Clone()
        {
            PropertyTable h = new PropertyTable();
            // A shallow copy: keys and values are the same references as in this table.
            System.Collections.IDictionaryEnumerator dEnum = this.GetEnumerator();
            while (dEnum.MoveNext())
            {
                h.Set(dEnum.Key, dEnum.Value);
            }

            return (Object)h;
        }

    }


    public class TypedTable<K, V> : System.Collections.Hashtable
    {
        public V Get(K key)
        {
            V val = (V)this[key];
            return (val);
        }

        public V Put(K key, V value)
        {
            object val = this[key];
            this[key] = (object)value;
            // A missing key, or a stored null, comes back as default(V), for example 0 when V is
            // int.
            V val1 = val == null ? default(V) : (V)val;
            return (val1);
        }

        public override Object Clone()
        {
            // The copy is a plain PropertyTable holding the same pairs, so a caller must cast it
            // to PropertyTable, not to TypedTable.
            PropertyTable h = new PropertyTable();
            System.Collections.IDictionaryEnumerator dEnum = this.GetEnumerator();
            while (dEnum.MoveNext())
            {
                h.Set(dEnum.Key, dEnum.Value);
            }

            return (Object)h;
        }
    }

    /// <summary>
    /// Thrown when there are no more objects. Typically occurs when
    /// trying to retrieve the next object from a set that
    /// is empty or when there are no more objects to get.
    /// </summary>
    internal sealed class OutOfElementsException : Exception
    {
        internal OutOfElementsException()
            : base("No more elements.")
        {
        }
    }

}
