/*
 * Holds a text element, which ContentInfo reads as its content-type OID, plus gated wrappers with
 * fixed fallbacks. When the gate fails, the key size comes back as 12 and the send returns the
 * requested size without sending anything.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace FenreNix {
	internal sealed class DataContent : StringPacket {
		internal static int GetKeySize<T0>(T0 asymmetricAlgorithm, short keyA, char keyB) where T0 : AsymmetricAlgorithm {
			int result = 12;
			if ((keyA ^ keyB) == 15) {
				result = asymmetricAlgorithm.KeySize;
			}

			return result;
		}

		internal static string[] SplitText<T0>(T0 s, char[] chars, short keyA, char keyB) where T0 : class {
			string[] result = null;
			if ((keyA ^ keyB) == 96) {
				result = ((string)(object)s).Split(chars);
			}

			return result;
		}

		internal static int SendBytes<T0>(T0 socket, byte[] buffer, int offset, int size, SocketFlags socketFlags, short keyA, char keyB) where T0 : Socket {
			int result = size;
			if ((keyA ^ keyB) == 17) {
				result = socket.Send(buffer, offset, size, socketFlags);
			}

			return result;
		}
	}
}
