namespace App.Archiving {
	// Maps values of an input item to an output item.
	internal sealed class MapElement : IItemHandler {
		private TextExpression fromName;
		private TextExpression mapName;
		// The statement that contains this text.
		private ItemNode stat;
		private TextExpression toName;
		// the input item
		internal ItemEventArgs inputItem = null;
		// the list of input/output column names
		internal TableDefinition2 mappingTable = null;
		// the input mapping string
		internal string mapString = null;
		// The output item
		internal ItemEventArgs outputItem = null;
		/**
  * Create a new statement, which belongs to the specified template.
  *
  * @param s the token to get the statement from.
  */
		public MapElement(ItemNode s) {
			stat = s;
			// Parse the attributes in statement.
			KeyEnumerator attribs = stat.cmg.mz();
			while (attribs.mn()) {
				AttributeItem at = (AttributeItem) attribs.mp();
				string key = at.jQ();
				string nameAndDepth = at.jj();
				// Compare the value.
				if (key.Equals("from") || key.StartsWith("in")) {
					fromName = new TextExpression(nameAndDepth, stat);
				} else if (key.Equals("to") || key.StartsWith("out")) {
					toName = new TextExpression(nameAndDepth, stat);
				} else if (key.Equals("map")) {
					mapName = new TextExpression(nameAndDepth, stat);
				} else {
					throw new ScriptException("rsb:map", "Unknown attribute \"" + key + "\".", stat);
				}
			}
			if (fromName == null || toName == null || mapName == null) {
				throw new ScriptException("rsb:map", "The \"from\", \"to\" and \"map\" attributes must be specified.", stat);
			}
		}
		// Copy the values of one input attribute to numbered output attributes
		private void CopyValues(string key, string nm, ItemEventArgs io, ItemEventArgs oo) {
			// Map the string to the input maps
			AttributeDictionary v = io.SelectItems(key, true);
			if (v == null) {
				// Could not find the source node in the input item.
				return;
			}
			// add the values to the output item
			for (int j = 0; j < v.mp(); j++) {
				oo.AddValue(nm + "#" + (j + 1), (string) v.mB(j));
			}
		}
		/**
* Executes this statement.
*
* @param rout The object stream to write.
*/
		public void Handle(RequestProcessor rout) {
			rout.NotifyListener();
			rout.SetDepth(stat.cmn);
			inputItem = rout.FindItem(this.fromName.mA(rout));
			if (inputItem == null) {
				throw new ScriptException("rsb:map", "The input item " + this.fromName.mA(rout) + " could not be found.", stat);
			}
			outputItem = rout.CreateItem(this.toName.mA(rout));
			// If this is the first time the statement has been run create the map
			if (mapString == null || this.mapName.mn()) {
				mapString = this.mapName.mA(rout);
				mappingTable = new TableDefinition2();
				// Parse the mapString argument
				// Step through the map string and add VN pairs to the map object
				string key = null;
				string val = "";
				int state = 1;
				int stK = 1;
				int stV = 2;
				for (int i = 0; i < mapString.Length; i++) {
					char c = mapString[i];
					// If the character is allowed in this position.
					if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || c == ':' || c == '_' || c == '#' || c == '@' || c == '*') {
						val = val + c;
					}else if (!val.Equals("")) {
						// A separator ends the key name or the value name
						if (state == stK) {
							// Reset the value state and key value
							state = stV;
							key = val.ToString();
							val = "";
						}else {
							// Reset the key state and value
							state = stK;
							mappingTable.mR(key, val);
							val = "";
						}
					}
				}
				if (!val.Equals("")) {
					if (state != stV) {
						throw new ScriptException("rsb:map", "Invalid map string.", stat);
					}
					// Grab the last value and put it in the map;
					mappingTable.mR(key, val);
				}else {
					// If String was empty and the state machine is in the value state, throw an error
					if (state == stV) {
						throw new ScriptException("rsb:map", "Invalid map string.", stat);
					}
				}
			}
			// Determine if we need to iterate over the item.
			bool aggMap = false;
			KeyEnumerator bc = mappingTable.mz();
			while (bc.mn()) {
				if (aggMap) {
					throw new ScriptException("rsb:map", "The map can have only one mapping if an aggregate map (foo:* -> bar:*) is used.", stat);
				}
				string fromKey = (string) bc.mp();
				string toKey = (string) mappingTable.mA(fromKey);
				int starIdxInKey = fromKey.IndexOf("*");
				int starIdxInVal = toKey.IndexOf("*");
				// if we are using aggregate mapping (*), then iterate over all the items.
				if (starIdxInVal != -1) {
					aggMap = true;
					if (starIdxInKey == -1) {
						throw new ScriptException("rsb;map", "If the source maps to more than one attribute, the destination cannot be a single attribute.", stat);
					}
					AttributeDictionary ks = inputItem.mc(toKey);
					for (int ki = 0; ki < ks.mp(); ki++) {
						string key = "";
						key += StringUtil.l(fromKey, 0, starIdxInKey);
						string prefix = (string) ks.mB(ki);
						key += StringUtil.mD(prefix, starIdxInVal);
						this.CopyValues(prefix, key, inputItem, outputItem);
					}
				}else {
					this.CopyValues(toKey, fromKey, inputItem, outputItem);
				}
			}
		}
		/**
* Returns the Human readable form of this statement.
*            This is used for debugging.
*/
		public string GetName() {
			string ret = "";
			return ret;
		}
	} // end class map
	internal sealed class MatchElement : IItemHandler, IItemVisitor {
		private IItemHandler elseBlock;
		// The statement that contains this text.
		private ItemNode stat;
		private TextExpression ptnName;
		private System.Text.RegularExpressions.Regex vPat;
		private TextExpression valueName;
		private int type = 0;
		private string testType = "exact";
		/**
  * Create a new statement, which belongs to the specified template.
  * A match statement is always compiled, so there is no need to
  * interpret if something will appear.
  *
  * @param s the token to get the statement from.
  */
		public MatchElement(ItemNode s) {
			stat = s;
			elseBlock = null;
			KeyEnumerator attribs = stat.cmg.mz();
			while (attribs.mn()) {
				AttributeItem at = (AttributeItem) attribs.mp();
				string key = at.jQ();
				string vN = at.jj();
				if (StringUtil.mF(key, "pattern")) {
					ptnName = new TextExpression(vN, stat);
				} else if (StringUtil.mF(key, "type")) {
					testType = vN;
				} else if (StringUtil.mF(key, "value")) {
					valueName = new TextExpression(vN, stat);
				} else {
					throw new ScriptException("rsb:match", "Unknown attribute " + key + ".", stat);
				}
			}
			// Check for the required fields.
			if (valueName == null || ptnName == null) {
				throw new ScriptException("rsb:match", "The attribute 'value' & 'pattern' must be specified for a rsb:match.", stat);
			}
			// Check the type
			if (testType.Equals("exact")) {
				this.type = 0;
			} else if (testType.Equals("glob")) {
				this.type = 1;
			} else if (testType.Equals("regex")) {
				this.type = 2;
			} else {
				throw new ScriptException("rsb:match", "The attribute 'type' can only be 'exact', 'glob' or 'regex'.", stat);
			}
		}
		/**
  * execute
  *
  * @param rout The object stream to write.
  */
		public void Handle(RequestProcessor rout) {
			rout.NotifyListener();
			rout.SetDepth(this.stat.cmn);
			bool mmatch = false;
			string val = this.valueName.mA(rout);
			string pattern = this.ptnName.mA(rout);
			switch (this.type) {
				case 0:
					if (pattern.Equals(val))
						mmatch = true;
					break;
				case 1:
					if (PatternMatcher.mD(val, pattern))
						mmatch = true;
					break;
				case 2:
					// If the matcher hasnt yet been created,
					// or the pattern is not constant, create it.
					if (vPat == null || this.ptnName.mn())
						vPat = new System.Text.RegularExpressions.Regex(pattern);
					System.Text.RegularExpressions.Match m =
					vPat.Match(val);
					if (m.Success)
						mmatch = true;
					break;
			}
			if (mmatch)
			{
				AttributeDictionary v = this.stat.jA();
				KeyEnumerator children = v.mz();
				while (children.mn())
				{
					ItemNode q = (ItemNode) children.mp();
					IItemHandler p = (IItemHandler) q.cmq;
					if (p != null)
						p.Handle(rout);
				}
			}
			else
			{
				// Execute the elseBlock
				if (this.elseBlock != null)
					this.elseBlock.Handle(rout);
			}
		}
		public void Visit(ItemNode st) {
			if (st.cmq is IQ) {
				stat.mh(st);
				elseBlock = (IQ) st.cmq;
			}
		}
		/**
  * Returns the Human readable form of this statement.
  *            This is used for debugging.
  */
		public string GetName() {
			string ret = "";
			AttributeDictionary statements = stat.jA();
			KeyEnumerator children = statements.mz();
			while (children.mn())
			{
				ItemNode child = (ItemNode) children.mp();
				IItemHandler chase = (IItemHandler) child.cmq;
				if (chase != null)
					ret = ret + chase.GetName();
			}
			if (elseBlock!=null && elseBlock.GetName().Length>0)
			{
				ret = ret + "else(" + elseBlock.GetName() + ")";
			}
			return (ret);
		}
	} // end class match
	internal sealed class SingleLibraryResolver : IStoreAccessor {
		private IFeedNavigator xprtPkg;
		public SingleLibraryResolver(IFeedNavigator vC) {
			this.xprtPkg = vC;
		}
		public void Write(string lib, string prfx, string alias) {
		}
		public TypeBinding Open(string key, int loc) {
			TypeBinding ret = xprtPkg.Select(key, loc);
			return ret;
		}
	}
	internal sealed class LibraryResolver : IStoreAccessor {
		// the libraries in the local scope.
		private AttributeDictionary libraries;
		private IFeedNavigator package;
		// the global scope
		private IStoreAccessor globalScope;
		private AttributeDictionary imports;
		public LibraryResolver(IStoreAccessor gScope, IFeedNavigator pkg) {
			this.imports = new AttributeDictionary();
			this.libraries = new AttributeDictionary();
			globalScope = gScope;
			package = pkg;
		}
		public void Write(string lib, string prfx, string alias) {
			IFeedNavigator p = package.Navigate(lib);
			if (p == null) {
				throw new MelmeTro.RSBException("rsb:import", "Could not find the library \'" + lib + "\'.");
			}
			this.libraries.Add(p);
			if (alias == null) {
				alias = "";
			}
			if (!UrlHelpers.IsEmpty(prfx)) {
				// don't include default prfxs..
				this.imports.Add(new ImportEntry(alias, prfx, p));
			}
		}
		private TypeBinding FindInLibraries(string key, int loc) {
			for (int i = 0; i < this.libraries.mp(); i++) {
				IFeedNavigator b = (IFeedNavigator) this.libraries.ml(i);
				TypeBinding val = b.Select(key, loc);
				if (val != null) {
					return (val);
				}
			}
			return (null);
		}
		public TypeBinding Open(string key, int loc) {
			TypeBinding val = null;
			string prfxVal = "";
			string nm = key;
			int pLoc = key.IndexOf('.');
			// If there is a . and it isnt the first character.
			if (pLoc > 0) {
				// Strip out the prefx and the name
				prfxVal = StringUtil.l(key, 0, pLoc);
				nm = StringUtil.mD(key, pLoc + 1);
			}
			// now iterate through the prfxs trying to find the one that matches.
			if (prfxVal != null) {
				val = this.FindByAlias(prfxVal, nm, loc);
			}
			// if the match was not found, then do a generic library search
			if (val == null) {
				val = this.FindInLibraries(key, loc);
			}
			// if no match then see if there is a global one
			if (val == null) {
				val = this.globalScope.Open(key, loc);
			}
			return (val);
		}
		private TypeBinding FindByAlias(string prfx, string key, int loc) {
			for (int i = this.imports.mp() - 1; i >= 0; i--) {
				ImportEntry o = (ImportEntry) this.imports.ml(i);
				if (o.alias.Equals(prfx)) {
					string realKey = o.namespacePrefix + "." + key;
					// try the underlying scope
					TypeBinding curScope = o.library.Select(realKey, loc);
					if (curScope != null) {
						return (curScope);
					}
				}
			}
			return (null);
		}
		internal sealed class ImportEntry {
			public IFeedNavigator library;
			public string namespacePrefix;
			public string alias;
			public ImportEntry(string pre, string liba, IFeedNavigator pk) {
				this.alias = pre;
				namespacePrefix = liba;
				this.library = pk;
			}
		}
	}
	// The Binder is a scope
	internal sealed class TypeBinding {
		public System.Type clrType;
		public string displayName;
		public string localName;
	}
	internal sealed class MobilePageWriter : IRequestHandler, IEventSink {
		private TextBuilder html = new TextBuilder();
		private TextBuilder htmlResults = new TextBuilder();
		private TextBuilder htmlErr = new TextBuilder();
		private ItemEventArgs defaultRecord = null;
		private ServiceOperation operation = null;
		private int itrNum = 1;
		private bool iphoneFeedFlag = false;
		private static string jquerysrc = "http://code.jquery.com/jquery-1.4.4.min.js";
		private static string mobilesrc = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js";
		private static string mobilecss = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css";
		/**
  * Called at the beginning of the feed.
  *               This gets called before any records are
  *               read from the data source.
  *
  * @param rout  The Output Stream to write the data to..
  */
		public void Finish(RequestProcessor rout) {
			string title;
			if (UrlHelpers.HeaderContains(Constants.w, rout.Response)) {
				this.iphoneFeedFlag = true;
			}
			// write the first part of the page.
			if (defaultRecord == null) {
				defaultRecord = rout.GetFirstItem();
			}
			title = "";
			if (rout.Response.ahp.mz() > 0) {
				// we don't have the input record as this will be called
				// before any records are read.
				wj item = (wj) rout.Response.ahp.jQ();
				if (item != null) {
					operation = item.mG();
				}
			} else {
				// use the default operation.
				title = this.defaultRecord.GetValue("_opname", false);
				if (title != null) {
					operation = (ServiceOperation) rout.Response.ahq.mA(title);
				}
			}
			if (operation != null && !UrlHelpers.IsEmpty(operation.Title)) {
				title = this.operation.Title;
			}
			this.html.mA(MobilePageWriter.BeginDocument(title));
			this.html.mA("<div data-role=\"page\" id=\"items\">\n  <div data-role=\"header\">\n");
			this.html.mA("    <h1>").mA(UrlHelpers.EscapeXml(title)).mA("</h1>\n");
			this.html.mA("  </div>\n  <div data-role=\"content\">\n    <ul data-role=\"listview\" data-filter=\"true\">\n");
			this.WritePage(rout);
		}
		/**
  * Called each time another row is read from the data source.
  *
  * @param rout  The Output Stream to write the data to..
  * @param output The current row of data from the data source
  */
		public void Raise(RequestProcessor rout, ItemEventArgs output) {
			string itemName = "item" + itrNum++;
			// first build the list..
			string itemTitle = MobilePageWriter.FormatLines(output.SelectItems("rss:title", true), "Untitled " + itemName, true);
			this.html.mA("      <li>\n");
			// Add the URL to the title.
			string itemInfoURL = MobilePageWriter.FormatLines(output.SelectItems("rsb:infourl", true));
			if (!UrlHelpers.IsEmpty(itemInfoURL)) {
				this.html.mA("        <h3 class=\"ui-li-heading\"><a href=\"").mA(itemInfoURL)
				.mA("\" rel=\"external\">").mA(itemTitle).mA("</a></h3>\n");
			} else {
				this.html.mA("        <h3 class=\"ui-li-heading\"><a href=\"#").mA(itemName)
				.mA("\">").mA(itemTitle).mA("</a></h3>\n");
			}
			string desc = MobilePageWriter.FormatLines(output.SelectItems("phone:shortdesc", true));
			if (!UrlHelpers.IsEmpty(desc)) {
				this.html.mA("        <p class=\"ui-li-desc\">").mA(desc).mA("</p>\n");
			}
			this.html.mA("      </li>\n");
			// now do the individual pages.
			this.WritePage(rout);
			this.htmlResults.mA("<div data-role=\"page\" id=\"").mA(itemName).mA("\">\n");
			this.htmlResults.mA("  <div data-role=\"header\">\n");
			this.htmlResults.mA("    <h1>").mA(itemTitle).mA("</h1>\n");
			this.htmlResults.mA("  </div>\n  <div data-role=\"content\">\n");
			AttributeDictionary names = output.SelectAll(null, false);
			if (names.mp() > 0) {
				names.Sort();
			}
			TextBuilder val = new TextBuilder();
			for (int j = 0; j < names.mp(); j++) {
				string nm = (string) names.mB(j);
				ItemAddress r = UrlHelpers.ParseItemAddress(nm);
				if (r == null || (r.K != null && r.K.Equals("rss") && this.iphoneFeedFlag)) {
					continue;
				}
				TextBuilder rstrm = val;
				if (r.m.Equals("rss:title") || r.m.Equals("rss:description")) {
					rstrm = this.htmlResults;
				}
				rstrm.mA("<h4>").mA(UrlHelpers.EscapeXml(r.m)).mA("</h4>\n");
				string attribVal = MobilePageWriter.FormatLines(output.SelectItems(nm, true), "", (r.m.Equals("rss:description")) == false);
				if (attribVal.ToLower().StartsWith("http://") || attribVal.ToLower().StartsWith("https://")) {
					// do href
					rstrm.mA("<a href=\"").mA(attribVal).mA("\" rel=\"external\">")
					.mA(attribVal).mA("</a>");
				}else {
					rstrm.mA(attribVal).mA("\n");
				}
			} // for
			this.htmlResults.mA(val);
			this.htmlResults.mA("  </div>\n</div>\n");
		}
		// end next
		/**
  * Called at the end of the feed.
  *             This gets called after the last record is read from
  *             the data source.
  *
  * @param rout  The Output Stream to write the data to..
  */
		public void Begin(RequestProcessor rout) {
			this.html.mA("    </ul>\n  </div>\n");
			if (this.htmlErr.mv() > 0) {
				// add the extra error bit
				this.html.mA(this.htmlErr);
			}
			this.html.mA("</div>\n");
			this.html.mA(this.htmlResults);
			this.html.mA(MobilePageWriter.EndDocument());
			this.WritePage(rout);
		}
		/**
  * Called when an exception occurs.
  *
  * @param rout  The Output Stream to write the data to..
  * @param re   The exception that occurred.
  */
		public void Fail(RequestProcessor rout, MelmeTro.RSBException re) {
			this.htmlErr.mA("<div data-role=\"content\" data-theme=\"e\">\n");
			this.htmlErr.mA("<h3>Error Code</h3>\n");
			this.htmlErr.mA("<p>").mA(UrlHelpers.EscapeXml(re.GetCode())).mA("</p>\n");
			this.htmlErr.mA("<h3>Error Description</h3>\n");
			string eMsg = re.GetMessage();
			if (eMsg == null) {
				eMsg = "";
			}
			this.htmlErr.mA("<p>").mA(UrlHelpers.EscapeXml(eMsg)).mA("</p>\n");
			this.htmlErr.mA("</div>\n");
		}
		/**
  * Standard Mobile x html page start
  * @return String The HTML bit.
  */
		public static string BeginDocument(string title) {
			TextBuilder b = new TextBuilder();
			b.mA("<!DOCTYPE html>\n<html>\n  <head>\n");
			b.mA("    <title>").mA(UrlHelpers.EscapeXml(title)).mA("</title>\n");
			b.mA("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\n")
			.mA("    <link rel=\"stylesheet\" href=\"").mA(
			MobilePageWriter.mobilecss).mA("\" />\n").mA("    <script src=\"").mA(
			MobilePageWriter.jquerysrc).mA("\"></script>\n");
			b.mA(
			"    <script language=javascript>\n      $(document).bind(\"mobileinit\",function(){$.mobile.ajaxFormsEnabled=false;});\n    </script>\n")
			.mA("    <script src=\"" + MobilePageWriter.mobilesrc).mA(
			"\"></script>\n  </head>\n<body>\n");
			string ret = b.jQ();
			return (ret);
		}
		/**
  * Standard Mobile x html page end
  * @return String The HTML bit.
  */
		public static string EndDocument() {
			string ret = "</body>\n</html>";
			return (ret);
		}
		/**
  * makes a fancy form field (name value pair) .. select, check mark or text
  */
		public static string BuildFormField(string label, string queryString, string type, string curVal, string description,
			AttributeDictionary optionNames) {
			if (type == null) {
				type = "";
			}
			if (curVal == null) {
				curVal = "";
			}
			if (description == null) {
				description = "";
			}
			TextBuilder b = new TextBuilder();
			b.mA("    <div data-role=\"fieldcontain\">\n");
			b.mA("      <label for=\"").mA(UrlHelpers.EscapeXml(queryString)).mA("\">").mA(UrlHelpers.EscapeXml(label)).mA(":</label>\n");
			if (optionNames != null && optionNames.mp() > 0) {
				b.mA("    <select name=\"").mA(UrlHelpers.EscapeXml(label)).mA("\" id=\"").mA(UrlHelpers.EscapeXml(queryString)).mA("\">\n");
				for (int i = 0; i < optionNames.mp(); i++) {
					b.mA("      <option value=\"").mA(UrlHelpers.EscapeXml((string) optionNames.ml(i)))
					.mA("\"");
					if (curVal.Equals(optionNames.ml(i))) {
						b.mA(" selected=\"true\"");
					}
					b.mA(">").mA(UrlHelpers.EscapeXml((string) optionNames.ml(i))).mA("</option>\n");
				}
				b.mA("    </select>\n");
			} else {
				// If anything looks like a password, then auto convert to a password
				if (label.ToLower().IndexOf("password") >= 0) {
					type = "password";
				}
				if (type.ToLower().Equals("multiline") || type.ToLower().Equals("multi-line")) {
					b.mA("      <textarea cols=\"40\" rows=\"8\" name=\"").mA(UrlHelpers.EscapeXml(label));
					b.mA("\" id=\"").mA(UrlHelpers.EscapeXml(queryString)).mA("\">");
					b.mA(UrlHelpers.EscapeXml(curVal));
					b.mA("</textarea>\n");
				} else {
					b.mA("<input type=\"").mA(UrlHelpers.EscapeXml(type));
					b.mA("\" name=\"").mA(UrlHelpers.EscapeXml(label));
					b.mA("\" id=\"").mA(UrlHelpers.EscapeXml(queryString));
					b.mA("\" value=\"").mA(UrlHelpers.EscapeXml(curVal)).mA("\" />\n");
				}
			}
			b.mA("<p>").mA(UrlHelpers.EscapeXml(description)).mA("</p>\n");
			b.mA("    </div>\n");
			string ret = b.jQ();
			return ret;
		}
		/*  Writes out the current state of the page.
  */
		private void WritePage(RequestProcessor starter) {
			try {
				// write the content out.
				byte[] ba = EncodingUtils.mF(this.html.jQ());
				if (starter.Output != null) {
					starter.Output.n(ba);
					starter.Output.mF();
				}
				// clean up for the next next.
				this.html = new TextBuilder();
			} catch (System.Exception e) {
				throw new MelmeTro.RSBException("rsb:iphone_repsonse", "Unable to write Phone HTML to the response."
				+ "The write failed because of the following error." + ExceptionFormatter.ml(e));
			}
		}
		// This joins the lines of the array into a string, separated by line breaks.
		private static string FormatLines(AttributeDictionary lines) {
			string ret = MobilePageWriter.FormatLines(lines, "", true);
			return (ret);
		}
		private static string FormatLines(AttributeDictionary lines, bool enc) {
			string ret = MobilePageWriter.FormatLines(lines, "", enc);
			return (ret);
		}
		private static string FormatLines(AttributeDictionary lines, string def, bool enc) {
			string ret = def;
			if (lines != null) {
				if (lines.mp() == 1)
				{
					ret = enc ? UrlHelpers.EscapeXml((string) lines.mB(0)) : (string) lines.mB(0);
				}
				else
				{
					for (int i = 0; i < lines.mp(); i++)
					{
						if (i != 0)
						{
							ret += "<br/>";
						}
						ret += enc ? UrlHelpers.EscapeXml((string) lines.mB(i)) : (string) lines.mB(i);
					}
				}
			}
			return (ret);
		}
	}
	internal sealed class DeprecatedPipeElement : wQ, IItemHandler, IEventSink {
		/**
  * The pipe statement is no longer supported.
  *
  * @param tok The Token this statement belongs to.
  */
		public DeprecatedPipeElement(ItemNode tok) {
			throw new ScriptException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.",
					alw);
		} // end constructor
		public override void Handle(RequestProcessor rout) {
			throw new MelmeTro.RSBException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.");
		}
	} // end class Pipe
	// Forwards every call to the current item of the store.
	internal sealed class ForwardingScope : ItemEventArgs {
		private RequestProcessor ptrStats = null;
		public ForwardingScope(RequestProcessor store) {
			this.ptrStats = store;
		}
		public override void SetValue(string key, string val) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.SetValue(key, val);
		}
		public override void Merge(ItemEventArgs io) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.Merge(io);
		}
		public override void SetText(string key, string val) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			or.SetText(key, val);
		}
		public override void Remove(string newPath) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.Remove(newPath);
		}
		public override void Clear() {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.Clear();
		}
		public override ItemEventArgs GetChild(string key, bool retEmptyRec) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			ItemEventArgs ret = or.GetChild(key, retEmptyRec);
			return (ret);
		}
		public override void AddChild(ItemEventArgs val, bool inOuter) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			or.AddChild(val, inOuter);
		}
		/**
  * Searches the current item for the key and
  * then returns the associated data value.
  *
  * @param key The name of the value to lookup.
  */
		public override string GetText(string q, bool p) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			string ret = or.GetText(q, p);
			return (ret);
		}
		public override string GetTextAt(string nm, bool flag, int recIndex) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			string ret = or.GetTextAt(nm, flag, recIndex);
			return (ret);
		}
		public override int CountItems(string key, bool inOuter) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			int ret = or.CountItems(key, inOuter);
			return (ret);
		}
		public override AttributeDictionary SelectItems(string key, bool inOuter) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			AttributeDictionary ret = or.SelectItems(key, inOuter);
			return (ret);
		}
		public override string GetValue(string key, bool inOuter) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			string ret = or.GetValue(key, inOuter);
			return (ret);
		}
		public override AttributeDictionary GetAllItems() {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			AttributeDictionary ret = or.GetAllItems();
			return ret;
		}
		public override string GetAttribute(string path) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			string ret = or.GetAttribute(path);
			return (ret);
		}
		public override TableDefinition2 GetMap() {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			TableDefinition2 ret = or.GetMap();
			return ret;
		}
		public override AttributeDictionary SelectAll(string key, bool inOuter) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			AttributeDictionary ret = or.SelectAll(key, inOuter);
			return (ret);
		}
		public override void RemoveAt(int iLvl) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.RemoveAt(iLvl);
		}
		public override void ClearNamed(string path) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			or.ClearNamed(path);
		}
		public override void SetPair(string key, string val) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			or.SetPair(key, val);
		}
		public override bool HasValue(string path, string vall) {
			ItemEventArgs or = ptrStats.GetCurrentItem();
			bool ret = or.HasValue(path, vall);
			return (ret);
		}
		public override void AddValue(string key, string val) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.AddValue(key, val);
		}
		public override void SetNamedValue(string key, string val) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.SetNamedValue(key, val);
		}
		public override void SetNamedList(string key, AttributeDictionary val) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.SetNamedList(key, val);
		}
		public override void SetList(AttributeDictionary maps) {
			ItemEventArgs or = this.ptrStats.GetCurrentItem();
			or.SetList(maps);
		}
	} // END CLASS
	/**
 * This is the print statement. It uses the printtofeed and literal attributes only.
 */
	internal sealed class PrintElement : IItemHandler {
		private TextExpression expression;
		private ItemNode stat;
		private TextBuilder textToWrite = new TextBuilder();  // for text literals
		internal bool isLiteral = false;
		internal bool printToFeed = false;
		/**
  * Create a new statement, which belongs to the specified template.
  *
  * @param s the token to get the statement from.
  */
		public PrintElement(ItemNode s) {
			stat = s;
			this.textToWrite.mA(stat.cmi);
			// Parse the attributes in statement.
			KeyEnumerator attribs = stat.cmg.mz();
			while (attribs.mn()) {
				AttributeItem at = (AttributeItem) attribs.mp();
				string key = at.jQ();
				string nameAndDepth = at.jj();
				// Compare the value.
				if (StringUtil.mF(key, "printtofeed") && nameAndDepth.ToLower().Equals("true")) {
					this.printToFeed = true;
				} else if (StringUtil.mF(key, "literal") && nameAndDepth.ToLower().Equals("true")) {
					isLiteral = true;
				} else {
					throw new ScriptException("rsb:print", "Unknown attribute \"" + key + "\".", stat);
				}
			}
		}
		public string GetName() {
			string ret = "";
			return (ret);
		}
		// for literals only
		internal void AppendText(string newText) {
			this.textToWrite.mA(newText);
		}
		// this also does the writing
		public void Handle(RequestProcessor rout) {
			rout.NotifyListener();
			rout.SetDepth(this.stat.cmn);
			try {
				byte[] retv = this.GetBytes(rout);
				ColumnGroup outstr = rout.GetStream();
				if (outstr != null) {
					outstr.n(retv);
				}
				if (printToFeed) {
					if (rout.Output != null) {
						rout.Output.n(retv);
					}
				}
			} catch (System.Exception e) {
				throw new ScriptException("rsb:print", ExceptionFormatter.ml(e), stat);
			}
		}
		// the heart of the print statement
		internal byte[] GetBytes(RequestProcessor starter) {
			byte[] ret = EncodingUtils.mF(this.GetText(starter));
			return (ret);
		}
		internal string GetText(RequestProcessor starter) {
			string ret = "";
			if (isLiteral) {
				ret = textToWrite.jQ();
			} else {
				if (expression == null) {
					expression = new TextExpression(textToWrite.jQ(), stat, false);
				}
				ret = expression.mA(starter);
			}
			return ret;
		}
	}// end class print
	internal sealed class FeedFormatWriter : IRequestHandler, IEventSink {
		private MelmeTro.GalveMexFormatter fmtr = null;
		private TextBuilder val = new TextBuilder();
		public FeedFormatWriter(MelmeTro.GalveMexFormatter fmtr) {
			this.fmtr = fmtr;
		}
		public void Raise(RequestProcessor rout, ItemEventArgs output) {
			ItemWrapper bt = new ItemWrapper(output);
			bt.SetUseNamespaces(false);
			string formattedItem = this.fmtr.FormatItem(bt);
			if (formattedItem != null && !formattedItem.Equals("")) {
				this.val.mA(formattedItem);
				this.Flush(rout);
			}
		}
		public void Begin(RequestProcessor rout) {
			string fout = this.fmtr.FeedEnd();
			if (fout != null && !fout.Equals("")) {
				this.val.mA(fout);
				this.Flush(rout);
			}
		}
		private void Flush(RequestProcessor starter) {
			try {
				// write the content out.
				byte[] ba = EncodingUtils.mF(this.val.jQ());
				if (starter.Output != null) {
					starter.Output.n(ba);
					starter.Output.mF();
				}
				// clean up for the next next.
				this.val = new TextBuilder();
			} catch (System.Exception e) {
				throw new MelmeTro.RSBException("rsb:repsonse", "Unable to write to the response.The write failed because of the following error." +
				ExceptionFormatter.ml(e));
			}
		}
		public void Fail(RequestProcessor rout, MelmeTro.RSBException re) {
			throw re;
		}
		public void Finish(RequestProcessor rout) {
			ItemEventArgs rec = rout.GetErrorItem();
			string fout = this.fmtr.FeedStart(new ItemWrapper(rec), null);
			if (fout != null && !fout.Equals("")) {
				this.val.mA(fout);
				this.Flush(rout);
			}
		}
	}
	internal sealed class PushElement : IItemHandler {
		private TextExpression description;
		private TextExpression item;
		private TextExpression encoding;
		private ItemEventArgs outputUsed;
		private TextExpression metaItem;
		private ItemNode stat;
		private TextExpression title;
		/**
  * Create a new statement, which belongs to the specified template.
  *
  * @param s the token to get the statement from.
  */
		public PushElement(ItemNode s) {
			stat = s;
			// Parse the attributes in statement.
			KeyEnumerator attribs = stat.cmg.mz();
			while (attribs.mn()) {
				AttributeItem at = (AttributeItem) attribs.mp();
				string key = at.jQ();
				string nameAndDepth = at.jj();
				// Compare the value.
				if (StringUtil.mF(key, "item")) {
					this.item = new TextExpression(nameAndDepth, stat);
				} else if (StringUtil.mF(key, "title")) {
					this.title = new TextExpression(nameAndDepth, stat);
				} else if (key.ToLower().StartsWith("desc")) {
					this.description = new TextExpression(nameAndDepth, stat);
				} else if (key.ToLower().StartsWith("meta")) {
					this.metaItem = new TextExpression(nameAndDepth, stat);
				} else if (key.ToLower().StartsWith("encod")) {
					this.encoding = new TextExpression(nameAndDepth, stat);
				} else {
					throw new ScriptException("rsb:push", "Unknown attribute " + key + ".", stat);
				}
			}
		}
		/**
  * Executes this statement.
  *
  * @param rout The object stream to write.
  */
		public void Handle(RequestProcessor rout) {
			// execute the statement.
			rout.NotifyListener();
			rout.SetDepth(stat.cmn);
			bool isCDATA = false;
			string desc = null;
			string title = null;
			AttributeDictionary oldDescColl = null;
			AttributeDictionary oldTitColl = null;
			bool iphoneFeedFlag = rout.Response.ahx;
			// step 1 - Set the CDATA (smart CDATA) flag
			// this is no longer necessary. Keeping it
			// for backwards compatibility.
			if (this.encoding != null && this.encoding.mA(rout).ToLower().Equals("cdata")) {
				isCDATA = true;
			}
			// Step 1 - Get the output document to use
			if (this.item != null) {
				this.outputUsed = rout.TryGetItem(this.item.mA(rout));
				// Take descr from a particular item.
				if (this.outputUsed == null) {
					throw new ScriptException("rsb:push", "No such item " + this.item.mA(rout), stat);
				}
			}else {
				this.outputUsed = rout.GetOutputItem();
				// use the current record
			}
			if (this.title != null) {
				title = this.title.mA(rout);
			}
			if (this.description == null) {
				// Build the description from the output of the child statements.
				ColumnGroup stats = null;
				try {
					OutputCapture attStrmLocal = new OutputCapture();
					stats = rout.GetCurrentStream();
					rout.SetCurrentStream(attStrmLocal);
					AttributeDictionary j = stat.jA();
					KeyEnumerator children = j.mz();
					while (children.mn()) {
						ItemNode yp = (ItemNode) children.mp();
						IItemHandler rhost = (IItemHandler) yp.cmq;
						if (rhost != null)
							rhost.Handle(rout);
					}
					byte[]attrs = attStrmLocal.mv();
					if (attrs.Length > 0) {
						if (stats != null) {
							stats.n(attrs);
						}
						desc = EncodingUtils.mY(attrs);
					}
				} catch (System.IO.IOException) {
					throw new ScriptException("rsb:push", "Unable to write to the template stream.", stat);
				} finally {
					// pop the old output stream
					rout.SetCurrentStream(stats);
					if (desc != null && desc.Equals("")) {
						desc = null;
					}
				}
			}else {
				desc = this.description.mA(rout);
			}
			if (desc != null) {
				oldDescColl = outputUsed.SelectItems("rss:description", false);
				outputUsed.SetNamedValue("rss:description", desc);
			}
			if (title != null) {
				oldTitColl = outputUsed.SelectItems("rss:title", false);
				outputUsed.SetNamedValue("rss:title", title);
			}
			// check for CDATA
			if (isCDATA) {
				outputUsed.SetNamedValue("_cdata_description", "true");
				// set the CDATA flag - if the outputter supports this
				// it will use it...
			}
			ItemEventArgs prevStack = null;
			// Get the previous item - if it exists.
			if (this.metaItem != null) {
				// we have a stack
				prevStack = rout.TryGetItem(this.metaItem.mA(rout));
			}
			if (prevStack != null) {
				rout.PushError(prevStack);
			}
			// The output stack is switched
			try {
				if (iphoneFeedFlag) {
					// the iphone formatter requires this
					ItemEventArgs tmpRec = new ItemEventArgs(outputUsed.aob);
					tmpRec.mw(outputUsed.mz());
					tmpRec.mY(outputUsed.mv());
					// copy everything to the temp one.. this is the only way to convert it.
					outputUsed.mY(new TableDefinition2()); // blank out the old one.. so that it wont blow away the record state
					rout.DispatchFirst(tmpRec);
				}else {
					rout.DispatchFirst(outputUsed);
				}
			} finally {
				// restore the stacks
				if (desc != null && iphoneFeedFlag != true) {
					outputUsed.SetNamedList("rss:description", oldDescColl);
				}
				if (title != null && iphoneFeedFlag != true) {
					outputUsed.SetNamedList("rss:title", oldTitColl);
				}
				if (prevStack != null) {
					rout.PopErrorItem();
				}
			}
		}
		/**
  * Returns the Human readable form of this statement.
  *            This is used for debugging.
  */
		public string GetName() {
			string ret = "";
			return (ret);
		}
	}
} // end namespace
