/*
 * Dispatches each file operation to a service chosen from the key's URI scheme. getFileService
 * runs on every call: relative keys, file URIs and unparseable strings go to LocalFileService
 * built with svcMgr, http and https go to jV, mscs and mscss to StorageFileService, and s3 and s3s
 * to jB. Any other scheme throws NotSupportedException. Methods from IFileService cast the chosen
 * service to that interface, so a service lacking it fails with an InvalidCastException.
 * Operations taking two paths are routed by the source path.
 */
using MelmeTro;
using System;
using System.IO;

namespace FormulaEngine
{

    internal sealed class FileServiceRouter : IFileService, RSBFileService
    {

        private FeedContext svcMgr;
        private static string ID = "SP";

        public FileServiceRouter(FeedContext svcMgr)
        {
            this.svcMgr = svcMgr;
        }

        /// <summary>
        /// mode and truncate reach the chosen service unchanged.
        /// </summary>
        public Stream Open(string key, string mode, bool truncate)
        {
            RSBFileService fileService = getFileService(key);

            Stream file = fileService.Open(key, mode, truncate);

            return file;
        }

        public Stream OpenWrite(string key, string mode, bool truncate)
        {
            RSBFileService fileService = getFileService(key);
            Stream file = fileService.OpenWrite(key, mode, truncate);

            return file;
        }

        public void Move(string src, string trg)
        {

            RSBFileService fileService = getFileService(src);

            fileService.Move(src, trg);
        }

        /// <summary>
        /// Routed by src alone, and the same service receives trg.
        /// </summary>
        public void MoveEntry(string src, string trg, string flags)
        {
            IFileService dataService = (IFileService)getFileService(src);

            dataService.MoveEntry(src, trg, flags);
        }

        public void Delete(string path)
        {
            RSBFileService fileService = getFileService(path);

            fileService.Delete(path);
        }

        /// <summary>
        /// trg is routed too, so an unsupported target scheme throws before anything is copied. The
        /// copy itself still runs on the source's service.
        /// </summary>
        public void CopyEntry(string src, string trg, string flags)
        {
            IFileService dataService = (IFileService)getFileService(src);
            IFileService targetService = (IFileService)getFileService(trg);

            dataService.CopyEntry(src, trg, flags);
        }

        public void DeleteEntry(string key, string flags)
        {
            IFileService dataService = (IFileService)getFileService(key);

            dataService.DeleteEntry(key, flags);
        }

        public void CreateDir(string path)
        {

            RSBFileService fileService = getFileService(path);


            fileService.CreateDir(path);
        }

        public void EnsureDirectory(string key, string flags)
        {
            IFileService dataService = (IFileService)getFileService(key);

            dataService.EnsureDirectory(key, flags);
        }

        public string GetFileName(string key)
        {

            RSBFileService fileService = getFileService(key);

            string fileName = fileService.GetFileName(key);
            return fileName;
        }

        public long GetLastModified(string key)
        {

            RSBFileService fileService = getFileService(key);

            long timestamp = fileService.GetLastModified(key);
            return timestamp;
        }


        /// <summary>
        /// Relative keys such as "reports/a.txt" go to the local service, and so do Windows paths
        /// such as "C:\d\a.txt", which parse as file URIs. An http or https URI goes to jV, an s3
        /// URI to jB, and an ftp URI throws. Uri.Scheme is lowercase, so "S3:" matches as well. A
        /// new service is created per call, so no state carries between operations.
        /// </summary>
        private RSBFileService getFileService(string key)
        {
            Uri uri = null;
            RSBFileService fileServ;

            if ((Uri.TryCreate(key, UriKind.RelativeOrAbsolute, out uri)))
            {
                if ((!uri.IsAbsoluteUri) || (uri.IsFile))
                {
                    fileServ = new LocalFileService(this.svcMgr);
                }
                else if ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps))
                {
                    fileServ = new jV();
                }
                else if ((uri.Scheme == "mscs") || (uri.Scheme == "mscss"))
                {
                    fileServ = new StorageFileService();
                }
                else if ((uri.Scheme == "s3") || (uri.Scheme == "s3s"))
                {
                    fileServ = new jB();
                }
                else
                {
                    throw new NotSupportedException("URI scheme not supported by File Service");
                }
            }
            else
            {
                // Strings that Uri.TryCreate cannot parse at all are treated as local paths.
                fileServ = new LocalFileService(this.svcMgr);
            }

            return fileServ;
        }

        /// <summary>
        /// Returns whatever the chosen service returns, including null.
        /// </summary>
        public FileEntry[] ListEntries(string key, string match, string flag)
        {
            IFileService dataService = (IFileService)getFileService(key);

            FileEntry[] fileList = dataService.ListEntries(key, match, flag);

            return fileList;
        }

        public bool Exists(string key, string flags)
        {
            IFileService dataService = (IFileService)getFileService(key);

            bool bResult = dataService.Exists(key, flags);

            return bResult;
        }

        public string GetEntryType(string key, string flags)
        {
            IFileService dataService = (IFileService)getFileService(key);

            string bResult = dataService.GetEntryType(key, flags);

            return bResult;
        }

        public string ResolvePath(string key)
        {
            IFileService dataService = (IFileService)getFileService(key);

            string absPath = dataService.ResolvePath(key);

            return absPath;
        }


    }

}
