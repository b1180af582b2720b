/*
 * Renders an HTML help page for one API action, named by the [action] tag. Exec resets scratch
 * tags and runs configuration includes, then calls appGetAPI so that OnApiEntry can replace the
 * default script path in rsb.name with the path of the matching entry. It then calls rsbGetInfo.
 * OnInfoEntry reads each info item and fills the page name, the description, the methods list, and
 * the sample JSON bodies in page.inItem and page.outItem. Exec prints the header, the examples and
 * two tables. The table rows come from two more calls to the feed named in _feeds.info, through
 * OnInputRow and OnOutputRow. All state passes between these steps as tags on the shared
 * ScriptContext.
 */
using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using QuadeRix;
namespace MelmeTro.pub
{
  internal sealed class api_action_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Each delegate is created on first use and then kept in its static field. They wrap static
    /// methods, so per-request data lives in the ScriptContext tags, not in these fields.
    /// </summary>
    private static ItemCallback apiEntryCallback;
    private static ItemCallback infoEntryCallback;
    private static ItemCallback inputRowCallback;
    private static ItemCallback outputRowCallback;
    private static ItemCallback methodValueCallback;
    private static ItemCallback inputValueCallback;
    private static ItemCallback outputValueCallback;
    
    public api_action_rst() : 
        base(null, null, null, "*")
    {
    }
    
    internal sealed class ApiDocEntry
    {
      internal string name;
      
      internal string dataType;
      
      internal string description;
      
      internal bool required;
      
      internal ApiDocEntry()
      {
      }
    }

    /// <summary>
    /// The steps run in a fixed order. The appGetAPI pass settles rsb.name before rsbGetInfo runs
    /// with the rsb prefix. The sample fields must be collected before page.outItem gets its braces
    /// and before the HTML prints both samples. The counters and separators must be reset before
    /// any callback reads them.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
      bool skip;
      // The X-Frame-Options header is set only when a current context exists and the keyword depth
      // is at most 1. Otherwise no response writer is created here.
      skip = (((accessor == null)
            || (ctxi.Format.Validity.Depth() > 1)));
      if ((skip == false))
      {
        QuadeRix.IDirectoryWriter writer;
        writer = accessor.CreateResponse();
        // SAMEORIGIN allows the page to be framed only by pages from the same origin.
        writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The counters start at 1 and the separators start empty. The first sample field therefore
      // gets position 1 and no leading comma. OnInfoEntry sets the separator to a comma after each
      // field it adds.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.incount", "1", null, null), ctxi);
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.outcount", "1", null, null), ctxi);
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.incomma", "", null, null), ctxi);
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.outcomma", "", null, null), ctxi);
      {
        QuadeRix.InputStream previous;
        previous = null;
        // Output is redirected into a new buffer and restored in finally, even if a step throws.
        // Nothing is printed between the swap and the read, so page.key is set from a buffer that
        // no step has written to.
        try
        {
          QuadeRix.StreamBuffer buffer;
          string text;
          buffer = new QuadeRix.StreamBuffer();
          previous = ctxi.GetConfigField();
          ctxi.SetConfigField(buffer);
          text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
          QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.key", text, null, null), ctxi);
        }
        finally
        {
          // Restoring the saved stream matters here. Later PrintElement calls write to whatever
          // SetConfigField last installed, so page markup would otherwise go into the discarded
          // buffer.
          ctxi.SetConfigField(previous);
        }
      }
      {
        QuadeRix.InputStream previous;
        previous = null;
        try
        {
          QuadeRix.StreamBuffer buffer;
          string text;
          buffer = new QuadeRix.StreamBuffer();
          previous = ctxi.GetConfigField();
          ctxi.SetConfigField(buffer);
          text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
          // This is the same capture as for page.key. It sets page.inItem before OnInfoEntry
          // starts appending input fields to it.
          QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.inItem", text, null, null), ctxi);
        }
        finally
        {
          ctxi.SetConfigField(previous);
        }
      }
      {
        QuadeRix.InputStream previous;
        previous = null;
        try
        {
          QuadeRix.StreamBuffer buffer;
          string text;
          buffer = new QuadeRix.StreamBuffer();
          previous = ctxi.GetConfigField();
          ctxi.SetConfigField(buffer);
          text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
          // This sets page.outItem the same way before OnInfoEntry appends output fields to it.
          QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.outItem", text, null, null), ctxi);
        }
        finally
        {
          ctxi.SetConfigField(previous);
        }
      }
      // These scripts run before page.url is built from [page.puburl], so any value they set is
      // visible there.
      QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("~/includes/config.rst", null, I()), ctxi);
      QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("~/includes/pageurl.rst", null, I()), ctxi);
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.url", "[page.puburl]api.torratia", null, null), ctxi);
      // This is the default script path, built from the action name. OnApiEntry overwrites it when
      // an appGetAPI item's name equals the action. If several items match, the last one wins,
      // because each match sets the tag again.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "rsb.name", "~/api/[action].rsb", null, null), ctxi);
      if ((apiEntryCallback == null))
      {
        apiEntryCallback = new QuadeRix.ItemCallback(OnApiEntry);
      }
      // Each appGetAPI item is exposed under the out prefix and handed to OnApiEntry.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("appGetAPI", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, apiEntryCallback, null, null, null), ctxi);
      // Output samples of type date and datetime use this pattern in OnInfoEntry. It is set here
      // because rsbGetInfo fires that callback on the next call.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.datetimeformat", "yyyy-MM-dd\'T\'HH:mm:ss.fffzzz", null, null), ctxi);
      if ((infoEntryCallback == null))
      {
        infoEntryCallback = new QuadeRix.ItemCallback(OnInfoEntry);
      }
      // Each info item of the chosen script reaches OnInfoEntry under the info prefix. Summary,
      // input and output items fill the page tags and the sample bodies.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("rsbGetInfo", "rsb", null, "_meta", null, null, "info", null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, infoEntryCallback, null, null, null), ctxi);
      // Braces are added only after all output fields have been appended, and only when at least
      // one was added. For example, "a": 1, "b": "b_2" becomes {"a": 1, "b": "b_2"}. page.inItem
      // is not wrapped here; its braces are written directly in the template below.
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, null, "notnull", null, "[page.outItem | def | getlength] > 0", null), ctxi));
      if ((skip == false))
      {
        QuadeRix.InputStream previous;
        previous = null;
        try
        {
          QuadeRix.StreamBuffer buffer;
          string text;
          buffer = new QuadeRix.StreamBuffer();
          previous = ctxi.GetConfigField();
          ctxi.SetConfigField(buffer);
          QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("{[page.outItem]}", false, false), ctxi);
          text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
          QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.outItem", text, null, null), ctxi);
        }
        finally
        {
          ctxi.SetConfigField(previous);
        }
      }
      // Bracketed expressions are filled from tags when printed. page.inItem is wrapped in braces
      // in both request examples. page.outItem already carries its braces, and the JavaScript
      // response nests it under a value key.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

 <h3 class=""title"">/api.torratia/[action | urlencode]/</h3>
  
  <p id=""api-desc"">[page.description]</p>
  
  <h4>HTTP POST (<small>[page.url]/[action | urlencode]/</small>)</h4>

  <div class=""btn-group pull-right"">
    <button type=""button"" class=""btn btn-default dropdown-toggle format-btn"" data-toggle=""dropdown"">
      JavaScript <span class=""caret""></span>
    </button>
    <ul class=""dropdown-menu"" role=""menu"">
      <li><a href=""#"" onclick=""rsb.getJavascript();"">JavaScript</a></li>
      <li><a href=""#"" onclick=""rsb.getCURL();"">CURL</a></li>
    </ul>
  </div>   
  
  <h4>Example</h4>
  <div class=""ex-curl"">
    <h5>Request:</h5>
    <kbd>curl --header ""x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN"" -X POST -H ""Content-Type: application/json"" -d '{[page.inItem]}' ""[page.url]/[action | urlencode]""</kbd>
    
    <h5>Response:</h5>
    <kbd>[page.outItem]</kbd>
  </div>
  
  <div class=""ex-javascript"">
    <h5>Request:</h5>
<pre><code class=""javascript"">var postdata = {[page.inItem]};

$.ajax({
  type: ""POST"",
  url: ""[page.url]/[action | urlencode]?@authtoken=MY_AUTH_TOKEN"",
  processData: false,
  contentType: 'application/json',
  data: JSON.stringify(postdata),
  success: function(data) {
    $(""#result"").html(JSON.stringify(data));
  }
});</code></pre>
    
    <h5>Response:</h5>
<pre><code class=""javascript"">{ ""value"": \[[page.outItem]\]}</code></pre>
  
  <h4>Inputs</h4>
  
  <table class=""table xxs-table api-table"">
    <colgroup>
      <col width=""160px""/>
      <col width=""*""/>
    </colgroup>
    <tbody id=""api-props-tbody"">
      ", false, false), ctxi);
      if ((inputRowCallback == null))
      {
        inputRowCallback = new QuadeRix.ItemCallback(OnInputRow);
      }
      // The feed name comes from the _feeds.info tag. This table lists every input item, not only
      // the first-three-plus-required subset that OnInfoEntry put into the sample body.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("[_feeds.info]", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, inputRowCallback, null, null, null), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
    
    </tbody>
  </table>

  <h4>Outputs</h4>
  
  <table class=""table xxs-table api-table"">
    <colgroup>
      <col width=""160px""/>
      <col width=""*""/>
    </colgroup>
    <tbody id=""api-props-tbody"">
      ", false, false), ctxi);
      if ((outputRowCallback == null))
      {
        outputRowCallback = new QuadeRix.ItemCallback(OnOutputRow);
      }
      // The same feed is called a second time, so the output rows are written after the input
      // table's closing markup.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("[_feeds.info]", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, outputRowCallback, null, null, null), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
    
    </tbody>
  </table>
</div>
  ", false, false), ctxi);
      // This include runs last, after all of the page markup has been written.
      QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("~/includes/api-format.rst", null, I()), ctxi);
    }
    
    /// <summary>
    /// Returns this page instance itself as the root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase root;
      root = this;
      return root;
    }
    
    /// <summary>
    /// Hands the context to HelpPageBase.ApplyContext with this page as the target.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
    
    /// <summary>
    /// Compares each appGetAPI item's name with the requested action as quoted strings. A match
    /// replaces rsb.name with that item's script path. Items that do not match leave rsb.name as it
    /// was.
    /// </summary>
    private static void OnApiEntry(QuadeRix.ScriptContext ctxi)
    {
      bool skip;
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, null, "notnull", null, "\'[out.name]\' == \'[action]\'", null), ctxi));
      if ((skip == false))
      {
        QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "rsb.name", "[out.script]", null, null), ctxi);
      }
    }
    
    /// <summary>
    /// Handles one info item. The three type checks are independent tests on info:type, so an item
    /// runs only the branch for its type, and any other type does nothing.
    /// </summary>
    private static void OnInfoEntry(QuadeRix.ScriptContext ctxi)
    {
      bool skip;
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "info:type", "equals", "summary", null, null), ctxi));
      if ((skip == false))
      {
        QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.name", "[info:name]", null, null), ctxi);
        QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.description", "[info:description]", null, null), ctxi);
        if ((methodValueCallback == null))
        {
          methodValueCallback = new QuadeRix.ItemCallback(OnMethodValue);
        }
        // Splits info:methods on commas and passes each part to OnMethodValue.
        QuadeRix.EnumKeyword.ExecuteItem(new QuadeRix.EnumKeyword(null, null, null, ",", null, null, "[info:methods]", null, false, null, methodValueCallback, null), ctxi);
      }
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "info:type", "equals", "input", null, null), ctxi));
      if ((skip == false))
      {
        // The sample includes the first three inputs plus every required input after them.
        // tmp.incount grows only when a field is added. Example: optional inputs a, b, c, d
        // followed by required e. The sample holds a, b, c and e at positions 1 to 4. d is dropped
        // because the count is already 4 when it arrives. A missing info:required defaults to
        // false.
        skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, null, "notnull", null, "[tmp.incount] < 4 || [info:required|def(\'false\')]", null), ctxi));
        if ((skip == false))
        {
          bool handled;
          string dataType;
          handled = false;
          dataType = QuadeRix.SelectTag.Evaluate(new QuadeRix.SelectTag("[info:datatype | tolower]", null), ctxi);
          // A null type skips both typed checks and falls through to the generic quoted
          // placeholder.
          skip = (dataType == null);
          if ((skip == false))
          {
            // The type checks are not chained with else, so each one is tested. handled records
            // whether any typed branch ran, so the generic form is written only when none did.
            skip = !(new QuadeRix.CaseStatement(0, "integer").Matches(dataType, ctxi));
            if ((skip == false))
            {
              QuadeRix.InputStream previous;
              previous = null;
              try
              {
                QuadeRix.StreamBuffer buffer;
                string text;
                buffer = new QuadeRix.StreamBuffer();
                previous = ctxi.GetConfigField();
                ctxi.SetConfigField(buffer);
                // Appends by re-reading page.inItem through def, then the separator, then the
                // field as a bare number equal to its position. For example, "qty": 2 for the
                // second included field.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.inItem | def][tmp.incomma] \"[info:name]\": [tmp.incount]", false, false), ctxi);
                text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
                // SetCodeTag replaces page.inItem with the captured text. That text already
                // contains the old value, so the net effect is an append.
                QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.inItem", text, null, null), ctxi);
              }
              finally
              {
                ctxi.SetConfigField(previous);
              }
              handled = true;
            }
            skip = !(new QuadeRix.CaseStatement(0, "datetime").Matches(dataType, ctxi));
            if ((skip == false))
            {
              QuadeRix.InputStream previous;
              previous = null;
              try
              {
                QuadeRix.StreamBuffer buffer;
                string text;
                buffer = new QuadeRix.StreamBuffer();
                previous = ctxi.GetConfigField();
                ctxi.SetConfigField(buffer);
                // Datetime inputs get the current time as a quoted string. Unlike outputs, this
                // does not pass page.datetimeformat.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.inItem | def][tmp.incomma] \"[info:name]\": \"[now | now]\"", false, false), ctxi);
                text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
                QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.inItem", text, null, null), ctxi);
              }
              finally
              {
                ctxi.SetConfigField(previous);
              }
              handled = true;
            }
          }
          // Used for any other type, or no type: a quoted placeholder made of the name and
          // position. For example, "city": "city_3" for the third included field.
          skip = handled;
          if ((skip == false))
          {
            QuadeRix.InputStream previous;
            previous = null;
            try
            {
              QuadeRix.StreamBuffer buffer;
              string text;
              buffer = new QuadeRix.StreamBuffer();
              previous = ctxi.GetConfigField();
              ctxi.SetConfigField(buffer);
              QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.inItem | def][tmp.incomma] \"[info:name]\": \"[info:name]_[tmp.incount]\"", false, false), ctxi);
              text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
              QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.inItem", text, null, null), ctxi);
            }
            finally
            {
              ctxi.SetConfigField(previous);
            }
          }
          // The comma takes effect from the second added field onward. The counter advances only
          // for fields that were actually added, which is what limits optional fields to three.
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.incomma", ",", null, null), ctxi);
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.incount", "[tmp.incount | add(\'1\')]", null, null), ctxi);
        }
      }
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "info:type", "equals", "output", null, null), ctxi));
      if ((skip == false))
      {
        // Outputs follow the same first-three-or-required rule as inputs, counted separately in
        // tmp.outcount, so input and output positions are numbered independently.
        skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, null, "notnull", null, "[tmp.outcount] < 4 || [info:required|def(\'false\')]", null), ctxi));
        if ((skip == false))
        {
          bool handled;
          string dataType;
          handled = false;
          dataType = QuadeRix.SelectTag.Evaluate(new QuadeRix.SelectTag("[info:datatype | tolower]", null), ctxi);
          skip = (dataType == null);
          if ((skip == false))
          {
            skip = !(new QuadeRix.CaseStatement(0, "integer").Matches(dataType, ctxi));
            if ((skip == false))
            {
              QuadeRix.InputStream previous;
              previous = null;
              try
              {
                QuadeRix.StreamBuffer buffer;
                string text;
                buffer = new QuadeRix.StreamBuffer();
                previous = ctxi.GetConfigField();
                ctxi.SetConfigField(buffer);
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.outItem | def][tmp.outcomma] \"[info:name]\": [tmp.outcount]", false, false), ctxi);
                text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
                QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.outItem", text, null, null), ctxi);
              }
              finally
              {
                ctxi.SetConfigField(previous);
              }
              handled = true;
            }
            skip = !(new QuadeRix.CaseStatement(0, "datetime").Matches(dataType, ctxi));
            if ((skip == false))
            {
              QuadeRix.InputStream previous;
              previous = null;
              try
              {
                QuadeRix.StreamBuffer buffer;
                string text;
                buffer = new QuadeRix.StreamBuffer();
                previous = ctxi.GetConfigField();
                ctxi.SetConfigField(buffer);
                // Output datetimes are formatted with the pattern in page.datetimeformat, which
                // includes milliseconds and the offset.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.outItem | def][tmp.outcomma] \"[info:name]\": \"[null | now(\'[page.datetimeformat]\')]\"", false, false), ctxi);
                text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
                QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.outItem", text, null, null), ctxi);
              }
              finally
              {
                ctxi.SetConfigField(previous);
              }
              handled = true;
            }
            // A separate date check writes the same formatted current-time value as the datetime
            // branch.
            skip = !(new QuadeRix.CaseStatement(0, "date").Matches(dataType, ctxi));
            if ((skip == false))
            {
              QuadeRix.InputStream previous;
              previous = null;
              try
              {
                QuadeRix.StreamBuffer buffer;
                string text;
                buffer = new QuadeRix.StreamBuffer();
                previous = ctxi.GetConfigField();
                ctxi.SetConfigField(buffer);
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.outItem | def][tmp.outcomma] \"[info:name]\": \"[null | now(\'[page.datetimeformat]\')]\"", false, false), ctxi);
                text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
                QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.outItem", text, null, null), ctxi);
              }
              finally
              {
                ctxi.SetConfigField(previous);
              }
              handled = true;
            }
          }
          // This is the same fallback as for inputs: a quoted name_position placeholder when no
          // typed branch ran.
          skip = handled;
          if ((skip == false))
          {
            QuadeRix.InputStream previous;
            previous = null;
            try
            {
              QuadeRix.StreamBuffer buffer;
              string text;
              buffer = new QuadeRix.StreamBuffer();
              previous = ctxi.GetConfigField();
              ctxi.SetConfigField(buffer);
              QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[page.outItem | def][tmp.outcomma] \"[info:name]\": \"[info:name]_[tmp.outcount]\"", false, false), ctxi);
              text = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
              QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.outItem", text, null, null), ctxi);
            }
            finally
            {
              ctxi.SetConfigField(previous);
            }
          }
          // This moves the output separator and counter forward only after a field was added.
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.outcomma", ",", null, null), ctxi);
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.outcount", "[tmp.outcount | add(\'1\')]", null, null), ctxi);
        }
      }
    }
    
    /// <summary>
    /// Writes one table row for an input item. The row holds the name, with a grey required marker
    /// when info:required is true. It then holds the description and, when info:value has entries,
    /// a Valid Values list. Items of other types produce no output.
    /// </summary>
    private static void OnInputRow(QuadeRix.ScriptContext ctxi)
    {
      bool skip;
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "info:type", "equals", "input", null, null), ctxi));
      if ((skip == false))
      {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          <tr>\r\n            <td>\r\n              [info:name]", false, false), ctxi);
        skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, null, "notnull", null, "[info:required] == true", null), ctxi));
        if ((skip == false))
        {
          QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n                <br/><span style=\'color: #b3b3b3;\'>required</span>", false, false), ctxi);
        }
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            </td>\r\n            <td>\r\n              [info:description]", false, false), ctxi);
        // The heading is printed only when info:value# has a value, so an empty list never shows a
        // bare label.
        skip = !(QuadeRix.CheckStatement.EvaluateValue(new QuadeRix.CheckStatement(null, "info:value#", "hasvalue", null, null, null, null), ctxi));
        if ((skip == false))
        {
          QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n                <br/><br/><em>Valid Values:</em> ", false, false), ctxi);
          if ((inputValueCallback == null))
          {
            inputValueCallback = new QuadeRix.ItemCallback(OnInputValue);
          }
          // Walks info:value and calls OnInputValue for each entry, inside the description cell.
          QuadeRix.EnumKeyword.ExecuteItem(new QuadeRix.EnumKeyword(null, "info:value", null, null, null, null, null, null, true, null, inputValueCallback, null), ctxi);
        }
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            </td>\r\n          </tr>", false, false), ctxi);
      }
    }
    
    /// <summary>
    /// Output rows follow the input row layout but have no required marker.
    /// </summary>
    private static void OnOutputRow(QuadeRix.ScriptContext ctxi)
    {
      bool skip;
      skip = !(QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "info:type", "equals", "output", null, null), ctxi));
      if ((skip == false))
      {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          <tr>\r\n            <td>\r\n              [info:name]\r\n            </td>\r\n            <td>\r\n              [info:description]", false, false), ctxi);
        skip = !(QuadeRix.CheckStatement.EvaluateValue(new QuadeRix.CheckStatement(null, "info:value#", "hasvalue", null, null, null, null), ctxi));
        if ((skip == false))
        {
          QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n                <br/><br/><em>Valid Values:</em> ", false, false), ctxi);
          if ((outputValueCallback == null))
          {
            outputValueCallback = new QuadeRix.ItemCallback(OnOutputValue);
          }
          QuadeRix.EnumKeyword.ExecuteItem(new QuadeRix.EnumKeyword(null, "info:value", null, null, null, null, null, null, true, null, outputValueCallback, null), ctxi);
        }
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            </td>\r\n          </tr>", false, false), ctxi);
      }
    }
    
    /// <summary>
    /// Adds each method that the enumeration passes in _value to page.methods#.
    /// </summary>
    private static void OnMethodValue(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.methods#", "[_value]", null, null), ctxi);
    }
    
    /// <summary>
    /// Prints each valid value after the separator that the enumeration supplies in _separator.
    /// </summary>
    private static void OnInputValue(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[_separator] [_value]", false, false), ctxi);
    }
    
    /// <summary>
    /// Same as OnInputValue, used for the output table.
    /// </summary>
    private static void OnOutputValue(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("[_separator] [_value]", false, false), ctxi);
    }
  }
}
