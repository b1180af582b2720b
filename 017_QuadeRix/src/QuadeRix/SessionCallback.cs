namespace QuadeRix
{
	/// <summary>
	/// The events an OftpSession2 raises to the client that owns it (MelmeTroClient3), which passes
	/// them on to its listener.
	/// </summary>
	public interface SessionCallback
	{
		/// <summary>A file was marked for restart (the name and the restart marker).</summary>
		void NotifyMessage(string message, int level);

		/// <summary>An end response: file name, date, file id, destination, originator, creator,
		/// reason code, reason text, hashes, signature, direction.</summary>
		void NotifyProgress(string first, string second, string third, string fourth, string fifth, string sixth, int number, string seventh, string[] values, string eighth, int count);

		/// <summary>A transfer ended.</summary>
		void NotifyTransfer(int direction, string first, string second, string third, string fourth, long size, string fifth, bool[] flags);

		/// <summary>An error.</summary>
		void NotifyItem(int code, string text);

		/// <summary>A protocol packet sent or received.</summary>
		void NotifyDataChunk(int direction, byte[] data, int length, string text);

		/// <summary>A transfer starts.</summary>
		void NotifyListing(int code, string[] values, string first, string second, string third, string fourth);

		/// <summary>Transfer progress.</summary>
		void NotifyTransferCompleted(int direction, string first, string second, string third, string fourth, long size, byte[] data);
	}
}
