using System;
using System.Web;
using System.Xml;
using MelmeTro;
using MelmeTro.FeedOps;
namespace EltaFen
{
	internal sealed class ProfileStore
	{
		public const string ProfileRootName = "RSSBusGlobalProfile";

		private const string NamespaceUri = "http://profile.example/ns?Profile/v2/";

		public static string RegistryPath = "Software\\RSSBus\\Profile";

		public static string ConfigFileName = "RSSBus.config";

		private Utf8StringValue.ContentHolder pathHolder;

		private Exception readError;

		public ProfileStore(string configRoot)
		{
			pathHolder = new Utf8StringValue.ContentHolder();
			pathHolder.Content = null;
			object host = SessionHost.GetCurrent();
			Session session = host as Session;
			if (session != null)
			{
				pathHolder.Content = session.MapPath("~/" + ConfigFileName);
			}
			else if (configRoot != null)
			{
				pathHolder.Content = ValueConverter.CombinePath(configRoot, ConfigFileName);
			}
			else
			{
				pathHolder.Content = ConfigFileName;
			}
		}

		public void HandleAction(RSBContext context)
		{
			string action = context.GetInput("action");
			if (!S3FileService.S3Location.StringEquals(action, "get", 223, 165))
			{
				string[] arr = context.GetInputItem().ListAttrs("profile:*");
				if (S3FileService.S3Location.StringEquals(action, "update", 150, 236)) 
				{
					ArgumentTable profile = LoadProfile();
					for (int i = 0; i < arr.Length; i++)
					{
						string str = arr[i];
						profile.Put(str.Substring("profile:".Length), context.GetInput(str));
					}
					SaveProfile(profile);
				}
				else if (S3FileService.S3Location.StringEquals(action, "delete", 231, 157)) 
				{
					ArgumentTable profile = LoadProfile();
					for (int i = 0; i < arr.Length; i++)
					{
						string str = arr[i];
						profile.RemoveKey(str.Substring("profile:".Length));
					}
					SaveProfile(profile);
				}
				else if (S3FileService.S3Location.StringEquals(action, "replace", 311, 333)) 
				{
					ArgumentTable profile = new ArgumentTable();
					for (int i = 0; i < arr.Length; i++)
					{
						string str = arr[i];
						profile.Put(str.Substring("profile:".Length), context.GetInput(str));
					}
					SaveProfile(profile);
				}
				else
				{
					throw new RSBException("rsb:profile", "RSSBus profile does not support '" + action + "', only get, update, delete, and replace methods are supported.");
				}
			}
			WriteProfileItem(context);
		}

		public ArgumentTable LoadProfile()
		{
			ArgumentTable profile = null;
			FileReaderStream stream = null;
			try
			{
				if (HttpContext.Current != null)
				{
					profile = (ArgumentTable) HttpContext.Current.Application[ProfileRootName];
				}
				if (profile == null)
				{
					profile = new ArgumentTable();
					if (!string.IsNullOrEmpty(pathHolder.Content) && new EntryInfo(pathHolder.Content).Exists())
					{
						SgmlMarkupReader reader = new SgmlMarkupReader(this, this);
						reader.SetDomMode(true);
						stream = new FileReaderStream(pathHolder.Content);
						ByteBuffer3 buffer = new ByteBuffer3();
						byte[] numArr = new byte[4096];
						int num;
						while ((num = stream.Read(numArr)) > 0)
						{
							buffer.AppendRange(numArr, 0, num);
						}
						reader.WriteText(CertificateCodec.DecodeTrimmedTerminator(buffer.ToArray()));
						reader.ValidateXPath("/RSSBusGlobalProfile/");
						for (int i = 1; i <= reader.currentNode.GetChildCount(); i++)
						{
							reader.ValidateXPath("/RSSBusGlobalProfile/[" + i + "]");
							string name = reader.GetElementName();
							string value = reader.GetElementText();
							profile.Put(ObjectStack.ToLowerText(name, 271, 306), value);
							reader.ValidateXPath("/RSSBusGlobalProfile/");
						}
					}
					if (HttpContext.Current != null && profile is ArgumentTable && Diff.CountEntries(profile, 137, 195) > 0)
					{
						HttpContext.Current.Application[ProfileRootName] = profile;
					}
				}
			}
			catch (Exception ex)
			{
				readError = ex;
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (Exception)
					{
					}
				}
			}
			return profile;
		}

		public string GetValue(string key)
		{
			return (string) LoadProfile().Get(ObjectStack.ToLowerText(key, 32, 29));
		}

		private void WriteProfileItem(RSBContext context)
		{
			ArgumentTable profile = LoadProfile();
			ListCursor cursor = profile.GetKeyCursor();
			while (cursor.HasNext())
			{
				string str = (string) cursor.Next();
				context.SetOutput("profile:" + str, (string) profile.Get(str));
			}
			context.PushItem();
		}

		private void SaveProfile(ArgumentTable profile)
		{
			if (readError != null)
			{
				throw new RSBException("rsb:profile", "Could not read the profile in " + ConfigFileName + ". " + ArchiveException.GetMessage(readError));
			}
			ArchiveWriter writer = null;
			try
			{
				if (pathHolder.Content != null)
				{
					string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n";
					xml = xml + "<RSSBusGlobalProfile xmlns=\"http://profile.example/ns?Profile/v2/\">\n";
					ListCursor cursor = profile.GetKeyCursor();
					while (cursor.HasNext())
					{
						string key = (string) cursor.Next();
						XmlConvert.VerifyName(key);
						xml = xml + "<" + key + ">" + ValueConverter.EscapeXml((string) profile.Get(key)) + "</" + key + ">\n";
					}
					xml = xml + "</RSSBusGlobalProfile>";
					writer = new ArchiveWriter(pathHolder.Content, false);
					byte[] buffer = CertificateCodec.EncodeAsciiBytes(xml);
					writer.Write(buffer, 0, buffer.Length);
					if (HttpContext.Current != null)
					{
						HttpContext.Current.Application.Remove(ProfileRootName);
					}
				}
			}
			catch (Exception ex)
			{
				throw new RSBException("rsb:profile", "Could not write to the profile in " + ConfigFileName + ". The write failed because of the following error. " + ArchiveException.GetMessage(ex));
			}
			finally
			{
				if (writer != null)
				{
					try
					{
						writer.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}
	}
}
