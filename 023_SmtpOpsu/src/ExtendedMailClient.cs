/*
 * Extends MailClient: its constructors pass an optional ISmtpHost, cast to ISmtpOperation, to the
 * base as the event target; the static helpers ignore their trailing int arguments.
 */
namespace SmtpOpsu
{
    internal class ExtendedMailClient : MailClient
    {
    	internal static int ComputeMinimum(int a, int c, int d, int e) { return System.Math.Min(a, c); }
    	internal static long ComputeMinimum(long a, long c, int d, int e) { return System.Math.Min(a, c); }
    	/// <summary>
    	/// AddHours returns a new DateTime, so the ref argument itself stays unchanged.
    	/// </summary>
    	internal static System.DateTime AddTime(ref System.DateTime a, int hours, int d, int e) { return a.AddHours(hours); }

        public ExtendedMailClient()
            : this((ISmtpHost)null)
        {
        }

        public ExtendedMailClient(ISmtpHost host)
            : base((ISmtpOperation)host)
        {
        }

        internal sealed class ConnectionState
        {
            internal BigNum connection;

            internal ConnectionState()
            {
            }
        }
    }
}
