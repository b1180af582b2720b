/*
 * Exposes parts of the current HTTP request, response and session, a profile script, log messages
 * and the script context as named items. Each is a sealed ItemBase subclass that works through the
 * same four overrides: ResolveAttribute reads one value, UpdateAttribute writes one, FindChildren
 * lists attribute names that match a wildcard pattern, and CopyAttributes makes a fresh instance.
 * An attribute path may carry a prefix before its first colon, which selects a sub-area such as
 * the query string or a response header. The request, response and session stores reach HTTP
 * through a wrapper from ContextFactory.CreateWrapper, and they skip or reject work when it is
 * null. The profile, log and context stores work through the ScriptContext they are given.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Read-only view of the current request, registered under the _request name; transfer is the
	/// only name that UpdateAttribute accepts.
	/// </summary>
	internal sealed class RequestStore : ItemBase
	{
        public const string RequestKey = "_request";
        /// <summary>
        /// Holds the wrapper that every member checks for null before it creates a request object
        /// from it.
        /// </summary>
        private MelmeTro.DatabaseOps.ListTemplate.DirectoryScope scope;

        public RequestStore()
        {
            scope = new MelmeTro.DatabaseOps.ListTemplate.DirectoryScope();
            this.scope.Directory = ContextFactory.CreateWrapper();
            this.ItemName = RequestStore.RequestKey;
        }

        /// <summary>
        /// Ignores name and returns a new store with a freshly created wrapper, so nothing from
        /// this instance is carried over.
        /// </summary>
        public override ChannelInfo CopyAttributes(string name, bool eval)
        {
            System.Object a = new RequestStore();
	        return (RequestStore)a;
        }

        /// <summary>
        /// Splits ixpath at the first colon into a prefix and a name, then picks the request source
        /// by prefix. An unknown prefix, an unknown name under auth or other, or a null wrapper all
        /// yield null.
        /// </summary>
        public override string ResolveAttribute(string ixpath, bool eval)
        {
            string prefix = "";
	        string name = ixpath;
	        object am = null;

	        // For 'qstring:id' the colon is at index 7, so prefix is 'qstring' after NormalizeText
	        // and name is 'id'; with no colon the prefix stays empty and name is the whole path.
	        int ay = SocketSupport.IndexOfChar<string>(ixpath, ':', 504, 446);
	        if (ay != -1)
	        {
		        prefix = RsbUtilities.NormalizeText(TextCodec.Substring(ixpath, 0, ay));
		        name = TextCodec.TailOfString(ixpath, ay + 1);
	        }

	        if (this.scope.Directory != null)
	        {
		        var request = this.scope.Directory.CreateRequest();

		        if (TextHelper2.Matches<string, string>(prefix, "", 56, 15))
		        {
			        // The body check tests the whole ixpath rather than name, so the unprefixed
			        // path 'body' reads the body text.
			        if (RsbUtilities.EqualsIgnoreCase(ixpath, "body"))
			        {
				        try
				        {
					        return request.ReadBodyText();
                        }
                        catch (System.IO.IOException ex)
				        {
					        // An I/O failure while reading the body is rethrown as an RSBException
					        // tagged _request.body, with the exception's message joined to the
					        // text.
					        throw new MelmeTro.RSBException("_request.body", PathAndCryptoSupport.JoinPaths<string, string>("Could not read request body.", ProtocolException.GetMessage(ex), 927, 952));
				        }
			        }
			        // With no prefix, every other name goes to the request's general item lookup.
			        am = request.GetItem(name);
		        }
		        else if (TextHelper2.Matches<string, string>(prefix, "qstring", 443, 396) ||
                    TextHelper2.Matches<string, string>(prefix, "querystring", 736, 727))
		        {
			        am = request.GetQueryValue(name);
		        }
		        else if (TextHelper2.Matches<string, string>(prefix, "form", 45, 26))
		        {
			        am = request.GetFormField(name);
		        }
		        else if (TextHelper2.Matches<string, string>(prefix, "server", 720, 743))
		        {
			        am = request.GetHeaderValue2(name);
		        }
		        else if (TextHelper2.Matches<string, string>(prefix, "auth", 914, 933))
		        {
			        if (RsbUtilities.EqualsIgnoreCase(name, "isauthenticated"))
			        {
				        HttpContext httpContext = HttpContext.Current;
				        bool isAuthenticated = httpContext != null && httpContext.Request.IsAuthenticated;
				        // The flag is false when there is no current HttpContext; ToStringOf turns
				        // it into the string that is returned.
				        am = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", isAuthenticated, 599, 602);
			        }
		        }
		        else if (TextHelper2.Matches<string, string>(prefix, "other", 583, 624))
		        {
			        if (RsbUtilities.EqualsIgnoreCase(name, "applicationpath"))
			        {
				        // Concatenating with an empty string turns a null raw URL into an empty
				        // string instead of null.
				        am = "" + request.GetRawUrl();
			        }
		        }
	        }
	        // The as cast gives null for any value that is not already a string.
	        return am as string;
        }

        /// <summary>Gets a collection of strings representing the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <returns>A collection of strings.</returns>
        public override UntypedList FindChildren(string ixpath, bool eval)
        {

            // Candidate names come from the request's server variable names, query keys and form
            // keys, each joined to the label literal in its loop, plus the fixed name body. A name
            // is kept only if it matches ixpath as a wildcard pattern, and a null ixpath means
            // '*'. Nothing is listed when the wrapper is null.
            if (ixpath == null)
            {
                ixpath = "*";
            }
            var aR = new UntypedList();

            string am = "";
            // body is matched without any label, which lines up with the unprefixed body read in
            // ResolveAttribute.
            string[] param = {"body"};
            if (this.scope.Directory != null)
            {
                // A new request object is created for each of the three key loops.
                foreach (string key in this.scope.Directory.CreateRequest().GetServerVariableNames())
                {
                        am = PathAndCryptoSupport.JoinPaths<string, string>("qstring:", key, 743, 704);
                        if (WildcardMatcher2.MatchPattern(am, ixpath))
                            SessionHandler.CollectState<ArrayList, object>(aR, am, 982, 947);
                }

                foreach (string key in this.scope.Directory.CreateRequest().GetQueryKeys())
                {
                        am = PathAndCryptoSupport.JoinPaths<string, string>("form:", key, 521, 558);
                        if (WildcardMatcher2.MatchPattern(am, ixpath))
                            SessionHandler.CollectState<ArrayList, object>(aR, am, 862, 827);
                }

                foreach (string key in this.scope.Directory.CreateRequest().GetFormKeys())
                {
                        am = PathAndCryptoSupport.JoinPaths<string, string>("server:", key, 1007, 968);
                        if (WildcardMatcher2.MatchPattern(am, ixpath))
                            SessionHandler.CollectState<ArrayList, object>(aR, am, 530, 631);
                }

                foreach (string key in param)
                {
                        if (WildcardMatcher2.MatchPattern(key, ixpath))
                            SessionHandler.CollectState<ArrayList, object>(aR, key, 878, 779);
                }
            }

            return aR;
        }

        /// <summary>Sets the string in the item.</summary>
        /// <param name="ix">The string representation of the XPath item addressed by the object.</param>
        /// <param name="s">The string value.</param>
        public override void UpdateAttribute(string ix, string s)
        {
	        // Only the part after the first colon is looked at, so any prefix is ignored. transfer
	        // hands s to TransferTo, a null wrapper makes it do nothing, and every other name
	        // throws.
	        string n = ix;
	        int i = SocketSupport.IndexOfChar<string>(ix, ':', 1013, 947);
	        if (i != -1)
	        {
		        n = TextCodec.TailOfString(ix, i + 1);
	        }

	        if (TextHelper2.Matches<string, string>(n, "transfer", 164, 147))
	        {
		        if (this.scope.Directory != null)
		        {
			        this.scope.Directory.CreateRequest().TransferTo(s);
                }
	        }
	        else
	        {
		        throw new MelmeTro.RSBException("rsb:item", "You cannot set this attribute of the http request.");
	        }
        }
    }

    /// <summary>
    /// Writable view of the current response, registered under _response.
    /// </summary>
    internal sealed class ResponseStore : ItemBase
    {
        public const string ResponseKey = "_response";

        public string KeyFilter;

        private MelmeTro.DatabaseOps.ListTemplate.DirectoryScope scope;

        /// <summary>
        /// The context is kept so that writefile can resolve its path and clones can be built with
        /// the same context.
        /// </summary>
        public ResponseStore(ScriptContext context)
        {
            this.scope = new MelmeTro.DatabaseOps.ListTemplate.DirectoryScope();
            this.KeyFilter = "*";
            this.Connection = context;
            this.scope.Directory = ContextFactory.CreateWrapper();
            this.ItemName = ResponseStore.ResponseKey;
        }

        public override ChannelInfo CopyAttributes(string name, bool eval)
        {
            ResponseStore a = new ResponseStore(this.Connection);

            a.KeyFilter = name;

            return a;
        }

        /// <summary>
        /// Only redirect and buffer can be read. The prefix before any colon is dropped, and every
        /// other name, or a null wrapper, yields null.
        /// </summary>
        public override string ResolveAttribute(string ixpath, bool eval)
        {
	        string name = ixpath;
	        object value = null;

	        int ay = SocketSupport.IndexOfChar<string>(ixpath, ':', 226, 164);
	        if (ay != -1)
	        {
		        name = TextCodec.TailOfString(ixpath, ay + 1);
	        }

	        if (TextHelper2.Matches<string, string>(name, "redirect", 3, 52))
	        {
		        if (this.scope.Directory != null)
		        {
			        value = this.scope.Directory.CreateResponse().GetRedirectLocation();
		        }
	        }
	        else if (TextHelper2.Matches<string, string>(name, "buffer", 910, 953))
	        {
		        if (this.scope.Directory != null)
		        {
			        // The empty-string concatenation renders the buffering setting as text.
			        value = "" + this.scope.Directory.CreateResponse().GetBuffering();
		        }
	        }

            return (string)value;
        }

        /// <summary>
        /// Returns the same four names for any ixpath.
        /// </summary>
        public override UntypedList FindChildren(string ixpath, bool eval)
        {
            if (ixpath == null)
	        {
		        ixpath = "*";
	        }

	        var aR = new UntypedList();

	        string[] am =
	        {
		        "writefile",
		        "header",
		        "redirect",
		        "statuscode"
	        };

	        for (int i = 0; i < am.Length; i++)
	        {
		        SessionHandler.CollectState<ArrayList, object>(aR, am[i], 335, 298);
	        }

	        return aR;
        }

        /// <summary>
        /// The prefix is used only to select header writes. The name after the colon is then
        /// matched against the response attributes, and a name that matches none of them is ignored
        /// without error.
        /// </summary>
        public override void UpdateAttribute(string ix, string s)
        {
            string prefix = "";
	        string n = ix;
	        int i = SocketSupport.IndexOfChar<string>(ix, ':', 671, 729);
	        if (i != -1)
	        {
		        prefix = TransferEventsBase.EncodeValue<string>(TextCodec.Substring(ix, 0, i), 'Ɖ', 402);
		        n = TextCodec.TailOfString(ix, i + 1);
	        }

	        // A header write does not return, so the same name is also checked against the
	        // attribute names below; 'header:statuscode' both sets a header and sets the status
	        // code.
	        if (TextHelper2.Matches<string, string>(prefix, "header", 544, 535))
	        {
                if (this.scope.Directory != null)
                {
                    this.scope.Directory.CreateResponse().SetHeader(n, s);
                }
            }

            if (TextHelper2.Matches<string, string>(n, "statuscode", 109, 90))
            {
                if (this.scope.Directory != null)
                {
                    // s is parsed as a long and narrowed to int for the status code.
                    this.scope.Directory.CreateResponse().SetStatusCode2((int)MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong<string>(s, 'å', 205));
                }
            }
            else if (TextHelper2.Matches<string, string>(n, "statusdescription", 467, 484))
            {
                if (this.scope.Directory != null)
                {
                    this.scope.Directory.CreateResponse().SetStatusDescription(s);
                }
            }
            else if (TextHelper2.Matches<string, string>(n, "redirect", 484, 467))
            {
                if (this.scope.Directory != null)
                {
                    try
                    {
                        this.scope.Directory.CreateResponse().Redirect(s);
                    }
                    catch (System.IO.IOException xm)
                    {
                        // An I/O failure during the redirect is rethrown as an RSBException tagged
                        // _response.redirect, carrying the original message.
                        throw new MelmeTro.RSBException("_response.redirect", PathAndCryptoSupport.JoinPaths<string, string>("Could not redirect.", ProtocolException.GetMessage(xm), 364, 331));
                    }
                }
            }
            else if (TextHelper2.Matches<string, string>(n, "writefile", 231, 208))
            {
                if (this.scope.Directory != null)
                {
                    // The file path is resolved against the script context first; because the
                    // result is cast with as, a non-string result passes null to WriteFile.
                    var xg = RsbUtilities.ResolveFullPath(this.Connection, s);
                    try
                    {
                        this.scope.Directory.CreateResponse().WriteFile(xg as string);
                    }
                    catch (System.IO.IOException xm)
                    {
                        // I/O failures while writing the file are rethrown as an RSBException
                        // tagged _response.writefile.
                        throw new MelmeTro.RSBException("_response.writefile", PathAndCryptoSupport.JoinPaths<string, string>("Could not write the file to response.", ProtocolException.GetMessage(xm), 464, 503));
                    }
                }
            }
            else if (n.Equals("buffer"))
            {
                if (this.scope.Directory != null)
                {
                    // s is converted to a bool by DortaRo.GetAsBool before buffering is set.
                    this.scope.Directory.CreateResponse().SetBuffering(MelmeTro.DortaRo.GetAsBool(s));
                }
            }
        }
    }

    /// <summary>
    /// Reads and writes values in the current HTTP session under _session. Reads and writes throw
    /// when there is no wrapper or no session, while listing returns an empty list in that case.
    /// </summary>
    internal sealed class SessionStore : ItemBase
    {
        /// <summary>Item name representing a full session object.</summary>
        public const string SessionKey = "_session";

        public string KeyFilter;

        private MelmeTro.DatabaseOps.ListTemplate.DirectoryScope scope;

        /// <summary>Constructor.</summary>
        public SessionStore()
        {
            this.scope = new MelmeTro.DatabaseOps.ListTemplate.DirectoryScope();
            this.KeyFilter = "*";
            this.scope.Directory = ContextFactory.CreateWrapper();
            this.ItemName = SessionStore.SessionKey;
        }

        /// <summary>Clones the item.</summary>
        /// <param name="s">The new item name.</param>
        /// <returns>A new item with the new name.</returns>
        public override ChannelInfo CopyAttributes(string s, bool eval)
        {
            SessionStore clone = new SessionStore();
	        // The clone is a new store with its own wrapper; only the key filter is taken from s.
	        clone.KeyFilter = s;
	        return clone;
        }

        /// <summary>Gets a string representing the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <returns>A string.</returns>
        public override string ResolveAttribute(string ixpath, bool eval)
        {
            object gP = null;

	        // CreateSession is called again for the lookup after the null check. The key passes
	        // through EncodeValue first, and a non-string session value comes back as null.
	        if (this.scope.Directory != null && this.scope.Directory.CreateSession() != null)
	        {
		        gP = this.scope.Directory.CreateSession().GetValue(TransferEventsBase.EncodeValue<string>(ixpath, 'Ø', 195));
	        }
	        else
	        {
		        throw new MelmeTro.RSBException("rsb:session", "An http session is not associated with the current request.");
	        }

	        return gP as string;
        }

        /// <summary>Gets a collection of strings representing the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <returns>A collection of strings.</returns>
        public override UntypedList FindChildren(string ixpath, bool eval)
        {
            if (ixpath == null)
	        {
		        ixpath = "*";
	        }

	        UntypedList xD = new UntypedList();

	        if (this.scope.Directory != null && this.scope.Directory.CreateSession() != null)
	        {
		        // The GetValues result is cast to a string array. Each key must match both ixpath
		        // and the KeyFilter set at cloning, which is '*' on a directly constructed store.
		        string[] gr = (string[])this.scope.Directory.CreateSession().GetValues();

		        for (int i = 0; i < gr.Length; i++)
		        {
			        if (WildcardMatcher2.MatchPattern(gr[i], ixpath) &&
                        WildcardMatcher2.MatchPattern(gr[i], this.KeyFilter))
			        {
				        SessionHandler.CollectState<ArrayList, object>(xD, gr[i], 734, 699);
			        }
		        }
	        }

	        return xD;
        }

        /// <summary>Sets the string in the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <param name="s">The session string value.</param>
        public override void UpdateAttribute(string ixpath, string s)
        {
            if (this.scope.Directory != null && this.scope.Directory.CreateSession() != null)
	        {
		        // The key goes through EncodeValue before it is stored, in the same way as the
		        // lookup in ResolveAttribute.
		        this.scope.Directory.CreateSession().SetValue(TransferEventsBase.EncodeValue<string>(ixpath, 'Ȓ', 521), s);
	        }
	        else
	        {
		        throw new MelmeTro.RSBException("rsb:session", "An http session is not associated with the current request.");
	        }
        }
    }

    /// <summary>
    /// Keeps profile values through the rsbProfile script rather than directly. Each read runs the
    /// script with action get and passes this store as the reporter. AddItem copies the reported
    /// profile:* attributes into Attributes, which ResolveAttribute and FindChildren then read.
    /// </summary>
    internal sealed class ProfileStore : ItemBase, IItemReporter
    {
        private const string ProfileScript = "rsbProfile";

        public string KeyFilter;

        private ConnectionHost2.ItemSettings settings;

        /// <summary>Constructor.</summary>
        public ProfileStore(ScriptContext context)
        {
            this.KeyFilter = "*";
            this.Operation = null;
            this.Attributes = new ObjectTable();
            // settings.R holds the context that creates the blank items and runs the script for
            // every call.
            this.settings.R = context;
            this.ItemName = ProfileStore.ProfileAlias;
        }

        /// <summary>Clones the item.</summary>
        /// <param name="s">The new item name.</param>
        /// <returns>A new item with the new name.</returns>
        public override ChannelInfo CopyAttributes(string s, bool eval)
        {
            ProfileStore p = new ProfileStore(this.settings.R);
	        p.KeyFilter = s;

	        return p;
        }

        /// <summary>Gets a string representing the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <returns>A string.</returns>
        public override string ResolveAttribute(string ixpath, bool eval)
        {
            // Every read runs the script again, so the value comes from the latest report. ixpath
            // is looked up without the profile: prefix, matching the keys that AddItem stores.
            System.Object exec_action = this.settings.R.CreateBlankItem();
	        ((ChannelInfo)exec_action).WriteAttr("action", "get");

	        System.Object args = this.settings.R.CreateBlankItem();
	        System.Object e = this.settings.R.CreateBlankItem();

	        this.settings.R.Execute(ProfileScript, (ChannelInfo)exec_action, (IItemReporter)this, (ChannelInfo)args, (ChannelInfo)e);
	        // Gives null when the latest report did not contain the key.
	        return (string)this.Attributes.Get(ixpath);
        }

        /// <summary>Sets the string in the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <param name="s">The string value.</param>
        public override void UpdateAttribute(string ixpath, string s)
        {
            System.Object exec_action = this.settings.R.CreateBlankItem();

	        // A null value asks the script to delete the key, sending it with an empty value;
	        // otherwise an update carries s. For example, ixpath 'color' with s 'blue' sends
	        // action update and profile:color = blue.
	        if (s == null)
	        {
		        ((ChannelInfo)exec_action).WriteAttr("action", "delete");
		        ((ChannelInfo)exec_action).WriteAttr(PathAndCryptoSupport.JoinPaths<string, string>("profile:", ixpath, 812, 779), "");
	        }
	        else
	        {
		        ((ChannelInfo)exec_action).WriteAttr("action", "update");
		        ((ChannelInfo)exec_action).WriteAttr(PathAndCryptoSupport.JoinPaths<string, string>("profile:", ixpath, 801, 774), s);
	        }

	        System.Object args = this.settings.R.CreateBlankItem();
	        System.Object e = this.settings.R.CreateBlankItem();

	        this.settings.R.Execute(ProfileScript, (ChannelInfo)exec_action, (IItemReporter)this, (ChannelInfo)args, (ChannelInfo)e);
        }

        /// <summary>Gets a collection of strings representing the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <returns>A collection of strings.</returns>
        public override UntypedList FindChildren(string ixpath, bool eval)
        {
            UntypedList xD = new UntypedList();

	        if (ixpath == null)
	        {
		        ixpath = "*";
	        }

	        // A KeyFilter other than '*' replaces ixpath, so a clone lists only keys that match
	        // its own filter.
	        if (!TextHelper2.Matches<string, string>(this.KeyFilter, "*", 603, 620))
	        {
		        ixpath = this.KeyFilter;
	        }

	        // Any exception from the script is caught and ignored, and the keys already held in
	        // Attributes, which may come from an earlier report, are listed instead.
	        try
	        {
		        System.Object exec_action = this.settings.R.CreateBlankItem();
		        ((ChannelInfo)exec_action).WriteAttr("action", "get");

		        System.Object args = this.settings.R.CreateBlankItem();
		        System.Object e = this.settings.R.CreateBlankItem();

		        this.settings.R.Execute(ProfileScript, (ChannelInfo)exec_action, (IItemReporter)this, (ChannelInfo)args, (ChannelInfo)e);
	        }
	        catch (System.Exception)
	        {
	        }

	        ListCursor keys = (ListCursor)this.Attributes.KeyList();
	        while (keys.HasNext())
	        {
		        string z = (string)keys.Next();

		        if (WildcardMatcher2.MatchPattern(z, ixpath) && WildcardMatcher2.MatchPattern(z, this.KeyFilter))
		        {
			        SessionHandler.CollectState<ArrayList, object>(xD, z, 919, 1010);
		        }
	        }

	        // Matching keys are sorted before they are returned.
	        BlockWriter.SortList<ArrayList>(xD, 827, 783);
	        return xD;
        }

        /// <summary>Handler for the message result.</summary>
		public void AddItem(ScriptContext b, ChannelInfo d)
		{
			// Replaces the whole Attributes table with the reported profile:* attributes, so keys
			// missing from the latest report disappear.
			UntypedList rp = (UntypedList)d.FindChildList("profile:*");
			TripleDesHelper.ClearTable<Hashtable>(this.Attributes, 697, 'ʘ');

			for (int i = 0; i < rp.CountItems(); i++)
			{
				string j = (string)rp.GetAt(i);
				string cg = d.GetAttributeValue(j);
				// Removes the profile: prefix by its length, so 'profile:color' becomes 'color'.
				j = TextCodec.TailOfString(j, EncodeStream.GetStringLength<string>("profile:", 191, 136));
				this.Attributes.Set(j, cg);
			}
		}

        /// <summary>Section name literal.</summary>
        public static string ProfileAlias = "_profile";
    }

    /// <summary>
    /// Keeps the last info, error and warning message, and forwards each new one to a Logger taken
    /// from the context's request.
    /// </summary>
    internal sealed class LogStore : ItemBase
    {
        internal Logger Logger = null;
        internal ScriptContext Context = null;

        internal string InfoMessage = "";
        internal string ErrorMessage = "";
        internal string WarningMessage = "";

        public LogStore(ScriptContext d)
        {
            this.ItemName = LogKey;
            Context = d;
        }

        public override ChannelInfo CopyAttributes(string d, bool f)
        {
            // Returns this same instance, so every clone shares the stored messages and the
            // logger.
            return this;
        }

        public override string ResolveAttribute(string d, bool f)
        {
            // Each check passes d through EncodeValue before comparing it, and unknown names
            // return null.
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(d, 'ƚ', 385), "info", 441, 398))
            {
                return InfoMessage;
            }

            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(d, 'Ȋ', 529), "error", 121, 78))
            {
                return ErrorMessage;
            }
            if (TransferEventsBase.EncodeValue<string>(d, 'ő', 330).Equals("warning"))
            {
                return WarningMessage;
            }

            return null;
        }


        /// <summary>Set a value representing the item.</summary>
        /// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
        /// <param name="e">The new value.</param>
        public override void UpdateAttribute(string ixpath, string e)
        {
            // The logger is fetched lazily from Context.request on the first write. If it is still
            // null, the write is dropped and the message is not stored either.
            if (Logger == null)
                Logger = Context.request;
            if (Logger != null)
            {
                // Each branch stores the message, sends it with the context format name and its
                // level, and returns, so one write reaches at most one level.
                if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(ixpath, '̖', 781), "info", 435, 388))
                {
                    InfoMessage = e;
                    Logger.Send(Context.Format.Name, "info", e);
		            return;
                }

                if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(ixpath, 'ȉ', 530), "error", 106, 93))
                {
                    ErrorMessage = e;
                    Logger.Send(Context.Format.Name, "error", e);
                    return;
                }
                if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(ixpath, 'ƴ', 431), "warning", 53, 2))
                {
                    WarningMessage = e;
		            Logger.Send(Context.Format.Name, "warning", e);
                    return;
                }
            }
        }

        public override UntypedList FindChildren(string ixpath, bool eval)
        {
            // Lists the three level names for any ixpath.
            var d = new UntypedList();
	        SessionHandler.CollectState<ArrayList, object>(d, "error", 694, 723);
	        SessionHandler.CollectState<ArrayList, object>(d, "info", 860, 825);
	        SessionHandler.CollectState<ArrayList, object>(d, "warning", 691, 726);
	        return d;
        }

        /// <summary>Item name literal.</summary>
        public static string LogKey = "_log";
    }

    /// <summary>
    /// Exposes the script context's items under _context. Reading an item name flattens that item's
    /// attributes into one string, listing returns the names of the context's objects, and only
    /// settings:outputformat can be written.
    /// </summary>
    internal sealed class ContextStore : ItemBase
    {
        public const string ContextKey = "_context";
        public string KeyFilter = "*";
        private ScriptContext context = null;

        public ContextStore(ScriptContext b)
        {
            context = b;
            this.ItemName = ContextStore.ContextKey;
        }

        public override ChannelInfo CopyAttributes(string b, bool d)
        {
            var x = new ContextStore(context);
            x.KeyFilter = b;
	        return x;
        }

        public override string ResolveAttribute(string ixpath, bool eval)
        {
            // Asking for _context itself returns the literal CONTEXT.
            if (TextHelper2.Matches<string, string>(ixpath, ContextKey, 465, 486))
	        {
		        return "CONTEXT";
	        }
	        string xD = "";

	        // Attribute names are sorted and joined with commas. A single-valued attribute becomes
	        // name=value, and a multi-valued one becomes name#1=...,name#2=..., so a with x and b
	        // with p and q gives a=x,b#1=p,b#2=q. An item that is not found yields an empty
	        // string.
	        ChannelInfo aR = (ChannelInfo)context.FindItem(ixpath);
	        if (aR != null)
	        {
		        UntypedList li = (UntypedList)aR.FindChildList("*");
		        BlockWriter.SortList<ArrayList>(li, 759, 707);

		        for (int n = 0; n < li.CountItems(); n++)
		        {
			        if (n != 0)
			        {
				        xD = PathAndCryptoSupport.JoinPaths<string, string>(xD, ",", 593, 630);
			        }

			        string j = (string)li.PeekAt(n);
			        int count = aR.GetAttributeCount(j);
			        // A count of zero also takes this branch and reads the single value; a null
			        // value is written as empty.
			        if (count <= 1)
			        {
				        string ix = aR.GetAttributeValue(j);
				        if (ix == null)
				        {
					        ix = "";
				        }

				        xD = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(xD, j, "=", ix, 'Þ', 250);
			        }
			        else
			        {
				        // Value positions run from 1 up to count inclusive.
				        for (int cn = 1; cn <= count; cn++)
				        {
					        if (cn != 1)
					        {
						        xD = PathAndCryptoSupport.JoinPaths<string, string>(xD, ",", 623, 584);
					        }

					        string ix = aR.GetValueAt(j, cn);
					        if (ix == null)
					        {
						        ix = "";
					        }

					        Object[] gr = {xD, j, "#", cn, "=", ix};

					        xD = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(gr, 49, 'r');
				        }
			        }
		        }
	        }

	        return xD;
        }

        public override void UpdateAttribute(string ixpath, string s)
        {
            // settings: must appear in ixpath, or the write throws. The setting name is then the
            // tail after the length of settings:, passed through EncodeValue. Only outputformat is
            // accepted, and any other setting throws with the full path in its message.
            int f = ConnectionHandlerBase2.FindTextIndex<string, string>(ixpath, "settings:", 1009, 921);
            if (f == -1)
            {
                throw new MelmeTro.RSBException("rsb:context", "You can only change the settings using the context object.");
            }
            string setting = TextCodec.TailOfString(ixpath, EncodeStream.GetStringLength<string>("settings:", 541, 554));
            setting = TransferEventsBase.EncodeValue<string>(setting, 'Ƥ', 447);
            if (TextHelper2.Matches<string, string>(setting, "outputformat", 79, 120))
            {
                // s is stored on context.Format.p as given.
                context.Format.p = s;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:context", "Invalid setting " + ixpath);
            }
        }

        public override UntypedList FindChildren(string ixpath, bool eval)
        {
            if (ixpath == null)
	        {
		        ixpath = "*";
	        }

	        var ix = new UntypedList();

	        // Names come from the key list of the context's object table. They are filtered by
	        // both ixpath and KeyFilter, then sorted.
	        ListCursor NW = (ListCursor)context.GetObjects().KeyList();
	        while (NW.HasNext())
	        {
		        string j = (string)NW.Next();
		        if (WildcardMatcher2.MatchPattern(j, ixpath) &&
                    WildcardMatcher2.MatchPattern(j, KeyFilter))
		        {
			        SessionHandler.CollectState<ArrayList, object>(ix, j, 294, 323);
		        }
	        }

	        BlockWriter.SortList<ArrayList>(ix, 191, 139);
	        return ix;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ContextBinding
        {
            internal IItemReporter Provider;
            internal ItemWrapper Source;
        }
	}
}
