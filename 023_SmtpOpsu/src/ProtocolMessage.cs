using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
    /// <summary>
    /// Holds the state of one protocol message. It derives from MailConstants, so every instance
    /// also carries the shared constant fields.
    /// </summary>
    internal abstract class ProtocolMessage : MailConstants, ICloneable
    {
        internal string RemoteBanner;
        internal string Tag;
        internal int Count;
        internal MessageData Session;
        internal bool isSecure;
        internal MimeMessage Encoder;
        internal bool isComplete;
        internal string Host;
        internal string Helo;
        internal string Subject;
        internal int Size;
        internal int Retries;
        internal string Reply;
        internal NavigationNode Stream;
        internal int ReplyCode;
        internal NodeLocation Options;

        /// <summary>
        /// This is a shallow copy. Reference fields such as Session, Encoder, Stream and Options
        /// are shared between the original and the clone.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Keeps reference equality. Equals and GetHashCode must stay consistent if either is
        /// changed.
        /// </summary>
        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns null here; subclasses that have a name override it.
        /// </summary>
        public virtual string GetName()
        {
            return null;
        }

        /// <summary>
        /// Copies nothing here; subclasses override it to take over their own fields.
        /// </summary>
        public virtual void CopyFrom(ProtocolMessage source)
        {
        }

        protected ProtocolMessage()
        {
        }

        internal static byte[] GetRawData<T0>(T0 data, char check1, int check2) where T0 : AsnEncodedData
        {
            return data.RawData;
        }

        internal static string GetKeyAlgorithmOid<T0>(T0 certificate, short check1, int check2) where T0 : X509Certificate
        {
            return certificate.GetKeyAlgorithm();
        }

        /// <summary>
        /// The format must be a string, and args is applied as composite-format arguments. A
        /// placeholder index past args throws FormatException.
        /// </summary>
        internal static void WriteFormatted<T0, T1>(T0 writer, T1 format, object[] args, int check1, char check2) where T0 : TextWriter where T1 : class
        {
            writer.WriteLine((string)(object)format, args);
        }
    }
}
