/*
 * Emits the element's text, either literally or rendered as a template. The text goes to the
 * context's current stream and, when printtofeed is true, to the response stream as well.
 */
using System;

namespace App.Metadata
{
	internal sealed class PrintElement : IRsbElement
	{
		private TextBuilder text = new TextBuilder();

		internal bool PrintToFeed = false;

		internal bool IsLiteral = false;

		private FormatTemplate template = null;

		private XmlNode scriptNode = null;

		public PrintElement (XmlNode rssb)
		{
			this.scriptNode = rssb;

			this.text.uk(scriptNode.TextBuffer);

			int i = 0;
			ObjectEnumerator e = (ObjectEnumerator)(scriptNode.Attributes.CreateEnumerator());
			while(e.HasNext()) {
				XmlAttribute attrib = (XmlAttribute)(e.NextItem());
				String name = attrib.GetLocalName();
				String val = attrib.GetValue();

				// Only printtofeed and literal are recognized, and each sets its flag when its
				// value is "true" in any case.
				if (StringHelper.ut(name, "printtofeed") && val.ToLower().Equals("true")) {
					this.PrintToFeed = true;
				} else if (StringHelper.ut(name, "literal") && val.ToLower().Equals("true")) {
					IsLiteral = true;
				} else {
					throw new ScriptException("rsb:print",
						"Unknown attribute \"" + name + "\".",
						scriptNode);
				}
				i++;
			}
		}

		public String Describe()
		{
			String xs = ""; 
			return xs;
		}

		internal void AppendText(String val) 
		{
			this.text.uk(val);
		}

		public void Execute(RequestContext cxt)
		{
			cxt.FlushPending();
			cxt.SetDepth(scriptNode.Offset);
			// Any failure while rendering or writing is rethrown as a ScriptException tied to this
			// node.
			try {
				byte[] buffer = this.RenderBytes(cxt);

				OutputStreamWrapper rw = cxt.GetStream();
				if (rw != null) {
					rw.Write(buffer);
				}

				if (this.PrintToFeed == true) {
					if (cxt.responseStream != null) {
						cxt.responseStream.Write(buffer);
					}
				}
			} catch (Exception ex) {
				throw new ScriptException("rsb:print", ExceptionFormatter.uL(ex), scriptNode);
			}
		}

		internal byte[] RenderBytes(RequestContext cxt)
		{
			byte[] buffer = NameMatcher.ut(RenderText(cxt));
			return buffer;
		}

		internal String RenderText(RequestContext cxt)
		{
			String aVal = "";
			if (IsLiteral) {
				aVal = this.text.Nq();
			} else {
				// The template is built once from the text held at the first render and then
				// reused, so AppendText must come before the first non-literal render.
				if (template == null) {
					template = new FormatTemplate(this.text.Nq(), scriptNode, false);
				}
				aVal = template.Render(cxt);
			}
			return aVal;
		}
	}		
}
