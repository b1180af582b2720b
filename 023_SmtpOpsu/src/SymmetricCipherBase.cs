/*
 * Extends SymmetricAlgorithm with get and set methods that forward to helper calls taking this
 * algorithm, plus a Mode override. SetKey and SetIV pass the array through
 * DsaComponentsKey.CloneValue and assign the result through the base Key and IV properties. Those
 * properties check the length against the legal key and block sizes set by subclasses such as
 * AesCipher.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal abstract class SymmetricCipherBase : SymmetricAlgorithm
	{
		internal byte[] Buffer;

		internal long Position;

		internal int BufferCount;

		internal int Width;

		public virtual int GetKeySize()
		{
			return StringInternPool.PoolBucket.GetKeySize<SymmetricAlgorithm>(this, 'É', 'Ï');
		}

		public virtual void SetKeySize(int size)
		{
			EcKeyBase.SetKeySize<SymmetricAlgorithm>(this, size, 73, 17);
		}

		public virtual int GetBlockSize()
		{
			return CipherSettings.GetBlockSize<SymmetricAlgorithm>(this, '͉', 803);
		}

		public virtual void SetBlockSize(int size)
		{
			RelativeDistinguishedName.SetBlockSize<SymmetricAlgorithm>(this, size, 163, 160);
		}

		public virtual int GetFeedbackSize()
		{
			return KeySizeGetter.GetFeedbackSize<SymmetricAlgorithm>(this, 413, 417);
		}

		public virtual void SetFeedbackSize(int size)
		{
			SubjectAltName.SetFeedbackSize<SymmetricAlgorithm>(this, size, 516, 562);
		}

		public virtual byte[] GetIV()
		{
			return ProtocolVersion.GetIV<SymmetricAlgorithm>(this, 988, 'ά') as byte[];
		}

		public virtual void SetIV(byte[] iv)
		{
			IV = (byte[])DsaComponentsKey.CloneValue<Array>(iv, 414, 472);
		}

		public virtual byte[] GetKey()
		{
			return NavigationNode.GetSymmetricKey<SymmetricAlgorithm>(this, 902, 985) as byte[];
		}

		public virtual void SetKey(byte[] key)
		{
			// The base Key setter rejects lengths outside LegalKeySizesValue.
			Key = (byte[])DsaComponentsKey.CloneValue<Array>(key, 621, 555);
		}

		public override CipherMode Mode
		{
			get
			{
				return base.Mode;
			}
			set
			{
				// ModeValue is always stored. The base setter, with its own checks, is reached
				// only for values outside CBC through CTS, so every defined CipherMode member is
				// stored directly.
				if (value != CipherMode.CTS && (value < CipherMode.CBC || value > CipherMode.CFB))
				{
					base.Mode = value;
				}
				ModeValue = value;
			}
		}

		protected SymmetricCipherBase()
		{
		}

		internal static Oid GetSignatureAlgorithm<T0>(T0 certificate, char key1, char key2) where T0 : X509Certificate2
		{
			return certificate.SignatureAlgorithm;
		}
	}
}
