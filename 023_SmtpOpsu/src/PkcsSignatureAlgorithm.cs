using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class PkcsSignatureAlgorithm : SignatureAlgorithm
    {
        #region "Public Methods"

        // Constructors
        public PkcsSignatureAlgorithm()
            : base()
        { }

        #endregion
    }
}
