using System;


namespace shared30l
{
	/// <summary>
	/// Define the rsb:first node.
	/// </summary>
	internal sealed class FirstNode : IProcessor {
		#region Construction

		private XPathNode m_pMV;


		/// <summary>
		/// Define the rsb:first node.
		/// </summary>
		/// <param name="mv">The node to use.</param>
		public FirstNode(XPathNode mv) {
			m_pMV = mv;

			TagParserFactory.CreateTag(m_pMV.GetParent());
			// Unlike finally, this check is on the parent's tag type, not its name.
			if (m_pMV.GetParent().Tag is RsbCallHandler == false
				&& m_pMV.GetParent().Tag is ItemEnumerator == false) {
				throw new RssScriptException("rsb:first", "rsb:first can only be within rsb:call or rsb:enum.", m_pMV);
			}
			if (mv.Attributes != null && mv.Attributes.nU() != 0) {
				throw new RssScriptException("rsb:first", "rsb:first should not have any attributes.", m_pMV);
			}
		}
		#endregion

		/// <summary>
		/// Process the child nodes.
		/// </summary>
		/// <param name="session">The session to use in processing the child nodes.</param>
		public void Process(QuerySession session) {
			// The session's error handler is invoked before any child runs.
			session.InvokeErrorHandler();
			session.SetDepth(m_pMV.Depth);
			StringList vcChildren = m_pMV.ToList();
			AttributeEnumerator e = vcChildren.nt();
			while(e.nl()) {
				XPathNode child = (XPathNode) e.nU();
				IProcessor childless = (IProcessor) child.Tag;
				if (childless != null) {
					// This is just a normal object. Process it and move on.
					childless.Process(session);
				}
			}
		}


		/// <summary>
		/// Retrieve the signature on this object.
		/// </summary>
		/// <returns>The signature on the object.</returns>
		public string GetProcessName() {
			// The signature text is the concatenation of the children's signature texts, in
			// document order, skipping children without a tag.
			String strRet = "";

			StringList vcChildren = m_pMV.ToList();
			AttributeEnumerator e = vcChildren.nt();
			while(e.nl()) {
				XPathNode child = (XPathNode) e.nU();
				IProcessor childless = (IProcessor) child.Tag;
				if (childless != null) {
					strRet = strRet + childless.GetProcessName();
				}
			}

			return strRet;
		}
	}
}
