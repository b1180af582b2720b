/*
 * Builds an AppUser from the request inputs, saves it through AppUser.Update, then echoes the
 * user's fields as one output item. A missing active input defaults to true and missing limits
 * default to -1, the value AppUser treats as not set. The echo sits in a finally block, so the
 * item is pushed even when the update fails, and the RSBException tagged UpdateUser then
 * propagates.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	public class UpdateUser : RSBOperation
	{

		public void Exec(RSBContext ctx)
		{
			AppUser user = new AppUser();
			user.SetUser(ctx.GetInput("user"));
			user.SetAuthToken(ctx.GetInput("authtoken"));
			user.SetActive(FileUtils.ParseBool(ctx.GetInput("active"), true));
			user.SetMethod(this.UserPrivileges(ctx));
			user.SetMaxRequest(FileUtils.ParseIntOrDefault(ctx.GetInput("maxrequest"), -1));
			user.SetMaxConcurrent(FileUtils.ParseIntOrDefault(ctx.GetInput("maxconcurrent"), -1));

			try
			{
				AppUser.Update(ctx, user);
			}
			catch (Exception e)
			{
				object ex = e;
				throw new RSBException("UpdateUser", ProtocolException.GetMessage((Exception)ex));
			}
			finally
			{
				ctx.SetOutput("user", user.GetUser());
				ctx.SetOutput("authtoken", user.GetAuthToken());
				ctx.SetOutput("active", FileUtils.BoolToString(user.IsActive()));
				ctx.SetOutput("method", user.GetMethod());
				ctx.SetOutput("maxrequest", FileUtils.IntToString(user.GetMaxRequest()));
				ctx.SetOutput("maxconcurrent", FileUtils.IntToString(user.GetMaxConcurrent()));

				ctx.PushItem();
			}



		}

		/// <summary>
		/// Collects the privileges inputs into one string, echoing each under the same index as it
		/// goes. A "*" entry stops the loop and replaces everything with "*", so later privileges
		/// are neither added nor echoed. With no privileges the result is empty. The separator
		/// passed to TransferPump.ReplaceText is empty for the first privilege and a comma
		/// afterwards.
		/// </summary>
		private string UserPrivileges(RSBContext ctx)
		{
			object obj1;
			object obj2 = "";
			object result = "";

			for ( int value=0 ; value < ctx.GetInputCount("privileges") ; value++ )
			{
				string privilege = ctx.GetInput("privileges", value);				
				ctx.SetOutput("privileges", privilege, value);
				
				if (TextHelper2.Matches<string, string>( privilege, "*", 519, 560 ))
				{
					result = "*";
					break;
				}

				result = TransferPump.ReplaceText<string, string, string>((string)result, (string)obj2, privilege, 'ŷ', 'ż');				
				obj2 = ",";
			}

			obj1 = result;
			return (string)obj1;
		}

		public string Info()
		{
			return "<rsb:info desc='Updates the users.'><input name='user' description='The user identifier.' required='true'/><input name='authtoken' description='The user authtoken.' required='true'/><input name='privileges#' description='The HTTP method that are allowed for this user.' default='GET'/><input name='active' description='The user active state.' defalut='True'/></rsb:info>";
		}
	}
}
