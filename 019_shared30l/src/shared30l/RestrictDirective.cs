using System;
using System.Diagnostics;
using System.Web;
using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l
{
    /// <summary>
	///		This class implementes the restrict. 
	/// </summary>
	internal sealed class RestrictDirective : IProcessor, IDispatcher
	{
		// Constants
		public const int	ModeAny = 0;
		public const int	ModeRestricted = 1;

		// State information
		XPathNode			element;
		/// <summary>
		/// Set by Dispatch when an else statement is found; it runs when authorization fails.
		/// </summary>
		IProcessor			elseHandler;

		// Mode of the template
		public bool			isVisible = true;
		/// <summary>
		/// Switches to restricted in the constructor when the child list is non-null and its nU()
		/// result is positive; in ModeAny, Process does nothing.
		/// </summary>
		public int			RestrictMode = ModeAny;

		// Information about this
		FormatString		roleFormat = null;
		FormatString		userFormat = null;
		FormatString		tokenFormat = null;
		
		/// <summary>
		/// These lists start empty and are replaced on each IsAuthorized call only when the
		/// matching attribute was given, so a list with no attribute stays empty.
		/// </summary>
		StringList			users = new StringList();
		StringList			roles = new StringList();
		StringList			tokens = new StringList();
		/// <summary>
		/// Despite their names, authToken and metricKey hold the error message and error code
		/// returned by the auth handler.
		/// </summary>
		string				authToken = "";
		string				metricKey = "";
		
		public RestrictDirective(XPathNode m)
		{
			element = m;
			elseHandler = null;
			StringList children = element.ToList();
			if ((children != null) && (children.nU() > 0))
			{
				RestrictMode = ModeRestricted;
			}
			// A restrict without content must sit directly under the script block.
			if (RestrictMode == ModeAny)
			{
				TagParserFactory.CreateTag(m.GetParent());
				if (!(m.GetParent().Tag is ScriptBlock))
				{
					throw new RssScriptException("rsb:restrict", "rsb:restrict can only appear at the top of the script.", m);
				}
			}
			AttributeEnumerator s = m.Attributes.nt();
			for (int i = 0; s.nl(); i++)
			{
				PrefixedEntry md = (PrefixedEntry) s.nU();
				string name = md.GetName();
				string val = md.GetValue();
				if (name.ToLower().Equals("user"))
				{
					userFormat = new FormatString(val, element);
				}
				else
					if (name.ToLower().Equals("role"))
				{
					roleFormat = new FormatString(val, element);
				}
				else
					if (name.ToLower().Equals("authtoken"))
				{
					tokenFormat = new FormatString(val, element);
				}
				else
					if (name.ToLower().Equals("visibility"))
				{
					// Any visibility value other than "local", ignoring case, leaves isVisible
					// true.
					isVisible = !val.ToLower().Equals("local");
				}
				else
				{
					throw new RssScriptException("rsb:restrict", "Unknown attribute " + name + ".", m);
				}
			}

		}

		/// <summary>
		/// Runs the children only when IsAuthorized passes; otherwise it runs the stored else
		/// handler, if there is one.
		/// </summary>
		public void Process(QuerySession m)
		{

			if(RestrictMode == ModeRestricted)
			{
				if(IsAuthorized(m))
				{
					StringList s = element.ToList();
					for(AttributeEnumerator iter = s.nt(); iter.nl(); ) {
						XPathNode e = (XPathNode) iter.nU();
						IProcessor ae = (IProcessor) e.Tag;
						if(ae != null)
						{
							ae.Process(m);
						}
					}
				}
				else
				{
					// Else continue from where it ended.
					if(elseHandler != null)
					{
						elseHandler.Process(m);
					}
				}
			}
		}

		/// <summary>
		/// Grants access when the caller's user name appears in the user list, when the request
		/// node has one of the listed roles as an attribute, or when the caller's token appears in
		/// the token list. The user and token checks ignore case. If none of these match, the auth
		/// event handler makes the final decision.
		/// </summary>
		public bool IsAuthorized(QuerySession m)
		{
			string var;
			string	username = null;
			string	token = null;
			string	method;
			bool	stop = false;
			
			// Each attribute is evaluated per session and split on commas, so "alice,bob" gives
			// two candidate users.
			if(userFormat != null)
				users = WebUtils.SplitKeyValues(userFormat.EvaluateAtRuntime(m), ",");
			if(roleFormat != null)
				roles = WebUtils.SplitKeyValues(roleFormat.EvaluateAtRuntime(m), ",");
			if(tokenFormat != null)
				tokens = WebUtils.SplitKeyValues(tokenFormat.EvaluateAtRuntime(m), ",");
			
			IFeedNode node = RequestContextFactory.CreateRequestContext();
			// Authenticate the request with the various attributes.
			if(node != null)
			{
				username = node.GetDescription();
				// The token is read from the request header first, then from the request
				// attribute, and last from the session settings.
				token = node.GetChannel().nc(AuthFields.AuthTokenHeader);
				if(token == null)
				{
					token = node.GetChannel().ns("@" + AuthFields.AuthToken);
				}
			}
			if (token == null)
			{
				token = m.settings.l;
			}
			// Authneticate the request with the various attributes
			if(users != null && username != null)
			{
				// Iterate through the users
				int i = 0;
				for(;i < users.nU();i++)
				{
					string user = (string) users.y(i);
					if(username.Equals(user, StringComparison.OrdinalIgnoreCase))
					{
						stop = true;
						break;
					}
				}
			}
			// The role check needs username to be non-null, and username is set only when the node
			// exists, so node is never null here.
			if(roles != null && !stop && username != null)
			{
				int i = 0;
				for(; i < roles.nU();i++)
				{
					string role = (string) roles.y(i);
					if(node.HasAttribute(role))
					{
						stop = true;
						break;
					}
				}
			}

			if(tokens != null && !stop && token != null)
			{
				int i = 0;
				for(; i < tokens.nU();i++)
				{
					string t = (string) tokens.y(i);
					if(token.Equals(t, StringComparison.OrdinalIgnoreCase))
					{
						stop = true;
						break;
					}
				}
			}

			if (!stop)
			{
				ItemAttributes attr = new ItemAttributes("AUTHEVENT_ITEM");
				attr.SetValue(AuthFields.User, username);
				attr.SetValue(AuthFields.AuthToken, token);
				// Backslashes become slashes before the prefix is stripped, so a script path of
				// "/root/api/x.rsb" with a settings path of "/root/" is reported as "api/x.rsb".
				method = ToForwardSlashes(element.Context.aqv);
				var = ToForwardSlashes(m.settings.O);
				if (method.IndexOf(var) != -1 &&
					var.Length < method.Length)
				{
					method = method.Substring(var.Length); // skip the prefix.
				}
				attr.SetValue(AuthFields.Script, method);
				// Only the first item returned by the auth handler is read; an Allow value of
				// "true", ignoring case, grants access.
				StringList cg = m.responseBuilder.MK("auth", attr);
				if(cg != null && cg.nU() > 0)
				{
					RSBItem res = (RSBItem) cg.N(0);
					string stopProcessing = res.GetAttr(AuthFields.Allow);
					this.authToken = res.GetAttr(AuthFields.ErrorMessage);
					this.metricKey = res.GetAttr(AuthFields.ErrorCode);
					if(stopProcessing != null && stopProcessing.Equals("true", StringComparison.OrdinalIgnoreCase))
					{
						stop = true; // You know the final say.
					}
				}
			}

			return stop;
		}
		/// <summary>
		///		Replaces \ with /
		/// </summary>
		string ToForwardSlashes(string m)
		{
			return m.Replace("\\", "/");
		}

		// Auth token information
		public string GetUserName()
		{
			return this.authToken;
		}

		// Metrickey information
		public string GetRole()
		{
			return this.metricKey;
		}

		/// <summary>
		/// Moving the else statement out of the child list keeps it from running along with the
		/// restricted content.
		/// </summary>
		public void Dispatch(XPathNode m)
		{
			if(m.Tag is ElseStatement)
			{
				element.RemoveChild(m);
				this.elseHandler = ((ElseStatement) m.Tag);
			}
		}

		public string GetProcessName()
		{
			string res = "";

			return res;
		}
	}
}
