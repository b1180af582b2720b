/*
 * Supplies an abstract message sink whose every callback is an empty virtual method, so a subclass
 * overrides only the notifications it cares about and all others do nothing.
 */
namespace QuadeRix
{
	/// <summary>
	/// Being abstract, it can only be used through a subclass, even though it declares no abstract
	/// members.
	/// </summary>
	public abstract class ProtocolListener: IQueueMessageSink
	{
		public virtual void OnTaggedMessage(string tag,int code,string message)
		{
		}
		public virtual void OnCountChanged(int count)
		{
		}
		public virtual void OnCodedText(int code,string text)
		{
		}
		public virtual void OnTextReceived(string text)
		{
		}
		public virtual void OnNamedList(string name,string value,string[] items)
		{
		}
		public virtual void OnCodedError(int code,string message)
		{
		}
		public virtual void OnLargeValue(long value,int flags)
		{
		}
		public virtual void OnBinaryBlock(byte[] data,string name,string type,string encoding,bool[] flags)
		{
		}
		public virtual void OnLabelChanged(string label)
		{
		}
		public virtual void OnIndexChanged(int index)
		{
		}
		public virtual void OnKeyChanged(string key)
		{
		}
		public virtual void OnRangeUpdate(int index,long offset,int length)
		{
		}
	}
}
