/*
 * Wraps a path string in a FileInfo and answers file-system questions about it. A path that is
 * empty, or that FileInfo rejects, becomes an entry with no FileInfo. The query methods check for
 * that missing FileInfo and return an empty string, false or the raw path instead of throwing. The
 * methods that act on disk (delete, size, move, create, list) catch every exception and report
 * false, 0 or null. GetFullPath is the only method that throws on purpose, using an exception
 * prepared in the constructor; directory and file tests use Directory and File static calls on the
 * full path, so one instance can stand for either kind of entry.
 */
using System;
using System.IO;
using System.Collections;

namespace FormulaEngine
{
    ///<summary>
    ///<c>FileEntry2</c> is a wrapper for System.IO.FileInfo
    ///</summary>
    internal class FileEntry2
    {
        /// <summary>
        /// Null when the path was empty or FileInfo refused it; every method below either checks
        /// for this or relies on catching the exception that follows from it.
        /// </summary>
        private FileInfo fileInfo;
        /// <summary>
        /// The path exactly as given, kept so GetDisplayPath can still show a name that FileInfo
        /// would not accept.
        /// </summary>
        private string path;
        /// <summary>
        /// Built on every construction, valid path or not, and thrown only by GetFullPath when
        /// there is no FileInfo.
        /// </summary>
        private FileNotFoundException exc = null;


        internal FileEntry2(string path)
        {
            this.path = path;
            

            // An empty path never reaches FileInfo, whose constructor rejects an empty string with
            // an exception.
            if (path.Equals(""))
            {
                fileInfo = null;
            } else {
                // Invalid characters, overlong paths and similar input make the FileInfo
                // constructor throw; any such failure leaves the entry without a FileInfo instead
                // of propagating.
                try
                {
                    fileInfo = new FileInfo(path);
                }
                catch (Exception)
                {
                    fileInfo = null;
                }
            }

            exc = new FileNotFoundException("File " + path + " not found."); 
        }


        internal FileEntry2(string path, string name) : this(makePath(path,name))
        {
            
        }


        private static string makePath(string path, string name)
        {
            String p;

            // The result stays empty only when both parts are empty, so the constructor treats it
            // as invalid; if just one part is empty, Path.Combine returns the other, so ("",
            // "a.txt") gives "a.txt".
            if (path.Equals("") && name.Equals(""))
            {
                p = "";
            } else {
                p = System.IO.Path.Combine(path,name);
            }

            return p;
        }


        internal string GetDirectoryPath()
        {
            string s =   (fileInfo == null ) ? "" : fileInfo.DirectoryName;
                return s;  
        }

        internal String GetFileName()
        {
            String s;

            if (fileInfo == null)
            {
                s = "";
            } else {
                s = fileInfo.Name;
            }
            return s;
        }

        //
        // Check if file or directory exists
        //
        internal bool ExistsOnDisk()
        {
            bool result;

            if (fileInfo == null)
            {
                result = false;
            } else {
               // FileInfo.Exists is false for a directory, so the directory check is added to make
               // this true for both files and directories.
               result = fileInfo.Exists || IsDirectory(); 
            }

            return result;
        }

        
        internal bool DeleteEntry()
        {
            
            try
            {
                // Directory.Delete without the recursive flag throws for a non-empty directory, so
                // that case returns false. A missing FileInfo also ends up in the catch and
                // returns false.
                if (IsDirectory())
                {
                    Directory.Delete(fileInfo.FullName);
                } else {
                    fileInfo.Delete();
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }


        internal long FileSize()
        {
            try
            {
                // Length throws for a missing file or a directory; those cases and a missing
                // FileInfo all report 0.
                return fileInfo.Length;
            }
            catch(Exception)
            {
                return 0;
            }
        }


        internal long GetLastWriteUnixMillis()
        {
            // There is no null check here, so the entry must have a valid path. LastWriteTime is
            // local time, and ToUnixMillis converts it to UTC milliseconds.
            long modified = UnixTime2.ToUnixMillis(fileInfo.LastWriteTime.Ticks);

            return modified;
        }


        public static string DirectorySeparatorString()
        {
            String s= "" + Path.DirectorySeparatorChar;
            return s;
        }


        internal bool MoveTo(FileEntry2 f)
        {
            bool threw;
            try 
            {
                // If the target's path is invalid, its GetFullPath throws into the catch, so the
                // result is true only when the move actually completed.
                fileInfo.MoveTo(f.GetFullPath());
                threw = true;
            }
            catch(Exception)
            {
                threw = false;
            }
            return threw;
        }


        /// <summary>
        /// Returns the full path of this file; throws
        /// FileNotFoundException if the file name is invalid.
        /// </summary>
        /// <returns></returns>
        internal string GetFullPath()
        {
            string s;
            if (fileInfo == null)
            {
                throw exc;
            }  else {
                s = fileInfo.FullName;
            }
            return s;
        }


        /// <summary>
        /// The full path of this file.
        /// If given file name is invalid this method will return this
        /// invalid name.
        /// </summary>
        /// <returns>String with file name</returns>
        internal string GetDisplayPath()
        {
            string s;
            if (fileInfo == null)
            {
                s = path;
            } else {
                s = fileInfo.FullName;
            }

            return s;
        }


        /// <summary>
        /// Tests whether the file denoted by this abstract pathname
        /// is a directory.
        /// </summary>
        /// <returns></returns>
        internal bool IsDirectory()
        {
            bool result;

            if (fileInfo == null)
            {
                result = false;
            } else {
                // A regular file at the full path gives false here, because only directories
                // count.
                result = Directory.Exists(fileInfo.FullName);
            }

            return result;
        }


        /// <summary>
        /// Tests whether the file denoted by this abstract pathname
        /// is a normal file. A file is normal if it is not a directory
        /// </summary>
        /// <returns></returns>
        internal bool IsFile()
        {
            bool result;

            if (fileInfo == null)
            {
                result = false;
            } else {
                // File.Exists is false for a directory, which makes this the opposite test to
                // IsDirectory for entries that exist.
                result = File.Exists(fileInfo.FullName);
            }

            return result;
        }


        /// <summary>
        /// Creates a directory named by this pathname.
        /// </summary>
        /// <returns>true if and only if the directory is created; 
        /// false otherwise</returns>
        internal bool CreateDirectory()
        {
            try 
            {
                // Any failure, including a missing FileInfo, returns false instead of throwing.
                Directory.CreateDirectory(Path.GetFullPath(fileInfo.FullName));
                return true;
            }
            catch(Exception) 
            {
                return false;
            }
        }


        /// <summary>
        /// Return a string array of filenames
        /// </summary>
        /// <returns>New array with file names from given dir
        /// or null if dir not supplied or does not exist</returns>
        internal string[] ListEntryNames()
        {
            string[] dirs;

            try
            {
                dirs = Directory.GetFileSystemEntries(fileInfo.FullName);
                string[] justNames = new string[dirs.Length];
                
                for (int i = 0; i < justNames.Length; i++)
                {
                    justNames[i] = TextHelper.NullToEmpty(dirs[i]);

                    // Both separators are stripped in turn, so names come out bare whichever style
                    // the listing used. For "C:\data\a.txt" the '/' search returns -1, so
                    // Substring(0) keeps everything, and the '\' search then leaves "a.txt".
                    int fw = justNames[i].LastIndexOf('/');
                    justNames[i] = justNames[i].Substring(fw + 1);

                    int bw = justNames[i].LastIndexOf('\\');
                    justNames[i] = justNames[i].Substring(bw + 1);
                }

                return justNames;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Lists this directory like ListEntryNames but keeps only the names the filter accepts,
        /// passing it this entry and the bare name. It returns null on any failure and an empty
        /// array when nothing passes.
        /// </summary>
        internal string[] ListFilteredNames(FileFilter2 iff)
        {
            string[] names;

            try
            {
                names = Directory.GetFileSystemEntries(fileInfo.FullName);

                // Matches go into an ArrayList because the final count is known only after the
                // filter has seen every entry; they are then copied into a string array in the
                // same order.
                System.Collections.ArrayList vector = 
                    new ArrayList();

                for (int i = 0; i < names.Length; i++)
                {
                    string name = TextHelper.NullToEmpty(names[i]);

                    int fw = name.LastIndexOf('/');
                    name = name.Substring(fw + 1);

                    int bw = name.LastIndexOf('\\');
                    name = name.Substring(bw + 1);

                    if (iff.Accept(this, name))
                    {
                        vector.Add(name);
                    }
                }

                string[] names_final = new string[vector.Count];

                for (int i = 0; i < names_final.Length; i++)
                {
                    names_final[i] = (string) vector[i];
                }

                return names_final;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static char DirectorySeparatorChar()
        {
            char c = Path.DirectorySeparatorChar;
            return c;
        }


        /// <summary>
        /// Opens a FileStream straight from a path string with the caller's mode, access and
        /// sharing. Exceptions from FileStream pass through unchanged, and the caller owns the
        /// stream and must dispose it.
        /// </summary>
        internal static Stream OpenStream(
                            String path, 
                            FileMode fm, 
                            FileAccess fa, 
                            FileShare fs
                            )
        {
            Stream fs2 = new FileStream(path,fm,fa,fs); 
            return fs2;
        }
    }
}
