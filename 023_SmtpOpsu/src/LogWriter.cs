/*
 * Declares text and data events; the bool[] accept lets a handler pass a value back.
 */
using System;

namespace SmtpOpsu
{
	internal interface LogWriter
	{
		void RaiseTextEvent(String text);

		void RaiseDataEvent(byte[] data, String subject, String issuer, String status, bool[] accept);
	}
}
