using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class SignatureParameters : SignatureAlgorithm
    {
        #region "Public Methods"

        // Constructors
        public SignatureParameters()
            : base()
        { }

        #endregion
    }
}
