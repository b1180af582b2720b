namespace QuadeRix
{
	/// <summary>
	/// One relationship of a package part (an element of a .rels part): its type and target,
	/// whether the target lies outside the package (TargetMode="External"), and the content type
	/// OpcPackage gives the target. An internal target is taken against the folder of the part
	/// the relationship belongs to.
	/// </summary>
	internal sealed class Relationship
	{
		/// <summary>Writes one byte to a stream; the last two arguments are not used.</summary>
		internal static void WriteByteToStream<T0>(T0 stream, byte value, int key1, int key2) where T0 : System.IO.Stream
		{
			stream.WriteByte(value);
		}

		private string type;
		private string target;
		private bool external;
		private string title = "";

		public Relationship(XmlNode node, string basePath)
		{
			this.type = node.FindAttributeValue("Type");
			this.target = node.FindAttributeValue("Target");
			this.external = EncodingHelper.EqualsIgnoreCaseText(node.FindAttributeValue("TargetMode"), "External");
			if (!this.external && !this.target.StartsWith("/"))
			{
				this.target = (basePath.EndsWith("/") ? basePath : basePath + "/") + this.target;
			}
		}

		public string Type()
		{
			return this.type;
		}

		public string Target()
		{
			return this.target;
		}

		public void SetTarget(string value)
		{
			this.target = value;
		}

		public bool IsExternal()
		{
			return this.external;
		}

		public void SetTitle(string value)
		{
			this.title = value;
		}
	}
}
