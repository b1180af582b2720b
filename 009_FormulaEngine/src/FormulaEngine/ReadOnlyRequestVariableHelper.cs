/*
 * Exposes request, response, session, profile, log, context and script-path information to scripts
 * as attribute items, each a RestrictedItem subclass with a fixed label. GetAttr and SetAttr split
 * names of the form 'prefix:name' at the first colon and lowercase the prefix. CreateFiltered
 * returns a new instance carrying a wildcard Filter, which ListAttributeNames applies on top of
 * the caller's pattern. The request, response and session classes take an HttpContextInfo from
 * AppInfo.fU when they are constructed. The profile class instead runs the rsbProfile feed with
 * itself as host and reads the values that SaveProfiles caches.
 */
namespace FormulaEngine {
    using System;
    using System.IO;

    using MelmeTro;

    /// <summary>
    /// View of the current HTTP request under the label '_request'; of all names, only 'transfer'
    /// can be assigned.
    /// </summary>
    internal sealed class RequestVariables : RestrictedItem {
        public static string Name = "_request";

        /// <summary>
        /// Wildcard that ListAttributeNames applies together with the caller's pattern; '*' admits
        /// every name.
        /// </summary>
        public string Filter = "*";
        private HttpContextInfo httpContext = null;

        public RequestVariables() {
            // When this is null, reads return null, lists come back empty and the 'transfer'
            // assignment is dropped.
            httpContext = AppInfo.fU();
            base.ItemLabel = RequestVariables.Name;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            // The copy looks up its own HTTP context through its constructor and differs from this
            // instance only in Filter.
            RequestVariables variables = new RequestVariables();

            variables.Filter = filter;

            return variables;
        }

        public override string GetAttr(string name, bool caseSensitive) {
            string prefix = "";
            string varName = name;
            string result = null;

            // Only the first colon splits the name: 'server:A:B' gives the prefix 'server' and the
            // name 'A:B'.
            int index = name.IndexOf(":");

            if (index != -1) {
                prefix = TextHelper.Slice(name, 0, index).ToLower();
                varName = TextHelper.Tail(name, index + ":".Length);
            }

            if (httpContext != null) {
                HttpRequestReader request = httpContext.M();

                if (prefix.Equals("")) {
                    // The whole name is compared here, not varName, so only a bare 'body' reads
                    // the request body; ':body' also has an empty prefix but falls through to the
                    // general lookup below.
                    if (name.ToLower().Equals("body")) {

                        try {
                           string body = request.V();
                           return body;
                        } catch (IOException ioe) {
                            // An IOException while reading the body becomes an RSBException tagged
                            // '_request.body', with the original message appended.
                            throw new RSBException("_request.body", "Could not read request body." + CodedException.GetExceptionMessage(ioe));
                        }
                    }

                    // Unprefixed names are resolved by request.I.
                    result = request.I(varName);
                }
                else if (prefix.Equals("qstring") || prefix.Equals("querystring")) {
                    // 'qstring' and 'querystring' select the same lookup.
                    result = request.e(varName);
                } else if (prefix.Equals("form")) {
                    result = request.g(varName);
                } else if (prefix.Equals("server")) {
                    result = request.w(varName);
                } else if (prefix.Equals("auth")) {
                    if (varName.ToLower().Equals("isauthenticated")) {
                        // The value is turned into text by concatenation; any other name under
                        // 'auth:' leaves the result null.
                        result = request.U() + "";                        
                    }
                } else if (prefix.Equals("other")) {
                    if (varName.ToLower().Equals("applicationpath")) {
                        // A null application path is reported as an empty string; other names
                        // under 'other:' give null.
                        result = (request.M() != null ? request.M() : "");
                    }
                }
            }
            
            // Null covers an unknown prefix, an unsupported name under 'auth:' or 'other:', and a
            // missing HTTP context.
            return result;
        }

        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            // A null pattern matches every name.
            if (pattern == null) {
                pattern = "*";
            }

            ObjectList3 sList = new ObjectList3();
            string s = "";

            // 'body' is listed without a prefix and is tested only against Filter, not against
            // pattern.
            string[] stringArray = new string[] { "body" };

            // add all query-string parameters
            if (httpContext != null) {
                // r, x and t supply the names for the 'qstring:', 'form:' and 'server:' groups.
                // The prefix is added before matching, so a pattern such as 'form:*' selects a
                // single group.
                string[] requestVarArray = httpContext.M().r();

                for (int i = 0; i < requestVarArray.Length; i++) {
                    s = "qstring:" + requestVarArray[i];
                    if (WildcardMatcher2.IsMatch(s, pattern) && WildcardMatcher2.IsMatch(s, this.Filter)) {
                        sList.Add(s);
                    }
                }

                requestVarArray = httpContext.M().x();

                for (int i = 0; i < requestVarArray.Length; i++) {
                    s = "form:" + requestVarArray[i];
                    if (WildcardMatcher2.IsMatch(s, pattern) && WildcardMatcher2.IsMatch(s, this.Filter)) {
                        sList.Add(s);
                    }
                }

                requestVarArray = httpContext.M().t();

                for (int i = 0; i < requestVarArray.Length; i++) {
                    s = "server:" + requestVarArray[i];
                    if (WildcardMatcher2.IsMatch(s, pattern) && WildcardMatcher2.IsMatch(s, this.Filter)) {
                        sList.Add(s);
                    }
                }

                for (int i = 0; i < stringArray.Length; i++) {
                    string varName = stringArray[i];
                    if (WildcardMatcher2.IsMatch(varName, this.Filter)) {
                        sList.Add(varName);
                    }
                }
            }

            // The list is in group order (qstring, form, server, then body) and is not sorted.
            return sList;
        }
        public override void SetAttr(string name, string value) {
            string prefix = "";
            string varName = name;

            int index = name.IndexOf(":");

            if (index != -1) {
                prefix = TextHelper.Slice(name, 0, index).ToLower();
                varName = TextHelper.Tail(name, index + ":".Length);
            }
            
            // Only varName is tested, so 'transfer' is accepted with any prefix or none; every
            // other name throws.
            if (varName.Equals("transfer")) {
                if (httpContext != null) {
                    httpContext.M().t(value);
                }
            } else {
                throw new RSBException("rsb:item", "You cannot set this attribute of the http request.");
            }
        }
    }

    /// <summary>
    /// View of the HTTP response under '_response'. Several names can be set, but only 'redirect'
    /// and 'buffer' can be read.
    /// </summary>
    internal sealed class ResponseVariables : RestrictedItem {
        public static string Name = "_response";

        public string Filter = "*";
        private FeedContext context = null;
        private HttpContextInfo httpContext = null;

        /// <summary>
        /// The feed context is kept so that 'writefile' paths can be resolved against it.
        /// </summary>
        public ResponseVariables(FeedContext context) {
            this.context = context;
            httpContext = AppInfo.fU();
            base.ItemLabel = ResponseVariables.Name;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            ResponseVariables variables = new ResponseVariables(context);

            variables.Filter = filter;

            return variables;
        }

        public override string GetAttr(string name, bool caseSensitive) {
            string prefix = "";
            string varName = name;
            string result = null;

            int index = name.IndexOf(":");

            if (index != -1) {
                prefix = TextHelper.Slice(name, 0, index).ToLower();
                varName = TextHelper.Tail(name, index + ":".Length);
            }

            // The prefix is ignored on reads and the name match is case-sensitive; any other name
            // gives null.
            if (varName.Equals("redirect")) {
                if (httpContext != null) {
                    result = httpContext.f().w();
                }
            } else if (varName.Equals("buffer")) {
                if (httpContext != null) {
                    // The buffer setting is turned into text by concatenation.
                    result = httpContext.f().M() + "";
                }
            }

            return result;
        }

        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            if (pattern == null) {
                pattern = "*";
            }

            ObjectList3 retList = new ObjectList3();

            // The same four names are returned whatever the pattern, caseSensitive or Filter;
            // 'buffer' and 'statusdescription' can be set but are not listed.
            string[] variableList = {"writefile", "header", "redirect", "statuscode" };
            
            for (int i = 0; i < variableList.Length; i++) {
                retList.Add(variableList[i]);
            }

            return retList;
        }
        public override void SetAttr(string name, string value) {
            string prefix = "";
            string varName = name;
            string filePath = null;
            int index = name.IndexOf(":");

            if (index != -1) {
                prefix = TextHelper.Slice(name, 0, index).ToLower();
                varName = TextHelper.Tail(name, index + ":".Length);
            }

            // A 'header:' prefix sets the header named by the rest of the name. This test is
            // separate from the chain below, so 'header:statuscode' both sets a header and changes
            // the status code.
            if (prefix.Equals("header")) {
                if (httpContext != null) {
                    httpContext.f().U(varName, value);
                }
            }

            if (varName.Equals("statuscode")) {
                if (httpContext != null) {
                    // The value is parsed with DortaRo.GetAsLong and cast to int.
                    httpContext.f().U((int)DortaRo.GetAsLong(value));
                }
            } else if (varName.Equals("statusdescription")) {
                if (httpContext != null) {
                    httpContext.f().M(value);
                }
            } else if (varName.Equals("redirect")) {
                if (httpContext != null) {
                    try {
                        // An IOException from the redirect becomes an RSBException tagged
                        // '_response.redirect'.
                        httpContext.f().f(value);
                    } catch (IOException ioe) {
                        throw new RSBException("_response.redirect", "Could not redirect." + CodedException.GetExceptionMessage(ioe));
                    }
                }
            } else if (varName.Equals("writefile")) {
                if (httpContext != null) {
                    // The value is resolved as a path against the feed context, and that file is
                    // then written to the response.
                    filePath = RequestHelpers.ResolvePath(context, value);
                    try {
                        httpContext.f().w(filePath);
                    } catch (IOException ioe) {
                        throw new RSBException("_response.writefile", "Could not write the file to response." + CodedException.GetExceptionMessage(ioe));
                    }
                }
            } else if (varName.Equals("buffer")) {
                if (httpContext != null) {
                    // The value is parsed as a boolean with DortaRo.GetAsBool.
                    httpContext.f().I(DortaRo.GetAsBool(value));
                }
            }


        }
    }

    /// <summary>
    /// Reads and writes session values under '_session'. Names are lowercased on both get and set,
    /// so 'UserId' and 'userid' refer to the same entry.
    /// </summary>
    internal sealed class SessionVariables : RestrictedItem {
        public static string Name = "_session";

        public string Filter = "*";
        private HttpContextInfo httpContext = null;

        public SessionVariables() {
            httpContext = AppInfo.fU();
            base.ItemLabel = SessionVariables.Name;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            SessionVariables variables = new SessionVariables();
            variables.Filter = filter;

            return variables;
        }

        public override string GetAttr(string name, bool caseSensitive) {
            string result = null;

            // A missing HTTP context or session throws here; the request and response classes
            // return null instead.
            if (httpContext != null && httpContext.w() != null) {
                result = httpContext.w().U(name.ToLower());
            } else {
                throw new RSBException("rsb:session", "An http session is not associated with the current request.");
            }

            return result;
        }
        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            if (pattern == null) {
                pattern = "*";
            }

            ObjectList3 retList = new ObjectList3();

            if (httpContext != null && httpContext.w() != null) {
                string[] sessionVarArray = httpContext.w().U();
                for (int i = 0; i < sessionVarArray.Length; i++) {
                    // Each session name must match both pattern and Filter to be listed.
                    if (WildcardMatcher2.IsMatch(sessionVarArray[i], pattern) && WildcardMatcher2.IsMatch(sessionVarArray[i], this.Filter)) {
                        retList.Add(sessionVarArray[i]);
                    }
                }
            }

            return retList;
        }

        public override void SetAttr(string name, string value) {
            if (httpContext != null && httpContext.w() != null) {
                httpContext.w().U(name.ToLower(), value);
            } else {
                throw new RSBException("rsb:session", "An http session is not associated with the current request.");
            }
        }
    }

    /// <summary>
    /// Profile values are not kept between calls. Every read and every listing first runs the
    /// rsbProfile feed with action 'get', passing this object as host, and then reads
    /// profileValues, which SaveProfiles refills.
    /// </summary>
    internal sealed class ProfileVariables : RestrictedItem, IFeedHost {
        /// <summary>
        /// The label comes from FeedContext.ProfilePrefix rather than a literal.
        /// </summary>
        public static string Name = FeedContext.ProfilePrefix;
        private static string ProfileFeedName = "rsbProfile";

        // the name of the variable we are interested in -- usually * but user can specify
        public string Filter = "*";
        
        private FeedContext context = null;
        private MelmeTro.RSBOperation operation = null;

        // every time we are asked for a variable, we need to make sure we are in sync with the
        // master copy of the rsbProfile context.
        private ObjectTable profileValues = new ObjectTable();

        public ProfileVariables(FeedContext context) {
            this.context = context;
            base.ItemLabel = ProfileVariables.Name;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            ProfileVariables variables = new ProfileVariables(context);

            variables.Filter = filter;

            return variables;
        }

        public override string GetAttr(string name, bool caseSensitive) {

            AttributeItem gd = context.CreateItem();
            // A fresh 'get' runs on every lookup, so each read reflects the profile at that
            // moment.
            gd.SetAttr("action", "get");

            AttributeItem input = context.CreateItem();
            AttributeItem ret = context.CreateItem();


            // this function will throw an RSBException -- let it go all the way to the caller
            context.Execute(ProfileFeedName, gd, this, input, ret);

            // spit out the variable we were asked for
            string s = (string)profileValues.Lookup(name);

            // profileValues holds whatever SaveProfiles last stored; name is looked up exactly as
            // given, with no lowercasing.
            return s;
        }


        public override void SetAttr(string name, string value) {

            // take what the user gave us, if he gave us a null, delete the variable,
            // else it's an update.

            AttributeItem gd = context.CreateItem();
            if (value == null) {
                gd.SetAttr("action", "delete");
                // The key is sent as 'profile:' plus the name, the same prefix SaveProfiles strips
                // when results come back.
                gd.SetAttr("profile:" + name, "");
            } else {
                gd.SetAttr("action", "update");
                gd.SetAttr("profile:" + name, value);
            }

            AttributeItem input = context.CreateItem();
            AttributeItem ret = context.CreateItem();

            // this function will throw an RSBException -- let it go all the way to the caller
            context.Execute(ProfileFeedName, gd, this, input, ret);
        }

        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            // the final list we are going to output
            ObjectList3 retList = new ObjectList3();

            // definitions
            AttributeItem actionData;
            AttributeItem input;
            AttributeItem output;
            ArrayListCursor li;
            string s;

            // default filter to anything which was not previously set
            if (pattern == null) {
                pattern = "*";
            }

            // A Filter other than '*' replaces the pattern, and the test below checks both against
            // it, so with a Filter set the caller's pattern has no effect.
            if (!this.Filter.Equals("*")) {
                pattern = this.Filter;
            }

            // Unlike GetAttr and SetAttr, a failing feed is swallowed here, and the listing
            // reports whatever profileValues last held, which may be nothing.
            try {
                actionData = context.CreateItem();
                actionData.SetAttr("action", "get");

                input = context.CreateItem();
                output = context.CreateItem();

                context.Execute(ProfileFeedName, actionData, this, input, output);

            } catch (Exception) {
            }

            li = profileValues.KeyList();
            while (li.IsAtEnd()) {
                s = (string)li.NextItem();

                if (WildcardMatcher2.IsMatch(s, pattern) && WildcardMatcher2.IsMatch(s, this.Filter)) {
                    retList.Add(s);
                }
            }

            // Sorted before returning, unlike the request listing.
            retList.Sort();

            return retList;
        }

        /// <summary>
        /// Refills the cache from a feed result item. Each 'profile:name' value is stored under
        /// 'name'; for example, 'profile:theme' = 'dark' becomes theme → dark.
        /// </summary>
        public void SaveProfiles(FeedContext context, AttributeItem item) {
            // actually get all the var names from the list and put them in the sList
            ObjectList3 sList = item.SelectValues("profile:*");

            // Cleared first so that entries no longer in the result do not remain.
            profileValues.Clear();

            for (int i = 0; i < sList.CountItems(); i++) {
                string s1 = (string)sList.GetObject(i);
                string s2 = item.GetValue(s1);
                s1 = TextHelper.Tail(s1, "profile:".Length);
                
                this.profileValues.Exchange(s1, s2);
            }
        }
    }
    /// <summary>
    /// Remembers the last info and error messages written through '_log' and passes each write on
    /// to the logger.
    /// </summary>
    internal sealed class LogVariables : RestrictedItem {
        public static string Name = "_log";
        internal ErrorLogger logger = null;
        internal FeedContext context = null;

        internal string InfoMessage = "";
        internal string ErrorMessage = "";

        public LogVariables(FeedContext context) {
            base.ItemLabel = LogVariables.Name;
            this.context = context;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            // Filtering is not supported: the same instance is returned and the filter argument is
            // ignored.
            AttributeItem gd = this;
            return gd;
        }

        public override string GetAttr(string name, bool caseSensitive) {
            string s;
            // Names match case-insensitively. Both messages start as empty strings, and any other
            // name reads as null.
            if (name.ToLower().Equals("info")) {
                s = this.InfoMessage;
            }
            else if (name.ToLower().Equals("error")) {
                s = this.ErrorMessage;
            } else {
                s = null;
            }

            return s;
        }

        public override void SetAttr(string name, string value) {

            // has the session come about?
            if (logger == null) {
                // The logger is taken from context.CacheManager on the first write and kept once
                // found.
                logger = context.CacheManager;
            }

            // if still not there, just don't set it - plugin crippled anyway
            if (logger != null) {
                // Without a logger the message is not stored either, so a later read still returns
                // the previous value; names other than 'info' and 'error' are ignored.
                if (name.ToLower().Equals("info")) {
                    this.InfoMessage = value;
                    logger.WriteLogEntry(context.OutputOptions.U, "info", value);
                }
                else if (name.ToLower().Equals("error")) {
                    this.ErrorMessage = value;
                    logger.WriteLogEntry(context.OutputOptions.U, "error", value);
                }
            }
        }

        /// <summary>
        /// Always the same two names, regardless of pattern or Filter.
        /// </summary>
        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            ObjectList3 retList = new ObjectList3();
            retList.Add("error");
            retList.Add("info");
            return retList;
        }
    }

    /// <summary>
    /// Exposes the feed context's items to scripts. Reading an item name returns a flattened dump
    /// of that item, and only 'settings:outputformat' can be written.
    /// </summary>
    internal sealed class ContextVariables : RestrictedItem {
        public static string Name = "_context";
        public string Filter = "*";

        private FeedContext context = null;

        public ContextVariables(FeedContext context) {
            this.context = context;
            base.ItemLabel = ContextVariables.Name;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            ContextVariables variables = new ContextVariables(context);
            variables.Filter = filter;

            return variables;
        }

        public override string GetAttr(string name, bool caseSensitive) {
            string result;
            // The label itself reads as the literal 'CONTEXT'.
            if (name.Equals(ContextVariables.Name)) {
                result = "CONTEXT";
            } else {
                // An item that is not found yields the empty string, not null.
                AttributeItem gCtx = context.FindItem(name);
                result = "";

                if (gCtx != null) {
                    // Attribute names are sorted and joined by commas. A single value renders as
                    // name=value and repeated values as name#1=..., name#2=...; for example, a=1
                    // plus two values p and q of b gives 'a=1,b#1=p,b#2=q'.
                    ObjectList3 realVarList = gCtx.SelectValues("*");
                    realVarList.Sort();

                    for (int i = 0; i < realVarList.CountItems(); i++) {
                        if (i != 0) {
                            result += ",";
                        }

                        string x = (string)realVarList.GetItem(i);
                        int numV = gCtx.CountValues(x);

                        if (numV <= 1) {
                            string val = gCtx.GetValue(x);
                            // A missing value is rendered as empty, so the entry still appears as
                            // 'name='.
                            if (val == null) {
                                val = "";
                            }

                            result += x + "=" + val;
                        } else {
                            // Values are numbered from 1, the numbering GetNthValue is called with
                            // here.
                            for (int j = 1; j <= numV; j++) {
                                if (j != 1) {
                                    result += ",";
                                }

                                string val = gCtx.GetNthValue(x, j);
                                if (val == null) {
                                    val = "";
                                }

                                result += x + "#" + j + "=" + val;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public override void SetAttr(string name, string value) {
            // Only 'settings:outputformat' is accepted, matched case-insensitively after the
            // prefix; any other name throws.
            int i = name.IndexOf("settings:");
            if (i != -1) {
                string s = TextHelper.Tail(name, "settings:".Length);

                s = s.ToLower();
                if (s.Equals("outputformat")) {
                    this.context.OutputOptions.f = value;
                } else {
                    throw new RSBException("rsb:context", "Invalid setting " + name);
                }
            } else {
                throw new RSBException("rsb:context", "You can only change the settings using the context object.");
            }
        }

        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            if (pattern == null) {
                pattern = "*";
            }

            ObjectList3 sList = new ObjectList3();

            // Lists the keys of the context's store that match both pattern and Filter, sorted.
            ArrayListCursor di = context.GetStore().KeyList();

            while (di.IsAtEnd()) {
                String s = (string)di.NextItem();
                if (WildcardMatcher2.IsMatch(s, pattern) && WildcardMatcher2.IsMatch(s, this.Filter)) {
                    sList.Add(s);
                }
            }

            sList.Sort();

            return sList;
        }


    }

    /// <summary>
    /// Reports the executing script's path under '_rsb'; 'script' is the only name it answers.
    /// </summary>
    internal sealed class RsbVariables : RestrictedItem {
        public static string Name = "_rsb";
        public string Filter = "*";

        private FeedContext context = null;

        public RsbVariables(FeedContext context) {
            this.context = context;
            base.ItemLabel = RsbVariables.Name;
        }

        public override AttributeItem CreateFiltered(string filter, bool caseSensitive) {
            RsbVariables variables = new RsbVariables(context);
            variables.Filter = filter;

            return variables;
        }

        public override string GetAttr(string name, bool caseSensitive) {
            string script = null;
            // The script element is fetched and cast before the name is checked, so every call
            // does this lookup.
            ScriptElement dcfg = (ScriptElement)context.OutputOptions.akn.Mz();

            if (name.Equals("script")) {
                // The absolute request path, with backslashes turned into forward slashes.
                string s = RequestHelpers.ToForwardSlashes(RequestHelpers.GetAbsolutePath(dcfg.GetRequestPath()));
                HttpContextInfo webSession = AppInfo.fU();

                script = s;
                if (webSession != null) {
                    string reqPath = RequestHelpers.ToForwardSlashes(context.OutputOptions.B);

                    // Inside an HTTP request, when the output options' B path occurs in the script
                    // path and is shorter, the script is reported with '~/' plus what follows the
                    // first B.Length characters. For example, B '/site/' and script
                    // '/site/a/b.rsb' give '~/a/b.rsb'.
                    if (s.IndexOf(reqPath) != -1 && reqPath.Length < s.Length) {
                        script = "~/" + TextHelper.Tail(s, reqPath.Length);
                    }
                }
            }
            // Names other than 'script' give null.
            return script;
        }

        public override ObjectList3 ListAttributeNames(string pattern, bool caseSensitive) {
            ObjectList3 sList = new ObjectList3();
            // Fixed list; pattern, caseSensitive and Filter are not consulted.
            string[] s = { "script" };

            for (int i = 0; i < s.Length; i++) {
                sList.Add(s[i]);
            }

            return sList;
        }
    }
}
