/*
 * Serves the log object: reading info, error or warning returns the last message set under that
 * name, and setting one both stores it and writes it to the session's logger.
 */
using System;
using System.Collections;
using MelmeTro;

namespace EltaFen
{
	/// <summary>
	/// rsb:log object
	/// </summary>
	internal sealed class LogMessageHandler : AttributeAccessor
	{
		internal Logger Sink = null;
		internal BusContext Context = null;

		internal string InfoMessage = "";
		internal string ErrorMessage = "";
		internal string WarningMessage = "";
		
		public static string LogKey = "_log";
		public LogMessageHandler(BusContext vm)
		{
			this.DynamicTempName = LogKey;
			Context = vm;
		}

		public override FeedData Clone(string name, bool bCaseSensitive)
		{
			// Returns itself, so every clone shares the same stored messages and sink.
			return this;
		}

		public override string GetAttr(string name, bool bCaseSensitive)
		{
			if (String.Compare(name, "info", true) == 0)
			{
				return InfoMessage;
			}
			else if (String.Compare(name, "error", true) == 0)
			{
				return ErrorMessage;
			}
			else if (name.ToLower().Equals("warning"))
			{
				return WarningMessage;
			}
			return null;
		}

		public override void SetAttr(string name, string val)
		{
			// The sink is taken from the context's session on the first write. While the session
			// is null the value is neither stored nor logged, and unknown names are ignored.
			if (Sink == null)
			{
				Sink = Context.Session;
			}
			if (Sink != null)
			{
				if (String.Compare(name, "info", true) == 0)
				{
					InfoMessage = val;
					Sink.WriteLog(Context.Options.T, "info", val);
				}
				else if (String.Compare(name, "error", true) == 0)
				{
					ErrorMessage = val;
					Sink.WriteLog(Context.Options.T, "error", val);
				}
				else if (String.Compare(name, "warning", true) == 0)
				{
					WarningMessage = val;
					Sink.WriteLog(Context.Options.T, "warning", val);
				}
			}
		}

		public override ObjectList GetEmptyList(string name, bool bCaseSensitive)
		{
			ArrayList list = new ObjectList();

			// The list is fixed, whatever name is passed.
			list.Add("error");
			list.Add("info");
			list.Add("warning");
		
			return list as ObjectList;
		}
	}
}
