namespace QuadeRix
{
	/// <summary>
	/// The component that owns a connection engine and raises the engine's events as its own:
	/// GisbSender hands its connected, disconnected, error, header, transfer and SSL events to its
	/// owner (EdiClient) through these members. A component whose engine raises none of them
	/// keeps the defaults, which drop the event.
	/// </summary>
	internal abstract class ComponentBase
	{
		internal virtual void Of(int code, string description)
		{
		}

		internal virtual void OV(int code, string description)
		{
		}

		internal virtual void OZ(int code, string description)
		{
		}

		internal virtual void Yi(string name, string value)
		{
		}

		internal virtual void uJ(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
		}

		/// <summary>The SSL status goes to the owner's IClientSession member.</summary>
		internal void uN(string message)
		{
			((IClientSession)this).uN(message);
		}
	}
}
