/*
 * Saves a set of named settings to an XML file, to database tables, or to both. `Run` checks that
 * a file name or connection string is given. When both an app and a group name are known, it finds
 * or creates matching rows in `cdata_apps` and `cdata_groups`. It then merges `rec:` and `enc:`
 * inputs over any settings already in the file and writes the merged result as XML. `CopyInputs`
 * fills the instance fields `propertiesQuery` and `propertiesParams` during the `rec:` pass, so
 * `groupId` must be set before it runs and the property insert must run after it.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	class SetSettingsCommand : TransferHelper
	{
		/// <summary>
		/// Holds a single `PgpStreamProcessorBase` reference in its `Value` field.
		/// </summary>
		internal sealed class StateHolder {
			internal PgpStreamProcessorBase Value;
		}
		/// <summary>
		/// Returns the weekday of the given time; the two integer arguments play no part in the
		/// result.
		/// </summary>
		internal static DayOfWeek GetDayOfWeek(ref DateTime time, int key1, int key2) {
			return time.DayOfWeek;
		}
		/// <summary>
		/// Accumulates one `SELECT` row per `rec:` value, joined by `UNION ALL`, which becomes the
		/// body of the property insert.
		/// </summary>
		private TextBuilder propertiesQuery = new TextBuilder();
		/// <summary>
		/// Parameter item for `propertiesQuery`: parallel `paramname` and `paramvalue` lists,
		/// created lazily on the first `rec:` value.
		/// </summary>
		private RSBItem propertiesParams = null;
		private int propertiesParamCount = 0;
		private string groupName = "";
		private string appId = "";
		private string groupId = "";

		public SetSettingsCommand()
		{
		}
		
		/// <summary>
		/// Returns a fixed descriptor naming the accepted inputs and the `warning#` output.
		/// </summary>
		public string GetInfo()
		{
			const string info = "<rsb:info desc='Sets settings'><input name='filename' desc='File where the settings are stored' default=''/><input name=rec:* desc='The setting name and value.' default=''/><input name=enc:* desc='The encrypted setting name and value.' /><input name=SettingsName desc='The settings name to store in cache.'/><input name=SettingsPasswordFile desc='A file which contains the password to encrypt settings. When not specified, the application will use its own password to encrypt protected settings.' /><input name='conn' desc='The connection string' /><output name='warning#' desc='Any warning messages during an update'  /></rsb:info>";
			return info;
		}
		
		public void Run(RSBContext context)
		{
			string fileName = context.GetInput("filename");
			string conn = context.GetInput("conn");
			string provider = context.GetInput("provider");
			string app = context.GetInput("app");
			object passwordKey, passwordFile, parameters, rows, item, output;
			UntypedList encryptedNames;
			string[] names;
			
			// With neither a file name nor a connection string there is nowhere to save, so only a
			// warning is set.
			if (FileUtils.IsNullOrEmpty(fileName) && FileUtils.IsNullOrEmpty(conn))
			{
				SetWarningOutput(context, "The file name or connection string must be set.");
			}
			else
			{
				// The built-in key is the default; a non-empty `SettingsPasswordFile` path
				// replaces it with that file's text.
				passwordKey = TransferHelper.KeyChars;
				passwordFile = context.GetInput("SettingsPasswordFile");
				if (passwordFile is string && EncodeStream.GetStringLength<string>(passwordFile as string, 732, 747) > 0)
				{
					passwordKey = ConfigKeys5.ConvertToChars<string>(FileUtils.ReadAllText(passwordFile as string), 602, 567);
				}
				// `SettingsName` takes precedence, and `rec:orgname` is the fallback group name.
				if (!FileUtils.IsNullOrEmpty(context.GetInput("SettingsName")))
				{
					groupName = context.GetInput("SettingsName");
				}
				else
				{
					if (!FileUtils.IsNullOrEmpty(context.GetInput("rec:orgname")))
					{
						groupName = context.GetInput("rec:orgname");
					}
				}
				
				// Database rows are resolved only when both an app and a group name are present;
				// otherwise `appId` and `groupId` stay empty.
				if (!FileUtils.IsNullOrEmpty(app) && !FileUtils.IsNullOrEmpty(groupName))
				{
					parameters = context.CreateItem();
					((MelmeTro.RSBItem)parameters).SetAttr("paramname", "app", 0);
					((MelmeTro.RSBItem)parameters).SetAttr("paramvalue", TransferPump.ReplaceText<string, string, string>(app, "'", "''", '\u031d', '\u0311'), 0);

					// This is a find-or-create step: on no match it inserts and then selects
					// again, so index 0 below always has a row to read.
					rows = SqliteOperations.QueryRowsWithParent(context, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", "", parameters as MelmeTro.RSBItem);
					if (((MelmeTro.RSBItem[])rows).Length == 0)
					{
						SqliteOperations.QueryRowsWithParent(context, provider, conn, "INSERT INTO cdata_apps (app_name) VALUES (@app)", "", parameters as MelmeTro.RSBItem);
						rows = SqliteOperations.QueryRowsWithParent(context, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", "", parameters as MelmeTro.RSBItem);
					}
					appId = ((MelmeTro.RSBItem[])rows)[0].GetAttr("id");

					parameters = context.CreateItem();
					((MelmeTro.RSBItem)parameters).SetAttr("paramname", "group", 0);
					((MelmeTro.RSBItem)parameters).SetAttr("paramvalue", TransferPump.ReplaceText<string, string, string>(groupName, "'", "''", '\u034a', '\u0346'), 0);
					((MelmeTro.RSBItem)parameters).SetAttr("paramname", "appid", 1);
					((MelmeTro.RSBItem)parameters).SetAttr("paramvalue", TransferPump.ReplaceText<string, string, string>(appId, "'", "''", '\u00d8', '\u00d4'), 1);

					// Groups are looked up by name and app id together, so the same group name
					// under different apps yields distinct rows.
					rows = SqliteOperations.QueryRowsWithParent(context, provider, conn, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", parameters as MelmeTro.RSBItem);
					if (((MelmeTro.RSBItem[])rows).Length == 0)
					{
						SqliteOperations.QueryRowsWithParent(context, provider, conn, "INSERT INTO cdata_groups (group_name, app_id) VALUES (@group, @appid)", "", parameters as MelmeTro.RSBItem);
						rows = SqliteOperations.QueryRowsWithParent(context, provider, conn, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", parameters as MelmeTro.RSBItem);
					}
					groupId = ((MelmeTro.RSBItem[])rows)[0].GetAttr("id");
				}
				
				item = null;
				output = new TextBuilder();
				((TextBuilder)output).Append(TransferPump.ReplaceText<string, string, string>("<", SettingsFolder, ">\n", '\u0323', '\u0328'));
				// An existing file is loaded first so that settings not supplied now are kept;
				// otherwise the merge starts from an empty item.
				if (FileUtils.FileExists(fileName))
				{
					item = BuildDataDirItem(context, PathAndCryptoSupport.JoinPaths<string, string>("/", SettingsFolder, 150, 177), fileName);
				}
				else
				{
					item = context.CreateItem();
				}
				encryptedNames = new UntypedList();
				// The `rec:` pass runs with no name list, which is the pass that feeds the
				// property insert; the `enc:` pass only records its names for the `encrypted`
				// marker.
				this.CopyInputs(context, item as MelmeTro.RSBItem, "rec:", null);
				this.CopyInputs(context, item as MelmeTro.RSBItem, "enc:", encryptedNames);
				
				// Enumerates the merged item, so the XML holds both file-loaded and newly supplied
				// settings. A setting with several values becomes several sibling elements, and
				// empty values are dropped.
				names = ((MelmeTro.RSBItem)item).ListAttrs() as string[];
				if (names != null && names.Length > 0)
				{
					String name, value;
					
					for (int i = 0; i < names.Length; i++)
					{
						name = names[i];
						int count = ((MelmeTro.RSBItem)item).GetAttrCount(name);
						for (int j = 0; j < count; j++)
						{
							value = ((MelmeTro.RSBItem)item).GetAttr(name, j) as string;
							if (!FileUtils.IsNullOrEmpty(value))
							{
								((TextBuilder)output).Append(PathAndCryptoSupport.JoinPaths<string, string>("<", name, 816, 791));
								// Names gathered in the `enc:` pass are tagged `encrypted='true'`
								// in the XML.
								if (NameTextHolder.ContainsValue<object, ArrayList>(encryptedNames, name, '\u02e2', 737))
								{
									((TextBuilder)output).Append(" encrypted='true'");
								}
								((TextBuilder)output).Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{">", FileUtils.XmlEscape(value), "</", name, ">\n"}, 736, 735));
							}
						}
					}
				}
				((TextBuilder)output).Append(TransferPump.ReplaceText<string, string, string>("</", SettingsFolder, ">\n", '\u019f', '\u0194'));
				// Sends every collected row in one statement. For example, inputs `rec:a` and
				// `rec:b` give `SELECT @groupid, @prop0, @val0 UNION ALL SELECT @groupid, @prop1,
				// @val1`.
				if (app != null && propertiesQuery.Length > 0)
				{
					SqliteOperations.BuildQueryRows(context, provider, conn, "INSERT OR REPLACE INTO cdata_properties(group_id, prop_name, prop_value) " + EdiHelpers.FormatAsString<object>(propertiesQuery, 'm', 43), "", propertiesParams, 2);
				}
				if (!FileUtils.IsNullOrEmpty(fileName))
				{
					FileUtils.WriteBytesOptional(context, FileUtils.GetUtf8Bytes(((TextBuilder)output).ToString()), fileName, true, false);
				}
				
				context.SetOutput("SetSettings", "Settings save success.");
			}
			
			// Runs on both branches, so a result item is emitted even when only the warning was
			// set.
			context.PushItem();
		}
		
		/// <summary>
		/// Copies each input whose name starts with `prefix` into `target` under the name with the
		/// prefix removed. When `encryptedNames` is null, each value is also queued as a database
		/// property row.
		/// </summary>
		private void CopyInputs(RSBContext context, RSBItem target, String prefix, UntypedList encryptedNames)
		{
			string[] inputNames = context.GetInputItem().ListAttrs(PathAndCryptoSupport.JoinPaths<string, string>(prefix, "*", 948, 915)) as string[];
			if (inputNames != null && inputNames.Length > 0)
			{
				for (int i = 0; i < inputNames.Length; i++)
				{
					string name = OpmlReader.SliceFrom<string>(inputNames[i], EncodeStream.GetStringLength<string>(prefix, 726, 737), 606, 592);
					if (encryptedNames != null)
					{
						SessionHandler.CollectState<ArrayList, object>(encryptedNames, name, 515, 614);
					}
					int inputCount = context.GetInputItem().GetAttrCount(inputNames[i]);
					int targetCount = target.GetAttrCount(name);
					// When the input count differs from the count already on the target, old
					// values are cleared. For example, three stored values replaced by two inputs
					// would otherwise leave the third stored value behind.
					if (inputCount != targetCount && targetCount > 0)
					{
						target.ClearAttrs(name);
					}
					for (int j = 0; j < inputCount; j++)
					{
						string value = context.GetInputItem().GetAttr(inputNames[i], j) as string;
						if (encryptedNames == null)
						{
							if (propertiesQuery.Length > 0)
							{
								propertiesQuery.Append(" UNION ALL");
							}
							// With several values, each property name gets `#` and a 1-based
							// position; a single value keeps the bare name.
							string propName = (inputCount > 1 ? Asn1BitString.JoinValues<object, object, object>(name, "#", j + 1, 703, 735) : name) as string;
							if (propertiesParams == null)
							{
								propertiesParams = context.CreateItem() as MelmeTro.RSBItem;
								// `groupid` is added once, as the first parameter, and every
								// `SELECT` row shares it.
								AddPropertyParam("groupid", groupId);
							}
							string paramIndex = propertiesParamCount.ToString();
							propertiesQuery.Append(" SELECT @groupid, @prop").Append(paramIndex).Append(", @val").Append(paramIndex);
							AddPropertyParam("prop" + paramIndex, propName);
							AddPropertyParam("val" + paramIndex, value);
							propertiesParamCount++;
						}
						target.SetAttr(name, value, j);
					}
				}
			}
		}
		
		/// <summary>
		/// Appends a name/value pair at the next free index, read from the `paramname` count, so
		/// both lists stay aligned index for index.
		/// </summary>
		private void AddPropertyParam(string paramName, string paramValue)
		{
			int index = propertiesParams.GetAttrCount("paramname");
			propertiesParams.SetAttr("paramname", paramName, index);
			propertiesParams.SetAttr("paramvalue", paramValue, index);
		}
	}
}
