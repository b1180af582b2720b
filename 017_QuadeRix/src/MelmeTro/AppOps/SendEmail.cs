/*
 * Sends one email built from the shared settings item plus the call's inputs. Settings come from
 * Notify.LoadSettings, and the method refuses to go on without an SMTP server or a configured
 * recipient list. It then fills a fresh item with server, port, sender, credentials and SSL mode
 * from settings, and with recipients, subject, text and attachments from the inputs. That item is
 * handed to smtpSendMessage, asynchronously only when the Async input parses as true.
 */
using System;
using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	public class SendEmail : RSBOperation
	{	
		internal sealed class ClientHolder {
			internal QuadeRix.CryptoSettings Client;
		}
		public string Info()
		{
			return "<rsb:info desc='Sends notifications.'>" +
				"  <input name='To' description='A comma separated list of addresses for destinations.'/>" +
				"  <input name='Subject' description='The subject to send.'/>" +
				"  <input name='Message' description='The message to send.' required='true'/>" +
                "  <input name='Attachment#' description='File(s) to attach to the message.'/>" +
				"  <input name='Async'   description='Is send asynchronously.' values='true, false' def='true'/>" +
				"</rsb:info>";
		}	
		
		public void Exec(RSBContext context)
		{
            object c = Notify.LoadSettings(context);

            RSBItem CreateItemTemp;

            // Both checks run before anything is built, so a missing notifyemailto fails with
            // BusException even when the caller supplies its own To input.
            if (FileUtils.IsNullOrEmpty((c as RSBItem).GetAttr("smtpserver") as string) == true)
			{
				throw new BusException("No mail server has been configured.");
			}

            if (FileUtils.IsNullOrEmpty((c as RSBItem).GetAttr("notifyemailto") as string) == true)
            {
                throw new BusException("No recipients were configured.");
            }

            {
                CreateItemTemp = context.CreateItem();
                (CreateItemTemp as RSBItem).SetAttr("smtpserver", ((RSBItem)(c as RSBItem)).GetAttr("smtpserver"));
                (CreateItemTemp as RSBItem).SetAttr("smtpport", ((RSBItem)c).GetAttr("smtpport"));
                (CreateItemTemp as RSBItem).SetAttr("from", ((RSBItem)c).GetAttr("notifyemailfrom"));
                (CreateItemTemp as RSBItem).SetAttr("to", FileUtils.DefaultIfEmpty(context.GetInput("To"), ((RSBItem)c).GetAttr("notifyemailto") as string) as string);

                // The subject is the configured prefix with the input subject appended after " -
                // ". For example, "Alert" and "Disk full" give "Alert - Disk full", while an empty
                // input subject leaves just "Alert".
                object subject = (c as RSBItem).GetAttr("notifyemailsubject");
                if (FileUtils.IsNullOrEmpty(context.GetInput("subject") as string) == false)
				{
                    subject = (String.Concat(subject as string, " - ", context.GetInput("subject")));
                }
                (CreateItemTemp as RSBItem).SetAttr("subject", (subject as string));

                (CreateItemTemp as RSBItem).SetAttr("text", context.GetInput("message"));

                // Attachment inputs are copied index for index, so input i becomes Attachment
                // index i on the outgoing item; with none, the loop body never runs.
                int i = 0;
                while (i < context.GetInputCount("Attachment"))
                {
                    (CreateItemTemp as RSBItem).SetAttr("Attachment", context.GetInput("Attachment", i), i);
                    i++;
                }

                // When settings hold no user or password, these attributes are set to empty
                // strings rather than left unset.
                if (FileUtils.IsNullOrEmpty((c as RSBItem).GetAttr("smtpuser") as string) == false)

                {
                    ((RSBItem)(CreateItemTemp)).SetAttr("user", ((RSBItem)(c as RSBItem)).GetAttr("smtpuser"));
                }
                else
                {
                    (CreateItemTemp as RSBItem).SetAttr("user", "");

                }

                if (FileUtils.IsNullOrEmpty((c as RSBItem).GetAttr("smtppassword") as string) == false)
                {
                    ((RSBItem)(CreateItemTemp as RSBItem)).SetAttr("password", ((RSBItem)(c as RSBItem)).GetAttr("smtppassword"));
                }
                else
                {
                    (CreateItemTemp as RSBItem).SetAttr("password", "");

                }

                (CreateItemTemp as RSBItem).SetAttr("sslmode", (c as RSBItem).GetAttr("smtpsslmode"));
            }
            // ParseBool falls back to false when the async input yields no boolean, which selects
            // the synchronous Call.
            if (FileUtils.ParseBool((context.GetInput("async")), false) == true)
			{
				context.CallAsync("smtpSendMessage", CreateItemTemp);
			}
			else
			{
				context.Call("smtpSendMessage", CreateItemTemp);
			}
		}
	}
}
