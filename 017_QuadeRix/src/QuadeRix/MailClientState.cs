namespace QuadeRix
{
	/// <summary>Holder of the mail session MailClient2 wraps.</summary>
	internal sealed class MailClientState
	{
		internal struct SessionHolder
		{
			internal FileStreamProcessorBase Session;
		}
	}
}
