namespace HttpOpsl
{
	internal sealed class ExpiringEntry
	{
		/// <summary>
		/// Milliseconds: 36,000,000 ms / 3,600,000 ms per hour = 10 hours.
		/// </summary>
		public static long Lifetime = 36000000L;
		private byte[] m_key;
		private byte[] m_hash;
		private Rc4RandomGenerator.EntryMeta m_expiryTime = new Rc4RandomGenerator.EntryMeta();
		public ExpiringEntry(byte[] bytes, byte[] hash)
		{
			this.m_key = bytes;
			this.m_hash = hash;
			// The creation time drives both expiry in IsValid and age ordering in IsOlderThan.
			this.m_expiryTime.C = DateTimeUtility.GetUnixTimeMilliseconds();
		}
		/// <summary>
		/// Returns the key bytes of this entry.
		/// </summary>
		public byte[] GetKey()
		{
			return this.m_key;
		}
		/// <summary>
		/// Returns the value bytes of this entry.
		/// </summary>
		public byte[] GetValue()
		{
			return this.m_hash;
		}
		/// <summary>
		/// Sets the tag stored with this entry.
		/// </summary>
		/// <param name="tag">The tag.</param>
		public void SetTag(string tag)
		{
			this.m_expiryTime.b = tag;
		}
		/// <summary>
		/// Determines whether the given name matches the stored tag.
		/// </summary>
		/// <param name="name">The name to check.</param>
		/// <returns>Returns true if the name matches.</returns>
		public bool MatchesName(string name)
		{
			bool result;
			// A null name never matches, even when no tag has been set.
			if (name != null)
			{
				result = CharsetComparer.y<string, string>(name, this.m_expiryTime.b, 'ͬ', 815);
			}
			else
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Returns the hex form of the key.
		/// </summary>
		public string GetKeyHash()
		{
			return ExpiringEntry.ComputeHash(this.m_key);
		}
		/// <summary>
		/// Determines if the entry has a key and has not outlived its lifetime.
		/// </summary>
		/// <returns>
		/// Returns true if the entry is still valid
		/// </returns>
		public bool IsValid()
		{
			// An entry with a null or empty key is never valid, whatever its age.
			if (this.m_key != null && this.m_key.Length != 0)
			{
				// Strict comparison: an entry created at t ms stops being valid at exactly t +
				// Lifetime.
				return DateTimeUtility.GetUnixTimeMilliseconds() < this.m_expiryTime.C + ExpiringEntry.Lifetime;
			}
			return false;
		}
		/// <summary>
		/// Returns true if this entry was created before the given one, or if none is given.
		/// </summary>
		/// <param name="cachedItem"></param>
		/// <returns></returns>
		public bool IsOlderThan(ExpiringEntry cachedItem)
		{
			bool result;
			// Treating null as newer lets a scan start with no candidate and take the first entry
			// it meets.
			if (cachedItem == null)
			{
				result = true;
			}
			else
			{
				// Equal creation times return false, so among ties the entry seen first stays the
				// oldest.
				result = (this.m_expiryTime.C < cachedItem.m_expiryTime.C);
			}
			return result;
		}
		/// <summary>
		/// Returns the hex string form of the bytes passed.
		/// </summary>
		/// <param name="bytes">
		/// The bytes to convert
		/// </param>
		public static string ComputeHash(byte[] bytes)
		{
			return CertificateCodec.DecodeAsciiOrLatin1(TransferCodec.EncodeHexBytes(bytes, true));
		}
		/// <summary>
		/// Method to determine if the array of bytes is equal to the key stored in the current object.
		/// </summary>
		/// <param name="bytes">
		/// Data to compare
		/// </param>
		/// <returns>
		/// Returns true if the bytes are equal
		/// </returns>
		public bool EqualsKey(byte[] bytes)
		{
			// Throws if bytes is null or the entry's key is null.
			if (bytes.Length != this.m_key.Length)
			{
				return false;
			}
			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] != this.m_key[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
