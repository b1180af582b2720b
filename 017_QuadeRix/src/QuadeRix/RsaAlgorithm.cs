/*
 * Wraps one asymmetric algorithm and routes each RSA operation by its runtime type. A
 * RSACryptoServiceProvider goes through static helper methods, and any other algorithm is cast to
 * RsaOaepProvider and called directly. Key size reads and writes turn a CryptographicException
 * into a ConnectionException. PSS signing and verification are refused on the
 * RSACryptoServiceProvider path.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class RsaAlgorithm
	{
		/// <summary>
		/// Holds the wrapped algorithm and a recorded key size; EnsureRsaProvider reads KeySize
		/// when it replaces a RSACryptoServiceProvider.
		/// </summary>
		private ConnectionHandler.KeyInfo2 keyInfo;

		internal RsaAlgorithm(AsymmetricAlgorithm alg)
        {
          this.keyInfo = new ConnectionHandler.KeyInfo2();
          this.keyInfo.Algorithm = alg;
        }

        /// <summary>
        /// Records KeyLen so that a later EnsureRsaProvider builds its replacement provider at that
        /// size.
        /// </summary>
        internal RsaAlgorithm(AsymmetricAlgorithm alg, int KeyLen)
		{
			this.keyInfo = new ConnectionHandler.KeyInfo2();
            this.keyInfo.Algorithm = alg;
			this.keyInfo.KeySize = KeyLen;
		}

		#region Internal Methods

		public int GetKeySize()
        {
          try
          {
            return CryptoHelper.GetAsymmetricKeySize(this.keyInfo.Algorithm);
          }
          catch (CryptographicException ex)
          {
                throw new ConnectionException((Exception)ex);
          }
		}

		/// <summary>
		/// Resizes the live algorithm first and records bitSize only when that call succeeds, so a
		/// CryptographicException, rethrown as ConnectionException, leaves KeySize unchanged.
		/// </summary>
		public void SetKeySize(int bitSize)
        {
          try
          {
            CryptoHelper.SetAsymmetricKeySize(this.keyInfo.Algorithm, bitSize);

            this.keyInfo.KeySize = bitSize;
          }
          catch (CryptographicException ex)
          {
				throw new ConnectionException((Exception)ex);
          }
		}

		#endregion

		#region Do the Encryption and Decryption.

		/// <summary>
		/// Gives the wrapper fresh key material. A RSACryptoServiceProvider is replaced by a new
		/// instance of the recorded KeySize. Any other algorithm must be a RsaOaepProvider and has
		/// its key reset in place, or the cast throws.
		/// </summary>
		public void EnsureRsaProvider()
        {
          if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
            this.keyInfo.Algorithm = (AsymmetricAlgorithm) new RSACryptoServiceProvider(this.keyInfo.KeySize);
          else
            ((RsaOaepProvider)this.keyInfo.Algorithm).ResetKey();
		}

		public void ImportParameters2(RSAParameters args1)
        {
          if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
          {
            MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>((RSACryptoServiceProvider) this.keyInfo.Algorithm, args1, 'ϱ', 'Ω');
          } else
            ((RsaOaepProvider)this.keyInfo.Algorithm).ImportParameters(args1);
		}

		/// <summary>
		/// Same as ExportKey with arg2 fixed to true.
		/// </summary>
		public RSAParameters ExportParameters(
			bool arg1)
        {
			RSAParameters pbr = this.ExportKey(arg1, true);
			return pbr;
		}

		public RSAParameters ExportKey(
			bool arg1,
			bool arg2)
        {
			// On the RSACryptoServiceProvider path arg2 is not passed on; only arg1 reaches the
			// exporter.
			if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
            {
              RSAParameters pbr = RsaKeyExporter.ExportRsaParameters<RSA>((RSACryptoServiceProvider) this.keyInfo.Algorithm, arg1, '̝', 807);

              return pbr;
            }
            else
            {
              return ((RsaOaepProvider)this.keyInfo.Algorithm).ExportKeyParameters(arg1, arg2);
            }
		}

		#endregion

		#region OAEP Padding Support

        /// <summary>
        /// On the RSACryptoServiceProvider path only arg1 and arg2 are used; arg3 to arg5 reach
        /// only the RsaOaepProvider call. A result that is not a byte[] comes back as null through
        /// the as conversion.
        /// </summary>
        public byte[] Decrypt(byte[] arg1,
			bool arg2,
			byte[] arg3,
			object arg4,
			string arg5)
        {
			object result;
			if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
            {
              result = MelmeTro.help.mft.MasterHelpPage.q<RSACryptoServiceProvider>((RSACryptoServiceProvider) this.keyInfo.Algorithm, arg1, arg2, 'Ţ', 307);
            }
            else
            {
              result = ((RsaOaepProvider)this.keyInfo.Algorithm).EncryptWithLabel(arg1, arg2, arg3, arg4, arg5);
            }
            return result as byte[];
		}

        public byte[] Encrypt(byte[] arg1,
            bool arg2,
            byte[] arg3,
			object arg4,
			string arg5)
		{
			object result;
			if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
            {
              result = DerivedPairSequenceCodec.p<RSACryptoServiceProvider>((RSACryptoServiceProvider) this.keyInfo.Algorithm, arg1, arg2, '̲', 878);
            }
            else
            {
              result = ((RsaOaepProvider)this.keyInfo.Algorithm).DecryptWithLabel(arg1, arg2, arg3, arg4, arg5);
            }
            // A hard cast is used here, so a result that is not a byte[] throws
            // InvalidCastException rather than returning null.
            return (byte[]) result;
		}

        public byte[] Sign(byte[] hashValue, string hashAlg, bool useSSAPSS, int saltLength)
        {
            object signature;
            if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
            {
                // PSS is refused with code 101 on this path; only the RsaOaepProvider call
                // receives useSSAPSS and saltLength.
                if (useSSAPSS)
                {
                    throw new ConnectionException(101, "Not supported.");
                }
                signature = DatabasePortOperation.l<RSACryptoServiceProvider, string>((RSACryptoServiceProvider) this.keyInfo.Algorithm, hashValue, hashAlg, 'ƣ', 401);
            }
            else
            {
                // hashAlg is passed twice, in the second and fourth argument positions.
                signature = ((RsaOaepProvider)this.keyInfo.Algorithm).SignHashWithOptions(hashValue, hashAlg, useSSAPSS, hashAlg, saltLength);
            }
            return signature as byte[];
        }

        public bool Verify(byte[] hashValue, string hashAlg, byte[] signature, bool useSSAPSS, int saltLength)
        {
            bool retVal;
            if (this.keyInfo.Algorithm is RSACryptoServiceProvider)
            {
                // Like Sign, PSS verification is refused with code 101 for a
                // RSACryptoServiceProvider.
                if (useSSAPSS)
                {
                    throw new ConnectionException(101, "Not supported.");
                }
                retVal = EdifactConstants.H<RSACryptoServiceProvider, string>((RSACryptoServiceProvider) this.keyInfo.Algorithm, hashValue, hashAlg, signature, 160, 207);
            }
            else
            {
                retVal = ((RsaOaepProvider)this.keyInfo.Algorithm).VerifyHashWithOptions(hashValue, hashAlg, signature, useSSAPSS, hashAlg, saltLength);
            }

            return retVal;
        }

        #endregion
	}
}
