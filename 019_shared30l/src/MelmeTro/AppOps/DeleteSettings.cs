/*
 * Deletes the stored properties and the group row for one app and group name, using the given
 * connection string and provider. Exec reads its inputs and, when conn or app is blank, writes a
 * warning instead of querying. Otherwise it runs two DELETE statements in order, sets success, and
 * pushes the output item whether or not they failed.
 */
using System;
using MelmeTro;

namespace MelmeTro.AppOps
{
	public class DeleteSettings : Base, RSBOperation
	{
		public string Info()
		{
			return @"<rsb:info desc='Delete settings'><ns prefix='app' name='http://www.ops.example/ns?AppOps/v1/'/><input name='app' desc='The app name of settings.' req='true'/><input name='group' desc='The connection name.' req='true' def='default' /><input name='conn' desc='The connection string' /><output name='success' desc='If true is success. Otherwise false.'  /></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			Object conn = ctx.GetInput("conn");

			Object app = ctx.GetInput("app");

			Object group = ((string)ctx.GetInput("group")).else_Null("");

			Object provider = ctx.GetInput("provider");
			
			if (String.IsNullOrWhiteSpace((String)conn) || String.IsNullOrWhiteSpace((String)app))
			{
				Warning(ctx, "The app name and connection string must be set.");
			}
			else
			{
				try
				{
					
					RSBItem param = ctx.CreateItem();
					
					// Index 0 pairs the app name with its value and index 1 pairs the group name
					// with its value, so one parameter item binds @app and @group in both
					// commands.
					param.SetAttr("paramname", "app", 0);
					
					param.SetAttr("paramvalue", ((string) app).Replace("'", "''"), 0);
					
					param.SetAttr("paramname", "group", 1);
					
					param.SetAttr("paramvalue", ((string) group).Replace("'", "''"), 1);
					
					// Properties are deleted first because this subquery finds them through their
					// group rows, which the second statement removes.
					Object command = "DELETE FROM cdata_properties WHERE group_id IN (SELECT cdata_groups.id AS group_id FROM cdata_groups, cdata_apps WHERE cdata_groups.group_name=@group AND cdata_apps.app_name=@app AND cdata_groups.app_id=cdata_apps.id)";
					
					QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, (String)provider, (String)conn, (String)command, "", param);
					
					command = "DELETE FROM cdata_groups WHERE group_name=@group AND app_id=(SELECT cdata_apps.id FROM cdata_apps WHERE cdata_apps.app_name=@app)";
					
					QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, (String)provider, (String)conn, (String)command, "", param);
					
					ctx.SetOutput("success", "true");
				}
				catch (System.Exception ex)
				{
					// On any failure success is set to false and the error is rethrown as an
					// RSBException carrying the joined messages; the finally block still pushes
					// the item before the exception leaves Exec.
					ctx.SetOutput("success", "false");
					
					throw new RSBException("DeleteSettings", ex.JoinMessages());
				}
				finally
				{
					ctx.PushItem();
				}
			}
		}
	}
}
