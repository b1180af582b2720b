/*
 * Wraps a file system path together with a FileInfo built from it. It answers questions about that
 * entry (name, length, write time, existence) or acts on it (create, delete, copy, list children)
 * through helper calls. The raw path string is kept separately so it can still be reported when no
 * FileInfo could be built. An empty path, or one whose FileInfo constructor threw, leaves the
 * FileInfo null, and several queries then return empty, false or the raw path instead of failing.
 * Methods that act on the entry mostly catch exceptions and report success as a bool, while
 * GetExistingPath throws a FileNotFoundException prepared in the constructor.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;

using uri = System.Uri;

namespace FenreNix
{
    class FileHandle
    {
        /// <summary>
        /// The path exactly as given to the constructor; GetPath returns it, GetDisplayPath falls
        /// back to it and HasValidPath tests it.
        /// </summary>
        private string path;
        /// <summary>
        /// Built in the constructor with the path in its message, so GetExistingPath can throw it
        /// later; it is created whether or not the FileInfo was built.
        /// </summary>
        private System.IO.FileNotFoundException notFoundException=null;
        /// <summary>
        /// Its fileInfo is null when the path was empty or rejected by FileInfo, and every instance
        /// method reads or passes that field.
        /// </summary>
        private CertificateEntry.FileInfoHolder fileHolder=new CertificateEntry.FileInfoHolder();

        /// <summary>
        /// An empty string is matched first so FileInfo is never built for it, since the FileInfo
        /// constructor rejects empty paths with ArgumentException. Any other rejected path is
        /// caught below. Either way the object stays usable and keeps the original string.
        /// </summary>
        internal FileHandle(string fi)
        {
            path=fi;
            if (StringMatcher.StringEquals<string,string>(fi,"",'̥','̱'))
            {
                fileHolder.fileInfo=default(System.IO.FileInfo);
            }
            else
            {
                try
                {
                    fileHolder.fileInfo=new System.IO.FileInfo(fi);
                }
                catch (Exception)
                {
                    fileHolder.fileInfo=null;
                }
            }
            notFoundException=new System.IO.FileNotFoundException("File " + fi + " not found.");
        }

        internal FileHandle(string f7,string g7):this(CombinePath(f7,g7)){}

        /// <summary>
        /// Returns an empty string only when both parts are empty, so that case reaches the
        /// constructor's empty-path branch; otherwise Path.Combine joins the parts, for example
        /// "dir" and "a.txt" with the platform separator between them.
        /// </summary>
        private static string CombinePath(string ig,string hg)
        {
            return (StringMatcher.StringEquals<string,string>(ig,"",'S','G') && StringMatcher.StringEquals<string,string>(hg,"",'\u0005','\u0011')) ? "" : System.IO.Path.Combine(ig,hg);
        }

        internal string GetFullName()
        {
            return fileHolder.fileInfo==null?"":SocketForwarder.x<System.IO.FileInfo>(fileHolder.fileInfo,238,222);
        }

        internal string GetName()
        {
            return fileHolder.fileInfo==null?"":TransformSettings.GetFileName<System.IO.FileSystemInfo>(fileHolder.fileInfo,20,87);
        }

        internal string GetPath()
        {
            return this.path;
        }

        public string GetFileName()
        {
            return PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'Ļ','Ā');
        }

        /// <summary>
        /// Returns 0 both when the existence check reports false and when anything in the lookup
        /// throws, so a missing entry and an empty file both yield 0.
        /// </summary>
        internal long Length
        {
            get
            {
                try
                {
                    return ConfigEntry.CheckExists<System.IO.FileSystemInfo>(fileHolder.fileInfo,'͈','̿')?MonthReader.K<System.IO.FileInfo>(fileHolder.fileInfo,'Ƚ',563):0L;
                }
                catch(Exception)
                {
                    return 0L;
                }
            }
        }

        /// <summary>
        /// The write time goes by reference to PacketBuffer.DateTimeToTicks and the result through
        /// UnixTime.ToUnixTime. SetLastWriteTicks applies UnixTime.FromUnixTime to go the other way
        /// before building a DateTime.
        /// </summary>
        internal long GetLastWriteTicks()
        {
            System.DateTime nb=ServiceSettings.GetLastWriteTime<System.IO.FileSystemInfo>(fileHolder.fileInfo,'ƴ','Ǔ');
            return UnixTime.ToUnixTime(PacketBuffer.DateTimeToTicks(ref nb,172,'¿'));
        }

        /// <summary>
        /// A null FileInfo gives false without calling any helper; otherwise the existence check
        /// runs first and IsFile is the fallback.
        /// </summary>
        internal bool Exists()
        {
            return fileHolder.fileInfo==null?false:(ConfigEntry.CheckExists<System.IO.FileSystemInfo>(fileHolder.fileInfo,'Ω','Ϟ') || this.IsFile());
        }

        /// <summary>
        /// Branches on IsFile to choose between two helper calls, and any exception from either is
        /// caught and turned into false.
        /// </summary>
        internal bool TryDelete()
        {
            System.Runtime.InteropServices._Exception bi;
            try
            {
                if(this.IsFile())
                {
                    PrivateKeyAttributes.DeleteDirectory<string>(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'Ȍ','ȷ'),'î',230);
                }
                else
                {
                    ZipEntryOptions2.DeleteAndRefresh<System.IO.FileSystemInfo>(fileHolder.fileInfo,43,116);
                }
                return true;
            }
            catch(Exception gi)
            {
                bi=gi;
                return false;
            }
        }

        /// <summary>
        /// Only IOException is caught here. Others propagate to the caller, such as
        /// ArgumentOutOfRangeException from the DateTime constructor when the converted tick value
        /// is out of range.
        /// </summary>
        internal bool SetLastWriteTicks(long ci)
        {
            System.SystemException ji;
            try
            {
                if(this.IsFile())
                {
                    AesDecryptStream.SetLastWriteTime<System.IO.FileSystemInfo>(new System.IO.DirectoryInfo(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'è','Ó')),new System.DateTime(UnixTime.FromUnixTime(ci)),480,419);
                }
                else
                {
                    ExceptionSwallower.w<System.IO.FileSystemInfo>(fileHolder.fileInfo,new System.DateTime(UnixTime.FromUnixTime(ci)),'Ȅ','Ț');
                }
                return true;
            }
            catch(System.IO.IOException ni)
            {
                ji=ni;
                return false;
            }
        }

        private static string NewTempFileName(){return LargeWindowInflater.t(28,'C');}

        internal static FileHandle CreateDefaultPair(string pi,string oi)
        {
            return new FileHandle(FileHandle.NewTempFileName()) as FileHandle;
        }

        /// <summary>
        /// The constructor only records the path and builds a FileInfo for the name from
        /// LargeWindowInflater.t; TryCreate is the member here that opens a file.
        /// </summary>
        internal static FileHandle CreateDefault()
        {
            return new FileHandle(FileHandle.NewTempFileName());
        }

        /// <summary>
        /// When BZip2Stream.l accepts the directory argument, the name comes from
        /// LargeWindowInflater.t alone. Otherwise the name from CollectionHelper.M is combined
        /// under the given directory.
        /// </summary>
        internal static FileHandle CreateInDirectory(string ki)
        {
            string li=(BZip2Stream.l<string>(ki,'ɗ',618))?(string)LargeWindowInflater.t(920,'χ'):(string)System.IO.Path.Combine(ki,CollectionHelper.M(644,741));
            return new FileHandle(li) as FileHandle;
        }

        /// <summary>
        /// Passes an empty string and the platform directory separator to EntryContext.j; the
        /// char-valued Separator property returns the separator directly.
        /// </summary>
        public static string SeparatorString
        {
            get
            {
                return EntryContext.j<object,object>("",System.IO.Path.DirectorySeparatorChar,599,634);
            }
        }

        /// <summary>
        /// Returns false at once if the entry already exists. FileMode.CreateNew throws IOException
        /// if a file appears between that check and the open. The catch then calls
        /// ZipEntryOptions2.DeleteAndRefresh and checks existence again, returning false if the
        /// entry now exists and rethrowing the original IOException otherwise.
        /// </summary>
        internal bool TryCreate()
        {
            System.SystemException mi;
            if(ConfigEntry.CheckExists<System.IO.FileSystemInfo>(fileHolder.fileInfo,'Ƞ','ɗ'))
            {
                return false;
            }
            try
            {
                // The stream opened with CreateNew is handed straight to
                // DsaKeyDecoder.DisposeStream and is not returned.
                DsaKeyDecoder.DisposeStream<System.IO.Stream>(new System.IO.FileStream(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'ͨ','͓'),System.IO.FileMode.CreateNew),428,446);
                return true;
            }
            catch(System.IO.IOException qi)
            {
                mi=qi;
                ZipEntryOptions2.DeleteAndRefresh<System.IO.FileSystemInfo>(fileHolder.fileInfo,918,1014);
                if(ConfigEntry.CheckExists<System.IO.FileSystemInfo>(fileHolder.fileInfo,'\u0004','s'))
                {
                    return false;
                }
                else
                {
                    throw (System.IO.IOException)mi;
                }
            }
        }

        /// <summary>
        /// The target path comes from si.GetExistingPath, so a target without a FileInfo throws
        /// FileNotFoundException. The catch turns that, a null target or any copy failure into
        /// false.
        /// </summary>
        internal bool TryCopyTo(FileHandle si)
        {
            try
            {
                cR.u<string,System.IO.FileInfo>(fileHolder.fileInfo,si.GetExistingPath(),'˝',643);
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetDisplayPath falls back to the raw path, but this method throws the prepared
        /// FileNotFoundException when no FileInfo exists; CloneExisting and TryCopyTo rely on that.
        /// </summary>
        internal string GetExistingPath()
        {
            if(fileHolder.fileInfo == null)
            {
                throw notFoundException;
            }
            return PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'ʞ','ʥ');
        }

        /// <summary>
        /// The new handle is built from the string GetExistingPath returns, not from the raw path,
        /// so its GetPath returns that string.
        /// </summary>
        internal FileHandle CloneExisting()
        {
            return new FileHandle(GetExistingPath()) as FileHandle;
        }

        internal string GetDisplayPath()
        {
            return fileHolder.fileInfo==null?this.path:PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'ȍ','ȶ');
        }

        internal bool IsFile()
        {
            return fileHolder.fileInfo==null?false:ExceptionSwallower.y<string>(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'ϣ','Ϙ'),88,54);
        }

        internal bool IsDirectory()
        {
            return fileHolder.fileInfo==null?false:ExceptionSwallower.y<string>(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'̂','̹'),930,975);
        }

        /// <summary>
        /// Requires both a FileInfo and that the raw path, not the resolved one, passes
        /// SignedDataStep.IsRootedPath.
        /// </summary>
        internal bool HasValidPath()
        {
            return fileHolder.fileInfo==null?false:SignedDataStep.IsRootedPath<string>(this.path,'Ł',363);
        }

        /// <summary>
        /// Success means only that the helper chain ran without throwing; the value it produces is
        /// discarded.
        /// </summary>
        internal bool TryAccess()
        {
            try
            {
                SignerInfoHandler.CreateDirectoryInfo<string>(IntStack.ResolveFullPath(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'Ή','β'),678,'˭'),585,'ɵ');
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each listed entry is cut after the index FindCharIndex reports for '/', then again for
        /// '\\', so both separator styles are handled. For "dir/a.txt", a reported index of 3 makes
        /// SubstringFrom start at 4. Any exception makes the method return null rather than an
        /// empty array.
        /// </summary>
        internal string[] GetFileNames()
        {
            try
            {
                string[] mi=DsaKeyBase.ListEntries<string>(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'Ŀ','Ą'),820,835);
                string[] vi=new string[((string[])mi).Length];
                for(int wi=0;wi < vi.Length;wi++)
                {
                    vi[wi]=TextConverter.EmptyIfNull(mi[wi]);
                    int xi=CertificateStore4.FindCharIndex<string>(vi[wi],'/','ș','Ȑ');if(xi != -1)
                    {
                        vi[wi]=EntryCache.SubstringFrom<string>(vi[wi],xi + 1,'6',97);
                    }
                    int yi=CertificateStore4.FindCharIndex<string>(vi[wi],'\\','ʆ','ʏ');if(yi != -1)
                    {
                        vi[wi]=EntryCache.SubstringFrom<string>(vi[wi],yi + 1,'×',128);
                    }
                }
                return vi;
            }
            catch(Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Applies the same trimming as GetFileNames, then keeps only names the authorizer approves
        /// when given this handle and the name. Any exception, including one thrown by the
        /// authorizer, yields null.
        /// </summary>
        internal string[] GetFilteredNames(IAuthorizer ai)
        {
            try
            {
                string[] bi=DsaKeyBase.ListEntries<string>(PfxExporter.GetFullName<System.IO.FileSystemInfo>(fileHolder.fileInfo,'\u03A2','Ι'),762,653);
                System.Collections.ArrayList ci=new System.Collections.ArrayList();
                for(int di=0;di < bi.Length;di++ )
                {
                    string ei=TextConverter.EmptyIfNull(bi[di]);
                    int fi=CertificateStore4.FindCharIndex<string>(ei,'/','ͷ',';');if(fi != -1)
                    {
                        ei=EntryCache.SubstringFrom<string>(ei,fi+ 1,'ʴ',739);
                    }
                    int gi=CertificateStore4.FindCharIndex<string>(ei,'\\','ϟ','ϖ');if(gi != -1)
                    {
                        ei=EntryCache.SubstringFrom<string>(ei,gi+ 1,'͂',789);
                    }
                    if(ai.Authorize(this,ei))
                    {
                        CollectionHelper.K<System.Collections.ArrayList,object>(ci,ei,577,562);
                    }
                }
                // The array is sized from the collected list after filtering, so rejected names
                // leave no empty slots.
                string[] hi=new string[NativeHelpers.CountList<System.Collections.ArrayList>(ci,834,'ͼ')];
                for(int ii=0;ii < hi.Length;ii++)
                {
                    hi[ii]=(string)Ob.K<System.Collections.ArrayList>(ci,ii,747,765);
                }
                return hi;
            }
            catch(Exception)
            {
            }
            return null;
        }

        internal static char Separator
        {
            get
            {
                return System.IO.Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Mode, access and share pass straight to the FileStream constructor, and any exception it
        /// throws reaches the caller.
        /// </summary>
        internal static System.IO.Stream OpenStream(string ji,System.IO.FileMode ki,System.IO.FileAccess li,System.IO.FileShare mi)
        {
            return new System.IO.FileStream(ji,ki,li,mi) as System.IO.Stream;
        }

        /// <summary>
        /// check1 and check2 are ignored; the result is always Environment.NewLine.
        /// </summary>
        internal static string GetLineSeparator(short check1,int check2)
        {
            return System.Environment.NewLine;
        }
    }
}
