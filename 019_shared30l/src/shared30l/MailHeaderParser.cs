using System;
using System.Web;
using System.Web.UI;

namespace shared30l
{
	/// <summary>
	/// Stores and generates the header lines of a message as name and value
	/// pairs.
	/// </summary>
	internal sealed class MailHeaderParser
	{
		private static bool IsSpace(char c)
		{
			bool a = c == ' ' || c == '\t';
			return a;
		}
		
		private string text = "";
		private NodeList headers = new NodeList();
		
		/// <summary>
		/// Allows a client to declare a Headers object and decide later whether
		/// they want to set values.
		/// </summary>
		internal MailHeaderParser(){}

		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="text">
		/// Headers to be parsed.
		/// </param>
		internal MailHeaderParser(string text)
		{
			this.SetText(text);
			this.Parse();
		}
		
		/// <summary>
		/// Sets the text holding the headers.
		/// </summary>
		/// <param name="text">
		/// The text to be parsed into headers.
		/// </param>
		public void SetText(string text)
		{
			this.text = text;
		}
		
		/// <summary>
		/// Gets the number of headers stored.
		/// </summary>
		/// <returns>The number of stored headers.</returns>
		public int GetCount()
		{
			int count = headers.nU();
			return count;
		}
		
		/// <summary>
		/// Gets the header name at a certain headers index.
		/// </summary>
		/// <param name="index">
		/// The headers index from which to retrieve the header.
		/// </param>
		public string GetName(int index)
		{
			string a = ((NameValuePair3) headers.y(index)).GetName();
			return a;
		}

		/// <summary>
		/// Gets the header value at a certain headers index.
		/// </summary>
		/// <param name="index">
		/// The headers index from which to retrieve the header.
		/// </param>
		public string GetValue(int index)
		{
			string a = ((NameValuePair3) headers.y(index)).GetValue();
			return a;
		}

		/// <summary>
		/// Parses the data from the instance String and adds the headers.
		/// </summary>
		public void Parse()
		{
			ParseHeaders(headers, this.text);
		}

		internal static string GetHost(string line)
		{
			// Returns "" for null, empty or folded continuation lines, which start with a space or
			// tab. Without a colon, the whole line is the name.
			if (line == null || StringHelper.e(line, 887, 788) == 0 || IsSpace(Asn1Object.GetCharAt(line, 0, 942, 930)))
				return "";
			int index = AlternatePacket.FindCharIndex(line, ':', 266, 262);
			if (index == -1)
				index = StringHelper.e(line, 862, 829);
			return StringSlicer.o(line, 0, index);
		}

		internal static string GetFieldValue(string line)
		{
			// For a continuation line, the whole line is the value.
			if (line == null || StringHelper.e(line, 818, 849) == 0 || IsSpace(Asn1Object.GetCharAt(line, 0, 294, 298)))
				return StringSlicer.rm(line, 0);
			// ": " is preferred, so the single following space is dropped. For example, "To: a"
			// gives "a", and "To:a" gives "a" through the plain colon fallback.
			int index = StringSearch.M(line, ": ", 882, 803);
			if (index != -1)
				return StringSlicer.rm(line, index + 2);
			index = AlternatePacket.FindCharIndex(line, ':', 728, 724);
			return index == -1 ? "" : StringSlicer.rm(line, index + 1);
		}

		/// <summary>
		/// Clears the given list and fills it with the headers found in the
		/// given text.  Folded lines are joined to the header they continue.
		/// </summary>
		/// <param name="list">
		/// The list receiving the parsed headers.
		/// </param>
		/// <param name="data">
		/// Headers to be parsed.
		/// </param>
		public static void ParseHeaders(NodeList list, string data)
		{
			// The list is always cleared, so null or empty data leaves it empty.
			FolderFilter.ClearList(list, 216, 183);
			if (null == data || StringHelper.e(data, 161, 194) == 0) return;
			int pos = 0;
			while (pos < data.Length)
			{
				string th = "";
				while (pos < StringHelper.e(data, 237, 142))
				{
					// Physical lines are joined while the next line starts with a space or tab.
					// This unfolds continuation lines, keeping a newline between the pieces.
					int end = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(data, "\r\n", pos, 942, 974);
					if (end == -1) 
					{
						int ipos = pos;
						pos = StringHelper.e(data, 842, 809);
						th = CryptoParameters.ConcatStrings(th, StringSlicer.rm(data, ipos), 947, 940);
						break;
					}
					th = CryptoParameters.ConcatStrings(th, StringSlicer.o(data, pos, end), 666, 645);
					pos = end + 2;
					// Folding stops at the end of the data or when the next line starts with
					// anything other than a space or tab.
					if (pos == StringHelper.e(data, 233, 138) || !IsSpace(Asn1Object.GetCharAt(data, pos, 514, 526))) break;
					th = CryptoParameters.ConcatStrings(th, CryptoProviderBase.newLine, 988, 963);
				}
				// Empty logical lines are skipped.
				if (StringHelper.e(th, 886, 789) == 0) continue;

				int i = AlternatePacket.FindCharIndex(th, ':', 255, 243);
				// Lines without a colon are dropped.
				if (i < 0) continue; // Improper header!
				string head = HttpFileService.NormalizePath(StringSlicer.o(th, 0, i++), 291, 257);
				while (i < StringHelper.e(th, 870, 773) && IsSpace(Asn1Object.GetCharAt(th, i, 337, 349))) i++;
				string value = StringSlicer.rm(th, i).Trim();
				// An empty name adds the value to the last header already in the list.
				if (head.Length == 0 && list.nU() > 0)
					((NameValuePair3) list.nl()).AppendValue(value);

				else list.r((object) new NameValuePair3(head, value));
			}
		}

		/// <summary>
		/// Generates the current Headers in String form to be inserted in some
		/// space of the overall MIME design, as per RFC822.
		/// </summary>
		/// <returns>The current headers, now in String form.</returns>
		public static string JoinHeaders(NodeList list)
		{
			string s = "";
			for (int i = 0; i < list.nU(); i++) 
			{
				NameValuePair3 h2 = (NameValuePair3) list.y(i);
				// Nameless entries are written with no "name:" part, only the space, value and
				// CRLF.
				if (StringHelper.e(h2.GetName(), 296, 331) > 0)
					s = RandomSource.JoinParts(s, h2.GetName(), ":", 416, 469);
				s = MelmeTro.FileOps.Read.K(s, " ", h2.GetValue(), "\r\n", 953, 956);
			}
			string result = s;
			return result;
		}

		public static bool ContainsHeader(NodeList list, string name)
		{
			int i = 0;
			while (i < list.nU()) 
			{
				NameValuePair3 header = (NameValuePair3) list.y(i);
				// The first match wins, so with duplicate names only the earliest is found.
				if (header.MatchesName(name)) return true;
				i++;
			}
			return false;
		}

		public static NameValuePair3 FindHeader(NodeList list, string name)
		{
			// A null list gives null rather than an exception.
			if (null == list) 
				return null;
			int i = 0;
			while (i < list.nU()) 
			{
				NameValuePair3 header = (NameValuePair3) list.y(i);
				if (header.MatchesName(name)) 
					return header;
				i++;
			}
			return null;
		}

		public static string GetHeader(NodeList list, string name)
		{
			NameValuePair3 header = FindHeader(list, name);
			string result;
			if (null != header) 
				result = header.GetValue();
			else
				result = "";
			return result;
		}

		internal static int InitSecurityContext(nsoftware.Sys.Internal.Public.SecHandle credential, string target, uint flags, ref uint contextAttributes, ref ulong expiry, ref nsoftware.Sys.Internal.Public.SecHandle context, ref nsoftware.Sys.Internal.Public.SecBuffer output, int tag1, int tag2)
		{
            return nsoftware.Sys.Internal.Public.SSLSockFilter.InitalizeSecurityContext(credential, target, flags, ref contextAttributes, ref expiry, ref context, ref output);
		}
		internal static string GetCompany(System.Reflection.AssemblyCompanyAttribute attribute, int tag1, int tag2)
		{
            return attribute.Company;
		}
		internal static bool ContainsText(string text, string value, int tag1, int tag2)
		{
            return text.Contains(value);
		}
	}
}
