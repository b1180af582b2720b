/*
 * Builds a record of a received message disposition notification, either by parsing raw headers
 * and message bytes or by storing values that were already split apart, and exposes them through
 * getters. The parsing constructor loads a MimeMessage and checks whether it is multipart/signed.
 * If it is, the constructor takes the protocol parameter and reloads the message from its first
 * part. It then takes the first text part and the first disposition-notification part. Finally it
 * reads the received MIC and original message ID out of the notification's header lines.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	// Represents a received message disposition notification.

	internal sealed class MdnReport : EdiNodeBase
	{
		private String notification; // disposition-notification part
		private String textBody; // human-readable text part
		private String originalMessageId; // Original-Message-ID
		private byte[] originalMessage; // original message bytes
		/// <summary>
		/// Set only through SetSourceName and returned by GetFrameworkLabel; no constructor fills
		/// it.
		/// </summary>
		private String sourceName;
		private bool isSigned; // whether this is multipart/signed
		private String protocol; // protocol parameter used in multipart/signed
		private SelectionParameter.StringPair values; // Left: received MIC, Right: headers / content type

		public MdnReport()
		{
			// Each constructor sets every field to an empty value first, so the getters never
			// return null unless null is passed in.
			this.values = new SelectionParameter.StringPair();
			this.notification = "";
			this.textBody = "";
			this.values.Left = "";
			this.originalMessageId = "";
			this.values.Right = "";
			this.originalMessage = EdiConstants2.EmptyBytes;
			this.sourceName = "";

			this.isSigned = false;
			this.protocol = "";
		}

		public MdnReport(String headers, byte[] original_message)
		{
			this.values = new SelectionParameter.StringPair();
			this.notification = "";
			this.textBody = "";
			this.values.Left = "";
			this.originalMessageId = "";
			this.values.Right = "";
			this.originalMessage = EdiConstants2.EmptyBytes;
			this.sourceName = "";

			this.isSigned = false;
			this.protocol = "";

			this.values.Right = headers;
			this.originalMessage = original_message;

			// Parts are read only after this set-headers, set-body and GetHashAlgorithm sequence,
			// and the signed branch repeats the same sequence.
			MimeMessage m = new MimeMessage(null, new object());
			m.SetBoundaryText(this.values.Right);
			m.SetBody(this.originalMessage);
			m.GetHashAlgorithm();

			// GetContent returns this text from the message, not the headers argument as passed.
			this.values.Right = m.GetBoundaryText();

			// The signed flag is true whenever the index lookup on the encoded content text
			// returns anything other than -1.
			this.isSigned = !(ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(this.values.Right, 'ʝ', 646), "multipart/signed", 941, 965) == -1);

			if (this.isSigned)
			{
				this.protocol = "";

				ElementList headerList = new ElementList();
				MessageParser2.ParseLines(headerList, this.values.Right);
				string contentType = SmimeMessage.FindHeaderValue(headerList, "Content-Type");
				// Keeps the text after the position found for ";", so ParseList receives the
				// parameter portion of Content-Type.
				contentType = EncodingHelper.SubstringFrom(contentType, ConnectionHandlerBase2.FindTextIndex<string, string>(contentType, ";", 32, 72) + 1);
				ArrayList arrayList2 = ParamEntry.ParseList(contentType);

				// The loop does not stop at the first match, so if protocol appears more than
				// once, the last value wins.
				for (int i = 0; i < ((ElementList)arrayList2).GetCount(); i++)
				{
					ParamEntry dataObject = (ParamEntry)((ElementList)arrayList2).GetAt(i);

					if (dataObject.MatchesName("protocol"))
					{
						this.protocol = dataObject.GetValue();
					}
				}

				// Reloading from part 0 makes the loops below search the signed content's inner
				// parts instead of the signature wrapper.
				MimeEntity signedPart = m.GetPart(0);
				m.SetBoundaryText(signedPart.GetHeadersText());
				m.SetBody(signedPart.GetBody());
				m.GetHashAlgorithm();
			}

			// Only the first part that matches is used; if none matches, textBody stays empty.
			int j = 0;
			while (j < m.GetParts().GetCount())
			{
				if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(m.GetPart(j).GetContentType(), '\u0008', 19), "text/", 987, 995))
				{
					this.textBody = EncodingHelper.DecodeBytesToText(m.GetPart(j).GetBody());
					break;
				}
				j++;
			}
			for (int i = 0; i < m.GetParts().GetCount(); i++)
			{
				if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(m.GetPart(i).GetContentType(), 'ï', 244), "message/disposition-notification", 749, 730))
				{
					this.notification = EncodingHelper.DecodeBytesToText(m.GetPart(i).GetBody());
					break;
				}
			}

			// If no notification part was found, this parses an empty string, and both header
			// lookups work on an empty list.
			ElementList list = new ElementList();
			MessageParser2.ParseLines(list, this.notification);
			this.values.Left = SmimeMessage.FindHeaderValue(list, "Received-Content-MIC");
			string s = SmimeMessage.FindHeaderValue(list, "Original-Message-ID");
			// The substring starts one character later when the ID begins with "<", and the count
			// is also reduced in that case.
			int startIndex = 0;
			int count = EncodeStream.GetStringLength<string>(s, 2, 53);
			if (TextHelper2.Matches<string, string>(s, "<", 153, 161))
			{
				startIndex++;
			}
			if (s.StartsWith("<"))
			{
				count--;
			}
			this.originalMessageId = EncodingHelper.Substring(s, startIndex, count);
		}

		public MdnReport(String headers, byte[] original_message, String body, String content_type, String mic)
		{
			this.values = new SelectionParameter.StringPair();
			this.notification = "";
			this.textBody = "";
			this.values.Left = "";
			this.originalMessageId = "";
			this.values.Right = "";
			this.originalMessage = EdiConstants2.EmptyBytes;
			this.sourceName = "";

			this.isSigned = false;
			this.protocol = "";

			this.values.Right = headers;
			this.originalMessage = original_message;
			this.notification = body;
			// The content_type argument is stored as the text body, so GetTextBody returns it.
			this.textBody = content_type;
			this.values.Left = mic;
		}

		public String GetContent()
		{
			return this.values.Right;
		}

		public byte[] GetBytes()
		{
			return this.originalMessage;
		}

		public String GetNotification()
		{
			return this.notification;
		}

		public String GetTextBody()
		{
			return this.textBody;
		}

		public String GetOriginalMessageId()
		{
			return this.originalMessageId;
		}

		public String GetReceivedMic()
		{
			return this.values.Left;
		}

		public bool IsSigned()
		{
			return this.isSigned;
		}

		public String GetProtocol()
		{
			return this.protocol;
		}

		public void SetSourceName(String name)
		{
			this.sourceName = name;
		}

		public String GetFrameworkLabel()
		{
			return this.sourceName;
		}
	}
}
