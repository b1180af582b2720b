namespace HttpOpsl
{
	internal sealed class CacheItem
	{
		public CipherSuite Backend;
		private int m_serverType;
		private long m_sequenceNum;
		private KeyDerivation.FlagHolder m_cancelToken;
		/// <summary>
		/// Selects the cipher suite with the given id.
		/// </summary>
		public void SelectBackend(int suiteId)
		{
			this.Backend = CipherSuite.FindSuite(suiteId);
		}
		/// <summary>
		/// Uses a copy of the given cipher suite.
		/// </summary>
		public void AssignBackend(CipherSuite suite)
		{
			// The copy keeps later key, IV and MAC changes on this item from reaching the suite
			// that was passed in.
			this.Backend = suite.CreateCopy();
		}
		/// <summary>
		/// Returns the current slot.
		/// </summary>
		public int GetSlot()
		{

			return m_serverType;
		}
		/// <summary>
		/// Sets the current slot.
		/// </summary>
		/// <param name="value"></param>
		public void SetSlot(int value)
		{
			this.m_serverType = value;
		}
		/// <summary>
		/// Sets the flag and resets the sequence counter.
		/// </summary>
		public void Reset()
		{
			// Resetting the counter here means the next NextSequence call returns 0 again.
			this.m_cancelToken.Enabled = true;
			this.m_sequenceNum = 0L;
		}
		/// <summary>
		/// Indicates whether the flag has been set.
		/// </summary>
		public bool IsFlagged()
		{
			return this.m_cancelToken.Enabled;
		}
		/// <summary>
		/// Returns the current sequence number and advances the counter.
		/// </summary>
		public long NextSequence()
		{
			// Post-increment: a new or reset item hands out 0 first, then 1, 2 and so on.
			return this.m_sequenceNum++;
		}
		/// <summary>
		/// Passes the bytes to the cipher suite as its MAC key.
		/// </summary>
		/// <param name="bytes"></param>
		public void StoreBytes(byte[] bytes)
		{
			this.Backend.SetMacKey(bytes);
		}
		/// <summary>
		/// Passes the key and IV to the cipher suite.
		/// </summary>
		/// <param name="bytes"></param>
		public void StorePair(byte[] bytes, byte[] iv)
		{
			this.Backend.SetKeyAndIv(bytes, iv);
		}
		/// <summary>
		/// Passes the bytes to the cipher suite as its IV.
		/// </summary>
		/// <param name="bytes"></param>
		public void PutBytes(byte[] bytes)
		{
			this.Backend.SetIv(bytes);
		}
		/// <summary>
		/// Returns the IV of the cipher suite.
		/// </summary>
		public byte[] ToBytes()
		{
			return this.Backend.GetIv();
		}

		/// <summary>
		/// An item starts unflagged with its counter at 0; Backend stays null until SelectBackend
		/// or AssignBackend runs, and the key, IV and MAC methods need it set.
		/// </summary>
		public CacheItem()
		{
			this.m_cancelToken = new KeyDerivation.FlagHolder();
			this.m_cancelToken.Enabled = false;
			this.m_sequenceNum = 0L;
		}
	}
}
