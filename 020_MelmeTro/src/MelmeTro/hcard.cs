/*
 * Item formatter that renders an item's contact attributes as an hCard microformat block: name,
 * photo, organization, emails, addresses, phones, messaging links and tags. Each part is written
 * only when present and is HTML-encoded first. Repeated fields are read by index up to their
 * attribute count. The name link reuses hcalendar.IsSafeUrl to decide whether url is kept.
 */
using System.CodeDom;
using System.CodeDom.Compiler;

using System.Web;



namespace MelmeTro
{
	namespace ItemFormatters
	{
        public class hcard : RSBItemFormatter { 

           public string Info()
            {
string v_result = "";
v_result = v_result +"<rsb:info title='[item.* | hcard()]' desc='Returns an HCard of the specified item.'>" +
                        "<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />"+
                        "<input name='given-name' desc='Given name.' required=true />" +
						"<input name='additional-name' desc='Middle name.' />" +
						"<input name='family-name' desc='Family name.' />" +
                        "<input name='tags#' desc='Tags for the hcard.' />" +

						"<input name='photo-url' desc='The URL to a photo.' />" +

                        "<input name='org' desc='The organization name.' />" +

                        "<input name='email#' desc='The email addresses of the contact.' />" +

                        "<input name='street-address#' desc='The street address for each address entry.' />" +
                        "<input name='locality#' desc='The locality, or city, of each address entry.' />" +
                        "<input name='region#' desc='The region, or state, of each address entry.' />" +
                        "<input name='postal-code#' desc='The postal code, or zip code, of each address entry.' />" +
                        "<input name='country-name#' desc='The country name of each address entry.' />" +

                        "<input name='tel#' desc='The telephone numbers of the hcard.' />" +

                        "<input name='aim' desc='Aol Instant Messenger.' />" +
                        "<input name='yim' desc='Yahoo Instance Messenger.' />" +
                        "<input name='skype' desc='Skype VOIP.' />" +
                        "<input name='jabber' desc='Jabber XMPP Protocol.' />" +
                        "<input name='msn' desc='MSN Instance Messenger.' />" +
                        "<input name='icq' desc='ICQ Messenger.' />" +
                        "<output desc='The HCard.'/>" +
                      "</rsb:info>";
            return v_result;
            }

            public string FormatItem(RSBItem item, string[] param)
            {
                string result = "<div class=\"vcard\" id=\"";

                string given_name = item.GetAttr("given-name");
                string add_name = item.GetAttr("additional-name");
                string family_name = item.GetAttr("family-name");

                string divid = "hcard";
                // The div id joins the present name parts with hyphens, so given Ann and family
                // Lee give hcard-Ann-Lee. Unlike hcalendar, spaces inside a part are kept, and the
                // whole id is attribute-encoded afterwards.
                if (IsValid (given_name))
                	divid += "-" + given_name;

                if (IsValid (add_name))
                	divid += "-" + add_name;

                if (IsValid (family_name))
                	divid += "-" + family_name;


                result += (HttpUtility.HtmlAttributeEncode (divid) + "\">\n"); //Begin HCard

				//Picture
				string photo_url = item.GetAttr("photo-url");
				if (IsValid (photo_url))
                	result += "<img src=\"" + HttpUtility.HtmlAttributeEncode (photo_url) + "\" class=\"photo\"/>";



				//Name Start
				string nameurl = item.GetAttr("url");
				// A url that fails IsSafeUrl becomes an empty string, which IsValid treats as
				// absent, so the name falls back to a plain span.
				if (IsValid (nameurl) && !hcalendar.IsSafeUrl (nameurl))
					nameurl = "";


				// The opening here and the closing after the name parts use the same test, so the
				// anchor or span is always closed by its matching tag.
				if (IsValid (nameurl))
					result += "<a class=\"url fn n\" href=\"" + HttpUtility.HtmlAttributeEncode (nameurl) + "\">\n";
				else
					result += "<span class=\"fn n\">\n";

                if (IsValid (given_name))
                	result += "<span class=\"given-name\">" + HttpUtility.HtmlEncode (given_name) + "</span>\n";

                if (IsValid (add_name))
                	result += "<span class=\"additional-name\">" + HttpUtility.HtmlEncode (add_name) + "</span>\n";

                if (IsValid (family_name))
                	result += "<span class=\"family-name\">" + HttpUtility.HtmlEncode (family_name) + "</span>\n";

				if (IsValid (nameurl))
					result += "</a>\n";
				else
					result += "</span>\n";

				//Name End



				//Organization
				string org = item.GetAttr("org");
				if (IsValid (org))
	                result += "<div class=\"org\">" + HttpUtility.HtmlEncode (org) + "</div>\n";



				//Email Addresses
				for(int i=0; i < item.GetAttrCount("email"); i++)
				{
					// The count is re-read on each loop test. Each address becomes a mailto link
					// whose text is the same value, encoded once for the attribute and once for
					// the text.
					string email = item.GetAttr("email", i);
					result += "<a class=\"email\" href=\"mailto:" + HttpUtility.HtmlAttributeEncode (email) + "\">" + HttpUtility.HtmlEncode (email) + "</a>\n";
				}

				//Mailing Addresses
				for(int i=0; i < item.GetAttrCount("street-address"); i++)
				{
					// Every address part is fetched at the same index i, so parts pair up by
					// position. The number of adr blocks follows the street-address count alone,
					// so locality or other values past that count are never shown.
					string street = item.GetAttr("street-address", i);
					string locality = item.GetAttr("locality", i);
					string region = item.GetAttr("region", i);
					string postal = item.GetAttr("postal-code", i);
					string country = item.GetAttr("country-name", i);
					result += "<div class=\"adr\">\n";
					if (IsValid (street))
					{
						result += "<div class=\"street-address\">" + HttpUtility.HtmlEncode (street) + "</div>\n";

					}
					if (IsValid (locality))
					{
						result += "<div class=\"locality\">" + HttpUtility.HtmlEncode (locality) + "</div>";
					}
					if (IsValid (region))
					{
						// Each separator is written with the part it precedes, so a full entry
						// reads locality, region postal, and a missing region also drops its
						// comma.
						result += ", <div class=\"region\">" + HttpUtility.HtmlEncode (region) + "</div>";
					}
					if (IsValid (postal))
					{
						result += " <div class=\"postal-code\">" + HttpUtility.HtmlEncode (postal) + "</div>";
					}
					result += "\n";
					if (IsValid (country))
					{
						result += "<div class=\"country-name\">" + HttpUtility.HtmlEncode (country) + "</div>\n";
					}
					result += "</div>\n";
				}


				//Phone numbers
				for(int i=0; i < item.GetAttrCount("tel"); i++)
				{
					// One div per telephone value, in attribute index order.
					result += "<div class=\"tel\">" + HttpUtility.HtmlEncode (item.GetAttr("tel", i)) + "</div>\n";
				}




				//Instant Messaging
				string aim = item.GetAttr("aim");
				string yim = item.GetAttr("yim");
				string skype = item.GetAttr("skype");
				string jabber = item.GetAttr("jabber");
				string msn = item.GetAttr("msn");
				string icq = item.GetAttr("icq");


				// Each messenger handle is attribute-encoded and placed into that service's link
				// format; an absent handle produces no link.
				if (IsValid (aim))
					result += "<a class=\"url\" href=\"aim:goim?screenname=" + HttpUtility.HtmlAttributeEncode (aim) + "\">AIM</a>\n";

				if (IsValid (yim))
					result += "<a class=\"url\" href=\"ymsgr:sendIM?" + HttpUtility.HtmlAttributeEncode (yim) + "\">YIM</a>\n";

				if (IsValid (skype))
					result += "<a class=\"url\" href=\"skype:" + HttpUtility.HtmlAttributeEncode (skype) + "?call\">Skype</a>\n";

				if (IsValid (jabber))
					result += "<a class=\"url\" href=\"xmpp:" + HttpUtility.HtmlAttributeEncode (jabber) + "\">Jabber</a>\n";

				if (IsValid (msn))
					result += "<a class=\"url\" href=\"msnim:chat?contact=" + HttpUtility.HtmlAttributeEncode (msn) + "\">MSN</a>\n";

				if (IsValid (icq))
					result += "<a class=\"url\" type=\"application/x-icq\" href=\"http://www.icq.com/people/cmd.php?uin=" + HttpUtility.HtmlAttributeEncode (icq) + "&action=message"+"\">ICQ</a>\n";




				//Tags
				int numtags = item.GetAttrCount("tags");
				// Same tag rendering as hcalendar: each tag is followed by one space inside a
				// single tags div.
				if (numtags > 0)
				{
					result += "<div class=\"tags\">";
					for(int i=0; i < numtags; i++)
					{
						result = result + HttpUtility.HtmlEncode (item.GetAttr("tags", i)) + " ";
					}
					result += "</div>\n";
                }

                // Closes the vcard div opened at the start.
                result += "</div>\n";


                return result;
            }

            /// <summary>
            /// Null and empty both count as absent, so an empty attribute is treated as if it were
            /// not set.
            /// </summary>
            private static bool IsValid(string value)
            {
                return !string.IsNullOrEmpty(value);
            }

	}
	}
}
