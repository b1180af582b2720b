/*
 * Writes each block to the Next stream and feeds the same bytes to a HashAlgorithm. The first call
 * to GetHash or Flush finalizes the digest and records this in Finished, so it happens once. Close
 * only closes the target and leaves the hash unfinished.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.IO;
using System.Web;

namespace SFTPConnector10U
{
		internal sealed class HashStream : ChainedStream
		{
			internal HashStream(string algorithmName, ChainedStream target) : this(EdiintMessageStream.GetHashAlgorithm<string>(algorithmName, 'ɜ', 'ȃ'), target)
			{
			}

			internal HashStream(System.Security.Cryptography.HashAlgorithm algorithm, ChainedStream target)
			{
				this.Hasher = null;
				this.Next = null;
				this.Finished = false;
				this.Hasher = algorithm;
				this.Next = target;
			}

			/// <summary>
			/// Routing the single byte through WriteBlock makes it reach both Next and the hash.
			/// Without this override it would go to the base class's own MemoryStream.
			/// </summary>
			public override void Write(int value)
			{
				byte[] array = new byte[1];
				array[0] = (byte)value;
				this.WriteBlock(array, 0, 1);
			}

			public override void Write(byte[] buffer)
			{
				this.WriteBlock(buffer, 0, buffer.Length);
			}

			public override void WriteBlock(byte[] buffer, int offset, int count)
			{
				// The target receives the bytes before they are hashed, so a hashing failure
				// leaves the data already written downstream.
				this.Next.WriteBlock(buffer, offset, count);
				try
				{
					StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>(this.Hasher, buffer, offset, count, buffer, offset, '˺', 'ʎ');
				}
				catch (System.Security.Cryptography.CryptographicException)
				{
					// A crypto failure is raised as an IOException, so callers can handle it like
					// any other stream error.
					throw new System.IO.IOException("Could not compute hash.");
				}
			}

			private void FinishHash()
			{
				try
				{
					HashBlockFinalizer.TransformFinal<System.Security.Cryptography.HashAlgorithm>(this.Hasher, ProtocolConstants.EmptyBytes, 0, 0, 582, 'ȹ');
				}
				catch (System.Security.Cryptography.CryptographicException)
				{
					throw new SftpException2(751, "Could not compute hash.");
				}
				finally
				{
					// Finished is set even when finalization throws, so a failed finalize is never
					// retried.
					this.Finished = true;
				}
			}

			public byte[] GetHash()
			{
				// Repeated calls are allowed, and only the first one finalizes before the value is
				// read.
				if (!this.Finished)
				{
					this.FinishHash();
				}
				object obj = CryptoHelper.GetHashValue(this.Hasher);
				return obj as byte[];
			}

			public override void Close()
			{
				this.Next.Close();
			}

			public override void Flush()
			{
				// The target is closed before it is flushed, and the digest is finalized last
				// unless GetHash has already done it.
				this.Close();
				this.Next.Flush();
				if (!this.Finished)
				{
					this.FinishHash();
				}
			}

			internal static unsafe IntPtr ToIntPtr(void* pointer, short key1, char key2)
			{
				return (IntPtr)pointer;
			}

			internal static DateTime ToUtc(ref DateTime value, int key1, short key2)
			{
				return value.ToUniversalTime();
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct RecordInfo
			{
				internal string Name;

				internal string Value;

				internal string Source;

				internal string Target;

				internal int Code;

				internal byte[] Data;

				internal string Note;
			}
		}
}
