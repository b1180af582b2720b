namespace MelmeTro.AppOps
{
	using QuadeRix;

	/// <summary>
	/// The appSetAppLogs operation; the AS1 message sender keeps its run state in the holder below.
	/// </summary>
	internal sealed partial class SetAppLogs
	{
		/// <summary>
		/// Provider receives the MDN over POP3 and Transaction sends the message over SMTP;
		/// Parameters is the owner that hears the sender's events. Text is the generated
		/// Message-ID, Buffer the message bytes, Name and Value the InSitu settings read by config.
		/// </summary>
		internal sealed class AppLogExecState
		{
			internal PgpHashProcessorBase Provider;
			internal FileStreamProcessorBase Transaction;
			internal ProtocolBase Parameters;
			internal string Text;
			internal byte[] Buffer;
			internal string Name;
			internal string Value;
		}
	}
}
