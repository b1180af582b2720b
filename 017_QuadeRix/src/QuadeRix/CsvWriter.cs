/*
 * Turns items into comma- or tab-separated rows written to a response. ReadExNonRssFlag fills the
 * shared ParseState p with the delimiter, the ex_non_rss filter and an optional column list, and
 * it adds a Content-Disposition file name; the column list takes effect only if it is set before
 * the first AddItem builds the header. The first writeEntry call fixes the column set and writes a
 * header line. After that, each AddItem or WriteError appends one row, separated from the previous
 * row by CRLF. writeResponse then encodes and flushes the buffer and starts a new one, so each row
 * is sent as soon as it is built.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
  internal sealed class CsvWriter : IProgressHandler, IItemReporter
  {
    public const string ExcelMimeType = "application/vnd.ms-excel";
    public const string TsvMimeType = "text/tsv";

    /// <summary>
    /// Holds output not yet sent; writeResponse replaces it with an empty buffer after every flush.
    /// </summary>
    private TextBuilder csv;
    /// <summary>
    /// Accumulates the header text, which is built only once, on the first entry.
    /// </summary>
    private string line;
    private string eolxml;
    /// <summary>
    /// Shared state: delimiter, the isRequired filter flag, firstItem (column names fixed for all
    /// rows), lastItem (candidate names) and count (rows written, used to place line breaks).
    /// </summary>
    private SchemaRuleSet.ParseState p;

    /// <summary>
    /// Write the CSV file.
    /// </summary>
    private void writeEntry(ChannelInfo cmd)
    {
      int i;
      // firstItem stays null only until the first entry, so the header and the column set are
      // built once and reused for every later row.
      if (p.firstItem == null)
      {
        p.firstItem = new UntypedList();
        // A column list set by ReadExNonRssFlag takes precedence; otherwise the names of cmd's
        // children are fetched and sorted.
        if (p.lastItem == null)
        {
          p.lastItem = (UntypedList)cmd.FindChildren(null, false);
          if (p.lastItem.CountItems() > 0)
          {
            BlockWriter.SortList<ArrayList>(p.lastItem, 474, 494);
          }
        }

        bool first = true;
        for (i = 0; i < p.lastItem.CountItems(); i++)
        {
          string name = (string)p.lastItem.GetAt(i);
          object column = RsbUtilities.ParseUri(name);
          // Keeps every ColumnReader unless isRequired is set and its LocalName matches "rss".
          // Names that do not parse to a ColumnReader are left out of both the header and the
          // rows.
          if (column is ColumnReader && ((column as ColumnReader).LocalName == null || !TextHelper2.Matches<string, string>((column as ColumnReader).LocalName, "rss", 670, 681) || !p.isRequired))
          {
            if (!first)
            {
              line = Profile.ToStringOf<object, object>(line, p.delimiter, 717, 704);
            }
            else
            {
              first = false;
            }
            // Records the kept name so that later rows look up values in the same order as the
            // header.
            SessionHandler.CollectState<ArrayList, object>(p.firstItem, name, 521, 620);
            // The header cell is the parsed column's Value rather than the raw name, and it is
            // escaped like any data cell.
            line = PathAndCryptoSupport.JoinPaths<string, string>(line, convertToCsv((column as ColumnReader).Value), 869, 834);
          }
        }
        csv.Append(line);
        csv.Append(eolxml);
      }

      // Each row has one cell per recorded name; a name with no values gives an empty cell.
      for (i = 0; i < p.firstItem.CountItems(); i++)
      {
        if (i != 0)
        {
          csv.Append(p.delimiter);
        }
        string name = (string)p.firstItem.GetAt(i);
        csv.Append(convertToCsv(joinValues(cmd.FindValues(name, true))));
      }
    }

    /// <summary>
    /// Quotes a value only when it contains the delimiter or a double quote, doubles each quote,
    /// and drops CR and LF so a value cannot break a row. With a comma delimiter, a"b,c becomes
    /// "a""b,c"; a line break on its own does not trigger quoting.
    /// </summary>
    private string convertToCsv(string a)
    {
      string c = "";
      bool hasDelimiter = false;
      bool hasQuote = false;
      if (SocketSupport.IndexOfChar<string>(a, p.delimiter, 368, 310) != -1)
      {
        hasDelimiter = true;
      }
      if (SocketSupport.IndexOfChar<string>(a, '"', 529, 599) != -1)
      {
        hasQuote = true;
      }
      if (hasDelimiter || hasQuote)
      {
        c = PathAndCryptoSupport.JoinPaths<string, string>(c, "\"", 227, 196);
      }
      for (int d1 = 0; d1 < EncodeStream.GetStringLength<string>(a, 347, 364); d1++)
      {
        char i = DotStuffedReader.CharAt<string>(a, d1, 'ǽ', 493);
        if (i == '"')
        {
          c = PathAndCryptoSupport.JoinPaths<string, string>(c, "\"\"", 561, 534);
        }
        else if (i != '\r' && i != '\n')
        {
          c = Profile.ToStringOf<object, object>(c, i, 405, 408);
        }
      }
      if (hasDelimiter || hasQuote)
        c = c + "\"";
      return c;
    }

    /// <summary>
    /// The CRLF is written before every row except the first, so the output never ends with a
    /// trailing line break.
    /// </summary>
    public void AddItem(ScriptContext rsEntity, ChannelInfo cmd)
    {
      if (p.count != 0)
      {
        csv.Append(eolxml);
      }

      this.writeEntry(cmd);
      p.count++;
      // Flushes after every row, which also clears the buffer for the next one.
      this.writeResponse(rsEntity);
    }

    public void WriteEnd(ScriptContext rs)
    {
    }

    /// <summary>
    /// Encodes the whole buffer and writes it to configSource when one is set; the buffer is
    /// replaced either way, so its text is dropped when there is no configSource. Any failure is
    /// rethrown as an RSBException that carries the original message.
    /// </summary>
    private void writeResponse(ScriptContext rs)
    {
      try
      {
        byte[] b = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(csv, 'ͳ', 821));

        if (rs.configSource != null)
        {
          rs.configSource.uOW(b);
          rs.configSource.FlushOut();
        }

        csv = new TextBuilder();
      }
      catch (Exception error)
      {
        throw new RSBException("rsb:console_repsonse", PathAndCryptoSupport.JoinPaths<string, string>("Unable to write csv/tsv to the response.The write failed because of the following error.", ProtocolException.GetMessage(error), 480, 455));
      }
    }

    /// <summary>
    /// Null or empty input gives ""; a single value is returned as it is; several values are joined
    /// with single spaces, so ["a","b"] gives "a b".
    /// </summary>
    private string joinValues(UntypedList a)
    {
      string d = "";
      if (a != null)
      {
        if (a.CountItems() == 1)
        {
          d = (string)a.GetAt(0);
        }
        else
        {
          for (int i = 0; i < a.CountItems(); i++)
          {
            if (i != 0)
            {
              d = PathAndCryptoSupport.JoinPaths<string, string>(d, " ", 824, 799);
            }
            d = PathAndCryptoSupport.JoinPaths<string, string>(d, (string)a.GetAt(i), 291, 260);
          }
        }
      }
      return d;
    }

    /// <summary>
    /// An error becomes a two-cell row, the code followed by the message, each prefixed and
    /// escaped. It counts as a row for line-break placement.
    /// </summary>
    public void WriteError(ScriptContext rs, RSBException e)
    {
      if (p.count != 0)
      {
        csv.Append(eolxml);
      }

      this.csv.Append(convertToCsv(PathAndCryptoSupport.JoinPaths<string, string>("rsb:ecode:: ", ConnectionEventSink2.ComposeErrorText<RSBException>(e, 209, 223), 828, 795)));
      this.csv.Append(p.delimiter);
      this.csv.Append(convertToCsv("rsb:emessage:: " + TarArchiveComponent.GetExceptionMessage<RSBException>(e, 651, 642)));
      p.count++;

      this.writeResponse(rs);
    }

    public void ReadExNonRssFlag(ScriptContext rs)
    {
      string format = (string)rs.Format.p;
      // Turns on the filter in writeEntry that drops columns whose LocalName matches "rss".
      if (RsbUtilities.ContainsLine("ex_non_rss", rs.Format))
        this.p.isRequired = true;

      string filename2 = null;
      string filename3 = null;

      if (RsbUtilities.ContainsLine("filename", rs.Format))
      {
        string query = (string)rs.Format.C;
        // "filename" is eight characters long, so adding 9 skips the key and one separator
        // character; the value runs to the next tab or to the end of the text.
        int ss = ConnectionHandlerBase2.FindTextIndex<string, string>(query, "filename", 624, 536) + 9;
        int ss2 = SearchHelper.FindIndex<string>(query, '\t', ss, 871, 831);
        if (ss2 > ss)
        {
          filename2 = TextCodec.Substring(query, ss, ss2);
        }
        else
        {
          filename2 = TextCodec.TailOfString(query, ss);
        }
      }
      else
      {
        // Without a filename option, the base item's rss:title#1 attribute serves as the file name
        // stem.
        object response = rs.PeekBaseItem();
        filename3 = (response as ChannelInfo).GetAttributeValue("rss:title#1");
      }

      // An explicit filename is used unchanged, a title gets the .csv or .tsv extension, and
      // otherwise the fixed default name is used. The header is added only when an HTTP header
      // item exists.
      if (TextHelper2.Matches<string, string>(format, "csv", 34, 21))
      {
        string header = "melmetro.csv";

        if (filename2 != null)
        {
          header = filename2;
        }
        else if (filename3 != null)
        {
          header = PathAndCryptoSupport.JoinPaths<string, string>(filename3, ".csv", 955, 924);
        }

        if (rs.LookupItem(HttpHeaderItem.HttpHeaderName) != null)
        {
          rs.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Disposition", PathAndCryptoSupport.JoinPaths<string, string>("attachment; filename=", header, 325, 354));
        }

        this.p.delimiter = ',';
      }
      else
      {
        string header = "melmetro.tsv";

        if (filename2 != null)
        {
          header = filename2;
        }
        else if (filename3 != null)
        {
          header = PathAndCryptoSupport.JoinPaths<string, string>(filename3, ".tsv", 914, 949);
        }

        if (rs.LookupItem(HttpHeaderItem.HttpHeaderName) != null)
        {
          rs.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Disposition", PathAndCryptoSupport.JoinPaths<string, string>("attachment; filename=", header, 291, 260));
        }

        this.p.delimiter = '\t';
      }

      // Column names come from the top item's prov:columnnames attribute or, failing that, from a
      // columnnames option parsed like filename, where the key's length plus one gives the value's
      // start.
      string cols = rs.PeekTopItem().GetAttributeValue("prov:columnnames");
      if (FileUtils.IsNullOrEmpty(cols) && RsbUtilities.ContainsLine("columnnames", rs.Format))
      {
        string query = (string)rs.Format.C;
        int ss3 = ConnectionHandlerBase2.FindTextIndex<string, string>(query, "columnnames", 102, 14) + EncodeStream.GetStringLength<string>("columnnames", 638, 585) + 1;
        int ss4 = SearchHelper.FindIndex<string>(query, '\t', ss3, 20, 76);
        if (ss4 > ss3)
        {
          cols = TextCodec.Substring(query, ss3, ss4);
        }
        else
        {
          cols = TextCodec.TailOfString(query, ss3);
        }
      }

      if (!FileUtils.IsNullOrEmpty(cols))
      {
        this.p.lastItem = new UntypedList();
        // Splits the names on commas and lowercases them. This list replaces the child names
        // writeEntry would otherwise discover, and it is not sorted.
        string[] names = (string[])FileUtils.SplitByChar(cols, true, ',');
        for (int i = 0; i < names.Length; i++)
        {
          this.p.lastItem.Add(names[i].ToLower());
        }
      }
    }

    /// <summary>
    /// Defaults are a comma delimiter, CRLF line ends, no filter, no column set yet and zero rows.
    /// </summary>
    public CsvWriter()
    {
        this.p = new SchemaRuleSet.ParseState();
        char param_delimiter = ',';
        this.p.delimiter = param_delimiter;
        this.csv = new TextBuilder();
        bool bool_ = false;
        this.p.isRequired = bool_;
        this.line = "";
        object vcol = null;
        this.p.firstItem = (vcol as UntypedList);
        this.eolxml = "\r\n";
        int _row = 0;
        this.p.count = _row;
    }

    internal static bool AddCertificate(IntPtr a, IntPtr b, int d, int f, char h)
    {
      // Passes the first three arguments to CertAddCertificateContextToStore and returns its
      // result.
      return nsoftware.Sys.Internal.Public.WinSSL.CertAddCertificateContextToStore(a, b, d);
    }

    internal static Stream OpenRequestStream<T0>(T0 a, int b, short d) where T0 : WebRequest
    {
      return a.GetRequestStream();
    }
  }
}
