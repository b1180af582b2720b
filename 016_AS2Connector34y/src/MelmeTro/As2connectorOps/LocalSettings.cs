using System;
using System.Data;
using System.Globalization;
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public class LocalSettings : RSBOperation
	{
		private const string FileName = "LocalSettings.xml";
		private const string RootXPath = "/LocalSettings";
		private const string TaskXPath = "/LocalSettings/Tasks";
		private const string DEFAULT_CONTENT1 = "<LocalSettings>\r\n  <Tasks>\r\n  </Tasks>\r\n<AutomatedSendUrl>";
		private const string DEFAULT_CONTENT2 = "</AutomatedSendUrl>\r\n</LocalSettings>";

		public String Info()
		{
			return "<rsb:info desc='Gets or sets configuration of the local settings.'><ns prefix='fa' name='http://www.melmetro.com/ns?As2connectorOps/v2/'/><input name='prop:*' desc='Sets configuration of the local settings.'/><input name='task:*' desc='Sets task of the local settings.'/><output name='*' desc='Properties of local settings.'/></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			int[] errorCode = new int[1];
			string[] errorMessage = new string[1];
			try
			{
				Exception ex;
				try
				{
					try
					{
						if (LicenseChecker.IsExpiredLicense())
						{
							errorMessage[0] = "BETA";
							errorCode[0] = 1000;
						}
						else LicenseValidator.ValidateLicense(ctx, errorMessage, errorCode);
					}
					catch (Exception ex1)
					{
						ex = ex1;
						errorCode[0] = 0;
					}

					string dataDir = Util.GetDataDirectory(ctx);
					string path = FileHelper.Combine(dataDir, FileName);

					// 必要であれば、キーの初期値を格納する
					if (!FileHelper.Exists(path) || FileHelper.Length(path) == 0)
					{
						string autoUrl = "http://localhost:8181/as2/pub/sendall.rst";
						try
						{
							autoUrl = As2Helper.GetRequestUrl(ctx, "~/as2connector/pub/heartbeat.rsb");
						}
						catch (Exception autoEx)
						{
							ex = autoEx;
						}
						As2Helper.WriteAsciiFile(ctx, path, DEFAULT_CONTENT1 + autoUrl + DEFAULT_CONTENT2, false);
					}

					// 現在の値を出力;
					ObjectHashtable currentSettings = Push(ctx, path);

					// LocalSettings.xmlを更新
					ObjectHashtable inputProps = FileHelper.GetProps(ctx.GetInputItem(), "prop:*");
					if (inputProps != null && inputProps.ContainsKey("culture"))
					{
						As2Helper.DefaultCulture = (string)inputProps.GetValue("culture");
					}

					// 自動送信URLの自動検出
					if (inputProps != null && inputProps.ContainsKey("autodetectautomationurl"))
					{
						string autoDetectAutomationUrl = (string)inputProps.GetValue("autodetectautomationurl");

						// 指定がtrueの場合は、URLを自動検出する
						if (!FileHelper.IsEmpty(autoDetectAutomationUrl) && autoDetectAutomationUrl.ToLower(CultureInfo.InvariantCulture).Equals("true"))
						{
							try
							{
								string tmpUrl = As2Helper.GetRequestUrl(ctx, "~/as2connector/pub/heartbeat.rsb");
								inputProps.SetValue("automatedsendurl", tmpUrl);
							}
							catch (Exception autoEx)
							{
								ex = autoEx;
							}
						}
					}

					// 指定がある場合は、localhostを書き換える
					if (inputProps != null && inputProps.ContainsKey("localhost"))
					{
						string localhost = (string)inputProps.GetValue("localhost");
						if (!FileHelper.IsEmpty(localhost))
						{
							try
							{
								inputProps.SetValue("localhost", localhost);
							}
							catch (Exception autoEx)
							{
								ex = autoEx;
							}
						}
					}

					// 指定がある場合は、デバックログ出力を書き換える
					// 指定がある場合は、最大ファイル数/partner/threadを書き換える
					// 指定がある場合は、最大スレッド数を書き換える
					if (inputProps != null && inputProps.ContainsKey("logdebug"))
					{
						string logdebug = (string)inputProps.GetValue("logdebug");
						if (!FileHelper.IsEmpty(logdebug))
						{
							try
							{
								inputProps.SetValue("logdebug", logdebug);
							}
							catch (Exception autoEx)
							{
								ex = autoEx;
							}
						}
					}
					if (inputProps != null && inputProps.ContainsKey("maxfilesperpartnerperthread"))
					{
						string maxfilesperpartnerperthread = (string)inputProps.GetValue("maxfilesperpartnerperthread");
						if (!FileHelper.IsEmpty(maxfilesperpartnerperthread))
						{
							try
							{
								inputProps.SetValue("maxfilesperpartnerperthread", maxfilesperpartnerperthread);
							}
							catch (Exception autoEx)
							{
								ex = autoEx;
							}
						}
					}
					if (inputProps != null && inputProps.ContainsKey("maxconcurrentthreads"))
					{
						string maxconcurrentthreads = (string)inputProps.GetValue("maxconcurrentthreads");
						if (!FileHelper.IsEmpty(maxconcurrentthreads))
						{
							try
							{
								inputProps.SetValue("maxconcurrentthreads", maxconcurrentthreads);
							}
							catch (Exception autoEx)
							{
								ex = autoEx;
							}
						}
					}

					// 指定がある場合は、自動送信URLを書き換える
					if (inputProps != null && inputProps.ContainsKey("automatedsendurl"))
					{
						As2Helper.OptionalValue = (string)inputProps.GetValue("automatedsendurl");
					}

					// LocalSettings.xmlの更新
					if (inputProps != null && inputProps.GetCount() > 0)
					{
						TextBuilder writer = new TextBuilder();
						writer.AppendString("<LocalSettings>").AppendString(FileHelper.NewLine);
						ItemReader lst = currentSettings.GetKeyList();
						while (lst.HasNext())
						{
							string key = (string)lst.ReadNext();
							string upQuote = (string)currentSettings.GetValue(key);
							if (inputProps != null && inputProps.ContainsKey(key.ToLower(CultureInfo.InvariantCulture)))
							{
								upQuote = (string)inputProps.GetValue(key.ToLower(CultureInfo.InvariantCulture));
								inputProps.RemoveValue(key.ToLower(CultureInfo.InvariantCulture));
							}
							if (!FileHelper.IsEmpty(upQuote))
								writer.AppendString("  ").AppendString(As2Helper.BuildXmlElement(key, upQuote));
						}

						if (inputProps != null)
						{
							lst = inputProps.GetKeyList();
							while (lst.HasNext())
							{
								string key = (string)lst.ReadNext();
								string upQuote = (string)inputProps.GetValue(key);
								if (!FileHelper.IsEmpty(upQuote))
									writer.AppendString("  ").AppendString(As2Helper.BuildXmlElement(key, upQuote));
							}
						}
						writer.AppendString("</LocalSettings>").AppendString(FileHelper.NewLine);

						As2Helper.WriteAsciiFile(ctx, path, writer.ToString(), false);

						ctx.GetOutputItem().ClearAttrs("*");			// Because the value of inputProps is set in outputItem, it will release it once.
						Push(ctx, path);							// It checks the local setting again and updates it.
					}
				}
				catch (Exception ex2)
				{
					ex = ex2;
					throw Util.CreateException("GetLocalSettings", FileHelper.GetErrorMessage(ex));
				}
			}
			finally
			{
				ctx.SetOutput("errorcode", FileHelper.FormatInt(errorCode[0]));
				ctx.SetOutput("errormessage", errorMessage[0]);
				ctx.PushItem();
			}
		}

		ObjectHashtable Push(RSBContext ctx, string path)
		{
			XmlParser2 xml = new XmlParser2();
			xml.ParseDocument(ctx, path);

			ObjectHashtable parent = new ObjectHashtable();

			string[] names = xml.SelectValues(RootXPath, 1);
			if (names != null)
			{
				for (int nameix = 0; nameix < names.Length; ++nameix)
				{
					string name = names[nameix];
					if (name.ToLower(CultureInfo.InvariantCulture).Equals("errorcode") || name.ToLower(CultureInfo.InvariantCulture).Equals("errormessage"))
					{
						continue;
					}
					if (name.ToLower(CultureInfo.InvariantCulture).Equals("tasks"))
					{

						string text = FileHelper.Decode(FileHelper.ReadFile(ctx, path));
						NamespaceReader xmlPath = new NamespaceReader(ctx, text);
						parent.SetValue("Tasks", xmlPath.ReadJoinedValues(TaskXPath));

						continue;
					}
					xml.LoadXml("/LocalSettings/" + name);
					parent.SetValue(name.ToLower(CultureInfo.InvariantCulture), xml.GetRawValue());
					ctx.SetOutput(name, xml.GetRawValue());
				}
			}

			return parent;
		}
	}
}
