/*
 * Stores the settings of one connection and returns them through getters; server, user name and
 * lookup id live in a nested NumFmtInfo object instead of own fields. Clone makes a shallow copy,
 * and a static helper picks a public key length from a check value.
 */
using System;
using QuadeRix;
namespace QuadeRix
{
    internal sealed class ConnectionInfo4 : EdiNodeBase
    {
        private int timeout;
        /// <summary>
        /// Created per instance, so each constructor only fills its FormatCode, Name and Id.
        /// </summary>
        private NumberFormatList.NumFmtInfo info = new NumberFormatList.NumFmtInfo();
        private string host;
        private string path;
        private string password;
        private int retryCount;
        private string label;
        public ConnectionInfo4(int timeout, string server, string host, string path, string password, string userName, int retryCount, int lookupId, string label)
        {
            this.timeout = timeout;
            this.info.FormatCode = server;
            this.host = host;
            this.path = path;
            this.password = password;
            this.info.Name = userName;
            this.retryCount = retryCount;
            this.info.Id = lookupId;
            this.label = label;
        }
        /// <summary>
        /// Sets every string to empty and every number to zero.
        /// </summary>
        public ConnectionInfo4()
        {
            timeout = 0;
            this.info.FormatCode = "";
            host = "";
            path = "";
            password = "";
            this.info.Name = "";
            retryCount = 0;
            this.info.Id = 0;
            label = "";
        }
        public int GetTimeout() { return timeout; }
        public string GetServer() { return this.info.FormatCode; }
        public string GetHost() { return host; }
        public string GetPath() { return path; }
        public string GetPassword() { return password; }
        public string GetUserName() { return this.info.Name; }
        public int GetRetryCount() { return retryCount; }
        /// <summary>
        /// Returns the integer lookup id held in info.Id.
        /// </summary>
        public int GetLookupId() { return this.info.Id; }
        public string GetLabel() { return label; }
        public override object Clone()
        {
            // The copy shares the same info object as the original, so later changes to its fields
            // show in both.
            return MemberwiseClone();
        }
        internal static int ComputePublicKeyLength(IntPtr handle, short key, int check)
        {
            // Delegates only when check XOR key equals 4, e.g. key 1 and check 5; any other pair
            // returns 2.
            if (((check ^ key) - 4) == 0)
            {
                return nsoftware.Sys.Internal.Public.CertLib.GetPublicKeyLength(handle);
            }
            return 2;
        }
    }
}
