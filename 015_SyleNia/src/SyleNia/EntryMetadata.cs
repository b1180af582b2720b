/*
 * Holds descriptive values for one entry: a byte payload, an integer revision, eleven strings and
 * an ObjectList of extras, each exposed through a Get/Set pair. Six of the strings live in fields
 * of a TraceHelper.g instance that each object creates for itself, and the other five are fields
 * of this class. The constructor starts every string at empty, the payload at
 * SessionBase.EmptyBytes and the extras at a new ObjectList. Setters store whatever they receive,
 * null included, without checks.
 */
namespace SyleNia
{
	internal sealed class EntryMetadata
	{
		private byte[] payload;
		private int revision;
		private string title;
		private string comment;
		private string label;
		private string alias;
		private string tag;
		private ObjectList extras;
		private TraceHelper.g details;

		internal EntryMetadata()
		{
			// details has to exist before the six strings held inside it are set below.
			details = new TraceHelper.g();
			payload = SessionBase.EmptyBytes;
			revision = 0;
			title = "";
			comment = "";
			details.u = "";
			details.T = "";
			label = "";
			details.agn = "";
			alias = "";
			details.i = "";
			tag = "";
			details.e = "";
			details.X = "";
			extras = new ObjectList();
		}

		public byte[] GetPayload()
		{
			return payload;
		}

		public void SetPayload(byte[] a)
		{
			// Unlike the other setters, the payload goes through ByteArrayHelper.I before it is
			// stored.
			payload = ByteArrayHelper.I(a);
		}

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string a)
		{
			title = a;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string a)
		{
			comment = a;
		}

		public ObjectList GetExtras()
		{
			return extras;
		}

		public void SetExtras(ObjectList a)
		{
			extras = a;
		}

		public string GetName()
		{
			return details.u;
		}

		public void SetName(string a)
		{
			details.u = a;
		}

		public string GetKeyword()
		{
			return details.T;
		}

		public void SetKeyword(string a)
		{
			details.T = a;
		}

		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string a)
		{
			label = a;
		}

		public int GetRevision()
		{
			return revision;
		}

		public void SetRevision(int a)
		{
			revision = a;
		}

		public string GetSubject()
		{
			return details.agn;
		}

		public void SetSubject(string a)
		{
			details.agn = a;
		}

		public string GetAlias()
		{
			return alias;
		}

		public void SetAlias(string a)
		{
			alias = a;
		}

		public string GetDetail()
		{
			return details.i;
		}

		public void SetDetail(string a)
		{
			details.i = a;
		}

		public string GetTag()
		{
			return tag;
		}

		public void SetTag(string a)
		{
			tag = a;
		}

		public string GetSource()
		{
			return details.e;
		}

		public void SetSource(string a)
		{
			details.e = a;
		}

		public string GetOwner()
		{
			return details.X;
		}

		public void SetOwner(string a)
		{
			details.X = a;
		}

		static EntryMetadata()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
