/*
 * Holds one result item and exposes its attributes as strings, with non-string values becoming
 * null. Every accessor reads Item directly, so it needs the non-null item that recreated and
 * empty-template items lack.
 */
namespace shared30f
{
	[System.ComponentModel.ToolboxItem(false)]
	internal class FeedItem : System.Web.UI.Control, System.Web.UI.INamingContainer
	{
		private MelmeTro.RSBItem item;

		public MelmeTro.RSBItem Item
		{
			get
			{
				return item;
			}
			set
			{
				item = value;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Attr")]
		public System.String this[System.String a]
		{
			get => Item.GetAttr(a) as string;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetAttr(string a, int b)
		{
			return Item.GetAttr(a, b) as string;
		}

		public int GetAttrCount(string a)
		{
			int attrCount = Item.GetAttrCount(a);
			return attrCount;
		}

		public FeedItem(MelmeTro.RSBItem a)
		{
			item = a;
		}
	}
}
