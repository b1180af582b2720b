/*
 * Colorizes markup-style script text as HTML by wrapping the pieces of each tag in colored span
 * elements. The constructor fills the color table and builds two patterns. Format runs the tag
 * pattern over the whole value, XmlMatchHandler rebuilds each tag from its named groups, and
 * ArgsMatchHandler colors the attribute assignments inside a tag. Text outside tags passes through
 * unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class highlight : SingleValueNotNullFormatter, RSBFormatter
  {
    private Regex xmlRegex;
    private Regex argsRegex;
    private NameValueCollection colorList;

    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | " + (this).ToString() + "()]' desc='Colorizes RSBScript for easier viewing.'>" +
        "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
        "<output desc='The colorized HTML string.' />" +
       "</rsb:info>";
      return info; 
    }

    public override string Format(string aval, string[] param)
    {
      string res = aval;

      res = xmlRegex.Replace(res, new MatchEvaluator(XmlMatchHandler));

      return res;
    }

    public highlight()
    {
      colorList = new NameValueCollection();
      colorList.Add("tag", "#0000FF");
      colorList.Add("element", "#0000FF");
      colorList.Add("args", "#0000A0");
      colorList.Add("arg value", "#FF0080");
      colorList.Add("comment", "#008000");
      colorList.Add("equals", "#000000");

      // Captures the opening bracket with optional slashes or question marks, then the element
      // name, then lazily matched arguments. The closing group can hold slashes, question marks or
      // dashes, so a comment end such as --> lands in endtag.
      xmlRegex = new Regex("(?<starttag></*\\?*)(?<element>[^\\s?>]+)(?<args>\\s*[^>]*?)(?<endtag>/*\\?*-*>)", RegexOptions.Singleline);
      // Matches an equals sign, optional whitespace and a quoted value, lazily, so each assignment
      // in a tag is matched on its own.
      argsRegex = new Regex("=\\s*[\"|'].*?[\"|']", RegexOptions.Compiled | RegexOptions.Singleline);
    }

    private string XmlMatchHandler(Match match)
    {
      string res = "";
      string start = match.Groups["starttag"].ToString();
      string element = match.Groups["element"].ToString();
      string args = match.Groups["args"].ToString();
      string end = match.Groups["endtag"].ToString();

      // For <!-- note -->, element is "!--", args is " note " and endtag is "-->". The output is
      // then &lt;-- note --&gt; in the comment color.
      if (element.IndexOf("!--") > -1 && end.IndexOf("-->") > -1)
      {
        res += "<span style='color:" + colorList["comment"] + "'>&lt;--" + args + "--&gt; </span>";
      }
      else
      {
        res += "<span style='color:" + colorList["tag"] + "'>" + start.Replace("<", "&lt;").Replace(">", "&gt;") + "</span>";
        res += "<span style='color:" + colorList["element"] + "'>" + element + "</span>";
        if (args != "")
          res += "<span style='color:" + colorList["args"] + "'>" + argsRegex.Replace(args, new MatchEvaluator(ArgsMatchHandler)) + "</span>";
        res += "<span style='color:" + colorList["tag"] + "'>" + end.Replace("<", "&lt;").Replace(">", "&gt;") + "</span>";
      }

      return res; 
    }

    private string ArgsMatchHandler(Match match)
    {
      // Substring(1) drops the matched equals sign because a separately colored one is emitted
      // first. Any whitespace before the quote stays in the value span.
      string res = "<span style='color:" + colorList["equals"] + "'>=</span><span style='color:" + 
                    colorList["arg value"] + "'>" + match.ToString().Substring(1)  + "</span>";
      return res; 
    }

    /// <summary>
    /// Casts text to string and returns its length. A non-string argument throws
    /// InvalidCastException.
    /// </summary>
    internal static int GetStringLength<T0>(T0 text, int key, int check) where T0 : class
    {
      return ((string)(object)text).Length;
    }
  }

  
}
