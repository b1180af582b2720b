using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class SessionAdapter : ResponseReader
	{
	    public SessionAdapter(object owner, object config) : base(owner, config)
		{
		}
	
	    #region Nested Types
	
	    [StructLayout(LayoutKind.Auto)]
	    internal struct SessionEntry
		{
		    internal SshCommandChannel Key;
		    internal IPublicStreamSink Value;
		}
	    #endregion
	}
}
