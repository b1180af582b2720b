/*
 * Builds a MIME part marked with content disposition "attachment" from an optional source path,
 * name, stream and transfer encoding. Every shorter constructor forwards to the four-argument one,
 * which applies only the values given and then sets the disposition. When a stream is attached,
 * the file name is kept in step with it: SetName copies the name into the file name, and
 * SetAttachmentInfo sets it from GetFrameworkLabel.
 */
namespace QuadeRix {
    internal sealed class Attachment : MimeEntity {
        public Attachment() : this("", "", (StreamWrapper)null, "") {}
        public Attachment(string source) : this(source, "", (StreamWrapper)null, "") {}
        /// <summary>
        /// The name comes first here, but the source comes first in the full constructor.
        /// </summary>
        public Attachment(string name, string source) : this(source, name, (StreamWrapper)null, "") {}
        public Attachment(string name, StreamWrapper stream) : this("", name, stream, "") {
        }
        public Attachment(string name, StreamWrapper stream, string encoding) : this("", name, stream, encoding) {
        }
        public Attachment(string source, string name, StreamWrapper stream, string encoding) {
            bool empty = EncodeStream.GetStringLength<string>(encoding, 729, 750) <= 0;
            if (!empty) {
                this.SetTransferEncoding(encoding);
            }
            empty = EncodeStream.GetStringLength<string>(source, 699, 652) <= 0;
            if (!empty) {
                SetContentId(source);
            }
            empty = EncodeStream.GetStringLength<string>(name, 198, 241) <= 0;
            if (!empty) {
                SetName(name);
            }
            // The stream is attached after the name, so during construction SetName sees no stream
            // yet and only SetAttachmentInfo sets the file name.
            bool noStream = stream == null;
            if (!noStream) {
                SetAttachmentInfo(stream);
            }
            SetContentDisposition("attachment");
        }
        public string IsDirty2() {
            object source = GetSource();
            // A direct cast, so a non-string source throws InvalidCastException while null passes
            // through.
            return (string)source;
        }
        public StreamWrapper GetAttachmentInfo() {
            object stream = GetSourceStream();
            // as gives null when the stored source is not a StreamWrapper.
            return stream as StreamWrapper;
        }
        public override void SetName(string name) {
            base.SetName(name);
            bool noStream = GetAttachmentInfo() == null;
            if (!noStream) {
                SetFileName(name);
            }
        }
        public void SetContentId(string source) {
            this.SetSourcePath(source);
        }
        public void SetAttachmentInfo(StreamWrapper stream) {
            bool noStream = stream == null;
            if (!noStream) {
                SetFileName(this.GetFrameworkLabel());
            }
            SetSourceStream(stream);
        }
        public override object Clone() {
            // Shallow copy: reference fields such as the stream are shared with the original.
            object copy = MemberwiseClone();
            return copy;
        }
    }
}
