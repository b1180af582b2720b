/*
 * Reads the public exponent and then the modulus from one PacketBuffer and calls ImportKey, which
 * builds only the public Container because no private exponent is set. Read failures surface as
 * the incorrect-password error.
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

	internal sealed class RsaPublicKey2 : RsaKeyBase {
		public RsaPublicKey2(PacketBuffer buffer, string password) : base() {
			try {
				base.PublicExponent = new BigNumber(1, buffer.ReadBlock());
				base.Modulus = new BigNumber(1, buffer.ReadBlock());
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			base.ImportKey(password);
		}
	}
}
