using System;
using System.IO;

namespace HttpOpsl
{
    /// <summary>
    /// Wraps one MimeMessage and maps its parts to per-index getters; each getter indexes
    /// GetParts() afresh, so idx must be below GetCount().
    /// </summary>
    internal class CertificateListReader : MimeEventHandler, IDisposable
    {
        private CertificateStoreReader.Handles handles;

        #region Constructors/Destructors
        public CertificateListReader()
            : this(null)
        {
        }

        public CertificateListReader(IEventSink owner)
        {
            handles = new CertificateStoreReader.Handles();
            handles.Message = null;
            handles.Sink = owner;
            try
            {
                // If construction or any root setter throws, the exception is swallowed and
                // Message may stay null, making later calls fail with NullReferenceException.
                handles.Message = new MimeMessage(this, this);
                // The root boundary, content type, transfer encoding and location start empty so
                // that only values given later take effect.
                handles.Message.SetRootBoundary("");
                handles.Message.SetRootContentType("");
                handles.Message.SetRootTransferEncoding("");
                handles.Message.SetRootLocation("");
            }
            catch (HttpOpsException)
            {
            }
        }

        public void Dispose()
        {
            // The null check and reset let Dispose run more than once without touching a disposed
            // message.
            if (handles.Message != null)
            {
                handles.Message.Dispose();
                handles.Message = null;
            }
        }
        #endregion

        #region Public Methods
        public string ReadDetails()
        {
            // The "as string" cast yields null rather than throwing when the value is not a
            // string.
            return handles.Message.GetRootBoundary() as string;
        }

        public void AddSetting(string toSet)
        {
            try
            {
                // Library errors are rethrown as SessionException so callers handle a single
                // exception type.
                handles.Message.SetRootLocation(toSet);
            }
            catch (HttpOpsException ipe)
            {
                throw new SessionException(ipe);
            }
        }

        public int GetCount()
        {
            return handles.Message.GetParts().Count;
        }

        public string GetName(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetDispositionValue() as string;
        }

        public string GetIssuer(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetLabel() as string;
        }

        public string GetFriendlyName(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetOsMajorVersion() as string;
        }

        public string GetThumbprint(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetContentTypeHeader() as string;
        }

        public string GetPublicKey(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetAttachmentName() as string;
        }

        public byte[] GetRawData(int idx)
        {
            return (byte[])(((MimeEntity)handles.Message.GetParts()[idx]).GetData());
        }

        public int GetFlags(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetEncodingIndex();
        }

        public string GetSerialNumber(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetFileName() as string;
        }

        public string GetNotes(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetVersionTag() as string;
        }

        public string GetHashValue(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetName() as string;
        }

        public int GetKeyLength(int idx)
        {
            return ((MimeEntity)handles.Message.GetParts()[idx]).GetLength();
        }

        /// <summary>
        /// Takes a "Name=value" string, as Load passes with "CharSet=" and "TempFilePath=", and
        /// returns the library's reply as a string or null.
        /// </summary>
        public string LookupEntry(string toSet)
        {
            try
            {
                return handles.Message.ConfigureProperty(toSet) as string;
            }
            catch (HttpOpsException ipe)
            {
                throw new SessionException(ipe);
            }
        }

        public void LoadStream(Stream storage)
        {
            try
            {
                // The direct cast throws InvalidCastException for any Stream that is not a
                // StreamAdapter.
                handles.Message.SetSeekableStream((StreamAdapter)storage);
            }
            catch (HttpOpsException ipe)
            {
                throw new SessionException(ipe);
            }
        }

        /// <summary>
        /// Each event is forwarded to the sink only when one was given; with no sink it is dropped.
        /// </summary>
        public virtual void OnAttributeSet(int delay, string stringEvents)
        {
            if (handles.Sink != null)
                handles.Sink.L(delay, stringEvents);
        }

        public virtual void OnBlobSet(int delay, string stringEvents, byte[] rawEvents)
        {
            if (handles.Sink != null)
                handles.Sink.c(delay, stringEvents, rawEvents);
        }

        public virtual void OnItemRemoved(int delay)
        {
            if (handles.Sink != null)
                handles.Sink.a(delay);
        }
        #endregion
    }
}
