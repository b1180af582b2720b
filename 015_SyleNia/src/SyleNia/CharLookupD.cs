/*
 * Event arguments that carry one message string, stored in a holder's Payload and read back only
 * if it is a string.
 */
using System;

namespace SyleNia
{
  internal sealed class CharLookupD : EventArgs
  {
	private Transcoder.Holder holder;

	public CharLookupD(string message)
	{
	  Message = message;
	}

	public string Message
	{
	  get
	  {
		return holder.Payload as string;
	  }
	  set
	  {
		holder.Payload = value;
	  }
	}
  }
}
