/*
 * Deletes an app's stored settings from a database, a file, or both. The section name comes from
 * SettingsName or, failing that, from the file's base name. With a connection string and a
 * section, two parameterized deletes run: first the group's properties, then the group row. A
 * fileDelete call follows when a filename is given. Once past the input check, the success output
 * is set and an item is pushed whether the deletes succeed or throw.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
	/// <summary>
	///  Custom Operation to delete app settings.
	/// </summary>
	class DeleteSettingsOperation : TransferHelper
	{
		public string GetInfo()
		{
			return "<rsb:info desc='Delete settings'>" +
				"<input name='filename' desc='File where the settings are deleted' default=''/>" +
				"<input name='conn' desc='The connection string' />" +
				"<input name='app' desc='The app name of settings.' req='true'/>" +
				"<input name=SettingsName desc='The settings name to store in cache.'/>" +
				"<output name='success' desc='If true is success. Otherwise false.'  />" +
				"</rsb:info>";
		}

		public void Execute ( RSBContext context )
		{
			object filename = context.GetInput ( "filename" );
			object conn = context.GetInput ( "conn" );
			// provider is handed to both database calls together with conn and is not checked
			// here.
			object provider = context.GetInput ( "provider" );
			object app = context.GetInput ( "app" );
			// With neither input set, only a warning is written; success is not set and no item is
			// pushed on this path.
			if ( FileUtils.IsNullOrEmpty ( filename as string ) && FileUtils.IsNullOrEmpty ( conn as string ) )
			{
				SetWarningOutput ( context, "The file name or connection string must be set." );
			}
			else
			{
				try
				{
					//If the section name is passed use that, otherwise take it from the file name.
					object section = null;
					if ( !FileUtils.IsNullOrEmpty ( context.GetInput ( "SettingsName" ) ) )
					{
						//Section name is specified.
						section = context.GetInput ( "SettingsName" );
					}
					else
					{
						if ( !FileUtils.IsNullOrEmpty ( filename as string ) )
						{
							//File name exists.
							section = FileUtils.GetFileName3 ( context, filename as string );
							section = FileUtils.GetFileNameWithoutExtension ( section as string );
						}
					}

					// Without SettingsName or a filename there is no section, so nothing is
					// deleted from the database even when conn is set.
					if ( !FileUtils.IsNullOrEmpty ( conn as string ) && !FileUtils.IsNullOrEmpty ( section as string ) )
					{
						//Delete from DB too.
						object p = context.CreateItem ();
						( p as RSBItem ).SetAttr ( "paramname", "group", 0 );
						( p as RSBItem ).SetAttr ( "paramvalue", (section as string).Replace ( "'", "''" ), 0 );
						( p as RSBItem ).SetAttr ( "paramname", "app", 1 );
						( p as RSBItem ).SetAttr ( "paramvalue", ( app as string ).Replace ( "'", "''" ), 1 );
						// Properties go first because their subquery joins cdata_groups; deleting
						// the group row first would leave the subquery matching nothing and the
						// properties in place.
						String sCommand = "DELETE FROM cdata_properties WHERE group_id IN (SELECT cdata_groups.id AS group_id " +
							"FROM cdata_groups, cdata_apps WHERE cdata_groups.group_name=@group AND cdata_apps.app_name=@app AND cdata_groups.app_id=cdata_apps.id)";
						SqliteOperations.QueryRowsWithParent ( context, provider as string, conn as string, sCommand, "", p as RSBItem );

						//Delete group too.
						sCommand = "DELETE FROM cdata_groups WHERE group_name=@group AND app_id=(SELECT cdata_apps.id FROM cdata_apps WHERE cdata_apps.app_name=@app)";
						SqliteOperations.QueryRowsWithParent ( context, provider as string, conn as string, sCommand, "", p as RSBItem );
					}

					if ( !FileUtils.IsNullOrEmpty ( filename as string ) )
					{
						object p = context.CreateItem ();
						( p as RSBItem ).SetAttr ( "file", (string) filename );
						context.Call ( "fileDelete", p as RSBItem, null, context.CreateItem (), context.CreateItem () );
					}
					context.SetOutput ( "success", "true" );
				}
				catch ( Exception ex )
				{
					context.SetOutput ( "success", "false" );
					throw new RSBException ( "DeleteSettings", FileUtils.ExceptionMessage ( ex ) );
				}
				finally
				{
					// Runs after the catch rethrows as well, so an item is pushed on failure too.
					context.PushItem ();
				}
			}
		}
	}
}
