/*
 * Builds and sends an AS2 certificate exchange message for a port, as either a request or a
 * response, and records the attempt in the transaction log. Exec loads the port and profile, stops
 * when the license check returns true, then builds a send session. It adds one certificate entry
 * for each non-empty "certificate" input and pairs it with the subject, issuer, password, usage
 * and response URL inputs at the same index. A finally block around the send writes a log item
 * whether the send succeeded or failed, and every exception from the session onward is rethrown
 * wrapped in an RSBException.
 */
using System;
using System.Runtime.InteropServices;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.As2portOps
{
	using CertificateHelper = QuadeRix.CertificateHelper; // not the global one of 015
public class ExchangeCert : RSBOperation
{
    /// <summary>
    /// Send outcome states, turned into status text when the log item is written; Unknown is only
    /// the starting value before the send sets one of the others.
    /// </summary>
    private const int LogStatusUnknown = 0;
    private const int LogStatusPendingMDN = 1;
    private const int LogStatusSent = 2;
    private const int LogStatusSendError = 3;

    /// <summary>
    /// Bit flags OR-ed into the mask passed to SetCertUsage, e.g. "Encryption|Verification" gives 4
    /// | 8 = 12, and the default of all four usages gives 15.
    /// </summary>
    private const int UsageClientTls = 1;
    private const int UsageServerTls = 2;
    private const int UsageEncryption = 4;
    private const int UsageVerification = 8;

    /// <summary>
    /// Inputs ending in # are indexed per certificate and read in Exec as GetInput(name, i), so
    /// subject at index i belongs to certificate at index i.
    /// </summary>
    public string Info()
    {
      return "<rsb:info desc='Sends a file to a partner'>" +
          "<input name='portid' desc='The id of the port.' />" +
          "<input name='exchangetype' desc='The type of the CEM.' values='Request, Response' def='Request' />" +
          "<input name='requestid' desc='The id of the CEM.'/>" +
          "<input name='certificate#' desc='The certificates that want to send.' />" +
          "<input name='subject#' desc='The subject for the certificates.' />" +
          "<input name='issuer#' desc='The issuer for the certificates.' />" +
          "<input name='certificatepassword#' desc='The password for certificates.' />" +
          "<input name='certificateusage#' desc='The usage for certificates.' />" +
          "<input name='responseurl#' desc='The URL which the response should be sent.' />" +
        "</rsb:info>";
    }

    public void Exec(RSBContext context)
    {
      // This cast fails with InvalidCastException if the id resolves to another port type, and it
      // runs outside the try, so that error is not wrapped.
      AS2Port port = (AS2Port)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));

      As2Profile connection = new As2Profile(DbHelper.ReadDataPath(context));
      bool isEval = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();

      // The check runs before a message id is generated or a session is built, so a refused call
      // leaves no log entry.
      if (isEval) {
          throw new RSBException("ExchangeCert", "This feature isn't available for FREE Edition.");
      }

      // The same id is written to the log item, linking the entry to the sent message.
      string messageId = MimeMessage3.GenerateMessageId(port.GetPortId());
      int logStatus = LogStatusUnknown;
      string sendError = null;

      // Anything other than Request or Response, in any letter case, throws here, outside the try,
      // so the RSBException reaches the caller unwrapped.
      bool isCEMRequest = ParseExchangeType(context.GetInput("exchangetype"));

      try
      {
            EdiClient2 cemRequest = (EdiClient2)As2MessageBuilder.BuildSendSession(messageId, connection, port, isEval);
            // This is computed once, before the loop, so every certificate in a request gets the
            // same respond-by value.
            FlexibleDateTime nowTime = FlexibleDateTime.Now();
            nowTime.SetYear(10);
            string now = nowTime.FormatWith("");

            // Empty certificate inputs are skipped, but i still advances, so the paired inputs
            // stay aligned with their certificate.
            for (int i = 0; i < context.GetInputCount("certificate"); i++)
            {
               object item = context.GetInput("certificate", i);
               if (!FileUtils.IsNullOrEmpty(item as string))
               {
                  // The current count is the index that the following AddCertificate creates, so
                  // it must be read before the add; every setter below addresses that entry.
                  int certType = cemRequest.GetCertificateCount();
                  cemRequest.AddCertificate();
                  // Relative certificate paths resolve against the profile's data directory.
                  cemRequest.SetCertStore(certType, DbHelper.ResolvePath(connection.DataDirectory(), item as string));
                  cemRequest.SetCertStoreType(certType, QuadeRix.CertificateHelper.GetCertificateType(item as string));
                  // An empty subject or issuer becomes "*".
                  cemRequest.SetCertSubject(certType, FileUtils.IsNullOrEmpty(context.GetInput("subject", i)) ? "*" : context.GetInput("subject", i));
                  cemRequest.SetCertIssuer(certType, FileUtils.IsNullOrEmpty(context.GetInput("issuer", i)) ? "*" : context.GetInput("issuer", i));

                  int certUsage = 0;
                  // An empty usage input means all four usages. An unknown token throws before
                  // anything is sent, so no log item is written, and the outer catch rewraps the
                  // error.
                  foreach (string s in FileUtils.SplitByString(FileUtils.DefaultIfEmpty(context.GetInput("certificateusage", i), "Encryption|Verification|ServerTLS|ClientTLS"), true, "|"))
                  {
                     if (TextCodec.EqualsIgnoreCase(s, "Encryption"))
                        certUsage |= UsageEncryption;
                     else if (TextCodec.EqualsIgnoreCase(s, "Verification"))
                        certUsage |= UsageVerification;
                     else if (TextCodec.EqualsIgnoreCase(s, "ServerTLS"))
                        certUsage |= UsageServerTls;
                     else if (TextCodec.EqualsIgnoreCase(s, "ClientTLS"))
                        certUsage |= UsageClientTls;                    
                     else
                        throw new RSBException("As2ExchangeCertRequest", "Unknown Certificate Usage: " + s);
                  }
                  cemRequest.SetCertUsage(certType, certUsage);

                  // A password is set only when one was given for this index.
                  if (!FileUtils.IsNullOrEmpty(context.GetInput("certificatepassword", i)))
                  {
                    cemRequest.SetCertStorePassword(certType, context.GetInput("certificatepassword", i));
                  }

                  // A request gives each certificate a respond-by date and a response URL, while a
                  // response marks each certificate accepted.
                  if (isCEMRequest)
                  {
                    cemRequest.SetRespondByDate(certType, now);
                    cemRequest.SetResponseUrl(certType, context.GetInput("responseurl", i));
                  }
                  else cemRequest.SetCertAccepted(certType, true);
               }
            }
            try
            {
                if (isCEMRequest)
                {
                    cemRequest.SendRequest(context.GetInput("requestid"));
                    // After a request is sent, a folder named by the session's CEMRequestId is
                    // created under the port's CEM directory if it does not exist yet.
                    object fileLocationObj = FileUtils.CombineRelativePath(port.GetCemDirectory(), cemRequest.Config("CEMRequestId"));
                    if (!FileUtils.FileExists(fileLocationObj as string))
                        FileUtils.CreateDirectoryOrThrow(fileLocationObj as string);
                }
                else
                    cemRequest.SendResponse(context.GetInput("requestid"));

                // A synchronous MDN setting logs Sent; otherwise the message is logged as Pending
                // MDN.
                logStatus = LogStatusSent;
                if (!port.IsSyncMdnDelivery())
                    logStatus = LogStatusPendingMDN;

				// This writes "Request" or "Response" to a file named by CEMRequestId with a .cem
				// extension in the session's log directory.
				FileUtils.WriteText(context, isCEMRequest ? "Request" : "Response", FileUtils.CombineRelativePath(cemRequest.GetLogDirectory() as string, cemRequest.Config("CEMRequestId") + ".cem"), false);
            }
            catch (Exception e)
            {
                // The outcome is recorded before rethrowing, so the finally block logs Send Error
                // before the outer catch wraps the exception.
                logStatus = LogStatusSendError;
                sendError = FileUtils.ExceptionMessage(e);
                throw;
            }
            finally
            {
                string multimessage = cemRequest.GetMultipartMessage() as string;
                string cemRequestId = cemRequest.Config("CEMRequestId") as string;
                // A failure while logging is caught and written to the log service, so it neither
                // hides a send exception nor turns a successful send into a failure.
                try
                {
                     RSBItem setItem = context.CreateItem() as RSBItem;
                     setItem.SetAttr("portid", port.GetPortId() as string);
                     setItem.SetAttr("messageid", messageId);
                     setItem.SetAttr("direction", "Send");
                     setItem.SetAttr("filename", isCEMRequest ? "CEM Request" : "CEM Response");
                     setItem.SetAttr("filepath", "");
                     setItem.SetAttr("filesize", "");
                     setItem.SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
					if (logStatus == LogStatusSent)
                     {
                        setItem.SetAttr("status", "Sent");
                     }
                     else if (logStatus == LogStatusPendingMDN)
                     {
                        setItem.SetAttr("status", "Pending MDN");
                     }
                     else if (logStatus == LogStatusSendError)
                     {
                        setItem.SetAttr("status", "Send Error");
                     }
                     else
                     {
                        setItem.SetAttr("status", "Unknown");
                     }
                     context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), setItem);
                }
                catch (Exception ex)
                {
                    ((RSBLogService)context.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
                }
            }
      }
      catch (Exception e)
      {
        // The wrapped error carries only the inner exception's message under the ExchangeCert
        // name, including errors that were already RSBExceptions.
        throw new RSBException("ExchangeCert", FileUtils.ExceptionMessage(e));
      }
    }

    /// <summary>
    /// This returns true for a request and false for a response, which selects the respond-by path
    /// or the accept path in Exec.
    /// </summary>
    private static bool ParseExchangeType(string exchangeType)
    {
        if (TextCodec.EqualsIgnoreCase(exchangeType, "Request"))
            return true;
        else if (TextCodec.EqualsIgnoreCase(exchangeType, "Response"))
            return false;
        else    throw new RSBException("ExchangeCert", "Invalid CEM type: " + exchangeType);
    }

    /// <summary>
    /// Auto layout lets the runtime order these fields, so this struct cannot be marshaled to
    /// native code that expects a fixed layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct CertificateData
    {
        internal StreamWrapper Certificate;
        internal byte[] PrivateKey;
        internal byte[] PublicKey;
    }
}
}
