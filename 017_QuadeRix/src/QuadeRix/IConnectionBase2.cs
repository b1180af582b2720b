namespace QuadeRix
{
	/// <summary>
	/// The owner of an IdocSchemaGenerator (RemoteSessionClient, and BusConnection5 whose events
	/// come in the same order), told of what the generator reads and of its connection: the
	/// control record header, the end of a segment, errors, each field's name and value, the
	/// server certificate to accept, the TLS status, the start of a segment, and log lines.
	/// </summary>
	internal interface IConnectionBase2
	{
		void WriteHeader(string text);

		void EndElement(string name);

		void OnResult(int code, string description);

		void AddElement(string name, string value);

		void SendBuffer(byte[] data, string first, string second, string third, bool[] flags);

		void SetName(string text);

		void BeginElement(string name, string value);

		void WriteLog(string text);
	}
}
