using System;

namespace QuadeRix
{
	/// <summary>
	/// One alarm (VALARM) of a CalDAV calendar item: its action (0 audio, 1 display, 2 email),
	/// trigger, repeat count and interval, and the text, attendee and attachment it carries.
	/// </summary>
	internal sealed class CalendarAlarm
	{
		private int action;
		private string trigger = "";
		private string duration = "";
		private int repeatCount;
		private string summary = "";
		private string description = "";
		private string attendee = "";
		private string attachment = "";
		private string formatType = "";

		public CalendarAlarm()
		{
		}

		public CalendarAlarm(string trigger, int action)
		{
			this.trigger = EncodingHelper.NullToEmptyString(trigger);
			this.action = action;
		}

		public int GetAction() { return action; }
		public void SetAction(int value) { action = value; }
		public string GetTrigger() { return trigger; }
		public void SetTrigger(string value) { trigger = EncodingHelper.NullToEmptyString(value); }
		public string GetDuration() { return duration; }
		public void SetDuration(string value) { duration = EncodingHelper.NullToEmptyString(value); }
		public int GetRepeatCount() { return repeatCount; }
		public void SetRepeatCount(int value) { repeatCount = value; }
		public string GetSummary() { return summary; }
		public void SetSummary(string value) { summary = EncodingHelper.NullToEmptyString(value); }
		public string GetDescription() { return description; }
		public void SetDescription(string value) { description = EncodingHelper.NullToEmptyString(value); }
		public string GetAttendee() { return attendee; }
		public void SetAttendee(string value) { attendee = EncodingHelper.NullToEmptyString(value); }
		public string GetAttachment() { return attachment; }
		public void SetAttachment(string value) { attachment = EncodingHelper.NullToEmptyString(value); }
		public string GetFormatType() { return formatType; }
		public void SetFormatType(string value) { formatType = EncodingHelper.NullToEmptyString(value); }
		/// <summary>A string of the given resources by its name; the last two arguments are not used.</summary>
		internal static string GetResourceString<T0, T1>(T1 resources, T0 name, char key1, int key2) where T0 : class where T1 : System.Resources.ResourceManager { return resources.GetString((string)(object)name); }
	}
}
