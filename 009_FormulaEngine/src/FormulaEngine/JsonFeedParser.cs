/*
 * Parses JSON text into flat attributes on a result item. Parse passes the content through a
 * JsonTextParser's SetRecordFilePath and takes the node returned by SetCharset("/"). Only when
 * that node's name is "json" (ignoring case) does AddLeafValues copy its children into the result.
 * Children that have their own children, and the __metadata child, are skipped. Each copied value
 * passes through NormalizeValue, which strips one pair of surrounding double quotes and turns a
 * /Date(ms)/ value into a date string built from ticks. Any failure surfaces as one RSBException
 * with a fixed message.
 */
using System;
using System.Runtime;
using System.Data;

using MelmeTro;

using FormulaEngine;

namespace FormulaEngine{
    internal sealed class JsonFeedParser
    {
        /** Metadata identifier */
        private static String  MetadataName = "__metadata";
        /** Long start day - January 1st, 1970 */
        private static long EpochTicks = 621355968000000000;

        private static String DatePrefix = "/Date(";

	public JsonFeedParser()
	{
		
	}


        /// <summary>
        /// Each kept child becomes an attribute named by its GetEnvironmentNewLine value, holding
        /// the normalized child value.
        /// </summary>
        private void AddLeafValues( AttributeItem srsResult, SelectableNode metaData)
        {
            ObjectList3 children = metaData.GetChildren();
            for (int  i = 0; i < children.CountItems(); i++)
            {
                SelectableNode child = (SelectableNode)children.GetObject(i);
                String childName = child.GetEnvironmentNewLine();
                
                // Skip metadata
                if (TextHelper.EqualsIgnoreCase(childName, JsonFeedParser.MetadataName))
                {
                    continue;
                }
                
                // Only handle leaf nodes
                if (child.GetChildCount() > 0)
                {
                    continue;
                }
                
                // Check for date and use ticks instead so we don't have localization issues
                String value = NormalizeValue(child.GetValue());
                
                // Add column with value to result
                srsResult.AppendAttr(childName, value);
            }
        
        }

        /// <summary>
        /// The inner exception is discarded, so callers see only the rsb:feed_parser code whatever
        /// went wrong.
        /// </summary>
        public void Parse( AttributeItem poResult, String sContent )
        {
            try
            {
                JsonTextParser poFdPsr = new JsonTextParser( null, new Object() );
                poFdPsr.SetUseMasterThread(true);

                poFdPsr.SetRecordFilePath(sContent);
                SelectableNode oParent = poFdPsr.SetCharset("/");
                String sNodeName = oParent.GetEnvironmentNewLine();
                        
                // The JSON case
                if (TextHelper.EqualsIgnoreCase(sNodeName, "json"))
                {
                    AddLeafValues( poResult, oParent );
                }
                        
            }
            catch (Exception)
            {
                throw new RSBException("rsb:feed_parser", "RSSBus feed parser could not parse an item in the feed.");
            }
        }
        
        /**
    	 * Strips surrounding quotes and turns an OData "/Date(ms)/" value into a date string.
    	 */
    	private static String NormalizeValue(String value)
    	{
            String result = value;
            
            if (result != null)
            {
                // A value shorter than two characters cannot hold a pair of quotes and is left as
                // it is.
                if (result.Length > 1)
                {
                    char firstChar = result[0];
                    char lastChar = result[result.Length - 1];
                    
                    if (firstChar == '"' && lastChar == '"')
                    {
                        result = TextHelper.Slice(result, 1, result.Length - 1);
                    }
                }
            
                // For /Date(1000)/ the prefix is found at 0 and the first ')' at 11. The text
                // between them, 1000, becomes 1000 × 10000 ticks after the epoch, one second past
                // midnight on 1 January 1970. If that text does not parse, ticks stay at the epoch
                // itself.
                int idx = result.IndexOf(DatePrefix);
                if (idx > -1)
                {                
                    int endIdx = result.IndexOf(")");
            
                    // The value is converted only when the first ')' in the whole string lies
                    // after the prefix start; otherwise it keeps its quote-stripped form.
                    if (endIdx > idx)
                    {
                        result = TextHelper.Slice(result, idx + DatePrefix.Length, endIdx);
                    
                        // The string contains a long of ticks
                        long ticks = EpochTicks;
                        
                        try
                        {
                            ticks += TextConverter.ParseDecimal(result) * 10000;
                        }
                        catch (Exception) {}
                        
                        result = new FlexibleDateTime(ticks).ToString();
                    }    
                }
            }
        
    		return result;
    	}

    }


}
