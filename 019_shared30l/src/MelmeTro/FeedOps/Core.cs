/*
 * Holds the feed namespace declaration shared by the operations' Info text, plus two helpers that
 * parse longs. GetAsLong treats null as 0 and throws an RSBException on bad input, while
 * GetAsLongDef returns the given default in both of those cases.
 */
using System;

using shared30l;

namespace MelmeTro.FeedOps
{
	public class Core
	{
		public static string FEEDNS = "<ns prefix='feed' name='"+RssRequestProcessor.OpsNamespace+"'/>";

	    public static long GetAsLong( String value )
	    {
            if(value==null)
                return 0L;

            try
            {
                // Input is trimmed first, so " 42 " yields 42. Values outside the Int64 range also
                // throw, and they are reported in the same way.
                return Int64.Parse(value.Trim());
            }
            catch(System.Exception e)
            {
                throw new RSBException("rsb:StrFormat", "Error parsing long value ["+value+"]");
            }
	    }

        public static long GetAsLongDef( String value, long def )
	    {
            if(value==null)
                return def;

            try
            {
                // Any parse failure, including overflow, falls through to the default.
                return Int64.Parse(value.Trim());
            }
            catch(System.Exception e)
            {
                return def;
            }
	    }
	}
}
