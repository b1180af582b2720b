/*
 * Supplies empty default handlers for status, data, warning and completion messages, so a subclass
 * overrides only the callbacks it needs.
 */
namespace QuadeRix
{
  internal abstract class MessageHandlerBase : IConnectionErrorSink
  {
    public virtual void HandleStatus(int 
		code, string 
		message)
    {
    }


    public virtual void HandleData(byte[] 
		data, string 
		name, string 
		value, string 
		type, bool[]
		flags)
    {
    }


    public virtual void HandleWarning(string 
		message)
    {
    }


    public virtual void HandleCompletion(string 
		message)
    {
    }

  }
}
