/*
 * Turns each reported item into console text and writes it as ASCII bytes to the context's output
 * stream. Report clears the per-item strings, WriteJson fills them, and ProcessString writes the
 * accumulated buffer and then clears it. The f_info state set by ApplyOptions picks between a
 * keyed listing and fixed-width columns, and sets the width of each field.
 */
using System;
using MelmeTro;

namespace EltaFen
{
	/// <summary>
	/// Responsible for showing the outcome back to the user on the console.
	/// </summary>
	
	internal sealed class ConsoleReporter : EntryCollection, FeedBase
	{
		private int columnCount;
		private ObjectList headersTransform;
		private TextBuffer completeJsonStr;
		private int itemNumber;
		private string tempHeaderStr;
		private string tempJsonStr;
		/// <summary>
		/// Start is the field width (20 by default). Length 0 gives the keyed listing and 1 gives
		/// columns.
		/// </summary>
		private BufferedWriter.BufferState f_info;

		private void WriteJson (FeedData style)
		{
			ObjectList trans = (ObjectList)style.GetTransformation (null, false);

			string[] keys = new string[trans.Size()];
			for (int i = 0; i < trans.Size(); i++) { keys[i] = (string)trans.GetExpression(i); }
			// Keys are sorted, so in both layouts fields appear in alphabetical key order.
			Array.Sort(keys);

			// Keyed listing: each item gets a banner, then one "key : value" line for each key
			// that IdentifierToQueryForm resolves.
			if (f_info.Length == 0) {
				tempJsonStr += "\n  ##### Item " + itemNumber + "#####\n";
				for (int i = 0; i < keys.Length; i++) {
					string key = (string)keys[i]; Object alias;
					if ((alias = ValueConverter.IdentifierToQueryForm(key)) == null) {
						continue;
					}

					tempJsonStr += "\n" + ShortenKey(key) + " : " + GetValue(style.Result((string)key, true));
				}
			} else if (headersTransform == null) {
				headersTransform = new ObjectList();
				for (int i = 0; i < keys.Length; i++) {
					string key = (string)keys[i]; Object alias;

					// Keys that do not resolve to a StreamInfo, or whose Source is "rss", are left
					// out.
					if (!((alias = ValueConverter.IdentifierToQueryForm(key)) is StreamInfo)
						|| ((StreamInfo)alias).Source == "rss") {
						continue;
					}

					headersTransform.Add(key);
					tempHeaderStr += ShortenKey(((StreamInfo)alias).Tag);
					tempJsonStr += ShortenKey(GetValue((style.Result((string)key, true))));
					columnCount++;
				}
				// If no key qualified, every key that resolves to a stream becomes a column.
				if (columnCount == 0) {
					for (int i = 0; i < keys.Length; i++) {
						string key = (string)keys[i];
						Object alias = ValueConverter.IdentifierToQueryForm(key);
						if (!(alias is StreamInfo))
							continue;

						headersTransform.Add(key);
						tempHeaderStr += ShortenKey(((StreamInfo)alias).Tag);
						tempJsonStr += ShortenKey(GetValue((style.Result((string)key, true))));
						columnCount++;
					}
				}
			}
			else {
				for (int i = 0; i < headersTransform.Size(); i++) {
					tempJsonStr += ShortenKey(GetValue(style.Result(((string)headersTransform.GetExpression(i)), true)));
				}
			}
		}

		private string ShortenKey(String key) {
			// Overlong keys are cut to Start-6 characters plus " ...". With Start 20, a
			// 25-character key becomes 14 characters plus " ...", which is then padded to 20.
			if(key.Length > f_info.Start - 1)
				key = ByteConverter.SubstringRange(key, 0, f_info.Start - 6) + " ...";

			string format = "{0,";
			// Fields are left-aligned in the keyed listing and right-aligned in columns.
			if (f_info.Length == 0)
				format += "-";
			format = format + f_info.Start + "}";
			return string.Format(format, key);
		}


		public void Report(BusContext context, FeedData itemData) {
			columnCount = 0;
			itemNumber++;
			tempHeaderStr = "";
			tempJsonStr = "";
			WriteJson (itemData);
			// Only the first item writes the header line. In the keyed listing that line is empty.
			if (itemNumber == 1)
				completeJsonStr.Append(tempHeaderStr + "\n");
			completeJsonStr.Append(tempJsonStr + "\n");
			ProcessString(context);
		}

		public void Flush(BusContext context) {
			ProcessString(context);
		}

		public void Fail(BusContext context, RSBException e) {
			// Failures are not reported on the console; they are rethrown to the caller.
			throw e;
		}

		private string GetValue(ObjectList jsonStr) {
			string retStr = "";
			if (jsonStr != null) {
				// A single value is returned as is. Several values are each passed through
				// TrimChars and then joined with commas.
				if (jsonStr.Size() == 1)
					retStr = (string)jsonStr.GetExpression(0);
				else {
					for(int i = 0; i < jsonStr.Size(); i++) {
						if(i > 0) retStr += ",";
						retStr = retStr + ValueConverter.TrimChars((string)jsonStr.GetExpression(i), new char[] { ',' }, '/');
					}
				}
			}
			return retStr;
		}

		private void ProcessString (BusContext context)
		{
			try {
				byte[] data = CertificateCodec.EncodeAsciiBytes(completeJsonStr.ToString());
				// With no Source the text is dropped, but the buffer is still cleared.
				if (context.Source != null) {
					context.Source.Write(data);
					context.Source.Flush();
				}

				completeJsonStr = new TextBuffer();
			}
			catch (Exception e) {
				throw new RSBException("rsb:console_repsonse", "Unable to write to the console." + "The write failed because of the following error." + ArchiveException.ExToStr(e));
			}
		}

		public void ApplyOptions(BusContext context) {
			if (context.Options.OnePerLine)
				f_info.Length = 1;

			string width = context.Options.ColumnWidth;
			if (width != null) {
				int parsedWidth = ValueConverter.ToInt32(width);
				// A width that parses to 0 keeps the current width, and any width below 10 is
				// raised to 10.
				if (parsedWidth != 0)
					f_info.Start = parsedWidth;
				if (f_info.Start < 10)
					f_info.Start = 10;
			}
		}


		public ConsoleReporter ()
		{
			this.f_info.Start = 20;
			this.f_info.Length = 0;
			this.columnCount = 0;
			this.headersTransform = null;
			this.completeJsonStr = new TextBuffer();
			this.itemNumber = 0;
			this.tempJsonStr = "";
			this.tempHeaderStr = "";
		}
	}
}
