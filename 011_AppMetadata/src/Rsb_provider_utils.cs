namespace App.Metadata
{
    using System;
    using System.Collections;

    internal class FileEntry2
    {
        #region Constructor Region
        System.IO.FileInfo file;
        string path;
        private System.IO.FileNotFoundException notFoundException = null;
        internal FileEntry2(string name)
        {
            path = name;
            if (name.Equals(""))
            {
                file = null;
            }
            else
            {
                try
                {
                    file = new System.IO.FileInfo(name);
                }
                catch (Exception)
                {
                    file = null;
                }
            }
            this.notFoundException = new System.IO.FileNotFoundException("File " + name + " not found.");


        }
        internal FileEntry2(string parent, String child)
            : this(CombinePath(parent, child))
        {
        }
        private static String CombinePath(String parent, String child)
        {
            if (parent.Equals("") && child.Equals(""))
            {
                return "";
            }
            else
            {
                return System.IO.Path.Combine(parent, child);
            }
        }
        #endregion

        #region Internal Methods Region
        internal string GetDirectoryName()
        {
            return file == null ? "" : file.DirectoryName;
        }
        internal string GetFileName()
        {
            if (file == null)
            {
                return "";
            }
            else
            {
                return file.Name;
            }
        }
        internal bool Exists()
        {
            if (file == null) return false;
            return (file.Exists || this.IsDirectory());
        }
        internal bool Delete()
        {
            try
            {
                if (this.IsDirectory())
                {
                    System.IO.Directory.Delete(file.FullName);
                }
                else
                {
                    file.Delete();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        internal long GetSize()
        {
            try
            {
                return file.Length;
            }
            catch (Exception)
            {
                return 0L;
            }
        }
        internal long GetLastModifiedMilliseconds()
        {
            return UnixTime.ToUnixMilliseconds(file.LastWriteTime.Ticks);
        }
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string SeparatorString()
        {
            return System.IO.Path.DirectorySeparatorChar.ToString();

        }

        internal bool MoveTo(FileEntry2 destination)
        {
            try
            {
                file.MoveTo(destination.GetFullPath());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        internal String GetFullPath()
        {
            if (file == null) throw this.notFoundException;
            return file.FullName;

        }
        internal String GetPath()
        {
            if (file != null)
                return file.FullName;
            return path;
        }
        internal bool IsDirectory()
        {
            if (file == null) return false;
            return System.IO.Directory.Exists(file.FullName);

        }
        internal bool IsFile()
        {
            if (file == null) return false;
            return System.IO.File.Exists(file.FullName);

        }

        internal bool EnsureDirectory()
        {
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(file.FullName));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        internal String[] ListEntryNames()
        {
            try
            {
                String[] list = System.IO.Directory.GetFileSystemEntries(file.FullName);
                String[] retc = new String[list.Length];
                for (int i = 0; i < retc.Length; i++)
                {
                    retc[i] = StringHelper.uk(list[i]);
                    int j = retc[i].LastIndexOf('/');
                    retc[i] = retc[i].Substring(j + 1);
                    int k = retc[i].LastIndexOf('\\');
                    retc[i] = retc[i].Substring(k + 1);
                }
                return retc;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal String[] ListEntryNamesFiltered(IItemFilter filter)
        {
            try
            {
                String[] list = System.IO.Directory.GetFileSystemEntries(file.FullName);
                System.Collections.ArrayList files = new System.Collections.ArrayList();
                for (int i = 0; i < list.Length; i++)
                {
                    String name = StringHelper.uk(list[i]);
                    int j = name.LastIndexOf('/');
                    name = name.Substring(j + 1);
                    int k = name.LastIndexOf('\\');
                    name = name.Substring(k + 1);
                    if (filter.p(this, name))
                    {
                        files.Add(name);
                    }
                }
                String[] returnStrings = new String[files.Count];
                for (int n = 0; n < returnStrings.Length; n++)
                    returnStrings[n] = (String)files[n];
                return returnStrings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        internal static char SeparatorChar()
        {
            return System.IO.Path.DirectorySeparatorChar;
        }



        internal static System.IO.Stream OpenStream(String name, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
        {
            return new System.IO.FileStream(name, mode, access, share);
        }
        #endregion

    }

    /**
    * The wrapper around a System.Collections.ArrayList that is used to eliminate
    * a lot of the casting.  An ArrayList is simply an array of Objects (elements).
    * This class understands how to store and retrieve elements and positions
    */
    public class ObjectList : System.Collections.ArrayList
    {
        /**
        * Constructs an empty list.
        */
        public ObjectList()
        {
        }

        /**
        * Constructs a list from an exisiting collection.
        *
        * @param col The collection that we want to construct the list from.
        */
        public ObjectList(System.Collections.ICollection col)
            : base(col)
        {
        }

        /**
        * Constructs a list with a specified initial capacity.
        *
        * @param initialCapacity The initial capacity for the new list.
        */
        public ObjectList(int initialCapacity)
            : base(initialCapacity)
        {
        }

        /**
        * Get the array size.
        *
        * @return   Returns the array size
        */
        internal int GetCount()
        {
            return base.Count;
        }

        /**
        * Set the new size of the array
        *
        * @param newSize The new size of the array
        */
        internal void SetLength(int newSize)
        {
            if (newSize < this.Count)
            {
                this.RemoveRange(newSize, this.Count - newSize);
            }
            else
            {
                while (newSize > this.Count)
                {
                    this.Add(null);
                }
            }
        }

        /**
        * Add an element to the ArrayList at a specified position.  Since it is
        * not known what kind of Objects are to be stored in this ArrayList,
        * elements are stored as Objects.
        *
        * @param o The Object that will be stored in the ArrayList
        * @param index The position that the Object will be stored at.
        */
        internal virtual void InsertAt(System.Object o, int index)
        {
            this.Insert(index, o);
        }

        /**
        * Add an object at the end of the list.
        *
        * @param o The Object to be added to the end of the list
        */
        internal virtual void AddItem(System.Object o)
        {
            Add(o);
        }

        /**
        * Add a collection to the end of the list
        *
        * @param vec The collection (of elements) that are to be added to the end of the list.
        */
        internal virtual void AddItems(System.Collections.ICollection vec)
        {
            this.AddRange(vec);
        }

        /**
        * Insert an element into the list at the position given by the first parameter.
        * If an element already exists at this position, it will be pushed along one
        * element.  In others words, the list will grow in size by one.
        *
        * @param position The position in the list where the object will be inserted
        * @param o The object that will be inserted into the list.
        */
        internal virtual void InsertItem(int position, System.Object o)
        {
            this.InsertAt(o, position);
        }

        /**
        * Set an element into the list at the position given by the first
        * parameter.  If there already is an element at the position, it will
        * simply be overwritten.  Therefore, the size of the list will not
        * change.
        *
        * @param position The position in the list where the element will be set.
        * @param o The element that will be set at the given position.
        */
        internal virtual void SetItem(int position, System.Object o)
        {
            this.ReplaceAt(o, position);
        }

        /**
        * Set the element at the given position to the value given.
        *
        * @param o The value that will be set as the element at the specified position.
        * @param position The position in the list where the new value will be stored.
        */
        internal virtual void ReplaceAt(System.Object o, int position)
        {
            this[position] = o;
        }

        /**
        * Get the last element in the list.
        *
        * @return   Returns the last element in the list.
        */
        internal System.Object Last()
        {
            if (base.Count == 0)
            {
                throw new System.Exception();
            }

            return this[base.Count - 1];
        }

        /**
        * Determine whether the list contains any elements.
        *
        * @return   Returns true if the list is empty, false otherwise.
        */
        internal bool IsEmpty()
        {
            return base.Count == 0;
        }

        /**
        * Get the element stored in the given position.
        *
        * @param position The position of the element to get.
        * @return   Returns the element stored in the given position.
        */
        internal System.Object GetAt(int position)
        {
            System.Object result = this[position];
            return result;
        }

        internal System.Object GetItem(int position)
        {
            System.Object result = this[position];
            return result;
        }

        /**
        * Remove a given element from the list.
        *
        * @param o The element to be removed from the list
        */
        internal virtual bool RemoveItem(System.Object o)
        {
            int p = this.IndexOf(o);
            bool result = p != -1;
            if (result)
            {
                this.RemoveAt(this.IndexOf(o));
            }

            return result;
        }

        internal virtual void RemoveAtIndex(int position)
        {
            this.RemoveAt(position);
        }

        /**
        * Get an enumerator over the list.  The enumerator will allow you to traverse
        * every element in the list.
        *
        * @return   Returns an enumerator over the elements of the list.
        */
        public ObjectEnumerator CreateEnumerator()
        {
            ObjectEnumerator result = new ObjectEnumerator(this);
            return result;
        }

        /**
        * Return a String representation of the list with each element given by
        * its String representation.  The elements will be separated by commas.
        *
        * @return   Returns a String representation of the list.
        */
        public override string ToString()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append('[');
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    buffer.Append(", ");
                }

                buffer.Append(this[i] == null ? "null" : this[i].ToString());
            }
            buffer.Append(']');
            string result = buffer.ToString();
            return result;
        }

        /**
        * Return a copy of the list.  The copy is a shallow copy in that the elements
        * of both lists will be exactly the same (==), rather than both lists
        * containing identical (but not same) elements.
        *
        * @return   Returns a reference to a new list with identical elements.
        */
        public override System.Object Clone()
        {
            System.Object result = new ObjectList(this);
            return result;
        }
    }

    /**
    * This class is a wrapper class around System.Collections.ArrayList, which helps
    * cut down on casts in code by returning elements of the given type.
    */
    internal class TypedList<T> : System.Collections.ArrayList
    {
        /**
        * Default constructor with no parameters.
        */
        public TypedList()
        {
        }

        /**
        * Constructs a list from an exisiting collection.
        *
        * @param col The collection that we want to construct the list from.
        */
        public TypedList(System.Collections.ICollection col)
            : base(col)
        {
        }

        /**
        * @return	The size of the list
        */
        internal int GetCount()
        {
            int result = base.Count;
            return result;
        }

        /**
        * Insert an element into the list at the position given by the second parameter.
        * If an element already exists at this position, it will be pushed along one
        * element.  In others words, the list will grow in size by one.
        *
        * @param o The object that will be inserted into the list.
        * @param position The position in the list where the object will be inserted
        */
        internal virtual void InsertAt(T o, int position)
        {
            this.Insert(position, o);
        }

        /**
        * @param o	the element to add
        */
        internal virtual void AddItem(T o)
        {
            Add(o);
        }

        /**
        * @param c	listOfElements to be added to the end of the list
        */
        internal virtual void AddAll(System.Collections.ICollection c)
        {
            this.AddRange(c);
        }

        /**
        * @param i	the index to insert at
        * @param o	the element to insert
        */
        internal virtual void InsertItem(int i, T o)
        {
            this.InsertAt(o, i);
        }

        /**
        * Set the element at the given position to the value given.
        *
        * @param o The value that will be set as the element at the specified position.
        * @param position The position in the list where the new value will be stored.
        */
        internal virtual void SetItem(T o, int position)
        {
            this[position] = o;
        }

        internal T GetItem(int position)
        {
            T result = (T)this[position];
            return result;
        }

        /**
        * Removes a specific element from the list.
        *
        * @param o	an element to remove
        * @return	remove successful
        */
        internal virtual bool RemoveItem(T o)
        {
            int p = this.IndexOf(o);
            bool result = p != -1;
            if (result)
            {
                this.RemoveAt(this.IndexOf(o));
            }

            return result;
        }

        /**
        * Removes an element at a given position.
        *
        * @param position	the position of element to remove
        */
        internal virtual void RemoveAtIndex(int position)
        {
            this.RemoveAt(position);
        }

        /**
        * @return	a String representation of all of the elements of the list
        */
        public override string ToString()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append('[');
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    buffer.Append(", ");
                }

                buffer.Append(this[i] == null ? "null" : this[i].ToString());
            }
            buffer.Append(']');
            string result = buffer.ToString();
            return result;
        }

        /**
        * Returns a shallow copy of this list.
        *
        * @return   Returns a new list with the same elements.
        */
        public override System.Object Clone()
        {
            System.Object result = new TypedList<T>(this);
            return result;
        }

        /**
        * Removes and returns the element at the given position.
        *
        * @return	the removed element
        */
        public T TakeAt(int position)
        {
            T result = this.GetItem(position);
            this.RemoveAtIndex(position);
            T result1 = result;
            return result1;
        }
    }
}


namespace App.Metadata
{
    internal sealed class NoMoreElementsException : System.Exception
    {
        internal NoMoreElementsException()
            : base("No more elements.")
        {
        }
    }
    /**
    * Enumerates the elements of a list in order.
    */
    public class ObjectEnumerator
    {
        private int index;
        private System.Collections.ArrayList list;
        internal ObjectEnumerator()
        {
            index = 0;
            list = null;
        }

        /**
        * Constructor for the enumerator object - just takes a list
        *
        * @param list The list whose elements are enumerated
        */
        internal ObjectEnumerator(System.Collections.ArrayList list)
        {
            this.index = 0;
            this.list = list;
        }
        /**
        * Return the next element in the list.
        *
        * @return Returns an Object that is the next element in the list.
        */
        public virtual System.Object NextItem()
        {
            if (list == null || index >= list.Count) throw new NoMoreElementsException();
            return list[index++];
        }

        /**
        * Tells whether the list has more elements to return.
        *
        * @return   true if there are more elements, false otherwise.
        */
        public virtual bool HasNext()
        {
            if (list != null && index < list.Count) return true;
            return false;
        }
    }
}
