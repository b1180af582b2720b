using System;
using MelmeTro.Formatters;
using QuadeRix;

namespace MelmeTro.Formatters
{
	public class toabsolutepath : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>The square root of a number; the last two arguments are not used.</summary>
		internal static double ComputeScale(double value, int key1, int key2)
		{
			return System.Math.Sqrt(value);
		}

		/// <summary>A type of an assembly by its full name, or null; the last two arguments are not used.</summary>
		internal static System.Type FindType<T0, T1>(T0 assembly, T1 name, int key1, int key2) where T0 : System.Reflection.Assembly where T1 : class
		{
			return assembly.GetType((string)(object)name);
		}

		private const string CLASS_NAME = "toabsolutepath";

		public string Info()
		{
			string info = "<rsb:info title='[rss:attr | " + CLASS_NAME + "()]' desc='Makes a relative web application file path absolute.'>" +
						"<ns prefix='Path'           name=http://www.melmetro.example/formatters/path />" +
						"<output desc='Absolute file path.'/>" +
						"</rsb:info>";

			return info;
		}

		public override string Format(string aval, string[] param)
		{
			if ( System.Web.HttpContext.Current == null )
			{
				throw new RSBException(CLASS_NAME,  
					"The formatter " + CLASS_NAME + " can only be called from a web server containing a valid HTTP Context."
					);
			}

			if ( aval == null || aval.Length == 0 || aval.StartsWith("/") )
			{
				aval = "~" + aval;
			}

			string fpath = null;
			try
			{
				fpath = System.Web.HttpContext.Current.Request.MapPath(aval);
			}
			catch ( Exception ) 
			{
				throw new RSBException(CLASS_NAME,  
					"The formatter " + CLASS_NAME + " can only be called from a web server containing a valid HTTP Context."
					);
			}

			return fpath;
		}
	}
	
	public class pathtoabsolute : toabsolutepath, RSBFormatter
	{
	}

	public class tourl : RSBFormatter
	{
		public string Info()
		{
			string info = "<rsb:info title='[rss:attr | tourl([encodeslashes][,host])]' desc='Converts the path represented by the attribute value into a valid url.'>" +
						"<ns prefix='Path'           name=http://www.melmetro.example/formatters/path />" +
						"<input name='encodeslashes' desc='Whether to encode slashes' default='true'/>" +
						"<input name='host' desc='The host of url.'/>" +
						"<output desc='A valid url for the current excecution.'/>" +
						"</rsb:info>";

			return info;
		}

		public string Format(string[] aval, string[] param)
		{
			bool encodeSlashes = true;
			if ( ! ( param == null || param.Length <= 0 || FileUtils.IsNullOrEmpty(param[0]) ) )
			{
				encodeSlashes = "true".Equals(param[0].ToLower());
			}

			if ( System.Web.HttpContext.Current == null )
			{
				throw new RSBException(FileUtils.ToStringOrBlank(this),
					"The formatter " + FileUtils.ToStringOrBlank(this) + " can only be called from a web server containing a valid HTTP Context."
					);
			}

			string result;
			try
			{
				string url = "";
				string httpPort = "80";
				string httpsPort = "443";
				string path = "";
				string fullUrl = "";
				System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
				string scheme = request.Url.Scheme;
				string port = request.Url.Port.ToString();
				string host = request.Url.Host;
				string userInfo = request.Url.UserInfo;
				string requestPath = request.Path;

				if ( ! ( param == null || param.Length <= 1 || FileUtils.IsNullOrEmpty(param[1]) ) )
				{
					host = param[1];
				}

				string directory = TextCodec.Substring(requestPath, 0, requestPath.LastIndexOf('/') + 1);
				url = scheme + "://";
				if ( ! FileUtils.IsNullOrEmpty(userInfo) )
				{
					url = url + userInfo + "@";
				}
				url = url + host;
				if ( ! ( port.Equals(httpPort) || port.Equals(httpsPort) ) )
				{
					url = url + ":" + port;
				}

				if ( aval == null || aval.Length == 0 || aval[0] == null )
				{
					fullUrl = url + directory;
				}
				else
				{
					path = aval[0];
					if ( path.StartsWith("~") )
					{
						url = url + request.ApplicationPath;
						if ( ! url.EndsWith("/") )
						{
							url = url + "/";
						}
						path = FileUtils.FirstNonEmpty(path, "~/", "");
					}
					else
					{
						if ( path.StartsWith("/") )
						{
							path = TextCodec.TailOfString(path, 1);
						}
						url += directory;
					}

					string[] parts = FileUtils.SplitByChar(path, false, '?');
					fullUrl = url;
					if ( ! encodeSlashes )
					{
						for ( int i = 0; i < parts[0].Length; i ++ )
						{
							if ( parts[0][i] == '/' )
							{
								fullUrl = fullUrl + parts[0][i];
							}
							else
							{
								fullUrl += System.Web.HttpUtility.UrlEncode(Convert.ToString(parts[0][i]));
							}
						}
					}
					else
					{
						fullUrl += System.Web.HttpUtility.UrlEncode(parts[0]);
					}

					if ( parts.Length > 1 )
					{
						fullUrl = fullUrl + "?" + parts[1];
					}
				}

				result = fullUrl;
			}
			catch ( Exception )
			{
				throw new RSBException(FileUtils.ToStringOrBlank(this),
					"The formatter " + FileUtils.ToStringOrBlank(this) + " can only be called from a web server containing a valid HTTP Context."
					);
			}

			return result;
		}
	}

	public class urlresolve : SingleValueNotNullFormatter, RSBFormatter
	{
		internal sealed class ResolverCache {
			internal System.Collections.Hashtable Table;
		}
		public string Info()
		{
			string info = "<rsb:info title='[rss:attr | urlresolve()]' desc='Makes a relative path relative to the application root.'>" +
						"<ns prefix=HTML             name=http://www.melmetro.example/formatters/html />" +
						"<output desc='Relative file path.'/>" +
						"</rsb:info>";

			return info;
		}

		public override string Format(string aval, string[] param)
		{
			if ( FileUtils.IsNullOrEmpty(aval) || aval.StartsWith("/") )
			{
				aval = "~" + aval;
			}
			System.Web.UI.Control control = new System.Web.UI.Control();
			return control.ResolveUrl(aval);
		}
	}
}
