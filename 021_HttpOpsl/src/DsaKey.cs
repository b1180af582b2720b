/*
 * Parses a BER-encoded DSA key into the DsaKeyBase fields, then hands them to ImportKey to build
 * provider key objects. The reader first takes a version integer. It then expects either an
 * algorithm sequence whose nested parameter sequence holds p, q and g, or those three integers
 * inline. The key integer comes last, optionally wrapped in an octet string. Any failure while
 * parsing, including the format errors raised inside, surfaces as the incorrect-password error,
 * while errors from ImportKey pass through unchanged.
 */
using System;
using System.Web;
using MelmeTro;

namespace HttpOpsl {
	using System;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Net.Sockets;
	using System.Web;
	using nsoftware.Sys.Internal.Public;
	using nsoftware.Sys;
	using MelmeTro;

	internal sealed class DsaKey : DsaKeyBase {
		internal DsaKey(byte[] data, string password)
			: base() {
			try {
				BerReader reader = new BerReader(data);
				// paramsReader stays on the outer reader for the inline layout and is only
				// replaced when an algorithm sequence is found, so the p, q and g reads below work
				// for both layouts.
				BerReader paramsReader = reader;
				try {
					reader.TrimBuffer();
					reader.ReadInteger();
				}
				catch (Exception inner) {
					throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
				}
				
				byte[] array = (byte[])reader.ReadContent();
				
				// Tag tests here are bit masks, not equality checks: 16 is the ASN.1 SEQUENCE tag
				// number, 2 INTEGER and 4 OCTET STRING, and any tag with those bits set passes.
				bool flag = (reader.GetTag() & 16) == 16;
				
				if (flag) {
					BerReader algorithmReader = new BerReader(array);
					algorithmReader.ReadOid();
					paramsReader = new BerReader((byte[])algorithmReader.ReadContent());
					
					array = (byte[])paramsReader.ReadContent();
				}
				
				flag = (paramsReader.GetTag() & 2) == 2;
				if (!flag) {
					throw new HttpOpsException(280, "Unknown ASN.1 format for DSA key.");
				}
				
				base.Prime = new BigNumber(1, array);
				base.SubPrime = new BigNumber(1, (byte[])paramsReader.ReadContent());
				base.Generator = new BigNumber(1, (byte[])paramsReader.ReadContent());
				array = (byte[])reader.ReadContent();
				flag = (reader.GetTag() & 4) == 4;
				if (flag) {
					// The octet string is reopened as its own reader, so the HasMoreElements check
					// below looks only inside it.
					reader = new BerReader(array);
					array = (byte[])reader.ReadContent();
				}
				
				flag = (reader.GetTag() & 2) == 2;
				if (!flag) {
					throw new HttpOpsException(280, "Unknown ASN.1 format for DSA key.");
				}
				
				// When another integer follows, the current one is stored as PrivateValue and the
				// next becomes PublicValue; with a single integer, as inside an octet string, only
				// PublicValue is set.
				flag = reader.HasMoreElements();
				if (flag) {
					base.PrivateValue = new BigNumber(1, array);
					array = (byte[])reader.ReadContent();
					flag = (reader.GetTag() & 2) == 2;
					if (!flag) {
						throw new HttpOpsException(280, "Unknown ASN.1 format for DSA key.");
					}
				}
				base.PublicValue = new BigNumber(1, array);
			}
			catch (Exception inner) {
                throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
            }
			base.ImportKey(password);
		}
	}
}
