/*
 * Wraps a path in a FileInfo that may be null and exposes file and directory operations that
 * mostly turn failures into false, 0, an empty string or null rather than exceptions. The raw path
 * is kept in settings so that Path can still report it when no FileInfo was built. A
 * FileNotFoundException naming the path is prepared for FullName to throw in that case. Several
 * members count an existing directory at the full path as present, through IsHidden.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
    internal sealed class SafeFile
    {
        private FileInfo file;
        private FileNotFoundException notFoundError = null;
        private MelmeTro.As2connectorOps.AppLock.AppLockSettings settings = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();

        internal SafeFile(string path)
        {
            this.settings.FilePath = path;
            if (ConnectorBase.AreEqual<string, string>(path, "", 480, 'Ǚ'))
            {
                this.file = null;
            }
            else
            {
                try
                {
                    // FileInfo throws on a malformed path. The exception is swallowed and file is
                    // left null, so the problem surfaces only later, for instance as the exception
                    // FullName throws.
                    this.file = new FileInfo(path);
                }
                catch (Exception)
                {
                    this.file = null;
                }
            }
            // Built for every instance, even when file is set, though only FullName throws it.
            this.notFoundError = new FileNotFoundException(MatchReader.JoinOrReplace<string, string, string>("File ", path, " not found.", 322, 258));
        }

        internal SafeFile(string directory, string name) : this(SafeFile.CombinePaths(directory, name))
        {
        }

        /// <summary>
        /// Yields an empty string only when both parts match the empty string, which the primary
        /// constructor then treats as no file. Otherwise Path.Combine joins them, so a rooted name
        /// replaces the directory.
        /// </summary>
        private static string CombinePaths(string directory, string name)
        {
            string result;
            if (!ConnectorBase.AreEqual<string, string>(directory, "", 619, 'ɒ') || !ConnectorBase.AreEqual<string, string>(name, "", 619, 'ɒ'))
            {
                result = System.IO.Path.Combine(directory, name);
            }
            else
            {
                result = "";
            }
            return result;
        }

        internal string GetDirectoryName()
        {
            return (this.file != null) ? MelmeTro.As2connectorOps.As2ReceiveMDN.GetDirectoryName<FileInfo>(this.file, 'r', 102) : "";
        }

        internal string GetParentDirectory()
        {
            return (this.file != null) ? QuotedPrintableDecoder.GetFileNameOf<FileSystemInfo>(this.file, 'ȃ', 562) : "";
        }

        /// <summary>
        /// True for an existing file or, through IsHidden, for an existing directory at the same
        /// full path.
        /// </summary>
        internal bool Exists()
        {
            return this.file != null && (X509Certificate3.FileExists<FileSystemInfo>(this.file, 'É', 180) || this.IsHidden());
        }

        /// <summary>
        /// Directories go through DeleteDirectory and everything else through DeleteEntry; any
        /// exception becomes false.
        /// </summary>
        internal bool TryDelete()
        {
            bool result;
            try
            {
                if (this.IsHidden())
                {
                    CleanupEnvelope.DeleteDirectory<string>(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 510, 465), 'Ķ', 264);
                }
                else
                {
                    PrimaryDataChannel.DeleteEntry<FileSystemInfo>(this.file, 980, 'ϭ');
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Any exception yields 0, so a result of 0 can come from an empty file or from a failed
        /// read.
        /// </summary>
        internal long Length()
        {
            long result;
            try
            {
                result = CryptoHelper.GetFileLength<FileInfo>(this.file, 'ɫ', 525);
            }
            catch (Exception)
            {
                result = 0L;
            }
            return result;
        }

        /// <summary>
        /// Builds a SafeFile for a temporary name. When ParseBoolFlag accepts directory, the name
        /// comes from ResolveTempFile; otherwise a name from CreateTempName is joined onto
        /// directory.
        /// </summary>
        internal static SafeFile FromPath(string directory)
        {
            object path;
            if (CipherUtilities.ParseBoolFlag<string>(directory, 647, '˻'))
            {
                path = MelmeTro.As2connectorOps.As2SendFile.ResolveTempFile('þ', 'æ');
            }
            else
            {
                path = System.IO.Path.Combine(directory, RandomNameEnvelope.CreateTempName('ϟ', 'Η'));
            }
            return new SafeFile(path as string);
        }

        public static string Separator()
        {
            return RandomAccessFile.JoinStrings<object, object>("", System.IO.Path.DirectorySeparatorChar, 'F', 98) as string;
        }

        /// <summary>
        /// Creates an empty file only if none exists and closes the stream at once;
        /// FileMode.CreateNew makes creation fail rather than overwrite.
        /// </summary>
        internal bool TryCreateNew()
        {
            bool result;
            if (X509Certificate3.FileExists<FileSystemInfo>(this.file, '˭', 656))
            {
                result = false;
            }
            else
            {
                try
                {
                    PartnerContext.CloseStream<Stream>(new FileStream(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 223, 240), FileMode.CreateNew), 'Õ', 'Ì');
                    result = true;
                }
                catch (IOException ex)
                {
                    FileSystemHelper.Refresh<FileSystemInfo>(this.file, 'ȸ', 'Ȼ');
                    if (X509Certificate3.FileExists<FileSystemInfo>(this.file, '³', 206))
                    {
                        result = false;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// target.FullName throws when target has no FileInfo; that, like any copy failure, is
        /// caught and reported as false.
        /// </summary>
        internal bool TryCopyTo(SafeFile target)
        {
            bool result;
            try
            {
                X12Interchange.CopyFile<FileInfo, string>(this.file, target.FullName(), 62, 108);
            }
            catch (Exception)
            {
                result = false;
                return result;
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Throws the FileNotFoundException prepared in the constructor when no FileInfo exists.
        /// </summary>
        internal string FullName()
        {
            if (this.file == null)
            {
                throw this.notFoundError;
            }
            return RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 818, 797);
        }

        /// <summary>
        /// Unlike FullName, this never throws for a missing FileInfo; it falls back to the path as
        /// given to the constructor.
        /// </summary>
        internal string Path()
        {
            return (this.file != null) ? RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 198, 233) : this.settings.FilePath;
        }

        internal bool IsHidden()
        {
            return this.file != null && NamespaceXml.DirectoryExists<string>(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 10, 37), 351, 367);
        }

        internal bool IsRooted()
        {
            return this.file != null && SecurityUtil.CheckFileExists<string>(this.settings.FilePath, 726, 710);
        }

        /// <summary>
        /// Uses EnsureDirectory on the normalized full name when HasFileExtension accepts it.
        /// Otherwise it uses Directory.CreateDirectory on the absolute path, which also creates
        /// missing parents and succeeds if the directory exists. Any exception yields false.
        /// </summary>
        internal bool TryCreateDirectory()
        {
            bool result;
            try
            {
                string path = RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 945, 926);
                if (SegmentFormat.HasFileExtension<string>(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 500, 475), 40, 121))
                {
                    DirectoryHelper.EnsureDirectory<string>(EdiElementNode2.NormalizeDirectory<string>(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 811, 772), 571, 557), 926, 997);
                }
                else
                {
                    Directory.CreateDirectory(System.IO.Path.GetFullPath(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 282, 309)));
                }
            }
            catch (Exception)
            {
                result = false;
                return result;
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Lists the entries under the full path and cuts each one after its last '/' and then
        /// after its last '\'. For "a/b\c.txt", the first cut leaves "b\c.txt" and the second
        /// leaves "c.txt". Any exception yields null rather than an empty array.
        /// </summary>
        internal string[] GetNormalizedSegments()
        {
            string[] result;
            try
            {
                string[] entries = MessageContext.ListEntries<string>(RijndaelTransform.GetFullName<FileSystemInfo>(this.file, 340, 379), 1013, 'ϙ') as string[];
                string[] names = new string[entries.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = CertificateCodec.NullToEmpty(entries[i]);
                    int index = StringLocator.LastIndexOf<string>(names[i], '/', 303, 347);
                    names[i] = SubstringHelper.GetSubstring<string>(names[i], index + 1, 609, 520);
                    index = StringLocator.LastIndexOf<string>(names[i], '\\', 651, 767);
                    names[i] = SubstringHelper.GetSubstring<string>(names[i], index + 1, 613, 524);
                }
                result = names;
                return result;
            }
            catch (Exception)
            {
            }
            result = null;
            return result;
        }

        internal static char DirectorySeparator()
        {
            return System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns an open FileStream that the caller owns and must dispose.
        /// </summary>
        internal static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Stream result = new FileStream(path, mode, access, share);
            return result;
        }
    }
}
