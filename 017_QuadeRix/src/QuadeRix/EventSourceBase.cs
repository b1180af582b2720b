namespace QuadeRix
{
	/// <summary>
	/// The component that owns an AS2 sender and raises the sender's events as its own: As2Sender2
	/// hands its error, closed, result, header, transfer start and end, and transfer progress
	/// events to its owner through these members. A component that raises none of them keeps the
	/// defaults, which drop the event.
	/// </summary>
	internal abstract class EventSourceBase
	{
		internal virtual void OO(int code, string description)
		{
		}

		internal virtual void OY(int code, string description)
		{
		}

		internal virtual void OB(int code, string description)
		{
		}

		internal virtual void Od(string name, string value)
		{
		}

		internal virtual void BB(int direction)
		{
		}

		internal virtual void BY(int direction)
		{
		}

		internal virtual void W(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
		}
	}
}
