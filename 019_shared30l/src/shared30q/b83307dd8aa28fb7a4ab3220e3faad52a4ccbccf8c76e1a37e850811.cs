/*
 * Wraps a path in a FileInfo for file and directory tasks: existence, creation, size, write times,
 * write tests, copying, deleting and listing subdirectories and files. The path as given is kept
 * in pathInfo.f. The field file stays null when the path is empty or FileInfo rejects it. Exists,
 * IsDirectory, IsRooted and GetAbsolutePath check for that null, while GetRequiredFullName throws
 * the prepared FileNotFoundException instead. Write times pass through DateUtil as milliseconds
 * since 1970. ExtArrayList extends ArrayList with virtual add, insert and remove hooks and a few
 * size and access helpers.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace shared30q
{
    /// <summary>
    /// 提供了一些基本的文件操作功能：读出、复制、删除
    /// </summary>
    internal class FileEntry
    {
        /// <summary>
        /// Null when the path was empty or FileInfo's constructor threw; otherwise it may name a
        /// file, a directory or a path that does not exist yet.
        /// </summary>
        private FileInfo file;

        static String GetDefaultPath()
        {
            String rt = null;
            // The location of the running assembly, which is the path CreateDefault uses.
            rt = System.Reflection.Assembly.GetExecutingAssembly().Location;
            return rt;
        }

        internal static FileEntry FromDirectory(String path)
        {
            FileEntry rt = null;
            String fullpath = String.Empty;
            if (String.IsNullOrEmpty(path))
                fullpath = GetDefaultPath();
            else
                fullpath = Path.Combine(path, System.Reflection.Assembly.GetExecutingAssembly().Location);

            rt = new FileEntry(fullpath);
            return rt;
        }

        /// <summary>
        /// Built once per entry with the path in its message, and thrown by GetRequiredFullName
        /// when file is null.
        /// </summary>
        private FileNotFoundException notFound = null;
        internal FileEntry(string path)
        {
            this.pathInfo.f = path;
            if (path == "")
                file = null;
            else
            {
                // Any exception from FileInfo, such as one for invalid path characters, leaves
                // file null instead of failing construction.
                try
                {
                    file = new FileInfo(path);
                }
                catch (Exception)
                {
                    file = null;
                }
            }

            this.notFound = new FileNotFoundException("File " + path + " not found.");
        }
        internal FileEntry(string directory, string name) : this(CombinePath(directory, name))
        {
        }
        private static string CombinePath(string directory, string name)
        {
            string fullname = "";
            // Two empty parts give an empty path, which the main constructor turns into a null
            // file.
            if (directory == "" && name == "")
                fullname = "";
            else
                fullname = Path.Combine(directory, name);
            return fullname;
        }
        internal string GetDirectoryName()
        {
            // Empty when there is no FileInfo.
            string path = file == null ? "" : file.DirectoryName;
            return path;
        }
        internal string GetExtension()
        {
            string path;
            if (file == null)
                path = "";
            else
                path = file.Extension;

            return path;
        }

        /// <summary>
        /// Carries the path string exactly as it was passed to the constructor.
        /// </summary>
        private kM.dq pathInfo;

        /// <summary>
        /// 得到文件路径
        /// </summary>
        /// <returns>string</returns>
        internal string GetPath()
        {
            string path = this.pathInfo.f;
            return path;
        }


        /// <summary>
        /// 得到文件名
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            string rt = file.Name;
            return rt;
        }

        /// <summary>
        /// 判断源文件或目录是否存在
        /// </summary>
        /// <returns>bool</returns>
        internal bool Exists()
        {
            bool exits;
            if (file == null)
                return false;
            // FileInfo.Exists is false for directories, so IsDirectory is checked as well; either
            // one makes this true.
            exits = file.Exists == true || IsDirectory() ? true : false;
            return exits;
        }

        /// <summary>
        /// 在指定的文件路径创建一个文件或目录
        /// </summary>
        /// <returns>bool</returns>
        internal bool Create()
        {
            // An existing directory is created again, which Directory.CreateDirectory allows, and
            // any other path is created as a file, overwriting an existing one. Any exception,
            // including one caused by a null file, returns false.
            try
            {
                //如果是目录
                if (IsDirectory())
                {
                    //创建路径
                    System.IO.Directory.CreateDirectory(file.FullName);
                }
                else
                {
                    //创建空文件
                    file.Create();
                }

                //返回成功
                return true;
            }
            catch
            {
                //返回失败
                return false;
            }
        }

        /// <summary>
        /// 得到文件大小(long)
        /// </summary>
        internal long Size
        {
            get
            {
                long length;
                try
                {
                    // Zero for a missing file, for a directory (where FileInfo.Exists is false)
                    // and on any exception.
                    length = file.Exists == true ? file.Length : 0L;
                }
                catch
                {
                    length = 0;
                }
                return length;
            }
        }

        internal long GetLastWriteTime()
        {
            long rt;
            // LastWriteTime is local time; DateUtil turns its ticks into milliseconds since 1970
            // UTC.
            rt = DateUtil.ToEpochMillis(file.LastWriteTime.Ticks);
            return rt;
        }

        /// <summary>
        /// 设置修改时间
        /// </summary>
        /// <param name="millis">millis</param>
        /// <returns>bool</returns>
        internal bool SetLastWriteTime(long millis)
        {
            bool f;
            try
            {
                // The millis are turned back into local ticks first. Directories go through
                // Directory.SetLastWriteTime, files through FileInfo. Only IOException gives
                // false; other exceptions reach the caller.
                if (IsDirectory())
                    System.IO.Directory.SetLastWriteTime(file.FullName, new DateTime(DateUtil.FromEpochMillis(millis)));
                else
                    file.LastWriteTime = new DateTime(DateUtil.FromEpochMillis(millis));
                f = true;
            }
            catch (IOException)
            {
                f = false;
            }
            return f;
        }

        internal static FileEntry CreateDefault(string path, string name)
        {
            FileEntry f = null;

            f = new FileEntry(GetDefaultPath());
            return f;
        }

        internal static FileEntry CreateDefault()
        {
            FileEntry f = null;
            f = new FileEntry(GetDefaultPath());
            return f;
        }

        /// <summary>
        /// Returns the directory separator as a string.
        /// </summary>
        public static String SeparatorString
        {
            get
            {
                return "" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 测试文件是否可读写
        /// </summary>
        /// <returns>bool</returns>
        internal bool CanWrite()
        {
            bool rt;

            // A missing file counts as not writable, without any attempt to open it.
            if (file.Exists == false)
            {
                return false;
            }

            try
            {
                // Opening for read and write and closing at once tests access without changing the
                // file.
                FileStream iotest = new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite);
                iotest.Close();
                rt = true;
            }
            catch (IOException e)
            {
                // After an IOException the file is checked again. If it is still present it could
                // not be opened, as when locked, so the result is false; if it is gone, the
                // exception is thrown on.
                file.Refresh();
                if (file.Exists)
                {
                    rt = false;
                }
                else
                    throw e;
            }
            catch (UnauthorizedAccessException)
            {
                rt = false;
            }

            return rt;
        }

        /// <summary>
        /// 复制文件到目标
        /// </summary>
        /// <param name="target"></param>
        /// <returns>bool</returns>
        internal bool CopyTo(FileEntry target)
        {
            bool a;
            try
            {
                // FileInfo.CopyTo does not overwrite, so an existing target throws. That case, a
                // target without a FileInfo, and any other exception all give false.
                file.CopyTo(target.GetRequiredFullName());
            }
            catch (Exception) //如果要复制的目的文件已经存在，则会引起异常
            {
                return false;
            }
            a = true;
            return a;
        }

        internal string GetRequiredFullName()
        {
            string f;
            if (file == null)
                throw notFound;
            f = file.FullName;
            return f;
        }

        internal FileEntry Duplicate()
        {
            // A new entry for the full path, so its pathInfo.f holds the absolute form rather than
            // the original string.
            FileEntry f = new FileEntry(GetRequiredFullName());
            return f;
        }

        /// <summary>
        /// 传回文件的绝对路径
        /// </summary>
        /// <returns></returns>
        internal string GetAbsolutePath()
        {
            string f;

            // Falls back to the path as given when there is no FileInfo.
            if (file != null)
                f = file.FullName;
            else
                f = this.pathInfo.f;
            return f;
        }

        /// <summary>
        /// 是否是已存在的目录
        /// </summary>
        /// <returns></returns>
        internal bool IsDirectory()
        {
            bool rt;
            // True only for a directory that exists now; a path that does not exist is never
            // reported as a directory.
            if (file == null)
                rt = false;
            else
                rt = Directory.Exists(file.FullName);
            return rt;
        }

        /// <summary>
        /// 是否是目录
        /// </summary>
        /// <returns></returns>
        internal bool IsEmptyName()
        {
            bool rt;
            // FileInfo.Name is empty when the path ends in a separator, as with a path of the form
            // dir/.
            if (file == null)
                rt = false;
            else
                rt = String.IsNullOrEmpty(file.Name);
            return rt;
        }

        /// <summary>
        /// 是否是根路径
        /// </summary>
        /// <returns></returns>
        internal bool IsRooted()
        {
            bool rt;
            // Judged on the original path string, not on FileInfo's full path.
            if (file == null)
                rt = false;
            else
                rt = Path.IsPathRooted(this.pathInfo.f);
            return rt;
        }

        /// <summary>
        /// 删除指定的文件夹
        /// </summary>
        /// <returns>bool</returns>
        internal bool Delete()
        {
            try
            {
                // Directory.Delete without the recursive flag removes only an empty directory. A
                // non-empty one, a file path or a null file gives false.
                Directory.Delete(Path.GetFullPath(file.FullName));
            }
            catch (Exception) //如果删除文件时异常
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取指定目录的下的一级所有文件夹名数组
        /// </summary>
        /// <returns>返回所有一级子目录</returns>
        internal String[] GetSubDirectories()
        {
            String[] rt = null;
            String[] strDirs = null;

            try
            {
                strDirs = Directory.GetDirectories(file.FullName);
                rt = new String[strDirs.Length];
                for (int i = 0; i < rt.Length; i++)
                {
                    rt[i] = strDirs[i];
                    // remove the part that is before the directory name

                    int index = rt[i].LastIndexOf('/');
                    // Text up to the last '/' and then up to the last '\' is cut off, so
                    // C:\data\logs and /data/logs both become logs. Any exception, such as one for
                    // a missing directory, returns null.
                    rt[i] = rt[i].Substring(index + 1);

                    index = rt[i].LastIndexOf('\\');
                    rt[i] = rt[i].Substring(index + 1);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return rt;
        }

        /// <summary>
        /// 获取指定目录的下的一级所有文件名
        /// </summary>
        /// <param name="filter">文件名过滤器</param>
        /// <returns>返回通过过滤的文件名</returns>
        internal String[] GetFiles(nk filter)
        {
            Array rt = null;
            String[] strDirs = null;
            String[] _filterlist = null;
            ArrayList list = new ArrayList();

            try
            {
                strDirs = Directory.GetFiles(file.FullName);
                for (int i = 0; i < strDirs.Length; i++)
                {
                    String tname = strDirs[i];

                    //过滤字符串
                    int index = tname.LastIndexOf('/');
                    tname = tname.Substring(index + 1);
                    index = tname.LastIndexOf('\\');
                    tname = tname.Substring(index + 1);

                    // The filter's RR call receives this entry and the bare file name. Only names
                    // it accepts are kept, in the order Directory.GetFiles returned them.
                    if (filter.RR(this, tname))
                        list.Add(tname);
                }

                // Copied out of the ArrayList into a typed array; no match gives an empty array,
                // while any exception gives null.
                _filterlist = new String[list.Count];
                for (int i = 0; i < _filterlist.Length; i++)
                {
                    _filterlist[i] = (String)list[i];
                }

                rt = _filterlist;
            }
            catch (Exception)
            {
                return null;
            }
            return rt as String[];
        }


        internal static char Separator
        {
            get
            {
                char rt = Path.DirectorySeparatorChar;
                return rt;
            }
        }

        /// <summary>
        /// Opens a FileStream with the given options; the caller is responsible for disposing it.
        /// </summary>
        internal static Stream OpenStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
        {
            Stream rt = new FileStream(path, mode, access, share);
            return rt;
        }
    }

    ///<summary>
    /// 延伸ArrayList类的功能
    ///</summary>
    internal class ExtArrayList : ArrayList
    {
        #region 需要被子类复写的方法
        /// <summary>
        /// Removes the first equal item through RemoveItemAt, so an override of that method sees
        /// the removal. Returns false and removes nothing when the item is absent.
        /// </summary>
        internal virtual bool RemoveItem(object item)
        {
            int c = base.IndexOf(item);
            bool rt = (c != -1);
            if (rt)
                this.RemoveItemAt(this.IndexOf(item));
            return rt;
        }

        internal virtual void RemoveItemAt(int index)
        {
            RemoveAt(index);
        }

        internal virtual void AddItem(object item)
        {
            base.Add(item);
        }

        internal virtual void AddItems(ICollection items)
        {
            base.AddRange(items);
        }

        /// <summary>
        /// InsertItem and InsertItemAt both end in base.Insert, routed through DoInsert and
        /// DoInsertAt, which take the item first and the index second.
        /// </summary>
        internal virtual void InsertItem(int index, object item)
        {
            this.DoInsert(item, index);
        }

        internal virtual void InsertItemAt(int index, object item)
        {
            this.DoInsertAt(item, index);
        }

        internal virtual void DoInsertAt(object item, int index)
        {
            base.Insert(index, item);
        }

        internal virtual void DoInsert(object item, int index)
        {
            base.Insert(index, item);
        }
        #endregion

        #region 方法
        public ExtArrayList(){}

    public ExtArrayList(ICollection items) : base(items)
        {}

    public ExtArrayList(int capacity) : base(capacity)
        {}

    /// <summary>
    /// Throws a plain Exception when the list is empty.
    /// </summary>
    internal object Last()
        {
            object rt;
            if (base.Count == 0)
                throw new Exception();
            rt = this[base.Count - 1];
            return rt;
        }

        internal bool IsEmpty()
        {
            bool rt = (base.Count == 0);
            return rt;
        }

        internal object ItemAt(int index)
        {
            object rt = this[index];
            return rt;
        }

        internal object GetItem(int index)
        {
            object rt = this[index];
            return rt;
        }

        internal int Size()
        {
            int rt = base.Count;
            return rt;
        }

        /// <summary>
        /// Truncates the list or pads it with nulls to the new count: with 3 items, SetSize(5) adds
        /// two nulls and SetSize(1) removes the last two.
        /// </summary>
        internal void SetSize(int size)
        {
            if (size < base.Count)
                base.RemoveRange(size, base.Count - size);
            else
                while (size > base.Count)
                    base.Add(null);
        }

        public TqW CreateWrapper()
        {
            TqW tw = new TqW(this);
            return tw;
        }

        /// <summary>
        /// Formats the list as [a, null, b], writing null for null items.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            for (int i = 0; i < base.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(this[i] == null ? "null" : this[i].ToString());
            }
            sb.Append(']');
            string rt = sb.ToString();

            return rt;
        }


        /// <summary>
        /// Returns an ExtArrayList holding the same item references in the same order.
        /// </summary>
        public override Object Clone()
        {
            ExtArrayList dais = new ExtArrayList(this);
            return dais;
        }
        #endregion

        internal sealed class Slots
        {
            internal OD First;
            internal OD Second;
            internal OD Third;
            internal OD Fourth;
            internal Slots(){}
        }
    }
}
