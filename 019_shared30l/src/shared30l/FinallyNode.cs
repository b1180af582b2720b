using System;

namespace shared30l
{
	/// <summary>
	/// Define the rsb:finally node.
	/// </summary>
	internal sealed class FinallyNode : IProcessor {
		#region Construction

		private XPathNode m_pMV;


		/// <summary>
		/// Define the rsb:finally node.
		/// </summary>
		/// <param name="mv">The node to use.</param>
		public FinallyNode(XPathNode mv) {
			m_pMV = mv;

			// The parent's tag is built first so the parent is ready before it is checked.
			TagParserFactory.CreateTag(m_pMV.GetParent());
			// rsb:finally is accepted only under call, try, render or script; any other parent
			// makes construction fail.
			if (StringChecks.p(m_pMV.GetParent().GetBaseUri(), "call", 559, 588) == false 
				&& StringChecks.p(m_pMV.GetParent().GetBaseUri(), "try", 927, 1020) == false 
				&& StringChecks.p(m_pMV.GetParent().GetBaseUri(), "render", 658, 753) == false
				&& StringChecks.p(m_pMV.GetParent().GetBaseUri(), "script", 43, 72) == false) {
				throw new RssScriptException("rsb:finally", "rsb:finally is not allowed as a child of " + m_pMV.GetParent().GetLocalName() + ".", m_pMV);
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
				// Children without a processor tag are skipped.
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
			// The signature text is always empty, so the children of a finally block never
			// contribute to a script's signed content.
			String strRet = "";
			return strRet;
		}

		internal static void CopyBytes(nint source, byte[] destination, int startIndex, int length, int key1, int key2) {
			System.Runtime.InteropServices.Marshal.Copy(source, destination, startIndex, length);
		}
	}
}
