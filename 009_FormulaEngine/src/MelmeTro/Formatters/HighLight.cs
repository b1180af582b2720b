/*
 * Colorizes tag-style markup for display as HTML. The constructor builds a color table and two
 * regular expressions. Format runs tagNode over the input and hands each match to tagMatch, which
 * wraps the tag's pieces in colored spans. colorArgs splits argument text, sending each quoted
 * assignment found by argNode to argMatch and HTML-encoding the text between them through
 * encodeText.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class highlight : SingleValueNotNullFormatter, RSBFormatter
  {

      #region "Variables"
      private Regex tagNode;
      private Regex argNode;
      /// <summary>
      /// Maps each syntax part to the CSS color of its span. The keys must match the names tagMatch
      /// and argMatch look up, or the color comes back null.
      /// </summary>
      private NameValueCollection colorList;
      #endregion
      #region RSBFormatter Members

      public string Info()
      {
          return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' "
              + "desc='Colorizes RSBScript for easier viewing.'>" + Core.FHTMLNS
              + "<output desc='The colorized HTML string.' />"
              + "</rsb:info>";
      }
      public override string Format(string aval, string[] param)
      {
          // Only tag matches are rewritten; text between tags is returned as-is, without HTML
          // encoding.
          string retval = aval;
          retval = tagNode.Replace(retval, new MatchEvaluator(this.tagMatch));
          return retval;
      }
      #endregion
      #region highlight(constructor)
      public highlight()
      {
          colorList = new NameValueCollection();
          colorList.Add("tag", "#0000FF");
          colorList.Add("element", "#0000FF");
          colorList.Add("args", "#0000A0");
          colorList.Add("arg value", "#FF0080");
          colorList.Add("comment", "#008000");
          colorList.Add("equals", "#000000");


          // For "<a href='x'/>" the groups are starttag "<", element "a", args " href='x'" and
          // endtag "/>". The [^>] class already crosses line breaks. A comment is recognized only
          // when whitespace follows "<!--": in "<!--x-->" the greedy element group takes "!--x--"
          // and endtag is just ">".
          tagNode = new Regex(@"(?<starttag></*\?*)(?<element>[^\s?>]+)(?<args>\s*[^>]*?)(?<endtag>/*\?*-*>)", RegexOptions.Singleline);
          // Matches an equals sign, optional whitespace and a quoted value. Each character class
          // holds a double quote, a pipe and an apostrophe. The lazy .*? stops at the first
          // following character from that class, and Singleline lets it cross lines.
          argNode = new Regex(@"=\s*[""|'].*?[""|']", RegexOptions.Compiled | RegexOptions.Singleline);
      }
      #endregion
      #region tagMatch
      /// <summary>
      /// matches a tag node and replaces the inner tag with the colorized version
      /// </summary>
      /// <param name="match">match as sent via regex</param>
      /// <returns></returns>
      private string tagMatch(Match match)
      {
          string retval = "";
          string startTag = match.Groups["starttag"].Value;
          string element = match.Groups["element"].Value;
          string args = match.Groups["args"].Value;
          string endTag = match.Groups["endtag"].Value;

          // For "<!-- hi -->" element is "!--", args " hi " and endtag "-->". The span shows
          // &lt;-- and --&gt; around the encoded inner text, followed by a space.
          if (element.Equals("!--") && endTag.Equals("-->"))
          {
              retval += "<span style='color:" + colorList["comment"] + "'>&lt;--" + encodeText(args) + "--&gt; </span>";
          }
          else
          {
              // Delimiters are escaped by hand, since the regex allows only <, /, ?, - and > in
              // them.
              retval += "<span style='color:" + colorList["tag"] + "'>" + startTag.Replace("<", "&lt;").Replace(">", "&gt;") + "</span>";
              retval += "<span style='color:" + colorList["element"] + "'>" + encodeText(element) + "</span>";
              if (!args.Equals(""))
              {
                  // colorArgs keeps the whitespace before the first argument inside this span.
                  retval += "<span style='color:" + colorList["args"] + "'>" + colorArgs(args) + "</span>";
              }
              retval += "<span style='color:" + colorList["tag"] + "'>" + endTag.Replace("<", "&lt;").Replace(">", "&gt;") + "</span>";
          }

          return retval;
      }
      #endregion
      #region argMatch
      /// <summary>
      /// matches a argument of a node and replaces the arg value with the colorized version
      /// </summary>
      /// <param name="match">match as sent via regex</param>
      /// <returns></returns>
      private string argMatch(Match match)
      {
          // match.Value begins with the equals sign, so Substring(1) drops it and the sign gets
          // its own span. The spacing and quoted value stay together, so ='1' puts the encoded '1'
          // in the value span.
          string retVal = "<span style='color:" + colorList["equals"] + "'>=</span>" + "<span style='color:" + colorList["arg value"] + "'>" + encodeText(match.Value.Substring(1)) + "</span>";

          return retVal;
      }
      #endregion
      #region helpers
      /// <summary>
      /// Walks the argNode matches from left to right. Each step encodes the gap between the
      /// previous match's end and the current match's start, then appends the colored match. last
      /// tracks where the previous match ended. For " a='1' b" this yields the encoded " a", the
      /// colored ='1', then the encoded " b".
      /// </summary>
      private string colorArgs(string args)
      {
          string result = "";
          int last = 0;
          foreach (Match m in argNode.Matches(args))
          {
              result += encodeText(args.Substring(last, m.Index - last)) + argMatch(m);
              last = m.Index + m.Length;
          }
          result += encodeText(args.Substring(last));
          return result;
      }

      private static string encodeText(string s)
      {
          // Null and empty strings pass through unchanged, so callers can concatenate them without
          // special cases.
          return GeneralHelper.IsNullOrEmpty(s) ? s : GeneralHelper.HtmlEncode(s);
      }
      #endregion
    }
} //end of namespace
