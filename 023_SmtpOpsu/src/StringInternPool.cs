/*
 * Returns one shared string instance for each distinct run of characters taken from a
 * StringBuilder, using a chained hash table. Intern hashes the range and walks that bucket's
 * chain, checking the stored hash and then the characters. Only on a miss does it allocate a
 * string and pass it to Add, which pushes a new node at the chain head and may call Rehash. The
 * state object holds the bucket mask in Minor, the entry count in Major and the hash seed in
 * Revision.
 */
namespace SmtpOpsu
{
	using System;
	using System.Text;
	using System.Security;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;

	using nsoftware.Sys;
	using nsoftware.Sys.Internal.Public;

	internal sealed class StringInternPool
	{
		private PoolBucket[] buckets;
		private RecordEncoder.VersionInfo state = new RecordEncoder.VersionInfo();

		public StringInternPool()
		{
			// Minor is the bucket mask. It is 31 here for a 32-slot array, and the length stays a
			// power of two, so hash & Minor always lands inside the array.
			this.state.Minor = 31;

			this.buckets = new PoolBucket[this.state.Minor + 1];
			this.state.Revision = SignedFieldSet.GetStatusCode('Ǟ', 'Ʒ');
		}

		public string Intern(StringBuilder builder, int start, int end)
		{
			int length = end - start;

			// Empty or reversed ranges (end <= start) return "" without touching the table.
			if (length <= 0)
				return "";

			/* compute hashcode */
			int hash = this.state.Revision + length;

			for (int i = start; i < end; i++)
				hash += builder[i] ^ (hash << 7);

			// These shifts fold high bits into the low bits, which matter because only hash & mask
			// picks the bucket. A hash that wrapped negative still gives a valid index, since the
			// mask is non-negative.
			hash = hash - (hash >> 17);
			hash = hash - (hash >> 11);
			hash = hash - (hash >> 5);

			PoolBucket entry = this.buckets[hash & this.state.Minor];

			while (entry != null)
			{
				if (entry.Hash == hash && StringInternPool.Matches(entry.Value, builder, start, end))
					return entry.Value;

				entry = entry.Next;
			}

			string value = builder.ToString(start, length);

			return this.Add(value, hash);
		}

		private string Add(string value, int hash)
		{
			int index = hash & this.state.Minor;
			PoolBucket entry = new PoolBucket(value, hash, this.buckets[index]);

			this.buckets[index] = entry;

			// Major is read before it is incremented, so the table grows when the count already
			// stored equals the mask, which is roughly one entry per bucket.
			int count = this.state.Major++;
			if (count == this.state.Minor)
			{
				this.Rehash();
			}

			return value;
		}

		private void Rehash()
		{
			// Example: mask 31 becomes 63 with a 64-slot array, and an entry with hash 37 moves
			// from bucket 5 (37 & 31) to bucket 37 (37 & 63). Nodes are relinked rather than
			// copied, so chain order may reverse.
			int mask = (this.state.Minor << 1) + 1;
			PoolBucket[] resized = new PoolBucket[mask + 1];
			PoolBucket[] current = this.buckets;

			for (int i = 0; i < current.Length; i++) {
				var entry = current[i];

				while (entry != null)
				{
					var index = entry.Hash & mask;
					var next = entry.Next;

					entry.Next = resized[index];
					resized[index] = entry;

					entry = next;
				}
			}

			this.buckets = resized;
			this.state.Minor = mask;
		}

		public static bool Matches(string value, StringBuilder builder, int start, int end)
		{
			int length = end - start;
			if (length != value.Length)
				return false;

			for (int i = 0; i < length; i++)
			{
				if (value[i] != builder[start + i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Here and in the helpers below, key1 and key2 are ignored, and each method just forwards
		/// to the named framework or RtlLib call.
		/// </summary>
		internal static Encoding GetEncodingByCodePage(int codePage, int key1, char key2)
		{
			return Encoding.GetEncoding(codePage);
		}

		internal static Type GetTypeOf<T0>(T0 value, short key1, short key2)
		{
			return ((object)value).GetType();
		}

		internal static long MinOf(long first, long second, int key1, char key2)
		{
			return Math.Min(first, second);
		}

		internal static void ShutdownSocket<T0>(T0 socket, SocketShutdown how, int key1, char key2) where T0 : Socket
		{
			socket.Shutdown(how);
		}

		/// <summary>
		/// A chain node. Next points to the node that was the bucket head when this one was added,
		/// or to whichever node Rehash put ahead of it.
		/// </summary>
		internal sealed class PoolBucket
		{
			public string Value;
			public int Hash;
			public PoolBucket Next;

			public PoolBucket(string value, int hash, PoolBucket next)
			{
				this.Value = value;
				this.Hash = hash;
				this.Next = next;
			}

			internal static int GetKeySize<T0>(T0 algorithm, char key1, char key2) where T0 : SymmetricAlgorithm
			{
				return algorithm.KeySize;
			}

			internal static string ToBaseString(long value, int toBase, short key1, char key2)
			{
				return Convert.ToString(value, toBase);
			}

			internal static DateTime AddMillis(ref DateTime time, double milliseconds, short key1, int key2)
			{
				return time.AddMilliseconds(milliseconds);
			}

			internal static bool ConvertFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime, int key1, int key2)
			{
				return RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
			}

			internal sealed class RsaKeyHolder
			{
				internal RSAParameters RsaParameters;
			}

			internal sealed class ConnectionState
			{
				internal Certificate certificate;
				internal int code;
				internal int count;
				internal string name;
				internal string value;
				internal string text;
				internal string detail;
				internal bool enabled;
				internal string label;
				internal string note;
			}
		}
	}
}
