/*
 * Turns result items into plain text for console output and writes that text as UTF-8 to the
 * response stream. Each WriteResponse call resets the per-item buffers and lets Headers fill them.
 * It then appends them to textWriter, adding the header row only for the first item. Headers has
 * two layouts, chosen by compatMode: a vertical "name : value" block per item, or a grid whose
 * columns are fixed from the first item and reused for every later one. WriteResponse, Flush and
 * WriteError all end in WriteOutput, which sends the buffered text and starts a fresh buffer.
 */
using System;

using MelmeTro;

namespace FormulaEngine
{
	//Format output for rsb:console
	internal sealed class ConsoleResponse : FeedWriterBase, IFeedHost
	{
		/// <summary>
		/// Column width used by FormatString. It is 20 unless ReadSettings supplies a nonzero
		/// value, and once a width option is present it is never below 10.
		/// </summary>
		private int maxCharacters = 20;
		
		/// <summary>
		/// 0 selects the vertical layout with left-aligned fields; 1, set by ReadSettings, selects
		/// the right-aligned grid.
		/// </summary>
		private int compatMode = 0;
		
		private int noRecords = 0;

		/// <summary>
		/// Grid column names chosen from the first item. It stays null until then, and later items
		/// are formatted against this same list.
		/// </summary>
		private ObjectList3 vcollection = null;

		private TextBuilder textWriter = new TextBuilder();

		/// <summary>
		/// Counts WriteResponse calls; only the first one writes the header row, and each vertical
		/// block is numbered with this count.
		/// </summary>
		private int noItems = 0;
		
		private string headerElements = "";

		private string dataElements = "";

		public ConsoleResponse()
		{
		}

		void Headers(AttributeItem meta)
		{
			ObjectList3 fields = meta.ListAttributeNames(null, false);

			String[] names = new String[fields.CountItems()];
			int count = 0;

			for(count = 0; count < fields.CountItems(); count++)
			{
				names[count] = (String)fields.GetObject(count);
			}
			// Sorting fixes the column order, so grid columns and vertical fields follow sorted
			// name order.
			Array.Sort(names);
			if(compatMode==0)
			{
                dataElements = dataElements + "\n  ##### Item " + noItems + "#####\n";

				count=0;
				while(count < names.Length) 
				{
					String column = (String)names[count];
					FeedItemState coldata = RequestHelpers.ParseIdentifier(column);

					// Names that ParseIdentifier cannot parse are not shown.
					if(coldata == null) { count++; continue; }

                    dataElements = dataElements + "\n" + FormatString(column) 
						+ " : " + FormatValue(meta.FindValues(column, true));
					count++;
				}
			}
			else
			{
				if(vcollection == null)
				{
					vcollection=new ObjectList3();
					for(count=0; count < names.Length; count++) 
					{
						string column = (String)names[count];
						FeedItemState cd = RequestHelpers.ParseIdentifier(column);
						// Columns from the rss namespace are left out of the grid. If that leaves
						// no columns, every column whose name parses is used.
						if (cd != null && (cd.Author == null || !cd.Author.Equals("rss")))
						{
							vcollection.Add(column);

	                        headerElements = headerElements + FormatString(cd.Content);
	                        dataElements = dataElements + FormatString(FormatValue(meta.FindValues(column, true)));
							noRecords++;
						}
					}
					if (noRecords == 0)
					{
						for(count=0; count < names.Length; count++) 
						{
							string column = (String)names[count];
							FeedItemState cd = RequestHelpers.ParseIdentifier(column);
							if (cd == null) continue;
							vcollection.Add(column);

	                        headerElements = headerElements + FormatString(cd.Content);
	                        dataElements = dataElements + FormatString(FormatValue(meta.FindValues(column, true)));
							noRecords++;
						}
					}
				}
				else
				{
					// Later items reuse the first item's columns in the same order, whatever
					// attributes they carry.
					for(count = 0; count < vcollection.CountItems(); count++) 
					{
						String fcolumn = (String) vcollection.GetObject(count);
						dataElements = dataElements + FormatString(FormatValue(meta.FindValues(fcolumn, true)));
					}
				}
			}
		}

		string FormatString(String var1)
		{
			String ret;
			// Long text is shortened before padding: with width 20, any string of 20 or more
			// characters is cut by Slice(var1, 0, 14) and gets " ..." appended.
			if (var1.Length > this.maxCharacters - 1)
			{
				var1 = TextHelper.Slice(var1, 0, this.maxCharacters - 6) + " ...";
			}
			string format = "{0,";

			// For the default width the format becomes "{0,-20}" (left-aligned) in vertical mode
			// and "{0,20}" (right-aligned) in grid mode.
			if (compatMode == 0)
			{				
				format = format + "-";
			}

			format = format + this.maxCharacters + "}";
			
			ret = string.Format(format, var1);
			return ret;
		}

		string FormatValue(ObjectList3 r_array)
		{
			string ret = "";
			int i;

			// A null list gives an empty string and a single value is returned unchanged. Several
			// values are each passed through ReplaceCharsWith with ',' and '/' and then joined
			// with commas.
			if (r_array != null) 
			{			
				if (r_array.CountItems() == 1) 
				{	
					ret= (String) r_array.GetObject(0);
				} 
				else 
				{
					for (i=0;i<r_array.CountItems();i++) 
					{
						if (i!=0) 
						{
							ret=ret+',';
						}

						String val=(string) r_array.GetObject(i);
						ret=ret+ RequestHelpers.ReplaceCharsWith(val, new char[] { ',' }, '/');
					}
				}
			}
			return ret;
		}

		public void WriteResponse(FeedContext response, AttributeItem meta)
		{
			// Buffers are reset per item, and noItems is incremented before Headers so the first
			// vertical block is labelled Item 1.
			noRecords = 0;
			noItems++;
			headerElements = "";
			dataElements = "";
          
            Headers(meta);
            
			// In vertical mode headerElements stays empty, so the first item only gets a blank
			// line here.
			if( noItems == 1 )
			{
				textWriter.Append(headerElements + "\n");
			}

			textWriter.Append(dataElements + "\n");

			this.WriteOutput(response);
		}

		public void Flush(FeedContext response)
		{
			this.WriteOutput(response);
		}
		
		public void WriteError(FeedContext response, RSBException problem)
		{
			String problemExceptionArg = "";
			problemExceptionArg += problem.GetMessage();

			textWriter.Append("Error Code: " + problem.GetCode() + "\n");
			textWriter.Append("Error Description: " + problemExceptionArg);

			this.WriteOutput(response);
		}

		void WriteOutput(FeedContext response)
		{
			try{

			// The buffer is replaced after writing even when there is no response stream, so that
			// text is dropped. Any failure is rethrown as an RSBException carrying the underlying
			// message.
			byte[] bytes = TextConverter.StringToUtf8Bytes(textWriter.Text());
			if(response.ResponseStream != null)
			{
				response.ResponseStream.S(bytes);
				response.ResponseStream.Mr();
			}
			textWriter = new TextBuilder();
			}
			catch(System.Exception e)
			{
				throw new RSBException("rsb:console_repsonse", "Unable to write to the console.The write failed because of the following error." + CodedException.GetExceptionMessage(e));
			}
		}

		public void ReadSettings(FeedContext response)
		{
			// Grid mode can only be switched on here; nothing sets it back to 0.
			if (response.OutputOptions.aks)
			{
				compatMode = 1;
			}

			string val = response.OutputOptions.H;
			if(val != null)
			{
				// The width comes from option H. A parsed result of 0 keeps the current width, and
				// anything below 10 is raised to 10, so "5" gives 10 and "0" leaves 20.
				int gridRows=RequestHelpers.ParseIntOrZero(val);
				if(gridRows != 0)
				{
					this.maxCharacters = gridRows;
				}
				if(this.maxCharacters < 10)
				{
					this.maxCharacters = 10;
				}
			}
		}
	}
}
