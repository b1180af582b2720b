/*
 * A protocol message carrying three strings (a label, a tag and content), all fixed by the
 * constructor except the tag, which SetTag replaces. Clone makes a shallow memberwise copy. The
 * nested HashState struct only groups hash and key word arrays, a byte buffer and a bit count.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SmtpOpsu
{
	
	
	
	
	internal class TripleValue : ProtocolMessage
	{
		
		protected internal string label;
		
		protected internal string tag;
		
		protected internal string content;

		public TripleValue() : this("", "", "")
		{
		}
		
		/// <summary>
		/// The arguments are stored exactly as given, nulls included; the parameterless constructor
		/// passes empty strings instead.
		/// </summary>
		public TripleValue(string scheme, string dlgHeader, string dlgData)
		{
			label = scheme;
			tag = dlgHeader;
			content = dlgData;
		}

		public string GetLabel()
		{
			IEquatable<string> equatable = label;
			return (string)equatable;
		}

		public string GetOsMajorVersion()
		{
			IComparable<string> comparable = tag;
			return (string)comparable;
		}

		public string GetContent()
		{
			IEnumerable enumerable = content;
			return enumerable as string;
		}
		public void SetTag(string value)
		{
			tag = value;
		}

		public override object Clone()
		{
			object clone = MemberwiseClone();
			return clone;
		}
		[StructLayout(LayoutKind.Auto)]
		internal struct HashState
		{
			
			internal uint[] hashWords;
			
			internal uint[] keyWords;
			
			internal byte[] buffer;
			
			internal ulong bitCount;
		}
	}
}
