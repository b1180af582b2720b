/*
 * Static helpers that build parser node objects: HeaderParameter2 name/value pairs from strings or
 * ints, XmlNode2 elements with given children and text, and numbers converted to another base.
 */
using System;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;
using nsoftware;
using nsoftware.async;
using MelmeTro;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.Remoting;
using System.Collections.Concurrent;
using System.Security;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace AS2Connector34y
{
	internal sealed class NodeFactory
	{
		public static HeaderParameter2 CreateNamedNode(string name, string value)
		{
			object node = new HeaderParameter2(name, "", "", value);
			return node as HeaderParameter2;
		}

		public static HeaderParameter2 CreateIntNode(string name, int value)
		{
			object buffer = new TextBuffer();
			(buffer as TextBuffer).n(value);
			object node = new HeaderParameter2(name, "", "", ((TextBuffer)buffer).b());
			return node as HeaderParameter2;
		}

		public static XmlNode2 CreateElementNode(string name, SegmentArrayList children, string text)
		{
			// The node gets no parent, the name in two positions, the given children, an empty
			// second list and zeros for the last two arguments.
			object node = new XmlNode2((XmlNode2)null, "", name, "", name, children, new SegmentArrayList(), 0, 0);
			(node as XmlNode2).Text.lf(text);
			return node as XmlNode2;
		}

		/// <summary>
		/// Convert.ToString accepts only bases 2, 8, 10 and 16 and throws ArgumentException for any
		/// other base; negative values in bases other than 10 come out in two's complement.
		/// </summary>
		internal static string ToBaseString(long value, int toBase, int key, char check)
		{
			return Convert.ToString(value, toBase);
		}
	}
}
