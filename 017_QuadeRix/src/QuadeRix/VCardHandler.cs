/*
 * Reads and writes vCards. WriteCard gathers the attributes of the current input item and writes
 * one BEGIN/END block. Standard properties come first, then custom ones, and parameters come from
 * "params:" attributes. ReadCard loads the whole stream and passes the text to a RecordParser
 * built on this handler. ProcessProperty turns each property into numbered output values and an
 * HTML table row, and pushes one item per card at END. The occurrence counters, lastKey, Params
 * and the output slot are shared across these calls and are reset on every BEGIN. ArrayCopier is
 * the separator-driven tokenizer used to split property values.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix {
	internal sealed class VCardHandler : ContentWriter, IFileMover {
		/// <summary>
		/// Maps each lowercased property name to its PropertyCounter, so repeated properties get
		/// keys like "tel#1", "tel#2". Cleared by Reset.
		/// </summary>
		ObjectTable hash;
		/// <summary>
		/// Set by ReadCard; when true, ProcessProperty drops properties whose names it does not
		/// recognise.
		/// </summary>
		bool CardOnly;
		/// <summary>
		/// Label names the pushed item (FN's value, or "unnamed"); Source collects the HTML table
		/// rows. Source is assigned here only in Reset, so a BEGIN must come before rows are
		/// appended.
		/// </summary>
		BitBuffer2.Slot output = new BitBuffer2.Slot();
		static string crlf = "\r\n";

		/// <summary>
		/// Names written without the X-CUSTOM- prefix. Only the keys matter; every value is the
		/// shared placeholder.
		/// </summary>
		static ObjectTable csvAliases;
		static Object none = new Object();

		/// <summary>
		/// Runs on every BEGIN, so each card in one stream gets its own table, counters and
		/// parameters. lastKey becomes "" and the label returns to "unnamed".
		/// </summary>
		public override void Reset ()  {
			output.Source = new TextBuilder();
			hash.Clear();
			Params.Clear();
			base.LastError = null;
			lastKey = "";
			CardOnly = false;
			output.Label = "unnamed";
		}

		public override void WriteCard (StreamWriter Q) {
			ClearOutputItem();

			RSBContext inputs = GetInput();
			// When set, attributes that are neither standard names nor "params:" entries are not
			// written at all.
			bool cardOnly = ReadOnlyItemException.ParseBool(inputs.GetInput("cardpropertyonly"), 988, 900);

			try {
				Q.Write("BEGIN:VCARD" + crlf);

				object prefix = inputs.GetInput("prefix");
				// A blank prefix falls back to "*" before the item's attribute names are listed.
				if (StringHelpers2.IsBlank((string) prefix))
					prefix = "*";

				string[] k = inputs.GetInputItem().ListAttrs((string) prefix);
				ArrayList f = new ArrayList();
				ArrayList q = new ArrayList();
				for (int x = 0; x < k.Length; ++x) {
					string attr = k[x];
					if (StringHelpers2.IsBlank(attr)) continue;

					string h = "";
					string d = "";

					d = k[x];
					// The text before the first ':' (lowercased) chooses the "params" case, and
					// the text after it becomes the Params key. For "params:tel:type", h is
					// "params" and d is "tel:type".
					int c = k[x].IndexOf(':');
					if (c > -1) {
						h = k[x].Substring(0, c).ToLower();
						d = k[x].Substring(c + 1);
					}

					// The whole attribute name is compared uppercased, so "tel" matches TEL.
					if (csvAliases.ContainsKey(attr.ToUpper()))
						f.Add(attr);
					else if (h == "params") {
						int count = inputs.GetInputCount(attr);

						UntypedList pList = new UntypedList(count);
						// A blank key still gets stored, with an empty list. Values are read as
						// attr#1 … attr#count.
						if (!StringHelpers2.IsBlank(d)) {
							for (int i = 0; i < count; ++i)
								pList.Add(inputs.GetInput(attr + "#" + (i + 1)));
						}
						Params.Set(d, pList);
					}
					else if (!cardOnly)
						q.Add(attr);
				}

				// Standard properties are written before custom ones, whatever order the
				// attributes were listed in.
				for (int i = 0; i < f.Count; ++i)
					WriteAttribute(Q, (string) f[i], true);

				if (!cardOnly)
					for (int i = 0; i < q.Count; ++i) {
						WriteAttribute(Q, (string) q[i], false);
					}

				Q.Write("END:VCARD" + crlf);

			} catch (Exception e) {
				base.LastError = new RSBException("rsb:write", e.Message);
			}
			if (base.LastError != null)
				throw base.LastError;
		}

		/// <summary>
		/// With more than one value, each index is written as its own line; otherwise only index 0
		/// is written.
		/// </summary>
		private void WriteAttribute(StreamWriter Q, string name, bool csv) {
				RSBContext inputs = GetInput();
				int count = inputs.GetInputCount(name);

				if (count > 1) {
					for (int i = 0; i < count; ++i)
						WriteAttribute(Q, name, i, csv);
				} else
					WriteAttribute(Q, name, 0, csv);
		}

		/// <summary>
		/// Index 0 reads the bare name and index n reads name#(n+1), so the second TEL value comes
		/// from "tel#2". The key drops anything up to the first ':'. Custom names not starting with
		/// "X-" (case-sensitive) get "X-CUSTOM-". For example, "nick" becomes X-CUSTOM-NICK. The
		/// value is written exactly as stored.
		/// </summary>
		private void WriteAttribute(StreamWriter Q, string name, int stripV, bool csv) {
				RSBContext inputs = GetInput();

				string input = name;
				string key = name.ToUpper();
				int csvindex = key.IndexOf(':');
				if (csvindex > -1)
					key = key.Substring(csvindex + 1);

				if (stripV > 0)
					input = input + "#" + (stripV + 1);

				if (!csv && !name.StartsWith("X-", StringComparison.Ordinal))
					key = "X-CUSTOM-" + key;

				UntypedList pList = new UntypedList();
				WriteParams(name, stripV, pList);

				string v = (string) inputs.GetInput(input);
				Q.Write(key);

				if (pList.Count > 0) {
					for (int i = 0; i < pList.Count; ++i) {
						NameValuePair4 param = (NameValuePair4) pList[i];

						Q.Write(";");
						Q.Write(param.Name);
						Q.Write("=");
						Q.Write(param.QuoteValue());
					}
				}

				Q.Write(":" + v + crlf);
		}

		/// <summary>
		/// Uses every Params key that begins with name and has at least one character after the one
		/// following it. That tail, uppercased, is the parameter name. For example, with key
		/// "tel:type" holding ["home","work"], index 1 gives TYPE=work, and indexes past the list's
		/// end add nothing.
		/// </summary>
		private void WriteParams(string name, int paramV, UntypedList pList) {
				ListCursor e = (ListCursor) Params.KeyList();
				while (e.HasNext()) {

					string k = (string) e.Next();

					if (k.StartsWith(name, StringComparison.Ordinal)) {
						UntypedList v = (UntypedList) Params.Get(k);
						if (paramV < v.Count
								&& name.Length + 1 < k.Length) {

							NameValuePair4 p = new NameValuePair4();
							p.Name = k.Substring(name.Length + 1).ToUpper();
							p.Value = (string) v[paramV];
							pList.Add(p);
						}
					}
				}
		}

		/// <summary>
		/// The whole stream is read in 1024-char chunks before parsing, and read failures become
		/// RSBException("rsb:read"). Errors from the per-property callbacks are recorded in
		/// LastError and thrown only after ParseLines returns.
		/// </summary>
		public override void ReadCard (StreamReader Q) {
			ClearOutputItem();

			RSBContext inputs = GetInput();
			CardOnly = ReadOnlyItemException.ParseBool(inputs.GetInput("cardpropertyonly"), 85, 13);

			RecordParser parser = new RecordParser(this);
			char[] o = new char[1024];
			TextBuilder r = new TextBuilder();
			int x = 0;
			try {
				while ((x = Q.Read(o, 0, 1024)) > 0) {
					r.AppendChars(o, 0, x);
				}
			} catch (Exception) {
				throw new RSBException("rsb:read", "Unable to read from the file.");
			}

			parser.ParseLines(r.ToString());

			if (base.LastError != null) throw base.LastError;
		}

		public void ProcessProperty (string attr, string value) {
				var Q = GetInput();

				// lastKey must stay set, because SetOutputValue builds its keys from it and from
				// the counter found under it.
				lastKey = attr.ToLower();
				var tatr = attr.ToUpper();
				PropertyCounter pS;
				// The first sighting starts at occurrence 1 and each later one increments it. The
				// counting happens before the null check below.
				if (!hash.ContainsKey(lastKey)) {
					pS = new PropertyCounter();
					hash.Set(lastKey, pS);
				} else {
					pS = (PropertyCounter) hash.Get(lastKey);
					pS.Increment();
				}
				var d = new ArrayCopier();

				if (Q == null) return;

				try {
					if (tatr.Equals("BEGIN")) {
						// Reset clears the counters, including the one just made for "begin", and
						// empties the parameters.
						Reset();
						output.Source.Append("<table>");
						Q.GetOutputItem().ClearAttrs("*");

					} else if (tatr.Equals("END")) {
						output.Source.Append("</table>");
						// One item per card, named by the last FN seen or "unnamed".
						Q.PushItem(output.Label, output.Source.ToString());

					} else if (tatr.Equals("SOURCE")
					|| tatr.Equals("KIND")
					|| tatr.Equals("BDAY")
					|| tatr.Equals("ANNIVERSARY")
					|| tatr.Equals("PRODID")
					|| tatr.Equals("REV")
					|| tatr.Equals("UID")
					|| tatr.Equals("VERSION")
					|| tatr.Equals("TITLE")
					|| tatr.Equals("ROLE")
					|| tatr.Equals("LANG")
					|| tatr.Equals("TZ")
					|| tatr.Equals("EMAIL")
					|| tatr.Equals("XML")
					|| tatr.Equals("NICKNAME")
					|| tatr.Equals("ORG")
					|| tatr.Equals("MEMBER")
					|| tatr.Equals("RELATED")
					|| tatr.Equals("CATEGORIES")
					|| tatr.Equals("NOTE")
					|| tatr.Equals("URL")
					|| tatr.Equals("FBURL")
					|| tatr.Equals("CALADRURI")
					|| tatr.Equals("CALURI")) {
						HashOut(Q, lastKey + "#" + pS.occurrence, value);

					} else if (tatr.Equals("FN")) {
						output.Label = value;

						HashOut(Q, lastKey + "#" + pS.occurrence, value);

					} else if (tatr.Equals("N")) {
						// Components are family, given, additional, prefixes and suffixes. These
						// keys carry no occurrence suffix, so a second N overwrites the first.
						// Missing trailing parts are simply not written.
						UntypedList nL = new UntypedList(5);

						d.SetSeparator(';');
						d.SetInput(value);
						while (d.HasMore()) {
							nL.Add(d.ReadField());
						}

						if (nL.Count > 0) {
							HashOut(Q, "familyname", StringHelpers2.ToSafeString(nL[0]));

							if (nL.Count > 1) {
								HashOut(Q, "givenname", StringHelpers2.ToSafeString(nL[1]));

								if (nL.Count > 2) {
									HashOut(Q, "additionalnames", StringHelpers2.ToSafeString(nL[2]));

									if (nL.Count > 3) {
										HashOut(Q, "honorificprefixes", StringHelpers2.ToSafeString(nL[3]));

										if (nL.Count > 4) {
											HashOut(Q, "honorificsuffixes", StringHelpers2.ToSafeString(nL[4]));
										}
									}
								}
							}
						}

					} else if (tatr.Equals("PHOTO")
							|| tatr.Equals("LOGO")
							|| tatr.Equals("SOUND")
							|| tatr.Equals("KEY")) {

						d.SetSeparator(':');
						d.SetInput(value);
						// An inline value like "data:image/jpeg;base64,ABC" yields _type
						// "image/jpeg", _encoding "base64" and the value "ABC". The encoding is
						// looked for only when a comma follows the type.
						if (d.HasMore() && d.ReadField().ToLower().Equals("data")) {

							d.SetSeparator(';');
							if (d.HasMore())
								HashOut(Q, lastKey + "_type#" + pS.occurrence, d.ReadField());

							if (d.ReadRest().IndexOf(',') > -1) {
								d.SetSeparator(',');
								if (d.HasMore())
									HashOut(Q,
											lastKey + "_encoding#" + pS.occurrence,
											d.ReadField());
							}
							HashOut(Q, lastKey + "#" + pS.occurrence, d.ReadRest());

						} else {
							// Any other or blank value is treated as a URI. The "URI" type row is
							// still written when the value is blank, because HashOut skips only
							// blank values.
							HashOut(Q, lastKey + "_type#" + pS.occurrence, "URI");
							HashOut(Q, lastKey + "#" + pS.occurrence, value);
						}

					} else if (tatr.Equals("GENDER")) {
						string gv = "unknown";
						if (!StringHelpers2.IsBlank(value)) {
							// Only the first character counts, case-insensitive, so "F;her" gives
							// "female". A blank value or an unknown letter gives "unknown".
							char c = value.ToUpper()[0];
							switch (c) {
								case 'M':
									gv = "male";
									break;
								case 'F':
									gv = "female";
									break;
								case 'O':
									gv = "other";
									break;
								case 'N':
									gv = "none";
									break;
								case 'U':
									gv = "unknown";
									break;
								default:
									gv = "unknown";
									break;
							}
						}
						HashOut(Q, "gender", gv);

					} else if (tatr.Equals("ADR")) {
						UntypedList nL = new UntypedList(5);

						d.SetSeparator(';');
						d.SetInput(value);
						while (d.HasMore()) {
							nL.Add(d.ReadField());
						}

						// Components map by position, from 0 (pobox) to 6 (country). A value with
						// fewer parts writes only those present.
						if (0 < nL.Count)
							HashOut(Q, "adr_pobox#" + pS.occurrence, StringHelpers2.ToSafeString(nL[0]));
						if (1 < nL.Count)
							HashOut(Q, "adr_ext#" + pS.occurrence, StringHelpers2.ToSafeString(nL[1]));
						if (2 < nL.Count)
							HashOut(Q, "adr_street#" + pS.occurrence, StringHelpers2.ToSafeString(nL[2]));
						if (3 < nL.Count)
							HashOut(Q, "adr_locality#" + pS.occurrence, StringHelpers2.ToSafeString(nL[3]));
						if (4 < nL.Count)
							HashOut(Q, "adr_region#" + pS.occurrence, StringHelpers2.ToSafeString(nL[4]));
						if (5 < nL.Count)
							HashOut(Q, "adr_code#" + pS.occurrence, StringHelpers2.ToSafeString(nL[5]));
						if (6 < nL.Count)
							HashOut(Q, "adr_country#" + pS.occurrence, StringHelpers2.ToSafeString(nL[6]));

					} else if (tatr.Equals("TEL")) {

						string v;

						// Keeps what follows the first ':', or the whole value when there is none.
						// For "tel:+1-555;ext=12" this gives tel "+1-555" and ext "12".
						d.SetInput(value);
						d.SetSeparator(':');
						if (value.IndexOf(':') > -1)
							d.ReadField();
						v = StringHelpers2.ToSafeString(d.ReadRest());

						// The cursor still sits just after the scheme, so v is cut at the first
						// ';'. The '=' split then yields the extension. The "ext" test is a
						// case-sensitive substring match.
						if (v.IndexOf("ext") > -1) {
							d.SetSeparator(';');
							v = d.ReadField();
							d.SetSeparator('=');
							d.ReadField();
							HashOut(Q, "ext#" + pS.occurrence, StringHelpers2.ToSafeString(d.ReadRest()));
						}

						HashOut(Q, "tel#" + pS.occurrence, v);

					} else if (tatr.Equals("IMPP")) {
						d.SetSeparator(':');
						d.SetInput(value);
						// For "sip:user@host", the protocol is "sip" and the address is
						// "user@host". The second field stops at the next ':' if there is one.
						HashOut(Q, "impp_protocol#" + pS.occurrence, StringHelpers2.ToSafeString(d.ReadField()));
						HashOut(Q, "impp#" + pS.occurrence, StringHelpers2.ToSafeString(d.ReadField()));

					} else if (tatr.Equals("GEO")) {
						d.SetSeparator(':');
						d.SetInput(value);
						if (value.IndexOf(':') > -1)
							d.ReadField();
						// Drops a leading scheme such as "geo:" and keeps the rest, for example
						// "37.3,-122.0".
						HashOut(Q, "geo#" + pS.occurrence, StringHelpers2.ToSafeString(d.ReadRest()));

					} else if (tatr.Equals("CLIENTPIDMAP")) {
						d.SetSeparator(';');
						d.SetInput(value);
						// For "1;urn:uuid:abc", the key is "clientpidmap_1" and the value is
						// "urn:uuid:abc".
						HashOut(Q, lastKey + "_" + StringHelpers2.ToSafeString(d.ReadField()), StringHelpers2.ToSafeString(d.ReadField()));

					} else if (!CardOnly) {
						// Unknown names are keyed in upper case, unlike the lowercased keys used
						// above.
						HashOut(Q, tatr + "#" + pS.occurrence, value);
					}

				} catch (RSBException e) {
					base.LastError = e;
				}
		}

		/// <summary>
		/// Blank values are skipped entirely. The HTML row is appended before SetOutput, so it
		/// stays in the table even if SetOutput throws.
		/// </summary>
		private void HashOut(RSBContext Q, string aname, string value) {
			try {
			if (!StringHelpers2.IsBlank(value)) {
					output.Source.Append("<tr><td>");
					output.Source.Append(WebUtility.HtmlEncode(aname));
					output.Source.Append("</td><td>");
					output.Source.Append(WebUtility.HtmlEncode(value));
					output.Source.Append("</td></tr>");

					Q.SetOutput(aname, value);
			}
			} catch (RSBException e) {
				base.LastError = e;
			}
		}

		/// <summary>
		/// Adds a value under the property most recently passed to ProcessProperty. For example,
		/// pname "type" after the second TEL gives "tel_type#2".
		/// </summary>
		public void SetOutputValue (string pname, string value) {
			var Q = GetInput();

			if (Q == null) return;

			var r = (PropertyCounter) hash.Get(lastKey);
			try {
			  Q.SetOutput(lastKey + "_" + pname + "#" + r.occurrence, value);
			} catch (RSBException e) {
				base.LastError = e;
			}
		}

		/// <summary>
		/// Lists the same names that ProcessProperty handles explicitly.
		/// </summary>
		static VCardHandler () {

			csvAliases = new ObjectTable();
			csvAliases.Set("BEGIN", none);
			csvAliases.Set("END", none);
			csvAliases.Set("SOURCE", none);
			csvAliases.Set("KIND", none);
			csvAliases.Set("BDAY", none);
			csvAliases.Set("ANNIVERSARY", none);
			csvAliases.Set("PRODID", none);
			csvAliases.Set("REV", none);
			csvAliases.Set("UID", none);
			csvAliases.Set("VERSION", none);
			csvAliases.Set("TITLE", none);
			csvAliases.Set("ROLE", none);
			csvAliases.Set("LANG", none);
			csvAliases.Set("TZ", none);
			csvAliases.Set("EMAIL", none);
			csvAliases.Set("XML", none);
			csvAliases.Set("NICKNAME", none);
			csvAliases.Set("ORG", none);
			csvAliases.Set("MEMBER", none);
			csvAliases.Set("RELATED", none);
			csvAliases.Set("CATEGORIES", none);
			csvAliases.Set("NOTE", none);
			csvAliases.Set("URL", none);
			csvAliases.Set("FBURL", none);
			csvAliases.Set("CALADRURI", none);
			csvAliases.Set("CALURI", none);
			csvAliases.Set("FN", none);
			csvAliases.Set("N", none);
			csvAliases.Set("PHOTO", none);
			csvAliases.Set("LOGO", none);
			csvAliases.Set("SOUND", none);
			csvAliases.Set("KEY", none);
			csvAliases.Set("GENDER", none);
			csvAliases.Set("ADR", none);
			csvAliases.Set("TEL", none);
			csvAliases.Set("IMPP", none);
			csvAliases.Set("GEO", none);
			csvAliases.Set("CLIENTPIDMAP", none);
		}

		public VCardHandler () {
			hash = new ObjectTable();
			Params = new ObjectTable();
		}
	}

	internal sealed class PropertyCounter {

		/// <summary>
		/// Starts at 1, so the first occurrence is numbered #1.
		/// </summary>
		public int occurrence = 1;

		public void Increment()
		{
			this.occurrence++;
		}

		internal sealed class WriterHolder {
			internal StreamWriter writer;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct BufferState {
			internal InputStream source;
			internal byte[] data;
		}
	}

	internal sealed class StringHelpers2 {

		public static bool IsBlank(string Q)
		{
			// Whitespace-only strings count as blank, the same as null.
			return Q == null || Q.Trim() == "";
		}

		public static string ToSafeString(object Q)
		{
			return Q == null ? "" : Q.ToString();
		}
	}

	internal sealed class NameValuePair4 {

		public string Name;
		public string Value;

		/// <summary>
		/// A blank value gives null. A backslash escapes the next character: "\\" gives a
		/// backslash, \" gives a quote, \n gives a newline, and any other escaped character is kept
		/// without its backslash. Unescaped quotes are dropped, so "a\,b" in quotes becomes a,b.
		/// </summary>
		public string UnescapeValue()
		{
			if (StringHelpers2.IsBlank(Value))
				return null;

			TextBuilder result = new TextBuilder(Value.Length);
			bool escaped = false;
			for (int num = 0; num < Value.Length; num++)
			{
				char chr = Value[num];
				switch (chr)
				{
					case '\\':
						if (escaped)
						{
							result.Append(chr);
							escaped = false;
						}
						else
						{
							escaped = true;
						}
						break;
					case '"':
						if (escaped)
						{
							result.Append(chr);
							escaped = false;
						}
						break;
					case 'n':
						if (escaped)
						{
							result.Append('\n');
							escaped = false;
						}
						else
						{
							result.Append(chr);
						}
						break;
					default:
						if (escaped)
						{
							escaped = false;
						}
						result.Append(chr);
						break;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Only values containing a comma, quote or backslash are quoted, with backslashes and inner
		/// quotes backslash-escaped: home,work becomes "home,work".
		/// </summary>
		public string QuoteValue()
		{
			string value = StringHelpers2.ToSafeString(Value);
			if (value.IndexOf(',') > -1 || value.IndexOf('"') > -1 || value.IndexOf('\\') > -1)
			{
				// Backslashes are doubled before quotes are escaped, so the added escapes are not
				// doubled again. For example, a"b becomes "a\"b".
				value = value.Replace("\\", "\\\\");
				value = value.Replace("\"", "\\\"");
				value = "\"" + value + "\"";
			}
			return value;
		}

		internal sealed class CryptoContext {
			internal StreamWrapper cipherSource;
			internal SymmetricAlgorithm algorithm;
			internal ICryptoTransform transform;
			internal int position;
		}
	}

	/// <summary>
	/// A tokenizer over one string. cursor.Count marks where the current field starts; length is
	/// its size plus the separator consumed after it.
	/// </summary>
	internal sealed class ArrayCopier {
		private char separator;
		private string input;
		private int length;
		private MacData.MacState cursor;

		public ArrayCopier()
		{
			this.cursor = new MacData.MacState();
			this.separator = ':';
			this.cursor.Count = 0;
			this.length = 0;
		}

		public void SetInput (string Q)
		{
			this.cursor.Count = 0;
			this.length = 0;
			this.input = Q;
		}

		public void SetSeparator (char Q)
		{
			this.separator = Q;
		}

		/// <summary>
		/// Blank input reports nothing left, even when it contains spaces.
		/// </summary>
		public bool HasMore ()
		{
			if (StringHelpers2.IsBlank(this.input))
				return false;
			return this.cursor.Count + this.length < this.input.Length;
		}

		/// <summary>
		/// Starts after the previous field and its separator. A separator inside double quotes does
		/// not split, and the quotes stay in the field. For "a;;b" with ';', successive calls give
		/// "a", "", "b", then "" at the end. A changed separator affects only later reads.
		/// </summary>
		public string ReadField ()
		{
			string field = "";
			bool quoted = false;
			this.cursor.Count += this.length;
			this.length = 0;
			while (this.cursor.Count + this.length < this.input.Length)
			{
				char chr = this.input[this.cursor.Count + this.length];
				if (chr == '"')
					quoted = !quoted;

				if (chr == this.separator && !quoted)
				{
					if (this.length > 0)
						field = this.input.Substring(this.cursor.Count, this.length);
					this.length++;
					return field;
				}
				this.length++;
			}
			if (this.length > 0)
				field = this.input.Substring(this.cursor.Count, this.length);
			return field;
		}

		/// <summary>
		/// Returns everything after the last field read, without moving the cursor, so a later
		/// ReadField starts from the same place.
		/// </summary>
		public string ReadRest ()
		{
			if (this.cursor.Count + this.length < this.input.Length)
				return this.input.Substring(this.cursor.Count + this.length);
			return "";
		}

		internal static void o<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2)
		{
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}

		/// <summary>
		/// Both arguments must be arrays at run time; otherwise the cast to System.Array throws
		/// InvalidCastException.
		/// </summary>
		internal static void Copy<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2)
		{
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}
	}
}
