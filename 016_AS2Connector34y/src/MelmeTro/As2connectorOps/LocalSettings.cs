/*
 * Reads and updates the local settings XML file in the data directory, and reports license status
 * and each stored setting as outputs. Exec records license status, creates a default file when it
 * is missing or empty, and reads the current values through Push. When input properties are given,
 * it merges them over those values, rewrites the whole file and runs Push again, so the outputs
 * match what was saved. The finally block always emits the license code and message and pushes the
 * single item, even when an exception is thrown.
 */
using System;
using System.Data;
using System.Globalization;
using MelmeTro;
using SFTPConnector10U;

namespace MelmeTro.As2connectorOps
{
	public class LocalSettings : RSBOperation
	{
		private const string FileName = "LocalSettings.xml";
		private const string RootXPath = "/LocalSettings";
		private const string TaskXPath = "/LocalSettings/Tasks";
		/// <summary>
		/// The default document is split in two so the send URL can be placed between the opening
		/// and closing AutomatedSendUrl tags.
		/// </summary>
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
						// A beta build skips the license check and reports code 1000 with message
						// BETA.
						if (QuadeRix.LicenseData.IsBetaRelease())
						{
							errorMessage[0] = "BETA";
							errorCode[0] = 1000;
						}
						else MelmeTro.PortOps.GetLicenseInfo.CheckLicense(ctx, errorMessage, errorCode, new bool[1]);
					}
					catch (Exception ex1)
					{
						ex = ex1;
						// A failing license check does not stop the settings work; it only leaves
						// code 0.
						errorCode[0] = 0;
					}

					string dataDir = Util.GetDataDirectory(ctx);
					string path = StringHelper.CombinePath(dataDir, FileName);

					// 必要であれば、キーの初期値を格納する
					if (!StringHelper.FileExists(path) || StringHelper.GetFileLength(path) == 0)
					{
						// This hard-coded URL is written only if looking up the heartbeat page's
						// HTTP path throws.
						string autoUrl = "http://localhost:8181/as2/pub/sendall.rst";
						try
						{
							autoUrl = LocalizationLookup.GetHttpPathForVfsPath(ctx, "~/as2connector/pub/heartbeat.rsb");
						}
						catch (Exception autoEx)
						{
							ex = autoEx;
						}
						LocalizationLookup.WriteAllText(ctx, path, DEFAULT_CONTENT1 + autoUrl + DEFAULT_CONTENT2, false);
					}

					// 現在の値を出力;
					PropertyTable currentSettings = Push(ctx, path);

					// LocalSettings.xmlを更新
					PropertyTable inputProps = StringHelper.GetObj(ctx.GetInputItem(), "prop:*");
					// Culture takes effect at once, and the key stays in the input, so the rebuild
					// below also saves it to the file.
					if (inputProps != null && inputProps.ContainsKey("culture"))
					{
						LocalizationLookup.Culture = (string)inputProps.GetValue("culture");
					}

					// 自動送信URLの自動検出
					if (inputProps != null && inputProps.ContainsKey("autodetectautomationurl"))
					{
						// Only the value true, in any case, triggers detection. The detected URL
						// replaces any automatedsendurl in the same input, and a failed lookup
						// leaves the input unchanged.
						string autoDetectAutomationUrl = (string)inputProps.GetValue("autodetectautomationurl");

						// 指定がtrueの場合は、URLを自動検出する
						if (!StringHelper.IsEmpty(autoDetectAutomationUrl) && autoDetectAutomationUrl.ToLower(CultureInfo.InvariantCulture).Equals("true"))
						{
							try
							{
								string tmpUrl = LocalizationLookup.GetHttpPathForVfsPath(ctx, "~/as2connector/pub/heartbeat.rsb");
								inputProps.ReplaceValue("automatedsendurl", tmpUrl);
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
						// An empty value stays in the input as given, and the rebuild below writes
						// no empty values, so sending an empty value drops that element from the
						// file.
						if (!StringHelper.IsEmpty(localhost))
						{
							try
							{
								inputProps.ReplaceValue("localhost", localhost);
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
						if (!StringHelper.IsEmpty(logdebug))
						{
							try
							{
								inputProps.ReplaceValue("logdebug", logdebug);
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
						if (!StringHelper.IsEmpty(maxfilesperpartnerperthread))
						{
							try
							{
								inputProps.ReplaceValue("maxfilesperpartnerperthread", maxfilesperpartnerperthread);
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
						if (!StringHelper.IsEmpty(maxconcurrentthreads))
						{
							try
							{
								inputProps.ReplaceValue("maxconcurrentthreads", maxconcurrentthreads);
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
						// The send URL is applied in memory here, before the rebuild also writes
						// it to the file.
						LocalizationLookup.AutomatedSendUrl = (string)inputProps.GetValue("automatedsendurl");
					}

					// LocalSettings.xmlの更新
					if (inputProps != null && inputProps.GetSize() > 0)
					{
						// With no input properties the file is only read. Existing elements keep
						// file order. A matching lowercase input key replaces the value and is
						// then removed, so the second loop appends only keys the file lacked.
						// Example: file logdebug=false, localhost=h1 and input logdebug=true,
						// newkey=x give logdebug=true, localhost=h1, newkey=x.
						System.Text.StringBuilder writer = new System.Text.StringBuilder();
						writer.Append("<LocalSettings>").Append(StringHelper.NewLine);
						ItemEnumerator lst = currentSettings.GetKeyEnumerator();
						while (lst.HasNext())
						{
							string key = (string)lst.NextItem();
							string upQuote = (string)currentSettings.GetValue(key);
							if (inputProps != null && inputProps.ContainsKey(key.ToLower(CultureInfo.InvariantCulture)))
							{
								upQuote = (string)inputProps.GetValue(key.ToLower(CultureInfo.InvariantCulture));
								inputProps.RemoveValue(key.ToLower(CultureInfo.InvariantCulture));
							}
							if (!StringHelper.IsEmpty(upQuote))
								writer.Append("  ").Append(LocalizationLookup.MakeXmlElement(key, upQuote));
						}

						if (inputProps != null)
						{
							lst = inputProps.GetKeyEnumerator();
							while (lst.HasNext())
							{
								string key = (string)lst.NextItem();
								string upQuote = (string)inputProps.GetValue(key);
								if (!StringHelper.IsEmpty(upQuote))
									writer.Append("  ").Append(LocalizationLookup.MakeXmlElement(key, upQuote));
							}
						}
						writer.Append("</LocalSettings>").Append(StringHelper.NewLine);

						LocalizationLookup.WriteAllText(ctx, path, writer.ToString(), false);

						ctx.GetOutputItem().ClearAttrs("*");			// Because the value of inputProps is set in outputItem, it will release it once.
						Push(ctx, path);							// It checks the local setting again and updates it.
					}
				}
				catch (Exception ex2)
				{
					ex = ex2;
					// Any failure in the settings work is rethrown as a GetLocalSettings exception
					// carrying the inner message, after the finally block has pushed the status
					// item.
					throw Util.CreateException("GetLocalSettings", StringHelper.ExceptionMessage(ex));
				}
			}
			finally
			{
				// Every call pushes exactly one item here, on success and on failure alike.
				ctx.SetOutput("errorcode", StringHelper.IntToString(errorCode[0]));
				ctx.SetOutput("errormessage", errorMessage[0]);
				ctx.PushItem();
			}
		}

		/// <summary>
		/// Parses the file, sets each child of the root as an output under its own name, and
		/// returns the values keyed by lowercase name. The errorcode and errormessage children are
		/// skipped so they cannot clash with the status outputs from Exec. Tasks is never output.
		/// Its value is what JoinValues returns for the Tasks path of the raw file text, stored
		/// under the key Tasks with its original case.
		/// </summary>
		PropertyTable Push(RSBContext ctx, string path)
		{
			XmlDocumentParser xml = new XmlDocumentParser();
			xml.Parse(ctx, path);

			PropertyTable parent = new PropertyTable();

			string[] names = xml.SelectPaths(RootXPath, 1);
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

						string text = StringHelper.ReadAllText(path);
						XPathResolver xmlPath = new XPathResolver(ctx, text);
						parent.ReplaceValue("Tasks", xmlPath.JoinValues(TaskXPath));

						continue;
					}
					xml.ParseAll("/LocalSettings/" + name);
					parent.ReplaceValue(name.ToLower(CultureInfo.InvariantCulture), xml.GetDocumentValue());
					ctx.SetOutput(name, xml.GetDocumentValue());
				}
			}

			return parent;
		}
	}
}
