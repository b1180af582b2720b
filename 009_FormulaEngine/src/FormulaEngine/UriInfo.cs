/*
 * Thin wrapper over System.Uri exposing the host, paths, port, scheme and default-port status. The
 * constructor calls new Uri, so a relative or malformed string throws UriFormatException there.
 * ResolveLocalPath catches and ignores that exception.
 */
using System;

namespace FormulaEngine
{

    internal sealed class UriInfo
    {

        private Uri uri;

        public UriInfo(string uri)
        {
            this.uri = new Uri(uri);
        }

        public string GetHost()
        {
            string host = uri.Host;
            return host;
        }


        public string GetAbsolutePath()
        {
            string path = uri.AbsolutePath;
            return path;
        }


        public string GetLocalPath()
        {
            string localPath = uri.LocalPath;
            return localPath;
        }


        public int GetPort()
        {
            int port = uri.Port;
            return port;
        }


        public string GetScheme()
        {
            string scheme = uri.Scheme;
            return scheme;
        }


        public bool IsDefaultPort()
        {
            bool bDefPort = uri.IsDefaultPort;
            return bDefPort;
        }

    }

}
