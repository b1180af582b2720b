/*
 * Static helpers: the shared feed namespace declaration and two string-to-long parsers.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.Odbc;
using System.Xml.XPath;

using MelmeTro;

namespace MelmeTro.FeedOps
{
	public class Core
	{
		public const string FEEDNS = "<ns prefix='feed' name='http://ns.example/ns?BeldeVio/v2/'/>";	
		
		public static long GetAsLong(string value)
		{
			if(value == null) return 0;
			try
			{
				// Null gives 0, while text that long.Parse rejects raises an RSBException naming
				// the value.
				return long.Parse(value);
			}
			catch(Exception ex)
			{
				throw new RSBException("rsb:StrFormat", "Error parsing long value [" + value + "]");
			}
		}

		public static long GetAsLongDef(string value, long def)
		{
			// Null and unparseable text both fall back to def, without throwing.
			if(value == null) return def;
			try
			{
				return long.Parse(value);
			}
			catch(Exception ex)
			{
				return def;
			}
		}		
	}
}
