/*
 * Writes an OData service document as JSON instead of the base writer's XML, replacing item,
 * header and footer output and the content type. The layout depends on maxVersion: version four
 * and up gets an @odata.context object, versions above two get an odata.metadata object, and older
 * versions get a "d"/"EntitySets" wrapper. The footer closes whatever the header opened. Each
 * AddItem initializes on the first call, appends at most one entry and flushes.
 */
using System.Security.Cryptography;
using System.Net.Mail;

using MelmeTro;

namespace QuadeRix {
  internal sealed class JsonServiceDocumentWriter : ServiceDocumentWriter {
		/// <summary>Writes a text to a writer; the last two arguments are not used.</summary>
		internal static void WriteText<T0, T1>(T1 writer, T0 text, int key1, int key2) where T0 : class where T1 : System.IO.TextWriter
		{
			writer.Write((string)(object)text);
		}

      internal sealed class EndpointHolder {
          internal System.Net.IPEndPoint EndPoint;
      }
    /// <summary>
    /// An entry needs a non-empty odata:name and a kind other than FunctionImport, compared
    /// ignoring case; any other item is skipped, but the response is still flushed.
    /// </summary>
    public override void AddItem(ScriptContext a, ChannelInfo d) {
      if (!isBatch) {
        Initialize(a);
      }
      if (d != null && !FileUtils.IsNullOrEmpty(d.GetAttributeValue("odata:name")) && !RsbUtilities.EqualsIgnoreCase(d.GetAttributeValue("odata:kind"), "FunctionImport")) {
        // itemCount counts only entries actually written, so skipped items never cause a leading
        // or doubled comma; for example, the third written entry is preceded by a comma.
        if (itemCount > 0) {
          textWriter.Append(",");
        }
        // Above version three the literal pieces form an object with name, kind and url, where the
        // url is the escaped name again; above version two the kind is dropped; otherwise the
        // entry is just the quoted name.
        if (maxVersion > ODataResponseWriter.VersionThree) {
          textWriter.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{"{\"name\":\"", StringEscape.EscapeString(d.GetAttributeValue("odata:name")), "\",\"kind\":\"", StringEscape.EscapeString(d.GetAttributeValue("odata:kind")), "\",\"url\":\"", StringEscape.EscapeString(d.GetAttributeValue("odata:name")), "\"}"}, 225, 222));
        } else if (maxVersion > ODataResponseWriter.VersionTwo) {
          textWriter.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{"{\"name\":\"", StringEscape.EscapeString(d.GetAttributeValue("odata:name")), "\",\"url\":\"", StringEscape.EscapeString(d.GetAttributeValue("odata:name")), "\"}"}, 960, 1023));
        } else {
          textWriter.Append("\"").Append(StringEscape.EscapeString(d.GetAttributeValue("odata:name"))).Append("\"");
        }
        itemCount++;
      }
      FlushResponse(a);
    }

    protected internal override bool UseJson() {

      return true;
    }

    protected internal override string GetContentType(ScriptContext a) {
      return "application/json;charset=utf-8";
    }

    protected internal override void WriteHeader(string a) {
      if (maxVersion >= ODataResponseWriter.VersionFour) {
        textWriter.Append(TransferPump.ReplaceText<string, string, string>("{\"@odata.context\":\"", this.BaseUrl, "$metadata\",\"value\":[", 'Ē', 'ę'));
      } else if (maxVersion > ODataResponseWriter.VersionTwo) {
        textWriter.Append(TransferPump.ReplaceText<string, string, string>("{\"odata.metadata\":\"", this.BaseUrl, "$metadata\",\"value\":[", '̇', '̌'));
      } else {
        textWriter.Append("{\r\n");
        textWriter.Append("\"d\" : {\r\n");
        textWriter.Append("\"EntitySets\" : [\r\n");
      }
    }

    /// <summary>
    /// The version two header opened an object, the "d" object and the EntitySets array, so three
    /// closers are needed; later headers opened one object and the value array.
    /// </summary>
    protected internal override void WriteFooter() {
      if (maxVersion <= ODataResponseWriter.VersionTwo) {
        textWriter.Append("\r\n]");
        textWriter.Append("\r\n}");
        textWriter.Append("\r\n}");
      } else {
        textWriter.Append("]}");
      }
    }

    /// <summary>
    /// Starts at zero and is only incremented in AddItem after an entry is appended.
    /// </summary>
    int itemCount = 0;
  }
}
