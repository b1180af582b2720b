using System;
using QuadeRix;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// Receives a port's incoming messages: ReceiveMessages does the receiving and hands each
	/// message to PushMessage, which files it by its status, logs the transaction, runs the
	/// port's after-receive script and pushes the result.
	/// </summary>
	public abstract class ReceiveFileOpBase : PortBase, RSBOperation
	{
		protected const string PortIdName = "portid";

		public virtual string Info()
		{
			return "<rsb:info title='ReceiveFile' description='Receives files for this port.'>    <input  name='portid'           desc='The id of the port.' required='true'/><input name='isauto' desc='Is automation.' def='false'/>    <output name='result'           desc='The result for the transaction.' />    <output name='messageid'        desc='The message Id.'/>  </rsb:info>";
		}

		public virtual void Exec(RSBContext context)
		{
			GetLicenseInfo.RunWithEmptyBuffers(context);
			Setup(context);
			if (portInfo == null)
			{
				throw new RSBException("ReceiveFileOpBase", "PortInfo can't be null.");
			}
			if (profileInfo == null)
			{
				throw new RSBException("ReceiveFileOpBase", "ProfileInfo can't be null.");
			}
			if (!CanReceive(context))
			{
				return;
			}
			try
			{
				ReceiveMessages();
			}
			finally
			{
				CloseLog();
			}
		}

		protected abstract void ReceiveMessages();

		/// <summary>
		/// Whether this run receives at all; an automation may skip a run.
		/// </summary>
		protected virtual bool CanReceive(RSBContext context)
		{
			return true;
		}

		/// <summary>
		/// Whether a file of the message (its name, and the message id) is left out when the
		/// message's logs are copied; none is by default.
		/// </summary>
		protected virtual bool ShouldSkipFile(string fileName, string messageId)
		{
			return false;
		}

		/// <summary>
		/// Name/value pairs handed to the after-receive script; none by default.
		/// </summary>
		protected virtual string[] GetNotificationParams(MimeMessage3 message, int status)
		{
			return null;
		}

		/// <summary>
		/// Files the message by its status (2 received, 1 failed, 3 warning, 4 pending), logs the
		/// transaction, runs the after-receive script and pushes the result with the names of the
		/// attachments. A failure of an automation is mailed to the administrator when the
		/// profile asks for it. Output errors are only logged.
		/// </summary>
		protected void PushMessage(MimeMessage3 message, int status, string errorMessage, string[] attachments)
		{
			try
			{
				As2Connector.ApplyReceiveStatus(portInfo, message, status, null);
				WriteTransactionLog(message, status, 1);
				WriteLog(As2Connector.RunAfterReceiveWithArgs(context, portInfo, message, errorMessage, GetNotificationParams(message, status)));
				if (isAutomation && status == 1 && profileInfo.NotifyByEmail())
				{
					As2Connector.NotifyAdministrator(context, profileInfo, "Automation Failure: Receive Failure.", errorMessage);
				}
				context.SetOutput("result", FileUtils.IntToString(status));
				context.SetOutput("messageid", message.GetMessageId());
				context.SetOutput("filename", message.GetFileName());
				context.SetOutput("status", GetStatusText(status, 1));
				if (!FileUtils.IsNullOrEmpty(errorMessage))
				{
					context.SetOutput("errormessage", errorMessage);
				}
				if (attachments != null)
				{
					for (int i = 0; i < attachments.Length; i++)
					{
						context.SetOutput("attachment#", attachments[i]);
					}
				}
				context.PushItem();
			}
			catch (Exception err)
			{
				WriteError("PushMessage Error", err);
			}
		}
	}
}
