/*
 * StreamAdapter is a CalDavConnection built from owner and config, with a nested StreamBuffers
 * holding three TextBuffer2 references.
 */
namespace QuadeRix
{
	internal sealed class StreamAdapter : CalDavConnection
	{
	    public StreamAdapter(object owner, object config) : base(owner, config)
		{
		}
	
	    #region Nested Types
	
	    internal sealed class StreamBuffers
		{
		    internal TextBuffer2 Primary;
		    internal TextBuffer2 Secondary;
		    internal TextBuffer2 Tertiary;
	
		    internal StreamBuffers()
		    {
		    }
		}
	    #endregion
	}
}
