/*
 * Builds an outgoing mail message from HTML or plain text and passes it to the base sender.
 * SetContent stores the content, and InitHtml reads it, plus any text at queuePath, in
 * 4096-character blocks. The blocks go either straight into dataBuilder or to m_hyperlinkParser,
 * whose callbacks in the HTML PARSE region write an HTML copy into dataBuilder and a plain-text
 * rendering into logBuilder. Those callbacks also turn local image and link references into cid:
 * references recorded in m_state.Owner and ccList. SendMessage runs PerformFunction, which blocks
 * a second concurrent send under SyncObject, calls WaitForResponse to assemble the MIME parts into
 * a temp file or an in-memory writer, and then runs the send action and cleans up.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    #region HtmlMailBuilder
    /// <summary>
    /// Most state lives in inherited fields that hold values unrelated to their names: requiresAuth
    /// is the UseTempFile flag, serverName the current directory, password2 the outer MIME content
    /// type, userName2 the HTML content, logBuilder the plain-text body, dataBuilder the HTML body,
    /// isQueued the inside-PRE flag, lastReply the BASE href, bccList the attachments and ccList
    /// the linked CSS and background files.
    /// </summary>
    internal sealed class HtmlMailBuilder : MailSender, IMailBuilder
    {
        #region Members
        /// <summary>
        /// Set by WaitForResponse only in temp-file mode, and set back to null by PerformFunction
        /// after every send attempt, so a non-null value means a build is in progress or has just
        /// finished.
        /// </summary>
        protected internal FileEntry TempFile;
        /// <summary>
        /// MIME header text taken from the top-level MimeMessage after rendering. GetHeaders
        /// appends it, and ResetSettings and Init clear it.
        /// </summary>
        private string m_strMessageTextHeaders;
        /// <summary>
        /// Passed to SetPartSize for both the text/plain and text/html parts of the
        /// multipart/alternative message. It defaults to 1 and is read and written through the
        /// MessageTextEncoding setting.
        /// </summary>
        private int m_nMessageTextEncoding;
        /// <summary>
        /// Holds the byte array from the most recent OnBlockData call, which the TransferText
        /// setting returns as text.
        /// </summary>
        private byte[] m_abyAttachmentData;
        /// <summary>
        /// Created in Init with this object as its handler, so the parser's events arrive in the
        /// HTML PARSE methods below.
        /// </summary>
        private MarkupParser m_hyperlinkParser;
        /// <summary>
        /// Shared state: Count is the busy marker, Reversed the OverrideFilename flag, Ready the
        /// HTML parsing switch, Owner the inline image list, Name the temp file path and Buffer the
        /// event sink.
        /// </summary>
        private Rc5Core.Rc5Context m_state;
        private string userName2;
        private string password2;
        /// <summary>
        /// Read by InitHtml as the content source only when userName2 is empty.
        /// </summary>
        private StreamWrapper2 dataStream2;
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// The event sink is taken from owner when it is a ChainNode, and is null otherwise.
        /// </summary>
        public HtmlMailBuilder(object owner, object context) : base(owner, context)
        {
            // Init writes fields of m_state, so the context must exist before Init runs.
            m_state = new Rc5Core.Rc5Context();
            m_state.Buffer = owner as ChainNode;
            Init();
        }

        /// <summary>
        /// Puts every field back to its default, so it serves both the constructor and Reset. Any
        /// images, attachments, CSS entries, text and settings held before the call are dropped.
        /// </summary>
        private void Init()
        {
            // Zero means idle. PerformFunction refuses to start a send while this is nonzero.
            m_state.Count = 0;
            // Temp-file mode is on by default, so messages are built into a file at m_state.Name
            // unless SetUseTempFile(false) is called.
            requiresAuth = true;
            m_state.Reversed = false;
            m_state.Ready = false;
            isQueued = false;
            isBusy = false;
            lastReply = "";
            // Fresh lists replace the old ones rather than clearing them, so any reference another
            // object still holds to an old list no longer affects this builder.
            m_state.Owner = new ExtendedArrayList();
            ccList = new ExtendedArrayList();
            bccList = new ExtendedArrayList();
            TempFile = null;
            m_strMessageTextHeaders = "";
            serverName = "";
            queuePath = "";
            userName2 = "";
            m_state.Name = "";
            // Default value for the text parts of the multipart/alternative message in
            // WaitForResponse.
            m_nMessageTextEncoding = 1;
            m_abyAttachmentData = CodecBase.EmptyBytes;
            password2 = "";
            dataStream2 = null;
            logBuilder = new TextBuilder();
            dataBuilder = new TextBuilder();
            m_hyperlinkParser = new MarkupParser(this, SyncObject);
            // The parser reports HTML comments, so AddComment can copy them into the HTML body.
            m_hyperlinkParser.ApplyConfigString("HTMLComments=true");
        }

        /// <summary>
        /// Discards all content, images, attachments and settings by running the same
        /// initialisation as the constructor.
        /// </summary>
        public override void Reset()
        {
            Init();
        }

        /// <summary>
        /// Releases the parser before the base sender is disposed.
        /// </summary>
        public override void Dispose(bool BroadcastDispose)
        {
            if (m_hyperlinkParser != null)
            {
                m_hyperlinkParser.Dispose();
            }
            base.Dispose(BroadcastDispose);
        }
        #endregion

        /// <summary>
        /// A handler that is not a ChainNode still reaches the base, but m_state.Buffer keeps its
        /// previous value, so events forwarded by the On* overrides keep going to the earlier
        /// ChainNode.
        /// </summary>
        public override void SetEventSink(object pHandler)
        {
            if (pHandler is ChainNode)
                m_state.Buffer = (ChainNode)pHandler;
            base.SetEventSink(pHandler);
        }

        /// <summary>
        /// Function code 1 is the send path in PerformFunction. The call returns only after the
        /// build, the send action and cleanup have finished, or throws.
        /// </summary>
        public override void SendMessage()
        {
            PerformFunction(1);
        }

        /// <summary>
        /// Before a multipart build, m_strMessageTextHeaders is empty and only the base headers are
        /// returned.
        /// </summary>
        public override string GetHeaders()
        {
            return base.GetHeaders() + m_strMessageTextHeaders;
        }

        public string GetTempFilePath()
        {
            return m_state.Name;
        }

        public void SetTempFilePath(string strTempFilePath)
        {
            // Empty is stored in place of null, so GetTempFilePath never returns null after this
            // call.
            m_state.Name = CertificateCodec.NullToEmpty(strTempFilePath);
        }

        public string GetOuterMimeContentType()
        {
            // An empty value lets WaitForResponse choose multipart/related or multipart/mixed on
            // its own.
            return password2;
        }

        public void SetOuterMimeContentType(string strOuterMimeContentType)
        {
            password2 = strOuterMimeContentType;
        }

        /// <summary>
        /// Despite its name, this returns the UseTempFile flag. The UseTempFile setting uses it for
        /// reads.
        /// </summary>
        public bool GetStreamLength()
        {
            return requiresAuth;
        }

        public void SetUseTempFile(bool bUseTempFile)
        {
            requiresAuth = bUseTempFile;
        }

        protected internal bool IsUseTempFile()
        {
            return requiresAuth;
        }

        /// <summary>
        /// Assembles the final MIME structure and writes it to a temp file or an in-memory
        /// AsnWriter. It sets the body and header text that the base sender transmits, and then
        /// sets isBusy so PerformFunction does not build twice.
        /// </summary>
        protected internal void WaitForResponse()
        {
            object pStream = null;
            try
            {
                if (IsUseTempFile())
                {
                    // The temp file is placed according to m_state.Name, which SetTempFilePath and
                    // the TempFilePath setting control.
                    TempFile = FileEntry.FromDirectory(m_state.Name);
                    try
                    {
                        pStream = new BufferedWriteStream(new FileWriteStream(TempFile));
                    }
                    catch (System.IO.IOException)
                    {
                        // I/O failures while opening the temp file are reported as SmtpException
                        // 306 rather than passed through as IOException.
                        throw new SmtpException(306, "Error creating temporary file.");
                    }
                }
                else
                {
                    // In memory mode the rendered MIME bytes are collected here and appended to
                    // the body text after the build.
                    pStream = new AsnWriter();
                }

                MimeMessage pMimeMessage = null;

                MimeMessage pMimeMessageParent = new MimeMessage(null, SyncObject);

                // Part 0 is the message text. Then come one part per inline image, per attachment
                // and per CSS entry. For example, 2 images, 1 attachment and no CSS give nParts =
                // 4, with images at indexes 1 and 2 and the attachment at index 3.
                int nParts = 1 + m_state.Owner.GetSize() + bccList.GetSize() + ccList.GetSize();

                // No images, attachments, CSS or HTML means no MIME structure is needed. The plain
                // text becomes the body and the headers are set directly.
                if (nParts == 1 && dataBuilder.GetLength() == 0)
                {
                    SetBodyText(logBuilder.ToString());
                    SetHeadersRaw(GetHeaders());
                }
                else
                {
                    // The part list is emptied and refilled with nParts empty MimePart objects, so
                    // every index from 0 to nParts-1 exists before the SetPart* calls below
                    // address it.
                    pMimeMessageParent.ApplyConfigString(SignedFieldSet.ConcatValues<object, object, object>("MaxParts=", nParts, 3, '\u0019', 'q'));
                    Rc5Cipher.ClearList<ArrayList>(pMimeMessageParent.GetPartList(), 655, '\u02D6');

                    for (int n = 0; n < nParts; ++n)
                    {
                        ListHelper.AddItem<ArrayList, object>(pMimeMessageParent.GetPartList(), new MimePart(), '\u01FF', '\u0197');
                    }

                    // HTML content exists, so an inner multipart/alternative message is built with
                    // the plain rendering at index 0 and the HTML at index 1.
                    if (dataBuilder.GetLength() > 0)
                    {
                        pMimeMessage = new MimeMessage(null, SyncObject);
                        ListHelper.AddItem<ArrayList, object>(pMimeMessage.GetPartList(), new MimePart(), '\u0107', '\u016F');
                        ListHelper.AddItem<ArrayList, object>(pMimeMessage.GetPartList(), new MimePart(), 'b', '\n');

                        // Copies this sender's integer value onto the inner message.
                        pMimeMessage.SetIntValue(GetIntValue());
                        pMimeMessage.SetContentSubtype("multipart/alternative");
                        pMimeMessage.SetPartBytes(0, SyncLock.GetBytes(logBuilder.ToString()));
                        pMimeMessage.SetPartContentId(0, "text/plain");
                        pMimeMessage.SetPartSize(0, m_nMessageTextEncoding);

                        pMimeMessage.SetPartBytes(1, SyncLock.GetBytes(dataBuilder.ToString()));
                        pMimeMessage.SetPartSize(1, m_nMessageTextEncoding);
                        pMimeMessage.SetPartContentId(1, "text/html");

                        // When SyncLock.LoadToken returns a non-empty charset, both text parts get
                        // a charset parameter, for example charset="utf-8".
                        string strText = SyncLock.LoadToken();
                        if (LimitedStream.GetStringLength<string>(strText, 976, 985) > 0)
                        {
                            pMimeMessage.SetPartEncoding(0, "charset=\"" + strText + "\"");
                            pMimeMessage.SetPartEncoding(1, "charset=\"" + strText + "\"");
                        }

                        // With further parts, the inner message is rendered to bytes and becomes
                        // part 0 of the outer message. Its header text goes onto that part, and 4
                        // is passed to SetPartSize.
                        if (nParts > 1)
                        {
                            pMimeMessage.ResetSession();
                            pMimeMessageParent.SetPartBytes(0, pMimeMessage.ThrowPendingErrors());
                            pMimeMessageParent.SetPartSize(0, 4);
                            pMimeMessageParent.SetPartText(0, pMimeMessage.GetBodyText());
                        }
                        else
                        {
                            // With HTML and nothing else, the alternative message is the top-level
                            // message and is rendered straight into pStream. Its headers are then
                            // supplied through GetHeaders.
                            pMimeMessage.SetCustomStream((StreamWrapper2)pStream);
                            m_strMessageTextHeaders = pMimeMessage.GetBodyText();

                            // The visible body becomes the MIME preamble. In temp-file mode the
                            // session is pointed at the file, and in memory mode the rendered
                            // content is appended at the end of the method.
                            SetBodyText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
                            if (IsUseTempFile())
                            {
                                ((MessageSession)this).SetFileName(TempFile.GetDisplayName());
                            }
                        }
                    }
                    else
                    {
                        if (nParts > 1)
                        {
                            // A plain-text message with attachments or images: a non-empty charset
                            // is added as a parameter with SetPartSize 0, and otherwise
                            // SetPartSize gets 1.
                            if (LimitedStream.GetStringLength<string>(SyncLock.LoadToken(), 778, 771) != 0)
                            {
                                pMimeMessageParent.SetPartSize(0, 0);
                                pMimeMessageParent.SetPartEncoding(0, "charset=\"" + SyncLock.LoadToken() + "\"");
                            }
                            else
                            {
                                pMimeMessageParent.SetPartSize(0, 1);
                            }
                            pMimeMessageParent.SetPartContentId(0, "text/plain");
                            // A null logBuilder yields an empty part instead of a
                            // NullReferenceException.
                            pMimeMessageParent.SetPartBytes(0, (logBuilder == null) ? CodecBase.EmptyBytes : SyncLock.GetBytes(logBuilder.ToString()));
                        }
                        else
                        {
                            SetBodyText(logBuilder.ToString());
                        }
                    }

                    if (nParts > 1)
                    {
                        // An explicit OuterMimeContentType takes precedence. Otherwise inline
                        // images make the message multipart/related, and anything else makes it
                        // multipart/mixed.
                        if (LimitedStream.GetStringLength<string>(password2, 256, 265) > 0)
                        {
                            pMimeMessageParent.SetContentSubtype(password2);
                        }
                        else if (m_state.Owner.GetSize() > 0)
                        {
                            pMimeMessageParent.SetContentSubtype("multipart/related");
                        }
                        else
                        {
                            pMimeMessageParent.SetContentSubtype("multipart/mixed");
                        }
                        // Starts after index 0, which always holds the message text. Each of the
                        // three loops below advances it, so images, attachments and CSS fill
                        // consecutive indexes in that order.
                        int nCurrentPart = 1;

                        // For each inline image, in-memory bytes take priority. Only when
                        // BuildDnPrefix returns a non-empty byte array are those bytes embedded,
                        // labelled image/bmp. Otherwise the file named by the label, resolved
                        // against the current directory, must exist.
                        for (int nComponent = 0; nComponent < m_state.Owner.GetSize(); ++nComponent)
                        {
                            string strImage = GetImage(nComponent).GetLabelText();
                            strImage = MakeAbsoluteImageName(strImage);

                            object otData = GetImage(nComponent).BuildDnPrefix();
                            if (otData is byte[] && ((byte[])otData).Length > 0)
                            {
                                pMimeMessageParent.SetPartBytes(nCurrentPart, ((BinaryValue)m_state.Owner.GetAt(nComponent)).BuildDnPrefix());
                                pMimeMessageParent.SetPartContentId(nCurrentPart, "image/bmp");
                            }
                            else
                            {
                                // Throws SmtpException 303 before anything is sent if a referenced
                                // image file is missing.
                                AssertFileExists(strImage);
                                pMimeMessageParent.SetPartFilename(nCurrentPart, strImage);
                            }

                            string strContentId = GetImage(nComponent).GetOsMajorVersion();
                            // The stored identifier is wrapped in angle brackets. It matches the
                            // cid: value that AddStartTag wrote into the HTML, so the viewer can
                            // link the reference to this part.
                            pMimeMessageParent.SetPartContentType(nCurrentPart, "<" + strContentId + ">");
                            pMimeMessageParent.SetPartDisposition(nCurrentPart, "inline");
                            nCurrentPart++;
                        }

                        // Attachment objects are placed into the part list as they are, not copied
                        // into the empty MimePart created for that index.
                        for (int nComponent = 0; nComponent < GetAttachmentCount(); ++nComponent)
                        {
                            ExtendedArrayList pParts = (ExtendedArrayList)pMimeMessageParent.GetPartList();
                            AttachmentPart pAttachment = (AttachmentPart)bccList.ItemAt(nComponent);
                            // With OverrideFilename on, each attachment's file name is replaced by
                            // its content name before it is added.
                            if (m_state.Reversed)
                            {
                                pAttachment.SetFileName(pAttachment.GetContentName());
                            }
                            pParts.PlaceAt(pAttachment, nCurrentPart);
                            nCurrentPart++;
                        }

                        for (int nComponent = 0; nComponent < ccList.GetSize(); ++nComponent)
                        {
                            string strFilename = GetCSSFilename(nComponent);
                            // Passing the loop index makes GetImageContentID use the existing
                            // entry at that index instead of searching by name or adding a new
                            // one.
                            string strContentId = GetCSSContentID(nComponent, strFilename);
                            strFilename = MakeAbsoluteImageName(strFilename);
                            AssertFileExists(strFilename);

                            pMimeMessageParent.SetPartFilename(nCurrentPart, strFilename);

                            pMimeMessageParent.SetPartContentType(nCurrentPart, "<" + strContentId + ">");
                            pMimeMessageParent.SetPartSize(nCurrentPart, 2);

                            string strBaseName = "";

                            // strBaseName starts at the position IndexOfText returns for "." in
                            // the path. Because only the ending is tested, "a.b/x.css" and "x.css"
                            // both end in ".css" and are sent as text/css.
                            if (XOAuth2Mechanism.IndexOfText<string, string>(strFilename, ".", '\u038F', 945) >= 0)
                            {
                                strBaseName = CertificateCodec.SubstringFrom(strFilename, XOAuth2Mechanism.IndexOfText<string, string>(strFilename, ".", '\u0344', 889));
                            }

                            if (strBaseName.EndsWith(".css"))
                            {
                                pMimeMessageParent.SetPartSize(nCurrentPart, 1);
                                pMimeMessageParent.SetPartContentId(nCurrentPart, "text/css");
                            }
                            else
                            {
                                // Entries that do not end in .css, such as a BODY BACKGROUND file
                                // that is not an image, keep the content type stored with the
                                // entry.
                                pMimeMessageParent.SetPartSize(nCurrentPart, 2);
                                pMimeMessageParent.SetPartContentId(nCurrentPart, GetCSSContentType(nComponent));
                            }

                            nCurrentPart++;
                        }
                        // The outer message is rendered into pStream. Its header text is then kept
                        // for GetHeaders, and the body is replaced by the MIME preamble, as in the
                        // single-level case.
                        pMimeMessageParent.SetCustomStream((StreamWrapper2)pStream);

                        m_strMessageTextHeaders = pMimeMessageParent.GetBodyText();

                        SetBodyText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
                        if (IsUseTempFile())
                        {
                            ((MessageSession)this).SetFileName(TempFile.GetDisplayName());
                        }
                    }
                }

                if (!(IsUseTempFile()))
                {
                    // In memory mode the body must carry the whole rendered MIME content, so the
                    // AsnWriter output is decoded and appended after the preamble.
                    SetBodyText(GetBodyText() + CertificateCodec.DecodeDefault(((AsnWriter)pStream).X()));
                }
                // Marks the message as built. PerformFunction skips the build while this is true
                // and resets it in its finally block.
                isBusy = true;
            }
            finally
            {
                // The stream is flushed even when the build throws. A flush IOException is
                // discarded so it does not replace the original exception.
                StreamWrapper2 pOutput = pStream as StreamWrapper2;
                if (pOutput != null)
                {
                    try
                    {
                        pOutput.Flush();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Code 0 calls ThrowInterrupted and code 1 sends. Any other value does nothing.
        /// </summary>
        private void PerformFunction(int Function)
        {
            #region Deal With Single Function
            if (Function == 0)
            {
                ThrowInterrupted();
            }
            else if (Function == 1)
            {
                // The busy check and the setting of Count happen under one lock, so two threads
                // cannot both pass the check. A second concurrent send gets SmtpException 166.
                lock (SyncObject)
                {
                    if (m_state.Count != 0)
                    {
                        throw new SmtpException(166, "Busy performing current action.");
                    }
                    PrepareSession();
                    m_state.Count = Function;
                }
                // The lock is not held during the build and RunAction(3), so other threads can
                // enter code that locks SyncObject while the send is running.
                try
                {
                    if (!isBusy)
                    {
                        WaitForResponse();
                    }
                    RunAction(3);
                }
                finally
                {
                    // This cleanup runs on success and failure alike, so the next SendMessage
                    // rebuilds the message and finds the builder idle.
                    isBusy = false;
                    if (TempFile != null)
                    {
                        try
                        {
                            TempFile.TryCreate();
                        }
                        catch (System.Exception)
                        {
                            // A failure here is reported through ReportStatus as SmtpException 304
                            // instead of being thrown, so it cannot hide the result of the send.
                            ReportStatus(new SmtpException(304, "Could not delete temporary file \"" + TempFile.GetPath() + "\"."));
                        }
                        TempFile = null;
                    }

                    lock (SyncObject)
                    {
                        // Count is reset before pending errors are thrown, so an exception raised
                        // here still leaves the builder free for another send.
                        m_state.Count = 0;
                        GetUseCustomEventQueue();
                        ThrowPendingErrors();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Clears the attachment list before the base settings are reset, and drops the MIME
        /// headers from the last build.
        /// </summary>
        protected internal override void ResetSettings()
        {
            if (bccList != null)
            {
                Rc5Cipher.ClearList<ArrayList>(bccList, 153, '\u00C0');
            }
            base.ResetSettings();
            m_strMessageTextHeaders = "";
        }

        /// <summary>
        /// Reads or writes one named setting. A bare property (no value) is a read and returns the
        /// current value as text. A write applies the value and returns an empty string. Names not
        /// handled here are passed to the base.
        /// </summary>
        protected internal override string ApplySetting(ConfigSource changingproperty)
        {
            int nIndex;

            if (changingproperty.NameEquals("CurrentDirectory"))
            {
                if (changingproperty.IsBare())
                {
                    return GetCurrentDirectory();
                }
                SetCurrentDirectory(changingproperty.GetValueText());
            }
            else if (changingproperty.NameEquals("TempFilePath"))
            {
                if (changingproperty.IsBare())
                {
                    return GetTempFilePath();
                }
                SetTempFilePath(changingproperty.GetValueText());
            }
            else if (changingproperty.NameEquals("OuterMimeContentType"))
            {
                if (changingproperty.IsBare())
                {
                    return GetOuterMimeContentType();
                }
                SetOuterMimeContentType(changingproperty.GetValueText());
            }
            else if (changingproperty.NameEquals("OverrideFilename"))
            {
                if (changingproperty.IsBare())
                {
                    // Concatenation uses bool.ToString, so reads return "True" or "False".
                    return "" + GetOverrideFilename();
                }
                SetOverrideFilename(changingproperty.AsBool());
            }
            else if (changingproperty.NameEquals("AttachmentType"))
            {
                // The attachment index comes from the property itself. ItemAt decides what happens
                // when the index is outside bccList.
                nIndex = changingproperty.ReadCount();
                if (changingproperty.IsBare())
                {
                    return ((AttachmentPart)bccList.ItemAt(nIndex)).GetContentType();
                }
                ((AttachmentPart)bccList.ItemAt(nIndex)).SetContentType(changingproperty.GetValueText());
            }
            else if (changingproperty.NameEquals("MessageTextEncoding"))
            {
                if (changingproperty.IsBare())
                {
                    return "" + m_nMessageTextEncoding;
                }
                m_nMessageTextEncoding = changingproperty.AsInt();
            }
            else if (changingproperty.NameEquals("MessageHeadersString") && changingproperty.IsBare())
            {
                return GetMessageText();
            }
            else if (changingproperty.NameEquals("TransferText") && changingproperty.IsBare())
            {
                return CertificateCodec.DecodeAsciiOrLatin(m_abyAttachmentData);
            }
            else if (changingproperty.NameEquals("HTMLComments"))
            {
                // Both reads and writes of this setting are handled by the parser, and its return
                // value is passed back unchanged.
                return m_hyperlinkParser.ApplyConfig(changingproperty);
            }
            else if (changingproperty.NameEquals("UseTempFile"))
            {
                if (changingproperty.IsBare())
                {
                    return "" + GetStreamLength();
                }
                SetUseTempFile(changingproperty.AsBool());
            }
            else if (changingproperty.NameEquals("AttachmentEncoding"))
            {
                nIndex = changingproperty.ReadCount();
                if (changingproperty.IsBare())
                {
                    return "" + ((AttachmentPart)bccList.ItemAt(nIndex)).GetEncodingType();
                }
                ((AttachmentPart)bccList.ItemAt(nIndex)).SetEncodingType(changingproperty.AsInt());
            }
            else
            {
                return base.ApplySetting(changingproperty);
            }
            return "";
        }

        /// <summary>
        /// Throws SmtpException 303, naming the path, when the file does not exist.
        /// </summary>
        private void AssertFileExists(string strFilename)
        {
            if (!((new FileEntry(strFilename)).Exists()))
            {
                throw new SmtpException(303, "File '" + strFilename + "' does not exist.");
            }
        }

        public ExtendedArrayList GetAttachments()
        {
            return bccList;
        }

        /// <summary>
        /// Counts only bccList entries. Inline images and CSS entries are not included.
        /// </summary>
        public int GetAttachmentCount()
        {
            return bccList.GetSize();
        }

        public bool GetOverrideFilename()
        {
            return m_state.Reversed;
        }

        public void SetOverrideFilename(bool bOverrideFilename)
        {
            m_state.Reversed = bOverrideFilename;
        }

        #region Overridden Methods
        /// <summary>
        /// Empties the inline image and CSS lists so a new parse starts without references from
        /// earlier content. Attachments are left alone.
        /// </summary>
        private void StopHtml()
        {
            Rc5Cipher.ClearList<ArrayList>(m_state.Owner, 925, '\u03C4');
            ccList.Clear();
        }

        /// <summary>
        /// Reparses the content from scratch. It runs StopHtml, calls ToString(0) on both builders,
        /// clears PRE mode and the BASE href, and restarts the parser. It then reads the HTML
        /// content and then any text at queuePath, so both sources end up in the same builders in
        /// that order.
        /// </summary>
        private void InitHtml()
        {
            StopHtml();
            logBuilder.ToString(0);
            dataBuilder.ToString(0);
            isQueued = false;
            lastReply = "";
            m_hyperlinkParser.Restart();
            m_hyperlinkParser.SetStringValue(GetStringValue());

            // One 4096-character buffer serves both sources. Each block is processed before the
            // next read overwrites it.
            char[] arO = new char[4096];
            int nCharsRead;
            System.IO.TextReader textReader;
            try
            {
                // userName2 takes precedence. dataStream2 is read only when userName2 is empty,
                // using the charset from SyncLock.LoadToken.
                if (LimitedStream.GetStringLength<string>(userName2, 473, 464) > 0
                    || dataStream2 != null)
                {
                    if (LimitedStream.GetStringLength<string>(userName2, 23, 30) > 0)
                    {
                        textReader = new System.IO.StringReader(userName2);
                    }
                    else
                    {
                        textReader = NetHelper.CreateReader(dataStream2, SyncLock.LoadToken());
                    }

                    while ((nCharsRead = TokenMessage.ReadBlock<System.IO.TextReader>(textReader, arO, 0, arO.Length, 644, '\u028B')) > 0)
                    {
                        // With parsing enabled, the characters go to the parser, whose callbacks
                        // build both bodies and rewrite image references. With parsing disabled,
                        // they are copied into the HTML body as they are, with no plain text and
                        // no images registered. For example, "<img src=a.gif>" then stays exactly
                        // that.
                        if (m_state.Ready)
                        {
                            m_hyperlinkParser.AppendChars(arO, 0, nCharsRead);
                        }
                        else
                        {
                            dataBuilder.Append(arO, 0, nCharsRead);
                        }
                    }
                }

                if (LimitedStream.GetStringLength<string>(queuePath, 416, 425) > 0)
                {
                    StreamWrapper2 objReader = null;

                    try
                    {
                        // The reader is released in the finally block below even when reading
                        // fails, and any error during that release is ignored.
                        objReader = new BufferedReadStream(new CharTableSecond(queuePath));
                        textReader = NetHelper.CreateReader(objReader, SyncLock.LoadToken());
                        while ((nCharsRead = TokenMessage.ReadBlock<System.IO.TextReader>(textReader, arO, 0, arO.Length, 269, '\u0102')) > 0)
                        {
                            if (m_state.Ready)
                            {
                                m_hyperlinkParser.AppendChars(arO, 0, nCharsRead);
                            }
                            else
                            {
                                dataBuilder.Append(arO, 0, nCharsRead);
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            if (objReader != null)
                            {
                                objReader.Flush();
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

            }
            catch (System.IO.IOException)
            {
                // I/O errors from either source become SmtpException 305. Other exception types
                // pass through unchanged.
                throw new SmtpException(305, "Cannot read file.");
            }

            // Called after both sources, even when neither had any content.
            m_hyperlinkParser.CheckEndState(false);
        }

        public BinaryValue GetImage(int nIndex)
        {
            // EnsureImage throws for a bad index and fills an empty slot, so the cast below always
            // receives an entry for an index in range.
            EnsureImage(nIndex);

            return (BinaryValue)m_state.Owner.GetAt(nIndex);
        }

        internal void EnsureImage(int nIndex)
        {
            // Valid indexes run from 0 to the image count minus one. Anything else throws
            // SmtpException 202.
            if (nIndex < 0 || nIndex >= m_state.Owner.GetSize())
            {
                throw new SmtpException(202, "Inavlid ImageIndex.");
            }
            if (m_state.Owner.GetAt(nIndex) == null)
            {
                m_state.Owner.PlaceAt(new BinaryValue(), nIndex);
            }
        }

        /// <summary>
        /// The content is parsed at once. SetHtmlParsingEnabled must therefore be called before
        /// this method to have any effect on that content.
        /// </summary>
        public void SetContent(string lpszHTML)
        {
            userName2 = lpszHTML;
            InitHtml();
        }

        public string GetCurrentDirectory()
        {
            return serverName;
        }

        public void SetCurrentDirectory(string pszCurrentDirectory)
        {
            // An empty directory is stored as ".", so relative image names always resolve against
            // some directory.
            if (NodeLocation.MatchesText<string, string>(pszCurrentDirectory, "", 784, '\u032F'))
            {
                pszCurrentDirectory = ".";
            }

            serverName = pszCurrentDirectory;
        }

        private string MakeAbsoluteImageName(string strImage)
        {
            // Names for which IsEmptyOrRooted is true are returned unchanged. Others are combined
            // with serverName, the current directory, through FileEntry.
            if (EcPublicKey.IsEmptyOrRooted<string>(strImage, 672, 669))
            {
                return strImage;
            }
            return (new FileEntry(serverName, strImage)).GetDisplayName();
        }

        /// <summary>
        /// Builds an identifier from a file name. Characters accepted by IsWordBoundary are kept,
        /// and each other character is replaced by its decimal code. If '.' is not accepted, for
        /// example, "a.gif" becomes "a46gif".
        /// </summary>
        private string GetContentIDFromHTML(string strFilename)
        {
            TextBuilder objContentID = new TextBuilder();
            char ch;

            for (int nChar = 0; nChar < LimitedStream.GetStringLength<string>(strFilename, 151, 158); nChar++)
            {
                ch = BufferFrame.ReadCharAt<string>(strFilename, nChar, 99, 69);
                if (SmtpTcpConnection.IsWordBoundary(ch, 262, 296))
                {
                    objContentID.Append(ch);
                }
                else
                {
                    objContentID.Append((object)(int)ch);
                }
            }
            return objContentID.ToString() as string;
        }

        /// <summary>
        /// Linear search comparing each entry's label with the name. It returns the first matching
        /// index, or -1 when there is none or the list is empty.
        /// </summary>
        private int FindFilenameInAttachments(string strFilename, ExtendedArrayList pAttachments)
        {
            for (int nAttachment = 0; nAttachment < pAttachments.GetSize(); ++nAttachment)
            {
                if (NodeLocation.MatchesText<string, string>(((TripleValue)pAttachments.GetAt(nAttachment)).GetLabel(), strFilename, 377, '\u0146'))
                {
                    return nAttachment;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the content identifier for a referenced file and registers the file if needed.
        /// An index of -1, or one past the end, triggers a search by name. If nothing is found, a
        /// new entry is appended, so repeated references to the same file share one entry and one
        /// identifier.
        /// </summary>
        private string GetImageContentID(int nIndex, ExtendedArrayList pAttachments, string strImage)
        {
            strImage = CertificateCodec.TransformTextWithKey(3, strImage);
            if (nIndex == -1 || nIndex >= pAttachments.GetSize())
            {
                nIndex = FindFilenameInAttachments(strImage, pAttachments);
            }
            if (nIndex == -1)
            {
                string strExtension = (XOAuth2Mechanism.IndexOfText<string, string>(strImage, ".", '6', 11) >= 0) ? CertificateCodec.SubstringFrom(strImage, XOAuth2Mechanism.IndexOfText<string, string>(strImage, ".", 'I', 116)) : "";

                // Extension tests ignore case: .gif maps to image/gif, .jpg and .jpeg to
                // image/jpeg, and every other extension, or none, to application/binary.
                if (CertificateCodec.EqualsIgnoreCase(strExtension, ".GIF"))
                {
                    ListHelper.AddItem<ArrayList, object>(pAttachments, new BinaryValue(strImage, GetContentIDFromHTML(strImage), "image/gif"), '\u00CD', '\u00A5');
                }
                else if (CertificateCodec.EqualsIgnoreCase(strExtension, ".JPG") || CertificateCodec.EqualsIgnoreCase(strExtension, ".JPEG"))
                {
                    ListHelper.AddItem<ArrayList, object>(pAttachments, new BinaryValue(strImage, GetContentIDFromHTML(strImage), "image/jpeg"), '\u018C', '\u01E4');
                }
                else
                {
                    ListHelper.AddItem<ArrayList, object>(pAttachments, new BinaryValue(strImage, GetContentIDFromHTML(strImage), "application/binary"), '\u010A', '\u0162');
                }

                nIndex = pAttachments.GetSize() - 1;
            }
            string vCid = ((BinaryValue)pAttachments.GetAt(nIndex)).GetOsMajorVersion();
            // An entry without an identifier gets one derived from the file name. The identifier
            // is stored on the entry, so later calls return the same value.
            if (vCid == null)
            {
                BinaryValue pWideAttachment = (BinaryValue)pAttachments.GetAt(nIndex);
                string strContentID = GetContentIDFromHTML(strImage);
                vCid = strContentID;
                pWideAttachment.SetTag(strContentID);
            }
            return vCid;
        }

        private string GetImageContentID(int nIndex, string strImage)
        {
            return GetImageContentID(nIndex, m_state.Owner, strImage);
        }

        /// <summary>
        /// Uses the same lookup and registration as images, but against ccList, so CSS and
        /// non-image files are kept separate from inline images.
        /// </summary>
        private string GetCSSContentID(int nIndex, string strImage)
        {
            string strContentID;

            strContentID = GetImageContentID(nIndex, ccList, strImage);
            return strContentID;
        }

        private string GetCSSFilename(int nIndex)
        {
            return ((TripleValue)ccList.GetAt(nIndex)).GetLabel();
        }

        private string GetCSSContentType(int nIndex)
        {
            return ((TripleValue)ccList.GetAt(nIndex)).GetContent();
        }

        public void AppendText(string strText)
        {
            // logBuilder is passed through ToString(0) before any text is added. A null argument
            // adds nothing after that call.
            logBuilder.ToString(0);
            if (strText != null)
            {
                logBuilder.Append(strText);
            }
        }

        /// <summary>
        /// The flag is read only by InitHtml, so it affects only content that is set afterwards.
        /// </summary>
        public void SetHtmlParsingEnabled(bool bEnabled)
        {
            m_state.Ready = bEnabled;
        }

        /// <summary>
        /// Joins a BASE href with a reference. An empty base returns the reference, and an empty
        /// reference returns the base. A second character of ':' marks a drive path, such as
        /// "C:\img\a.gif", which is returned unchanged. Otherwise a separator is added when needed:
        /// "c:\web" and "a.gif" give "c:\web/a.gif".
        /// </summary>
        private static string ResolveRelativeUrl(string strBase, string strRelative)
        {
            if (CertificateCodec.IsEmptyText(strBase))
            {
                return strRelative;
            }
            if (CertificateCodec.IsEmptyText(strRelative))
            {
                return strBase;
            }
            if (LimitedStream.GetStringLength<string>(strRelative, 129, 136) > 1 && BufferFrame.ReadCharAt<string>(strRelative, 1, 986, 1020) == ':')
            {
                return strRelative;
            }
            // For a reference with a leading slash, the base is cut just after the slash position
            // IndexOfText reports, trying "/" before "\\", and the leading slash is removed from
            // the reference.
            if (NoMoreElementsException.MatchesPrefix<string, string>(strRelative, "/", 112, 37) || NoMoreElementsException.MatchesPrefix<string, string>(strRelative, "\\", 683, 766))
            {
                int nSlash = XOAuth2Mechanism.IndexOfText<string, string>(strBase, "/", '\u00D7', 234);
                if (nSlash < 0)
                {
                    nSlash = XOAuth2Mechanism.IndexOfText<string, string>(strBase, "\\", '\u0397', 938);
                }
                if (nSlash >= 0)
                {
                    strBase = CertificateCodec.SubstringRange(strBase, 0, nSlash + 1);
                }
                strRelative = CertificateCodec.SubstringFrom(strRelative, 1);
            }
            if (!(strBase.EndsWith("/") || strBase.EndsWith("\\")))
            {
                strBase += "/";
            }
            return strBase + strRelative;
        }

        /// <summary>
        /// This override and the On* overrides after it forward events to the ChainNode only when
        /// one is set, and otherwise drop them. strExtra is not forwarded.
        /// </summary>
        public override void OnTrace(string strText, int nCode, string strDetail, string strExtra)
        {
            if (m_state.Buffer != null)
            {
                m_state.Buffer.RaiseMessageEvent(strText, nCode, strDetail);
            }
        }

        public override void OnReply(int nCode, string strText)
        {
            if (m_state.Buffer != null)
            {
                m_state.Buffer.RaisePITrailEvent(nCode, strText);
            }
        }

        public override void OnStatusChanged(int nStatus)
        {
            if (m_state.Buffer != null)
            {
                m_state.Buffer.RaiseProgressEvent(nStatus);
            }
        }

        public override void OnBlockData(int nChannel, long lPosition, byte[] abyData)
        {
            // The block is stored even when no sink is set, so TransferText always reflects the
            // latest block.
            m_abyAttachmentData = abyData;
            if (m_state.Buffer != null)
            {
                m_state.Buffer.RaiseSizeEvent(nChannel, lPosition, channels[nChannel].Update(lPosition));
            }
        }

        public override void OnCodeReceived(int nCode)
        {
            if (m_state.Buffer != null)
            {
                m_state.Buffer.RaiseStatusEvent(nCode);
            }
        }

        public override void OnLine(int nCode, string strText)
        {
            if (m_state.Buffer != null)
            {
                m_state.Buffer.RaiseResponseEvent(nCode, strText);
            }
        }

        #region HTML PARSE Methods
        /// <summary>
        /// Handles a text run from the parser. The HTML copy keeps every whitespace character. In
        /// the plain text, whitespace inside PRE is copied as is, and outside PRE each run
        /// collapses to one space, with none added after a space or newline. For example, "a \n b"
        /// outside PRE gives "a b" in plain text.
        /// </summary>
        public void AppendEscapedText(string text)
        {
            bool bBlankOut = false;
            if (logBuilder.GetLength() > 0)
            {
                char chChar = CertificateCodec.CharAtBuilder(logBuilder, logBuilder.GetLength() - 1);
                if (chChar == ' ' || chChar == '\n')
                {
                    bBlankOut = true;
                }
            }

            for (var nChar = 0; nChar < LimitedStream.GetStringLength<string>(text, 212, 221); nChar++)
            {
                var chChar = BufferFrame.ReadCharAt<string>(text, nChar, 805, 771);

                if (chChar == '\r' || chChar == '\n' || chChar == '\t' || chChar == ' ')
                {
                    dataBuilder.Append(chChar);
                    if (isQueued)
                    {
                        logBuilder.Append(chChar);
                    }
                    else
                    {
                        if (bBlankOut)
                        {
                            continue;
                        }
                        logBuilder.Append(' ');
                    }
                    bBlankOut = true;
                }
                else
                {
                    // The markers 1 to 5 come from DecodeEntity. The plain text gets the literal
                    // character, and the HTML copy gets the entity back, so markup characters
                    // written as entities are not treated as real markup.
                    if (chChar == '\u0001')
                    {
                        logBuilder.Append('<');
                        bBlankOut = false;
                        dataBuilder.Append("&lt;");
                        continue;
                    }
                    if (chChar == '\u0002')
                    {
                        logBuilder.Append('>');
                        bBlankOut = false;
                        dataBuilder.Append("&gt;");
                        continue;
                    }
                    if (chChar == '\u0003')
                    {
                        logBuilder.Append('&');
                        bBlankOut = false;
                        dataBuilder.Append("&amp;");
                        continue;
                    }
                    if (chChar == '\u0004')
                    {
                        // A non-breaking space counts as a blank, so whitespace right after it is
                        // collapsed away in the plain text.
                        logBuilder.Append(' ');
                        bBlankOut = true;
                        dataBuilder.Append("&nbsp;");
                        continue;
                    }
                    if (chChar == '\u0005')
                    {
                        logBuilder.Append('"');
                        bBlankOut = false;
                        dataBuilder.Append("&quot;");
                        continue;
                    }

                    logBuilder.Append(chChar);
                    bBlankOut = false;
                    dataBuilder.Append(chChar);
                }
            }
        }

        /// <summary>
        /// Document type declarations are dropped from both bodies.
        /// </summary>
        public void OnDocType(string strName, string strText)
        {
        }

        public void OnXmlDeclaration(string strText)
        {
        }

        /// <summary>
        /// Raw text goes only into the HTML copy. The plain text gets at most one separating space,
        /// so the raw content never shows in the text/plain part.
        /// </summary>
        public void AppendRawText(string text)
        {
            if (logBuilder.GetLength() > 0)
            {
                char chChar = CertificateCodec.CharAtBuilder(logBuilder, logBuilder.GetLength() - 1);
                if (!(chChar == ' ' || chChar == '\n'))
                {
                    logBuilder.Append(' ');
                }
            }
            dataBuilder.Append(text);
        }

        /// <summary>
        /// Maps lt, gt, amp, nbsp and quot, in any letter case, to marker characters 1 to 5 in
        /// result[0]. Other entity names leave result[0] as it was.
        /// </summary>
        public void DecodeEntity(string oChar, string[] result)
        {
            if (CertificateCodec.EqualsIgnoreCase(oChar, "lt"))
            {
                result[0] = "" + '\u0001';
            }
            else if (CertificateCodec.EqualsIgnoreCase(oChar, "gt"))
            {
                result[0] = "" + '\u0002';
            }
            else if (CertificateCodec.EqualsIgnoreCase(oChar, "amp"))
            {
                result[0] = "" + '\u0003';
            }
            else if (CertificateCodec.EqualsIgnoreCase(oChar, "nbsp"))
            {
                result[0] = "" + '\u0004';
            }
            else if (CertificateCodec.EqualsIgnoreCase(oChar, "quot"))
            {
                result[0] = "" + '\u0005';
            }
        }

        /// <summary>
        /// The third parameter holds the tag name used in all comparisons below. The tag is rebuilt
        /// in the HTML copy with its attributes, and local image and link references are replaced
        /// by cid: values. Plain-text line breaks are added for block tags. A PRE tag switches
        /// AppendEscapedText to keeping whitespace as is.
        /// </summary>
        public void AddStartTag(string lpszTagName, string lpszFullTag, string uTagNameLength, bool bHasEmbeddedSlash)
        {
            dataBuilder.Append("<").Append(uTagNameLength);

            bool bIsImageOfSomeKind = CertificateCodec.EqualsIgnoreCase(uTagNameLength, "IMG");
            bool bIsCSSImage = CertificateCodec.EqualsIgnoreCase(uTagNameLength, "LINK");
            bool bIsBody = CertificateCodec.EqualsIgnoreCase(uTagNameLength, "BODY");
            bool bIsBase = CertificateCodec.EqualsIgnoreCase(uTagNameLength, "BASE");
            if (CertificateCodec.EqualsIgnoreCase(uTagNameLength, "PRE"))
            {
                isQueued = true;
            }
            for (int nAttribute = 0; nAttribute < m_hyperlinkParser.Attributes.GetSize(); nAttribute++)
            {
                XmlAttribute pHyperlinkAttribute = (XmlAttribute)m_hyperlinkParser.Attributes.GetAt(nAttribute);
                string strName = pHyperlinkAttribute.GetLocalName();
                string strValue = pHyperlinkAttribute.GetValue();
                if (NoMoreElementsException.MatchesPrefix<string, string>(AttachmentPart.V<string>(strValue, 332, 353), "file:///", 350, 267))
                {
                    strValue = CertificateCodec.SubstringFrom(strValue, 8);
                }
                dataBuilder.Append(" " + strName);
                // An attribute with an empty value is written as a bare name, such as " nowrap".
                if (LimitedStream.GetStringLength<string>(strValue, 470, 479) > 0)
                {
                    bool bHasImage = XOAuth2Mechanism.IndexOfText<string, string>(strValue, "://", '\u0219', 548) >= 0;
                    if (!(bHasImage || CertificateCodec.IsEmptyText(lastReply) || NoMoreElementsException.MatchesPrefix<string, string>(strValue, "data:", 739, 694)))
                    {
                        bHasImage = XOAuth2Mechanism.IndexOfText<string, string>(lastReply, "://", '\u0238', 517) >= 0;
                    }
                    // Single quotes are used when the value contains a double quote at an index
                    // above zero. Otherwise double quotes are used.
                    char chQuote = (XOAuth2Mechanism.IndexOfText<string, string>(strValue, "\"", '\u0273', 590) > 0) ? '\'' : '"';
                    dataBuilder.Append("=" + chQuote);
                    if (bIsImageOfSomeKind && !bHasImage && CertificateCodec.EqualsIgnoreCase(strName, "SRC"))
                    {
                        // data: URIs already carry their content and are copied unchanged. Any
                        // other IMG SRC is resolved against the BASE href and replaced by the cid
                        // of the registered image.
                        if (NoMoreElementsException.MatchesPrefix<string, string>(strValue, "data:", 275, 326))
                        {
                            dataBuilder.Append(strValue);
                        }
                        else
                        {
                            dataBuilder.Append("cid:" + GetImageContentID(-1, ResolveRelativeUrl(lastReply, strValue)));
                        }
                    }
                    else if (bIsCSSImage && !bHasImage && CertificateCodec.EqualsIgnoreCase(strName, "HREF") && BufferFrame.ReadCharAt<string>(strValue, 0, 80, 118) != '/')
                    {
                        dataBuilder.Append("cid:" + GetCSSContentID(-1, ResolveRelativeUrl(lastReply, strValue)));
                    }
                    else if (bIsBody && !bHasImage && CertificateCodec.EqualsIgnoreCase(strName, "BACKGROUND"))
                    {
                        if (IsImageType(strValue))
                        {
                            dataBuilder.Append("cid:" + GetImageContentID(-1, ResolveRelativeUrl(lastReply, strValue)));
                        }
                        else
                        {
                            dataBuilder.Append("cid:" + GetCSSContentID(-1, ResolveRelativeUrl(lastReply, strValue)));
                        }
                    }
                    else if (bIsBase && CertificateCodec.EqualsIgnoreCase(strName, "HREF"))
                    {
                        // Stored for resolving references in later tags only. References in tags
                        // that came before BASE are not affected.
                        lastReply = strValue;
                        dataBuilder.Append(strValue);
                    }
                    else
                    {
                        // Ordinary attribute values are written with the entity markers turned
                        // back into entities, so a decoded "&lt;" inside a value stays escaped.
                        char[] arrChars = (char[])BlowfishDecryptor.ConvertToCharArray<string>(strValue, 365, 379);
                        for (int nValueChar = 0; nValueChar < arrChars.Length; ++nValueChar)
                        {
                            switch (arrChars[nValueChar])
                            {
                                case '\u0001':
                                    dataBuilder.Append("&lt;");
                                    break;
                                case '\u0002':
                                    dataBuilder.Append("&gt;");
                                    break;
                                case '\u0003':
                                    dataBuilder.Append("&amp;");
                                    break;
                                case '\u0004':
                                    dataBuilder.Append("&nbsp;");
                                    break;
                                case '\u0005':
                                    dataBuilder.Append("&quot;");
                                    break;
                                default:
                                    dataBuilder.Append(arrChars[nValueChar]);
                                    break;
                            }
                        }
                    }

                    dataBuilder.Append(chQuote);
                }
            }

            // Always closes with ">", so a self-closing tag such as <br/> is written as <br>.
            dataBuilder.Append(">");

            // Plain-text layout: P adds a blank line, the listed block tags add one line break,
            // and TD, TH, LI, DT and DD add two spaces. LI, DT and DD therefore get both a line
            // break and the indent.
            if (CertificateCodec.EqualsIgnoreCase(uTagNameLength, "P"))
            {
                logBuilder.Append("\r\n\r\n");
            }
            else if (CertificateCodec.EqualsIgnoreCase(uTagNameLength, "BR")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "LI")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "DT")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "DD")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "UL")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H1")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H2")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H3")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H4")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H5")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H6")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H7")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H8")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "H9")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "DIV")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "OL")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "TR"))
            {
                logBuilder.Append("\r\n");
            }

            if (CertificateCodec.EqualsIgnoreCase(uTagNameLength, "TD")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "TH")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "LI")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "DT")
                || CertificateCodec.EqualsIgnoreCase(uTagNameLength, "DD"))
            {
                logBuilder.Append("  ");
            }
        }

        /// <summary>
        /// Closing PRE ends verbatim whitespace. A closing tag is written unless the parser reports
        /// an embedded slash, which avoids a duplicate close for a tag such as &lt;br/&gt;.
        /// </summary>
        public void AddEndTag(string lpszTagName, string lpszFullTag, string uTagNameLength, bool bHasEmbeddedSlash)
        {
            if (CertificateCodec.EqualsIgnoreCase(uTagNameLength, "PRE"))
            {
                isQueued = false;
            }

            if (!bHasEmbeddedSlash)
            {
                dataBuilder.Append("</" + uTagNameLength + ">");
            }
        }

        /// <summary>
        /// This method and the three after it rebuild processing instructions, comments,
        /// conditional comments and declarations in the HTML copy only. The plain text gets nothing
        /// from them.
        /// </summary>
        public void AddProcessingInstruction(string lpszPIText)
        {
            dataBuilder.Append("<?" + lpszPIText + ">");
        }

        public void AddComment(string strComment)
        {
            dataBuilder.Append("<!--" + strComment + "-->");
        }

        public void AddConditionalComment(string strCondition, string text)
        {
            // Conditions starting with "if", or equal to "endif", are written as "<![if ...]>".
            // Others are written as a marked section, for example "CDATA" with text "x" becomes
            // "<![ CDATA [x]]>".
            if (NoMoreElementsException.MatchesPrefix<string, string>(AttachmentPart.V<string>(strCondition, 918, 955), "if", 970, 927) || CertificateCodec.EqualsIgnoreCase(strCondition, "endif"))
            {
                dataBuilder.Append("<![" + strCondition + "]>");
            }
            else
            {
                dataBuilder.Append("<![ " + strCondition + " [" + text + "]]>");
            }
        }

        public void AddDeclaration(string text)
        {
            dataBuilder.Append("<!" + text + ">");
        }

        private bool IsImageType(string strImageFilename)
        {
            // The value returned by the TextNormalizer.H call is compared with the lowercase
            // extensions .jpg, .bmp, .png, .gif and .jpeg.
            string strLowered = TextNormalizer.H<string>(AttachmentPart.V<string>(strImageFilename, 511, 466), 691, 751);

            if (strLowered.EndsWith(".jpg")
                || strLowered.EndsWith(".bmp")
                || strLowered.EndsWith(".png")
                || strLowered.EndsWith(".gif") || strLowered.EndsWith(".jpeg"))
            {
                return true;
            }

            return false;
        }
        #endregion
        #endregion

        /// <summary>
        /// Sets only the padding mode. The last two parameters are ignored.
        /// </summary>
        internal static void ConfigureSymmetricAlgorithm<T0>(T0 pAlgorithm, PaddingMode pPaddingMode, short nUnused, char chUnused) where T0 : SymmetricAlgorithm
        {
            pAlgorithm.Padding = pPaddingMode;
        }

        /// <summary>
        /// The text is cast to string before parsing. On failure TryParse returns false and sets
        /// pAddress to null.
        /// </summary>
        internal static bool TryParseIPAddress<T0>(T0 pText, ref IPAddress pAddress, int nUnused, char chUnused) where T0 : class
        {
            return IPAddress.TryParse((string)(object)pText, out pAddress);
        }
    }
    #endregion
}
