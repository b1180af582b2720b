/*
 * Carries a counter and a payload encoded as an Int16 counter, an Int16 length and the payload
 * bytes. The PacketBuffer constructor reads that layout and ToBytes writes it.
 */
using System.Net.Security;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Authentication.ExtendedProtection.Configuration;
using System.Security.Principal;

using nsoftware.Sys;
using nsoftware.Sys.Security;
using nsoftware.Sys.Security.Ssl;
using nsoftware.Sys.IPC;
using nsoftware.Sys.IPC.Ssh;
using nsoftware.Sys.IPC.Pgp;
using nsoftware.Util;

namespace HttpOpsl {
    internal sealed class TokenBlob {
		public int Counter = 0;
		public byte[] Payload = CodecBase.EmptyBytes;

		internal TokenBlob(PacketBuffer a) {
            Counter = a.ReadInt16();
			// The length read here tells ReadBytesChecked how many payload bytes follow.
			int bl = a.ReadInt16();
			Payload = a.ReadBytesChecked(bl);
		}

		/// <summary>
		/// Payload keeps CodecBase.EmptyBytes from its initializer instead of null.
		/// </summary>
		public TokenBlob() {
			Counter = 0;
		}

		public TokenBlob(int a, byte[] b) {
			Counter = a;
			Payload = b;
		}

		/* Return the serialized form of this object */
        public byte[] ToBytes() {
            PacketBuffer buf = new FastPacketBuffer();
            ((FastPacketBuffer)(object)buf).WriteInt16(Counter);
            // A null payload is written as length 0 with no bytes, the same as an empty one.
            int bl = Payload == null ? 0 : Payload.Length;
            ((FastPacketBuffer)(object)buf).WriteInt16(bl);
            byte[] ret;
            if (bl > 0) {
                ((FastPacketBuffer)(object)buf).WriteBytes(Payload);
            }
            ret = ((object)buf as FastPacketBuffer).ToArray();
            return (byte[])(object)ret;
        }
	}
}
