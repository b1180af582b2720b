namespace QuadeRix
{
	/// <summary>Holds ImapClient's settings and the state of the message it works on.</summary>
	internal static class ImapClientData
	{
		/// <summary>
		/// The mailbox, message set, flags, message headers and text, byte range, lists and options of
		/// an ImapClient session, each set by the constructor and read by its members.
		/// </summary>
		internal sealed class ImapSettings
		{
			internal string AclRights;
			internal int gxl;
			internal string CustomCommand;
			internal string Mailbox;
			internal string MessageContentEncoding;
			internal string MessageDate;
			internal string MessageFlags;
			internal string MessageFrom;
			internal int HeaderLimit;
			internal ElementList MessageHeaders;
			internal string MessageId;
			internal string MessageReplyTo;
			internal string MessageSet;
			internal string GmailMessageId;
			internal string GmailThreadId;
			internal string GmailLabels;
			internal long MessageSize;
			internal ByteBuffer5 MessageText;
			internal string MessageTextCharset;
			internal string NewMailboxName;
			internal string SearchCriteria;
			internal string SortCriteria;
			internal bool EnableIdle;
			internal bool UidMode;
			internal bool PeekMode;
			internal bool MailboxSelected;
			internal bool Overwrite;
			internal long StartByte;
			internal long EndByte;
			internal bool IgnoreEmptyHeaderFields;
			internal bool AutoDecodeParts;
			internal string UidValidity;
			internal IMetadataWriter EventSink;
			internal int MessageInfoLimit;
			internal ElementList Recipients;
			internal ElementList MailboxList;
			internal bool Utf7MailboxNames;
			internal MultiFormatCodec Codec;
			internal bool UseAttachmentNameParam;
		}
	}
}
