using MelmeTro;


namespace FormulaEngine {
/**
 * <strong>DeprecatedPipeRule</strong> is a wrapper class of metadata about the 'pipe' tag.
 */
internal sealed class DeprecatedPipeRule : RsbCallElement, ElementHandlerBase, IFeedHost {

	/**
	 * Creates a new DeprecatedPipeRule instance.
	 * @param element
	 */
	public DeprecatedPipeRule(XmlNode element) : base(element) {
		throw new LocatedScriptException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.", node);
	}

	public override void Execute(FeedContext context) {
		throw new RSBException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.");
	}
}
}
