namespace QuadeRix
{
	/// <summary>Holder of the mail session MailClient2 wraps.</summary>
	internal sealed class dKY
	{
		internal struct SessionHolder
		{
			internal FileStreamProcessorBase o;
		}
	}
}
