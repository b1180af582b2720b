/*
 * Turns the in-memory feed back into bytes and exchanges feeds and entries with a server. Render
 * writes an XML declaration, a feed start tag carrying each namespace declaration from
 * context.Left, the document content and the closing tag, and stores the result in data. The
 * request methods follow one order: ApplySlugHeader rebuilds the extra headers, the request is
 * sent, and the received bytes replace data. SaveToFile and SaveAsFile send either the file at
 * filePath or the selected entry; in the entry case the returned entry replaces the selected entry
 * and the entry list. The event overrides forward transport notifications to the owner when it
 * implements IColumnWriter.
 */
using System.Collections;

namespace QuadeRix
{
    internal partial class AtomFeed
    {
        /// <summary>
        /// Renders the feed into its raw form.
        /// </summary>
        private void Render()
        {
            ByteBuffer5 buffer = new ByteBuffer5();
            // The root start tag is left open so the namespace declarations can be appended to it
            // as attributes.
            buffer.SetText("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<feed");
            // This runs before the loop so any declaration it adds is written along with the rest.
            EnsureAtomNamespace();

            for (int i = 0; i < context.Left.GetCount(); i++)
            {
                XmlAttribute attribute = (XmlAttribute)context.Left.GetItem(i);
                buffer.AppendText(" " + XmlnsPrefix);
                // A declaration named xmlns is written as the default namespace, xmlns="..."; any
                // other name, such as "dc", becomes xmlns:dc="...".
                if (!TextHelper2.Matches<string, string>(attribute.GetName(), XmlnsPrefix, 165, 146))
                {
                    buffer.AppendText(":");
                    buffer.AppendText(attribute.GetName());
                }
                buffer.AppendText("=\"");
                buffer.AppendText(attribute.GetValue());
                buffer.AppendText("\"");
            }

            buffer.AppendText(">");
            // The document writes its content between the start and end tags. Clearing the change
            // flags afterwards lets GetBytes return this output without rendering again.
            context.Right.WriteContent(buffer);
            buffer.AppendText("\r\n</feed>");
            data = buffer.ToArray();
            SetModified(false);
        }

        /// <summary>
        /// Adds the Atom namespace declaration when neither it nor a default namespace is declared.
        /// </summary>
        private void EnsureAtomNamespace()
        {
            // Nothing is added when any declaration already binds the Atom namespace under some
            // prefix, or when a default namespace exists, even with a different value.
            for (int i = 0; i < context.Left.GetCount(); i++)
            {
                XmlAttribute attribute = (XmlAttribute)context.Left.GetItem(i);
                if (TextHelper2.Matches<string, string>(AtomNamespace, attribute.GetValue(), 258, 309)
                    || TextHelper2.Matches<string, string>(XmlnsPrefix, attribute.GetName(), 939, 924))
                {
                    return;
                }
            }
            // The arguments are value then name, as in AddAttribute, so this adds a default
            // namespace declaration.
            context.Left.Add(new XmlAttribute(AtomNamespace, XmlnsPrefix));
        }

        private void ApplySlugHeader()
        {
            // The headers start from the raw header text on every call, so the slug line does not
            // build up across requests; an empty slug leaves the raw text as the whole header set.
            TextBuffer3 headers = new TextBuffer3(context.Text);
            if (EncodeStream.GetStringLength<string>(slug, 244, 195) > 0)
            {
                headers.AppendString(TransferPump.ReplaceText<string, string, string>("Slug: ", slug, SessionBase.NewLine, '˗', '˜'));
            }
            SetExtraHeaders(headers.ToText());
        }

        public void Publish(string url)
        {
            ApplySlugHeader();
            Qd(context.Source);
            SetRequestPostData(SessionBase.emptyBytes);
            DoDelete(url);
        }

        /// <summary>
        /// Requests the given url and parses the response when it is an Atom document.
        /// </summary>
        public void ApplyEntries(string url)
        {
            ApplySlugHeader();
            Qd(context.Source);
            DoGet(url);
            data = GetReceivedBytes();

            // Only a content-type header that matches application/atom+xml, ignoring case,
            // triggers parsing. Any other response leaves the current entries in place, while data
            // still holds the received bytes. Null items in the header list are skipped.
            for (int i = 0; i < ResponseHeaderList.GetCount(); i++)
            {
                TextAccumulator2 header = (TextAccumulator2)ResponseHeaderList.GetAt(i);
                if (header != null && EncodingHelper.EqualsIgnoreCaseText(header.GetFrameworkLabel(), "content-type"))
                {
                    if (EncodingHelper.EqualsIgnoreCaseText(header.GetBuffer(), "application/atom+xml"))
                    {
                        ParseBytes(GetReceivedBytes());
                    }
                }
            }
        }

        private void ApplyContentType()
        {
            // An explicit content type comes first, then an existing file chooses by its
            // extension. A path to a missing file falls back to context.Source, which is empty
            // here, and with no path at all the Atom type is used. An existing file whose
            // extension is not listed causes no Qd call.
            if (EncodeStream.GetStringLength<string>(context.Source, 817, 774) > 0)
            {
                Qd(context.Source);
            }
            else if (EncodeStream.GetStringLength<string>(filePath, 417, 406) > 0 && new FileWrapper(filePath).Exists())
            {
                // The extension is the text after the last '.' in filePath, so "photo.png" gives
                // "png".
                string extension = (string)TransferEventsBase.EncodeValue<string>(
                    EncodingHelper.SubstringFrom(filePath, OpeningParenToken.FindLastIndex<string>(filePath, '.', 265, 'ō') + 1), 'N', 85);

                if (TextHelper2.Matches<string, string>(extension, "htm", 782, 825))
                {
                    Qd("text/html");
                }
                else if (TextHelper2.Matches<string, string>(extension, "txt", 829, 778))
                {
                    Qd("text/plain");
                }
                else if (TextHelper2.Matches<string, string>(extension, "jpg", 774, 817))
                {
                    Qd("image/jpg");
                }
                else if (TextHelper2.Matches<string, string>(extension, "gif", 983, 992))
                {
                    Qd("image/gif");
                }
                else if (TextHelper2.Matches<string, string>(extension, "bmp", 482, 469))
                {
                    Qd("image/bmp");
                }
                else if (TextHelper2.Matches<string, string>(extension, "png", 857, 878))
                {
                    Qd("image/png");
                }
                else if (TextHelper2.Matches<string, string>(extension, "exe", 139, 188))
                {
                    Qd("application/stream");
                }
            }
            else if (filePath.Length > 0)
            {
                Qd(context.Source);
            }
            else
            {
                Qd("application/atom+xml");
            }
        }

        /// <summary>
        /// Sends the selected entry, or the file when one is set, and keeps the returned entry.
        /// </summary>
        public void SaveToFile(string url)
        {
            ApplySlugHeader();
            ApplyContentType();

            // A set file path means the file is sent instead of the selected entry. The file must
            // exist, or the call fails with CodeRecordError before any request goes out.
            if (EncodeStream.GetStringLength<string>(filePath, 148, 163) > 0)
            {
                if (!new FileWrapper(filePath).Exists())
                {
                    throw new ConnectionException(SessionBase.CodeRecordError, TransferPump.ReplaceText<string, string, string>("Cannot find file \"", filePath, "\".", '\u008F', '\u0084'));
                }
                D(filePath);
                SetRequestPostData(SessionBase.emptyBytes);
                DoPost(url);
                D("");
            }
            else
            {
                // The namespace declarations from context.Left are handed to the selected entry
                // before it is written into the body.
                EnsureAtomNamespace();
                context.Operands.SetNamespaceDecls((ElementList)CollectionFactory.M<ArrayList>(context.Left, 727, 'ˬ'));
                ByteBuffer5 body = new ByteBuffer5();
                context.Operands.WriteEntry(body);
                SetRequestPostData(body.ToArray());
                DoPost(url);

                // The response is parsed with writer, leaving reader and the loaded feed
                // untouched. The returned entry becomes the selected entry and the only member of
                // entries, and Add also appends its node to the source node of entries.
                writer.AppendXPath(timeoutWaiter.DecodeBytes(GetReceivedBytes()));
                context.Operands = new AtomEntry2(writer.rootNode, writer.rootNode.GetParent(), -1, writer.GetNodeInner());
                ListClearer.j<ArrayList>(entries, 'Í', '\u009E');
                entries.Add(new AtomEntry2(writer.rootNode, writer.rootNode.GetParent(), -1, writer.GetNodeInner()));
            }
            // Both branches end with data holding the response body, so GetBytes returns it unless
            // something is later marked modified.
            data = GetReceivedBytes();
        }

        /// <summary>
        /// Sends the selected entry, or the file when one is set, by the alternate request and keeps the returned entry.
        /// </summary>
        public void SaveAsFile(string url)
        {
            ApplySlugHeader();
            ApplyContentType();

            // This works like SaveToFile, except that both branches send the request with DoPut
            // instead of DoPost.
            if (EncodeStream.GetStringLength<string>(filePath, 327, 368) > 0)
            {
                if (!new FileWrapper(filePath).Exists())
                {
                    throw new ConnectionException(SessionBase.CodeRecordError, TransferPump.ReplaceText<string, string, string>("Cannot find file \"", filePath, "\".", 'Ȇ', 'ȍ'));
                }
                D(filePath);
                SetRequestPostData(SessionBase.emptyBytes);
                DoPut(url);
                D("");
            }
            else
            {
                EnsureAtomNamespace();
                context.Operands.SetNamespaceDecls((ElementList)CollectionFactory.M<ArrayList>(context.Left, 134, '½'));
                ByteBuffer5 body = new ByteBuffer5();
                context.Operands.WriteEntry(body);
                SetRequestPostData(body.ToArray());
                DoPut(url);

                writer.AppendXPath(timeoutWaiter.DecodeBytes(GetReceivedBytes()));
                context.Operands = new AtomEntry2(writer.rootNode, writer.rootNode.GetParent(), -1, writer.GetNodeInner());
                ListClearer.j<ArrayList>(entries, '\u0088', 'Û');
                entries.Add(new AtomEntry2(writer.rootNode, writer.rootNode.GetParent(), -1, writer.GetNodeInner()));
            }
            data = GetReceivedBytes();
        }

        /// <summary>
        /// Writes the rendered feed to a file.
        /// </summary>
        public void WriteToFile(string fileName)
        {
            // Render clears the change flags, so GetBytes below returns the freshly rendered
            // bytes; errors from Render are not caught here.
            Render();
            try
            {
                StreamWrapper output = (StreamWrapper)(System.IO.Stream)new System.IO.BufferedStream((System.IO.Stream)(StreamWrapper)new FileWriteStream(fileName));
                output.Write(GetBytes());
                output.Flush();
            }
            catch (System.IO.IOException)
            {
                // Only I/O failures are turned into a ConnectionException, with code 304 and the
                // file name in the message.
                throw new ConnectionException(304, TransferPump.ReplaceText<string, string, string>("Can't write to file \"", fileName, "\".", 'ɝ', 'ɖ'));
            }
        }

        /// <summary>
        /// Each event override forwards to its listener method only when the owner implemented
        /// IColumnWriter at construction; otherwise the event is dropped.
        /// </summary>
        public override void OnError(int code, string description)
        {
            if (listener != null)
            {
                listener.OnColumnStatus(code, description);
            }
        }

        public override void OnMessageReceived(string name, int code, string text, string extra)
        {
            if (listener != null)
            {
                listener.OnLogConfigured(name, code, text);
            }
        }

        public override void OnClosed(int code, string description)
        {
            // The base handling runs before the listener is told of the close.
            base.OnClosed(code, description);
            if (listener != null)
            {
                listener.OnColumnValue(code, description);
            }
        }

        public override void OnTransferStart(int index)
        {
            if (listener != null)
            {
                listener.OnColumnClosed(index);
            }
        }

        public override void OnDataBlock(int index, long position, byte[] block)
        {
            if (listener != null)
            {
                // The listener also receives a percentage that Chunks[index] computes from
                // position, so index must be valid for Chunks.
                listener.OnColumnData(index, position, Chunks[index].GetPercent(position), block);
            }
        }

        public override void OnFinished(int index)
        {
            if (listener != null)
            {
                listener.OnColumnCount(index);
            }
        }

        public override void OnResult(int code, string text)
        {
            if (listener != null)
            {
                listener.OnColumnQuery(code, text);
            }
        }

        public override void OnHeader(string name, string value)
        {
            if (listener != null)
            {
                listener.OnColumnPair(name, value);
            }
        }

        public override void OnRedirect(string text, bool[] flags)
        {
            if (listener != null)
            {
                listener.OnColumnFlags(text, flags);
            }
        }

        public override void OnSetCookie(string first, string second, string third, string fourth, string fifth, bool flag)
        {
            if (listener != null)
            {
                listener.OnColumnSource(first, second, third, fourth, fifth, flag);
            }
        }

        public override void OnStatus(string name, int code, string text)
        {
            if (listener != null)
            {
                listener.OnColumnLog(name, code, text);
            }
        }
    }
}
