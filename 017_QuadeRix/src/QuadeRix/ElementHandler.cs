/*
 * Reads a code-list XML file through parser callbacks. A "field" start opens a new list named by
 * its Name attribute, and each "value" start adds its Code attribute to that list. The "field" end
 * registers the finished list by name with inputSource, then clears the pending state. Only one
 * field can be open at a time.
 */
namespace QuadeRix
{
	internal sealed class ElementHandler : XmlParser
	{
		private ParamEntry.PairNodes current = new ParamEntry.PairNodes();

		public ElementHandler() : base(null, new object())
		{
		}

		public void AddSignedElementId(string path)
		{
			// Clearing the pending field first keeps a list left half-built by an earlier read
			// from carrying over into this file.
			current.Name = null;
			current.Value.Reset();
			ResetParser();
			SetBuildDom(false);
			ReadFile(path);
		}

		public override void OnElementStart(string elementNamespace, string elementName, string qualifiedName, bool isEmptyElement)
		{
			TextBuffer2 name = new TextBuffer2();
			name.Set(elementName);
			name.z();
			if (name.dn("field"))
			{
				current.Name = new ElementList();
				current.Value.Set(GetAttributeValueOrNull("Name"));
			}
			else if (name.dn("value"))
			{
				// Relies on an enclosing "field" having set current.Name; a "value" outside any
				// field passes a null list.
				SessionHandler.CollectState<System.Collections.ArrayList, object>(current.Name, GetAttributeValueOrNull("Code"), 487, 386);
			}
		}

		public override void OnElementEnd(string elementNamespace, string qualifiedName, string elementName, bool isEmptyElement)
		{
			TextBuffer2 name = new TextBuffer2();
			name.Set(elementName);
			name.z();
			if (name.dn("field"))
			{
				// The list is registered under the field's Name text, and the pending state is
				// cleared right after so the next field starts empty.
				inputSource.RegisterList(current.Value.GetText(), current.Name);
				current.Value.Reset();
				current.Name = null;
			}
		}
	}
}
