/*
 * Gives .NET code Java-style wrappers. JavaFile wraps a FileInfo. JavaVector and JavaHashtable
 * extend ArrayList and Hashtable with Java-named methods. JavaEnumeration walks an ArrayList by
 * index. DotNetInputStream and DotNetOutputStream present a Util.IStream as a forward-only .NET
 * Stream. Vector enumerations read the live list, while hashtable key and value enumerations read
 * a copy taken when they are requested. Both stream classes forward to their stm field, so it must
 * be assigned before any forwarding member is called.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// When the path contains "|" or building the FileInfo throws, s stays null. The query methods
    /// then return false or an empty name, and getAbsolutePath throws the stored exception.
    /// </summary>
    public class JavaFile
    {
        /// <summary>
        /// The platform's directory separator char as a string, for example "/" on Linux and "\" on
        /// Windows.
        /// </summary>
        public static string separator
        {
            get
            {
                return System.IO.Path.DirectorySeparatorChar.ToString();
            }
        }

        FileInfo s = null;

        string p_file = null;

        /// <summary>
        /// Created in the constructor for every instance, and thrown only by getAbsolutePath when s
        /// is null.
        /// </summary>
        FileNotFoundException notFound = null;

        internal JavaFile(string pathname)
        {
            p_file = pathname;
            try
            {
                // Paths containing "|" skip FileInfo entirely, so canRead gives false and getName
                // gives "".
                if (pathname.IndexOf("|") > -1)
                {
                    s = null;
                }
                else
                {
                    s = new FileInfo(pathname);
                }
            }
            catch (System.Exception)
            {
                // A null path throws at IndexOf inside the try, so it also ends up here with s
                // null.
                s = null;
            }
            notFound = new FileNotFoundException("The file '" + pathname + "' was not found.");
        }

        public string ToString()
        {
            return s.FullName;
        }

        internal string getAbsolutePath()
        {
            string data;
            if (s == null)
            {
                throw notFound;
            }
            else
            {
                data = s.FullName;
            }
            return data;
        }

        internal bool isDirectory()
        {
            bool data;
            if (s == null)
            {
                data = false;
            }
            else
            {
                // FileInfo.Exists is false for a directory, so directories are detected separately
                // through Directory.Exists on the full path.
                data = Directory.Exists(s.FullName);
            }
            return data;
        }

        internal string getName()
        {
            string data;
            if (s == null)
            {
                data = "";
            }
            else
            {
                data = s.Name;
            }
            return data;
        }

        internal bool canRead()
        {
            bool data;
            if (s == null)
            {
                data = false;
            }
            else
            {
                // "Readable" here means only that a file or directory exists at the path; no
                // access rights are checked.
                data = s.Exists || isDirectory();
            }
            return data;
        }
    }

    public class JavaVector : ArrayList
    {
        public JavaVector()
        {
        }

        public JavaVector(int capacity)
            : base(capacity)
        {
        }

        public JavaVector(ICollection c)
            : base(c)
        {
        }

        /// <summary>
        /// Takes the object first and the index second; set takes the index first and forwards
        /// here. An index outside 0..Count-1 makes the ArrayList indexer throw.
        /// </summary>
        internal virtual void setElementAt(Object obj, int index)
        {
            this[index] = obj;
        }

        internal virtual void set(int index, Object obj)
        {
            setElementAt(obj, index);
        }

        internal int size()
        {
            int data = Count;
            return data;
        }

        internal virtual void insertElementAt(Object obj, int index)
        {
            Insert(index, obj);
        }

        internal virtual void addElement(Object obj)
        {
            Add(obj);
        }

        internal virtual void addAll(ICollection c)
        {
            AddRange(c);
        }

        /// <summary>
        /// The enumeration is given this list itself rather than a copy. Items added or removed
        /// while it is in use shift what it sees by position.
        /// </summary>
        public JavaEnumeration Elements()
        {
            JavaEnumeration data = new JavaEnumeration(this);
            return data;
        }

        /// <summary>
        /// Only the first element equal to obj, as found by IndexOf, is removed. The result is
        /// false when there is no match, and the list is left untouched.
        /// </summary>
        internal virtual bool removeElement(Object obj)
        {
            bool data;
            int a = IndexOf(obj);
            data = a != -1;
            if (data)
            {
                RemoveAt(a);
            }
            return data;
        }

        internal virtual void removeElementAt(int index)
        {
            RemoveAt(index);
        }

        internal Object elementAt(int index)
        {
            return this[index];
        }

        internal Object get(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Produces Java-style text with no spaces, for example "[1,2,3]". A null element appends
        /// nothing, giving "[a,,b]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            int i = 0;
            for (; i < Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(this[i]);
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// This is a shallow copy through the ICollection constructor: the elements are shared, and
        /// the result is a JavaVector.
        /// </summary>
        public override Object Clone()
        {
            Object data = new JavaVector(this);
            return data;
        }
    }

    /// <summary>
    /// Iterates an ArrayList with an index cursor. The parameterless constructor leaves vector
    /// null, which acts as an empty enumeration.
    /// </summary>
    public class JavaEnumeration
    {
        internal JavaEnumeration()
        {
            curpos = 0;
            vector = null;
        }

        internal JavaEnumeration(ArrayList v)
        {
            curpos = 0;
            vector = v;
        }

        /// <summary>
        /// Returns the element at the cursor and then advances it. Once the cursor reaches Count,
        /// or when vector is null, it throws Util.NoSuchElementException.
        /// </summary>
        public virtual Object NextElement()
        {
            Object data;
            if (vector != null && curpos < vector.Count)
            {
                data = vector[curpos++];
                return data;
            }
            throw new Util.NoSuchElementException();
        }

        public virtual bool HasMoreElements()
        {
            bool data;
            if (vector != null)
            {
                data = curpos < vector.Count;
            }
            else
            {
                data = false;
            }
            if (data)
            {
                return true;
            }
            return false;
        }

        private int curpos;

        private ArrayList vector;
    }

    public class JavaHashtable : System.Collections.Hashtable
    {
        public JavaHashtable()
        {
        }

        public JavaHashtable(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// A missing key gives null from the Hashtable indexer, which cannot be told apart from a
        /// stored null.
        /// </summary>
        public Object Get(Object key)
        {
            Object data = this[key];
            return data;
        }

        /// <summary>
        /// Reads the old value before overwriting, so the caller receives the previous value, or
        /// null if the key was new.
        /// </summary>
        public Object Put(Object key, Object val)
        {
            {
                Object data = this[key];
                Object data2 = data;
                this[key] = val;
                return data2;
            }
        }

        /// <summary>
        /// Hides Hashtable.Remove so that the removed value, or null, is returned. The value is
        /// read before removal because it is gone afterward.
        /// </summary>
        public new Object Remove(Object key)
        {
            {
                Object data = this[key];
                base.Remove(key);
                Object data2 = data;
                return data2;
            }
        }

        public int Size()
        {
            int data = Count;
            return data;
        }

        public ICollection BaseKeys()
        {
            ICollection data = base.Keys;
            return data;
        }

        /// <summary>
        /// Keys are copied into a new ArrayList, so later changes to the table do not affect this
        /// enumeration.
        /// </summary>
        public new JavaEnumeration Keys()
        {
            JavaEnumeration data = new JavaEnumeration(new ArrayList(base.Keys));
            JavaEnumeration data2 = data;
            return data2;
        }

        public JavaEnumeration Elements()
        {
            JavaEnumeration data = new JavaEnumeration(new ArrayList(Values));
            JavaEnumeration data2 = data;
            return data2;
        }

        /// <summary>
        /// This and the following static helpers forward directly to Math, string and Path methods
        /// and use no table state.
        /// </summary>
        internal static double abs(double value)
        {
            {
                double data = System.Math.Abs(value);
                return data;
            }
        }

        internal static double ceiling(double value)
        {
            {
                double data = System.Math.Ceiling(value);
                return data;
            }
        }

        static internal string trim(string value)
        {
            return value.Trim();
        }

        static internal string getParent(string filename)
        {
            return System.IO.Path.GetDirectoryName(filename);
        }

        /// <summary>
        /// On failure the result is false and result is set to 0.
        /// </summary>
        internal static bool tryParse(string s, out int result)
        {
            bool data = Int32.TryParse(s, out result);
            return data;
        }
    }

    /// <summary>
    /// A read-only, non-seekable view of stm. Position, Length, Seek, SetLength and the write
    /// methods all throw NotSupportedException.
    /// </summary>
    public class DotNetInputStream : Stream
    {
        public override bool CanRead
        {
            get
            {
                bool data = true;
                return data;
            }
        }

        public override bool CanSeek
        {
            get
            {
                bool data = false;
                return data;
            }
        }

        public override bool CanWrite
        {
            get
            {
                bool data = false;
                return data;
            }
        }

        public override long Position
        {
            get
            {
                throw new System.NotSupportedException("Position");
            }
            set
            {
                throw new System.NotSupportedException("Position");
            }
        }

        public override long Length
        {
            get
            {
                throw new System.NotSupportedException("Length");
            }
        }

        /// <summary>
        /// Forwards to stm.ReadByte rather than to the lowercase read that Read uses.
        /// </summary>
        public override int ReadByte()
        {
            int data = stm.ReadByte();
            return data;
        }

        public override void Close()
        {
            stm.close();
        }

        public override int Read(byte[] buf, int off, int len)
        {
            int data;
            // A -1 from stm.read is turned into 0, the value .NET callers treat as end of stream.
            // Any other count is returned as it is.
            int read = stm.read(buf, off, len);
            if (read != -1)
            {
                data = read;
            }
            else
            {
                data = 0;
            }
            return data;
        }

        public override void Write(byte[] buf, int off, int len)
        {
            throw new System.NotSupportedException("Write");
        }

        public override void WriteByte(byte b)
        {
            throw new System.NotSupportedException("WriteByte");
        }

        public override void Flush()
        {
            stm.flush();
        }

        public override void SetLength(long length)
        {
            throw new System.NotSupportedException("SetLength");
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Seek");
        }

        /// <summary>
        /// Assigned from outside the class. It must be set before ReadByte, Read, Close or Flush,
        /// which dereference it.
        /// </summary>
        internal Util.IStream stm;
    }

    /// <summary>
    /// A write-only, non-seekable view of stm that forwards Write, WriteByte, Flush and Close.
    /// </summary>
    public class DotNetOutputStream : Stream
    {
        public override bool CanRead
        {
            get
            {
                bool data = false;
                return data;
            }
        }

        public override bool CanSeek
        {
            get
            {
                bool data = false;
                return data;
            }
        }

        public override bool CanWrite
        {
            get
            {
                bool data = true;
                return data;
            }
        }

        public override long Position
        {
            get
            {
                throw new System.NotSupportedException("Position");
            }
            set
            {
                throw new System.NotSupportedException("Position");
            }
        }

        public override long Length
        {
            get
            {
                throw new System.NotSupportedException("Length");
            }
        }

        public override int ReadByte()
        {
            throw new System.NotSupportedException("ReadByte");
        }

        public override void Close()
        {
            stm.close();
        }

        public override int Read(byte[] buf, int off, int len)
        {
            throw new System.NotSupportedException("Read");
        }

        public override void Write(byte[] buf, int off, int len)
        {
            stm.write(buf, off, len);
        }

        public override void WriteByte(byte b)
        {
            // The byte is widened to int, so a value such as 200 reaches stm.write as 200 and not
            // as a negative number.
            stm.write((int)b);
        }

        public override void Flush()
        {
            stm.flush();
        }

        public override void SetLength(long length)
        {
            throw new System.NotSupportedException("SetLength");
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Seek");
        }

        internal Util.IStream stm;

        /// <summary>
        /// Reads Stream.Length. For either stream class in this file, that throws
        /// NotSupportedException.
        /// </summary>
        static internal long length(Stream value)
        {
            long data = value.Length;
            return data;
        }
    }
}
