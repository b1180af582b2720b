/*
 * Turns feed items into RSS 2.0 XML that uses MediaRSS elements, and provides a helper that parses
 * and builds xmlns namespace declarations. FeedStart stores the metadata item in the inherited
 * _Item field and returns the base class's RssStart output; FeedEnd returns RssEnd. FormatItem is
 * called once per item and writes into the inherited _Output builder. It walks the item's
 * attribute names, hands rss-prefixed names to the base class, and turns media-prefixed names into
 * media elements whose XML attributes come from the matching "@" attribute names. SplitNamespace
 * splits an xmlns:prefix="namespace" string into its parts, or joins them back together.
 */
using System;
using System.Web;
using System.Text;
using System.Security.Cryptography;
using MelmeTro;
using MelmeTro.FeedFormatters;
using Formattersu;

namespace MelmeTro.FeedFormatters
{
	/// <summary>
	/// RSS 2.0 Feed Formatter using tags from Yahoo MediaRSS.
	/// </summary>
	public class mrss : RSSFeedFormatterBase, GalveMexFormatter
	{

        #region Methods
        /// <summary>
        /// Returns the description text followed by one ns element that declares the Feed prefix,
        /// then the closing rsb:info tag.
        /// </summary>
        public String Info()
        {
            string namespaces = "";
            namespaces += "<ns prefix='Feed' name='http://www.melmetro.example/ns?FeedFormatter/v1'/>";
			return "Formats a feed using tags from Yahoo MediaRSS.'>"+namespaces+"</rsb:info>";
        }

        /// <summary>
        /// _Item is set before RssStart runs, so the header is built while _Item holds the metadata
        /// item and not whichever item FormatItem handled last.
        /// </summary>
        public String FeedStart(RSBItem metaItem, string[] param)
        {
            _Item = metaItem;
            return RssStart();
        }

        /// <summary>
        /// Builds one item element from the item's attributes and returns it as a string. _Output
        /// and _Item are replaced on every call, so nothing written for an earlier item is carried
        /// over.
        /// </summary>
        public String FormatItem(RSBItem item)
        {
            String[] parameters;
			bool defDescrDone = false;
			bool genGuidDone = false;
			_Output = new TextBuilder();
			_Item = item;

			parameters = _Item.ListAttrs();

			// Child elements come out in the order FormatterUtil.Sort returns, not in the item's
			// own attribute order.
			parameters = FormatterUtil.Sort(parameters);
			
            _Output.AppendString("<item>\n");
            for(int i = 0; i < parameters.Length; i++)
            {
                String n = parameters[i];
				String tag = null, attr = null;
				// Splits at the first colon only. For example, "media:content@url" gives tag
				// "media" and attr "content@url". "media:credit@role" gives attr "credit@role",
				// which matches no branch below, so it is only read as part of the credit element.
				int p=n.IndexOf(":");
				if(p!=-1)
				{
					tag = n.Substring(0,p);
					attr = n.Substring(p+1,n.Length-p-1);
				}
				else
				{
					// Names with no prefix get the tag "x". It matches neither branch, so such
					// attributes produce no output.
					tag = "x";
					attr = n;
				}

				if(tag != null)
				{
					// Tag and attr are compared after ToLower, so "RSS:" and "Media:" prefixes are
					// handled the same as lower case.
					if (tag.ToLower().Equals("rss"))
					{
						this.SerializeRssElement(attr);
					}
					else if (tag.ToLower().Equals("media"))
					{
                        // Parallel lists: the XML attribute name at index i in alist has its value
                        // at index i in vlist. Both are created fresh for each attribute name, so
                        // attributes never leak from one element to the next.
                        JsonArrayList alist = new JsonArrayList(), vlist = new JsonArrayList();
                        if (attr.ToLower().Equals("restriction"))
                        {
							// The relationship attribute is added only when its value is neither
							// null nor the empty string.
							string val = _Item.GetAttr("media:restriction@relationship");
							if(val != null && !"".Equals(val))
							{
								alist.Add("relationship");
								vlist.Add(val);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:restriction", _Item.GetAttr("media:restriction"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("text"))
                        {
                            // Each optional attribute is added only when it is not empty. Output
                            // attribute order follows the order of the Add calls: type, lang,
                            // start, end.
                            string v1, v2, v3, v4;
                            v1 = _Item.GetAttr("media:text@type");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("type");
								vlist.Add(v1);
							}
                            v2 = _Item.GetAttr("media:text@lang");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("lang");
								vlist.Add(v2);
							}
                            v3 = _Item.GetAttr("media:text@start");
							if(!FormatterUtil.IsEmpty(v3))
							{
								alist.Add("start");
								vlist.Add(v3);
							}
                            v4 = _Item.GetAttr("media:text@end");
							if(!FormatterUtil.IsEmpty(v4))
							{
								alist.Add("end");
								vlist.Add(v4);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:text", _Item.GetAttr("media:text"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("copyright"))
                        {
							string v = _Item.GetAttr("media:copyright@url");
							if(!FormatterUtil.IsEmpty(v))
							{
								alist.Add("url");
								vlist.Add(v);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:copyright", _Item.GetAttr("media:copyright"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("credit"))
                        {
                            // Both role and scheme are optional and are left out when empty.
                            string v1, v2;
                            v1 = _Item.GetAttr("media:credit@role");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("role");
								vlist.Add(v1);
							}
                            v2 = _Item.GetAttr("media:credit@scheme");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("scheme");
								vlist.Add(v2);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:credit", _Item.GetAttr("media:credit"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("player@url"))
                        {
                            // This branch is keyed on "player@url", not "player", so the element
                            // is written only when the item has a media:player@url attribute. A
                            // bare media:player attribute on its own writes nothing.
                            string v1, v2, v3;
                            v1 = _Item.GetAttr("media:player@url");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("url");
								vlist.Add(v1);
							}
                            v2 = _Item.GetAttr("media:player@height");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("height");
								vlist.Add(v2);
							}
                            v3 = _Item.GetAttr("media:player@width");
							if(!FormatterUtil.IsEmpty(v3))
							{
								alist.Add("width");
								vlist.Add(v3);
							}
                            string v = _Item.GetAttr("media:player");
                            // Missing element text becomes "", so the element is still written
                            // with its attributes and an empty body.
                            if (v == null)
                                v = "";
                            _Output.AppendString(this.SerializeXMLElement("media:player", v, alist, vlist));
                        }
                        else if (attr.ToLower().Equals("hash"))
                        {
                            string v1;
                            v1 = _Item.GetAttr("media:hash@algo");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("algo");
								vlist.Add(v1);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:hash", _Item.GetAttr("media:hash"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("category"))
                        {
                            // Scheme and label are each optional. If neither is set, the element
                            // is written with no attributes.
                            string v1, v2;
                            v1 = _Item.GetAttr("media:category@scheme");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("scheme");
								vlist.Add(v1);
							}
                            v2 = _Item.GetAttr("media:category@label");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("label");
								vlist.Add(v2);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:category", _Item.GetAttr("media:category"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("thumbnail@url"))
                        {
                            // Like player, thumbnail is triggered only by "thumbnail@url". Its
                            // url, height, width and time attributes are added in that order when
                            // present.
                            string v1, v2, v3, v4;
                            v1 = _Item.GetAttr("media:thumbnail@url");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("url");
								vlist.Add(v1);
							}
                            v2 = _Item.GetAttr("media:thumbnail@height");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("height");
								vlist.Add(v2);
							}
                            v3 = _Item.GetAttr("media:thumbnail@width");
							if(!FormatterUtil.IsEmpty(v3))
							{
								alist.Add("width");
								vlist.Add(v3);
							}
                            v4 = _Item.GetAttr("media:thumbnail@time");
							if(!FormatterUtil.IsEmpty(v4))
							{
								alist.Add("time");
								vlist.Add(v4);
							}
                            string v = _Item.GetAttr("media:thumbnail");
                            if (v == null)
                                v = "";
                            _Output.AppendString(this.SerializeXMLElement("media:thumbnail", v, alist, vlist));
                        }
                        else if (attr.ToLower().Equals("keywords"))
                        {
                            // Keywords carry no attributes, so the lists passed here are empty.
                            _Output.AppendString(this.SerializeXMLElement("media:keywords", _Item.GetAttr("media:keywords"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("description"))
                        {
                            string v1;
                            v1 = _Item.GetAttr("media:description@type");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("type");
								vlist.Add(v1);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:description", _Item.GetAttr("media:description"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("title"))
                        {
                            string v1;
                            v1 = _Item.GetAttr("media:title@type");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("type");
								vlist.Add(v1);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:title", _Item.GetAttr("media:title"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("rating"))
                        {
                            string v2;
                            v2 = _Item.GetAttr("media:rating@scheme");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("scheme");
								vlist.Add(v2);
							}
                            _Output.AppendString(this.SerializeXMLElement("media:rating", _Item.GetAttr("media:rating"), alist, vlist));
                        }
                        else if (attr.ToLower().Equals("content@url"))
                        {
                            // Triggered only by "content@url". Up to thirteen optional attributes
                            // are collected in a fixed order, from url through lang.
                            string v1, v2, v3, v4,v5,v6,v7,v8,v9,v10,v11,v12;
                            v1 = _Item.GetAttr("media:content@url");
							if(!FormatterUtil.IsEmpty(v1))
							{
								alist.Add("url");
								vlist.Add(v1);
							}
                            v2 = _Item.GetAttr("media:content@filesize");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("filesize");
								vlist.Add(v2);
							}
                            v3 = _Item.GetAttr("media:content@type");
							if(!FormatterUtil.IsEmpty(v3))
							{
								alist.Add("type");
								vlist.Add(v3);
							}
                            v4 = _Item.GetAttr("media:content@medium");
							if(!FormatterUtil.IsEmpty(v4))
							{
								alist.Add("medium");
								vlist.Add(v4);
							}
                            // The stored name is lower case ("isdefault"), but the attribute is
                            // written in camel case as isDefault.
                            v5 = _Item.GetAttr("media:content@isdefault");
							if(!FormatterUtil.IsEmpty(v5))
							{
								alist.Add("isDefault");
								vlist.Add(v5);
							}
                            v6 = _Item.GetAttr("media:content@expression");
							if(!FormatterUtil.IsEmpty(v6))
							{
								alist.Add("expression");
								vlist.Add(v6);
							}
                            v7 = _Item.GetAttr("media:content@bitrate");
							if(!FormatterUtil.IsEmpty(v7))
							{
								alist.Add("bitrate");
								vlist.Add(v7);
							}
                            v8 = _Item.GetAttr("media:content@framerate");
							if(!FormatterUtil.IsEmpty(v8))
							{
								alist.Add("framerate");
								vlist.Add(v8);
							}
                            v9 = _Item.GetAttr("media:content@samplingrate");
							if(!FormatterUtil.IsEmpty(v9))
							{
								alist.Add("samplingrate");
								vlist.Add(v9);
							}
                            v10 = _Item.GetAttr("media:content@channels");
							if(!FormatterUtil.IsEmpty(v10))
							{
								alist.Add("channels");
								vlist.Add(v10);
							}
                            v11= _Item.GetAttr("media:content@duration");
							if(!FormatterUtil.IsEmpty(v11))
							{
								alist.Add("duration");
								vlist.Add(v11);
							}
                            // v2 and v3 are reused here. The filesize and type strings were
                            // already added to vlist, and strings are immutable, so reassigning
                            // the variables does not change those entries.
                            v2 = _Item.GetAttr("media:content@height");
							if(!FormatterUtil.IsEmpty(v2))
							{
								alist.Add("height");
								vlist.Add(v2);
							}
                            v3 = _Item.GetAttr("media:content@width");
							if(!FormatterUtil.IsEmpty(v3))
							{
								alist.Add("width");
								vlist.Add(v3);
							}
                            v12 = _Item.GetAttr("media:content@lang");
							if(!FormatterUtil.IsEmpty(v12))
							{
								alist.Add("lang");
								vlist.Add(v12);
							}
                            string v = _Item.GetAttr("media:content");
                            // Same null-to-empty default as player and thumbnail, so the element
                            // is written even when it has only attributes.
                            if (v == null)
                                v = "";
                            _Output.AppendString(this.SerializeXMLElement("media:content", v, alist, vlist));
                        }
                    }
				}
			}

			if(!(foundDesc || isChannelItem) && defDescrDone && genDescr)
			{
				defDescr += "</table>";
				this.SerializeXMLElement("description", defDescr, true, (string[])null, (string[])null);
			}

			if(!genGuidDone && genGUID && defDescrDone && !FormatterUtil.IsEmpty(defDescr))
			{
				SHA1 sha = new SHA1CryptoServiceProvider();
				Byte[] descrHash = sha.ComputeHash(Encoding.UTF8.GetBytes(defDescr));
				string [] att = new string[]{"isPermaLink"}, attvals = new string[]{"false"};
				this.SerializeXMLElement("guid", FormatterUtil.ByteArrayToString(descrHash), att, attvals);
			}

            // Closes the item. The returned string holds only this item, because _Output was
            // recreated at the start of the call.
            _Output.AppendString("</item>\n");
            string RetVal = _Output.ToString();
            return RetVal;
        }

        /// <summary>
        /// Returns the base class's RssEnd output unchanged.
        /// </summary>
        public String FeedEnd()
        {
            return RssEnd();
        }
        #endregion
	}

    #region Support classes

    /// <summary>
    /// This class is used to help with splitting up a namespace into it's components... ie "xmlns:a='con.CS.com'" --> prefix='a', xnamespace='con.CS.com'
    /// </summary>
    internal sealed class SplitNamespace
    {
        /// <summary>
        /// After any Split, Combine or Reset call, either all three fields are set or all three are
        /// null.
        /// </summary>
        public String prefix = null;
        public String xnamespace = null;
        public String xmlnsDecl = null;
        /// <summary>
        /// Parses the given declaration at once. Check the fields for null to see whether it was
        /// accepted.
        /// </summary>
        public SplitNamespace(string xmlnsDecl)
        {
            this.Split(xmlnsDecl);
        }

        /// <summary>
        /// Leaves all fields null until Split or Combine is called.
        /// </summary>
        public SplitNamespace()
        {
        }

        /// <summary>
        /// The string passed in must be in one of two formats.  (1) xmlns:blah="Blah", or (2) just Blah... Basically it needs to have the namespace, where
        /// in case 1 the namespace is wrapped in xmlns:pref="namespace"
        /// </summary>
        /// <param name="xmlnsDecl"></param>
        public void Split(string xmlnsDecl)
        {
            // Clears the fields first, so a rejected input never leaves results from an earlier
            // call.
            Reset();

            if (FormatterUtil.IsEmpty(xmlnsDecl))
                return;

            int len = xmlnsDecl.Length;
            // The "xmlns:" check is case sensitive and needs at least one character after it. Any
            // input not in this form, including a bare namespace, ends with all three fields null.
            if (len > 6 && xmlnsDecl.Substring(0, 6).Equals("xmlns:"))
            {
                bool isAttr = true;
                // Walks the text after "xmlns:". Trace for xmlns:A1="urn:x" (length 16): 'A' and
                // '1' build prefix "a1". '=' at index 8 is followed by a quote, so i moves to 9
                // and len drops to 15. Indices 10 to 14 then give xnamespace "urn:x", and the
                // closing quote at index 15 is never read.
                for (int i = 6; i < len; i++)
                {
                    #region Separate going on here...
                    char lc = xmlnsDecl[i];
                    if (lc == '=')
                    {
                        // Skipping the opening double quote and shrinking len by one drops the
                        // closing quote. With single quotes, or no quotes, nothing is skipped, so
                        // xmlns:a='x' gives the namespace 'x' with its quotes.
                        if (i + 1 < len && xmlnsDecl[i + 1] == '\"')
                        {
                            i++;
                            len--;
                        }
                        // Every later character goes to xnamespace. Any '=' met here is still
                        // caught by the test above and never appended.
                        isAttr = false; // We have made it to the namespace
                    }
                    else if (isAttr) // Still Reading xmlns:::: this part is the prefix...
                    {
                        if (prefix == null)
                        {
                            prefix = ""; // set default...
                        }
                        // ASCII upper-case letters become lower case by adding 32, for example 'A'
                        // (65) becomes 'a' (97). Lower-case letters and digits are kept. Any other
                        // character, such as '-' or '_', ends the loop, and if that happens before
                        // '=' the input is rejected below.
                        if (lc >= 'A' && lc <= 'Z')
                        {
                            prefix += (char)(lc + 32); // turn upper into lower case...
                        }
                        else if ((lc >= 'a' && lc <= 'z') || (lc >= '0' && lc <= '9'))
                        {
                            prefix += lc;
                        }
                        else
                            break;
                    }
                    else // we are reading the namespace aka. xnamespace
                    {
                        if (xnamespace == null)
                        {
                            xnamespace = ""; // default value
                        }
                        xnamespace += lc + "";
                    }
                    #endregion
                }
            }

            // The input is rejected when either the prefix or the namespace was never started.
            // Examples are "xmlns:=x", where '=' comes first, and "xmlns:a=", where nothing
            // follows '='. On success, xmlnsDecl is rebuilt in canonical form: the prefix in lower
            // case and the namespace wrapped in double quotes.
            if (prefix == null || xnamespace == null)
            {
                Reset();
            }
            else
                this.xmlnsDecl = "xmlns:" + prefix + "=\"" + xnamespace + "\"";
        }

        /// <summary>
        /// Builds a declaration from separate parts and returns it. It returns null, with all
        /// fields cleared, if either part is empty. Unlike Split, it keeps the prefix's case as
        /// given.
        /// </summary>
        public string Combine(string prefix, string xnamespace)
        {
            Reset();
            if (FormatterUtil.IsEmpty(prefix) || FormatterUtil.IsEmpty(xnamespace))
                return null;
            this.prefix = prefix;
            this.xnamespace = xnamespace;
            this.xmlnsDecl = "xmlns:" + prefix + "=\"" + xnamespace + "\"";
            return xmlnsDecl;
        }

        /// <summary>
        /// Clears all three fields together, which keeps the all-set-or-all-null rule.
        /// </summary>
        private void Reset()
        {
            this.prefix = null;
            this.xnamespace = null;
            this.xmlnsDecl = null;
        }
    }

    #endregion
}
