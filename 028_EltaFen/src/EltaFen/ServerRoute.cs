/*
 * Describes a server target by host, port and path, and keeps an ordered list of header attributes
 * for it. GetEndpoint combines host and port into one "host:port" text. AddHeader appends to
 * Headers and FindHeader searches it, and because the search starts at the end, a later header
 * shadows an earlier one with the same name.
 */
using MelmeTro;

namespace EltaFen
{
    internal sealed class ServerRoute
    {
        public string Port;
        public string Host;
        public string Path;
        public bool Flag;
        internal static byte[] ScratchBytes;

        public ServerRoute()
            : this("", "", "")
        {
        }


        /// <summary>
        /// Initialized at declaration, so a route built by either constructor starts with an empty
        /// header list rather than null.
        /// </summary>
        public ObjectList Headers = new ObjectList();

        public ServerRoute(string host, string port, string path)
        {
            this.Port = port;
            this.Path = path;
            this.Host = host;
        }

        public string GetEndpoint()
        {
            object endpoint;
            // When Host measures zero the endpoint is the port alone. For example, Host "h" and
            // Port "80" give "h:80", while an empty Host gives just "80".
            bool noHost = ConnectionBase.MeasureLength<string>(Host, 950, '\u03A2') <= 0;
            if (!noHost)
            {
                endpoint = AttributeEncoder.JoinText<string, string, string>(this.Host, ":", this.Port, 'Ϙ', 910);
            }
            else
            {
                endpoint = this.Port;
            }
            return endpoint as string;
        }

        public ConfigAttribute AddHeader(string name, string value)
        {
            // The ConfigAttribute constructor receives value first and name second.
            MessageBase header = new ConfigAttribute(value, name);
            ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(this.Headers, (ConfigAttribute)(object)header, 428, 426);
            object result = (object)header as ConfigAttribute;
            return result as ConfigAttribute;
        }

        public ConfigAttribute FindHeader(string name)
        {
            // Scans from the last header to the first, so the most recently added header whose
            // GetPrefix() equals name is the one returned.
            for (int index = this.Headers.t() - 1; index >= 0; index--)
            {
                object header = (ConfigAttribute)this.Headers.G(index);
                bool matches = S3FileService.S3Location.StringEquals<string, string>(((ConfigAttribute)header).GetPrefix(), name, 527, 629);
                if (matches)
                {
                    return header as ConfigAttribute;
                }
            }
            // Returns null when no header matches, including when Headers is empty.
            return null;
        }
    }
}
