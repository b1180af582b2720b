using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Web;

namespace SFTPConnector10U
{
    /// <summary>
    /// Encoder variant whose parts are created as file attachments instead of plain MIME parts; no
    /// event sink is passed to the base.
    /// </summary>
    internal sealed class ChunkedMimeEncoder : MimeEncoder2
    {

        public ChunkedMimeEncoder(object ownerObject) : base(null, ownerObject)
        {
        }

        /// <summary>
        /// Used for every part after the root, so parsed body parts become FileAttachment objects.
        /// </summary>
        protected internal override MimePart CreatePart()
        {
            MimePart mpart = new FileAttachment(false, this);
            return mpart;
        }
    }

}
