/*
 * Contracts for writing primitive values and entries to a stream, for an output sink with naming
 * and lifecycle calls, and for a checksum that is fed byte ranges and read as raw bytes or as a
 * number.
 */
namespace App.Metadata
{
	internal interface IStreamWriter
	{
		void WriteInt32(int value);
		void WriteBool(bool value);
		void WriteValue(EntryHeader header);
		void Flush();
		void WriteFlag(bool value);
		void WriteBytes(byte[] buffer, int offset, int count);
		void WriteLength(int length);
		void Close();
		void Finish();
		void WriteString(string value);
		void WriteInt64(long value);
	}

	internal interface IOutputSink
	{
		void SetFlag(bool value);
		void WriteBuffer(byte[] buffer, int offset, int count);
		void SetLevel(int level);
		void Reset();
		void Commit();
		void SetName(string name);
		bool HasName(string name);
		void Begin();
		bool IsActive();
	}

	internal interface IChecksumProvider
	{
		/// <summary>
		/// Data is supplied as a buffer slice, so the provider can be fed chunk by chunk before it
		/// is read.
		/// </summary>
		void Append(byte[] buffer, int offset, int count);
		byte[] GetDigest();
		/// <summary>
		/// Returned as a long, so a 32-bit checksum stays non-negative.
		/// </summary>
		long GetChecksum();
	}
}
