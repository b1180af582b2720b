/*
 * Assembly-level attribute that carries three free-form strings (keywords, a URL and platforms),
 * each empty unless the attribute usage sets it.
 */
using System;
using System.Web;

namespace MelmeTro
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ConnectorAttribute:Attribute
	{

		private string keywords = "";
		public string Keywords{
			get { return keywords; }
			set { keywords = value; }
		}

		private string cURL = "";
		public string URL{
			get { return cURL; }
			set { cURL = value; }
		}

		private string platforms = "";
		public string Platforms{
			get { return platforms; }
			set { platforms = value; }
		}

	}

}
