/*
 * Reads the stored properties of one app and group into a single item whose attribute names are
 * the property names. GetAppSettings runs the query and returns null when conn or app is blank or
 * no rows match. Exec copies a non-null result into the output item, turns any error into a
 * warning output instead of rethrowing, and pushes the item in its finally block.
 */
using System;
using System.Timers;
using MelmeTro;


namespace MelmeTro.AppOps
{
	public class GetSettings : Base, RSBOperation
	{
		public string Info()
		{
			return @"<rsb:info desc='Gets settings.'><ns prefix='app' name='http://www.ops.example/ns?AppOps/v1/'/><input name='app' desc='The app name of settings.' req='true'/><input name='group' desc='The connection group.' req='true' def='default' /><input name='conn' desc='The connection string' /><output name='*' desc='The setting name and value.'/></rsb:info>";
		}

		public RSBItem GetAppSettings(RSBContext ctx)
		{
			Object conn = ctx.GetInput("conn");

			Object app = ((string)ctx.GetInput("app") ?? "").Trim();

			// The group input is passed to else_Null with "default" as its fallback, the same
			// default that Info declares.
			Object group = ((string)ctx.GetInput("group")).else_Null("default");
			
			Object provider = ctx.GetInput("provider");
			
			Object resitem = null;
			
			
			// With a blank conn or app, only a warning is written and resitem stays null, so Exec
			// adds no settings.
			if (String.IsNullOrWhiteSpace((string) conn) || String.IsNullOrWhiteSpace((String)app))
			{
				Warning(ctx, "The app name and connection string must be set.");
			}
			else
			{
				try
				{
					RSBItem param = ctx.CreateItem();
					
					param.SetAttr("paramname", "group", 0);
					
					param.SetAttr("paramvalue", ((string) group).Replace("'", "''"), 0);
					
					param.SetAttr("paramname", "app", 1);
					
					param.SetAttr("paramvalue", ((string) app).Replace("'", "''"), 1);
					
					Object command = "SELECT cdata_properties.* FROM cdata_properties,cdata_apps,cdata_groups WHERE cdata_groups.group_name=@group AND cdata_apps.app_name=@app AND cdata_groups.app_id=cdata_apps.id AND cdata_properties.group_id=cdata_groups.id";
					
					RSBItem[] items1 = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, (string)provider, (string) conn, (string)command, "", param);
					
					if (items1 != null && items1.Length > 0)
					{
						resitem = ctx.CreateItem();
						
						// For example, rows (color, red) and (size, "") produce an item with
						// color=red only, because rows with a blank prop_value are skipped.
						for (int i = 0; i<items1.Length ;i++ )
						{	
							Object item = items1[i];
							
							if (!String.IsNullOrWhiteSpace(((RSBItem)item).GetAttr("prop_value")))
							{
								((RSBItem)resitem).SetAttr(((RSBItem)item).GetAttr("prop_name"), ((RSBItem)item).GetAttr("prop_value"));
							}
						}
						
					}
					
				}
				catch (System.Exception ex)
				{
					// Query errors are wrapped with the joined messages; Exec catches them and
					// reports them as a warning.
					throw new RSBException("GetSettings", ex.JoinMessages());
				}
			}
			
			return (RSBItem) resitem;
		}

		public void Exec(RSBContext ctx)
		{
			try
			{
				Object res = GetAppSettings(ctx);
				
				if (res != null)
				{
					ctx.GetOutputItem().CopyFrom((RSBItem) res);
				}
			}
			catch (System.Exception ex)
			{
				Warning(ctx, "Get settings failed. " + ex.JoinMessages());
			}
			finally
			{
				ctx.PushItem();
			}
		}
	}
}
