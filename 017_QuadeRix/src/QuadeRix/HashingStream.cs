/*
 * A write-through stream that forwards each block to an inner StreamWrapper and feeds the same
 * bytes to a HashAlgorithm. The hash is finished once, by Flush or by the first GetHash call, and
 * GetHash then only reads the value through CryptoHelper. The class also nests two plain data
 * holders.
 */
using System.Data;
using System.IO;
using System.Security.Cryptography;
namespace QuadeRix
{
	/// <summary>
	/// Hashing filter. Data written to it is passed on to the wrapped stream
	/// and added to the hash at the same time.
	/// </summary>
	internal sealed class HashingStream : StreamWrapper

	{
		internal HashingStream(string algorithm, StreamWrapper inner) : this(SocketConnectionBase.CreateHashAlgorithm<string>(algorithm, 163, '\u008B'), inner)
		{
		}

		internal HashingStream(HashAlgorithm algorithm, StreamWrapper inner)
		{
			this.state = new ChangeUserDialog.HashState();
			this.hashFinished = false;
			this.state.hasher = algorithm;
			this.state.state = inner;
		}

		/// <summary>
		/// Only the low 8 bits are written, so 0x1FF becomes the single byte 0xFF.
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

		/// <summary>
		/// The inner stream is written before hashing, so a failing write leaves the hash
		/// untouched. A CryptographicException while hashing surfaces as IOException after the data
		/// has already gone out.
		/// </summary>
		public override void WriteBlock(byte[] buffer, int offset, int count)
		{
			this.state.state.WriteBlock(buffer, offset, count);
			try
			{
				ProviderCommand.TransformChunk<HashAlgorithm>(this.state.hasher, buffer, offset, count, buffer, offset, 582, 574);
			}
			catch (CryptographicException)
			{
				throw new IOException("Could not compute hash.");
			}
		}

		/// <summary>
		/// Finishes with an empty final block. hashFinished is set in finally, so a failed finish
		/// is not retried by GetHash or Flush.
		/// </summary>
		private void FinishHash()
		{
			try
			{
				MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(this.state.hasher, EdiConstants2.EmptyBytes, 0, 0, 635, 568);
			}
			catch (CryptographicException)
			{
				throw new ConnectionException(751, "Could not compute hash.");
			}
			finally
			{
				this.hashFinished = true;
			}
		}

		public byte[] GetHash()
		{
			if (!this.hashFinished)
			{
				this.FinishHash();
			}
			return CryptoHelper.GetHashValue(this.state.hasher);
		}

		public override void Close()
		{
			this.state.state.Close();
		}

		public override void Flush()
		{
			this.Close();
			this.state.state.Flush();
			if (!this.hashFinished)
			{
				this.FinishHash();
			}
		}
		private bool hashFinished;

		/// <summary>
		/// Holds the hash algorithm and the inner stream.
		/// </summary>
		private ChangeUserDialog.HashState state;

		internal sealed class ParseContext
		{
			internal DnsClientBase Reader;

			internal IRowWriter Writer;
		}

		/// <summary>
		/// Plain data holder for a parameter's type, name, direction, value, precision, scale and
		/// nullability.
		/// </summary>
		internal sealed class ParamSpec
		{
			internal DbType ParamType;

			internal bool IsOutput;

			internal string ParamName;

			internal ParameterDirection Direction;

			internal object Value;

			internal byte Precision;

			internal byte Scale;

			internal bool IsNullable;
		}
	}
}
