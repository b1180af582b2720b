/*
 * Represents a typed message: a 16-bit type, a 16-bit length and that many data bytes. The
 * PacketBuffer constructor reads fields in the same order that Serialize writes them. Also holds
 * small generic helpers that set a cipher key, read from a TextReader and split a string.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SmtpOpsu {
	internal sealed class TokenMessage {
		public byte[] Data = MailConstants.EmptyBytes;

		public int Type = 0;

		/// <summary>
		/// Reads the type, then the length, then exactly that many bytes, mirroring Serialize so
		/// that a serialized message reads back unchanged.
		/// </summary>
		internal TokenMessage(PacketBuffer buffer) {
			Type = buffer.ReadInt16();
			int length = buffer.ReadInt16();
			Data = buffer.ReadBytes(length);
		}
		public TokenMessage() {
			Type = 0;
		}
		public TokenMessage(int type, byte[] data) {
			Type = type;
			Data = data;
		}
		/// <summary>
		/// A null Data is written as a zero length with no bytes after it.
		/// </summary>
		public byte[] Serialize() {
			PacketBuffer buffer = new MacPacketBuffer();
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt16Value(Type);
			int length = Data == null ? 0 : Data.Length;
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt16Value(length);
			if (length > 0) {
				((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteBytes(Data);
			}
			return ((MacPacketBuffer)(buffer as MacPacketBuffer)).ToArray() as byte[];
		}
		internal static void ApplyKey<T0>(T0 algorithm, byte[] key, short check1, int check2) where T0 : SymmetricAlgorithm {
			algorithm.Key = key;
		}
		internal static int ReadBlock<T0>(T0 reader, char[] chars, int index, int count, int check1, char check2) where T0 : TextReader {
			return reader.Read(chars, index, count);
		}
		/// <summary>
		/// The cast throws InvalidCastException unless text is a string at run time.
		/// </summary>
		internal static string[] SplitText<T0>(T0 text, char[] separators, short check1, char check2) where T0 : class {
			return ((string)(object)text).Split(separators);
		}
	}
}
