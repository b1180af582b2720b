namespace QuadeRix
{
	/// <summary>
	/// The events a message sender raises to the wrapper that owns it (ProtocolConfigurator): an
	/// error (QV), a record (uJ), a header pair (Qf), a value (QR), completion (OZ), progress (BO)
	/// and the end (Yi); the data and text events are IClientSession's J and uN.
	/// </summary>
	internal interface ProtocolBase : IClientSession
	{
		void QV(int code, string text);
		void uJ(string name, int code, string text);
		void Qf(string name, string value);
		void QR(int code, string text);
		void OZ();
		void BO(long value);
		void Yi();
	}
}
