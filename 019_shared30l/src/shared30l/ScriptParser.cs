using System;

using System.IO;

namespace shared30l {
	/// <summary>
	/// Parse functions for scripts
	/// </summary>
	internal sealed class ScriptParser : IParserEvents {
		/// <summary>
		/// The print data that text is currently appended to.
		/// </summary>
		private PrintTemplate m_oPrintData;

		/// <summary>
		/// The errors collected while parsing.
		/// </summary>
		private string m_strErrors;

		/// <summary>
		/// The node that the last print node was added to.
		/// </summary>
		private XPathNode m_oLastPrintNode;

		/// <summary>
		/// The XML source where to find the script.
		/// </summary>
		private string m_strScriptFile;

		private Archive XmlGen;

		public int[] Counter = null;

		/// <summary>
		/// The root node of the parsed script.
		/// </summary>
		public XPathNode Root = null;

		/// <summary>
		/// The script object.
		/// </summary>
		public ScriptBlock Script = null;

		/// <summary>
		/// The name of the last script parsed.
		/// </summary>
		private string m_strFileLoaded = null;

		/// <summary>
		/// Determines if the scripts should have the rsb: namespace.
		/// </summary>
		public bool Strict = true;

		/// <summary>
		/// The text that has not been printed yet.
		/// </summary>
		private string m_strText = "";

		private bool m_bSentPrint = false;

		/// <summary>
		/// The body of the script.
		/// </summary>
		private string m_strScript = "";

		private string m_strNew = null;

		private string m_strSignResult = null;

		private string m_sRootScript = null;

		/// <summary>
		/// An array containing the prefixes that the parser handles.
		/// </summary>
		private static string[] s_astrPluginPrefixes = { "rsb" };

		/// <summary>
		/// Initializes the parser with the script file that it will be parsing
		/// </summary>
		public ScriptParser(string file) {
			if (file != null) {
				m_strScriptFile = WebUtils.ResolveFilePath(null, file);
				m_strFileLoaded = WebUtils.SafeLookup(m_strScriptFile);
			}

			m_oLastPrintNode = null;
			m_oPrintData = null;
		}

		public ScriptParser(string file, string content) {
			m_strScriptFile = file;
			m_strFileLoaded = content;

			m_oLastPrintNode = null;
			m_oPrintData = null;
		}

		/// <summary>
		/// Runs the parsed script.
		/// </summary>
		public void Run(QuerySession session) {
			try {
				if (m_strFileLoaded != null) {
					// The loaded file name is pushed for the whole run and popped in the finally
					// block, on the same condition, so the stack stays balanced even if processing
					// throws.
					session.keyStack.nq(m_strFileLoaded);
				}

				if (Script != null) {
					Script.Process(session);
				}
			}
			finally {
				if (m_strFileLoaded != null) {
					session.keyStack.nq();
				}
			}
		}
	
		/// <summary>
		/// Starts off the parser
		/// </summary>
		private void LoadScript(string strFile) {
			string strScript = WebUtils.ReadFileText(null, strFile);

			Parse(m_strFileLoaded, strFile, strScript, null, null);
		}


		/// <summary>
		/// Adds the given text to a print node.
		/// </summary>
		private void Print(string text) {
			try {
				XPathNode parsedTags = XmlGen.aqh;
				if (parsedTags == null) {
					return;
				}

				XPathNode mvThis;
				// Consecutive text under the same parent is appended to the existing print node
				// rather than creating a new one.
				if (m_oLastPrintNode == parsedTags && m_oPrintData != null) {
					// Just store the text in the PrintData object
					m_oPrintData.AppendText(text);
				}
				else {
					// Create a new node context for this print.
					mvThis = new XPathNode(parsedTags, RssRequestProcessor.OpsNamespace, "rsb:print", "rsb", "print", new StringList(), new StringList(), -1, -1, XmlGen, XmlGen.aqs);

					mvThis.TextValue.nq(text);
					TagParserFactory.CreateTag(mvThis);
					parsedTags.AppendChild(mvThis);

					m_oLastPrintNode = parsedTags;
					m_oPrintData = (PrintTemplate)mvThis.Tag;
				}
			}
			catch(MelmeTro.RSBException e) {
				// Errors are collected here instead of thrown; Parse raises them together once
				// parsing has finished.
				m_strErrors = m_strErrors + "Code: " + MelmeTro.FeedOps.Sort.ReadErrorField(e, 559, 638) + "\nMessage: " + ServiceException.DescribeException(e) + "\n";
			}
		}

		#region Parser events

		/// <summary>
		/// Receive notification of character data.
		/// </summary>
		/// <param name="data">The text.</param>
		public void FireCharacters(byte[] data) {
			if (data == null || data.Length == 0) {
				return;
			}

			string text = ArraySlicer.rT(data);

			// Pending whitespace goes in front of the text, so the whitespace and the text become
			// a single print.
			Print(m_strText + text);

			m_bSentPrint = true;
			m_strText = "";
		}


		/// <summary>
		/// Report a parsed comment declaration.
		/// </summary>
		public void FireComment(string strComment)
		{
		}


		/// <summary>
		/// Receive notification of the end of an element.
		/// </summary>
		/// <param name="namespaceUri">The url of the node</param>
		/// <param name="localname">The name of the element.</param>
		/// <param name="qname">The fully qualified node name.</param>
		public void FireEndElement(string namespaceUri, string localname, string qname, bool empty) {
			if (m_bSentPrint)
			{
				int iTmp;

				// Get rid of a new line if it's at the end.
				iTmp = BufferCopier.K(m_strText, '\n', 43, 34);
				if (iTmp != -1) {
					m_strText = AttributeNameMatcher.o(m_strText, 0,  iTmp);

					if (StringChecks.p(m_strText, "\r", 210, 182)) {
						m_strText = AttributeNameMatcher.o(m_strText, 0, StringChecks.e(m_strText, 374, 277) - 1);
					}
				}

				Print(m_strText);
			}

			m_strText = "";
			m_bSentPrint = false;

			XPathNode mvNode = XmlGen.aqh;
			try {
				TagParserFactory.CreateTag(mvNode);
				if (mvNode.Tag is IncludeNode) {
					// One shared counter array is handed to every include node, so all includes in
					// this parse increment the same count.
					if (Counter == null) {
						Counter = new int[1];
						Counter[0] = 0;
					}
					
					Counter[0]++;
					((IncludeNode)mvNode.Tag).SetIncludeCounts(Counter);
				}

				// The print target is cleared when an element closes, so text after this point
				// starts a new print node.
				if (m_oPrintData != null) {
					m_oPrintData = null;
				}
			}
			catch(MelmeTro.RSBException e) {
				m_strErrors = m_strErrors + MelmeTro.FeedOps.Sort.ReadErrorField(e, 180, 229) + " -- " + MelmeTro.FeedOps.Sort.ReadErrorField(e, 756, 678) + " -- " + ServiceException.DescribeException(e) + "\n";
			}
		}

		/// <summary>
		/// Receive notification of the end of a namespace mapping.
		/// </summary>
		public void FireEndPrefixMapping(string prefix) {
		}


		/// <summary>
		/// Report a fatal XML error.
		/// </summary>
		public void FireError(int domain, string message) {
		}


		/// <summary>
		/// Reports an entity that couldn't be expanded.
		/// </summary>
		public void FireEvalEntity(string name, string[] matches) {
		}


		/// <summary>
		/// Receive notification of ignorable whitespace in element content.
		/// </summary>
		public void FireIgnorableWhitespace(string strText) {
			m_strText += strText;
		}

		/// <summary>
		/// Report a parsed meta declaration.
		/// </summary>
		public void FireMeta(string strMeta) {
			if (strMeta == null || StringChecks.e(strMeta, 97, 2) == 0) {
				return;
			}

			XPathNode aliasMV = XmlGen.aqh;
			try {
				if (aliasMV == null) {
					return;
				}

				XPathNode newMV = new XPathNode(aliasMV, RssRequestProcessor.OpsNamespace, "rsb:print", "rsb", "print", new StringList(), new StringList(), -1, -1, XmlGen, XmlGen.aqs);
				// Meta declarations and processing instructions are re-emitted as literal print
				// text, wrapped in their original delimiters.
				newMV.TextValue.nq("<!" + strMeta + ">");
				TagParserFactory.CreateTag(newMV);
				aliasMV.AppendChild(newMV);
			}
			catch(MelmeTro.RSBException e) {
				m_strErrors = m_strErrors + "Code: " + MelmeTro.FeedOps.Sort.ReadErrorField(e, 59, 106) + "\nMessage: " + ServiceException.DescribeException(e) + "\n";
			}

			m_oPrintData = null;
			m_bSentPrint = true;
		}


		/// <summary>
		/// Receive notification of a processing instruction.
		/// </summary>
		public void FirePI(string strPI)
		{
			if (strPI == null || StringChecks.e(strPI, 277, 374) == 0) {
				return;
			}

			XPathNode aliasMV = XmlGen.aqh;
			try {
				if (aliasMV == null) {
					return;
				}

				XPathNode newMV = new XPathNode(aliasMV, RssRequestProcessor.OpsNamespace, "rsb:print", "rsb", "print", new StringList(), new StringList(), -1, -1, XmlGen, XmlGen.aqs);
				newMV.TextValue.nq("<?" + strPI + "?>");
				TagParserFactory.CreateTag(newMV);
				aliasMV.AppendChild(newMV);
			}
			catch(MelmeTro.RSBException e) {
				m_strErrors = m_strErrors + "Code: " + MelmeTro.FeedOps.Sort.ReadErrorField(e, 219, 138) + "\nMessage: " + ServiceException.DescribeException(e) + "\n";
			}

			m_oPrintData = null;
			m_bSentPrint = true;
		}

		/// <summary>
		/// Report a parsed special section.
		/// </summary>
		public void FireSpecialSection(string strName, string strSS)
		{
		}


		/// <summary>
		/// Receive notification of the beginning of an element.
		/// </summary>
		public void FireStartElement(string namespace_uri, string localname, string qname, bool attrs)
		{
			if (m_bSentPrint)
			{
				int iTmp;

				// Get rid of a new line if it's at the end.
				iTmp = BufferCopier.K(m_strText, '\n', 470, 479);
				if (iTmp != -1) {
					m_strText = AttributeNameMatcher.o(m_strText, 0 , iTmp);

					if (StringChecks.p (m_strText, "\r", 393, 493)) {
						m_strText = AttributeNameMatcher.o(m_strText, 0, StringChecks.e(m_strText, 437, 470) - 1);
					}
				}

				Print(m_strText);
			}

			m_strText = "";
			m_bSentPrint = false;
		}

		/// <summary>
		/// Receive notification of the beginning of a namespace mapping.
		/// </summary>
		public void FireStartPrefixMapping(string prefix, string uri) {
		}
		#endregion

		#region Import/Export
	
		/// <summary>
		/// Gets the node context
		/// </summary>
		public XPathNode GetRootNode() {
			XmlGen.Yi("/");
			XPathNode moRet = XmlGen.aqh;
			return moRet;
		}

		/// <summary>
		/// Loads and parses the script file.
		/// </summary>
		public void ParseScript() {
			string strFile;

			if(m_strScriptFile != null && !StringChecks.p(m_strScriptFile, "", 388, 487)) {
				strFile = m_strScriptFile;
			}
			else {
				throw new MelmeTro.RSBException("rsb:parse", "The script filename should be specified.");
			}

			IFileManager rf = new FileServiceRouter(null);
			try {
				// A missing file is turned into an IOException so that it is reported with the
				// same "does not exist" message as a failed lookup.
				if (rf.Contains(strFile, FileConstants.EmptyText) == false) {
					throw new IOException();
				}
			}
			catch(IOException) {
				throw new MelmeTro.RSBException("rsb:parse", "The file '" + m_strScriptFile + "' does not exist.");
			}
			LoadScript(m_strScriptFile);
		}
	
		/// <summary>
		/// Parses the script.
		/// </summary>
		public void Parse(string strFile, string strLoader, string strBody, string strHeader, string strFooter) {
			try {
				m_strFileLoaded = strFile;

				XmlGen = new Archive(this, this);
				XmlGen.YW(true);
				if (strLoader == null) {
					strLoader = "";
				}
				XmlGen.aqv = strLoader;
				XmlGen.aqw = strFile;

				XmlGen.MK("rsb:");

				m_strErrors = "";
				m_strScript = strBody;
				if (Strict) {
					Archive XmlGenL = XmlGen;
					// In strict mode the body is wrapped in an rsb:script root that declares both
					// the rsb and RSB prefixes.
					XmlGenL.YU("<rsb:script " + "xmlns:rsb=\"" + RssRequestProcessor.OpsNamespace + "\" xmlns:RSB=\"" + RssRequestProcessor.OpsNamespace + "\">");
				}
				if (strHeader != null) {
					XmlGen.YU(strHeader);
				}
				// These record where the body begins, after the wrapper and header, before the
				// body is fed.
				XmlGen.aqt = XmlGen.aqs -1;
				XmlGen.aqu = XmlGen.aqp;
				XmlGen.YU(strBody);
				if (strFooter != null) {
					XmlGen.YU(strFooter);
				}
				if (Strict) {
					XmlGen.YU("</rsb:script>");
				}
				
				// Errors collected by the event handlers are raised only after the whole input has
				// been fed.
				if (!StringChecks.p(m_strErrors, "", 517, 614)) {
					throw new MelmeTro.RSBException("rsb:parse", "\n" + m_strErrors);
				}
			
				SetRoot();

				if (Script == null) {
					throw new MelmeTro.RSBException("rsb:parse", "The RSBScript being parsed is not a well structured XML document.");
				}
			}
			catch(Exception e) {
				// Every failure, including the exceptions thrown just above, is rewrapped with the
				// collected errors attached.
				throw new MelmeTro.RSBException("rsb:parse", "\n" + m_strErrors + "\n " + ServiceException.DescribeException(e));
			}
		}
	
		private void SetRoot() {
			XmlGen.Yi("/");
			Root = XmlGen.aqh;
			Script = (ScriptBlock)Root.Tag;
		} 

		/// <summary>
		/// Verifies the signature.
		/// </summary>
		/// <returns>The verified content, or null.</returns>
		public string VerifySignature(string type, byte[] key) {
			string strDecrypted = null;
			byte[] ds = null;
			Certificate signKey = null;

			if (key != null) {
				signKey = new Certificate(key);
			}
			else if (type != null) {
				signKey = new Certificate(type);
			}

			TypedValueNode feedSign = Script.GetOutputSettings();
			if (feedSign == null) {
				throw new MelmeTro.RSBException("rsbVerifyScript", "Could not find the signature to verify the script.");
			}

			int start, end;
			start = feedSign.GetLineNumber();
			end = feedSign.GetColumnNumber();
			String strType = feedSign.GetTypeName();

			if (start == -1 || end == -1) {
				throw new MelmeTro.RSBException("rsbVerifyScript", "Could not find the signature to verify the script.");
			}

			// Remove signature from the input.
			String decSource = "";
			// For the hash type, the signed content is the signature text of the script tree, not
			// the raw source.
			if (IndexFinder.M(strType, ConfigKeys.HashSemantic, 399, 478) != -1) {
				decSource = Script.GetProcessName();
			}
			else if (IndexFinder.M(strType, ConfigKeys.License, 194, 147) != -1) {
				// For the license type, verification is delegated; decSource stays empty, so this
				// method then returns null.
				String data = AttributeNameMatcher.o(m_strScript, 0, start) + AttributeNameMatcher.rm(m_strScript, end);
				WebUtils.VerifyScriptSignature(WebUtils.DecodeBytes(ArraySlicer.rs(feedSign.GetValue())), ArraySlicer.rs(data));
			}
			else {
				// For other types, the signature element (between start and end) is removed before
				// hashing, so the hash covers the script without its own signature.
				decSource = AttributeNameMatcher.o(m_strScript, 0, start) + AttributeNameMatcher.rm(m_strScript, end);
			}

			if (decSource != null && StringChecks.e(decSource, 849, 818) > 0) {
				ds = WebUtils.ComputeScriptHash(decSource);
				if ((ds = WebUtils.VerifySignature(WebUtils.DecodeBytes(ArraySlicer.rs(feedSign.GetValue())), signKey, ds)) != null && ds.Length > 0) {
					strDecrypted = ArraySlicer.rT(ds);
				}
			}

			return strDecrypted;
		}

		/// <summary>
		/// Signs the script.
		/// </summary>
		public string Sign(string type, string signingKeyID, string obj) {
			string _start = "<rsb:sign type='" + type + "'>\n";
			string _end = "\n</rsb:sign>";

			String sig = "";
			TypedValueNode signOld = null;
			byte[] ds = null;
			byte[] data = null;
			if (obj != null && StringChecks.e(obj, 689, 722) > 0) {
				data = ArraySlicer.rC(obj);
			}

			if (Script != null) {
				signOld = Script.GetOutputSettings();
			}

			Certificate signKey = new Certificate(6, ArraySlicer.rs(signingKeyID), null, "*");
			// With no existing signature, a new sign block is placed in front of the whole script.
			if (signOld == null) {
				// Script has no signature so let's add it.
				if (IndexFinder.M(type, ConfigKeys.HashSemantic, 755, 674) != -1) {
					string pend = Script.GetProcessName();
					ds = WebUtils.ComputeScriptHash(pend);
				}
				else if (IndexFinder.M(type, ConfigKeys.License, 888, 809) != -1) {
					ds = WebUtils.ThrowSignatureUnsupported(ArraySlicer.rs(m_strScript));
				}
				else {
					ds = WebUtils.ComputeScriptHash(m_strScript);
				}

				// Create the signature.
				byte[] sigdata = null;
				if (IndexFinder.M(type, ConfigKeys.License, 712, 665) != -1) {
					sigdata = ds;
				}
				else {
					sigdata = WebUtils.CreateSignature(ds, signKey, data);
				}
				sig = WebUtils.HashToString(sigdata);

				m_strNew = (_start + sig + _end + m_strScript);
			}
			else {
				// Script has a signature so let's replace it.
				int start = signOld.GetLineNumber();
				int end = signOld.GetColumnNumber();

				if (start == -1 || end == -1) {
					throw new MelmeTro.RSBException("rsbSignScript", "Error with the existing signature.");
				}

				// Remove original signature from the script.
				String decSource = null;
				if (IndexFinder.M(type, ConfigKeys.HashSemantic, 164, 199) != -1) {
					decSource = Script.GetProcessName();
					ds = WebUtils.ComputeScriptHash(decSource);
				}
				else if (IndexFinder.M(type, ConfigKeys.License, 521, 600) != -1) {
					decSource = AttributeNameMatcher.o(m_strScript, 0, start) + AttributeNameMatcher.rm(m_strScript, end);
					ds = WebUtils.ThrowSignatureUnsupported(ArraySlicer.rs(decSource));
				}
				else {
					ds = WebUtils.ComputeScriptHash(AttributeNameMatcher.o(m_strScript, 0, start) + AttributeNameMatcher.rm(m_strScript, end));
				}

				// Create the signature.
				byte[] sigdata = null;
				if (IndexFinder.M(type, ConfigKeys.License, 887, 806) != -1) {
					sigdata = ds;
				}
				else {
					sigdata = WebUtils.CreateSignature(ds, signKey, data);
				}
				sig = WebUtils.HashToString(sigdata);

				// An existing signature is replaced in place, between start and end, and the rest
				// of the script is kept.
				m_strNew = AttributeNameMatcher.o(m_strScript, 0, start) + _start + sig + _end + AttributeNameMatcher.rm(m_strScript, end);
			}

			// Keep the signature block for later verification.
			m_sRootScript = _start + sig + _end;
			m_strSignResult = WebUtils.HashToString(ds);
			return m_strNew;
		}
		public string GetSignature() {
			string ret = m_strSignResult;
			return ret;
		}
		public string GetSignedBlock() {
			string strSigXML = m_sRootScript;
			return strSigXML;
		}
		#endregion
	}
}
