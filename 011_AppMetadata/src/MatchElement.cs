/*
 * Runs its child elements only when a rendered value matches a rendered pattern; otherwise it runs
 * the attached else element. The constructor requires the value and pattern templates and maps the
 * type exact, glob or regex to matchType 0, 1 or 2. Execute renders both templates on every run
 * and branches on that number.
 */
using System;
using System.Text.RegularExpressions;

namespace App.Metadata
{
	internal sealed class MatchElement : IRsbElement, IRsbContainer
	{
		private int matchType = 0;

		private IRsbElement elseBranch = null;

		private XmlNode scriptNode;

		private FormatTemplate patternTemplate = null;
		
		private Regex regex = null;

		private FormatTemplate valueTemplate = null;

		private String matchKind = "exact";

		public MatchElement(XmlNode rssb)
		{
			this.scriptNode = rssb;

			this.elseBranch = null;

			int i = 0;
			ObjectEnumerator e = (ObjectEnumerator)(scriptNode.Attributes.CreateEnumerator());
			while(e.HasNext()) {
				XmlAttribute attrib = (XmlAttribute)(e.NextItem());
				String name = attrib.GetLocalName();
				String val = attrib.GetValue();

				// The type text is checked only after the loop, so an unknown type fails at
				// construction, not at run time.
				if (StringHelper.ut(name, "pattern")) {
					patternTemplate =  new FormatTemplate(val, scriptNode);
				} else if (StringHelper.ut(name, "type")) {
					matchKind = val;
				} else if (StringHelper.ut(name, "value")) {
					this.valueTemplate =  new FormatTemplate(val, scriptNode);
				} else {
					throw new ScriptException("rsb:match",
						"Unknown attribute " + name + ".", scriptNode);
				}
				i++;
			}

			if (this.valueTemplate == null || patternTemplate == null) {
				throw new ScriptException("rsb:match",
					"The attribute 'value' & 'pattern' must be specified for a rsb:match.",
					scriptNode);
			}

			if (matchKind.Equals("exact")) {
				matchType = 0;
			} else if (matchKind.Equals("glob")) {
				matchType = 1;
			} else if (matchKind.Equals("regex")) {
				matchType = 2;
			} else {
				throw new ScriptException("rsb:match",
					"The attribute 'type' can only be 'exact', 'glob' or 'regex'.",
					scriptNode);
			}
		}

		public void Execute(RequestContext cxt)
		{
			cxt.FlushPending();
			cxt.SetDepth(scriptNode.Offset);
			bool x = false;
			String value = this.valueTemplate.Render(cxt);
			String pattern = (String)(patternTemplate.Render(cxt));

			switch (matchType) {
				case 0:
					if (pattern.Equals(value)) {
						x = true;
					}
					break;
				case 1:
					if (GlobMatcher.uS(value, pattern)) {
						x = true;
					}
					break;
				case 2:
					// The compiled Regex is cached after the first run and rebuilt only when the
					// pattern template is dynamic. Match is unanchored, so pattern "ab" matches
					// value "xaby".
					if (regex == null || patternTemplate.IsDynamic() == true) {
						regex = new Regex(pattern);
					}
					Match m = regex.Match(value);
					if (m.Success) {
						x = true;
					}
					break;
			}

			if (x) {
				// Children run in document order through the element stored in each node's
				// UserData; nodes without one are skipped.
				ObjectList ports = scriptNode.GetChildren();
				ObjectEnumerator e = ports.CreateEnumerator();
				while(e.HasNext()) {
					XmlNode node = (XmlNode)(e.NextItem());

					IRsbElement kt = (IRsbElement)(node.UserData);
					if (kt != null) {
						kt.Execute(cxt);
					}
				}
			} else {
				if (this.elseBranch != null) {
					this.elseBranch.Execute(cxt);
				}
			}
		}

		/// <summary>
		/// Only a node whose UserData is an ElseElement is taken. It is removed from the children
		/// so that a successful match does not also run it as an ordinary child.
		/// </summary>
		public void SetElseBranch(XmlNode l)
		{
			if (l.UserData is ElseElement) {
				// l is a rsb:else node

				scriptNode.RemoveChild(l);
				elseBranch = (ElseElement)(l.UserData);
			}
		}

		public String Describe()
		{
			String xs = "";
			ObjectList ports = scriptNode.GetChildren();
			ObjectEnumerator e = ports.CreateEnumerator();
			while(e.HasNext()) {
				XmlNode node = (XmlNode)(e.NextItem());

				IRsbElement kt = (IRsbElement)(node.UserData);
				if (kt != null) {
					xs = xs + kt.Describe();
				}
			}

			if (this.elseBranch != null && this.elseBranch.Describe().Length > 0) {
				xs = xs + "else(" + this.elseBranch.Describe() + ")";
			}
			return xs;
		}
	}		
}
