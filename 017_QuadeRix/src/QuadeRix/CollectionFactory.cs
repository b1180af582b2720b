using System;
using System.Collections;
using System.Net;
using System.Threading;

namespace QuadeRix
{
	/// <summary>
	/// Base of the mask generation functions (Pkcs12DeriveBytes): GetBytes gives a mask of the
	/// given length from a seed. Also copies lists for their callers, and holds the settings of a
	/// socket connection (SocketConnection2).
	/// </summary>
	internal abstract class CollectionFactory
	{
		public abstract byte[] GetBytes(byte[] seed, int length);

		/// <summary>A copy of the list, of the list's own type.</summary>
		internal static ArrayList M<T0>(T0 list, int key1, int key2) where T0 : ArrayList
		{
			return (ArrayList)list.Clone();
		}

		internal static ArrayList CloneList<T0>(T0 list, int key1, int key2) where T0 : ArrayList
		{
			return (ArrayList)list.Clone();
		}

		/// <summary>Settings of a socket connection: i the remote and Q the local address once
		/// resolved, u the token of a running resolution, O IPv6, Y no delay, B the keep-alive
		/// time, d set while a connect is in progress, J and s the poll and connect callbacks.</summary>
		internal struct ConnectionOptions
		{
			internal IPAddress i;

			internal object u;

			internal IPAddress Q;

			internal bool O;

			internal bool Y;

			internal int B;

			internal bool d;

			internal WaitCallback J;

			internal WaitCallback s;
		}
	}
}
