/*
 * Holds one RSA key as separate byte slots and exports whichever slots are filled into an
 * RSAParameters. Modulus has its own field, while exponent, P, Q, DP, DQ, InverseQ and D sit in
 * the Primary to Septenary slots of a ParameterSet. That set's Count is read and written through
 * GetKeySize and SetKeySize. ExportParameters always includes the private slots, and Clone gives
 * the copy its own slot holders.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class RsaKeyParams : EncodedValueBase
	{
		private OperationHandler Modulus;

		private OperationHandler RSAPrivateKey;
		private DigestAuthenticator.ParameterSet components;

		/// <summary>
		/// Every slot must exist before ClearComponents runs, since it calls Clear on each one
		/// without a null check. Count starts at zero.
		/// </summary>
		public RsaKeyParams()
		{
			components = new DigestAuthenticator.ParameterSet();

			components.Primary = new OperationHandler();
			Modulus = new OperationHandler();
			components.Secondary = new OperationHandler();
			components.Tertiary = new OperationHandler();
			components.Quaternary = new OperationHandler();
			components.Quinary = new OperationHandler();
			components.Senary = new OperationHandler();
			components.Septenary = new OperationHandler();

			Owner = new OperationHandler();
			RSAPrivateKey = new OperationHandler();

			ClearComponents();
			components.Count = 0;
		}

		public byte[] GetExponent()
		{
			return ToBytes(components.Primary);
		}

		public byte[] GetModulus()
		{
			return ToBytes(Modulus);
		}

		/// <summary>
		/// The Tertiary slot is what ExportParametersInternal writes to RSAParameters.Q.
		/// </summary>
		public byte[] GetVersionTag()
		{
			return ToBytes(components.Tertiary);
		}

		public byte[] GetP()
		{
			return ToBytes(components.Secondary);
		}

		public byte[] GetDP()
		{
			return ToBytes(components.Quaternary);
		}

		public byte[] GetDQ()
		{
			return ToBytes(components.Quinary);
		}

		public byte[] GetInverseQ()
		{
			return ToBytes(components.Senary);
		}

		public byte[] GetD()
		{
			return ToBytes(components.Septenary);
		}

		public int GetKeySize()
		{
			int V = components.Count;

			return V;
		}

		public void SetKeySize(int Value)
		{
			components.Count = Value;
		}

		public void ExportParameters(ref RSAParameters RSAParams)
		{
			ExportParametersInternal(ref RSAParams, true);
		}

		/// <summary>
		/// Only slots with a non-zero length are copied, so fields of RSAParams whose slot is empty
		/// keep whatever the caller passed in. With Private false, only Exponent and Modulus are
		/// considered. Normalization runs last, after all copies are done.
		/// </summary>
		public void ExportParametersInternal(ref RSAParameters RSAParams, bool Private)
		{
			if (components.Primary.GetLength() > 0)
			{
				RSAParams.Exponent = GetExponent();
			}

			if (Modulus.GetLength() > 0)
			{
				RSAParams.Modulus = GetModulus();
			}

			if (Private)
			{
				if (components.Septenary.GetLength() > 0)
				{
					RSAParams.D = GetD();
				}

				if (components.Secondary.GetLength() > 0)
				{
					RSAParams.P = GetP();
				}

				if (components.Tertiary.GetLength() > 0)
				{
					RSAParams.Q = GetVersionTag();
				}

				if (components.Quaternary.GetLength() > 0)
				{
					RSAParams.DP = GetDP();
				}

				if (components.Quinary.GetLength() > 0)
				{
					RSAParams.DQ = GetDQ();
				}

				if (components.Senary.GetLength() > 0)
				{
					RSAParams.InverseQ = GetInverseQ();
				}
			}

			KeyConverter.NormalizeRsaParameters(ref RSAParams);
		}

		public void ClearComponents()
		{
			components.Primary.Clear();
			Modulus.Clear();
			components.Secondary.Clear();
			components.Tertiary.Clear();
			components.Quaternary.Clear();
			components.Quinary.Clear();
			components.Senary.Clear();
			components.Septenary.Clear();

			Owner.Clear();
			RSAPrivateKey.Clear();
		}

		/// <summary>
		/// Checks the eight key slots only. Owner and RSAPrivateKey do not count, so an instance
		/// with only those set still reports empty.
		/// </summary>
		public bool IsEmpty()
		{
			if (Modulus.GetLength() > 0 || components.Primary.GetLength() > 0 || components.Secondary.GetLength() > 0 || components.Tertiary.GetLength() > 0 || components.Quaternary.GetLength() > 0 || components.Quinary.GetLength() > 0 || components.Senary.GetLength() > 0 || components.Septenary.GetLength() > 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		private byte[] ToBytes(OperationHandler bytes)
		{
			object V = bytes.GetBytes();
			return V as byte[];
		}

		/// <summary>
		/// Each component holder is copied, so clearing one does not clear the other.
		/// </summary>
		public override object Clone()
		{
			// MemberwiseClone shares every reference field with the source, so each holder and the
			// component set are replaced below. Count is an int and is copied by value.
			RsaKeyParams V = (RsaKeyParams)MemberwiseClone();
			V.components = new DigestAuthenticator.ParameterSet();
			V.components.Count = components.Count;
			V.components.Primary = Copy(components.Primary);
			V.components.Secondary = Copy(components.Secondary);
			V.components.Tertiary = Copy(components.Tertiary);
			V.components.Quaternary = Copy(components.Quaternary);
			V.components.Quinary = Copy(components.Quinary);
			V.components.Senary = Copy(components.Senary);
			V.components.Septenary = Copy(components.Septenary);
			V.Modulus = Copy(Modulus);
			V.Owner = Copy(Owner);
			V.RSAPrivateKey = Copy(RSAPrivateKey);
			return V;
		}

		/// <summary>
		/// Builds a fresh holder from the source's bytes and length instead of sharing the source
		/// holder.
		/// </summary>
		private static OperationHandler Copy(OperationHandler source)
		{
			OperationHandler V = new OperationHandler();
			V.SetBytes(source.GetBytes(), source.GetLength());
			return V;
		}

		internal static string GetFullName<T0>(T0 info, char first, char second) where T0 : FileSystemInfo
		{
			return info.FullName;
		}

		/// <summary>
		/// Forwards store, context and disposition to the native certificate-store call and returns
		/// its result.
		/// </summary>
		internal static bool AddCertificateToStore(nint store, nint context, int disposition, char first, char second)
		{
			return nsoftware.Sys.Internal.Public.WinSSL.CertAddCertificateContextToStore(store, context, disposition);
		}
	}
}
