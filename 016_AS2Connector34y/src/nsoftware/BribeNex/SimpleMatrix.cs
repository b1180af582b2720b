/*
 * Declares internal callback interfaces, each a set of Do-prefixed methods, one for each event a
 * component can raise. It also declares a sealed class whose static constructor fills in three
 * kind values. The interfaces hold no state, and callers choose which implementation receives the
 * events.
 */
namespace nsoftware.BribeNex {
    internal interface IEMIMEEvents {
        void DoError(int errorCode, string description);
        /// <summary>
        /// Header events carry the index of the part, the field name, and the value as raw bytes
        /// rather than text.
        /// </summary>
        void DoHeader(int partIndex, string field, byte[] value);
        void DoProgress(int percentDone);
    }
    internal interface IEXMLpEvents {
        void DoCharacters(byte[] text);
        void DoComment(string text);
        /// <summary>
        /// Element events come as start and end pairs. Each carries the namespace, the local and
        /// qualified names, and a flag for empty elements.
        /// </summary>
        void DoEndElement(string ns, string element, string qName, bool isEmpty);
        void DoEndPrefixMapping(string prefix);
        void DoError(int errorCode, string description);
        void DoEvalEntity(string entity, string[] value);
        void DoIgnorableWhitespace(string text);
        void DoMeta(string text);
        void DoPI(string text);
        void DoSpecialSection(string sectionId, string text);
        void DoStartElement(string ns, string element, string qName, bool isEmpty);
        void DoStartPrefixMapping(string prefix, string uri);
    }
}
namespace nsoftware.InEDI {
    internal interface IEAS2ReceiverEvents {
        void DoEncryptedContent(string name, string value);
        void DoError(int errorCode, string description);
        void DoReadTransmission(string name, string value, string detail);
        void DoSignedContent(string name, string value);
        /// <summary>
        /// This signature is repeated exactly in the sender interface, so one handler method can
        /// serve both.
        /// </summary>
        void DoSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void DoSSLStatus(string message);
    }
    internal interface IEAS2SenderEvents {
        void DoConnected(int statusCode, string description);
        void DoDisconnected(int statusCode, string description);
        void DoEndTransfer(int direction);
        void DoError(int errorCode, string description);
        void DoHeader(string field, string value);
        void DoOutboundNotification(string name, string from, string to, string subject, string body, bool isSigned);
        void DoSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void DoSSLStatus(string message);
        void DoStartTransfer(int direction);
        /// <summary>
        /// A transfer event carries the direction, a byte count, a percentage, and the data as raw
        /// bytes.
        /// </summary>
        void DoTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
    internal interface IECertMgrEvents {
        void DoCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo);
        /// <summary>
        /// This differs from DoCertChain only in its last parameter: a private-key flag instead of
        /// two trust integers.
        /// </summary>
        void DoCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey);
        void DoError(int errorCode, string description);
        void DoKeyList(string keyContainer, int keyType, string algId, int keyLen);
        void DoStoreList(string certStore);
    }
    internal interface IEProfileMgrEvents {
        void DoError(int errorCode, string description);
        void DoPartnerInfo(string partnerId, string value);
        void DoTradingPartner(string partnerId, string[] values);
        void DoTradingPartnerList(string partnerId, string name);
    }
}
namespace AS2Connector30K {
    internal sealed class DefaultKinds : KindBase {
        /// <summary>
        /// These assignments run only when DefaultKinds is initialized, which happens at its first
        /// instance creation or at first access to a static member it declares. Until then, First,
        /// Second and Third keep whatever values they held before.
        /// </summary>
        static DefaultKinds() {
            First = 0;
            Second = 1;
            Third = 2;
        }
    }
}
