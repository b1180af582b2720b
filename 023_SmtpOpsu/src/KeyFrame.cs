using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    internal class KeyFrame : AsnElement
    {
    	internal static object L<T0>(T0 a, int c, int d) where T0 : class { return ((Microsoft.Win32.RegistryKey)(object)a).GetSubKeyNames(); }

        /// <summary>
        /// Tag value 4 is set before any data, so an element made empty still encodes with the
        /// right tag.
        /// </summary>
        public KeyFrame()
        {
            ExpectedTag = 4;
        }

        public KeyFrame(byte[] data)
        {
            ExpectedTag = 4;
            Content = data;
        }

        /// <summary>
        /// Writes the raw bytes under whatever tag h holds, which lets subclasses change only the
        /// tag.
        /// </summary>
        public override void Encode(Asn1Codec codec)
        {
            codec.WriteTaggedBytes(Content, ExpectedTag);
        }

        /// <summary>
        /// Assigning KeySize may throw if the algorithm rejects the size; the exception is passed
        /// to the caller.
        /// </summary>
        internal static void ApplyKeySize<T0>(T0 algorithm, int keySize, short check1, short check2) where T0 : AsymmetricAlgorithm
        {
            algorithm.KeySize = keySize;
        }

        /// <summary>
        /// Returns at once when microSeconds is zero; a negative value waits with no time limit.
        /// </summary>
        internal static bool PollSocket<T0>(T0 socket, int microSeconds, SelectMode mode, char check1, char check2) where T0 : Socket
        {
            return socket.Poll(microSeconds, mode);
        }

        internal static byte[] GetPublicKeyBytes<T0>(T0 certificate, short check1, short check2) where T0 : X509Certificate
        {
            return certificate.GetPublicKey();
        }

        /// <summary>
        /// The cast throws InvalidCastException if the returned object is not a byte array.
        /// </summary>
        internal static byte[] GetCertParamBytes(CERT_PUBLIC_KEY_INFO keyInfo, short check1, short check2)
        {
            return (byte[])CertLib.GetParamBuff(keyInfo);
        }
    }
}
