/*
 * Holds the fields of one remote listing entry, plus static helpers that forward to object.Equals,
 * DateTime.AddDays and Assembly.CodeBase, and two nested field-only holders: one for a port value,
 * one for per-transfer outcome data.
 */
using System;
using System.IO;
using System.Reflection;
using MelmeTro;


namespace SFTPConnector10U
{
	internal sealed class RemoteFileInfo
	{
		public string Parent;
		public string Name;
		public long Size;
		public string Path;
		public bool IsDirectory;

		/// <summary>
		/// Only a and b affect the result; the char and int parameters are never read, and a null a
		/// throws when Equals is called on it.
		/// </summary>
		internal static bool AreEqual<T0, T1>(T0 a, T1 b, char c, int e)
		{
			return ((object)a).Equals((object)b);
		}

		internal static DateTime AddDaysTo(ref DateTime a, double b, char c, int e)
		{
			return a.AddDays(b);
		}

		internal static string GetCodeBase<T0>(T0 a, int b, char c) where T0 : System.Reflection.Assembly
		{
			return a.CodeBase;
		}

		internal sealed class PortHolder
		{
			internal ushort Value;
		}

		internal sealed class TransferOptions
		{
			internal string Host;
			internal string Filename;
			internal string Status;
			internal bool Succeeded;
			internal string ErrorMessage;
			internal bool Retry;
		}
	}
}
