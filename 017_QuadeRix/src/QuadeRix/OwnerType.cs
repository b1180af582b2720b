using System;

namespace QuadeRix
{
	/// <summary>
	/// The host part of an address.
	/// </summary>
	internal sealed class OwnerType
	{
		internal sealed class ClientState {
			internal TextBuffer2 b, I, L, M, y;
			internal bool e, h;
			internal IRecordWriter2 r;
			internal string[] s;
		}
		internal static string l<T0>(T0 uri, int key1, int key2) where T0 : Uri
		{
			return uri.Host;
		}
	}
}
