using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class SignatureParameters : SignatureAlgorithm
    {
    	internal static bool IsSeekable<T0>(T0 a, int c, char d) where T0 : System.IO.Stream { return a.CanSeek; }

        #region "Public Methods"

        // Constructors
        public SignatureParameters()
            : base()
        { }

        #endregion
    }
}
