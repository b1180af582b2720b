/*
 * Fills the text fields of a PDF form. The public methods FillForm and IsDeliveryMode both go
 * through PerformCommand, which rejects a second command while one is still running. A fill runs
 * in four steps. PerformPreprocess opens the template reader and the output writer. PerformFill
 * reads the PDF and walks the AcroForm fields with ProcessFields. PerformPostprocess flushes and
 * releases what was opened. The close command runs PerformCleanup, which resets every input.
 * Callers set the template source, output target and name-value pairs beforehand. Log messages,
 * error results and per-field callbacks go to the context object only when it implements
 * IMessageWriter2.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;
    using QuadeRix;

    internal sealed class FormFiller : ExpectSession, INameWriter
    {
        /// <summary>
        /// These are the command codes stored in pendingCommand. PC_NONE also marks the idle state
        /// that PerformCommand checks before it starts a new command.
        /// </summary>
        private const int PC_NONE = 0;
        private const int PC_FILL = 2;
        private const int PC_CLOSE = 1;

        /// <summary>
        /// Holds the name-value pairs that GetFieldValue searches by qualified field name. Each
        /// item is cast to LookupEntry, so only that type may be added. PerformCleanup empties it.
        /// </summary>
        private ElementList configNameValues;

        private bool flatten;
        /// <summary>
        /// PerformPreprocess sets this. It is true when the component created the output writer
        /// itself. Otherwise it copies _closeOutputStreamAfterProcess. It decides whether
        /// postprocess and cleanup flush and drop the output writer.
        /// </summary>
        private bool overwriteCIS;

        /// <summary>
        /// Template source of lowest priority. PerformPreprocess prefers templateStream, then a
        /// non-empty templateDataFile, and uses these bytes only when both are absent.
        /// </summary>
        private byte[] templateData;
        private string templateDataFile;

        /// <summary>
        /// The output target is chosen in the same order: outputStreamWriter, then outputDataFile,
        /// else an in-memory buffer whose bytes postprocess copies into outputData.
        /// </summary>
        private byte[] outputData;
        private string outputDataFile;

        private StreamWrapper templateStream;
        private StreamWrapper outputStreamWriter;

        private bool _closeTemplateStreamAfterProcess;

        private bool _closeOutputStreamAfterProcess;

        /// <summary>
        /// Log threshold. At 1 LogInfo passes, 2 adds LogDetail and 3 adds LogTrace. At 0 or below
        /// all three are silent.
        /// </summary>
        private int _logLevel;
        /// <summary>
        /// When true, every text field that gets processed has its Ff entry set to 1. The
        /// constructor turns this on by default.
        /// </summary>
        private bool _disableFields;

        /// <summary>
        /// Reader over the template. PerformPreprocess creates it and PdfDocument.ReadPdf consumes
        /// it. Postprocess flushes it and sets it back to null.
        /// </summary>
        private LineReader3 _pdfProcessor;
        private int pendingCommand;
        private IMessageWriter2 logger;

        public FormFiller(object context, object configSection)
            : base(configSection)
        {
            flatten = false;
            templateData = new byte[0] {};
            templateDataFile = "";
            templateStream = null;
            outputData = new byte[0] {};
            outputDataFile = "";
            outputStreamWriter = null;
            overwriteCIS = false;
            _logLevel = 1;
            _closeTemplateStreamAfterProcess = true;
            _closeOutputStreamAfterProcess = true;
            this._disableFields=true;
            _pdfProcessor = null;
            pendingCommand = PC_NONE;
            // This is null when the context does not implement IMessageWriter2. In that case Log,
            // OnResult and UpdateField do nothing.
            logger = context as IMessageWriter2;

            this.configNameValues = new ElementList();
        }

        public ElementList GetSignatureAlgorithm()
        {
            return configNameValues;

        }

        public bool GetAttachments()
        {
            return flatten;

        }

        public void SetFlatten( bool value)
        {
            flatten = value;

        }

        public byte[] GetTemplateData()
        {
            return templateData;

        }

        public void SetTemplateData( byte[] value)
        {
            templateData = value;

        }

        public string GetSigningCertificate2()
        {
            return templateDataFile;

        }

        public void SetTemplatePath( string value)
        {
            templateDataFile = value;

        }

        /// <summary>
        /// Holds the filled PDF only after a fill that wrote to the in-memory buffer. With a file
        /// or caller stream as target it keeps its earlier contents.
        /// </summary>
        public byte[] GenerateKeyParameters()
        {
            return outputData;

        }

        public void SetOutputData( byte[] value)
        {
            outputData = value;

        }

        public string GetSigningCertificate()
        {
            return outputDataFile;

        }

        public void SetOutputPath( string value)
        {
            outputDataFile = value;

        }

        /// <summary>
        /// Runs a full fill: open the sources, update the fields, write the PDF, release the
        /// streams. Failures are passed to OnResult first and then rethrown as ConnectionException.
        /// </summary>
        public void FillForm()
        {
            PerformCommand(PC_FILL);
        }

        /// <summary>
        /// Runs PerformCleanup through the same busy guard. It clears the configured pairs and the
        /// template and output settings, and releases the streams according to the close settings.
        /// </summary>
        public void IsDeliveryMode()
        {
            PerformCommand(PC_CLOSE);
        }

        /// <summary>
        /// A stream set here beats outputDataFile and outputData. CloseOutputStreamAfterProcess
        /// decides whether a fill flushes and drops it or keeps it for later fills.
        /// </summary>
        public void SetOutputStream(StreamWrapper value)
        {
            outputStreamWriter = value;

        }

        /// <summary>
        /// A stream set here beats templateDataFile and templateData. After a fill it is flushed
        /// and dropped only when CloseTemplateStreamAfterProcess is true; otherwise it stays set
        /// for the next fill.
        /// </summary>
        public void SetTemplateStream(StreamWrapper value)
        {
            templateStream = value;

        }

        /// <summary>
        /// Handles four named properties. A get request returns the current value as text: LogLevel
        /// 1 gives "1", and a bool gives "True" or "False". A set stores the parsed value and
        /// returns an empty string. Any other name goes to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet props)
        {
            if (props.HasProperty("LogLevel"))
            {
                if (props.IsGetRequest())
                    return "" + _logLevel;

                _logLevel = props.GetInt32();
            }
            else if (props.HasProperty("CloseTemplateStreamAfterProcess"))
            {
                if (props.IsGetRequest())
                    return "" + _closeTemplateStreamAfterProcess;

                _closeTemplateStreamAfterProcess = props.GetBool();
            }
            else if (props.HasProperty("CloseOutputStreamAfterProcess"))
            {
                if (props.IsGetRequest())
                    return "" + _closeOutputStreamAfterProcess;

                _closeOutputStreamAfterProcess = props.GetBool();
            }
            else if (props.HasProperty("DisableFields"))
            {
                if (props.IsGetRequest())
                    return "" + _disableFields;

                _disableFields = props.GetBool();
            }
            else
            {
                return base.ApplyConfigProperty(props);
            }

            return "";
        }

        /// <summary>
        /// Runs one command. A call made while another command is running fails with code 3000, for
        /// example a FillForm issued from the UpdateField callback in the middle of a fill.
        /// </summary>
        private void PerformCommand(int command)
        {
            if (pendingCommand!=PC_NONE)
                throw new ConnectionException(3000, "Component is busy.");

            ConnectionException pendingException = null;

            try
            {
                pendingCommand = command;

                // Only PC_FILL opens sources; closing works on whatever state is already held.
                if (pendingCommand!=PC_NONE && pendingCommand!=PC_CLOSE)
                    PerformPreprocess();

                switch (pendingCommand)
                {
                    case PC_NONE:
                    case PC_CLOSE:
                        PerformCleanup();
                        break;
                    case PC_FILL:
                        PerformFill();
                        break;
                }
            }
            catch (ConnectionException ex)
            {
                // Only ConnectionException is captured for reporting. Other exception types still
                // run the finally block but skip OnResult and leave unchanged.
                pendingException = ex;
            }
            finally
            {
                if (pendingException!=null)
                    OnResult(pendingException.ReadErrorCode(), pendingException.Describe());

                try
                {
                    // Postprocess also runs after a failed fill, so the reader and any writer the
                    // component owns are flushed and released. The inner finally clears
                    // pendingCommand even if postprocess throws, so the component does not remain
                    // busy.
                    if (pendingCommand!=PC_NONE && pendingCommand!=PC_CLOSE)
                        PerformPostprocess();
                }
                finally
                {
                    pendingCommand = PC_NONE;
                }
            }

            // Rethrown only after it has been reported and resources released, so callers get the
            // same exception that OnResult already described.
            if (pendingException!=null)
                throw pendingException;
        }

        /// <summary>
        /// Example: with no TemplateStream, a template path "in.pdf" and no output settings, the
        /// reader opens the file. Output goes to a new MemoryBufferStream and overwriteCIS becomes
        /// true.
        /// </summary>
        private void PerformPreprocess()
        {
            // Reset first, so a failure while opening the template does not leave the owned-output
            // flag from the previous run.
            overwriteCIS = false;

            try
            {
                if (templateStream == null)
                {
                    if (!EncodingHelper.IsNullOrEmpty(templateDataFile))
                    {
                        LogInfo("Starting to read data from \"" + templateDataFile + "\"");
                        _pdfProcessor = new LineReader3(templateDataFile, "r");
                    }
                    else
                    {
                        LogDetail("Starting to read data from TemplateData property");
                        _pdfProcessor = new LineReader3(templateData);
                    }
                }
                else
                {
                    LogDetail("Starting to read data from TemplateStream property");
                    _pdfProcessor = new LineReader3(templateStream);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(3002, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
            }

            if (outputStreamWriter == null)
            {
                if (!EncodingHelper.IsNullOrEmpty(outputDataFile))
                {
                    try
                    {
                        LogInfo("Starting to write data to \"" + outputDataFile + "\"");
                        // Only FileNotFoundException is turned into code 3003 here. Other
                        // exceptions from opening the file propagate as they are.
                        outputStreamWriter = new FileWriteStream(outputDataFile);
                    }
                    catch (System.IO.FileNotFoundException fileNotFoundException)
                    {
                        throw new ConnectionException(3003, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(fileNotFoundException));
                    }
                  }
                else
                {
                    LogDetail("Starting to write data to OutputData property");
                    outputStreamWriter = new MemoryBufferStream();
                }

                // The component created this writer, so postprocess flushes and drops it, and
                // copies the bytes into outputData when the writer is in memory.
                overwriteCIS = true;
            }
            else
            {
                LogDetail("Starting to write data to OutputStream property");
                // A caller's stream follows CloseOutputStreamAfterProcess. When that is false the
                // writer stays set after the fill.
                overwriteCIS = _closeOutputStreamAfterProcess;
            }
        }

        /// <summary>
        /// Logs completion, then releases the reader, the template stream when configured, and the
        /// output writer when overwriteCIS is set. Any IOException during the release becomes code
        /// 3003.
        /// </summary>
        private void PerformPostprocess()
        {
            if (!EncodingHelper.IsNullOrEmpty(templateDataFile))
            {
                LogInfo("Finished reading data from file \"" + templateDataFile + "\"");
            }
            else
            {
                LogDetail("Finished reading data");
            }

            if (!EncodingHelper.IsNullOrEmpty(outputDataFile))
            {
                LogInfo("Finished writing data to file \"" + outputDataFile + "\"");
            }
            else
            {
                LogDetail("Finished writing data");
            }

            try
            {
                if (_pdfProcessor!=null)
                {
                    LogTrace("Close pdf reader.");
                    _pdfProcessor.Flush();
                    _pdfProcessor = null;
                }
                if (_closeTemplateStreamAfterProcess && templateStream != null)
                {
                    LogTrace("Closing template stream");
                    templateStream.Flush();
                    templateStream = null;
                }

                if (overwriteCIS && outputStreamWriter != null)
                {
                    LogTrace("Closing output stream");
                    // The buffer is copied before the writer is flushed and dropped below, because
                    // after that its bytes are no longer reachable.
                    if (outputStreamWriter is MemoryBufferStream)
                        outputData = EncodingHelper.CopyBytes(((MemoryBufferStream) outputStreamWriter).ToArray2());

                    outputStreamWriter.Flush();
                    outputStreamWriter = null;
                }
            }
            catch (System.IO.IOException)
            {
                throw new ConnectionException(3003, "Error writing data.");
            }
        }

        /// <summary>
        /// Needs _pdfProcessor from PerformPreprocess. It updates the AcroForm fields when one
        /// exists and then writes the whole document to outputStreamWriter. A PDF without an
        /// AcroForm is still written, just unchanged.
        /// </summary>
        private void PerformFill()
        {
            PdfDocument myAcroForm = null;
            try
            {
                LogInfo("Starting to read the template PDF.");
                myAcroForm = PdfDocument.ReadPdf(_pdfProcessor, this);
                LogInfo("Template PDF is read successfully.");
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(ex, 3002, "Read template PDF error.");
            }

            PdfObject myDict = myAcroForm.GetAcroForm();

            if (myDict == null)
            {
                LogInfo("No AcroForm in template PDF.");
            }
            else
            {
                LogDetail("Found AcroForm.");
                LogTrace("AcroForm: " + EdiHelpers.FormatAsString<object>(myDict, '\u0351', 791) + ".");

                LogDetail("Set NeedAppearances.");
                // NeedAppearances asks PDF viewers to rebuild field appearances. This code changes
                // V values but builds no appearance streams.
                myDict.SetEntry("NeedAppearances", PdfObject.CreateBoolean(true));

                PdfObject myFields = myAcroForm.ResolveObject(myDict.GetEntry("Fields"));

                if (myFields == null)
                {
                    // An AcroForm without Fields stops the fill with code 3004 before anything is
                    // written.
                    throw new ConnectionException(3004, "Fields ins required for AcroForm.");
                }

                LogInfo("Starting to process all fields.");
                // The parent name starts empty, so a top-level field's qualified name is just its
                // own T text.
                ProcessFields("", myFields, myAcroForm);
                LogInfo("All fields are processed successfully.");
            }

            try
            {
                PdfDocument.WritePdf(myAcroForm, new OutputWriter2(outputStreamWriter), this);
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(ex, 3002, "Write PDF error.");
            }
        }

        /// <summary>
        /// Walks one Fields or Kids array recursively. Each entry's name is ParentName plus its T
        /// text. Text fields get a new V, other types are left as they are, and Kids are walked
        /// with the name plus a dot. Example: parent T "addr" with kid T "city" gives "addr.city".
        /// </summary>
        private void ProcessFields(string ParentName, PdfObject Fields, PdfDocument myAcroForm)
        {
            LogDetail("Found Fields, count is " + Fields.GetArrayLength() + ".");
            LogTrace("Fields: " + EdiHelpers.FormatAsString<object>(Fields, '\u023F', 633) + ".");

            int l = Fields.GetArrayLength();

            for (int i = 0; i < l; i++)
            {
              PdfObject MyField = myAcroForm.ResolveObject(Fields.GetArrayItem(i));

                if (MyField == null)
                    throw new ConnectionException(3004, "Cannot field object at index " + i + ".");

                LogDetail("Process field, index is " + i + ".");
                LogTrace("Field: " + EdiHelpers.FormatAsString<object>(MyField, '\u0163', 293) + ".");

                // FieldNameVar
                string MyFieldName = ParentName;
                // A field without T keeps ParentName as its name. For a kid, that is the parent's
                // name with a trailing dot.
                PdfObject objMyFieldName = myAcroForm.ResolveObject(MyField.GetEntry("T"));

                if (objMyFieldName != null)
                {
                    MyFieldName += objMyFieldName.DecodeStringText();
                    LogDetail("Field name is " + MyFieldName + ".");
                }

                // FieldTypeVar
                PdfObject MyFieldType = myAcroForm.ResolveObject(MyField.GetEntry("FT"));
                // FT must resolve to a non-empty string that TextHelper2.Matches accepts as "Tx".
                // Other types are not modified, but their Kids are still walked.
                if (MyFieldType == null || EncodingHelper.IsNullOrEmpty(MyFieldType.GetStringValue()))
                {
                  LogDetail("Unknown field type, skip.");
                }
                else if (!TextHelper2.Matches<string, string>(MyFieldType.GetStringValue(), "Tx", 601, 622))
                {
                  LogDetail("Field type is not Tx, skip. Type is " + MyFieldType.GetStringValue() + ".");
                }
                else
                {
                    // FieldValueVar#1
                    PdfObject MyFieldValue = myAcroForm.ResolveObject(MyField.GetEntry("V"));
                    if (MyFieldValue != null)
                        LogTrace("Value: " + EdiHelpers.FormatAsString<object>(MyFieldValue, '\u03B9', 1023) + ".");

                    // FieldValueVar#2
                    string MyFieldValue1 = (string) GetFieldValue(MyFieldName);
                    // Order of precedence: a configured pair for the qualified name, then an
                    // existing string V, otherwise null.
                    if (MyFieldValue1 == null)
                    {
                        LogDetail("Cannot find field value from property.  Find default value.");
                        if (MyFieldValue != null && MyFieldValue.GetObjectType() == PdfConstants.TypeString)
                        {
                            MyFieldValue1 = MyFieldValue.DecodeStringText();
                            LogDetail("Default value is " + MyFieldValue1 + ".");
                        }
                    }

                    // FieldValueVar#3
                    object[] value = new string[] { MyFieldValue1 };
                    // Passed in a one-element array so the UpdateField callback can replace the
                    // value. Element 0 is read back afterwards as the final value.
                    UpdateField(MyFieldName, (string[]) value);

                    MyFieldValue1 = ((string[]) value)[0];

                    LogDetail("Starting to update value to " + MyFieldValue1 + ".");
                    // FieldValueVar#4
                    if (MyFieldValue1 == null)
                    {
                        // A null final value deletes an existing V. When there is no V, nothing
                        // changes.
                        if (MyFieldValue != null)
                        {
                            LogDetail("Remove value from Field.");
                            MyField.RemoveEntry("V");
                        }
                    }
                    else
                    {
                        // A missing or non-string V is replaced by a new string object. An
                        // existing string V is updated in place and then set back as the field's
                        // V.
                        if (MyFieldValue == null || MyFieldValue.GetObjectType() != PdfConstants.TypeString)
                        {
                            MyFieldValue = new PdfObject(PdfConstants.TypeString);
                        }

                        MyFieldValue.SetByteString(MyFieldValue1);

                        MyField.SetEntry("V", MyFieldValue);
                    }

                    // FieldDisableVar
                    if (_disableFields)
                    {
                        LogDetail("Disable field.");

                        PdfObject MyFieldFlags = myAcroForm.ResolveObject(MyField.GetEntry("Ff"));

                        if (MyFieldFlags == null)
                            MyFieldFlags = new PdfObject(PdfConstants.TypeNumber);

                        // Sets the flag value to 1, which is the ReadOnly bit in the PDF
                        // field-flag layout, in place of whatever value Ff held before.
                        MyFieldFlags.SetInt(1);
                        LogTrace("Flags: " + EdiHelpers.FormatAsString<object>(MyFieldFlags, '\u0381', 967) + ".");

                        MyField.SetEntry("Ff", MyFieldFlags);
                    }

                    LogTrace("Field: " + MyField + ".");
                }

                // Kids are followed whether or not this field was a text field, so text fields
                // nested under other types are still filled.
                PdfObject MyKids = MyField.GetEntry("Kids");

                if (MyKids != null)
                {
                    LogDetail("Find kids, start process it.");
                    ProcessFields(MyFieldName + ".", MyKids, myAcroForm);
                }
            }
        }

        /// <summary>
        /// Searches the list in order and returns the value of the first entry whose name
        /// TextHelper2.Matches accepts, so the earliest of several duplicates wins. A null name, an
        /// empty list or no match gives null, and ProcessFields then falls back to the existing
        /// value.
        /// </summary>
        private string GetFieldValue(string FieldName)
        {
            if (FieldName == null || configNameValues == null || configNameValues.GetCount() <= 0)
                return null;

            for (int i = 0; i < configNameValues.GetCount(); i++)
            {
                LookupEntry myCfg = (LookupEntry) configNameValues.GetItem(i);

                if (TextHelper2.Matches<string, string>(FieldName, myCfg.GetName(), 669, 682))
                {
                    return myCfg.GetValue();
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the configured pairs and resets the template and output inputs. It flushes the
        /// reader, the template stream when CloseTemplateStreamAfterProcess is set, and the output
        /// writer when overwriteCIS is set, ignoring IOExceptions. Log and close settings are kept.
        /// </summary>
        private void PerformCleanup()
        {
            pendingCommand = PC_NONE;

            ListClearer.ClearList<ArrayList>(configNameValues, '\u01EB', '\u01B8');

            if (_pdfProcessor != null)
            {
                try
                {
                    _pdfProcessor.Flush();
                }
                catch (System.IO.IOException)
                {
                    // Ignore ioexception here.
                }
            }
            templateData = new byte[0] {};
            templateDataFile = "";

            if (templateStream != null)
            {
                if (_closeTemplateStreamAfterProcess)
                {
                    try
                    {
                        templateStream.Flush();
                    }
                    catch (System.IO.IOException)
                    {
                        // Ignore ioexception here.
                    }
                }

                // Dropped whether or not it was flushed, so the component no longer refers to a
                // caller stream it left open.
                templateStream = null;
            }

            outputData = new byte[0] {};
            outputDataFile = "";

            if (outputStreamWriter != null)
            {
                if (overwriteCIS)
                {
                    try
                    {
                        outputStreamWriter.Flush();
                    }
                    catch (System.IO.IOException)
                    {
                        // Ignore ioexception here.
                    }
                }

                // Dropped whether or not it was flushed, so the component no longer refers to a
                // caller stream it left open.
                outputStreamWriter = null;
            }
        }

        // LogInfo

        public void LogInfo(string value)
        {
            if (_logLevel >= 1)
                Log(value);
        }

        // LogDetail

        public void LogDetail(string value)
        {
            if (_logLevel >= 2)
                Log(value);
        }

        // LogTrace

        public void LogTrace(string value)
        {
            if (_logLevel >= 3)
                Log(value);
        }

        /// <summary>
        /// Forwards the code and text of a failure captured by PerformCommand to the context.
        /// </summary>
        public override void OnResult(int errorCode, string errorMessage)
        {
            if (logger != null)
                logger.ForwardRecordUpdate(errorCode, errorMessage);
        }

        public void Log(string value)
        {
            if (logger != null)
                logger.ForwardStatus(value);
        }

        /// <summary>
        /// Hands the qualified name and the one-element array to the context. Whatever it writes
        /// into element 0 becomes the field's value. Without a logger the value passes through
        /// unchanged.
        /// </summary>
        public void UpdateField(string fieldName, String[] value)
        {
            if (logger != null)
                logger.ForwardBatch(fieldName, value);
        }
    }
}
