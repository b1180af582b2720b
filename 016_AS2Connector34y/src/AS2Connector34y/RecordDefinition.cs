/*
 * Holds the result of parsing one structure file. It keeps a name and code taken from the file
 * path, a length flag telling which path pattern matched, the root segment tree, and the table of
 * record definitions from the imported records file. FindDefinition searches that table by record
 * name.
 */
using System.Collections;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;
using nsoftware;
using nsoftware.async;
using MelmeTro;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Runtime.Remoting;
using System.Collections.Concurrent;
using System.Security;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace AS2Connector34y
{
	internal sealed class RecordDefinition : EdiNodeBase
	{
		private TextBuffer recordName;

		private int recordLength;

		private As2Client.ClientState definitions;

		public RecordDefinition()
		{
			this.definitions = new As2Client.ClientState();
			this.recordName = new TextBuffer();
			this.X = new TextBuffer();
		}

		public string GetName()
		{
			return this.recordName.b() as string;
		}

		public void SetName(string s)
		{
			this.recordName.L(s);
		}

		public string GetCode()
		{
			return this.X.b() as string;
		}

		public void SetCode(string s)
		{
			this.X.L(s);
		}

		/// <summary>
		/// Returns recordLength, which is 0 when the path matched RecordFileRegex and 1 when it
		/// matched SegmentFileRegex.
		/// </summary>
		public int GetCharsetName()
		{
			return this.recordLength;
		}

		public void SetLength(int i)
		{
			this.recordLength = i;
		}

		public HX GetSegment()
		{
			return this.R;
		}

		public void SetSegment(HX hX)
		{
			this.R = hX;
		}

		public void SetDefinitions(Hashtable h)
		{
			this.definitions.properties = (Hashtable)h;
		}

		public HL FindDefinition(string s)
		{
			return NetworkHelper.GetItem((IDictionary)this.definitions.properties, s) as HL;
		}
	}
}
