using System;
using System.IO;
using MelmeTro;

namespace QuadeRix {
    /// <summary>
    /// Dispatches every file operation to a storage service chosen by the scheme of the path. Each
    /// call builds a fresh service and forwards its arguments unchanged.
    /// </summary>
    internal sealed class RoutingFileService : IFileService, RSBFileService {
        private const string Prefix = "SP";
        public const char ReadMode = 'r';
        public const char WriteMode = 'w';
        public const char AppendMode = '+';
        public const char CreateMode = 'f';
        private ScriptContext context;

        public RoutingFileService(ScriptContext context) {
            this.context = context;
        }

        public Stream Open(string path, string mode, bool truncate) { // Open
            RSBFileService service = GetService(path);
            Stream stream = service.Open(path, mode, truncate);
            return stream;
        }
        public Stream OpenWrite(string path, string mode, bool truncate) // Open
        {
            RSBFileService service = GetService(path);
            Stream stream = service.OpenWrite(path, mode, truncate);
            return stream;
        }
        public void Move(string path, string target) // Move
        {
            RSBFileService service = GetService(path);
            service.Move(path, target);
        }
        public void MoveFile(string path, string target, string options) // Move
        {
            // The cast assumes every service returned by GetService also implements IFileService.
            // One that does not would throw InvalidCastException here.
            IFileService service = (IFileService)GetService(path);
            service.MoveFile(path, target, options);
        }
        public void Delete(string path) // Delete
        {
            RSBFileService service = GetService(path);
            service.Delete(path);
        }
        public void CopyFile(string path, string target, string options) // Copy
        {
            IFileService service = (IFileService)GetService(path);
            // The target service is resolved, so an unsupported target scheme throws
            // NotSupportedException. However, the copy itself is always done by the source path's
            // service.
            IFileService targetService = (IFileService)GetService(target);
            service.CopyFile(path, target, options);
        }
        public void DeleteFile(string path, string options) // Delete
        {
            IFileService service = (IFileService)GetService(path);
            service.DeleteFile(path, options);
        }
        public void CreateDir(string path) // CreateDir
        {
            RSBFileService service = GetService(path);
            service.CreateDir(path);
        }
        public void CreateDirectory(string path, string options) // CreateDir
        {
            IFileService service = (IFileService)GetService(path);
            service.CreateDirectory(path, options);
        }
        public string GetFileName(string path) { // GetFileName
            RSBFileService service = GetService(path);
            string name = service.GetFileName(path);
            return name;
        }
        public long GetLastModified(string path) // GetLastModified
        {
            RSBFileService service = GetService(path);
            long modified = service.GetLastModified(path);
            return modified;
        }
        /// <summary>
        /// Path parsing decides the service. Text that cannot be parsed as any URI, such as a plain
        /// relative path, goes to local disk. Http and https go to the web service, mscs and mscss
        /// go to the blob service, and s3 and s3s go to the S3 stream service. Any other scheme
        /// throws NotSupportedException.
        /// </summary>
        private RSBFileService GetService(string path) {
            Uri uri = null;
            object service;
            bool unmatched = !PortOperationBase.TryCreateUri<string>(path, UriKind.RelativeOrAbsolute, ref uri, 943, 922);
            if (!unmatched) {
                // A parsed URI still counts as local when the H check and IsFileUri both pass.
                unmatched = uri.IsAbsoluteUri && !MelmeTro.src.executeTemplate_rsb.IsFileUri<Uri>(uri, 812, 808);
                if (!unmatched) {
                    service = new LocalFileService(context);
                }
                else {
                    unmatched = !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(CipherTransformBase.GetUriScheme<Uri>(uri, '¶', 188), Uri.UriSchemeHttp, '\u008B', '¶') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(CipherTransformBase.GetUriScheme<Uri>(uri, 'ȇ', 525), Uri.UriSchemeHttps, 'Ƒ', 'Ƭ');
                    if (!unmatched) {
                        service = new HttpFileService();
                    }
                    else {
                        unmatched = !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(CipherTransformBase.GetUriScheme<Uri>(uri, 'Ε', 927), "mscs", '͆', 'ͻ') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(CipherTransformBase.GetUriScheme<Uri>(uri, 'ǅ', 463), "mscss", 'ϔ', 'ϩ');
                        if (!unmatched) {
                            service = new AzureBlobFileService();
                        }
                        else {
                            // This comparison is ordinal and case-sensitive, so "S3" is not
                            // matched here, unlike the helper calls used for the other schemes.
                            unmatched = !(uri.Scheme == "s3") && !(uri.Scheme == "s3s");
                            if (!unmatched) {
                                service = new FileStreamService();
                            }
                            else {
                                throw new NotSupportedException("URI scheme not supported by File Service");
                            }
                        }
                    }
                }
            }
            else {
                service = new LocalFileService(context);
            }
            // If a service does not implement RSBFileService, the "as" cast yields null, and the
            // caller then fails with NullReferenceException.
            return service as RSBFileService;
        }
        public RequestInfo[] ListFiles(string path, string pattern, string type) // List
        {
            IFileService service = (IFileService)GetService(path);
            RequestInfo[] entries = service.ListFiles(path, pattern, type);
            return entries;
        }
        public bool FileExists(string path, string options)
        {
            IFileService service = (IFileService)GetService(path);
            bool exists = service.FileExists(path, options);
            return exists;
        }
        public string GetFileType(string path, string options) {
            IFileService service = (IFileService)GetService(path);
            string type = service.GetFileType(path, options);
            return type;
        }
        public string GetContentType(string path) {
            IFileService service = (IFileService)GetService(path);
            string contentType = service.GetContentType(path);
            return contentType;
        }

        internal static int CompareStrings<T0, T1>(T0 first, T1 second, System.StringComparison comparison, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Compare((string)(object)first, (string)(object)second, comparison);
        }

        internal static void SetParameterValue<T0, T1>(T0 parameter, T1 value, int key1, int key2) where T0 : System.Data.Common.DbParameter where T1 : class
        {
            parameter.Value = value;
        }
    }
}
