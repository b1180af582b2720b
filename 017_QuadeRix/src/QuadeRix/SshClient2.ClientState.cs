namespace QuadeRix
{
	internal sealed partial class SshClient2
	{
		/// <summary>The SOAP client engine and the message writer its events go to.</summary>
		internal sealed class ClientState {
			internal ISoapClientEngine engine;
			internal IMessageWriter writer;
		}
	}
}
