/*
 * Checks a username and password against the authentication feed and, when the feed allows them,
 * sets the current HTTP request's user to a principal built from those credentials.
 */
using System.Net;
using System.Security.Principal;
using System.Web;

namespace MelmeTro.BeldeVio
{
	public class AuthenticateUser : RSBOperation
	{
		public string Info() {
			return "<rsb:info desc='This authenticates a given user in the request.'>" + 
				"<input name='username' desc='The user name to authenticate.' required='true' />" +
				"<input name='password' desc='The user password to authenticate.' required='true' />" +
				"</rsb:info>";
		
		}

		public void Exec(RSBContext ctx) 
		{
			RSBItem login = ctx.CreateItem();
			login.SetAttr("user", ctx.GetInput("username"));
			login.SetAttr("password", ctx.GetInput("password"));
			// The feed is queried before the blank-input check. A login is rejected when either
			// input is empty, when the feed gives no reply or no items, or when the first item's
			// allow attribute is not "true" (case-insensitive).
			RSBItem[] result = ctx.GetFeed(QuadeRix.RsbConnection2.AuthenticateOperation, login);
			if(ctx.GetInput("username") == "" || ctx.GetInput("password") == "" || result == null || result.Length == 0 || !"true".Equals(result[0].GetAttr("allow"), System.StringComparison.OrdinalIgnoreCase))
			{
				throw new RSBException("rsbAuthenticateUser", "User credentials were not validated.");
			}
			GenericIdentity identity = new HttpListenerBasicIdentity(ctx.GetInput("username"), ctx.GetInput("password"));
			// The principal gets an empty role array.
			HttpContext.Current.User = new GenericPrincipal(identity, new string[] {});

		}
	}
}
