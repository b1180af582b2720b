/*
 * Holds an AS2 message: its header text, body bytes and values taken from it, such as a text part,
 * a disposition-notification part, that part's Received-Content-MIC and Original-Message-ID, and
 * whether the message is multipart/signed. The two-argument constructor parses these with a
 * MimeBuilder. For a signed message it first reloads the builder from part 0, so the later
 * searches run on the inner parts. The five-argument constructor takes the values ready-made. Most
 * strings live in one ConnectionSettings object, and the getters and the signature-algorithm
 * setter read and write its slots.
 */
namespace AS2Connector34y
{
	internal sealed class AS2Message : EdiNodeBase
	{
		private string dispositionText;

		private string originalMessageId;

		private byte[] data;

		private bool isSigned;

		/// <summary>
		/// Its Secret, Host, Login, Label and Subject slots hold the header text, the text part,
		/// the received MIC, the signed protocol and the signature algorithm.
		/// </summary>
		private StringPacketBuffer.ConnectionSettings settings;

		/// <summary>
		/// Every field starts empty rather than null, so the getters return empty strings and an
		/// empty byte array.
		/// </summary>
		public AS2Message()
		{
			this.settings = new StringPacketBuffer.ConnectionSettings();
			this.dispositionText = "";
			this.settings.Host = "";
			this.settings.Login = "";
			this.originalMessageId = "";
			this.settings.Secret = "";
			this.data = ParserBase.EmptyBytes;
			this.settings.Subject = "";
			this.isSigned = false;
			this.settings.Label = "";
		}

		public AS2Message(string message, byte[] content)
		{
			this.settings = new StringPacketBuffer.ConnectionSettings();
			this.dispositionText = "";
			this.settings.Host = "";
			this.settings.Login = "";
			this.originalMessageId = "";
			this.settings.Secret = "";
			this.data = ParserBase.EmptyBytes;
			this.settings.Subject = "";
			this.isSigned = false;
			this.settings.Label = "";
			this.settings.Secret = (message as string);
			this.data = content;
			MimeBuilder builder = new MimeBuilder(null, new object());
			builder.SetContentString(this.settings.Secret);
			builder.SetContentBytes(this.data);
			builder.LoadFromBytes();
			// The stored header text is replaced by what the builder returns after loading, so
			// GetRawMessage gives this result, not the argument.
			this.settings.Secret = (builder.GetException() as string);
			// Sets the signed flag when the transformed header text contains multipart/signed.
			this.isSigned = (StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(this.settings.Secret, 'ū', 'Œ'), "multipart/signed", 1007, 968) != -1);
			bool flag = this.isSigned;
			if (flag)
			{
				// Label stays empty if Content-Type has no protocol parameter.
				this.settings.Label = "";
				SegmentArrayList arrayList = new SegmentArrayList();
				MimeHeaders.ParseInto(arrayList, this.settings.Secret);
				object obj = SmimeMessage.JoinHeaders(arrayList, "Content-Type");
				// Skips up to and past the first semicolon so only the parameters are parsed; when
				// there is none, the -1 index becomes 0 and nothing is skipped.
				obj = CertificateCodec.SkipChars((string)obj, StringIndexer.IndexOf<string, string>((string)obj, ";", 545, 518) + 1);
				SegmentArrayList arrayList2 = HeaderParameter.ParseList(obj as string) as SegmentArrayList;
				int num = 0;
				// Every parameter is checked, so the last protocol parameter wins.
				while (num < arrayList2.CountItems())
				{
					bool flag2 = ((HeaderParameter)arrayList2.GetAt(num)).MatchesName("protocol");
					if (flag2)
					{
						this.settings.Label = (((HeaderParameter)arrayList2.GetAt(num)).GetValue() as string);
					}
					num++;
				}
				// Reloads the builder from the first part, so the searches below look inside the
				// signed content.
				object obj2 = builder.GetPart(0);
				builder.SetContentString(((MimePart)obj2).HeaderText());
				builder.SetContentBytes(((MimePart)obj2).GetData());
				builder.LoadFromBytes();
			}
			int num2 = 0;
			while (num2 < builder.GetParts().CountItems())
			{
				// Keeps only the first part whose content type starts with text/; Host stays empty
				// if there is none.
				bool flag3 = FlaggedEnvelope.StartsWithText<string, string>(GetTaskCommand.TransformString<string>(builder.GetPart(num2).GetContentType(), 'Ǜ', 'Ǣ'), "text/", 456, 'ƶ');
				if (flag3)
				{
					this.settings.Host = CertificateCodec.BytesToString(builder.GetPart(num2).GetData());
					break;
				}
				num2 = checked(num2 + 1);
			}
			int num3 = 0;
			while (num3 < builder.GetParts().CountItems())
			{
				// Keeps only the first disposition-notification part; without one, dispositionText
				// stays empty and the header lookups below run on an empty string.
				bool flag4 = ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(builder.GetPart(num3).GetContentType(), 'B', '{'), "message/disposition-notification", 287, 'Ħ');
				if (flag4)
				{
					this.dispositionText = CertificateCodec.BytesToString(builder.GetPart(num3).GetData());
					break;
				}
				num3 = checked(num3 + 1);
			}
			SegmentArrayList obj3 = new SegmentArrayList();
			MimeHeaders.ParseInto(obj3, this.dispositionText);
			this.settings.Login = (SmimeMessage.JoinHeaders(obj3, "Received-Content-MIC") as string);
			string text = SmimeMessage.JoinHeaders(obj3, "Original-Message-ID") as string;
			int num4 = 0;
			// num4 and num5 bound the slice: the start moves past a leading angle bracket, and the
			// end drops by one when the text starts with one.
			int num5 = text.Length;
			bool flag5 = FlaggedEnvelope.StartsWithText<string, string>(text, "<", 503, 'Ɖ');
			if (flag5)
			{
				num4++;
			}
			bool flag6 = text.StartsWith("<");
			if (flag6)
			{
				num5 -= 1;
			}
			this.originalMessageId = CertificateCodec.SliceString(text, num4, num5);
		}

		/// <summary>
		/// Stores the given values without parsing, so the signed flag stays false and the protocol
		/// and original message ID stay empty.
		/// </summary>
		public AS2Message(string message, byte[] content, string disposition, string textPart, string receivedMic)
		{
			this.settings = new StringPacketBuffer.ConnectionSettings();
			this.dispositionText = "";
			this.settings.Host = "";
			this.settings.Login = "";
			this.originalMessageId = "";
			this.settings.Secret = "";
			this.data = ParserBase.EmptyBytes;
			this.settings.Subject = "";
			this.isSigned = false;
			this.settings.Label = "";
			this.settings.Secret = message;
			this.data = content;
			this.dispositionText = disposition;
			this.settings.Host = textPart;
			this.settings.Login = receivedMic;
		}

		public string GetRawMessage()
		{
			return this.settings.Secret;
		}

		public byte[] GetBytes()
		{
			return this.data;
		}

		public string GetDispositionText()
		{
			return this.dispositionText;
		}

		public string GetBoundary()
		{
			return this.settings.Host;
		}

		public string GetOriginalMessageId()
		{
			return this.originalMessageId;
		}

		public bool GetCharsetName()
		{
			return this.isSigned;
		}

		public string GetProtocol()
		{
			return this.settings.Label;
		}

		/// <summary>
		/// The value is only stored; in this class, just GetSignatureAlgorithm reads it.
		/// </summary>
		public void SetSignatureAlgorithm(string value)
		{
			this.settings.Subject = value;
		}

		public string GetSignatureAlgorithm()
		{
			return this.settings.Subject;
		}
	}
}
