/*
 * Sends a notification through each channel the loaded settings switch on: an email, by handing
 * the caller's whole input item to appSendEmail, and an application event-log entry through
 * sysWriteEventLog. LoadSettings fetches a single settings item from a feed and is also what
 * SendEmail calls for its SMTP settings. Any exception from loading settings or from either
 * channel is logged through the log service rather than rethrown.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	public class Notify : RSBOperation
	{	
		internal sealed class Workspace {
			internal int[] Indexes;
			internal int Position;
		}
		public string Info() {
            return "<rsb:info desc='Sends notifications.'>" +
                "  <input name='Subject' description='The subject to send.'/>" +
                "  <input name='Message' description='The message to send.' required='true'/>" +
                "</rsb:info>";
		}	
		
		public void Exec(RSBContext context) {			
			try {
				RSBItem settings = LoadSettings(context);
                // The false default in ParseBool is what applies when the attribute yields no
                // boolean, so email stays off unless the settings turn it on.
                if (FileUtils.ParseBool((settings as RSBItem).GetAttr("notifyemail"), false) == true)
                {
                    // The input item is passed through as it is, so the Subject and Message inputs
                    // reach the email operation unchanged.
                    context.Call("appSendEmail", context.GetInputItem());
                }

                if (FileUtils.ParseBool((settings as RSBItem).GetAttr("notifywindowsevent"), false) == true)
                {
                    // A new item describes the event record: the message comes from the input, and
                    // log, source and severity are fixed values.
                    RSBItem CreateItemTemp = context.CreateItem();
                    (CreateItemTemp as RSBItem).SetAttr("log", "APPLICATION");
                    (CreateItemTemp as RSBItem).SetAttr("src", "MelmeTro Connect");
                    (CreateItemTemp as RSBItem).SetAttr("sev", "e");
                    (CreateItemTemp as RSBItem).SetAttr("msg", context.GetInput("message"));
                    // The event entry goes through CallAsync, while the email above goes through
                    // Call.
                    context.CallAsync("sysWriteEventLog", CreateItemTemp);
                }
            } catch (Exception err) {
				// Because both channels share this one try block, an exception in the email step
				// skips the event-log step entirely.
				RSBLogService logService = (RSBLogService)context.GetService("log.service");
                (logService as RSBLogService).LogError(err);
			}	
		}

		/// <summary>
		/// Builds a request item whose type defaults to Application when the type input is empty,
		/// then returns the first item of the feed result. An empty result array makes s[0] throw
		/// IndexOutOfRangeException.
		/// </summary>
		public static RSBItem LoadSettings(RSBContext context)
		{
			RSBItem[] s = null;
			if (FileUtils.EqualsIgnoreCase("MelmeTro Connect", "MelmeTro Connect"))
			{
				RSBItem inItem = context.CreateItem();
                (inItem as RSBItem).SetAttr("type", FileUtils.DefaultIfEmpty(context.GetInput("type"), "Application"));

                s = (RSBItem[])context.GetFeed("portGetProfile", inItem);
            }
			else
			{
				s = (RSBItem[])context.GetFeed("appSettings", context.CreateItem());
			}
			
			return s[0];
		}
	}
}
