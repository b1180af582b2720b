/*
 * Copies attribute values from one context item into a newly created one. The constructor reads
 * the from, to and map templates. Execute renders these templates and parses the map text into
 * pairs. It caches the parsed map in MapString and Mappings unless the map template is dynamic. It
 * then copies values for each pair, expanding wildcard pairs over the matching source names.
 */
using System;

namespace App.Metadata
{
	internal sealed class MapElement : IRsbElement
	{
		private FormatTemplate fromTemplate;

		private FormatTemplate mapTemplate;

		private XmlNode scriptNode;

		private FormatTemplate toTemplate;

		internal RsbItem InputItem = null;

		internal DatePartMap Mappings = null;

		internal String MapString = null; // the map

		internal RsbItem OutputItem = null;

		public MapElement(XmlNode rssb)
		{
			this.scriptNode = rssb;

			int i = 0;
			ObjectEnumerator e = (ObjectEnumerator)(scriptNode.Attributes.CreateEnumerator());
			while(e.HasNext()) {
				XmlAttribute attrib = (XmlAttribute)(e.NextItem());
				String name = attrib.GetLocalName();
				String val = attrib.GetValue();

				// Names also match by prefix, so "input" counts as from and "output" as to; any
				// other name throws.
				if (name.Equals("from") || name.StartsWith("in")) {
					fromTemplate =  new FormatTemplate(val, scriptNode);
				} else if (name.Equals("to") || name.StartsWith("out")) {
					this.toTemplate =  new FormatTemplate(val, scriptNode);
				} else if (name.Equals("map")) {
					this.mapTemplate =  new FormatTemplate(val, scriptNode);
				} else {
					throw new ScriptException("rsb:map",
						"Unknown attribute \"" + name + "\".", scriptNode);
				}
				i++;
			}

			if (this.fromTemplate == null || this.toTemplate == null || this.mapTemplate == null) {
				throw new ScriptException("rsb:map",
					"The \"from\", \"to\" and \"map\" attributes must be specified.", scriptNode);
			}
		}

		/// <summary>
		/// Writes source value i to OutputItem as targetName#(i+1), so two values under "a" mapped
		/// to "b" become "b#1" and "b#2". A null value list copies nothing.
		/// </summary>
		private void CopyValues(string sourceName, String targetName, RsbItem source, RsbItem target)
		{
			ObjectList values = source.GetValues(sourceName, true);
			if (values == null) {
				return;
			}

			ObjectList copies = new ObjectList();

			for (int i=0; i < values.GetCount(); i++) {
				copies.Add(values.GetAt(i));
				OutputItem.SetAttribute(targetName + "#" + (i+1), (String)values.GetAt(i));
			}
		}

		public void Execute(RequestContext cxt)
		{
			cxt.FlushPending();
			cxt.SetDepth(scriptNode.Offset);

			InputItem = cxt.FindItem(this.fromTemplate.Render(cxt));
			if (InputItem == null) {
				throw new ScriptException("rsb:map",
					"The input item " + this.fromTemplate.Render(cxt) + " could not be found.",
					scriptNode);
			}
			OutputItem = cxt.CreateUserItem(this.toTemplate.Render(cxt));
			if (MapString == null || this.mapTemplate.IsDynamic()) {
				// Read the user's map
				MapString = this.mapTemplate.Render(cxt);

				Mappings = new DatePartMap();

				String src = null;
				String dstToken = "";
				int thisState = 1;
				int otherState = 2;
				int state = 1; // 1 -> looking for src attribute (foo)
						// 2 -> looking for dst attribute (bar)
				for (int i = 0; i < MapString.Length; i++) {
					// Tokens are runs of letters, digits, ':', '@', '#', '_' and '*'. Any other
					// character ends a token, so in "foo -> bar" the arrow and the spaces only
					// separate. Tokens alternate between source and destination, and each
					// completed destination records a pair through ue.
					char ch = MapString[i];

					if ((ch >= 'A' && ch <= 'Z') ||
					    (ch >= 'a' && ch <= 'z') ||
					    (ch >= '0' && ch <= '9') ||
					    ch == ':' || ch == '@' ||
					    ch == '#' || ch == '_' || ch == '*') {
						// The character can be part of a token
						dstToken += ch;
					} else {
						// We have seen a token boundary
						if (dstToken.Equals("") == false) {
							if (state == thisState) {
								state = otherState;
								src = dstToken.ToString();
								dstToken = "";
							} else {
								state = thisState;
								Mappings.ue(src, dstToken);
								dstToken = "";
							}
						}
					}					
				}

				// Process any left over scrap at the end
				if (dstToken.Equals("") == false) {
					if (state != otherState) {
						throw new ScriptException("rsb:map", 
							"Invalid map string.", scriptNode);
					}

					Mappings.ue(src, dstToken);
				} else {
					if (state == otherState) {
						throw new ScriptException("rsb:map", 
							"Invalid map string.", scriptNode);
					}
				}
			}

			bool aggregate = false;

			ObjectEnumerator keys = Mappings.uZ();
			while (keys.HasNext()) {
				// The check runs before each entry, so an aggregate pair rejects any entry that
				// comes after it.
				if (aggregate == true) {
					throw new ScriptException("rsb:map", 
						"The map can have only one mapping if an aggregate map (foo:* -> bar:*) is used.",
						scriptNode);
				}

				String dstBar = (String)keys.NextItem();
				String srcFoo = (String)Mappings.uk(dstBar);

				int iStar = dstBar.IndexOf("*");
				int xStar = srcFoo.IndexOf("*");

				if (xStar != -1) {
					aggregate = true;

					if (iStar == -1) {
						throw new ScriptException("rsb;map",
							"If the source maps to more than one attribute, the destination cannot be a single attribute.",
							scriptNode);
					}

					// Iterate over photo#* to figure out the
					// corresponding photo#1, photo#2, photo#3 etc
					ObjectList iPhotos = InputItem.FindNames(srcFoo);
					for (int i=0; i < iPhotos.GetCount(); i++) {
						String aPhoto = "";

						// Each target name is dstBar up to its star plus the matched name from
						// srcFoo's star position onward. So srcFoo "photo#*", dstBar "img#*" and
						// match "photo#2" give "img#2", whose values become "img#2#1" and so on.
						aPhoto += StringHelper.L(dstBar, 0, iStar);
						String iPhoto = (String)iPhotos.GetAt(i);
						aPhoto += StringHelper.uS(iPhoto, xStar);

						CopyValues(iPhoto, aPhoto, InputItem, OutputItem);
					}

				} else {
					CopyValues(srcFoo, dstBar, InputItem, OutputItem);
				}
			}
		}

		public String Describe()
		{
			String e = ""; 
			return e;
		}
	}		
}
