/*
 * Hands an item to the context's top handler after optionally overriding its title and
 * description. Execute picks the named item or the current output item. The description comes from
 * the desc template or from what the child elements print. The element then swaps in rss:title and
 * rss:description, pushes an optional meta item and runs the handler. Afterwards it pops the meta
 * item and, unless copying, restores the replaced values.
 */
using System;

namespace App.Metadata
{
	internal sealed class PushElement : IRsbElement
	{
		private FormatTemplate encodingTemplate = null;

		private FormatTemplate descriptionTemplate = null;

		private FormatTemplate itemTemplate = null;

		private RsbItem item = null;

		private FormatTemplate metaTemplate = null;

		private XmlNode scriptNode = null;

		private FormatTemplate titleTemplate = null;

		public PushElement(XmlNode rssb)
		{
			this.scriptNode = rssb;

			int i = 0;
			ObjectEnumerator e = (ObjectEnumerator)(scriptNode.Attributes.CreateEnumerator());
			while(e.HasNext()) {
				XmlAttribute attrib = (XmlAttribute)(e.NextItem());
				String name = attrib.GetLocalName();
				String val = attrib.GetValue();

				// Besides item and title, names match by lowercase prefix, so "description" and
				// "Desc" both set the description template.
				if (StringHelper.ut(name, "item") == true) {
					itemTemplate = new FormatTemplate(val, scriptNode);
				} else if (StringHelper.ut(name, "title") == true) {
					this.titleTemplate = new FormatTemplate(val, scriptNode);
				} else if (name.ToLower().StartsWith("desc") == true) {
					this.descriptionTemplate = new FormatTemplate(val, scriptNode);
				} else if (name.ToLower().StartsWith("meta") == true) {
					metaTemplate = new FormatTemplate(val, scriptNode);
				} else if (name.ToLower().StartsWith("encod") == true) {
					this.encodingTemplate = new FormatTemplate(val, scriptNode);
				} else {
					throw new ScriptException("rsb:push",
						"Unknown attribute " + name +
						".", scriptNode);
				}
				i++;
			}
		}

		public void Execute(RequestContext cxt)
		{
			cxt.FlushPending();
			cxt.SetDepth(scriptNode.Offset);

			bool isCdata = false;
			String descNew = null;
			String titleNew = null;
			ObjectList outDesc = null;
			ObjectList outTitle = null;
			// When ajl is set, the handler receives a copy of the item, and the original's
			// attributes are emptied instead of restored.
			bool copy = cxt.outputOptions.ajl;

			if (this.encodingTemplate != null) {
				if ((this.encodingTemplate.Render(cxt)).ToLower().Equals("cdata")) {
					isCdata = true;
				}
			}
			if(this.itemTemplate != null) {
				item = cxt.TryFindItem(this.itemTemplate.Render(cxt));
				if (item == null) {
					throw new ScriptException("rsb:push", "No such item " +
						this.itemTemplate.Render(cxt), scriptNode);
				}
			} else { 
				item = cxt.PeekOutput();
			}

			if (this.titleTemplate != null) {
				titleNew = this.titleTemplate.Render(cxt);
			}

			// With no desc template, children run with the stream redirected into a MemoryBuffer.
			// Their output is also copied to the previous stream and decoded to become the
			// description. The finally block restores the stream even on failure, and empty output
			// leaves the description untouched.
			if(this.descriptionTemplate == null) {
				OutputStreamWrapper previousRW = null;
				try {
					MemoryBuffer storage = new MemoryBuffer();
					previousRW = cxt.GetAltStream();
					cxt.SetStream(storage);
					ObjectList ports = scriptNode.GetChildren();
					ObjectEnumerator e = ports.CreateEnumerator();
					while(e.HasNext()) {
						XmlNode node = (XmlNode)(e.NextItem());
						IRsbElement kt = (IRsbElement)(node.UserData);
						if (kt != null) {
							kt.Execute(cxt);
						}
					}
					byte[] buf = storage.ux();
					if (buf.Length > 0) {
						if (previousRW != null) {
							previousRW.Write(buf);
						}
						descNew = NameMatcher.uv(buf);
					}
				} catch(System.IO.IOException) {
					throw new ScriptException("rsb:push",
						"Unable to write to the template stream.",
						scriptNode);
				} finally {
					cxt.SetStream(previousRW);

					if (descNew != null && descNew.Equals("")) {
						descNew = null;
					}
				}
			} else {
				descNew = this.descriptionTemplate.Render(cxt);
			}

			// The old values are saved before replacing, so the finally block can restore them
			// after the handler runs.
			if (descNew != null) {
				outDesc = item.GetValues("rss:description", false);
				item.ReplaceAttribute("rss:description", descNew);
			}

			if (titleNew != null) {
				outTitle = item.GetValues("rss:title", false);
				item.ReplaceAttribute("rss:title", titleNew);
			}

			if (isCdata) {
				item.ReplaceAttribute("_cdata_description", "true");
			}

			RsbItem cut = null;
			if (metaTemplate != null) {
				cut = cxt.TryFindItem(metaTemplate.Render(cxt));
			}

			if (cut != null) {
				cxt.PushItem(cut);
			}

			try {
				if (copy) {
					// The copy takes the item's name, search prefixes and attributes, and then the
					// original is given an empty DatePartMap.
					RsbItem _np = new RsbItem(item.itemName);
					_np.SetSearchPrefixes(item.GetSearchPrefixes());
					_np.SetAttributes(item.GetAttributes());
					item.SetAttributes(new DatePartMap());
					cxt.RunTopHandler(_np);				
				} else {
					cxt.RunTopHandler(item);
				}
			} finally {
				if (descNew != null && copy == false)
					item.SetValues("rss:description", outDesc);
				if (titleNew != null && copy == false)
					item.SetValues("rss:title", outTitle);
				// The meta item is popped only if it was pushed, which keeps the context's item
				// stack balanced.
				if (cut != null) {
					cxt.PopItem();
				}
			}
		}

		public String Describe()
		{
			String xs = ""; 
			return xs;
		}
	}		
}
