using System;

namespace HttpOpsl
{
    /// <summary>
    /// Turns a MIME message into a CertificateCollection, one CertificateInfo per part.
    /// </summary>
    public class CertificateLoader
    {
        public static CertificateCollection LoadFromBytes(byte[] Content, string setting, string charset)
        {
            return LoadFromBytesWithOptions(Content, setting, charset, null);
        }

        public static CertificateCollection LoadFromBytesWithOptions(byte[] Content, string setting, string charset, string tempFilePath)
        {
            return Load(new ByteArrayStream(Content), setting, charset, tempFilePath);
        }

        /// <summary>
        /// Content is a file path here, not data; the wrapper is flushed in finally and any flush
        /// error is ignored so it cannot hide the result or the original exception.
        /// </summary>
        public static CertificateCollection LoadFromFile(string Content, string setting, string charset, string tempFilePath)
        {
            StreamWrapper2 msResponse = new ByteHolder(Content);
            try
            {
                return Load(msResponse, setting, charset, tempFilePath);
            }
            finally
            {
                try
                {
                    msResponse.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        private static CertificateCollection Load(StreamWrapper2 msResponse, string setting, string charset, string tempFilePath)
        {
            CertificateCollection ret = new CertificateCollection();
            // The reader is never disposed here, so its message stays alive after Load returns.
            CertificateListReader http = new CertificateListReader();
            // Turns off any GUI use before a setting can change other behavior.
            http.LookupEntry("GUIAvailable=false");

            // Each optional value is applied only when OAuthValidator.p rejects it; the same test
            // on tempFilePath later chooses between file path and content.
            if (!OAuthValidator.p(setting))
            {
                http.AddSetting(setting);
            }

            if (!OAuthValidator.p(charset))
            {
                http.LookupEntry("CharSet=" + charset);
            }

            if (!OAuthValidator.p(tempFilePath))
            {
                http.LookupEntry("TempFilePath=" + tempFilePath);
            }

            // All configuration must come before loading, because the parts are read while the
            // stream loads.
            http.LoadStream((System.IO.Stream)msResponse);

            CertificateInfo[] headers = new CertificateInfo[http.GetCount()];
            for (int i = 0; i < http.GetCount(); i++)
            {
                headers[i] = new CertificateInfo();
                headers[i].u(http.GetIssuer(i));
                headers[i].d(http.GetKeyLength(i));
                headers[i].N(http.GetFriendlyName(i));
                headers[i].ur(http.GetThumbprint(i));
                headers[i].i(http.GetFlags(i));
                headers[i].f(http.GetHashValue(i));
                headers[i].X(http.GetSerialNumber(i));
                headers[i].q(http.GetName(i));
                headers[i].uu(http.GetNotes(i));
                // With a temp path, parts are saved to files and only the saved path is stored;
                // without one, the raw bytes are stored in memory.
                if (!OAuthValidator.p(tempFilePath))
                {
                    headers[i].y(http.GetPublicKey(i));
                }
                else
                {
                    headers[i].S(http.GetRawData(i));
                }
            }

            ret.v(headers);
            ret.q(http.ReadDetails());
            return ret;
        }
    }
}
