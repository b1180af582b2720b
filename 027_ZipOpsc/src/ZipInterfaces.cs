/*
 * Declares the callback and helper contracts used by the archive readers. IZipEvents and
 * ITarEvents list the same callbacks, except FirePassword, which only IZipEvents has. That lets
 * one class implement both with a single set of methods.
 */
using System;
namespace ZipOpsc 
{
	/// <summary>
	/// Declared without an access modifier, so it is internal to its assembly.
	/// </summary>
	interface IZipEvents {
		void FireBeginFile(int Index, bool[] skip);
		void FireEndFile(int Index);
		void FireError(String Description, int errorCode, int Index, String Filename, bool[] ignore);
		void FireOverwrite(String[] Filename, bool[] Overwrite);
		void FirePassword(int index, String[] password);
		void FireProgress(byte[] Data, String Filename, long TotalIn, int Percent);
	}
	
	sealed class LookupTables {
		/// <summary>
		/// Static and unassigned here, so it holds null until some code sets it, and every user
		/// shares that one array.
		/// </summary>
		internal static int[] Table;
	}
	
	interface ITarEvents {
		void FireBeginFile(int Index, bool[] skip);
		void FireEndFile(int Index);
		void FireError(String Description, int errorCode, int Index, String Filename, bool[] ignore);
		void FireOverwrite(String[] Filename, bool[] Overwrite);
		void FireProgress(byte[] Data, String Filename, long TotalIn, int Percent);
	}
	
	interface IRecordWriter {
		void SetLevel(int index);
		void SetFlag(bool skip);
		void SetMode(FenreNix.ZipEntryOptions2 directories);
		void Reset();
		void SetEnabled(bool force);
		void WriteBytes(byte[] Data, int Offset, int Count);
		void WriteInt(int index);
		void Flush();
		void Close();
		void WriteString(String filename);
		void WriteLong(long totalIn);
	}
	
	interface IBlockStream {
		void WriteBlock(byte[] Data, int Offset, int Count);
		byte[] GetBuffer();
		long GetLength();
	}
	
	interface IIndexedSetter {
		void SetName(int Index, String password);
		/// <summary>
		/// This overload differs from the other only in taking no string argument.
		/// </summary>
		void SetName(int index);
	}
	
}
