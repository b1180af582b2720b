using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class RsaEncryptionAlgorithm : KeyFrame
    {
        #region "Public Methods"

        // Constructors
        public RsaEncryptionAlgorithm()
            : base()
        { }

        #endregion
    }
}
