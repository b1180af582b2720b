namespace QuadeRix
{
	/// <summary>
	/// The events an OlapCubeCommand raises to its owner (RemoteSession): a read finished, a
	/// result code with its text, and a log line. Certificate events come through IClientSession.
	/// </summary>
	internal interface ISessionService : IClientSession
	{
		void OnStop();

		void OnSettingChanged(int code, string message);

		void OnNotify(string message);
	}
}
