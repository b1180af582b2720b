/*
 * An exception derived from MelmeTro's RSBException that passes a code, a message and optional
 * details to the base, plus static helpers that resize a control and compare two dates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class BrisaRoConnectException : MelmeTro.RSBException
	{
		internal BrisaRoConnectException(string code, string message) : base(code, message)
		{
		}

		internal BrisaRoConnectException(string code, string message, string details) : base(code, message, details)
		{
		}

		/// <summary>
		/// Wraps another RSBException, taking the code and message from helper calls on it and
		/// reusing its details.
		/// </summary>
		internal BrisaRoConnectException(MelmeTro.RSBException inner) : base(ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(inner, 993, 1007), TarArchiveComponent.GetExceptionMessage<MelmeTro.RSBException>(inner, 455, 462), inner.GetDetails())
		{
		}

		internal static void SetControlSize<T0>(T0 control, Size size, char tag, short marker) where T0 : Control
		{
			control.Size = size;
		}

		internal static int CompareDates(DateTime first, DateTime second, int tag, char marker)
		{
			// Negative when first is earlier, zero when equal, positive when later.
			return DateTime.Compare(first, second);
		}
	}
}
