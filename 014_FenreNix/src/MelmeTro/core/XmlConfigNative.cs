using System.Xml;

namespace MelmeTro.core
{
	/// <summary>
	/// Reads the settings XML by node references: "/Root/" is the root element, "/Root/[i]" its
	/// i-th child element, counted from 1.
	/// </summary>
	internal class XmlConfigNative
	{
		private XmlDocument document;
		private XmlElement node;
		private bool parseAll;

		public XmlConfigNative(object owner, object handler) {
		}

		public void editParseAll(bool value) {
			parseAll = value;
		}

		public void SetConfig(string xml) {
			document = new XmlDocument();
			document.LoadXml(xml);
			node = document.DocumentElement;
		}

		public void setNodeRef(string path) {
			string[] steps = path.Trim('/').Split('/');
			XmlElement current = document.DocumentElement;
			if (current.Name != steps[0]) {
				throw new XmlException("No node " + steps[0] + " in the settings.");
			}
			for (int i = 1; i < steps.Length; i++) {
				int index = int.Parse(steps[i].Trim('[', ']'));
				current = ChildElement(current, index);
			}
			node = current;
		}

		public XmlConfigNative NodeRoot {
			get { return this; }
		}

		/// <summary>
		/// The number of child elements of the current node.
		/// </summary>
		public int getNodeCount() {
			int count = 0;
			foreach (XmlNode child in node.ChildNodes) {
				if (child is XmlElement) count++;
			}
			return count;
		}

		public string getNodeName() {
			return node.Name;
		}

		public string getValue() {
			return node.InnerText;
		}

		private static XmlElement ChildElement(XmlElement parent, int index) {
			int count = 0;
			foreach (XmlNode child in parent.ChildNodes) {
				if (child is XmlElement && ++count == index) return (XmlElement) child;
			}
			throw new XmlException("No child " + index + " of " + parent.Name + " in the settings.");
		}
	}
}
