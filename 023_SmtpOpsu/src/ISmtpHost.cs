namespace SmtpOpsu
{
	// An operation that hosts a mail client; ExtendedMailClient takes its events through ISmtpOperation.
	public interface ISmtpHost
	{
	}
}
