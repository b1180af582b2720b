namespace QuadeRix
{
	/// <summary>
	/// The owner of an SAP client connection (SessionWrapper): the connection hands it the raw
	/// data it traces, its log lines and the results of its calls, besides the IClientSession
	/// events.
	/// </summary>
	internal interface ISessionHandle : IClientSession
	{
		void OnNamedBytes(string name, byte[] data);

		void OnTarget(string text);

		void OnSubmitText(int code, string text);
	}
}
