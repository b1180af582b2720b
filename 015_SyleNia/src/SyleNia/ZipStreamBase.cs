/*
 * Compresses written bytes through a deflate engine and sends the result, optionally enciphered
 * byte by byte with a key stream, to a buffered sink. Write feeds input in slices of at most 1000
 * bytes and drains output in reads of up to 4096 bytes into one shared buffer. Finish drains until
 * the deflater reports done, and Flush drains until it is idle and then writes its leftover bits;
 * both then finish the sink. The little-endian integer helpers write straight to the sink, past
 * both deflater and cipher.
 */
using SyleNia;
using System;
using System.IO;

namespace SyleNia {
  internal class ZipStreamBase {
    internal bool IsFinished = false;
    internal AesKeyMaterial Checksum;
    internal ObjectList Tracker;
    internal Crc32 Listener;
    protected internal KeyStream Cipher = null;

    private byte[] buffer = null;
    protected internal DeflateStreamBase Deflater = null;
    protected internal IBufferedSink Output = null;

    public ZipStreamBase(IBufferedSink output, DeflateStreamBase deflater) {
      Output = output;

      buffer = new byte[4096];

      this.Deflater = deflater;
    }

    public ZipStreamBase(IBufferedSink output) : this(output, (DeflateStreamBase)new DeflateEncoder2()) {
    }

	/// <summary>
	/// The level reaches only a DeflateEncoder2; any other deflater ignores it.
	/// </summary>
	public void SetLevel(int level) {
      if (this.Deflater is DeflateEncoder2)
      {
        ((DeflateEncoder2)this.Deflater).SetCompressionLevel(level);
      }
    }

	private int DeflateChunk() {
			int length = this.Deflater.ReadBlock(buffer, 0, buffer.Length);
			ApplyCipherAndWrite(buffer, length);
			return length;
		}

		/// <summary>
		/// Each byte is XORed with the next key byte, and the keys are then updated from the plain
		/// byte, so the update must use data[i] before it is overwritten. The caller's array is
		/// changed in place.
		/// </summary>
		public void ApplyCipherAndWrite(byte[] data, int count) {
			if (Cipher != null) {
				for (int i = 0; i < count; i++) {
					byte encrypted = (byte) (data[i] ^ Cipher.NextKeyByte());
					Cipher.UpdateKeys(data[i]);
					data[i] = encrypted;
				}
			}

			if (count > 0) {
				Output.Write(data, 0, count);
			}
		}

		public virtual void Write(byte[] data, int offset, int count) {
			while (count > 0) {
				// For example, count 2500 is fed as 1000, 1000 and 500.
				int chunk = count < 1000 ? count : 1000;

				this.Deflater.SetInputRange(data, offset, chunk);

				while (!this.Deflater.AtInputEnd()) {
					// A read of zero bytes while input remains means no progress, so it throws
					// rather than spinning.
					if (DeflateChunk() <= 0 && !this.Deflater.AtInputEnd()) {
						throw new IOException("Failed to deflate input.");
					}
				}

				offset += chunk;
				count -= chunk;
			}
		}

		public virtual void Finish() {
			this.Deflater.StartReading();

			while (!this.Deflater.IsStateDone()) {
				DeflateChunk();
			}

			Output.Finish();
		}

		public virtual void Flush() {
			this.Deflater.StartWriting();

			while (!this.Deflater.IsStateIdle()) {
				if (DeflateChunk() <= 0 && !this.Deflater.IsStateIdle()) {
					throw new SslChainException(199, "Unable to deflate all input.");
				}
			}

				// These bits go to Output directly, without passing through Cipher.
				int length = (int)this.Deflater.WriteBits(buffer, 0, buffer.Length);
				if (length > 0) {
					Output.Write(buffer, 0, length);
				}
				Output.Finish();
		}

		public virtual void Close() {
			Output.Close();
		}

		protected internal void WriteUInt16(int value) {
			Output.WriteByte((byte) value);
			Output.WriteByte((byte) (value >> 8));
		}

		/// <summary>
		/// Writes the low byte first: 0x12345678 becomes 78 56 34 12.
		/// </summary>
		protected internal void WriteInt32(int value) {
			WriteUInt16(value);
			WriteUInt16(value >> 16);
		}

		protected internal void WriteInt64(long value) {
			WriteInt32((int) value);
			WriteInt32((int) (value >> 32));
		}

      static ZipStreamBase() {
        AsnResolverElement.RegisterResolver();
      }

      internal static bool AddCertificateToStore(nint store, nint context, int disposition, char check, short key) {
		// Proceeds only when check XOR key equals 1.
		if ((check ^ key) - 1 != 0) {
			return false;
		}
		bool added = nsoftware.Sys.Internal.Public.WinSSL.CertAddCertificateContextToStore(store, context, disposition);
		return added;
	}

        internal static void SetCheckState<T0>(T0 checkBox, System.Windows.Forms.CheckState state, int check, int key) where T0 : System.Windows.Forms.CheckBox {
          // The state is set only when key XOR check equals 14.
          if ((key ^ check) - 14 == 0)
          {
            checkBox.CheckState = state;
          }
        }
	}
}
