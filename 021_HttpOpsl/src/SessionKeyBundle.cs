/*
 * Holds a version, flags and three optional byte blocks. Serialize flattens them with a
 * FastPacketBuffer into one byte array in which each block is preceded by its Int32 length, so any
 * reader must use the same field order.
 */
using System;

using nsoftware.Sys;
using nsoftware.Sys.Security;
using nsoftware.Sys.Security.Ssl;
using nsoftware.Sys.Net;
using nsoftware.Util;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.AccessControl;

namespace HttpOpsl {
	internal sealed class SessionKeyBundle {
		public int Version=0, Flags=0; 
		public byte[] FirstBlock, SecondBlock, ThirdBlock;
		
		public byte[] Serialize() {
			object ret = new FastPacketBuffer();
			(ret as FastPacketBuffer).WriteInt32(Version);
			// A null block is written as length 0 with no bytes, so null and empty blocks
			// serialize the same way.
			int a = this.FirstBlock == null ? 0 : this.FirstBlock.Length;
			((FastPacketBuffer)ret).WriteInt32(a);
			if (a > 0) {
				((FastPacketBuffer)ret).WriteBytes(this.FirstBlock);
			}
			(ret as FastPacketBuffer).WriteInt32(Flags);
			a = SecondBlock == null ? 0 : SecondBlock.Length;
			(ret as FastPacketBuffer).WriteInt32(a);
			if (a > 0) {
				(ret as FastPacketBuffer).WriteBytes(SecondBlock);
			}
			a = this.ThirdBlock == null ? 0 : this.ThirdBlock.Length;
			(ret as FastPacketBuffer).WriteInt32(a);
			if (a > 0) {
				(ret as FastPacketBuffer).WriteBytes(this.ThirdBlock);
			}

			return (byte[])((FastPacketBuffer)ret).ToArray();
		}
	}
}
