/*
 * Item formatter that renders an item's event attributes as an hCalendar microformat block,
 * HTML-encoding each value before it goes into text or an attribute. Each part is written only
 * when its attribute is non-empty. A url accepted by IsSafeUrl wraps the dates, summary and
 * location in one link. The hcard formatter also calls IsSafeUrl for its name link.
 */
using System;




using System.CodeDom;
using System.CodeDom.Compiler;

using System.Web;


using System.ComponentModel;

using MelmeTro;

namespace MelmeTro
{
	namespace ItemFormatters
	{
        public class hcalendar : RSBItemFormatter { 

           public string Info()
            {
string v_result = "";
v_result = v_result +"<rsb:info title='[item.* | hcalendar()]' desc='Returns an HCalendar of the specified item.'>" +
                        "<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />"+
                        "<input name='start' desc='The starting date. (ISO Format)' required=true />" +
						"<input name='summary' desc='Summary of the event. (ISO Format)' required=true />" +
						"<input name='end' desc='The ending date.' required=true />" +
                        "<input name='location' desc='The location of the event.' />" +
						"<input name='url' desc='The url of the event.' />" +
                        "<input name='description' desc='Description of the event.' />" +
                        "<input name='tags#' desc='Tags for the event.' />" +
                        "<output desc='The HCalendar.'/>" +
                      "</rsb:info>";
            return v_result;
            }

            public string FormatItem(RSBItem item, string[] param)
            {
                string result = "<div id=\"hcalendar";


                string cal_summary = item.GetAttr("summary");
                // Spaces become hyphens before encoding, so a summary of "Team Lunch" gives the id
                // hcalendar-Team-Lunch; without a summary the id is just hcalendar.
                if (IsValid (cal_summary))
                	result += "-" + HttpUtility.HtmlAttributeEncode (cal_summary.Replace (' ', '-'));
                result += "\" class=\"vevent\">\n";

                string cal_url = item.GetAttr("url");
                // A url rejected by IsSafeUrl is set to null, so no link is written.
                if (IsValid (cal_url) && !IsSafeUrl (cal_url))
                    cal_url = null;
                if (IsValid (cal_url))
	                result += "<a href=\"" + HttpUtility.HtmlAttributeEncode (cal_url) + "\" class=\"url\">\n";

				string cal_start = item.GetAttr("start");
				string cal_end = item.GetAttr("end");

                if (IsValid (cal_start))
                    result += "<abbr title=\"" + HttpUtility.HtmlAttributeEncode (cal_start) + "\" class=\"dtstart\">" + HttpUtility.HtmlEncode (cal_start) + "</abbr>\n";

                if (IsValid (cal_end))
	                result += "<abbr title=\"" + HttpUtility.HtmlAttributeEncode (cal_end) + "\" class=\"dtend\">" + HttpUtility.HtmlEncode (cal_end) + "</abbr>\n";
	                
                if (IsValid (cal_summary))
					result += "<span class=\"summary\">" + HttpUtility.HtmlEncode (cal_summary) + "</span>\n";
					                
                string cal_loc = item.GetAttr("location");
                if (IsValid (cal_loc))
	                result += "<span class=\"location\">" + HttpUtility.HtmlEncode (cal_loc) + "</span>\n";
	                
           
                
                // Uses the same test as the opening anchor, so the link is closed exactly when it
                // was opened.
                if (IsValid (cal_url))
                    result += "</a>\n";

                string cal_description = item.GetAttr("description");
                if (IsValid (cal_description))
	                result += "<div class=\"description\">" + HttpUtility.HtmlEncode (cal_description) + "</div>\n";

				// Tags are read by index up to their count, and each one is followed by a single
				// space.
				int numtags = item.GetAttrCount("tags");
				if (numtags > 0)
				{
					result += "<div class=\"tags\">";
					for(int i=0; i < numtags; i++)
					{
						result = result + HttpUtility.HtmlEncode (item.GetAttr("tags", i)) + " ";
					}
					result += "</div>\n";
                }

                result += "</div>\n";

                return result;
            }

            private static bool IsValid(string value)
            {
                return !string.IsNullOrEmpty(value);
            }

            internal static bool IsSafeUrl(string value)
            {
                string url = "";
                foreach (char c in value)
                    if (c > ' ') url += c;
                int colon = url.IndexOf(':');
                if (colon < 0 || url.IndexOfAny(new char[] { '/', '?', '#' }, 0, colon) >= 0)
                    return true;
                string scheme = url.Substring(0, colon).ToLowerInvariant();
                return scheme == "http" || scheme == "https" || scheme == "ftp" || scheme == "mailto";
            }

	}
	}
}
