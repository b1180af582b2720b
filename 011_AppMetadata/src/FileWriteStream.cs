/*
 * Collects everything written into an in-memory buffer and writes it to the path through the file
 * service in one go when Close is called, so nothing reaches the file before then.
 */
using MelmeTro;
using System.IO;

namespace App.Metadata {
    internal sealed class FileWriteStream: OutputStreamWrapper {
        private ByteBuffer buffer = null;
        private bool discard = true;
        private RequestContext context = null;
        private string path = null;

        public FileWriteStream(string path, RequestContext context) {
            this.discard = false;
            this.buffer = new ByteBuffer ();
            this.context = context;
            this.path = path;
        }

        /// <summary>
        /// The file is opened with mode wf and the whole buffer is written at once. An RSBException
        /// from the file service is rethrown as an IOException carrying its message.
        /// </summary>
        public override void Close() {
            byte[] array = this.buffer.ToArray ();
            bool flag = this.discard;
            if (!flag) {
                MelmeTro.RSBFileService fileService = (MelmeTro.RSBFileService)this.context.CreateProcessor (ExportConstants.FileServiceName);
                try {
                    OutputStreamWrapper output = (OutputStreamWrapper)fileService.OpenWrite (this.path, "wf", true);
                    output.WriteRange (array, 0, array.Length);
                    output.Close ();
                } catch (MelmeTro.RSBException ex) {
                    throw new IOException (ex.GetMessage ());
                }
            }
        }

        public override void Write(byte[] data) {
            this.buffer.WriteBytes (data);
        }

        public override void Write(int value) {
            this.buffer.WriteInt (value);
        }
    }
}
