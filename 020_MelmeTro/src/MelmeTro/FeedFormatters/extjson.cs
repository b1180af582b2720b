using System;
using System.Web;
using System.Web.Caching;
using System.Windows;
using System.Drawing.Design;
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    /// <summary>
    /// Formats a feed in JSON format especially as required by The Ext JS library.
    /// </summary>    
    public class extjson : GalveMexFormatter
    {
	    public string Info()
	    {
		    string myString = "<rsb:info title='[" + Formattersu.FormatterUtil.ToText(this) + "]' desc='Formats a Feed into the JSON format expected by Ext JS.'>" +
								  "<ns prefix='JSON' " +
								   "            name='http://www.melmetro.com/formatters/json' />" +
								  "</rsb:info>";
		    return(myString);
	    }
        /// <summary>
        /// Counts the items formatted so far. Only the first item goes without a leading comma, so
        /// one instance should serve one feed only.
        /// </summary>
        internal int itemCount = 0;
        
        /// <summary>
        /// Returns nothing; each item is printed on its own.
        /// </summary>
        public string FeedStart(RSBItem metaItem, string[] strings)
        {
            string output = "";
                        
            return(output);
        }

        /// <summary>
        /// Prints one item as a string: the values of each column.
        /// </summary>
        public string FormatItem(RSBItem item)
        {
            itemCount++;
            string output = "";
            
            // Items are joined by a leading comma. FeedStart and FeedEnd add nothing, so no outer
            // brackets are written here.
            if (itemCount != 1)
            {
                output = output + ",";
            }
            output = output + "[";

            // Columns are read again for each item, so two items can have different column counts
            // and orders.
            string[] attrs = item.ListAttrs("*");
            // extra end /start tags mess up the output
            attrs = Formattersu.FormatterUtil.FilterAttrNames(attrs);
            for (int i=0; i<attrs.Length; i++)
            {
                String key = attrs[i];
                // Each value is wrapped in single quotes, for example ['a','b'].
                output = output + "'" 
                    + ItemFormatters.tojsonlist.GetJSONValue(item,key,false) + "'";
                
                if (i < attrs.Length -1)
                {
                    output = output + ",";
                }
            }
            
            output = output + "]";
            
            return(output);
        }

        /// <summary>
        /// Returns nothing; the items need no closing content.
        /// </summary>
        public string FeedEnd()
        {
            string output = ""	;
            
            return(output);
        }        
    }

}
