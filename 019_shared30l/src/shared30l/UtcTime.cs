/*
 * Adds nothing to Asn1ObjectIdentifier except two static pass-throughs: one adds seconds to a date
 * and one decodes bytes with an Encoding.
 */
using System;
using System.Text;

namespace shared30l
{
	internal sealed class UtcTime : Asn1ObjectIdentifier
	{
		public UtcTime()
		{
		}

		internal static DateTime AddSecondsTo(ref DateTime date, double seconds, int keyA, int keyB)
		{
			return date.AddSeconds(seconds);
		}

		internal static string DecodeString(Encoding encoding, byte[] bytes, int keyA, int keyB)
		{
			return encoding.GetString(bytes);
		}
	}
}
