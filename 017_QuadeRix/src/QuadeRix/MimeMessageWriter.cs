namespace QuadeRix {
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The HTML mail component: an SmtpSession whose message is built as MIME when it is sent
    /// (Quit): a plain text (made from the HTML when ParseHtml is set), an HTML text
    /// with the images it refers to by content id (multipart/related), and attachments
    /// (multipart/mixed). Under the names its wrappers call, GetRecipientList and SetToAddress
    /// are the message text, ClearStatus the HTML text, GetStatus and SetPassword the HTML file,
    /// GetAuthUser the ParseHtml flag, GetRecipients the attachments and GetHeaders their count;
    /// the SmtpSession members of those names are reached through a cast.
    /// </summary>
    internal class MimeMessageWriter : SmtpSession {
        private string messageText;
        private string htmlText;
        private string htmlFile;
        /// <summary>ParseHtml: when set, a message without text gets one made from its HTML.</summary>
        private bool parseHtml;
        private bool useSsl;
        private ElementList images;
        private ElementList attachments;
        /// <summary>The MIME headers of the message being sent, added to the other headers.</summary>
        private string mimeHeaders;

        public MimeMessageWriter(object listener, object context) : base(listener, context) {
            messageText = "";
            htmlText = "";
            htmlFile = "";
            parseHtml = false;
            useSsl = false;
            images = new ElementList();
            attachments = new ElementList();
            mimeHeaders = "";
        }

        public new string GetRecipientList() {
            return messageText;
        }

        public new void SetToAddress(string value) {
            messageText = value != null ? value : "";
        }

        public void SetContentText(string value) {
            htmlText = value != null ? value : "";
        }

        public new string ClearStatus() {
            return htmlText;
        }

        public void SetBypassHtmlConverter(bool value) {
            parseHtml = value;
        }

        public new bool GetAuthUser() {
            return parseHtml;
        }

        public new string GetStatus() {
            return htmlFile;
        }

        /// <summary>Loads the HTML text from a file.</summary>
        public new void SetPassword(string fileName) {
            htmlFile = fileName != null ? fileName : "";
            if (htmlFile.Length > 0) {
                htmlText = File.ReadAllText(htmlFile);
            }
        }

        public bool GetUseSsl() {
            return useSsl;
        }

        public void SetUseSsl(bool value) {
            useSsl = value;
        }

        public ElementList GetImages() {
            return images;
        }

        public new ElementList GetRecipients() {
            return attachments;
        }

        public new int GetHeaders() {
            return attachments.Count;
        }

        public Attachment GetAttachment(int index) {
            return (Attachment)attachments[index];
        }

        public void AddAttachment(string fileName) {
            attachments.Add(new Attachment(fileName));
        }

        /// <summary>Whether attachments are staged in a temporary file; this component keeps them in memory.</summary>
        protected internal virtual bool IsTempFileEnabled() {
            return false;
        }

        public override string GetMessageText() {
            string headers = base.GetMessageText();
            if (mimeHeaders.Length == 0) {
                return headers;
            }
            if (headers.Length > 0 && !headers.EndsWith("\r\n")) {
                headers += "\r\n";
            }
            return headers + mimeHeaders;
        }

        /// <summary>Builds the MIME message, then sends it.</summary>
        public override void Quit() {
            BuildMessage();
            try {
                base.Quit();
            } finally {
                mimeHeaders = "";
            }
        }

        /// <summary>Binds a listening socket; the last two arguments are not used.</summary>
        internal static void K<T0>(T0 socket, IPEndPoint endpoint, int key1, int key2) where T0 : Socket {
            socket.Bind(endpoint);
        }

        private void BuildMessage() {
            string text = messageText;
            if (htmlText.Length > 0 && text.Length == 0 && parseHtml) {
                text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(htmlText, "<(script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", ""));
            }
            if (htmlText.Length == 0 && attachments.Count == 0) {
                mimeHeaders = "";
                SetBodyText(text);
                return;
            }
            string[] part = TextPart("text/plain", text);
            if (htmlText.Length > 0) {
                string[] html = TextPart("text/html", htmlText);
                part = Multipart("alternative", new string[][] { part, html });
                if (images.Count > 0) {
                    string[][] related = new string[images.Count + 1][];
                    related[0] = part;
                    for (int index = 0; index < images.Count; index++) {
                        related[index + 1] = ImagePart((ConnectionSettings13)images[index], index);
                    }
                    part = Multipart("related", related);
                }
            }
            if (attachments.Count > 0) {
                string[][] mixed = new string[attachments.Count + 1][];
                mixed[0] = part;
                for (int index = 0; index < attachments.Count; index++) {
                    mixed[index + 1] = AttachmentPart(GetAttachment(index));
                }
                part = Multipart("mixed", mixed);
            }
            mimeHeaders = "MIME-Version: 1.0\r\n" + part[0];
            SetBodyBytes(Encoding.ASCII.GetBytes(part[1]));
        }

        internal static string[] TextPart(string contentType, string text) {
            return BinaryPart("Content-Type: " + contentType + "; charset=\"utf-8\"\r\n", Encoding.UTF8.GetBytes(text));
        }

        private static string[] ImagePart(ConnectionSettings13 image, int index) {
            string id = image.GetSecond().Length > 0 ? image.GetSecond() : "image" + (index + 1).ToString();
            string type = image.GetOsMajorVersion().Length > 0 ? image.GetOsMajorVersion() : "application/octet-stream";
            string name = Path.GetFileName(image.GetName());
            return BinaryPart("Content-Type: " + type + "; name=\"" + name + "\"\r\nContent-ID: <" + id + ">\r\nContent-Disposition: inline; filename=\"" + name + "\"\r\n", File.ReadAllBytes(image.GetName()));
        }

        internal static string[] AttachmentPart(Attachment attachment) {
            byte[] data;
            string name = attachment.GetFrameworkLabel();
            StreamWrapper stream = attachment.GetAttachmentInfo();
            if (stream != null) {
                MemoryStream memory = new MemoryStream();
                byte[] buffer = new byte[65536];
                int read;
                while ((read = stream.ReadBlock(buffer, 0, buffer.Length)) > 0) {
                    memory.Write(buffer, 0, read);
                }
                data = memory.ToArray();
            } else {
                data = File.ReadAllBytes(attachment.IsDirty2());
                if (string.IsNullOrEmpty(name)) {
                    name = Path.GetFileName(attachment.IsDirty2());
                }
            }
            return BinaryPart("Content-Type: application/octet-stream; name=\"" + name + "\"\r\nContent-Disposition: attachment; filename=\"" + name + "\"\r\n", data);
        }

        /// <summary>A part as its headers and its body, the body in base64 lines of 76 characters.</summary>
        private static string[] BinaryPart(string headers, byte[] data) {
            string encoded = Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks);
            return new string[] { headers + "Content-Transfer-Encoding: base64\r\n", encoded + "\r\n" };
        }

        internal static string[] Multipart(string subtype, string[][] parts) {
            string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            StringBuilder body = new StringBuilder();
            body.Append("This is a message encoded in MIME format.\r\n");
            foreach (string[] part in parts) {
                body.Append("\r\n--").Append(boundary).Append("\r\n");
                body.Append(part[0]).Append("\r\n").Append(part[1]);
            }
            body.Append("\r\n--").Append(boundary).Append("--\r\n");
            return new string[] { "Content-Type: multipart/" + subtype + "; boundary=\"" + boundary + "\"\r\n", body.ToString() };
        }
    }
}
