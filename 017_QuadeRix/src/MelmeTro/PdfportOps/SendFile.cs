/*
 * Fills a port's template file with data from an incoming message through a renderer, then stores
 * the result and records a transaction. Setup resolves the port and profile first. RunOperation
 * checks that the template exists under the port directory and clones the message without file
 * headers as the output. It then gives the renderer the template, the output path, identifying
 * entries and named fields read from the source file, and saves the output to the receive folder.
 * The three public callbacks belong to IConnectionNotifier and only write to the operation log.
 */
using System;
using QuadeRix;

namespace MelmeTro.PdfportOps
{
    public class SendFile : MelmeTro.PortOps.SendFileOpBase, IConnectionNotifier
    {
        /// <summary>
        /// Writes the status code in parentheses after ERROR, so status 5 with message "bad" logs
        /// ERROR(5): bad.
        /// </summary>
        public void OnRecordUpdated(int status, string message)
        {
            this.WriteLog(string.Concat("ERROR(", status, "): ", message));
        }

        /// <summary>
        /// Only the first element of value is logged, so value must be non-null and hold at least
        /// one element, or the indexing throws.
        /// </summary>
        public void OnBatchReceived(string fieldName, string[] value)
        {
            WriteLog(string.Concat("Replacing named field: ", fieldName, ", value: ", value[0], "."));
        }

        protected override void Setup(RSBContext rsbContext)
        {
            // The base setup runs before the port and profile lookups, which read profileName; the
            // port id comes from the input named by PortIdName, and the profile lookup passes
            // "PDF".
            base.Setup(rsbContext);
            this.portInfo = Port2.GetPort(this.profileName, rsbContext.GetInput(PortIdName));
            this.profileInfo = ConnectionProfile.GetProfile(this.profileName, "PDF");
        }

        protected override int RunOperation(MimeMessage3 textlog, string[] fieldNames)
        {
            // num tracks progress: 0 until the render succeeds, 2 once it has, 3 in the catch. The
            // catch always rethrows, so a normal return only happens after num has been set to 2.
            int num;
            PdfPortSettings partner = (PdfPortSettings)portInfo;

            string data = partner.TemplateFileName();

            string messageId = textlog.GetMessageId();
            num = 0;
            MimeMessage3 rawData = null;

            try
            {
                // The template setting is rejected when it is empty or when no file exists at that
                // name resolved against the port's directory under the data directory; the same
                // combined path then replaces data for every later use.
                bool flag2 = FileUtils.IsNullOrEmpty(data) || !FileUtils.FileExists(FileUtils.CombineRelativePath(Port2.GetPortDirectory(partner.DataDirectory(), partner.GetPortId()), data));
                if (flag2)
                {
                    throw new RSBException("SendFile", "Can't find template file");
                }
                data = FileUtils.CombineRelativePath(Port2.GetPortDirectory(partner.DataDirectory(),
                    partner.GetPortId()), data);
                // The output message is a clone of the input without its file headers; its file
                // name is the input's name without extension followed by the resolved template
                // path string.
                rawData = As2Connector.CloneWithoutFileHeaders(textlog);
                rawData.SetFileName(
                    FileUtils.GetFileNameWithoutExtension(context, textlog.GetFileName()) + FileUtils.ToStringOrEmpty(data));
                WriteLog("Start to render");
                WriteLog("Data File: " + textlog.GetSourcePath());
                WriteLog("Message ID: " + messageId);
                WriteLog("Template: " + data);
                WriteLog("Output File: " + rawData.GetFileName());
                WriteLog("Converted Data File to Raw File.");

                MelmeTroClient renderer = new MelmeTroClient(this);
                // Debug logging on the port passes LogLevel=3 to the renderer before the template
                // or output is given.
                if (partner.IsLogDebug())
                {
                    renderer.Lookup("LogLevel=3");
                }
                // The template and output storage path are set first, then the identifying
                // entries, so the renderer holds all of them before Flush.
                renderer.Append(data);
                renderer.WriteText(rawData.GetStoragePath());
                renderer.AddEntry("PortId", partner.GetPortId());
                renderer.AddEntry("MessageId", messageId);
                renderer.AddEntry("Template", data);
                renderer.AddEntry("FilePath", textlog.GetSourcePath());
                renderer.AddEntry("OutputPath", rawData.GetStoragePath());

                ClientWrapper reader = new ClientWrapper();
                reader.SetSecure(true);
                reader.SetDefaultName(textlog.GetSourcePath());
                // Items are visited from index 1 upward, and the loop stops at the first index for
                // which RemoveItem returns false. Because of the break, each item contributes only
                // its first entry whose id is "name", keyed by that entry's tag with the default
                // note as value.
                for (int index = 1; reader.RemoveItem("/Items/Item[" + index + "]"); index++)
                {
                    reader.AddItem("/Items/Item[" + index + "]");
                    for (int field = 0; field < reader.GetCount(); field++)
                    {
                        if (reader.GetEntryId(field) == "name")
                        {
                            WriteLog(string.Concat("Add named field: ", reader.GetEntryTag(field), ", value: ", reader.GetDefaultNote(), "."));
                            renderer.AddEntry(reader.GetEntryTag(field), reader.GetDefaultNote());
                            break;
                        }
                    }
                }
                // Flush runs only after every entry has been added; an exception from it reaches
                // the catch with num still 0.
                renderer.Flush();

                // num becomes 2 before saving, so a failure in the save or post-receive step sets
                // it to 3 in the catch instead.
                num = 2;
                rawData.AddProcessResult(partner.GetPortId(), 0);
                this.WriteLog("Render done.");
                rawData.SaveWithRawOption(partner.GetReceiveFolder(), partner.IsMessageFormat());
                this.WriteLog("Moved Data File to Sent directory.");
                this.WriteLog(As2Connector.RunAfterReceive(context, partner, rawData, ""));
            }
            catch (Exception ex)
            {
                // rawData is still null when the failure happened before the clone, so Reset is
                // guarded, while RunAfterReceive gets whatever rawData holds plus the error text.
                // The caught exception becomes the inner exception of the rethrown RSBException.
                this.WriteLog("ERROR: " + FileUtils.ExceptionMessage(ex));
                num = 3;
                this.WriteLog(As2Connector.RunAfterReceive(this.context, partner, rawData, FileUtils.ExceptionMessage(ex)));
                if (rawData != null)
                {
                    rawData.Reset();
                }
                throw new RSBException("SendFile", FileUtils.ExceptionMessage(ex), ex);
            }
            finally
            {
                try
                {
                    // The transaction record is written only on success. Errors while writing it
                    // are caught and passed to the log service when one is registered, so they do
                    // not replace the result or the rethrown error.
                    bool flag5 = num == 2;
                    if (flag5)
                    {
                        // The timestamp has millisecond precision; every record written here has
                        // direction Receive and status Received.
                        object _item = this.context.CreateItem();
                        (_item as RSBItem).SetAttr(PortIdName, partner.GetPortId());
                        (_item as RSBItem).SetAttr("messageId", messageId);
                        (_item as RSBItem).SetAttr("direction", "Receive");
                        (_item as RSBItem).SetAttr("filename", rawData.GetFileName());
                        (_item as RSBItem).SetAttr("filepath", rawData.GetSourcePath());
                        (_item as RSBItem).SetAttr("filesize", rawData.GetDataLength().ToString());
                        (_item as RSBItem).SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
                        (_item as RSBItem).SetAttr("status", "Received");
                        this.context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), (RSBItem)_item);
                    }
                }
                catch (Exception ex2)
                {
                    RSBLogService rsblogService = (RSBLogService)this.context.GetService("log.service");
                    bool flag6 = rsblogService != null;
                    if (flag6)
                    {
                        rsblogService.LogError(ex2);
                    }
                }
            }
            return num;
        }

        public void OnStatusChanged(string status)
        {
            WriteLog("status : " + status);
        }

        /// <summary>
        /// Parses with the invariant culture and the given styles; text is converted with as, so a
        /// non-string argument reaches int.Parse as null.
        /// </summary>
        internal static int ParseNumber<T0>(T0 text, System.Globalization.NumberStyles styles, int key1, int key2) where T0 : class
        {
            return int.Parse(text as string, styles, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
