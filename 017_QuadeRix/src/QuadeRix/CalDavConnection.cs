using System;
using System.Collections;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// The CalDAV client component that DavSessionWrapper and StreamAdapter create: the fields of
	/// one calendar item (event, to-do, journal or free/busy), its alarms, recurrence, time zone and
	/// custom properties, written to and read from iCalendar text, and the CalDAV requests (get,
	/// put, delete, copy, move, lock, unlock, options, calendar and free/busy reports, make
	/// calendar) on top of the WebDAV requests of DavConnection. Several of its members hide
	/// DavConnection's under the same names (the wrappers reach DavConnection's through a cast).
	/// </summary>
	internal class CalDavConnection : DavConnection
	{
		private static readonly string[] ComponentNames = { "VEVENT", "VTODO", "VJOURNAL", "VFREEBUSY" };
		private static readonly string[] AlarmActions = { "AUDIO", "DISPLAY", "EMAIL" };

		// The fields of the calendar item.
		private string attendees = "";
		private string categories = "";
		private string classification = "";
		private string completed = "";
		private string created = "";
		private string description = "";
		private string displayName = "";
		private string dueDate = "";
		private string duration = "";
		private string endDate = "";
		private string lastModified = "";
		private string location = "";
		private string organizer = "";
		private string startDate = "";
		private string status = "";
		private string summary = "";
		private string timestamp = "";
		private string transparency = "";
		private string uid = "";
		private string itemUrl = "";
		private int eventType;

		// The request settings.
		private int bufferSize;
		private int timeout;

		// The parts of the item and of the reports.
		private ArrayList alarms = new ArrayList();
		private ArrayList customProperties = new ArrayList();
		private ArrayList freeBusy = new ArrayList();
		private ServerSettings lockSettings = new ServerSettings();
		private ConnectionInfo3 recurrence = new ConnectionInfo3();
		private EventRecord reportFilter = new EventRecord();
		private TimeZoneComponent timeZone = new TimeZoneComponent();

		public CalDavConnection(object owner, object context) : base(owner, context)
		{
		}

		/// <summary>Writes one iCalendar content line (NAME:value) when the value is not empty.</summary>
		public static void AppendProperty(TextBuffer2 buffer, string name, string value)
		{
			if (value == null || value.Length == 0)
			{
				return;
			}
			buffer.Append(name + ":" + value + "\r\n");
		}

		// The fields, under the names the wrappers call.
		public string GetAttendees() { return attendees; }
		public void SetAttendees(string value) { attendees = EncodingHelper.NullToEmptyString(value); }
		public string GetCategories() { return categories; }
		public void SetCategories(string value) { categories = EncodingHelper.NullToEmptyString(value); }
		public string GetClass() { return classification; }
		public new void PutResource(string value) { classification = EncodingHelper.NullToEmptyString(value); }
		public string GetCompleted() { return completed; }
		public void SetCompleted(string value) { completed = EncodingHelper.NullToEmptyString(value); }
		public string GetCreated() { return created; }
		public void SetCreated(string value) { created = EncodingHelper.NullToEmptyString(value); }
		public string GetDescription() { return description; }
		public void SetDescription(string value) { description = EncodingHelper.NullToEmptyString(value); }
		public string GetDisplayName() { return displayName; }
		public void SetDisplayName(string value) { displayName = EncodingHelper.NullToEmptyString(value); }
		public string GetDuration() { return dueDate; }
		public void SetDueDate(string value) { dueDate = EncodingHelper.NullToEmptyString(value); }
		public string GetDtEnd() { return duration; }
		public new void MakeCollection(string value) { duration = EncodingHelper.NullToEmptyString(value); }
		public string GetTimeRangeStart() { return endDate; }
		public void SetEndDate(string value) { endDate = EncodingHelper.NullToEmptyString(value); }
		public string GetLastModified() { return lastModified; }
		public void SetLastModified(string value) { lastModified = EncodingHelper.NullToEmptyString(value); }
		public string GetLocation() { return location; }
		public void SetLocation(string value) { location = EncodingHelper.NullToEmptyString(value); }
		public string GetOrganizer() { return organizer; }
		public void SetOrganizer(string value) { organizer = EncodingHelper.NullToEmptyString(value); }
		public string GetDtStart() { return startDate; }
		public void SetStartDate(string value) { startDate = EncodingHelper.NullToEmptyString(value); }
		public string GetStatus() { return status; }
		public void SetStatus(string value) { status = EncodingHelper.NullToEmptyString(value); }
		public string GetSummary() { return summary; }
		public void SetSummary(string value) { summary = EncodingHelper.NullToEmptyString(value); }
		public string GetDtStamp() { return timestamp; }
		public new void PatchProperties(string value) { timestamp = EncodingHelper.NullToEmptyString(value); }
		public string GetTransparency() { return transparency; }
		public new void Lock(string value) { transparency = EncodingHelper.NullToEmptyString(value); }
		public string GetUid() { return uid; }
		public void SetUid(string value) { uid = EncodingHelper.NullToEmptyString(value); }
		public string GetUrlValue() { return itemUrl; }
		public int GetEventType() { return eventType; }
		public void SetEventType(int value) { eventType = value; }

		// The request settings (the user, password, depth, principal URL and lock are DavConnection's).
		public int GetBufferSize() { return bufferSize; }
		public void k(int value) { bufferSize = value; }
		public new int GetSourcePath() { return timeout; }
		public void I(int value) { timeout = value; }

		// The parts of the item and of the reports.
		public ArrayList GetAlarms() { return alarms; }
		public new ArrayList GetDepth() { return customProperties; }
		public ArrayList GetFreeBusy() { return freeBusy; }
		public ServerSettings GetLockSettings() { return lockSettings; }
		public void SetLockSettings(ServerSettings value) { lockSettings = value; value.Apply(this); }
		public new ConnectionInfo3 GetLockOwner() { return recurrence; }
		public void SetRecurrence(ConnectionInfo3 value) { recurrence = value; }
		public new EventRecord GetNamespaceList() { return reportFilter; }
		public void SetReportFilter(EventRecord value) { reportFilter = value; }
		public new TimeZoneComponent U() { return timeZone; }
		public void SetTimeZone(TimeZoneComponent value) { timeZone = value; }
		public void AddCustomProperty(string name, string value) { customProperties.Add(new CalendarField(name, value)); }

		/// <summary>Clears the item, its parts and the request settings.</summary>
		public new void Reset()
		{
			ResetToDefaults();
			SetCalendarText("");
		}

		/// <summary>The item as iCalendar text (a VCALENDAR holding the time zone and the item).</summary>
		public string ExportCalendar()
		{
			TextBuffer2 buffer = new TextBuffer2();
			string component = ComponentNames[eventType >= 0 && eventType < ComponentNames.Length ? eventType : 0];
			AppendProperty(buffer, "BEGIN", "VCALENDAR");
			AppendProperty(buffer, "VERSION", "2.0");
			AppendProperty(buffer, "PRODID", "-//QuadeRix//CalDAV//EN");
			string zone = timeZone.Serialize();
			if (zone.Length > 0)
			{
				buffer.Append(zone);
			}
			AppendProperty(buffer, "BEGIN", component);
			AppendProperty(buffer, "UID", uid);
			AppendProperty(buffer, "DTSTAMP", timestamp);
			AppendProperty(buffer, "DTSTART", startDate);
			AppendProperty(buffer, "DTEND", endDate);
			AppendProperty(buffer, "DUE", dueDate);
			AppendProperty(buffer, "DURATION", duration);
			AppendProperty(buffer, "SUMMARY", summary);
			AppendProperty(buffer, "DESCRIPTION", description);
			AppendProperty(buffer, "LOCATION", location);
			AppendProperty(buffer, "ORGANIZER", organizer);
			foreach (string attendee in attendees.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				AppendProperty(buffer, "ATTENDEE", attendee.Trim());
			}
			AppendProperty(buffer, "CATEGORIES", categories);
			AppendProperty(buffer, "CLASS", classification);
			AppendProperty(buffer, "STATUS", status);
			AppendProperty(buffer, "TRANSP", transparency);
			AppendProperty(buffer, "CREATED", created);
			AppendProperty(buffer, "LAST-MODIFIED", lastModified);
			AppendProperty(buffer, "COMPLETED", completed);
			AppendProperty(buffer, "RDATE", recurrence.GetFirstValue());
			AppendProperty(buffer, "EXDATE", recurrence.GetUserName());
			AppendProperty(buffer, "EXRULE", recurrence.GetSecretValue());
			AppendProperty(buffer, "RECURRENCE-ID", recurrence.GetTokenValue());
			AppendProperty(buffer, "RRULE", recurrence.GetServerName());
			foreach (object item in customProperties)
			{
				CalendarField field = (CalendarField)item;
				string name = field.GetName();
				if (field.GetLabel().Length > 0)
				{
					name = name + ";" + field.GetLabel();
				}
				AppendProperty(buffer, name, field.GetValue());
			}
			foreach (object item in alarms)
			{
				CalendarAlarm alarm = (CalendarAlarm)item;
				AppendProperty(buffer, "BEGIN", "VALARM");
				AppendProperty(buffer, "ACTION", AlarmActions[alarm.GetAction() >= 0 && alarm.GetAction() < AlarmActions.Length ? alarm.GetAction() : 1]);
				AppendProperty(buffer, "TRIGGER", alarm.GetTrigger());
				AppendProperty(buffer, "DURATION", alarm.GetDuration());
				AppendProperty(buffer, "REPEAT", alarm.GetRepeatCount() > 0 ? alarm.GetRepeatCount().ToString() : "");
				AppendProperty(buffer, "SUMMARY", alarm.GetSummary());
				AppendProperty(buffer, "DESCRIPTION", alarm.GetDescription());
				AppendProperty(buffer, "ATTENDEE", alarm.GetAttendee());
				string attachment = alarm.GetAttachment();
				if (attachment.Length > 0)
				{
					AppendProperty(buffer, alarm.GetFormatType().Length > 0 ? "ATTACH;FMTTYPE=" + alarm.GetFormatType() : "ATTACH", attachment);
				}
				AppendProperty(buffer, "END", "VALARM");
			}
			AppendProperty(buffer, "END", component);
			AppendProperty(buffer, "END", "VCALENDAR");
			return buffer.GetText();
		}

		/// <summary>
		/// Reads an item from iCalendar text: the first VEVENT, VTODO, VJOURNAL or VFREEBUSY, its
		/// alarms, and the time zone. Empty text clears the item.
		/// </summary>
		public void SetCalendarText(string text)
		{
			attendees = categories = classification = completed = created = description = "";
			dueDate = duration = endDate = lastModified = location = organizer = startDate = "";
			status = summary = timestamp = transparency = uid = itemUrl = "";
			eventType = 0;
			alarms.Clear();
			customProperties.Clear();
			freeBusy.Clear();
			recurrence.Reset();
			timeZone.Reset();
			text = EncodingHelper.NullToEmptyString(text);
			if (text.Length == 0)
			{
				return;
			}
			// Folded lines continue after a line break and one space or tab.
			string[] lines = text.Replace("\r\n ", "").Replace("\r\n\t", "").Replace("\n ", "").Replace("\n\t", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			StringBuilder xml = new StringBuilder();
			ArrayList open = new ArrayList();
			int itemDepth = -1;
			bool itemRead = false;
			CalendarAlarm alarm = null;
			foreach (string line in lines)
			{
				int colon = line.IndexOf(':');
				if (colon <= 0)
				{
					continue;
				}
				string nameAndParameters = line.Substring(0, colon);
				string value = line.Substring(colon + 1);
				int semicolon = nameAndParameters.IndexOf(';');
				string name = (semicolon < 0 ? nameAndParameters : nameAndParameters.Substring(0, semicolon)).ToUpperInvariant();
				string parameters = semicolon < 0 ? "" : nameAndParameters.Substring(semicolon + 1);
				if (name == "BEGIN")
				{
					string component = value.Trim().ToUpperInvariant();
					open.Add(component);
					xml.Append('<').Append(component).Append('>');
					int index = Array.IndexOf(ComponentNames, component);
					if (index >= 0 && !itemRead && itemDepth < 0)
					{
						eventType = index;
						itemDepth = open.Count;
					}
					else if (component == "VALARM" && itemDepth >= 0)
					{
						alarm = new CalendarAlarm();
					}
					continue;
				}
				if (name == "END")
				{
					if (open.Count > 0)
					{
						xml.Append("</").Append((string)open[open.Count - 1]).Append('>');
						open.RemoveAt(open.Count - 1);
					}
					string component = value.Trim().ToUpperInvariant();
					if (component == "VALARM" && alarm != null)
					{
						alarms.Add(alarm);
						alarm = null;
					}
					else if (itemDepth >= 0 && open.Count < itemDepth)
					{
						itemDepth = -1;
						itemRead = true;
					}
					continue;
				}
				xml.Append('<').Append(name).Append('>').Append(System.Security.SecurityElement.Escape(value)).Append("</").Append(name).Append('>');
				if (alarm != null)
				{
					ReadAlarmProperty(alarm, name, parameters, value);
				}
				else if (itemDepth >= 0 && open.Count == itemDepth)
				{
					ReadItemProperty(name, nameAndParameters, parameters, value);
				}
			}
			while (open.Count > 0)
			{
				xml.Append("</").Append((string)open[open.Count - 1]).Append('>');
				open.RemoveAt(open.Count - 1);
			}
			XmlParser parser = new XmlParser(null, new object());
			parser.Parse(xml.ToString(), true);
			timeZone.Parse(parser);
		}

		private void ReadItemProperty(string name, string nameAndParameters, string parameters, string value)
		{
			switch (name)
			{
				case "UID": uid = value; break;
				case "DTSTAMP": timestamp = value; break;
				case "DTSTART": startDate = value; break;
				case "DTEND": endDate = value; break;
				case "DUE": dueDate = value; break;
				case "DURATION": duration = value; break;
				case "SUMMARY": summary = value; break;
				case "DESCRIPTION": description = value; break;
				case "LOCATION": location = value; break;
				case "ORGANIZER": organizer = value; break;
				case "ATTENDEE": attendees = attendees.Length > 0 ? attendees + "," + value : value; break;
				case "CATEGORIES": categories = value; break;
				case "CLASS": classification = value; break;
				case "STATUS": status = value; break;
				case "TRANSP": transparency = value; break;
				case "CREATED": created = value; break;
				case "LAST-MODIFIED": lastModified = value; break;
				case "COMPLETED": completed = value; break;
				case "URL": itemUrl = value; break;
				case "RDATE": recurrence.SetFirstValue(value); break;
				case "EXDATE": recurrence.SetUserName(value); break;
				case "EXRULE": recurrence.SetSecretValue(value); break;
				case "RECURRENCE-ID": recurrence.SetTokenValue(value); break;
				case "RRULE": recurrence.SetServerName(value); break;
				case "FREEBUSY":
					string type = "";
					foreach (string parameter in parameters.Split(';'))
					{
						if (parameter.StartsWith("FBTYPE=", StringComparison.OrdinalIgnoreCase))
						{
							type = parameter.Substring(7);
						}
					}
					foreach (string range in value.Split(','))
					{
						freeBusy.Add(new ValuePair(range, type));
					}
					break;
				default:
					customProperties.Add(new CalendarField(name, value, parameters));
					break;
			}
		}

		private static void ReadAlarmProperty(CalendarAlarm alarm, string name, string parameters, string value)
		{
			switch (name)
			{
				case "ACTION": alarm.SetAction(Array.IndexOf(AlarmActions, value.Trim().ToUpperInvariant())); break;
				case "TRIGGER": alarm.SetTrigger(value); break;
				case "DURATION": alarm.SetDuration(value); break;
				case "REPEAT": int repeat; alarm.SetRepeatCount(int.TryParse(value, out repeat) ? repeat : 0); break;
				case "SUMMARY": alarm.SetSummary(value); break;
				case "DESCRIPTION": alarm.SetDescription(value); break;
				case "ATTENDEE": alarm.SetAttendee(value); break;
				case "ATTACH":
					alarm.SetAttachment(value);
					foreach (string parameter in parameters.Split(';'))
					{
						if (parameter.StartsWith("FMTTYPE=", StringComparison.OrdinalIgnoreCase))
						{
							alarm.SetFormatType(parameter.Substring(8));
						}
					}
					break;
			}
		}

		// The requests.

		/// <summary>Gets the item at the URL and reads it.</summary>
		public void sY(string url)
		{
			PushState();
			SetExtraHeaders(CreateRequestWriter().ToText());
			DoGet(url);
			SetCalendarText(EncodingHelper.DecodeBytesToText(GetReceivedBytes()));
			itemUrl = url;
		}

		/// <summary>Puts the item (ExportCalendar) at the URL.</summary>
		public new void GetPropertyValue(string url)
		{
			PushState();
			TextBuffer3 headers = CreateRequestWriter();
			if (GetLockToken().Length > 0)
			{
				headers.AppendString("If: (<").AppendString(GetLockToken()).AppendString(">)\r\n");
			}
			SetExtraHeaders(headers.ToText());
			Qd("text/calendar; charset=utf-8");
			SetRequestPostData(Encoding.UTF8.GetBytes(ExportCalendar()));
			try
			{
				DoPut(url);
			}
			finally
			{
				SetRequestPostData(SessionBase.emptyBytes);
			}
		}

		/// <summary>Deletes the item at the URL.</summary>
		public void PutCalendarBody(string url)
		{
			DeleteResource(url);
		}

		/// <summary>Makes a calendar collection at the URL, named by the display name.</summary>
		public void CreateCalendar(string url)
		{
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><C:mkcalendar xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:caldav\"><D:set><D:prop>"
				+ (displayName.Length > 0 ? "<D:displayname>" + System.Security.SecurityElement.Escape(displayName) + "</D:displayname>" : "")
				+ (description.Length > 0 ? "<C:calendar-description>" + System.Security.SecurityElement.Escape(description) + "</C:calendar-description>" : "")
				+ "</D:prop></D:set></C:mkcalendar>";
			SendDavRequest(url, "MKCALENDAR", body);
		}

		/// <summary>Asks the server which methods and features the URL supports.</summary>
		public void RequestOptions(string url)
		{
			PushState();
			SetExtraHeaders(CreateRequestWriter().ToText());
			SetHttpVerb("OPTIONS");
			try
			{
				DoGet(url);
			}
			finally
			{
				SetHttpVerb("");
			}
		}

		/// <summary>
		/// Sends a calendar-query report for the items of the component the event type names,
		/// within the filter's time range, and reads the first item returned.
		/// </summary>
		public void QueryCalendar(string url)
		{
			string component = ComponentNames[eventType >= 0 && eventType < ComponentNames.Length ? eventType : 0];
			string range = "";
			if (reportFilter.GetNote().Length > 0 || reportFilter.GetFirstLine().Length > 0)
			{
				range = "<C:time-range" + (reportFilter.GetNote().Length > 0 ? " start=\"" + reportFilter.GetNote() + "\"" : "")
					+ (reportFilter.GetFirstLine().Length > 0 ? " end=\"" + reportFilter.GetFirstLine() + "\"" : "") + "/>";
			}
			string uidFilter = reportFilter.GetSecondLine().Length > 0
				? "<C:prop-filter name=\"UID\"><C:text-match>" + System.Security.SecurityElement.Escape(reportFilter.GetSecondLine()) + "</C:text-match></C:prop-filter>" : "";
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><C:calendar-query xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:caldav\"><D:prop><D:getetag/>"
				+ (reportFilter.IsEnabled() ? "<C:calendar-data/>" : "")
				+ "</D:prop><C:filter><C:comp-filter name=\"VCALENDAR\"><C:comp-filter name=\"" + component + "\">" + range + uidFilter
				+ "</C:comp-filter></C:comp-filter></C:filter></C:calendar-query>";
			SendDavRequest(url, "REPORT", body);
			ReadFirstCalendarData();
		}

		/// <summary>Sends a free-busy-query report for the filter's time range and reads the periods.</summary>
		public void QueryFreeBusy(string url)
		{
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><C:free-busy-query xmlns:C=\"urn:ietf:params:xml:ns:caldav\"><C:time-range start=\""
				+ reportFilter.GetNote() + "\" end=\"" + reportFilter.GetFirstLine() + "\"/></C:free-busy-query>";
			SendDavRequest(url, "REPORT", body);
			SetCalendarText(EncodingHelper.DecodeBytesToText(GetReceivedBytes()));
		}

		/// <summary>Locks the URL with the lock settings (DavConnection's LOCK).</summary>
		public void ImportCalendarBody(string url)
		{
			base.Lock(url);
		}

		/// <summary>Releases the lock token's lock on the URL.</summary>
		public void ImportCalendarXml(string url)
		{
			Unlock(url);
		}

		/// <summary>Copies the item at the source URL to the destination URL.</summary>
		public void y(string source, string destination)
		{
			CopyResource(source, destination);
		}

		/// <summary>Moves the item at the source URL to the destination URL.</summary>
		public void n(string source, string destination)
		{
			MoveResource(source, destination);
		}

		/// <summary>Reads the first calendar-data of a multistatus response.</summary>
		private void ReadFirstCalendarData()
		{
			string response = EncodingHelper.DecodeBytesToText(GetReceivedBytes());
			int begin = response.IndexOf("BEGIN:VCALENDAR", StringComparison.Ordinal);
			int end = response.IndexOf("END:VCALENDAR", StringComparison.Ordinal);
			if (begin < 0 || end < begin)
			{
				return;
			}
			string text = response.Substring(begin, end - begin + "END:VCALENDAR".Length);
			SetCalendarText(text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&"));
		}
	}
}
