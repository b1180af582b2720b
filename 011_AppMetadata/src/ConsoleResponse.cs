/*
 * Writes request results to the console as text, either as one labelled block per item or as a
 * table whose header row is printed once. Each WriteItem call formats one item into headerLine and
 * rowLine, appends them to buffer and sends the buffer out at once through WriteOut. ReadSettings
 * sets the table mode and column width, so it has to run before the first item for these to take
 * effect. In table mode the first item fixes which columns appear and in what order.
 */
using System;
using MelmeTro;

namespace App.Metadata
{
	internal sealed class ConsoleResponse : HandlerBase, IItemWriter
	{
		/*	Format the item as console text.
		*/
		private void FormatItem(RsbItem item)
		{
			ObjectList keysvec = item.GetMatchingNames(null, false);
			string[] keypairs = new string[keysvec.GetCount()];
			for (int j = 0; j < keysvec.GetCount(); j++)
			{
				keypairs[j] = (String)keysvec.GetAt(j);
			}
			// Sorting makes the field order stable: list mode prints fields in this order, and
			// table mode takes its columns from the first item in this order.
			Array.Sort(keypairs);

			if (this.tableMode == 0)
			{
				rowLine += "\n  ##### Item " + this.itemCount + "#####\n";
				for (int j = 0; j < keypairs.Length; j++)
				{
					String key = (String)keypairs[j];
					ParseState col = WebUtils.ParseQualifiedName(key);
					if (col == null)
						continue;
					rowLine += "\n" + this.PadColumn(key) + " : " + this.JoinValues(item.GetValues(key, true));
				}
			}
			else
			{
				if (this.columns == null)
				{
					this.columns = new ObjectList();
					for (int j = 0; j < keypairs.Length; j++)
					{
						String key = (String)keypairs[j];
						ParseState col = WebUtils.ParseQualifiedName(key);
						// Names in the rss namespace are skipped unless that leaves no columns, in
						// which case every name that parses is used.
						if (col == null || (col.Guid != null && col.Guid.Equals("rss")))
							continue;
						this.columns.Add(key);
						headerLine += this.PadColumn(col.Link);
						rowLine += this.PadColumn(this.JoinValues(item.GetValues(key, true)));
						this.columnCount++;
					}
					if (this.columnCount == 0)
					{
						for (int j = 0; j < keypairs.Length; j++)
						{
							String key = (String)keypairs[j];
							ParseState col = WebUtils.ParseQualifiedName(key);
							if (col == null)
								continue;
							this.columns.Add(key);
							headerLine += this.PadColumn(col.Link);
							rowLine += this.PadColumn(this.JoinValues(item.GetValues(key, true)));
							this.columnCount++;
						}
					}
				}
				else
				{
					// Only the columns fixed by the first item are printed; fields that first
					// appear in later items are never shown.
					for (int j = 0; j < this.columns.GetCount(); j++)
					{
						String key = (String)this.columns.GetAt(j);
						rowLine += this.PadColumn(this.JoinValues(item.GetValues(key, true)));
					}
				}
			}
		}

		/*
		 * Send a table to the console.
		 * */
		public void WriteItem(RequestContext req, RsbItem p)
		{
			this.columnCount = 0;
			this.itemCount++;
			headerLine = "";
			rowLine = "";
			this.FormatItem(p);
			// itemCount is never reset, so the header goes out only once per handler instance; in
			// list mode headerLine is empty and this writes a blank line.
			if (this.itemCount == 1)
			{
				this.buffer.uk(headerLine + "\n");
			}
			this.buffer.uk(rowLine + "\n");

			this.WriteOut(req);
		}

		public void Flush(RequestContext req)
		{
			this.WriteOut(req);
		}

		private void WriteOut(RequestContext req)
		{

			try 
			{
				byte[] bytes = NameMatcher.ut(this.buffer.Nq());
				if (req.responseStream != null)
				{
					req.responseStream.b(bytes);
					req.responseStream.ut();
				}

				// The buffer is replaced after the write, and also when there is no response
				// stream, so text with nowhere to go is dropped rather than carried into the next
				// write.
				this.buffer = new TextBuilder();
			}
			catch (System.Exception e)
			{
				throw new RSBException("rsb:console_repsonse", "Unable to write to the console."
					+ "The write failed because of the following error." + ExceptionFormatter.uL(e));
			}
		}

		/// <summary>
		/// A null list gives "", one value comes back untouched, and several values are joined with
		/// commas after each goes through ReplaceAnyChars with ',' and '/'.
		/// </summary>
		private String JoinValues(ObjectList values)
		{
			String rval = "";
			if (values != null)
			{ 
				if (values.GetCount() == 1)
				{
					rval = (String)values.GetAt(0);
				}
				else
				{
					for (int i = 0; i < values.GetCount(); i++)
					{
						if (i != 0)
							rval += ',';
						rval += WebUtils.ReplaceAnyChars((String)values.GetAt(i), new char[] {','}, '/');
					}
				}
			}

			return rval;
		}
	


		private String PadColumn(String s)
		{
            // Text of columnWidth characters or more is shortened and ends with " ..."; the format
            // then pads to columnWidth, left-aligned in list mode ("{0,-20}" at the default width)
            // and right-aligned in table mode ("{0,20}").
            if (s.Length > this.columnWidth - 1)
				s = StringHelper.L(s, 0, this.columnWidth - 6) + " ...";
			String toformat = "{0," ;
            if (this.tableMode == 0)
            {
                toformat += "-";
            }
            toformat += this.columnWidth + "}";
			String val = String.Format(toformat, s);
			return val;
		}

		public void WriteError(RequestContext req, RSBException rsbexception)
		{
			String errorMsg = "";
			//Send error message to the console
			errorMsg += rsbexception.GetMessage();
			this.buffer.uk("Error Code: " + rsbexception.GetCode() + "\n");
			this.buffer.uk("Error Description: " + errorMsg);
				            
			// Dump our data.
			this.WriteOut(req);
		}

		public void ReadSettings(RequestContext req)
		{
			String jdbc_header = req.outputOptions.J;
			if (req.outputOptions.aji)
				this.tableMode = 1;
			// A parsed width of 0 keeps the default 20, and anything under 10 is raised to 10, so
			// "5" gives 10.
			if (jdbc_header != null)
			{
				int sz = WebUtils.ParseIntSafe(jdbc_header);
				if (sz != 0)
					this.columnWidth = sz;

                if (this.columnWidth < 10) this.columnWidth = 10;
			}
		}

		#region private data
		private int columnWidth = 20;
		private int tableMode = 0;
		private int columnCount = 0;
		private ObjectList columns = null;
		private TextBuilder buffer = new TextBuilder();
		private int itemCount = 0;
		private String headerLine = "";
		private String rowLine = "";
		#endregion
	}
}
