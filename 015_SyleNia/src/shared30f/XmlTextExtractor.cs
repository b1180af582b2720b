/*
 * Reduces an XML string to its character data by parsing it with this object as callback and
 * appending only the text events to a buffer. Every other parser event is ignored, and input that
 * fails to parse comes back unchanged.
 */
using System;

namespace shared30f
{
  /// <summary>
  /// Summary description for XmlTextExtractor.
  /// </summary>
  internal sealed class XmlTextExtractor : XmlParserCallback
  {
    /// <summary>
    /// Shared by ExtractText and FireCharacters, so calls on one instance must not overlap.
    /// </summary>
    private string buffer;

    public string ExtractText(string xml)
    {
      this.buffer = "";

      // Get an xml parsing engine
      try
      {
        XmlParser parser = new XmlParser(this, this);
        parser.Parse(xml);
      }
      catch (Exception e)
      {
        // On any parse error the raw input is returned, not the text gathered so far.
        this.buffer = xml;
      }

      return this.buffer;
    }

    public void FireCharacters(string text)
    {
      // Text pieces are appended in the order the parser reports them.
      this.buffer = this.buffer + text;
    }

    public void FireComment(string text)
    {
    }

    public void FireEndElement(string namespaceUri, string element, string qName, bool isEmpty)
    {
    }

    public void FireEndPrefixMapping(string prefix)
    {
    }

    public void FireError(int errorCode, string description)
    {
    }

    public void FireEvalEntity(string entity, string[] value)
    {
    }

    /// <summary>
    /// Whitespace that the parser reports as ignorable is left out of the result.
    /// </summary>
    public void FireIgnorableWhitespace(string text)
    {
    }

    public void FireMeta(string text)
    {
    }

    public void FirePI(string text)
    {
    }

    public void FireSpecialSection(string sectionId, string text)
    {
    }

    public void FireStartElement(string namespaceUri, string element, string qName, bool isEmpty)
    {
    }

    public void FireStartPrefixMapping(string prefix, string uri)
    {
    }

    public XmlTextExtractor()
    {
      this.buffer = "";
    }
  }
}
