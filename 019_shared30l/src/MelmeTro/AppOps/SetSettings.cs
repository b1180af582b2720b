/*
 * Saves the settings of one app and group to a database inside a single transaction. Exec checks
 * the inputs, makes sure the app tables exist, then finds or inserts the app row and the group row
 * under it to get their ids. WriteAppRecords deletes earlier numbered values for each rec: input
 * and collects one SELECT per value into AppRecords. Exec then turns these into one INSERT OR
 * REPLACE into cdata_properties. The handle from BeginTransaction goes to every query and, with
 * the success flag, to EndTransaction.
 */
using System;
using System.Data.Common;
using System.Text;

namespace MelmeTro.AppOps
{
	/// <summary>
	/// Save app/user settings to database.
	/// </summary>
	public class SetSettings : Base, RSBOperation
	{
		/// <summary>
		/// Collects SELECT fragments joined by UNION ALL; it stays empty when no rec: value was
		/// given.
		/// </summary>
		private StringBuilder AppRecords;

		public SetSettings()
		{
			AppRecords = new StringBuilder();
		}

		/// <summary>
		/// Returns the operation info string.
		/// </summary>
		/// <returns>The operation info string</returns>
		public String Info()
		{
			return "<rsb:info desc='Sets settings'>" +
						"<ns prefix='app' name='http://www.melmetro.com/ns?AppOps/v1/'/>" +
						"<input name='app' desc='The app name of settings.' req='true'/>" +
						"<input name='group' desc='The connection name.' req='true' def='default' />" +
						"<input name='other' desc='The other config of settings.'/>" +
						"<input name='conn' desc='The connection string' />" +
						"<input name='provider' desc='The database provider' default='System.Data.SQLite' />" +
   						"<input name='rec:*' desc='The setting name and value.' default=''/>" +
						"<output name='warning#' desc='Any warning messages during an update'  />" +
						"</rsb:info>";
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		/// <param name="ctx">RSB context object.</param>
		public void Exec(RSBContext ctx)
		{
			String constr, app, group, dbProvider, other;
			object ta = null;
			bool success = false;
			RSBItem attrs;
			Array dts;
			object appId, groupId;

			constr = ctx.GetInput("conn");
			app = ctx.GetInput("app").Trim();
			group = ctx.GetInput("group").else_Null("");
			dbProvider = ctx.GetInput("provider");
			other = ctx.GetInput("other").else_Null("");


			// Both values are required; when either is blank no database work is done, but the
			// item is still pushed.
			if (String.IsNullOrWhiteSpace(constr) || String.IsNullOrWhiteSpace(app))
				Warning(ctx, "The app name and connection string must be set.");
			else
			{
                ta = this.BeginTransaction(ctx, dbProvider as string, constr, "");
                try
                {
                    // insert or get app name
                    attrs = (RSBItem)ctx.CreateItem();
                    // A paramname and paramvalue set at the same index form one query parameter,
                    // matched to the @app name in the SQL.
                    attrs.SetAttr("paramname", "app", 0);
                    attrs.SetAttr("paramvalue", app.ToString().Replace("'", "''"), 0);
					QuadeRix.SqliteOperations.CreateAppTables(ctx, dbProvider, constr, ta as string);
					dts = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, dbProvider, constr, "SELECT id FROM cdata_apps WHERE app_name=@app", ta as string, attrs);
					// No row means the app is new: insert it, then run the same SELECT again to
					// read the id the database gave it.
					if (((RSBItem[])dts).Length == 0)
					{
						QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, dbProvider, constr, "INSERT INTO cdata_apps (app_name) VALUES (@app)", (string)ta, (RSBItem)attrs);
						dts = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, dbProvider, constr, "SELECT id FROM cdata_apps WHERE app_name=@app", ta as string, attrs);
					}
					appId = ((RSBItem[])dts)[0].GetAttr("id");

					// insert or get group name
					attrs = (RSBItem)ctx.CreateItem();
					attrs.SetAttr("paramname", "group", 0);
					attrs.SetAttr("paramvalue", group.ToString().Replace("'", "''"), 0);
                    attrs.SetAttr("paramname", "appid", 1);
					attrs.SetAttr("paramvalue", appId.ToString().Replace("'", "''"), 1);
					dts = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, dbProvider, constr, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", (string)ta, (RSBItem)attrs);
					if (dts.Length == 0)
					{
						QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, dbProvider, constr, "INSERT INTO cdata_groups (group_name, app_id) VALUES (@group, @appid)", ta as string, attrs);
						dts = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, dbProvider, constr, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", ta as string, attrs);
					}
					groupId = ((RSBItem[])dts)[0].GetAttr("id");

					// insert settings into app conn section table.
					WriteAppRecords(ctx, dbProvider, constr, (string)groupId, other as string, "rec:", (string)ta);
					// Skipped when WriteAppRecords added nothing, since the statement would
					// otherwise end right after the column list.
					if (AppRecords.Length > 0)
						QuadeRix.SqliteOperations.BuildQueryRows(ctx, dbProvider, constr, "INSERT OR REPLACE INTO cdata_properties(group_id, prop_name, prop_value, other) " + AppRecords.ToString(), (string)ta, (RSBItem)null, 2);

					// Set only after every step has run, so EndTransaction receives false whenever
					// an exception was caught.
					success = true;
					ctx.SetOutput("SetSettings", "Settings save success.");
				}
				catch(Exception e)
				{
					Warning(ctx, "Settings save failed. " + e.JoinMessages());
				}
				finally
				{
					this.EndTransaction(ctx, dbProvider, constr, (string)ta, success);
				}
			}

			// Runs on every path, including the validation warning and a failed save.
			ctx.PushItem();
		}

		void WriteAppRecords(RSBContext ctx, string dbProvider, string conn, string groupId, string other, string pre, string ts)
		{
			RSBItem attrs;
			object keys = ctx.GetInputItem().ListAttrs(pre + "*");
			if (keys is string[] && ((string[])keys).Length > 0)
			{
				for (int i=0; i<((string[])keys).Length; i++)
				{
					// Strips the prefix, so the input rec:color gives the setting name color.
					String pname = ((string[])keys)[i].Substring(pre.Length);
					int vln = ctx.GetInputItem().GetAttrCount(((string[])keys)[i]);

					attrs = (RSBItem)ctx.CreateItem();
					attrs.SetAttr("paramname", "group", 0);
					attrs.SetAttr("paramvalue", groupId.ToString().Replace("'", "''"), 0);
					attrs.SetAttr("paramname", "attrs", 1);
					attrs.SetAttr("paramvalue", (((String)pname).ToString().Replace("'", "''")) + "#%", 1);
					// Removes rows whose name is this setting name followed by '#', so numbered
					// values from an earlier multi-value save do not remain beside the new ones.
					QuadeRix.SqliteOperations.BuildQueryRows(ctx, dbProvider, conn, "DELETE FROM cdata_properties WHERE group_id=@group AND prop_name LIKE @attrs", ts, (RSBItem)attrs, 2);
					for(int j=0; j<vln; j++)
					{
						object objValue = ctx.GetInputItem().GetAttr(((string[])keys)[i], j);
						if (AppRecords.Length > 0)
							AppRecords.Append(" UNION ALL");
						// Each value becomes one SELECT of quoted literals, with single quotes
						// doubled. For rec:color with values red and blue under group 5, this
						// yields SELECT '5' AS group_id, 'color#1', 'red', '' UNION ALL SELECT '5'
						// AS group_id, 'color#2', 'blue', ''. A single value keeps the plain name
						// color.
						AppRecords.Append(" SELECT '").Append(groupId.ToString().Replace("'", "''"))
							.Append("' AS group_id, '").Append(
							String.Concat(pname.ToString(), (vln > 1 ? "#" + (j + 1) : "").ToString()).Replace("'", "''"))
							.Append("', '").Append(((String)objValue).ToString().Replace("'", "''"))
							.Append("', '").Append(((String)other).ToString().Replace("'", "''")).Append("'");
					}
				}
			}
		}
	}
}
