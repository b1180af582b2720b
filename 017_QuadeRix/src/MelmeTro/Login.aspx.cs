using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using QuadeRix;

namespace MelmeTro
{
	/// <summary>
	/// The sign-in form of login.rst posts here (j_username, j_password, ReturnUrl). The user is
	/// checked by the application's authenticate operation (appAuthenticate: an active user of the
	/// users store, his auth token as password); a good sign-in gets the forms cookie and goes on
	/// to ReturnUrl (a path of this site) or default.rst, a failed one back to login.rst with
	/// action=error. The answer is a 303: Global.Application_EndRequest turns every 302 into 401.
	/// </summary>
	public class Login_aspx : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext ctx)
		{
			string user = ctx.Request.Form["j_username"], password = ctx.Request.Form["j_password"];
			string target = "login.rst?action=error";
			if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
			{
				RSBEngine engine = new RSBEngine();
				RSBItem item = engine.CreateItem();
				item.SetAttr("user", user);
				item.SetAttr("password", password);
				RSBItem[] result = engine.GetContext().GetFeed(RsbConnection2.AuthenticateOperation, item);
				if (result != null && result.Length > 0 && "true".Equals(result[0].GetAttr("allow"), StringComparison.OrdinalIgnoreCase))
				{
					FormsAuthentication.SetAuthCookie(result[0].GetAttr("user"), false);
					string back = HttpUtility.UrlDecode(ctx.Request.Form["ReturnUrl"] ?? "");
					target = back.StartsWith("/") && !back.StartsWith("//") && !back.StartsWith("/\\") ? back : "default.rst";
				}
			}
			See(ctx, target);
		}

		internal static void See(HttpContext ctx, string target)
		{
			ctx.Response.StatusCode = 303;
			ctx.Response.RedirectLocation = target;
		}
	}

	/// <summary>
	/// Sign Out (includes/Default.rst) links here: the forms cookie and the session are dropped,
	/// and the browser goes back to login.rst.
	/// </summary>
	public class Logout_aspx : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext ctx)
		{
			FormsAuthentication.SignOut();
			if (ctx.Session != null) ctx.Session.Abandon();
			Login_aspx.See(ctx, "login.rst");
		}
	}
}
