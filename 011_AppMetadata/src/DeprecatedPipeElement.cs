namespace App.Metadata
{
	/* Deprecated, but old scripts will certainly contain references to
	 * this node, so we continue to recognize it */
	internal sealed class DeprecatedPipeElement : RsbCallOperation, IRsbElement, IItemWriter
	{
		public DeprecatedPipeElement(XmlNode rssb) : base(rssb, false)
		{
			throw new ScriptException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.", Element);
		}

		public override void Execute(RequestContext cxt)
		{
			throw new MelmeTro.RSBException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.");
		}
	}		
}
