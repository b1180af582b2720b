using System;
using MelmeTro;
using System.IO;
using System.Web;
using QuadeRix;


namespace MelmeTro.Formatters
{
	public class isuserinrole : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			return "<rsb:info title='[rss:attr | isuserinrole([role])]' desc='Checks to see if the current user is in the specified role.'>" + Core.FHTMLNS + "<input name='role' desc='The role to check.' required='true' /><output desc='The string true/false if the user is in the specified role.'/></rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			return ContextFactory.CreateWrapper().CreateRequest().IsUserInRole(param[0]) ? "true" : "false";
		}
	}
}
namespace MelmeTro.Formatters
{
	public class torelativepath : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			return "<rsb:info title='[rss:attr | " + FileUtils.ToStringOrBlank(this) + "([path])]' desc='Make an absolute file path relative to the web application root.'>" + Core.FPATHNS + "<input value='path' desc='The path will be used to get relative path.'/><output desc='Relative URL path.'/></rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			checked
			{
				if (!FileUtils.IsNullOrEmpty(aval))
				{
					if (param.Length < 1)
					{
						HttpContext current = HttpContext.Current;
						if (current == null)
						{
							throw new RSBException(FileUtils.ToStringOrBlank(this), "The formatter " + FileUtils.ToStringOrBlank(this) + " can only be called from a web server containing a valid HTTP Context.");
						}
						string left = "";
						try
						{
							left = HttpContext.Current.Request.PhysicalApplicationPath;
						}
						catch (Exception)
						{
							throw new RSBException(FileUtils.ToStringOrBlank(this), "The formatter " + FileUtils.ToStringOrBlank(this) + " can only be called from a web server containing a valid HTTP Context.");
						}
						int num = aval.IndexOf(left);
						if (num > -1)
						{
							aval = TextCodec.Substring(aval, 0, num) + TextCodec.TailOfString(aval, num + left.Length);
							aval = aval.Replace("\\", "/");
						}
						else
						{
							throw new RSBException(FileUtils.ToStringOrBlank(this), "Path cannot be made relative to the web application root.");
						}
					}
					else
					{
						try
						{
							string text = new FileInfoWrapper(aval).GetFullName();
							string text2 = new FileInfoWrapper(param[0]).GetFullName();
							bool flag = TextHelper2.Matches<string, string>(text, text2, 153, 161);
							if (flag)
							{
								aval = FileUtils.FirstNonEmpty(text, text2, "");
								bool flag2 = TextHelper2.Matches<string, string>(aval, FileInfoWrapper.DirectorySeparator, 176, 136);
								if (flag2)
								{
									aval = TextCodec.TailOfString(aval, 1);
								}
							}
						}
						catch (Exception)
						{
							throw new RSBException(FileUtils.ToStringOrBlank(this), "Path cannot be made relative to the specific path.");
						}
					}
				}
				if (aval.StartsWith("/"))
				{
					aval = TextCodec.TailOfString(aval, 1);
				}
				return aval;
			}
		}
		internal static System.DateTime AddTimeOffset(ref System.DateTime date, long milliseconds, int key1, int key2) { return date.AddMilliseconds(milliseconds); }
	}
}
namespace MelmeTro.Formatters
{
	public class pathmakerelative : torelativepath, RSBFormatter
	{
		internal static int CountChainCertificates(nint chainContext, int key, int check) { return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainCount(chainContext); }
		internal static object CreateFormatterInstance<T0>(T0 type, object[] args, int key, int check) where T0 : System.Type { return System.Activator.CreateInstance(type, args); }
	}
}
