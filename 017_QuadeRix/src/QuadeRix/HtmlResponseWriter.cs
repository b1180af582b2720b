/*
 * Renders reported items as an HTML table and streams it to the context's output as it goes. The
 * first call to AddItem, WriteEnd or WriteError writes the head. The first item fixes the column
 * list and header row, and later items add only data rows. Markup collects in state.builder, and
 * Flush writes it out and starts a new builder after every public call, so only the flags and the
 * column list carry over.
 */
namespace QuadeRix 
{
  internal sealed class HtmlResponseWriter : IProgressHandler, IItemReporter 
  {
    public const string HtmlContentType = "text/html";
    private bool tableOpen;
    private bool excludeNonRss;
    private bool headWritten;
    private string headerRow;
    private string dataRow;
    private InfoElement.InfoBuildState state;

    /// <summary>
    /// A null state.items means no item has been seen yet. In that case the item's child names are
    /// sorted, parsed into columns and filtered, and each kept name is remembered; it yields a
    /// header cell from the column's Value and a data cell from the item's values. Later items
    /// reuse the remembered names only, and a null value list gives an empty cell through
    /// JoinValues.
    /// </summary>
    private void AppendColumns(ChannelInfo item) 
    {
      if (state.items == null) 
      {
        state.items = new UntypedList();
        UntypedList names = (UntypedList)item.FindChildren(null, false);
        if (names.CountItems() > 0) 
        {
          BlockWriter.SortList<System.Collections.ArrayList>(names, 124, 72);
        }
        for (int index = 0; index < names.CountItems(); index++) 
        {
          string name = (string)names.GetAt(index);
          object parsed = RsbUtilities.ParseUri(name);
          ColumnReader column = (ColumnReader)parsed;
          // A name is kept when it parses to a column and any of these hold: the column has no
          // LocalName, Matches on LocalName and "rss" is false, or excludeNonRss is unset.
          bool include = column != null && (column.LocalName == null || !TextHelper2.Matches<string, string>(column.LocalName, "rss", 587, 636) || !excludeNonRss);
          if (include) 
          {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(state.items, name, 683, 718);
            headerRow = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(headerRow, "<th>", column.Value, "</th>", '\u0378', 860);
            dataRow = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(dataRow, "<td>", JoinValues(item.FindValues(name, true)), "</td>", 'Ĭ', 264);
            state.offset = state.offset + 1;
          }
        }
      }
      else 
      {
        for (int index = 0; index < state.items.CountItems(); index++) 
        {
          string name = (string)state.items.GetAt(index);
          dataRow = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(dataRow, "<td>", JoinValues(item.FindValues(name, true)), "</td>", 'ɶ', 594);
        }
      }
    }

    private void WriteHead(ScriptContext context) 
    {
      string stylesheet = null;
      state.builder.Append("<html>\n");
      state.builder.Append("<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />");
      bool useDefaultStyle = true;
      if (context != null) 
      {
        object profile = context.TryGetItem("_profile");
        if (profile is ChannelInfo) 
        {
          // Any exception while reading the profile's stylesheet is swallowed, which leaves the
          // default inline style in use.
          try 
          {
            stylesheet = RsbUtilities.EscapeXml(((ChannelInfo)profile).GetAttributeValue(""));
            if (stylesheet != null) 
            {
              useDefaultStyle = false;
              state.builder.Append(TransferPump.ReplaceText<string, string, string>("<link href=\"", stylesheet, "\" rel=\"stylesheet\" type=\"text/css\"></link>", 'Γ', 'Θ'));
            }
          }
          catch (System.Exception) 
          {
          }
        }
      }
      // The inline style is written whenever no stylesheet link was added, including when context
      // is null.
      if (useDefaultStyle) 
      {
        state.builder.Append("<style>table, td, th { font-family:verdana, arial; font-size:.85em; padding: 3; border:1px solid gainsboro; border-collapse: collapse} </style>\n");
      }
      state.builder.Append("</head>\n");
      state.builder.Append("<body>\n");
    }

    public void AddItem(ScriptContext context, ChannelInfo item) 
    {
      // state.depth counts AddItem calls, so only the first item writes a table tag and the header
      // row; every later item appends just its data row.
      state.offset = 0;
      state.depth = state.depth + 1;
      headerRow = "<tr>";
      dataRow = "<tr>";
      if (!headWritten) 
      {
        WriteHead(context);
        headWritten = true;
      }
      AppendColumns(item);
      headerRow = PathAndCryptoSupport.JoinPaths<string, string>(headerRow, "", 956, 923);
      dataRow = PathAndCryptoSupport.JoinPaths<string, string>(dataRow, "", 322, 357);
      if (state.depth == 1) 
      {
        // Closes a table that is already open before the item table starts, for example one opened
        // by an earlier WriteError.
        if (tableOpen) 
        {
          state.builder.Append("</table>");
        }
        state.builder.Append("<table>");
        state.builder.Append(headerRow);
        tableOpen = true;
      }
      state.builder.Append(dataRow);
      Flush(context);
    }

    public void WriteEnd(ScriptContext context) 
    {
      if (!headWritten) 
      {
        WriteHead(context);
        headWritten = true;
      }
      if (tableOpen) 
      {
        state.builder.Append("</table>");
      }
      tableOpen = false;
      state.builder.Append("</body>\n");
      state.builder.Append("</html>\n");
      Flush(context);
    }

    private void Flush(ScriptContext context) 
    {
      try 
      {
        // Encodes the whole buffered markup. When the context has no configSource the bytes are
        // not written, but the builder is still replaced, so that markup is dropped.
        byte[] bytes = (byte[])DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(state.builder, '˗', 657));
        if (context.configSource != null) 
        {
          context.configSource.uOW(bytes);
          context.configSource.FlushOut();
        }
        state.builder = new TextBuilder();
      }
      catch (System.Exception ex) 
      {
        // Any failure, including one during encoding, becomes an RSBException that carries the
        // original message.
        throw new MelmeTro.RSBException("rsb:html_repsonse", PathAndCryptoSupport.JoinPaths<string, string>("Unable to write HTML to the response." + "The write failed because of the following error.", ProtocolException.GetMessage(ex), 551, 512));
      }
    }

    /// <summary>
    /// A single value is escaped as it is. Several values are joined with commas after each value's
    /// own commas become '/', so ["a,b", "c"] gives "a/b,c". A null list gives an empty string.
    /// </summary>
    private string JoinValues(UntypedList values) 
    {
      string joined = "";
      if (values != null) 
      {
        if (values.CountItems() == 1) 
        {
          joined = RsbUtilities.EscapeXml((string)values.GetAt(0));
        }
        else 
        {
          for (int index = 0; index < values.CountItems(); index++) 
          {
            if (index != 0) 
            {
              joined = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(joined, ',', 331, 326);
            }
            string value = (string)values.GetAt(index);
            char[] separators = new char[1];
            separators[0] = ',';
            joined = PathAndCryptoSupport.JoinPaths<string, string>(joined, RsbUtilities.EscapeXml(RsbUtilities.ReplaceCharsWith(value, separators, '/')), 985, 1022);
          }
        }
      }
      return joined;
    }

    /// <summary>
    /// Writes a label row and then a row holding ComposeErrorText's result and the error message,
    /// opening a table first if none is open. It leaves tableOpen true so that WriteEnd or the next
    /// first item closes the table.
    /// </summary>
    public void WriteError(ScriptContext context, MelmeTro.RSBException error) 
    {
      string message = "";
      message = PathAndCryptoSupport.JoinPaths<string, string>(message, TarArchiveComponent.GetExceptionMessage<MelmeTro.RSBException>(error, 797, 788), 256, 295);
      if (!headWritten) 
      {
        WriteHead(context);
        headWritten = true;
      }
      if (!tableOpen) 
      {
        state.builder.Append("<table>\n");
        tableOpen = true;
      }
      state.builder.Append("<tr><td>Error Code</td><td>Error Description</td></tr>\n");
      state.builder.Append(TransferPump.ReplaceText<string, string, string>("<tr><td>", RsbUtilities.EscapeXml(ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(error, 859, 853)), "</td>", 'ʽ', 'ʶ'));
      state.builder.Append("<td>" + RsbUtilities.EscapeXml(message) + "</td></tr>");
      Flush(context);
    }

    public void ReadExNonRssFlag(ScriptContext context) 
    {
      // Sets the flag when ContainsLine finds ex_non_rss in context.Format. It only affects
      // columns if it runs before the first AddItem.
      if (RsbUtilities.ContainsLine("ex_non_rss", context.Format)) 
      {
        this.excludeNonRss = true;
      }
    }

    public HtmlResponseWriter() 
    {
      state = new InfoElement.InfoBuildState();
      tableOpen = false;
      state.offset = 0;
      this.excludeNonRss = false;
      headWritten = false;
      state.items = null;
      state.builder = new TextBuilder();
      state.depth = 0;
      headerRow = "";
      dataRow = "";
    }
  }
}
