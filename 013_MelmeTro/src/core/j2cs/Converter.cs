using System;
using System.Collections;
using System.IO;
using System.Text;

namespace MelmeTro.core.j2cs
{
  internal class JavaSystem
  {

    internal static long CurrentTimeMillis()
    {
      // Based on UtcNow, so the result doesn't shift with the local time zone. Integer division by
      // 10,000 ticks per millisecond drops sub-millisecond ticks.
      return (DateTime.UtcNow.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond;
    }

    internal static void Arraycopy(Array src, int srcOffset, Array dest, int destOffset, int length)
    {
      // Java argument order mapped onto Array.Copy, which also copies overlapping ranges within
      // one array correctly.
      Array.Copy(src, srcOffset, dest, destOffset, length);
    }

  }

  /// <summary>
  /// Converts between .NET local-time ticks and milliseconds counted from 1970-01-01 UTC.
  /// timeCorrection is the millisecond distance from DateTime's year 1 to that origin.
  /// </summary>
  class DateConverter
  {
    private static long timeCorrection;

    static DateConverter()
    {
      DateTime startTime = new DateTime(1970,1,1);
      DateTime minTime = new DateTime(1, 1, 1);
      timeCorrection = (startTime - minTime).Ticks / TimeSpan.TicksPerMillisecond;
    }

    public static long ToJavaFormat(long value)
    {
      // new DateTime(long) has Kind Unspecified, which ToUniversalTime treats as local time. The
      // input must therefore be local ticks, as LastWriteTime gives.
      DateTime l = new DateTime(value);
      l = l.ToUniversalTime();
      return l.Ticks / TimeSpan.TicksPerMillisecond - timeCorrection;
    }

    public static long ToCSFormat(long value)
    {
      // Inverse of ToJavaFormat, and the result is local ticks again. A round trip is exact only
      // to the millisecond.
      DateTime l = new DateTime((value + timeCorrection) * TimeSpan.TicksPerMillisecond);
      l = l.ToLocalTime();
      return l.Ticks;
    }
  }


  /// <summary>
  /// Wraps a FileInfo that is null for an empty path or a path FileInfo rejects. Null-aware members
  /// then return "", false or 0. GetCanonicalPath throws the prepared exception instead. ToString,
  /// LastModified, SetLastModified and CreateNewFile need a path that produced a FileInfo.
  /// </summary>
  public class JavaFile
  {
    private FileInfo file;

    string path;

    FileNotFoundException pending = null;

    internal JavaFile(string path)
    {
      this.path = path;
      if (path.Equals(""))
      {
        file = null;
      }
      else
      {
        try
        {
          file = new FileInfo(path);
        }
        catch (Exception)
        {
          file = null;
        }
      }
      // Built for every instance, but thrown only by GetCanonicalPath when file is null. The same
      // instance is thrown on each such call.
      pending = new FileNotFoundException("File " + path + " not found.");
    }

    internal JavaFile(string parent, string child)
      : this(GetRelativePath(parent, child))
    {
    }

    /// <summary>
    /// Two empty parts keep the empty path, so the result has no FileInfo. Otherwise Path.Combine
    /// applies: ("C:\a", "b") gives "C:\a\b", and a rooted child replaces the parent, so ("C:\a",
    /// "D:\b") gives "D:\b".
    /// </summary>
    private static String GetRelativePath(String parent, String child)
    {
      if (parent.Equals("") && child.Equals(""))
      {
        return "";
      }
      else
        return System.IO.Path.Combine(parent, child);
    }

    internal string GetParent()
    {
      return file == null ? "" : file.DirectoryName;
    }

    internal string GetName()
    {
      if (file == null)
      {
        return "";
      }
      else
        return this.file.Name;
    }

    public String ToString()
    {
      return this.file.FullName;
    }

    internal bool Exists()
    {
      if (file == null)
      {
        return false;
      }
      else
        return this.file.Exists || IsDirectory();
    }

    internal bool Delete()
    {
      try
      {
        // Directory.Delete is non-recursive, so a directory that is not empty makes this return
        // false.
        if (IsDirectory())
        {
          System.IO.Directory.Delete(this.file.FullName);
        }
        else
        {
          this.file.Delete();
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    internal long Length
    {
      get
      {
        try
        {
          // FileInfo.Length throws for a missing file or a directory. Both cases report 0.
          return this.file.Length;
        }
        catch (Exception)
        {
          return 0;
        }
      }
    }

    internal long LastModified()
    {
      return DateConverter.ToJavaFormat(file.LastWriteTime.Ticks);
    }

    /// <summary>
    /// value is in Java milliseconds. Only IOException is turned into false, and other exceptions
    /// propagate.
    /// </summary>
    internal bool SetLastModified(long value)
    {
      try
      {
        if (IsDirectory())
        {
          new DirectoryInfo(this.file.FullName).LastWriteTime = new DateTime(DateConverter.ToCSFormat(value));
        }
        else
        {
          this.file.LastWriteTime = new DateTime(DateConverter.ToCSFormat(value));
        }

        return true;
      }
      catch (IOException)
      {
        return false;
      }
    }

    /// <summary>
    /// Path.GetTempFileName creates an empty file on disk, so the returned JavaFile already exists.
    /// </summary>
    static string GetTempFileName()
    {
      return System.IO.Path.GetTempFileName();
    }

    internal static JavaFile CreateTempFile(string ignoredPrefix, string ignoredSuffix)
    {
      return new JavaFile(GetTempFileName());
    }

    internal static JavaFile CreateTempFile()
    {
      return new JavaFile(GetTempFileName());
    }

    /// <summary>
    /// Only the no-directory branch creates a file. With a directory, GetRandomFileName just makes
    /// up a name and nothing is written.
    /// </summary>
    internal static JavaFile CreateTempFile(string directory)
    {
      string name = null;
      if (string.IsNullOrEmpty(directory))
      {
        name = System.IO.Path.GetTempFileName();
      }
      else
      {
        name = System.IO.Path.Combine(directory, System.IO.Path.GetRandomFileName());
      }
      return new JavaFile(name);
    }

    public static string separator
    {
      get
      {
        return "" + System.IO.Path.DirectorySeparatorChar;
      }
    }

    internal bool CreateNewFile()
    {
      // FileInfo caches Exists after its first read, so this check can be stale. The catch below
      // covers a file that appeared in between.
      if (this.file.Exists)
        return false;
      try
      {
        // FileMode.CreateNew fails when the file exists, which makes creation atomic.
        new FileStream(this.file.FullName, FileMode.CreateNew).Close();

        return true;
      }
      catch (IOException e)
      {
        // Refresh re-reads the disk. A file that now exists gives false as in Java, and any other
        // IOException propagates.
        this.file.Refresh();
        if (this.file.Exists)
          return false;
        throw e;
      }
    }

    internal bool RenameTo(JavaFile jf)
    {
      try
      {
        // A target without a FileInfo makes GetCanonicalPath throw, which ends as false, as does
        // an existing target. After success, this instance refers to the new location.
        file.MoveTo(jf.GetCanonicalPath());
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    internal string GetCanonicalPath()
    {
      if (file == null)
      {
        // Only here does a missing FileInfo raise an exception.
        throw pending;
      }
      return file.FullName;
    }

    internal JavaFile GetCanonicalFile()
    {
      return new JavaFile(GetCanonicalPath());
    }

    internal string GetAbsolutePath()
    {
      if (file != null)
      {
         return file.FullName;
      }
      else
      {
        // Falls back to the raw path without throwing, so an empty path gives "".
        return path;
      }
    }

    internal bool IsDirectory()
    {
      if (file == null)
      {
        return false;
      }
      else
        return System.IO.Directory.Exists(file.FullName);
    }

    internal bool IsFile()
    {
      if (file == null)
      {
        return false;
      }
      else
        return System.IO.File.Exists(file.FullName);
    }

    internal bool IsAbsolute()
    {
      if (file == null)
      {
        return false;
      }
      else
        return System.IO.Path.IsPathRooted(path);
    }

    internal bool Mkdirs()
    {
      try
      {
        String f1 = file.FullName;
        // CreateDirectory makes all missing parents and succeeds when the directory already
        // exists, so that case also returns true.
        DirectoryInfo di = System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(file.FullName));
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns bare entry names, or null on any error such as a missing or non-directory path.
    /// </summary>
    internal String[] List()
    {
      try
      {
        String[] list = System.IO.Directory.GetFileSystemEntries(file.FullName);
        String[] list2 = new String[list.Length];
        for (int i = 0; i < list2.Length; i++)
        {
          list2[i] = Converter.GetNormalizedString(list[i]);
          // Cuts after the last '/' and then after the last '\', so "C:\d\a.txt" gives "a.txt"
          // whichever separator the normalized string uses.
          int k = list2[i].LastIndexOf('/');
          list2[i] = list2[i].Substring(k + 1);
          k = list2[i].LastIndexOf('\\');
          list2[i] = list2[i].Substring(k + 1);
        }

        return list2;
      }
      catch (Exception)
      {
        return null;
      }
    }

    internal String[] List(FilenameFilter filter)
    {
      try
      {
        String[] list = System.IO.Directory.GetFileSystemEntries(file.FullName);

        ArrayList names = new ArrayList();

        for (int i = 0; i < list.Length; i++)
        {
          String name = Converter.GetNormalizedString(list[i]);
          int k = name.LastIndexOf('/');
          name = name.Substring(k + 1);
          k = name.LastIndexOf('\\');
          name = name.Substring(k + 1);
          // The filter gets this directory and the bare name. An exception thrown by the filter
          // also makes the method return null.
          if (filter.Accept(this, name))
            names.Add(name);
        }

        String[] result = new String[names.Count];

        for (int i = 0; i < result.Length; i++)
        {
          result[i] = (String)names[i];
        }
        return result;
      }
      catch (Exception)
      {
        return null;
      }
    }

    internal static char separatorChar
    {
      get
      {
        return System.IO.Path.DirectorySeparatorChar;
      }
    }

    internal static System.IO.Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
    {
      return new FileStream(path, mode, access, share);
    }

  }

  // Summary:
  //     Implements a variable size Array that uses an Array of objects to store the 
  //     elements. A Vector has a capacity, which is the allocated length of the internal
  //     array. As elements are added to a Vector, its capacity grows automatically.
  //     This class models java.util.Vector
  public class JavaVector:ArrayList
  {
    //
    // Summary:
    //     Initializes a new instance of the JavaVector class that is empty and has the
    //     default initial capacity.
    public JavaVector()
    {
    }
    //
    // Summary:
    //     Initializes a new instance of the JavaVector class that contains elements copied
    //     from the specified collection and has sufficient capacity to accommodate the
    //     number of elements copied.
    //
    // Parameters:
    //   c:
    //     The System.Collections.ICollection to copy elements from.
    //
    // Exceptions:
    //   System.ArgumentNullException:
    //     c is null.
    public JavaVector(ICollection c):base(c)
    {
    }
    //
    // Summary:
    //     Initializes a new instance of the JavaVector class that is empty and has the
    //     specified initial capacity.
    //
    //
    // Parameters:
    //   capacity:
    //     The number of elements that the new list can initially store.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     capacity is less than zero.
    public JavaVector(int capacity):base(capacity)
    {
    }


    //
    // Summary:
    //     Gets the number of elements actually contained in the JavaVector.
    //
    // Returns:
    //     The number of elements actually contained in the JavaVector.
    internal int Size()
    {
      return this.Count;
    }
    //
    // Summary:
    //     Sets the size of this vector. If the new size is greater than the current size,
    //     new null items are added to the end of the vector. If the new size is less than
    //     the current size, all components at index newSize and greater are discarded.
    //
    // Parameters:
    //   size:
    //     The new size of this vector.
    internal void SetSize(int size)
    {
      // Shrinking removes indices size to Count-1, e.g. 5 elements to size 2 drops indices 2 to 4.
      // A negative size makes RemoveRange throw. Growing pads with nulls.
      if (size < Count)
      {
        RemoveRange(size, (Count - size));
      }
      else
      {
        while(size > Count)
        {
          Add(null);
        }
      }
    }

    //
    // Summary:
    //     Inserts an element into the JavaVector at the specified index.
    //
    // Parameters:
    //   obj:
    //     The object to insert.
    //
    //   index:
    //     The index at which  item should be inserted.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    internal virtual void InsertElementAt(Object obj, int index)
    {
      Insert(index, obj);
    }
    //
    // Summary:
    //     Adds an object to the end of the JavaVector.
    //
    // Parameters:
    //   obj:
    //     The object to be added to the end of the JavaVector. The value can be null.
    //
    // Exceptions:
    //   System.NotSupportedException:
    //     The JavaVector is read-only.-or- The JavaVector has a fixed size.
    internal virtual void AddElement(Object obj)
    {
      Add(obj);
    }
    //
    // Summary:
    //     Adds the elements of a collection to the end of the JavaVector.
    //
    // Parameters:
    //   c:
    //     The collection whose elements should be added to the end of the JavaVector.
    //     System.Collections.ICollection itself cannot be null, but it can contain elements
    //     that are null.
    //
    // Exceptions:
    //   System.NotSupportedException:
    //     The JavaVector is read-only.-or- The JavaVector has a fixed size.
    //
    //   System.ArgumentNullException:
    //     c is null.
    internal virtual void AddAll(System.Collections.ICollection c)
    {
      AddRange(c);
    }
    //
    // Summary:
    //     Inserts an element into the JavaVector at the specified index.
    //
    // Parameters:
    //   obj:
    //     The object to insert.
    //
    //   index:
    //     The index at which  item should be inserted.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    internal virtual void Add(int index, Object obj)
    {
      this.InsertElementAt(obj, index);
    }
    //
    // Summary:
    //     Replaces the element at the specified index.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to replace.
    //
    //   obj:
    //     The new element.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.
    internal virtual void Set(int index, Object obj)
    {
      this.SetElementAt(obj, index);
    }
    //
    // Summary:
    //     Sets the component at the specified index of this vector to be the specified
    //     object. The previous component at that position is discarded.
    //
    // Parameters:
    //   obj:
    //     The new element.
    //
    //   index:
    //     The index at which the specified object is to be stored.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater or equal to Count.
    internal virtual void SetElementAt(Object obj, int index)
    { 
      this[index] = obj;
    }
    //
    // Summary:
    //     Gets the last element in the JavaVector.
    //
    // Returns:
    //     The last element in the JavaVector.
    //
    // Exceptions:
    //   System.Exception:
    //     The JavaVector is empty.
    internal Object LastElement()
    {
      if (Count == 0)
      {
        throw new Exception();
      }
      return this[Count - 1];
    }
    //
    // Summary:
    //     Gets a value that indicates whether the JavaVector contains no elements.
    //
    // Returns:
    //     true if the JavaVector is empty; otherwise, false.
    internal bool IsEmpty()
    {
      return this.Count == 0;
    }
    //
    // Summary:
    //     Gets the element at the specified index.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to get.
    //
    // Returns:
    //     The element at the specified index.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    internal Object ElementAt(int index)
    {
      return this[index];
    }
    //
    // Summary:
    //     Gets the element at the specified index.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to get.
    //
    // Returns:
    //     The element at the specified index.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    internal Object Get(int index)
    {
      return this[index];
    }

    //
    // Summary:
    //     Removes the first occurrence of the specified object from the JavaVector.
    //
    // Parameters:
    //   obj:
    //     The object to remove from the JavaVector. The value can be null.
    //
    // Returns:
    //     true if the object was found and removed; otherwise, false.
    //
    // Exceptions:
    //   System.NotSupportedException:
    //     The JavaVector is read-only.-or- The JavaVector has a fixed size.
    internal virtual bool RemoveElement(Object obj)
    {
      int idx = IndexOf(obj);
      bool removed = (idx != -1);
      if (removed)
      {
        // Equality is Object.Equals, and only the first match is removed.
        RemoveAt(IndexOf(obj));
      }
      return removed;
    }

    //
    // Summary:
    //     Removes the element at the specified index of the JavaVector.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to remove.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    internal virtual void RemoveElementAt(int index)
    {
      RemoveAt(index);
    }
    //
    // Summary:
    //     Returns an enumeration over the elements of the JavaVector.
    //
    // Returns:
    //     A JavaEnumeration instance.
    public JavaEnumeration Elements()
    {
      return new JavaEnumeration(this);
    }

    //
    // Summary:
    //     Returns a string that represents the current object.
    //
    // Returns:
    //     A string that represents the current object.
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append('[');
      for (int i = 0; i < Count; i++)
      {
        if (i > 0)
        {
          sb.Append(", ");
        }
        // A null element contributes no text.
        sb.Append(this[i]);
      }
      sb.Append(']');
      return sb.ToString();
    }
    //
    // Summary:
    //     Creates a shallow copy of the JavaVector.
    //
    // Returns:
    //     A shallow copy of the JavaVector.
    public override object Clone()
    {
      // Builds a JavaVector, because ArrayList.Clone would return a plain ArrayList. The copy is
      // shallow, so elements are shared.
      return new JavaVector(this);
    }
  }


  // Summary:
  //     Implements a variable size Array that uses an Array of objects to store the 
  //     elements. A Vector has a capacity, which is the allocated length of the internal
  //     array. As elements are added to a Vector, its capacity grows automatically.
  //     This class models java.util.Vector
  public class JavaVector<T> : ArrayList
  {
    //
    // Summary:
    //     Initializes a new instance of the JavaVector class that is empty and has the
    //     default initial capacity.
    public JavaVector()
    {
    }
    //
    // Summary:
    //     Initializes a new instance of the JavaVector class that contains elements copied
    //     from the specified collection and has sufficient capacity to accommodate the
    //     number of elements copied.
    //
    // Parameters:
    //   c:
    //     The System.Collections.ICollection to copy elements from.
    //
    // Exceptions:
    //   System.ArgumentNullException:
    //     c is null.
    public JavaVector(ICollection c)
      : base(c)
    {
    }
    //
    // Summary:
    //     Initializes a new instance of the JavaVector class that is empty and has the
    //     specified initial capacity.
    //
    //
    // Parameters:
    //   capacity:
    //     The number of elements that the new list can initially store.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     capacity is less than zero.
    public JavaVector(int capacity)
      : base(capacity)
    {
    }


    //
    // Summary:
    //     Gets the number of elements actually contained in the JavaVector.
    //
    // Returns:
    //     The number of elements actually contained in the JavaVector.
    internal int Size()
    {
      return Count;
    }
    //
    // Summary:
    //     Sets the size of this vector. If the new size is greater than the current size,
    //     new null items are added to the end of the vector. If the new size is less than
    //     the current size, all components at index newSize and greater are discarded.
    //
    // Parameters:
    //   size:
    //     The new size of this vector.
    internal void SetSize(int size)
    {
      if (size < Count)
      {
        RemoveRange(size, (Count - size));
      }
      else
      {
        while (size > Count)
        {
          Add(null);
        }
      }
    }

    //
    // Summary:
    //     Inserts an element into the JavaVector at the specified index.
    //
    // Parameters:
    //   obj:
    //     The object to insert.
    //
    //   index:
    //     The index at which  item should be inserted.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    internal virtual void InsertElementAt(T obj, int index)
    {
      Insert(index, obj);
    }
    //
    // Summary:
    //     Adds an object to the end of the JavaVector.
    //
    // Parameters:
    //   obj:
    //     The object to be added to the end of the JavaVector. The value can be null.
    //
    // Exceptions:
    //   System.NotSupportedException:
    //     The JavaVector is read-only.-or- The JavaVector has a fixed size.
    internal virtual void AddElement(T obj)
    {
      Add(obj);
    }
    //
    // Summary:
    //     Adds the elements of a collection to the end of the JavaVector.
    //
    // Parameters:
    //   c:
    //     The collection whose elements should be added to the end of the JavaVector.
    //     System.Collections.ICollection itself cannot be null, but it can contain elements
    //     that are null.
    //
    // Exceptions:
    //   System.NotSupportedException:
    //     The JavaVector is read-only.-or- The JavaVector has a fixed size.
    //
    //   System.ArgumentNullException:
    //     c is null.
    internal virtual void AddAll(System.Collections.ICollection c)
    {
      AddRange(c);
    }
    //
    // Summary:
    //     Inserts an element into the JavaVector at the specified index.
    //
    // Parameters:
    //   obj:
    //     The object to insert.
    //
    //   index:
    //     The index at which  item should be inserted.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.
    //     -or- 
    //     index is greater than System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    internal virtual void Add(int index, T obj)
    {
      this.InsertElementAt(obj, index);
    }


    //
    // Summary:
    //     Sets the component at the specified index of this vector to be the specified
    //     object. The previous component at that position is discarded.
    //
    // Parameters:
    //   obj:
    //     The new element.
    //
    //   index:
    //     The index at which the specified object is to be stored.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater or equal to Count.
    internal virtual void SetElementAt(T obj, int index)
    {
      this[index] = obj;
    }
    //
    // Summary:
    //     Gets the last element in the JavaVector.
    //
    // Returns:
    //     The last element in the JavaVector.
    //
    // Exceptions:
    //   System.Exception:
    //     The JavaVector is empty.
    internal T LastElement()
    {
      if (Count == 0)
      {
        throw new Exception();
      }
      // Storage is an untyped ArrayList, and T is applied only by casts on read. An element of
      // another type, or a null padded in by SetSize when T is a value type, fails here and in Get
      // and ElementAt.
      return (T)this[Count - 1];
    }
    //
    // Summary:
    //     Gets a value that indicates whether the JavaVector contains no elements.
    //
    // Returns:
    //     true if the JavaVector is empty; otherwise, false.
    internal bool IsEmpty()
    {
      return Count == 0;
    }
    //
    // Summary:
    //     Gets the element at the specified index.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to get.
    //
    // Returns:
    //     The element at the specified index.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    internal T ElementAt(int index)
    {
      return (T)this[index];
    }
    //
    // Summary:
    //     Gets the element at the specified index.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to get.
    //
    // Returns:
    //     The element at the specified index.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    internal T Get(int index)
    {
      return (T)this[index];
    }

    //
    // Summary:
    //     Removes the first occurrence of the specified object from the JavaVector.
    //
    // Parameters:
    //   obj:
    //     The object to remove from the JavaVector. The value can be null.
    //
    // Returns:
    //     true if the object was found and removed; otherwise, false.
    //
    // Exceptions:
    //   System.NotSupportedException:
    //     The JavaVector is read-only.-or- The JavaVector has a fixed size.
    internal virtual bool RemoveElement(T obj)
    {
      int idx = IndexOf(obj);
      bool removed = (idx != -1);
      if (removed)
      {
        RemoveAt(IndexOf(obj));
      }
      return removed;
    }

    //
    // Summary:
    //     Removes the element at the specified index of the JavaVector.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to remove.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    internal virtual void RemoveElementAt(int index)
    {
      RemoveAt(index);
    }
    //
    // Summary:
    //     Returns an enumeration over the elements of the JavaVector.
    //
    // Returns:
    //     A JavaEnumeration instance.
    public JavaEnumeration Elements()
    {
      return new JavaEnumeration(this);
    }

    //
    // Summary:
    //     Returns a string that represents the current object.
    //
    // Returns:
    //     A string that represents the current object.
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append('[');
      for (int i = 0; i < Count; i++)
      {
        if (i > 0)
        {
          sb.Append(", ");
        }
        sb.Append(this[i]);
      }
      sb.Append(']');
      return sb.ToString();
    }
    //
    // Summary:
    //     Creates a shallow copy of the JavaVector.
    //
    // Returns:
    //     A shallow copy of the JavaVector.
    public override object Clone()
    {
      return new JavaVector<T>(this);
    }
    //
    // Summary:
    //     Removes the element at the specified index of the ArrayList.
    //
    // Parameters:
    //   index:
    //     The zero-based index of the element to remove.
    //
    // Returns:
    //     The removed element.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is equal to or greater than System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList
    //     has a fixed size.
    public T Remove(int index)
    {
      // Read before removal so the removed element can be returned, as in Java.
      T res = Get(index);
      this.RemoveElementAt(index);
      return res;
    }
  }

  class NoSuchElementException : Exception
  {
    internal NoSuchElementException()
      : base("No more elements.")
    {
    }
  }

  /// <summary>
  /// Walks the list by index while it is live, not over a copy. Elements added during enumeration
  /// are visited, and removals shift later elements past the index.
  /// </summary>
  public class JavaEnumeration
  {
    //
    // Summary:
    //     Returns the next element of the enumeration and advances past it.
    //
    // Returns:
    //     The next element of the enumeration.
    public virtual Object NextElement()
    {
      if (vector == null || index >= vector.Count)
      {
        throw new NoSuchElementException();
      }
      return vector[index++];
    }
    //
    // Summary:
    //     Returns whether the enumeration has more elements.
    //
    // Returns:
    //     true if there are elements left to enumerate; otherwise, false.
    public virtual bool HasMoreElements()
    {
      if (vector != null && index < vector.Count)
      {
        return true;
      }
      return false;
    }
    int index;
    ArrayList vector;
    //
    // Summary:
    //     Initializes a new instance of the JavaEnumeration class without elements.
    internal JavaEnumeration()
    {
      index = 0;
      vector = null;
    }
    //
    // Summary:
    //     Initializes the enumeration to iterate over the specified System.Collections.ArrayList.
    //
    // Parameters:
    //   v:
    //     System.Collections.ArrayList v to be enumerated.
    internal JavaEnumeration(ArrayList v)
    {
      index = 0;
      vector = v;
    }
  }

  /// <summary>
  /// Splits a string on single delimiter characters. With retDelims, every delimiter is returned as
  /// a one-character token.
  /// </summary>
  class JavaStringTokenizer : JavaEnumeration
  {
    int currentPosition;
    int newPosition;
    int maxPosition;
    string str;
    string delimiters;
    bool retDelims;
    bool delimsChanged;
    char maxDelimChar;

    /// <summary>
    /// Any character above the largest delimiter cannot be a delimiter, which lets the scans skip
    /// IndexOf. With " \t\n\r\f" the maximum is ' ', so letters are rejected at once.
    /// </summary>
    private void SetMaxDelimChar()
    {
      if (delimiters == null)
      {
        maxDelimChar = '\0';
      }
      else
      {
        char m = '\0';
        for (int i = 0; i < delimiters.Length; i++)
        {
          char c = delimiters[i];
          if (m < c)
          {
            m = c;
          }
        }
        maxDelimChar = m;
      }
    }

    internal JavaStringTokenizer(string str, string delim, bool returnDelims)
    {
      currentPosition = 0;
      // -1 means no position was cached by HasMoreTokens.
      newPosition = -1;
      delimsChanged = false;
      if (str == null)
      {
        str = "";
      }
      this.str = str;
      maxPosition = str.Length;
      delimiters = delim;
      retDelims = returnDelims;
      SetMaxDelimChar();
    }

    internal JavaStringTokenizer(string str, string delim)
      : this(str, delim, false)
    {
    }

    internal JavaStringTokenizer(string str)
      : this(str, " \t\n\r\f", false)
    {
    }

    private int SkipDelimiters(int startPos)
    {
      if (delimiters == null)
        throw new NullReferenceException();
      int position = startPos;
      // With retDelims, delimiters are tokens, so nothing is skipped.
      while (!retDelims && position < maxPosition)
      {
        char c = str[position];
        if ((c > maxDelimChar) || (delimiters.IndexOf(c) < 0))
        {
          break;
        }
        position++;
      }
      return position;
    }

    private int ScanToken(int startPos)
    {
      int position = startPos;
      while (position < maxPosition)
      {
        char c = str[position];
        if ((c <= maxDelimChar) && (delimiters.IndexOf(c) >= 0))
        {
          break;
        }
        position++;
      }
      // A scan that stopped at once sits on a delimiter, which becomes its own token. With ',' and
      // retDelims, "a,b" yields "a", ",", "b".
      if (retDelims && (startPos == position))
      {
        // position is below maxPosition here, because both callers scan only from a position below
        // it.
        char c = str[position];
        if ((c <= maxDelimChar) && (delimiters.IndexOf(c) >= 0))
          position++;
      }
      return position;
    }

    internal bool HasMoreTokens()
    {
      // Caches the skipped-to position so the next NextToken need not skip again.
      newPosition = SkipDelimiters(currentPosition);
      return (newPosition < maxPosition);
    }

    internal string NextToken()
    {
      // The cached position is reused only if the delimiters haven't changed since, because
      // skipping depends on the delimiter set.
      currentPosition = (newPosition >= 0 && !delimsChanged) ? newPosition : SkipDelimiters(currentPosition);

      delimsChanged = false;
      newPosition = -1;

      // Throws when no token remains.
      if (currentPosition >= maxPosition)
        throw new Exception();

      int start = currentPosition;
      currentPosition = ScanToken(currentPosition);
      return str.Substring(start, currentPosition - start);
    }

    internal string NextToken(string delim)
    {
      // The new delimiter set stays in force for later calls.
      delimiters = delim;

      delimsChanged = true;

      SetMaxDelimChar();
      return NextToken();
    }

    public override bool HasMoreElements()
    {
      return HasMoreTokens();
    }

    public override object NextElement()
    {
      return NextToken();
    }

    /// <summary>
    /// Counts from the current position with the current delimiters, without moving
    /// currentPosition. With retDelims, delimiters count as tokens.
    /// </summary>
    internal int CountTokens()
    {
      int count = 0;
      int currpos = currentPosition;
      while (currpos < maxPosition)
      {
        currpos = SkipDelimiters(currpos);
        if (currpos >= maxPosition)
        {
          break;
        }
        currpos = ScanToken(currpos);
        count++;
      }
      return count;
    }
  }


  class UnknownHostException : Exception
  {
    internal UnknownHostException()
      : base("Host unknown.")
    {
    }
  }

  class InetAddress
  {
    internal static System.Net.IPAddress GetByName(string hostName)
    {
      // A null or empty name resolves the local host.
      if (hostName == null || hostName.Length == 0)
      {
        hostName = System.Net.Dns.GetHostName();
      }
      return Resolve(hostName, false);
    }

    internal static System.Net.IPAddress GetByAddress(string hostAddress)
    {
      // hostAddress must be non-null. Empty text raises UnknownHostException.
      if (hostAddress.Length == 0)
      {
        throw new UnknownHostException();
      }
      return Resolve(hostAddress, false);
    }

    private static System.Net.IPAddress Resolve(string hostAddressOrName, bool useIPv6)
    {
      System.Net.IPAddress address;
      // Literal addresses are returned without a DNS lookup.
      if (System.Net.IPAddress.TryParse(hostAddressOrName, out address))
      {
        return address;
      }

      System.Net.IPHostEntry entry = System.Net.Dns.Resolve(hostAddressOrName);

      if (entry.AddressList.Length > 0)
      {
        foreach (System.Net.IPAddress entryAddress in entry.AddressList)
        {
          // Both callers pass false, so the first IPv4 address wins. Failing that, the first
          // address of any family is returned.
          if (entryAddress.AddressFamily == (useIPv6 ? System.Net.Sockets.AddressFamily.InterNetworkV6 :  System.Net.Sockets.AddressFamily.InterNetwork))
          {
            return entryAddress;
          }
        }

        return entry.AddressList[0];
      }
      else
        throw new UnknownHostException();

    }

    internal static System.Net.IPAddress GetLocalHost()
    {
      return GetByName("");
    }

    internal static byte[] GetAddressBytes(System.Net.IPAddress address)
    {
      byte[] bytes = new byte[4];

      uint ip = (uint)address.Address;
      for (int i = 0; i < 4; i++)
      {
        bytes[i] = (byte)ip;
        ip = ip >> 8;
      }
      return bytes;
    }

  }

  class LocalIPAddress
  {
    #region AIO
    private const uint SIO_ADDRESS_LIST_QUERY = 0x48000016;
    #endregion

    /// <summary>
    /// Lists local addresses of one family through a socket control query into a fixed 2048-byte
    /// buffer.
    /// </summary>
    internal static System.Collections.ArrayList GetIPAddresses(bool useIPv6)
    {
      IntPtr pAdapterAddresses = System.Runtime.InteropServices.Marshal.AllocHGlobal(2048);
      System.Collections.ArrayList ret = new System.Collections.ArrayList();

      System.Net.Sockets.Socket sock = null;

      if (useIPv6)
      {
        sock = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
      }
      else
      {
        sock = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
      }

      byte[] byOutValue = new byte[2048];
      System.Runtime.InteropServices.GCHandle hOutValue = System.Runtime.InteropServices.GCHandle.Alloc(byOutValue, System.Runtime.InteropServices.GCHandleType.Pinned);
      sock.IOControl(unchecked((int)SIO_ADDRESS_LIST_QUERY), new byte[0], byOutValue);

      System.Runtime.InteropServices.Marshal.Copy(byOutValue, 0, pAdapterAddresses, byOutValue.Length);

      // The buffer starts with the address count. The (pointer, length) pairs begin at
      // IntPtr.Size, each 2 * IntPtr.Size bytes apart: 8 on 32-bit, 16 on 64-bit.
      int nAdapters = System.Runtime.InteropServices.Marshal.ReadInt32(pAdapterAddresses, 0);

      for (int i = 0, nOffset = IntPtr.Size; i < nAdapters; i++, nOffset += IntPtr.Size * 2)
      {
        IntPtr pSockAddress = System.Runtime.InteropServices.Marshal.ReadIntPtr((IntPtr)(pAdapterAddresses.ToInt64() + nOffset));
        int iSockAddrLength = System.Runtime.InteropServices.Marshal.ReadInt32(pAdapterAddresses, nOffset + IntPtr.Size);

        if (useIPv6)
        {
          byte[] byIP = new byte[16];

          for (int j = 0; j < byIP.Length; j++)
          {
            // In the IPv6 socket address, the 16 address bytes follow family, port and flow info
            // (2+2+4 = 8), and the scope id follows them at 4+16+4 = 24.
            byIP[j] = System.Runtime.InteropServices.Marshal.ReadByte(pSockAddress, 8 + j);
          }

          System.Net.IPAddress ipAdr = new System.Net.IPAddress(byIP);
          ipAdr.ScopeId = System.Runtime.InteropServices.Marshal.ReadInt32(pSockAddress, 4 + 16 + 4);

          ret.Add(ipAdr);
        }
        else
        {
          byte[] byIP = new byte[4];

          for (int j = 0; j < byIP.Length; j++)
          {
            // In the IPv4 socket address, the 4 address bytes follow family and port (2+2 = 4).
            byIP[j] = System.Runtime.InteropServices.Marshal.ReadByte(pSockAddress, 4 + j);
          }

          System.Net.IPAddress ipAdr = new System.Net.IPAddress(byIP);
          ret.Add(ipAdr);
        }
      }

      hOutValue.Free();
      System.Runtime.InteropServices.Marshal.FreeHGlobal(pAdapterAddresses);

      return ret;
    }
  }


  class SimpleDateFormat
  {
    internal SimpleDateFormat()
      : this("")
    {
    }

    private string format = "";

    internal SimpleDateFormat(string format)
    {
      this.format = format;
    }

    /// <summary>
    /// Purely positional. The input must be exactly as long as the format. Each pattern letter
    /// takes the digit at the same index, and other characters are not checked. A non-digit under a
    /// letter makes Int32.Parse throw.
    /// </summary>
    public DateTime Parse(string date)
    {
      if (date.Length != format.Length)
        throw new Exception();

      int year = 0, month = 0, day = 0, hour = 0, min = 0, sec = 0, msec = 0;

      for (int i = 0; i < format.Length; i++)
      {
        switch (format[i])
        {
          case 'y': year = year * 10 + Int32.Parse("" + date[i]); break;
          case 'M': month = month * 10 + Int32.Parse("" + date[i]); break;
          case 'd': day = day * 10 + Int32.Parse("" + date[i]); break;
          case 'H': hour = hour * 10 + Int32.Parse("" + date[i]); break;
          case 'm': min = min * 10 + Int32.Parse("" + date[i]); break;
          case 's': sec = sec * 10 + Int32.Parse("" + date[i]); break;
          // Digits accumulate into the millisecond count, so "SSS" over "045" gives 45 ms, while a
          // single "S" over "4" gives 4 ms, not tenths.
          case 'S': msec = msec * 10 + Int32.Parse("" + date[i]); break;
        }
      }

      // Fields absent from the format stay 0, and DateTime rejects year, month or day 0. With
      // "HHmm" and "0745", hour 7 and minute 45 still throw here, so the format must contain y, M
      // and d.
      return new DateTime(year, month, day, hour, min, sec, msec);
    }

    public void ApplyPattern(string pattern)
    {
      this.format = pattern;
    }
    public string Format(DateTime date)
    {
      // 'S' maps to the .NET fraction specifier 'f'. The other letters used by Parse mean the same
      // in .NET custom formats. Separators such as ':' and '/' follow the current culture.
      return string.Format("{0:" + format.Replace('S', 'f') + "}", date);
    }
  }


  // Summary:
  //     Represents a collection of key/and value pairs that are organized based on the hash code of 
  //     the key. It models java.util.Hashtable
  //
  public class JavaHashtable : Hashtable
  {
    //
    // Summary:
    //     Initializes a new instance of the JavaHashtable class with the default initial capacity.
    public JavaHashtable() : base() { }
    //
    // Summary:
    //     Initializes a new instance of the JavaHashtable class.
    //
    // Parameters:
    //   capacity:
    //     The approximate number of elements that the new JavaHashtable can initially contain.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     capacity is less than zero.
    public JavaHashtable(int capacity) : base(capacity) { }


    //
    // Summary:
    //     Returns object value stored in the JavaHashtable.
    //
    // Parameters:
    //   key:
    //     key
    //
    // Returns:
    //     An object value. 
    public Object Get(Object key)
    {
      // The Hashtable indexer returns null for a missing key, so a missing key and a null value
      // look alike. A null key throws.
      return this[key];
    }

    //
    // Summary:
    //     Adds an element with the specified key and value to a JavaHashtable.
    //
    // Parameters:
    //   key:
    //     key	
    //   val:
    //     value
    //
    // Returns:
    //     The previous value stored under the key, or null.
    public Object Put(Object key, Object val)
    {
      // Adds or replaces. Returns null when the key was new.
      Object res = this[key];
      this[key] = val;
      return res;
    }
    //
    // Summary:
    //     Removes element with the specified key from a JavaHashtable
    //
    // Parameters:
    //   key:
    //     key	
    //
    // Returns:
    //     The removed value, or null.
    public Object Remove(Object key)
    {
      // Removing a missing key returns null and doesn't throw.
      Object res = this[key];
      base.Remove(key);
      return res;
    }
    //
    // Summary:
    //     Gets the number of key/value pairs contained in the JavaHashtable.
    //
    // Returns:
    //     The number of key/value pairs contained in the JavaHashtable.
    public int Size()
    {
      return this.Count;
    }
    //
    // Summary:
    //     Gets an System.Collections.ICollection containing the keys in the JavaHashtable.
    //
    // Returns:
    //     An System.Collections.ICollection containing the keys in the System.Collections.Hashtable.
    public ICollection BaseKeys()
    {
      return base.Keys;
    }

    //
    // Summary:
    //     Returns a JavaEnumeration over the keys
    //
    // Returns:
    //     A JavaEnumeration instance
    public JavaEnumeration Keys()
    {
      // Copies the keys, so the table may be changed while the enumeration is walked.
      JavaEnumeration enumer = new JavaEnumeration(new ArrayList(base.Keys));
      return enumer;
    }
    //
    // Summary:
    //     Returns JavaEnumeration containing values
    //
    // Returns:
    //     A JavaEnumeration instance
    public JavaEnumeration Elements()
    {
      // Copies the values, for the same reason as Keys.
      JavaEnumeration enumer = new JavaEnumeration(new ArrayList(this.Values));
      return enumer;
    }

    //
    // Summary:
    //     Creates a shallow copy of the JavaHashtable.
    //
    // Returns:
    //     A shallow copy of the JavaHashtable.
    public override object Clone()
    {
      // Builds a JavaHashtable so the type survives cloning. The copy is shallow, and Add cannot
      // meet duplicate keys here.
      JavaHashtable ht = new JavaHashtable();
      System.Collections.IDictionaryEnumerator i = this.GetEnumerator();
      while (i.MoveNext())
      {
        ht.Add(i.Key, i.Value);
      }
      return ht;
    }

  }

  // Summary:
  //     Represents a collection of key/and value pairs that are organized based on the hash code of 
  //     the key. It models java.util.Hashtable
  //
  public class JavaHashtable<Tk, Tv> : Hashtable
  {
    //
    // Summary:
    //     Returns object value stored in the JavaHashtable.
    //
    // Parameters:
    //   key:
    //     key
    //
    // Returns:
    //     An object value. 
    public Tv Get(Tk key)
    {
      // For a value-type Tv, a missing key yields null, and the cast throws. Check ContainsKey
      // first.
      return (Tv)this[key];
    }

    //
    // Summary:
    //     Adds an element with the specified key and value to a JavaHashtable.
    //
    // Parameters:
    //   key:
    //     key	
    //   val:
    //     value
    //
    // Returns:
    //     The previous value stored under the key, or the default value.
    public Tv Put(Tk key, Tv val)
    {
      object res = this[key];
      this[key] = val;
      // No cast when there was no previous value, so a first insertion returns default(Tv).
      return res != null ? (Tv)res : default(Tv);
    }
    //
    // Summary:
    //     Removes element with the specified key from a JavaHashtable
    //
    // Parameters:
    //   key:
    //     key	
    //
    // Returns:
    //     The removed value.
    public Tv Remove(Tk key)
    {
      // Casts like Get, so a missing key with a value-type Tv throws before anything is removed.
      Tv res = (Tv)this[key];
      base.Remove(key);
      return res;
    }
    //
    // Summary:
    //     Gets the number of key/value pairs contained in the JavaHashtable.
    //
    // Returns:
    //     The number of key/value pairs contained in the JavaHashtable.
    public int Size()
    {
      return this.Count;
    }
    //
    // Summary:
    //     Gets an System.Collections.ICollection containing the keys in the JavaHashtable.
    //
    // Returns:
    //     An System.Collections.ICollection containing the keys in the System.Collections.Hashtable.
    public ICollection BaseKeys()
    {
      return base.Keys;
    }

    //
    // Summary:
    //     Returns a JavaEnumeration over the keys
    //
    // Returns:
    //     A JavaEnumeration instance
    public JavaEnumeration Keys()
    {
      JavaEnumeration enumer = new JavaEnumeration(new ArrayList(base.Keys));
      return enumer;
    }
    //
    // Summary:
    //     Returns keys
    //
    // Returns:
    //     A collection of keys
    public System.Collections.Generic.ICollection<Tk> TKeys()
    {
      System.Collections.Generic.List<Tk> res = new System.Collections.Generic.List<Tk>();
      foreach (Object o in base.Keys)
      {
        // The base table accepts any key type, and a key that isn't Tk throws InvalidCastException
        // here.
        res.Add((Tk)o);
      }
      return res;
    }
    //
    // Summary:
    //     Returns values
    //
    // Returns:
    //     A collection of values
    public System.Collections.Generic.ICollection<Tv> TValues()
    {
      System.Collections.Generic.List<Tv> res = new System.Collections.Generic.List<Tv>();
      foreach (Object o in this.Values)
      {
        res.Add((Tv)o);
      }
      return res;
    }
  }

  // summary:
  //     Implements a variable size Array that uses an Array of objects to store the 
  //     elements. As elements are added, its capacity grows automatically.
  //     This class models java.util.ArrayList
  class JavaArrayList : ArrayList
  {
    //
    // Summary:
    //     Initializes a new instance of the JavaArrayList class that is empty and has the
    //     default initial capacity.
    public JavaArrayList()
    {
    }
    //
    // Summary:
    //     Initializes a new instance of the JavaArrayList class that is empty and has the
    //     specified initial capacity.
    //
    //
    // Parameters:
    //   capacity:
    //     The number of elements that the new list can initially store.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     capacity is less than zero.
    public JavaArrayList(int capacity)
      : base(capacity)
    {
    }

    //
    // Summary:
    //     Gets the number of elements actually contained in the JavaArrayList.
    //
    // Returns:
    //     The number of elements actually contained in the JavaArrayList.
    public int Size()
    {
      return Count;
    }

    //
    // Summary:
    //     Gets the element at the specified index.
    //
    // Parameters:
    //   i:
    //     The zero-based index of the element to get.
    //
    // Returns:
    //     The element at the specified index.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than or equal to System.Collections.ArrayList.Count.
    public object Get(int i)
    {
      return this[i];
    }

    //
    // Summary:
    //     Inserts an element into the JavaArrayList at the specified index.
    //
    // Parameters:
    //   obj:
    //     The object to insert.
    //
    //   index:
    //     The index at which  item should be inserted.
    //
    // Exceptions:
    //   System.ArgumentOutOfRangeException:
    //     index is less than zero.-or- index is greater than System.Collections.ArrayList.Count.
    //
    //   System.NotSupportedException:
    //     The System.Collections.ArrayList is read-only.-or- The System.Collections.ArrayList has a fixed size.
    //
    public void Add(int index, Object obj)
    {
      Insert(index, obj);
    }

    //
    // Summary:
    //     Sorts JavaArrayList using insertion algorithm
    //
    // Parameters:
    //   comparer:
    //     comparer of System.Collections.IComparer type. 
    //
    public void InsertionSort(IComparer comparer)
    {
      // Returns before the comparer check, so a null comparer is accepted on an empty list.
      if (Count <= 0)
        return;

      if (comparer == null)
        throw new ArgumentNullException("comparer");

      int cnt = this.Count;
      for (int i = 1; i < cnt; i++)
      {
        object item = this[i];
        int j;
        // Only strictly greater items move, which keeps equal items in their original order. For
        // example, [3, 1, 2] becomes [1, 2, 3] in n-1 passes.
        for (j = i - 1; j >= 0 && comparer.Compare(this[j], item) > 0; j--)
        {
          this[j + 1] = this[j];
        }
        this[j + 1] = item;
      }
    }
  }

  // summary:
  //     Typed form of JavaArrayList; foreach walks it through JavaArrayListEnum.
  public class JavaArrayList<T> : System.Collections.Generic.List<T>
  {
    public int Size()
    {
      return Count;
    }

    public new JavaArrayListEnum<T> GetEnumerator()
    {
      return new JavaArrayListEnum<T>(this);
    }
  }

  // summary:
  //     String and byte conversions in the manner of Java: platform bytes are ISO-8859-1 (one
  //     byte a character), integers are written big-endian.
  internal class Converter
  {
    internal static Encoding GetDefaultEncoding()
    {
      return Encoding.UTF8;
    }

    internal static byte[] GetPlatformBytes(String str)
    {
      return Encoding.GetEncoding("ISO-8859-1").GetBytes(str);
    }

    internal static String GetPlatformString(byte[] bytes)
    {
      return GetPlatformString(bytes, 0, bytes.Length);
    }

    internal static String GetPlatformString(byte[] bytes, int offset, int length)
    {
      return GetString(bytes, offset, length, "ISO-8859-1");
    }

    internal static byte[] GetBytes(String str, String encoding)
    {
      return Encoding.GetEncoding(encoding).GetBytes(str);
    }

    internal static String GetString(byte[] bytes, int offset, int length, String encoding)
    {
      return Encoding.GetEncoding(encoding).GetString(bytes, offset, length);
    }

    internal static byte[] GetBytes(int value)
    {
      return IntToBytes(value, 4);
    }

    internal static byte[] IntToBytes(int value, int length)
    {
      return LongToBytes(value, length);
    }

    internal static byte[] LongToBytes(long value, int length)
    {
      byte[] bytes = new byte[length];
      for (int i = length - 1; i >= 0; i--)
      {
        bytes[i] = (byte)value;
        value >>= 8;
      }
      return bytes;
    }

    internal static byte[] GetNormalizedCopy(byte[] bytes, int offset, int length)
    {
      byte[] copy = new byte[length];
      JavaSystem.Arraycopy(bytes, offset, copy, 0, length);
      return copy;
    }

    // File names from the file system may come decomposed; they are compared composed.
    internal static String GetNormalizedString(String str)
    {
      return str.Normalize();
    }

    internal static String GetSubstring(String str, int start)
    {
      return str.Substring(start);
    }
  }
}
