using System;

namespace HttpOpsl
{
    /// <summary>
    /// Turns a MIME message into a CertificateCollection, one CertificateInfo per part, with 017's
    /// MIME reader MimeWrapper (of which CertificateListReader is the other version).
    /// </summary>
    public class CertificateLoader
    {
        public static CertificateCollection LoadFromBytes(byte[] Content, string setting, string charset)
        {
            return LoadFromBytesWithOptions(Content, setting, charset, null);
        }

        public static CertificateCollection LoadFromBytesWithOptions(byte[] Content, string setting, string charset, string tempFilePath)
        {
            return Load(new QuadeRix.ByteArrayStream(Content), setting, charset, tempFilePath);
        }

        /// <summary>
        /// Content is a file path here, not data; the wrapper is flushed in finally and any flush
        /// error is ignored so it cannot hide the result or the original exception.
        /// </summary>
        public static CertificateCollection LoadFromFile(string Content, string setting, string charset, string tempFilePath)
        {
            QuadeRix.StreamWrapper msResponse = new QuadeRix.FileReadStream(Content);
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

        private static CertificateCollection Load(QuadeRix.StreamWrapper msResponse, string setting, string charset, string tempFilePath)
        {
            CertificateCollection ret = new CertificateCollection();
            // The reader is never disposed here, so its message stays alive after Load returns.
            QuadeRix.MimeWrapper http = new QuadeRix.MimeWrapper();
            // Turns off any GUI use before a setting can change other behavior.
            http.Config("GUIAvailable=false");

            // Each optional value is applied only when OAuthValidator.p rejects it; the same test
            // on tempFilePath later chooses between file path and content.
            if (!OAuthValidator.IsNullOrEmpty(setting))
            {
                http.SetBoundary(setting);
            }

            if (!OAuthValidator.IsNullOrEmpty(charset))
            {
                http.Config("CharSet=" + charset);
            }

            if (!OAuthValidator.IsNullOrEmpty(tempFilePath))
            {
                http.Config("TempFilePath=" + tempFilePath);
            }

            // All configuration must come before loading, because the parts are read while the
            // stream loads.
            http.SetInputStream((System.IO.Stream)msResponse);

            CertificateInfo[] headers = new CertificateInfo[http.GetPartCount()];
            for (int i = 0; i < http.GetPartCount(); i++)
            {
                headers[i] = new CertificateInfo();
                headers[i].SetContentType(http.GetPartContentType(i));
                headers[i].SetLength(http.GetPartBodyLength(i));
                headers[i].SetContentId(http.GetPartContentId(i));
                headers[i].SetTypeParameters(http.GetPartContentTypeParameters(i));
                headers[i].SetEncoding(http.GetPartEncoding(i));
                headers[i].SetFieldName(http.GetPartName(i));
                headers[i].SetFileName(http.GetPartFileName(i));
                headers[i].SetDisposition(http.GetPartContentDisposition(i));
                headers[i].SetDispositionParameters(http.GetPartDispositionParameters(i));
                // With a temp path, parts are saved to files and only the saved path is stored;
                // without one, the raw bytes are stored in memory.
                if (!OAuthValidator.IsNullOrEmpty(tempFilePath))
                {
                    headers[i].SetFilePath(http.GetPartSourcePath(i));
                }
                else
                {
                    headers[i].SetData(http.GetPartBody(i));
                }
            }

            ret.v(headers);
            ret.q(http.GetBoundary());
            return ret;
        }
    }
}
