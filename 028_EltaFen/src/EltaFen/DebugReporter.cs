/*
 * Forwards three popped bus values to the current responder, but only when the context's options
 * ask for debug output; also exposes a generic hash-size getter.
 */
using System.Security.Cryptography;
using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class DebugReporter : my
	{
		public void SendDebugInfo(BusContext b)
		{
			string resource = (string)b.Options.l;
			// Only the exact, case-sensitive value "debug" continues; returning here happens
			// before any pop, so the bus is left untouched.
			if (resource == null || resource != "debug") return;

			object item = b.PopItem();
			object scope = b.PopScope();
			object output = b.PopOutput();

			try
			{
				// The item and scope are cast directly, so a non-FeedData value throws
				// InvalidCastException, while the output goes through as and becomes null instead.
				b.NotifyCurrentResponder((FeedData)item);
				b.NotifyCurrentResponder((FeedData)scope);
				b.NotifyCurrentResponder(output as FeedData);
			}
			catch (RSBException)
			{
				
			}

		}

		public DebugReporter()
		{
		}

		/// <summary>
		/// Returns the hash size in bits, as HashAlgorithm reports it.
		/// </summary>
		internal static int GetHashSize<T0>(T0 algorithm, char code, char flag) where T0 : HashAlgorithm
		{
			return algorithm.HashSize;
		}
	}

}
