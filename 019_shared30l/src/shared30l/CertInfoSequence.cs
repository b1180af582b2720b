/*
 * Encodes a SEQUENCE (tag 48) of Version, Extensions and Signature, always in that order, then an
 * optional member tagged 160 that holds a set of PfxAttribute values. Policy's enabled flag
 * decides whether that member is written, and DecodeFrom sets the flag from what it finds, so a
 * decoded object re-encodes with the same shape. The static helpers forward to chain-policy
 * verification, Type.Assembly and ArrayList.Contains, each only after key XOR check matches its
 * own constant.
 */
using System;

namespace shared30l {
	internal class CertInfoSequence : Asn1Object
	{
		internal ApplicationStateAccessor Version = new ApplicationStateAccessor();
		internal CryptoPlatformHelpers Extensions = new CryptoPlatformHelpers();
		internal MiscInteropHelpers Signature = new MiscInteropHelpers();
		internal CertAttributeSet Policy = new CertAttributeSet();
		public CertInfoSequence() : base()
		{
			Tag = 48;
			// Policy starts disabled, so a new instance encodes only the three required members.
			// Its tag is retagged 160 here, replacing the SET tag of 49 set in CertAttributeSet's
			// constructor.
			Policy.SetEnabled(false);
			Policy.Tag = 160;
		}
		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			Version.Encode(inner);
			Extensions.Encode(inner);
			Signature.Encode(inner);
			if (Policy.IsEnabled())
			{
				Policy.SetTag(160);
				Policy.Encode(inner);
			}
			inner.SetTag(Tag);
			output.WriteRaw(inner.BuildBytes(), inner.GetDefiniteMode(), inner.GetBytesWritten(), inner.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream inner = input.Duplicate();
			CheckTagExact(inner);
			Version.DecodeFrom(inner);
			Extensions.DecodeFrom(inner);
			Signature.DecodeFrom(inner);
			// Policy is decoded and enabled only when TryReadRawInt yields 160. Any other value
			// leaves it disabled and unread, before the end-of-contents check.
			if (!(inner.TryReadRawInt() != 160))
			{
				Policy.SetEnabled(true);
				Policy.DecodeFrom(inner);
			}
			else
			{
				Policy.SetEnabled(false);
			}
			inner.ReadEndOfContents();
		}

		internal static bool VerifyChainPolicy(string policyOid, IntPtr chainContext, uint flags, int extraPolicy, ref nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS status, int key, int check)
		{
			while ((check ^ key) != 6)
			{
			}
			return nsoftware.Sys.Internal.Public.SSLSockFilter.VerifyCertificateChainPolicy(policyOid, chainContext, flags, extraPolicy, ref status);
		}

		internal static System.Reflection.Assembly GetTypeAssembly(System.Type type, int key, int check)
		{
			while ((check ^ key) != 121)
			{
			}
			return type.Assembly;
		}

		internal static bool ContainsItem(System.Collections.ArrayList list, object item, int key, int check)
		{
			while ((check ^ key) != 30)
			{
			}
			return list.Contains(item);
		}
	}
}
