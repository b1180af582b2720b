/*
 * Turns a feed into iCalendar text. FeedStart writes the VCALENDAR header, taking the calendar
 * name and description from the meta item's first title and description. FormatItem writes one
 * VEVENT for each item that has a pubDate, and FeedEnd writes the closing END:VCALENDAR line. The
 * three outputs form one calendar only when they are emitted in that order. Every property passes
 * through CreateContentLine, which ends it with CRLF and folds long lines.
 */
using System;
using System.Text;
using Formattersu;
using MelmeTro;
using MelmeTro.ItemFormatters;

namespace MelmeTro.FeedFormatters
{
	public class ICalendarFormatter:GalveMexFormatter
	{
		public string Info()
		{
			string info = "<rsb:info desc='Formats a Feed in the iCalendar format.'><ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>" + "</rsb:info>";
			return info;
		}

		public string FeedStart(RSBItem metaItem, string[] param)
		{
			TextBuilder output = new TextBuilder();
			output.AppendString(CreateContentLine("BEGIN:VCALENDAR"));
			output.AppendString(CreateContentLine("PRODID:-//MelmeTro//MelmeTro//EN"));
			output.AppendString(CreateContentLine("VERSION:2.0"));
			output.AppendString(CreateContentLine("CALSCALE:GREGORIAN"));
			output.AppendString(CreateContentLine("METHOD:PUBLISH"));
			output.AppendString(CreateContentLine("X-WR-CALNAME:" + metaItem.GetAttr("rss:title", 0)));
			output.AppendString(CreateContentLine("X-WR-TIMEZONE:America/New_York"));
			output.AppendString(CreateContentLine("X-WR-CALDESC:" + metaItem.GetAttr("rss:description", 0)));
			string str = output.ToString();
			return str;
		}

		/// <summary>
		/// Turns one property into a content line. Each embedded CRLF pair becomes the two
		/// characters backslash and n. Text over 75 characters is cut into 75-character pieces that
		/// are rejoined with CRLF plus a space, and a final CRLF is added. A line of exactly 75
		/// characters is not folded.
		/// </summary>
		private string CreateContentLine(string linedata)
		{
			linedata = linedata.Replace("\r\n", "\\n");
			if (linedata.Length > 75)
			{
				int sublen = 75;
				// Rounds the piece count up: 160 characters gives (int)(2.133 + 0.999) = 3 pieces
				// of 75, 75 and 10.
				int count = (int)(linedata.Length / 75.0 + 0.999);
				string[] parts = new string[count];
				// This loop consumes linedata until it is empty, so the join below rebuilds it
				// from an empty string.
				for (int i = 0; linedata.Length > 0; i++)
				{
					if (linedata.Length < 75)
					{
						sublen = linedata.Length;
					}
					parts[i] = linedata.Substring(0, sublen);
					linedata = linedata.Substring(sublen);
				}
				for (int i = 0; i < parts.Length; i++)
				{
					linedata = linedata + parts[i];
					if (i < parts.Length - 1)
					{
						linedata = linedata + "\r\n ";
					}
				}
			}
			string str = linedata.ToString() + "\r\n";
			return str;
		}

		public string FormatItem(RSBItem item)
		{
			string strDate = item.GetAttr("rss:pubDate");
			// An item without a pubDate produces no output at all, not even an empty VEVENT.
			if (strDate == null)
			{
				return "";
			}
			TextBuilder output = new TextBuilder();
			output.AppendString(CreateContentLine("BEGIN:VEVENT"));
			try
			{
				DateTime dtDate = RSBDate.ParseRssDate(strDate);
				// GetMin takes its argument by ref, so it gets its own parse and dtDate keeps the
				// value that is written out.
				DateTime dtDate1 = RSBDate.ParseRssDate(strDate);
				// A result of 0 writes a DATE-TIME start only; any other result writes an all-day
				// DATE start with a DTEND one day later.
				if (RSBDate.GetMin(ref dtDate1) == 0)
				{
					output.AppendString(CreateContentLine("DTSTART;VALUE=DATE-TIME:" + RSBDate.GetString(dtDate, "")));
				}
				else
				{
					output.AppendString(CreateContentLine("DTSTART;VALUE=DATE:" + RSBDate.GetString(dtDate, "")));
					RSBDate.AddPart(ref dtDate, TimeInterval.Day, 1.0);
					output.AppendString(CreateContentLine("DTEND;VALUE=DATE:" + RSBDate.GetString(dtDate, "")));
				}
			}
			catch (Exception ex)
			{
			}
			// If parsing or formatting throws, the event goes on without DTSTART or DTEND.
			// DTSTAMP, CREATED and LAST-MODIFIED all take the current time at the moment each item
			// is formatted.
			output.AppendString(CreateContentLine("DTSTAMP:" + RSBDate.GetString(RSBDate.Now, "")));
			string str = item.GetAttr("rss:guid");
			if (str != null)
			{
				output.AppendString(CreateContentLine("UID:" + str));
			}
			str = item.GetAttr("rss:link");
			if (str != null)
			{
				output.AppendString(CreateContentLine("LINK:" + str));
			}
			str = item.GetAttr("rss:author");
			if (str != null)
			{
				output.AppendString(CreateContentLine("ORGANIZER:" + str));
				output.AppendString(CreateContentLine("CONTACT:" + str));
			}
			str = item.GetAttr("rss:category");
			if (str != null)
			{
				output.AppendString(CreateContentLine("CATEGORIES:" + item.GetAttr("rss:category")));
			}
			str = item.GetAttr("rss:enclosure@url");
			if (str != null)
			{
				// A missing enclosure type concatenates as an empty string, giving FMTYPE=:
				// followed by the url.
				output.AppendString(CreateContentLine("ATTACH;FMTYPE=" + item.GetAttr("rss:enclosure@type") + ":" + str));
			}
			output.AppendString(CreateContentLine("CLASS:PUBLIC"));
			output.AppendString(CreateContentLine("CREATED:" + RSBDate.GetString(RSBDate.Now, "")));
			output.AppendString(CreateContentLine("DESCRIPTION:" + item.GetAttr("rss:description")));
			output.AppendString(CreateContentLine("LAST-MODIFIED:" + RSBDate.GetString(RSBDate.Now, "")));
			output.AppendString(CreateContentLine("SEQUENCE:0"));
			output.AppendString(CreateContentLine("STATUS:CONFIRMED"));
			output.AppendString(CreateContentLine("SUMMARY:" + item.GetAttr("rss:title")));
			output.AppendString(CreateContentLine("TRANSP:TRANSPARENT"));
			output.AppendString(CreateContentLine("END:VEVENT"));
			string tmp = output.ToString();
			return tmp;
		}

		public string FeedEnd()
		{
			string tmp = CreateContentLine("END:VCALENDAR");
			return tmp;
		}
	}
}
