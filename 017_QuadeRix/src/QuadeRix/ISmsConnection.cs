namespace QuadeRix
{
	/// <summary>
	/// The role of the SMS component (SmsClient), which hands itself to its SMPP engine as owner;
	/// nothing calls a member through it.
	/// </summary>
	internal interface ISmsConnection
	{
	}
}
