using System;

namespace XmlOpsu {
internal sealed class HeaderParser
{
  private static bool isWhiteSpace(char c)
  {
    return c == ' ' || c == '\t';
  }

  internal HeaderParser()
  {
  }

    /// <summary>
    /// Returns the name part of an HTTP header, all chars before the first ':'.
    /// </summary>
    /// <param name="header">HTTP header.
    /// </param>
    /// <returns> name part of the HTTP header
    /// </returns>
    internal static String GetHeaderName(String header)
    {
        int i;

        // A leading space or tab marks a continuation line, which has no name.
        if ((header == null) || (header.Length == 0) || isWhiteSpace(header[0]))
            return "";

        i = header.IndexOf((Char) ':');
        // With no ':', the whole header is treated as the name.
        if (i == - 1)
            i = header.Length;
        return CertificateEncoder.A(header, 0, i);
    }


    /// <summary>
    /// Returns the value part of an HTTP header, all chars after ": " (strips ": ").
    /// </summary>
    /// <param name="header">HTTP header.
    /// </param>
    /// <returns> value part of the HTTP header
    /// </returns>
    internal static String GetHeaderValue(String header)
    {
        int i;

        if ((header == null) || (header.Length == 0) || isWhiteSpace(header[0]))
            return CertificateEncoder.wP(header, 0);

        // ": " is tried first so the single separating space is removed; a bare ':' is accepted
        // next, keeping any text after it.
        i = header.IndexOf(": ");
        if (i != - 1)
        {
            return CertificateEncoder.wP(header, i + 2);
        }
        // be more tolerant to non-complaint http
        i = header.IndexOf((Char) ':');
        return (i == - 1)?"":CertificateEncoder.wP(header, i + 1); 
    }
    

    /// <summary>
    /// This method uses <code>headers</code> to parse all the HTTP headers from
    /// <code>data</code>. These headers are added to <code>headers</code>.
    /// </summary>
    /// <param name="headers">collection of HTTPHeaders
    /// </param>
    /// <param name="data">raw HTTP header
    /// </param>
    public static void  ParseHeaders(ObjectList headers, String data)
    {
        Asn1EnvelopedDecoder.w(headers, 371, 352);

        int i, j, k;
        String key, value;

        if (data == null)
            return ;

        for (i = 0; i < data.Length;)
        {
            key = "";
            while (i < data.Length)
            {
                j = data.IndexOf("\r\n", i);
                if (j == - 1)
                {
                    key = key + CertificateEncoder.wP(data, i);
                    i = data.Length;
                    break;
                }
                key = key + CertificateEncoder.A(data, i, j);
                i = j + 2;
                // A line that begins with a space or tab after CRLF continues the previous header,
                // so it is joined with one space.
                if ((i == data.Length) || (! isWhiteSpace(data[i])))
                    break;
                key = key + " ";
                // add space ie trim \r\n + next char 
            }
            // look for name-value pairs 
            if (key.Length != 0)
            {
                // Joined text without a ':' is dropped, as are empty lines.
                k = key.IndexOf((Char) ':');
                if (k >= 0)
                {
                    String name = CertificateEncoder.A(key, 0, k++).Trim();
                    // Skips spaces and tabs after the colon; for "Host:  a" the value is "a".
                    while (k < key.Length && isWhiteSpace(key[k]))
                        k++;
                    value = CertificateEncoder.wP(key, k).Trim();
                    if (name.Length == 0 && headers.Count > 0)
                    {
                        // an empty string, add the value to the last header 
                        ((NameValuePair) headers.LastItem()).AppendValue(value);
                    }
                    else
                    {
                        // new header 
                        headers.AddItem(new NameValuePair(name, value));
                    }
                }
            }
        }
    }

    // end ParseHeaders()
    

    /// <summary>
    /// Returns the HTTPHeader matching <code>name</code> in a collection od HTTPHeaders.
    /// 
    /// </summary>
    /// <param name="headers">collection of non-null HTTPHeaders
    /// </param>
    /// <param name="name">non-null HTTP header name
    /// </param>
    public static NameValuePair FindHeader(ObjectList headers, String name)
    {
        int i;
        NameValuePair header;

        if (headers == null) return null;
        for (i = 0; i < headers.ItemCount(); i++)
        {
            header = (NameValuePair) headers.GetAt(i);
            // Returns the first match, so with duplicate names later entries are never returned.
            if (header.MatchesKey(name))
                return header;
        }
        return null;
    }
    
    internal static void  CollectGarbage(int flags1, int flags2)
    {
      System.GC.Collect();
    }
    
    internal static string GetFullName(System.IO.FileSystemInfo file, int flags1, int flags2)
    {
      return file.FullName;
    }
}
}
