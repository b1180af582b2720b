/*
 * Streams feed items as CSV or TSV text into the response, one row at a time. ConfigureResponse
 * must run first: it picks the separator, sets the download file name, and reads the option that
 * hides rss-authored columns. The first row written fixes the header and column list that every
 * later row uses. Each Write or WriteError appends to a text buffer, then Flush sends the buffer
 * as UTF-8 and starts a new one.
 */
using System;
using MelmeTro;
namespace FormulaEngine
{
	/// <summary>
	/// Writes feed items as a downloadable CSV or TSV response.
	/// </summary>
	internal sealed class CsvResponseWriter: FeedWriterBase, IFeedHost
	{
		/// <summary>
		/// Builds the columns only when the first row arrives, from that item's sorted attribute
		/// names, so attributes that appear only on later items never get a column. The header row
		/// goes into the buffer ahead of the first data row.
		/// </summary>
		private void WriteRow (AttributeItem item)
		{
			ObjectList3 names = null;
			bool first;
			bool flag = !(this.columns == null);
			if (!flag) {
				this.columns = new ObjectList3 ();
				names = item.ListAttributeNames (null, false);
				flag = names.CountItems () <= 0;
				if (!flag) {
					names.Sort ();
				}
				first = true;
				for (int index = 0; index < names.CountItems (); ++index) {
					string name = (string)names.GetObject(index);
					FeedItemState state = RequestHelpers.ParseIdentifier(name);
					// A name is kept unless ParseIdentifier returns null, or unless its Author is
					// "rss" while the non-rss option is set; the header cell shows the parsed Link
					// rather than the raw name.
					flag = state != null && (state.Author == null || !state.Author.Equals ("rss") || !this.nonRssOption);
					if (!flag) {
						continue;
					}
					if (!first) {
						this.header = String.Concat (this.header, this.separator);
					} else {
						first = false;
					}
					this.columns.Add (name);
					this.header = String.Concat (this.header, this.Quote (state.Link));
				}
				this.buffer.Append (this.header);
				this.buffer.Append (this.newLine);
			}
			// Every row has exactly one cell per header column; a column the item lacks gives an
			// empty cell.
			for (int index = 0; index < this.columns.CountItems (); ++index) {
				flag = index == 0;
				if (!flag) {
					this.buffer.Append (this.separator);
				}
				string column = (string)this.columns.GetObject(index);
				this.buffer.Append (this.Quote (this.JoinValues (item.FindValues(column, true))));
			}
		}
		/// <summary>
		/// Quotes the value only if it contains the separator or a double quote, and doubles each
		/// inner quote, so a"b becomes "a""b". CR and LF are always dropped, even from unquoted
		/// values, so a value never breaks its row.
		/// </summary>
		private string Quote (string value)
		{
			string result = "";
			bool hasSeparator = false;
			bool hasQuote = false;
			bool flag = value.IndexOf (this.separator) == -1;
			if (!flag) {
				hasSeparator = true;
			}
			flag = value.IndexOf ('"') == -1;
			if (!flag) {
				hasQuote = true;
			}
			flag = !hasSeparator && !hasQuote;
			if (!flag) {
				result = String.Concat (result, "\"");
			}
			for (int index = 0; index < value.Length; ++index) {
				char c = value [index];
				if (c == '"') {
					result = String.Concat (result, "\"\"");
				} else if (c == '\r' || c == '\n') {
					continue;
				} else {
					result = String.Concat (result, Convert.ToString (c));
				}
			}
			flag = !hasSeparator && !hasQuote;
			if (!flag) {
				result = String.Concat (result, "\"");
			}
			return result;
		}
		public void Write (FeedContext context, AttributeItem item)
		{
			// A newline is written before every row except the first, which leaves no newline
			// after the last row.
			bool first = this.rowCount == 0;
			if (!first) {
				this.buffer.Append (this.newLine);
			}
			this.WriteRow (item);
			this.rowCount++;
			this.Flush (context);
		}
		public void OnFinish (FeedContext context)
		{
		}
		/// <summary>
		/// Sends and resets the buffer after every row. With no response stream the buffer is still
		/// reset, so that text is dropped. Any failure becomes an RSBException carrying the
		/// underlying message.
		/// </summary>
		private void Flush (FeedContext context)
		{
			try {
				byte[] data = TextConverter.StringToUtf8Bytes (this.buffer.Text ());
				bool missing = context.ResponseStream == null;
				if (!missing) {
					context.ResponseStream.S (data);
					context.ResponseStream.Mr ();
				}
				this.buffer = new TextBuilder ();
			} catch (System.Exception ex) {
				throw new MelmeTro.RSBException ("rsb:console_repsonse", "Unable to write csv/tsv to the response." + "The write failed because of the following error." + CodedException.GetExceptionMessage (ex));
			}
		}
		private char separator = ',';
		private TextBuilder buffer = new TextBuilder ();
		private bool nonRssOption = false;
		private string header = "";
		private ObjectList3 columns = null;
		private string newLine = "\r\n";
		private int rowCount = 0;
		public static string ContentType = "application/vnd.ms-excel";
		public static string AlternateContentType = "text/tsv";
		/// <summary>
		/// A null list or an empty list gives "", one value is returned as it is, and several
		/// values are joined with single spaces.
		/// </summary>
		private string JoinValues (ObjectList3 values)
		{
			string result = "";
			bool missing = values == null;
			if (!missing) {
				bool single = !(values.CountItems() == 1);
				if (!single) {
					result = (string)values.GetObject(0);
				} else {
					for (int index = 0; index < values.CountItems(); ++index) {
						if (index != 0) {
							result += " ";
						}
						result += (string)values.GetObject(index);
					}
				}
			}
			return result;
		}
	
		/// <summary>
		/// Writes a two-cell row holding the error code and message. It counts as a row, so a later
		/// Write starts on a new line, and if nothing has been written yet the header comes after
		/// this row.
		/// </summary>
		public void WriteError (FeedContext context, MelmeTro.RSBException error)
		{
			bool first = this.rowCount == 0;
			if (!first) {
				this.buffer.Append (this.newLine);
			}
			this.buffer.Append (this.Quote ("rsb:ecode:: " + error.GetCode ()));
			this.buffer.Append (this.separator);
			this.buffer.Append (this.Quote ("rsb:emessage:: " + error.GetMessage ()));
			this.rowCount++;
			this.Flush (context);
		}
		/// <summary>
		/// Any format other than "csv" falls through to the tab-separated branch. The file name
		/// comes from the FileName option if present; otherwise it comes from the popped item's
		/// rss:title plus an extension, or else a default name.
		/// </summary>
		public void ConfigureResponse (FeedContext context)
		{
			  string format = context.OutputOptions.f;
			bool z = !RequestHelpers.ContainsText (ConfigKeys.ExNonRss, context.OutputOptions);
			if (!z) 
				this.nonRssOption = true;
			string fileName = null;
			string title = null;
			z = !RequestHelpers.ContainsText (ConfigKeys.FileName, context.OutputOptions);
			if (!z) {
				string options = context.OutputOptions.I;
				// The value starts a fixed offset after where the key is found and runs to the
				// next tab; when there is no tab, IndexOf gives -1, so end <= start and the rest
				// of the string is taken.
				int start = options.IndexOf (ConfigKeys.FileName) + 9 ;
				int end = options.IndexOf ("\t", start) ;
				z = end <= start;
				if (!z) {
					fileName = TextHelper.Slice (options, start, end);
				} else {
					fileName = TextHelper.Tail (options, start);
				}
			} else {
				// This pops an item off the context, so it only happens when no file name was
				// given.
				AttributeItem item = context.PopItem ();
				title = item.GetValue ("rss:title");
			}
			z = !format.Equals ("csv");
			if (!z) {
				string downloadName = "rssbus.csv";
				z = fileName == null;
				if (!z) {
					downloadName = fileName;
				} else {
				z = title == null;
				if (!z) {
					downloadName = title + ".csv";
					}
				}
				z = context.GetItem (HttpHeadersItem.HttpHeadersLabel) == null;
				if (!z) {
					context.GetItem (HttpHeadersItem.HttpHeadersLabel).SetAttr ("Content-Disposition", "attachment; filename=" + downloadName);
				}
				this.separator = ',';
			} else {
				string downloadName = "rssbus.tsv";
				z = fileName == null;
				if (!z) {
					downloadName = fileName;
				} else {
				z = title == null;
				if (!z) {
					downloadName = title + ".tsv";
					}
				}
				z = context.GetItem (HttpHeadersItem.HttpHeadersLabel) == null;
				if (!z) {
					context.GetItem (HttpHeadersItem.HttpHeadersLabel).SetAttr ("Content-Disposition", "attachment; filename=" + downloadName);
				}
				this.separator = '\t';
			}
		}
	}
}
