using System;
using MelmeTro;

namespace FormulaEngine
{
	internal sealed class LanguageServiceAdapter : RSBLanguageService
	{
		private FeedContext context = null;
		public LanguageServiceAdapter( FeedContext poEvent)
		{
			this.context = poEvent;
		}
		
		/// <summary>
		/// Write to the response stream.
		/// </summary>
		/// <param name="psOut"></param>
		public void Write(String psOut)
		{
			if (this.context.GetParentWriter() != null)
			{
                this.context.GetParentWriter().Write(TextConverter.StringToBytes(psOut));
                this.context.GetParentWriter().Flush();
			}
		}

		/// <summary>
		/// Get a single/complete item from the given stream.
		/// </summary>
		/// <param name="psName"></param>
		/// <returns></returns>
		public RSBItem GetItem(String psName)
		{
			RSBItem retVal = null;
			AttributeItem poItem = this.context.LookupItem(psName);
			if (poItem != null)
			{
				FeedItem2 item = new FeedItem2(poItem);
				item.SetWritable(true);
				retVal = item;
			}
			return retVal;
		}

		/// <summary>
		/// Format the string with the given name and use the given column names to populate the format with data. 
		/// </summary>
		/// <param name="psName"></param>
		/// <param name="psColumns"></param>
		/// <param name="format"></param>
		/// <returns></returns>
		public String Format(String psName, String[] psColumns, String[] format)
		{
			String f = "";
			RSBFormatter formatter = this.context.CreateFormatter(psName);
			if (formatter != null)
			{
				f = formatter.Format( psColumns, format );
			}
			return f;
		}


		public String Format(String psName, RSBItem poItem, String[] format)
		{
			String f = "";
			RSBItemFormatter formatter = this.context.CreateItemFormatter(psName);
			if (formatter != null)
			{
				f = formatter.FormatItem( poItem, format );
			}
			return f;
		}

		public String Format(String psName, String psOriginalDocumentFormat, String[] format)
		{
			GalveMexFormatter formatter = this.context.CreateFeedFormatter(psName);
			throw new RSBException( "Not_Implemented", "The formatting for a feed has not yet been implemented in the language service.");
		}

		/// <summary>
		/// Add the given item to the item with the given name.
		/// </summary>
		/// <param name="psName"></param>
		/// <param name="poItem"></param>
		public void SetItem( String psName, RSBItem poItem )
		{
			AttributeItem rs = ((FeedItem2)poItem).GetItemData();
			AttributeItem metaRS = this.context.GetOrCreateItem(psName);
			metaRS.AddChild(rs);
		}

		public void RsbImport( String psName, String psQuery, String filePath)
		{
			IResourceResolver import = this.context.GetCache();
			import.g( psName, psQuery, filePath);
		}
	}
}
