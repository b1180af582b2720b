/*
 * Defines the tree node that XmlParser2 builds while parsing, holding a name, text, parent, and
 * name-keyed child and attribute tables. It also defines the exception that carries a numeric code
 * for ParseString to return.
 */
using System;
using System.Collections;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace AS2Connector34y
{
	internal sealed class XmlNode
	{
		public System.String Name;
		public System.String Value;
		public XmlNode Parent;
		/// <summary>
		/// Keys are child names, and repeats are stored as name[1], name[2] and so on.
		/// </summary>
		public ObjectHashtable Children;
		public ObjectHashtable Attributes;
	internal XmlNode()
	{
Name = null;
			this.Value = null;
			Parent = null;
			Children = null;
		}

	internal static void ClearList<T0>(T0 list, short keyA, int keyB) where T0 : ArrayList
    {
        list.Clear();
    }

	internal sealed class WordBuffer
	{
		internal uint[] Block;
		internal uint[] Schedule;

		internal WordBuffer()
		{
		}
	}
	}

	/*
	 * Exception throw by XMLParser
	 */
	internal sealed class XmlParseException : System.Exception
	{
		public int ErrorCode;

		internal XmlParseException(int code, string message) : base(message)
		{
			this.ErrorCode = code;
		}
	}
}
