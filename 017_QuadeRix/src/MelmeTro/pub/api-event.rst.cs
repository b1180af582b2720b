/*
 * Renders the help page for one event: it finds the script behind the event, reads that script's
 * metadata, and prints a description, three example configurations and a table of inputs. Exec
 * drives the steps in order. Five static callbacks, built on first need and shared by every
 * instance, run once per returned item. The callbacks share data with Exec and with each other
 * only through context tags. rsb.name picks the script, page.name, page.description and
 * page.inItem feed the printed examples, and tmp.sep and tmp.incount limit how many input names go
 * into page.inItem.
 */
using QuadeRix;


namespace MelmeTro.pub
{
    /** 
     * <summary>
     * Help page for an event of the API.
     * </summary>
     */
    internal sealed class api_event_rst : HelpPageBase,IKeywordResolver
    {
        /// <summary>
        /// Each delegate is cached in a static field and built the first time it is needed. Exec
        /// builds the first three, OnInfo builds methodCallback and OnInputRow builds
        /// valueCallback.
        /// </summary>
        private static ItemCallback apiOutputCallback;
        private static ItemCallback infoCallback;
        private static ItemCallback inputRowCallback;
        private static ItemCallback methodCallback;
        private static ItemCallback valueCallback;

        /**
         * <summary>
         * Constructor for type <c>api_event_rst</c>.
         * </summary>
         */
        public api_event_rst() : base(null, null, null, "*")
        {
        }
        
        /**
         * <summary>
         * Renders the help page for the event.
         * </summary>
         */
        protected internal override void Exec(ScriptContext ctxi)
        {
            IFileAccessor accessor;

            bool isMissing;
            IDirectoryWriter response;
            IncludeHandler include;
            InputStream savedField;
            StreamBuffer buffer;
            string inItem;
            RSBCallKeyWord infoCall;
            RSBCallKeyWord apiCall;
            PrintElement print;
            accessor = ContextFactory.CreateWrapper();
            isMissing = apiOutputCallback == null;
            if (isMissing)
            {
                apiOutputCallback = new ItemCallback(OnApiOutput);
            }
            isMissing = infoCallback == null;
            if (isMissing)
            {
                infoCallback = new ItemCallback(OnInfo);
            }
            // The header is set only when an accessor exists and the depth is 1 or less. Two or
            // more skips it.
            isMissing = accessor == null || ctxi.Format.Validity.Depth() > 1;
            if (!isMissing)
            {
                response = accessor.CreateResponse();
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            isMissing = inputRowCallback == null;
            if (isMissing)
            {
                inputRowCallback = new ItemCallback(OnInputRow);
            }
            // The config fragment is included first, so whatever it sets is in place before any
            // call or printed template below runs.
            include = new IncludeHandler("../includes/config.rst", null, I());
            IncludeHandler.ExecuteIncluded(include, ctxi);
            // tmp.sep starts empty, so the first input name gets no leading space. tmp.incount
            // starts at 1. OnInfo reads and advances both.
            SetTag.Execute(new SetTag((string)null, "tmp.sep", "", null, null), ctxi);
            SetTag.Execute(new SetTag((string)null, "tmp.incount", "1", null, null), ctxi);
            savedField = null;
            // Output is redirected into a fresh buffer, and the buffer's bytes are decoded as
            // UTF-8 and stored in page.inItem. The finally block puts the original stream back
            // even if a step throws, so later output reaches the page and not the buffer.
            try
            {
                buffer = new StreamBuffer();
                savedField = ctxi.GetConfigField();
                ctxi.SetConfigField(buffer);
                inItem = FileUtils.BytesToUtf8(buffer.ToArray());
                SetTag.Execute(new SetCodeTag(null, "page.inItem", inItem, null, null), ctxi);
            }
            finally
            {
                ctxi.SetConfigField(savedField);
            }

            // Default script path for the event. OnApiOutput overwrites it when an API entry
            // matches, and rsbGetInfo below reads the result, so this must run before both calls.
            SetTag.Execute(new SetTag(null, "rsb.name", "~/api/[event]", null, null), ctxi);
            // Lists API entries into the item "out" and runs OnApiOutput once for each entry.
            apiCall = new RSBCallKeyWord("appGetAPI", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, apiOutputCallback, null, null, null);
            RSBCallKeyWord.Execute(apiCall, ctxi);
            // Reads metadata for the chosen script into the item "info". OnInfo fills page.name,
            // page.description and page.inItem, and the next print reads them, so this call must
            // come first.
            infoCall = new RSBCallKeyWord("rsbGetInfo", "rsb", null, "_meta", null, null, "info", null, null, null, null, null, null, " ", null, null, null, I(), b(), null, null, null, null, null, null, false, null, infoCallback, null, null, null);
            RSBCallKeyWord.Execute(infoCall, ctxi);
            print = new PrintElement("\r\n\r\n <h3 class=\"title\">/api/[event | urlencode]</h3>\r\n  \r\n  <p id=\"api-desc\">\r\n    [page.description]\r\n    Events can be configured to execute specific actions when the events are triggered by the application. Some example event configurations are shown below.\r\n  </p>\r\n  \r\n  <h4>Example: Execute a batch file (Windows)</h4>\r\n  \r\n  <div class=\"ex-javascript\">\r\n<pre><code class=\"javascript\">&lt;rsb:set item=\"batchInput\" attr=\"name\" value=\"C:\\\\temp\\\\myfile.bat\" /&gt;\r\n&lt;rsb:set item=\"batchInput\" attr=\"arguments\" value=\"[page.inItem]\" /&gt;\r\n&lt;rsb:call op=\"sysExecute\" input=\"batchInput\" /&gt;\r\n</code></pre>\r\n  </div>\r\n  \r\n  <h4>Example: Execute a shell script (UNIX)</h4>\r\n  \r\n  <div class=\"ex-javascript\">\r\n<pre><code class=\"javascript\">&lt;rsb:set item=\"shellInput\" attr=\"name\" value=\"/temp/myfile.sh\"/&gt;\r\n&lt;rsb:set item=\"shellInput\" attr=\"arguments\" value=\"[page.inItem]\"/&gt;\r\n&lt;rsb:call op=\"sysExecute\" input=\"shellInput\"/&gt;\r\n</code></pre>\r\n  </div>\r\n\r\n  <h4>Example: Send an email</h4>\r\n  \r\n  <div class=\"ex-javascript\">\r\n<pre><code class=\"javascript\">&lt;rsb:set item=\"sendEmailInput\" attr=\"subject\" value=\"[page.name]\"/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"text\" value=\"The [page.name] event is executing.\"/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"from\" value='\"[app.name]\" &lt;noreply@[app.companyshort | tolower].com&gt;'/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"to\" value=\"test@nowhere.com\"/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"smtpserver\" value=\"MyServer\"/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"smtpport\" value=\"25\"/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"user\" value=\"MyUsername\"/&gt;\r\n&lt;rsb:set item=\"sendEmailInput\" attr=\"password\" value=\"MyPassword\"/&gt;\r\n&lt;rsb:call op=\"smtpSendMessage\" input=\"sendEmailInput\"/&gt;\r\n</code></pre>\r\n  </div>\r\n  \r\n  <h4>Inputs</h4>\r\n  \r\n  <table class=\"table xxs-table api-table\">\r\n    <colgroup>\r\n      <col width=\"160px\"/>\r\n      <col width=\"*\"/>\r\n    </colgroup>\r\n    <tbody id=\"api-props-tbody\">\r\n      ", false, false);
            PrintElement.WriteOutput(print, ctxi);
            // The operation name is itself a template, resolved from _feeds.info. OnInputRow runs
            // once per returned item, and its rows land between the opening and closing halves of
            // the table.
            infoCall = new RSBCallKeyWord("[_feeds.info]", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, inputRowCallback, null, null, null);
            RSBCallKeyWord.Execute(infoCall, ctxi);
            print = new PrintElement("\r\n    \r\n    </tbody>\r\n  </table>\r\n\r\n  \r\n</div>\r\n", false, false);
            PrintElement.WriteOutput(print, ctxi);
        }

        /// <summary>
        /// Returns this instance as the root keyword.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase root;
            root = this;
            return root;
        }

        /// <summary>
        /// Hands this page and the caller's context to the base class.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Example: with event "orders.rse" and out.name "orders", the test becomes 'orders.rse' ==
        /// 'orders.rse', so rsb.name takes out.script. Entries that do not match leave rsb.name
        /// unchanged, and when several match, the last one processed wins.
        /// </summary>
        private static void OnApiOutput(ScriptContext ctxi)
        {
            bool skip;
            skip = !IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[out.name].rse' == '[event]'", null), ctxi);
            if (!skip)
            {
                SetTag.Execute(new SetTag((string)null, "rsb.name", "[out.script]", null, null), ctxi);
            }
        }


        /// <summary>
        /// Handles one metadata entry, chosen by info:type. A summary entry sets the page name and
        /// description and passes each comma-separated method to OnMethod. An input entry appends
        /// its name to page.inItem. Any other type does nothing.
        /// </summary>
        private static void OnInfo(ScriptContext ctxi)
        {
            InputStream savedField;
            StreamBuffer buffer;
            string inItem;
            bool skip;
            SetTag setTag;
            EnumKeyword methods;
            PrintElement print;
            skip = methodCallback == null;
            if (skip)
            {
                methodCallback = new ItemCallback(OnMethod);
            }
            skip = !IfStatement.Evaluate(new IfStatement(null, "info:type", "equals", "summary", null, null), ctxi);
            if (!skip)
            {
                setTag = new SetTag(null, "page.name", "[info:name]", null, null);
                SetTag.Execute(setTag, ctxi);
                setTag = new SetTag(null, "page.description", "[info:description]", null, null);
                SetTag.Execute(setTag, ctxi);
                methods = new EnumKeyword(null, null, null, ",", null, null, "[info:methods]", null, false, null, methodCallback, null);
                EnumKeyword.ExecuteItem(methods, ctxi);
            }
            skip = !IfStatement.Evaluate(new IfStatement(null, "info:type", "equals", "input", null, null), ctxi);
            if (!skip)
            {
                // At most two inputs are collected, because tmp.incount goes from 1 to 2 to 3 and
                // then fails the "< 3" test. For example, inputs a, b and c add only a and b.
                skip = !IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "[tmp.incount] < 3", null), ctxi);
                if (!skip)
                {
                    savedField = null;
                    // This is the same capture as in Exec: the print goes into the buffer, not the
                    // page, and the buffer's text replaces page.inItem. Each pass therefore
                    // appends the separator and the name in escaped brackets to the previous
                    // value.
                    try
                    {
                        buffer = new StreamBuffer();
                        savedField = ctxi.GetConfigField();
                        ctxi.SetConfigField(buffer);
                        print = new PrintElement("[page.inItem | def][tmp.sep]\\[[info:name]\\]", false, false);
                        PrintElement.WriteOutput(print, ctxi);
                        inItem = FileUtils.BytesToUtf8(buffer.ToArray());
                        SetTag.Execute(new SetCodeTag(null, "page.inItem", inItem, null, null), ctxi);
                    }
                    finally
                    {
                        ctxi.SetConfigField(savedField);
                    }

                    // Set after the first append, so every later name is preceded by one space.
                    SetTag.Execute(new SetTag(null, "tmp.sep", " ", null, null), ctxi);
                    SetTag.Execute(new SetTag(null, "tmp.incount", "[tmp.incount | add('1')]", null, null), ctxi);
                }
            }
        }


        /// <summary>
        /// Writes one table row per input entry. The row holds the name, a "required" marker when
        /// info:required is true, the description, and, when info:value has values, a "Valid
        /// Values" list. Entries of other types print nothing.
        /// </summary>
        private static void OnInputRow(ScriptContext ctxi)
        {
            bool skip;
            PrintElement print;
            EnumKeyword values;
            skip = !IfStatement.Evaluate(new IfStatement(null, "info:type", "equals", "input", null, null), ctxi);
            if (!skip)
            {
                print = new PrintElement("\r\n          <tr>\r\n            <td>\r\n              [info:name]", false, false);
                PrintElement.WriteOutput(print, ctxi);
                skip = !IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "[info:required] == true", null), ctxi);
                if (!skip)
                {
                    print = new PrintElement("\r\n                <br/><span style='color: #b3b3b3;'>required</span>", false, false);
                    PrintElement.WriteOutput(print, ctxi);
                }
                print = new PrintElement("\r\n            </td>\r\n            <td>\r\n              [info:description]", false, false);
                PrintElement.WriteOutput(print, ctxi);
                // The "#" suffix tests the multi-valued attribute, so the "Valid Values" label
                // appears only when at least one value exists.
                skip = !CheckStatement.EvaluateValue(new CheckStatement(null, "info:value#", "hasvalue", null, null, null, null), ctxi);
                if (!skip)
                {
                    print = new PrintElement("\r\n                <br/><br/><em>Valid Values:</em> ", false, false);
                    PrintElement.WriteOutput(print, ctxi);
                    if (valueCallback == null)
                    {
                        valueCallback = new ItemCallback(OnValue);
                    }
                    // Enumerates info:value and runs OnValue for each value, which prints the
                    // values after the label.
                    values = new EnumKeyword(null, "info:value", null, null, null, null, null, null, true, null, valueCallback, null);
                    EnumKeyword.ExecuteItem(values, ctxi);
                }
                print = new PrintElement("\r\n            </td>\r\n          </tr>", false, false);
                PrintElement.WriteOutput(print, ctxi);
            }
        }


        /// <summary>
        /// Runs once per comma-separated method from OnInfo and sets each value into page.methods#.
        /// </summary>
        private static void OnMethod(ScriptContext ctxi)
        {
            SetTag.Execute(new SetTag((string)null, "page.methods#", "[_value]", null, null), ctxi);
        }


        /// <summary>
        /// Prints one valid value after the enumeration's current separator.
        /// </summary>
        private static void OnValue(ScriptContext ctxi)
        {
            PrintElement print;
            print = new PrintElement("[_separator] [_value]", false, false);
            PrintElement.WriteOutput(print, ctxi);
        }
    }

}
