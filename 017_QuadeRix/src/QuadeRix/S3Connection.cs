using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class S3Connection : SignedQueryRequest
	{
		// The accepted server certificate, as the wrapper calls it.
		public CertificateRecord GetAcceptedCertificate() { return GetTrustedServerCertificate(); }
		public void SetAcceptedCertificate(CertificateRecord certificate) { SetTrustedServerCertificate(certificate); }

		//300 and below are connection errors, 600 and above are other errors
		private const int ErrInvalidBucketName = 603;
		private const int ErrCouldNotOpenUploadFile = 604;
		private const int ErrLocalFileExists = 605;
		private const int ErrAbortPartsFirst = 606;
		private const int ErrNotSupported = 607;
		private const int ErrCannotOpenFileForOverwrite = 608;
		private const int ErrInvalidSourceFileForResume = 609;

		private const int ModeOne = 1;
		private const int ModeTwo = 2;

		//Values for the current action
		private const int ActionNone = 0;
		private const int ActionSetMetadata = 1;
		private const int ActionCopyObject = 2;
		private const int ActionCreateBucket = 3;
		private const int ActionUpload = 4;
		private const int ActionDeleteBucket = 5;
		private const int ActionDeleteObject = 6;
		private const int ActionGetLocation = 7;
		private const int ActionPresignUrl = 8;
		private const int ActionGetObject = 9;
		private const int ActionHeadObject = 10;
		private const int ActionGetTorrent = 11;
		private const int ActionListBuckets = 12;
		private const int ActionListObjects = 13;
		private const int ActionCustomRequest = 14;
		private const int ActionPutBucketAcl = 15;
		private const int ActionPutObjectAcl = 16;
		private const int ActionInitiateMultipart = 17;
		private const int ActionUploadPart = 18;
		private const int ActionCompleteMultipart = 19;
		private const int ActionAbortMultipart = 20;
		private const int ActionListParts = 21;
		private const int ActionListMultipartUploads = 22;
		private const int ActionCopyPart = 23;

		private const string HttpUrl = "http://s3.amazonaws.com";
		private const string HttpsUrl = "https://s3.amazonaws.com";

		private const string AclAuthenticatedRead = "authenticated-read";
		private const string AclPrivate = "private";
		private const string AclPublicRead = "public-read";
		private const string AclPublicReadWrite = "public-read-write";

		private ElementList objects;
		private ElementList parts;
		private StringList amzHeaderNames;
		private StringList amzHeaderValues;
		private StringList metadataValues;
		private TextBuffer2 locationResult;
		private TextBuffer2 encryptionKey;
		private TextBuffer2 encryptionPassword;
		private TextBuffer2 bucketLocation;
		private HeaderCollection localFile;
		private TextBuffer2 queryHeaders;
		private TextBuffer2 otherHeaders;
		private TextBuffer2 userToken;
		private TextBuffer2 url;
		private TextBuffer2 responseContentType;
		private TextBuffer2 responseContentLanguage;
		private TextBuffer2 responseExpires;
		private TextBuffer2 responseContentDisposition;
		private TextBuffer2 copyPartRange;
		private StringList prefixOtherData;
		private TextBuffer2 tempPath;
		private TextBuffer2 downloadTempFile;

		protected internal int cipherMode;
		protected internal int paddingMode;
		protected internal int keyDerivationMethod;
		private bool enforceBucketNameRestrictions;
		private StreamWrapper contentStream;

		protected internal bool debugTrace;

		private IValueWriter listener;
		internal TextBuffer2 uriEncoder;
		private Days360Function.Days360State state;

		public S3Connection(object owner, object config) : base(owner, config)
		{
			state.Header = new ElementList();
			objects = new ElementList();
			parts = new ElementList();
			amzHeaderNames = new StringList();
			amzHeaderValues = new StringList();
			state.Buffer = new StringList();
			metadataValues = new StringList();
			state.StartDate = new TextBuffer2();
			locationResult = new TextBuffer2();
			state.EndDate = new TextBuffer2();
			NextToken2 = new TextBuffer2();
			Marker = new TextBuffer2();
			encryptionKey = new TextBuffer2();
			state.StartDay = new TextBuffer2();
			encryptionPassword = new TextBuffer2();
			base.Prefix = new TextBuffer2();
			state.EndDay = new TextBuffer2();
			bucketLocation = new TextBuffer2();
			state.StartMonth = new TextBuffer2();
			state.EndMonth = new TextBuffer2();
			state.StartYear = new TextBuffer2();
			state.EndYear = new TextBuffer2();
			state.Method = new TextBuffer2();
			state.Flags = new TextBuffer2();
			state.Result = new TextBuffer2();
			state.Tally = new TextBuffer2();
			localFile = new HeaderCollection();
			queryHeaders = new TextBuffer2();
			otherHeaders = new TextBuffer2();
			userToken = new TextBuffer2();
			url = new TextBuffer2();
			responseContentType = new TextBuffer2();
			responseContentLanguage = new TextBuffer2();
			responseExpires = new TextBuffer2();
			this.Delimiter = new TextBuffer2();
			responseContentDisposition = new TextBuffer2();
			this.Bucket = new TextBuffer2();
			this.ObjectKey = new TextBuffer2();
			this.ContentMd5 = new TextBuffer2();
			this.Owner = new TextBuffer2();
			this.Grantee = new TextBuffer2();
			copyPartRange = new TextBuffer2();
			this.Location = new TextBuffer2();
			this.ByteRange = new TextBuffer2();
			this.Etag = new TextBuffer2();
			state.Holder = new StringList();
			prefixOtherData = new StringList();
			this.LastModified = new TextBuffer2();
			tempPath = new TextBuffer2();
			state.Options = new TextBuffer2();
			downloadTempFile = new TextBuffer2();
			listener = null;
			uriEncoder = new TextBuffer2();
			if (owner is IValueWriter)
			{
				listener = (IValueWriter)owner;
			}
			hasListener = true;
			state.IsValid = false;
			state.IsStart = false;
			enforceBucketNameRestrictions = false;
			//StorePrefixList
			state.IsComplete = false;
			//Encryption algorithm
			state.Length = 0;
			cipherMode = 1;
			paddingMode = 0;
			keyDerivationMethod = 0;
			SigningVersion.L("4");
			try
			{
				ResetState();
			}
			catch (ConnectionException)
			{
			}
		}

		public int SetPrefix(string value)
		{
			return state.EndYear.L(value);
		}

		public int SetDelimiter(string value)
		{
			return state.StartYear.L(value);
		}

		public int SetMarker(string value)
		{
			return state.Method.L(value);
		}

		public int SetBody(byte[] data, int offset, int count)
		{
			return state.EndMonth.L(EncodingHelper.DecodePlatformText(EncodingHelper.SliceBytes(data, offset, count)));
		}

		public int SetBody(byte[] data)
		{
			return state.EndMonth.L(EncodingHelper.DecodePlatformText(data));
		}

		public void SetLocalPath(string value)
		{
			localFile.H(value);
			if (localFile.F() > 0)
			{
				contentStream = null;
			}
		}

		public void ParseResponseText(string value)
		{
			queryHeaders.L(value);
		}

		public void SetSecretKey(string value)
		{
			Marker.L(value);
		}

		public void SetAccessKeyId(string value)
		{
			state.Tally.L(value);
		}

		public int GetResponseHeader(string value)
		{
			return state.EndDate.L(value);
		}

		public int IndexOfEndpoint(string bucket)
		{
			if (bucket == null || ((SessionBase)this).AddSignedElementId(bucket) == 0)
			{
				return state.StartDate.L("");
			}
			if (!enforceBucketNameRestrictions)
			{
				return state.StartDate.L(bucket);
			}
			TextBuffer2 name = new TextBuffer2();
			name.L(bucket);
			//Not valid to have a dash adjacent to a dot.
			if (name.dq(".-") >= 0 || name.dq("-.") >= 0)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names cannot contain dashes next to periods.");
			}
			//Not valid to have a dash at the end.
			if (name.dy("-"))
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not end with a dash.");
			}
			//Must be between 3 and 63 characters long.
			if (name.j() > 63 || name.j() < 3)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should be between 3 and 63 characters long.");
			}
			//An underscore only raises a warning.
			if (name.dj('_') >= 0)
			{
				RaiseWarning(ErrInvalidBucketName, "Bucket names should not contain underscores.");
			}
			//Not valid to have two adjacent dots.
			if (name.dq("..") >= 0)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not contain two adjacent periods.");
			}
			//Not valid to have spaces.
			if (name.dj(' ') >= 0)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not contain spaces.");
			}
			char current = 'a';
			for (int index = 0; index < name.j(); index++)
			{
				current = name.bu(index);
				//Bucket names should not contain upper-case letters
				if (current >= 'A' && current <= 'Z')
				{
					throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not contain upper-case characters.");
				}
				//Bucket names may contain only lower-case letters, numbers, periods, underscores, and dashes
				if (current >= '\0' && current < '-')
				{
					throw new ConnectionException(ErrInvalidBucketName, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
				if (current > '9' && current < '_')
				{
					throw new ConnectionException(ErrInvalidBucketName, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
				if (current == '`')
				{
					throw new ConnectionException(ErrInvalidBucketName, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
				if (current > 'z')
				{
					throw new ConnectionException(ErrInvalidBucketName, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
			}
			//Bucket names must not start with an underscore, dash or period.
			current = name.bu(0);
			if (current == '_' || current == '-' || current == '.')
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names must start with a letter or number.");
			}
			//Bucket names can't be formatted as an IP address.
			if (IsIpAddress(name.y()))
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names must not be formatted as an IP address (eg: 192.168.5.4).");
			}
			return state.StartDate.L(bucket);
		}

		private bool IsNumeric(string text)
		{
			if (((SessionBase)this).AddSignedElementId(text) == 0)
			{
				return false;
			}
			for (int index = 0; index < ((SessionBase)this).AddSignedElementId(text); index++)
			{
				//Only ASCII digits are accepted, independent of the current culture.
				char current = DotStuffedReader.CharAt<string>(text, index, 'é', 249);
				if (current < '0' || current > '9')
				{
					return false;
				}
			}
			return true;
		}

		private bool IsIpAddress(string text)
		{
			QueryTokenizer tokenizer = new QueryTokenizer();
			tokenizer.H(false);
			tokenizer.lK(text, ".");
			//An IP address has exactly four numeric parts of at most three digits.
			for (int part = 0; part < 4; part++)
			{
				if (!tokenizer.v())
				{
					return false;
				}
				string token = tokenizer.r();
				if (!IsNumeric(token) || ((SessionBase)this).AddSignedElementId(token) > 3)
				{
					return false;
				}
			}
			return !tokenizer.v();
		}

		public int SetEncryptionAlgorithm(int value)
		{
			state.Length = value;
			return 0;
		}

		public int SetEncryptionPassword(string value)
		{
			return encryptionPassword.L(value);
		}

		public int SetEncryptionIv(string value)
		{
			return state.StartDay.L(value);
		}

		public int SetEncryptionKey(string value)
		{
			return encryptionKey.L(value);
		}

		public int SetCannedAcl(int value)
		{
			StatusCode = value;
			return 0;
		}

		public int SetUseServerSideEncryption(bool value)
		{
			state.IsSet = value;
			return 0;
		}

		public int SetUsePathStyle(bool value)
		{
			state.IsStart = value;
			return 0;
		}

		public int SetOverwrite(bool value)
		{
			state.IsLeap = value;
			return 0;
		}

		public int SetUseHttps(bool value)
		{
			state.IsEnd = value;
			if (state.IsEnd)
			{
				url.L(HttpsUrl);
			}
			else
			{
				url.L(HttpUrl);
			}
			return 0;
		}

		public int SetStorePrefixList(bool value)
		{
			state.IsComplete = value;
			return 0;
		}

		public byte[] AddSignatureParameters()
		{
			return EncodingHelper.EncodePlatformText(state.EndMonth.y());
		}

		public string IsConnected2()
		{
			return localFile.c() as string;
		}

		public int SetLocalFileObject(HeaderCollection value)
		{
			localFile.c(value);
			return 0;
		}

		public string GetUrl()
		{
			return (string)localFile.c();
		}

		public string GetSecretKey()
		{
			return queryHeaders.y();
		}

		public string ResetRequest()
		{
			return state.EndYear.y();
		}

		public string GetDelimiter()
		{
			return state.StartYear.y();
		}

		public string GetMarker()
		{
			return state.Method.y();
		}

		public string GetRequestPath()
		{
			return Marker.y();
		}

		public string GetContentType()
		{
			return state.Tally.y();
		}

		public string GetApiVersion()
		{
			return state.EndDate.y();
		}

		public string GetPath()
		{
			return state.StartDate.y();
		}

		public string GetAccessKeyId()
		{
			return encryptionPassword.y();
		}

		public int GetEncryptionAlgorithm()
		{
			return state.Length;
		}

		public int GetCannedAcl()
		{
			return StatusCode;
		}

		public bool GetHttpMethod()
		{
			return state.IsSet;
		}

		public bool GetUseHttps()
		{
			return state.IsEnd;
		}

		public bool GetIsTruncated()
		{
			return state.IsValid;
		}

		public bool GetUsePathStyle()
		{
			return state.IsStart;
		}

		public bool GetOverwrite()
		{
			return state.IsLeap;
		}

		public bool GetStorePrefixList()
		{
			return state.IsComplete;
		}

		public string GetGsAuthorization()
		{
			return this.Location.y();
		}

		public void SetGsAuthorization(string value)
		{
			this.Location.L(value);
		}

		public string GetGsProjectId()
		{
			return this.ByteRange.y();
		}

		public void SetGsProjectId(string value)
		{
			this.ByteRange.L(value);
		}

		public long GetOffset()
		{
			return state.Offset;
		}

		public void SetOffset(long value)
		{
			state.Offset = value;
		}

		public string GetBucketLocation()
		{
			return bucketLocation.y();
		}

		public void SetBucketLocation(string value)
		{
			bucketLocation.L(value);
			ApplyRegionEndpoint(bucketLocation);
		}

		public ElementList GetObjects()
		{
			return objects;
		}

		public ElementList GetBuckets()
		{
			return state.Header;
		}

		public ElementList GetParts()
		{
			return parts;
		}

		private int SortAmzHeaders()
		{
			//Sort the AMZ headers and their values alphabetically by header name
			for (int index = 0; index < amzHeaderNames.S() - 1; index++)
			{
				for (int other = index + 1; other < amzHeaderNames.S(); other++)
				{
					string firstName = amzHeaderNames.G(index);
					string secondName = amzHeaderNames.G(other);
					string firstValue = amzHeaderValues.G(index);
					string secondValue = amzHeaderValues.G(other);
					if (RequestSigner.CompareStrings2(firstName, secondName) > 0)
					{
						amzHeaderNames.H(index, secondName);
						amzHeaderNames.H(other, firstName);
						amzHeaderValues.H(index, secondValue);
						amzHeaderValues.H(other, firstValue);
					}
				}
			}
			return 0;
		}

		private int ExtractAmzHeaders()
		{
			/*
			Split the custom headers into the AMZ headers (names and values kept in
			parallel lists) and all other headers.
			*/
			otherHeaders.L();
			if (queryHeaders.j() == 0)
			{
				return 0;
			}
			QueryTokenizer tokenizer = new QueryTokenizer();
			TextBuffer2 line = new TextBuffer2();
			bool inAmzHeader = false;
			tokenizer.lK(queryHeaders.y(), SessionBase.NewLine);
			tokenizer.H(true);
			while (tokenizer.v())
			{
				line.L(tokenizer.D());
				int colon = line.dj(':');
				if (colon == -1)
				{
					if (inAmzHeader)
					{
						//append another value to the existing AMZ header value; separate with space
						line.b();
						amzHeaderValues.E(" ");
						amzHeaderValues.E(line.y());
					}
					else
					{
						otherHeaders.o(line.y());
						otherHeaders.o(SessionBase.NewLine);
					}
				}
				else if (line.dE("x-amz-"))
				{
					amzHeaderNames.o(line.y(), colon);
					line.bg(colon + 1);
					line.b();
					amzHeaderValues.q(line.y());
					inAmzHeader = true;
				}
				else
				{
					otherHeaders.o(line.y());
					otherHeaders.o(SessionBase.NewLine);
					inAmzHeader = false;
				}
			}
			return otherHeaders.b();
		}

		private int SignV2(TextBuffer2 headers, string verb, string contentMd5, string expires, string resource)
		{
			TextBuffer2 canonicalHeaders = new TextBuffer2();
			SortAmzHeaders();
			TextBuffer2 previousName = new TextBuffer2();
			TextBuffer2 currentName = new TextBuffer2();
			for (int index = 0; index < amzHeaderNames.S(); index++)
			{
				currentName.L(amzHeaderNames.G(index));
				if (currentName.dn(previousName.y()) && previousName.j() > 0)
				{
					//A repeated header name: its values are delimited by commas
					canonicalHeaders.o(",");
					canonicalHeaders.o(amzHeaderValues.G(index));
				}
				else
				{
					//write a new line if it's not the first AMZ header
					if (index != 0)
					{
						canonicalHeaders.o("\n");
					}
					TextBuffer2 entry = new TextBuffer2();
					entry.L(amzHeaderNames.G(index));
					entry.z();
					entry.z(':');
					entry.o(amzHeaderValues.G(index));
					canonicalHeaders.o(entry.y());
				}
				previousName.L(currentName.y());
			}
			TextBuffer2 stringToSign = new TextBuffer2();
			stringToSign.o(verb);
			stringToSign.o("\n");
			stringToSign.o(contentMd5);
			stringToSign.o("\n");
			if (((SessionBase)this).AddSignedElementId(this.Uo()) > 0)
			{
				stringToSign.o(GetRequestPath());
			}
			stringToSign.o("\n");
			stringToSign.o(expires);
			stringToSign.o("\n");
			//When passing the signature as query parameter, the AMZ headers are omitted.
			if (((SessionBase)this).AddSignedElementId(expires) == 0)
			{
				stringToSign.o(canonicalHeaders.y());
				stringToSign.o("\n");
			}
			stringToSign.o(resource);
			if (debugTrace)
			{
				TextBuffer2 message = new TextBuffer2();
				message.L("Data to sign: ");
				message.o(stringToSign.y());
				OnStatus("", -1, message.y());
			}
			TextBuffer2 signature = new TextBuffer2();
			byte[] key = EncodingHelper.EncodePlatformText(base.GetSecretKey());
			byte[] data = EncodingHelper.EncodePlatformText(stringToSign.y());
			try
			{
				signature.L(EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(HmacBase2.ComputeHmac(SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 81, 'y'), HmacBase2.NormalizeHmacKey(SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 938, '\u0382'), key), data))));
			}
			catch (Exception)
			{
				throw new ConnectionException(602, "Cryptographic packages not available, unable to compute HMAC");
			}
			if (((SessionBase)this).AddSignedElementId(expires) > 0)
			{
				//Add the access key, expiry and signature to the URL rather than the header
				headers.o("AWSAccessKeyId=");
				headers.o(base.GetAccessKeyId());
				headers.o("&Expires=");
				headers.o(expires);
				headers.o("&Signature=");
				TextBuffer2 encoded = new TextBuffer2();
				encoded.bs(signature.y());
				headers.b(encoded.y(), encoded.j());
			}
			else
			{
				headers.o("Authorization: AWS ");
				headers.o(base.GetAccessKeyId());
				headers.z(':');
				headers.o(signature.y());
			}
			if (otherHeaders.j() > 0)
			{
				headers.o(SessionBase.NewLine);
				headers.o(otherHeaders.y());
			}
			if (state.EndDate.j() > 0)
			{
				headers.o(SessionBase.NewLine);
				headers.o("Content-Disposition: ");
				headers.o(state.EndDate.y());
			}
			return 0;
		}

		private int AppendAmzHeaders(TextBuffer2 headers)
		{
			for (int index = 0; index < amzHeaderNames.S(); index++)
			{
				headers.o(amzHeaderNames.G(index));
				headers.z(':');
				headers.o(amzHeaderValues.G(index));
				headers.o(SessionBase.NewLine);
			}
			return 0;
		}

		private long GetUnixTime()
		{
			TimeSpan elapsed = OpmlReader.GetTimestamp(182, 177) - new DateTime(1970, 1, 1);
			return (long)elapsed.TotalMilliseconds / 1000L;
		}

		private void GetErrorText(TextBuffer2 result)
		{
			/*
			The response error body is XML with the elements
			Code, Message, BucketName, RequestId, HostId
			*/
			TextBuffer2 response = new TextBuffer2();
			TextBuffer2 message = new TextBuffer2();
			response.P(GetReceivedBytes());
			if (response.j() != 0)
			{
				try
				{
					XmlParser parser = new XmlParser(null, this);
					parser.SetBuildDom(true);
					parser.AppendXPath(response.y());
					if (parser.ExistsNode("/Error/Code"))
					{
						parser.ValidateXPath("/Error/Code");
						message.L(parser.GetNodeTextCache());
						message.z(':');
						parser.ValidateXPath("/Error/Message");
						message.o(parser.GetNodeTextCache());
						if (parser.ExistsNode("/Error/Endpoint"))
						{
							parser.ValidateXPath("/Error/Endpoint");
							message.o("(Endpoint: ");
							message.o(parser.GetNodeTextCache());
							message.o(")");
						}
					}
				}
				catch (Exception)
				{
				}
			}
			result.L(message.y());
		}

		private void RaiseWarning(int code, string text)
		{
			if (listener != null)
			{
				listener.SetTagText(code, text);
			}
		}

		public int ResetState()
		{
			debugTrace = false;
			state.IsLeap = false;
			state.IsValid = false;
			state.IsEnd = false;
			StatusCode = 0;
			ErrorCount = 1;
			state.Position = 0;
			state.IsSet = false;
			state.IsEmpty = false;
			state.IsRounded = false;
			state.IsNegative = false;
			state.Ticks = 0L;
			state.Offset = 0L;
			url.L(HttpUrl);
			SetPrefix("");
			SetMarker("");
			SetSecretKey("");
			GetResponseHeader("");
			IndexOfEndpoint("");
			state.StartMonth.L();
			SetUseHttps(false);
			RunRequestAction(4);
			SetStartOffset(0L);
			SetReceiveBufferSize(64000);
			ClearMetadata();
			ListClearer.ClearList<ArrayList>(state.Header, 'ˣ', 'ʰ');
			ListClearer.ClearList<ArrayList>(objects, 'ę', 'Ŋ');
			ListClearer.ClearList<ArrayList>(parts, 'ϖ', '΅');
			userToken.L();
			state.Flags.L();
			enforceBucketNameRestrictions = false;
			responseContentType.L();
			responseContentLanguage.L();
			responseExpires.L();
			this.Delimiter.L();
			responseContentDisposition.L();
			this.Bucket.L();
			this.ObjectKey.L();
			this.ContentMd5.L();
			this.Owner.L();
			this.Grantee.L();
			copyPartRange.L();
			this.Location.L();
			this.ByteRange.L();
			tempPath.L();
			state.Options.L();
			downloadTempFile.L();
			this.SetServiceName("s3");
			this.IndexOfApiVersion("2009-02-01");
			contentStream = null;
			return 0;
		}

		private int BuildAuthorization(TextBuffer2 headers, string verb, string resource)
		{
			return BuildAuthorization(headers, verb, resource, -1L, "");
		}

		private int BuildAuthorization(TextBuffer2 headers, string verb, string resource, long expires, string copySource)
		{
			TextBuffer2 path = new TextBuffer2();
			if (!enforceBucketNameRestrictions && state.IsStart)
			{
				path.L(resource);
				this.EncodeBucketInPath(path);
				resource = path.y();
			}
			return BuildHeaders(headers, verb, resource, expires, "", copySource);
		}

		private int BuildHeaders(TextBuffer2 headers, string verb, string resource, long expires, string contentMd5, string copySource)
		{
			TextBuffer2 buffer = new TextBuffer2();
			amzHeaderNames.w();
			amzHeaderValues.w();
			if (!IsSigV4())
			{
				amzHeaderNames.q("x-amz-date");
				RequestSigner.SetUnixTimestamp(buffer, state.Ticks);
				amzHeaderValues.q(buffer.y());
			}
			if (this.ByteRange.j() > 0)
			{
				amzHeaderNames.q("x-goog-project-id");
				amzHeaderValues.q(GetGsProjectId());
			}
			if (CompareOrdinal(verb, "PUT") == 0 && state.Position != ActionUploadPart && state.Position != ActionCopyPart)
			{
				amzHeaderNames.q("x-amz-acl");
				switch (StatusCode)
				{
					case 0:
						amzHeaderValues.q(AclPrivate);
						break;
					case 1:
						amzHeaderValues.q(AclPublicRead);
						break;
					case 2:
						amzHeaderValues.q(AclPublicReadWrite);
						break;
					case 3:
						amzHeaderValues.q(AclAuthenticatedRead);
						break;
					default:
						amzHeaderValues.q(AclPrivate);
						break;
				}
			}
			if (((SessionBase)this).AddSignedElementId(copySource) > 0)
			{
				amzHeaderNames.q("x-amz-copy-source");
				amzHeaderValues.q(copySource);
			}
			if (copyPartRange.j() > 0 && state.Position == ActionCopyPart)
			{
				amzHeaderNames.q("x-amz-copy-source-range");
				buffer.L();
				buffer.o("bytes=");
				buffer.o(copyPartRange.y());
				amzHeaderValues.q(buffer.y());
			}
			if (userToken.j() > 0)
			{
				TextBuffer2 token = new TextBuffer2();
				amzHeaderNames.q("x-amz-security-token");
				token.L("{UserToken}");
				token.o(userToken.y());
				amzHeaderValues.q(token.y());
			}
			if (state.Flags.j() > 0)
			{
				TextBuffer2 token = new TextBuffer2();
				amzHeaderNames.q("x-amz-security-token");
				token.L("{ProductToken}");
				token.o(state.Flags.y());
				amzHeaderValues.q(token.y());
			}
			//If copying the object and replacing the metadata, add the directive header.
			if (state.Buffer.S() > 0 && ((SessionBase)this).AddSignedElementId(copySource) > 0)
			{
				amzHeaderNames.q("x-amz-metadata-directive");
				amzHeaderValues.q("REPLACE");
			}
			for (int index = 0; index < state.Buffer.S(); index++)
			{
				amzHeaderNames.q(state.Buffer.G(index));
				amzHeaderValues.q(metadataValues.G(index));
			}
			if (CompareOrdinal("PUT", verb) == 0 || CompareOrdinal("POST", verb) == 0)
			{
				if (state.IsSet)
				{
					amzHeaderNames.q("x-amz-server-side-encryption");
					amzHeaderValues.q("AES256");
				}
			}
			if (state.Position == ActionUpload || state.Position == ActionCopyObject)
			{
				if (ErrorCount == 2)
				{
					amzHeaderNames.q("x-amz-storage-class");
					amzHeaderValues.q("REDUCED_REDUNDANCY");
				}
			}
			ExtractAmzHeaders();
			this.AppendAmzHeaders(headers);
			if (!IsSigV4())
			{
				TextBuffer2 expiry = new TextBuffer2();
				if (expires != -1L)
				{
					headers.L();
					expiry.j(expires);
				}
				if (((SessionBase)this).AddSignedElementId(this.GetGsAuthorization()) == 0)
				{
					SignV2(headers, verb, contentMd5, expiry.y(), resource);
				}
				else
				{
					headers.o("Authorization: ");
					headers.o(this.GetGsAuthorization());
				}
			}
			return 0;
		}

		private int EncodeBucketInPath(TextBuffer2 path)
		{
			TextBuffer2 encodedBucket = new TextBuffer2();
			TextBuffer2 remainder = new TextBuffer2();
			TextBuffer2 lowerBucket = new TextBuffer2();
			encodedBucket.bs(state.StartDate.y());
			int length = encodedBucket.j();
			lowerBucket.L(encodedBucket.y());
			lowerBucket.z();
			remainder.L(path.y());
			int position = remainder.dq(encodedBucket.y());
			if (position >= 0)
			{
				path.bt(position);
				path.o(lowerBucket.y());
				remainder.bg(position + length);
				path.o(remainder.y());
			}
			return 0;
		}

		protected internal override void WriteAuthHeaders(TextBuffer3 output)
		{
			if (IsSigV4())
			{
				base.WriteAuthHeaders(output);
			}
			else if (state.Result.j() > 0)
			{
				output.AppendString(state.Result.y());
				output.AppendString(SessionBase.NewLine);
			}
		}

		public int PutObject(string objectName)
		{
			state.Position = ActionUpload;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			RewindContent(true);
			this.SetHttpVerb("PUT");
			Qd(Marker.y());
			bool deleteTempFile = false;
			TextBuffer2 tempFile = new TextBuffer2();
			if (encryptionPassword.j() == 0 && encryptionKey.j() == 0 && state.StartDay.j() == 0)
			{
				bool sendFile = false;
				if (contentStream != null)
				{
					sendFile = true;
				}
				else if (localFile.F() > 0)
				{
					if (!new FileWrapper(IsConnected2()).Exists())
					{
						throw new ConnectionException(604, TransferPump.ReplaceText<string, string, string>("Cannot open file \"", IsConnected2(), "\" for reading.", 'ȍ', 'Ȇ'));
					}
					sendFile = true;
				}
				else
				{
					SetRequestPostData(state.EndMonth.A());
					HashBodyPayload();
				}
				if (sendFile)
				{
					if (state.IsEmpty)
					{
						TextBuffer2 content = new TextBuffer2();
						ReadContentInto(content);
						SetRequestPostData(content.A());
						HashBodyPayload();
					}
					else
					{
						if (contentStream != null)
						{
							SetDownloadStream(contentStream);
						}
						else
						{
							SetLocalFilePath(IsConnected2());
						}
						if (IsSigV4())
						{
							if (contentStream != null)
							{
								deleteTempFile = true;
							}
							tempFile.L(this.GetUrl());
							HashFilePayload(tempFile);
						}
					}
				}
			}
			else
			{
				//With encryption the file is encrypted to a temporary file first
				deleteTempFile = true;
				LoadTempFileInto(tempFile);
				RunCipher(tempFile.y(), true, state.EndMonth.A(), state.EndMonth.j(), contentStream);
				base.SetDownloadStream(null);
				SetLocalFilePath(tempFile.y());
				if (IsSigV4())
				{
					HashFilePayload(tempFile);
				}
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			TextBuffer2 contentMd5 = new TextBuffer2();
			if (state.IsEmpty)
			{
				ComputeContentMd5(contentMd5);
				if (contentMd5.j() > 0)
				{
					state.Result.L("Content-MD5: ");
					state.Result.o(contentMd5.y());
					state.Result.o(SessionBase.NewLine);
				}
			}
			BuildHeaders(state.Result, "PUT", resource.y(), -1L, contentMd5.y(), "");
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.z('/');
						requestUrl.bs(objectName);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("PUT", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				SetRequestStream(null);
				//Delete the encrypted temporary file
				if (deleteTempFile)
				{
					DeleteFile(tempFile.y());
				}
			}
			return 0;
		}

		private void RunCipher(string path, bool encrypt, byte[] data, int dataLength, StreamWrapper source)
		{
			TeaSettingsProfile cipher = new TeaSettingsProfile(null, syncObject);
			if (encrypt)
			{
				cipher.Overwrite(true);
				if (source != null)
				{
					cipher.SetInputSource(source);
					cipher.AddSignedElementId(path);
				}
				else if (dataLength > 0)
				{
					cipher.InputData(data);
				}
				else
				{
					cipher.InputFileName(this.GetUrl());
					cipher.AddSignedElementId(path);
				}
			}
			else
			{
				cipher.InputFileName(path);
				if (((SessionBase)this).AddSignedElementId(this.GetUrl()) > 0)
				{
					cipher.Overwrite(this.GetOverwrite());
					cipher.AddSignedElementId(this.GetUrl());
				}
			}
			cipher.SetAlgorithm(GetEncryptionAlgorithm());
			cipher.PaddingMode(paddingMode);
			cipher.CipherMode(cipherMode);
			cipher.DigestPasswordIterations(keyDerivationMethod);
			if (encryptionPassword.j() > 0)
			{
				cipher.Password(GetAccessKeyId());
			}
			else
			{
				TextBuffer2 iv = new TextBuffer2();
				TextBuffer2 key = new TextBuffer2();
				DecodeKey(state.StartDay.A(), iv);
				DecodeKey(encryptionKey.A(), key);
				cipher.SetDerivedKey(iv.A());
				cipher.SetExplicitKey(key.A());
			}
			if (encrypt)
			{
				cipher.EncryptFile();
			}
			else
			{
				cipher.DecryptFile();
				if (localFile.F() == 0)
				{
					state.EndMonth.P(cipher.GetIv());
				}
			}
			cipher.Overwrite(false);
		}

		private void GetKeyAndIv(TextBuffer2 keyBuffer, TextBuffer2 ivBuffer)
		{
			KeyDerivation derivation = new KeyDerivation();
			byte[] key = null;
			byte[] iv = null;
			if (encryptionKey.j() > 0 && state.StartDay.j() > 0)
			{
				DecodeKey(encryptionKey.A(), keyBuffer);
				DecodeKey(state.StartDay.A(), ivBuffer);
			}
			else
			{
				derivation.SetPassword(encryptionPassword.y());
				switch (state.Length)
				{
					case 0:
						key = new byte[32];
						iv = new byte[16];
						break;
					case 1:
						key = new byte[56];
						iv = new byte[8];
						break;
					case 2:
						key = new byte[16];
						iv = new byte[8];
						break;
					case 3:
						key = new byte[8];
						iv = new byte[8];
						break;
					case 4:
						key = new byte[16];
						iv = new byte[8];
						break;
					case 5:
						key = new byte[16];
						iv = new byte[8];
						break;
					case 6:
						key = new byte[128];
						iv = new byte[0];
						break;
					case 7:
						key = new byte[16];
						iv = new byte[8];
						break;
					case 8:
						key = new byte[24];
						iv = new byte[8];
						break;
					case 9:
						key = new byte[32];
						iv = new byte[16];
						break;
				}
				try
				{
					derivation.FillDerivedKey(keyDerivationMethod, key, iv, false);
					keyBuffer.P(key);
					ivBuffer.P(iv);
				}
				catch (Exception)
				{
					throw new ConnectionException(2801, "Error when get key and iv.");
				}
			}
		}

		private int MapCipherMode(int mode)
		{
			switch (mode)
			{
				case 0:
					return 1;
				case 1:
					return 2;
				case 2:
				case 5:
					return 3;
				case 3:
					return 4;
				case 4:
					return 5;
				default:
					throw new ConnectionException(101, "Invalid CipherMode.");
			}
		}

		private int MapPaddingMode(int mode)
		{
			int result = -1;
			if (mode == 0)
			{
				result = 2;
			}
			else if (mode == 1)
			{
				result = 3;
			}
			else if (mode == 2)
			{
				result = 1;
			}
			else if (mode == 3)
			{
				result = 4;
			}
			else if (mode == 4)
			{
				result = 5;
			}
			return result;
		}

		private DecryptionModeTransform CreateDecryptor()
		{
			/*
			Get the decryptor according to the algorithm.
			*/
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 iv = new TextBuffer2();
			GetKeyAndIv(key, iv);
			System.Security.Cryptography.CipherMode mode = (System.Security.Cryptography.CipherMode)this.MapCipherMode(cipherMode);
			System.Security.Cryptography.PaddingMode padding = (System.Security.Cryptography.PaddingMode)MapPaddingMode(paddingMode);
			object decryptor;
			switch (state.Length)
			{
				case 0:
					decryptor = new AesDecryptor(key.A(), iv.A(), mode, padding);
					break;
				case 1:
					decryptor = new WriterHelper(key.A(), iv.A(), mode, padding);
					break;
				case 2:
					decryptor = new Cipher2Decryptor(key.A(), iv.A(), mode, padding);
					break;
				case 3:
					decryptor = new Cipher3Decryptor(key.A(), iv.A(), mode, padding);
					break;
				case 4:
					decryptor = new IdeaDecryptTransform(key.A(), iv.A(), mode, padding);
					break;
				case 5:
					decryptor = new DecryptTransform(key.A(), iv.A(), mode, padding);
					break;
				case 6:
					decryptor = new LongDecryptTransform(key.A(), iv.A(), mode, padding);
					break;
				case 7:
					decryptor = new Cipher7Decryptor(key.A(), iv.A(), mode, padding, 64);
					break;
				case 8:
					decryptor = new Cipher8Decryptor(key.A(), iv.A(), mode, padding);
					break;
				case 9:
					decryptor = new Cipher9Decryptor(key.A(), iv.A(), mode, padding);
					break;
				default:
					throw new ConnectionException(2801, "Error when get decryptor.");
			}
			return (DecryptionModeTransform)decryptor;
		}

		public void SetContentStream(StreamWrapper value)
		{
			contentStream = value;
			if (contentStream != null)
			{
				localFile.S();
			}
		}

		public void SetContentStreamAndClose(StreamWrapper value)
		{
			SetUploadStream(value);
			if (value != null)
			{
				localFile.S();
			}
		}

		public int GetObject(string objectName)
		{
			state.Position = ActionGetObject;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			state.Result.L();
			bool resume = false;
			if (state.Offset == 0L)
			{
				if (!state.IsLeap && new FileWrapper(IsConnected2()).Exists())
				{
					throw new ConnectionException(ErrLocalFileExists, "LocalFile exists and Overwrite is set to False.");
				}
			}
			else
			{
				if (encryptionPassword.j() == 0 && encryptionKey.j() == 0 && state.StartDay.j() == 0)
				{
					if (localFile.F() > 0)
					{
						resume = true;
					}
				}
				else
				{
					if (OutputStream != null)
					{
						throw new ConnectionException(ErrCannotOpenFileForOverwrite, "Resuming a download of an encrypted file to a stream is not supported.");
					}
					if (downloadTempFile.j() > 0)
					{
						resume = true;
					}
				}
				state.Result.o("Range: bytes=");
				state.Result.j(state.Offset);
				state.Result.o("-\r\n");
			}
			RewindContent(false);
			this.SetHttpVerb("GET");
			base.SetCulture(state.Tally.y());
			if (state.EndDay.j() > 0)
			{
				state.Result.o("If-match:\"");
				state.Result.o(state.EndDay.y());
				state.Result.o("\"");
				state.Result.o(SessionBase.NewLine);
			}
			TextBuffer2 resource = new TextBuffer2();
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			BuildAuthorization(state.Result, "GET", resource.y());
			if (encryptionPassword.j() == 0 && encryptionKey.j() == 0 && state.StartDay.j() == 0)
			{
				if (OutputStream == null)
				{
					ApplyResult(localFile);
				}
			}
			else if (OutputStream != null)
			{
				try
				{
					DecryptionModeTransform decryptor = CreateDecryptor();
					object target = OutputStream;
					if (!(target is StreamWrapper) && EncodeStream.GetStringLength<string>(IsConnected2(), 799, 808) > 0)
					{
						target = new FileWriteStream(IsConnected2());
					}
					EncryptingStream decryptingStream = new EncryptingStream((StreamWrapper)target, decryptor);
					SetUploadStream(decryptingStream);
				}
				catch (Exception)
				{
					throw new ConnectionException(2801, "Error setting up decryption streams.");
				}
			}
			else
			{
				if (downloadTempFile.j() == 0)
				{
					if (state.Offset > 0L)
					{
						throw new ConnectionException(ErrInvalidSourceFileForResume, "DownloadTempFile must be specified when resuming download of an encrypted file.");
					}
					LoadTempFileInto(downloadTempFile);
				}
				SetTargetFilePath(downloadTempFile.y());
			}
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					SetAppendToTarget(resume);
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.z('/');
						requestUrl.bs(objectName);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("GET", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.j() == 0)
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				SetAppendToTarget(false);
				//Closing the decrypting stream completes the decryption
				if (OutputStream != null && OutputStream is EncryptingStream && !closeStreamAfterTransfer)
				{
					try
					{
						OutputStream.Close();
					}
					catch (Exception)
					{
						throw new ConnectionException(2801, "Error during decryption.");
					}
				}
				state.EndMonth.P(GetReceivedBytes());
				if (Chunks[1].total == 0L && localFile.F() > 0)
				{
					this.OpenTargetFile(0L);
					this.CloseStreams();
				}
				SetTargetFilePath("");
				CheckInterrupted();
			}
			if (downloadTempFile.j() == 0 && state.Options.j() == 0 && OutputStream == null)
			{
				state.EndMonth.P(GetReceivedBytes());
			}
			TextBuffer2 responseHeaders = new TextBuffer2();
			responseHeaders.L(GetResponseHeaderText());
			SetUploadStream(null);
			TextBuffer2 etag = new TextBuffer2();
			etag.L(responseHeaders.y());
			int start = etag.dq("ETag:");
			if (start >= 0)
			{
				int end = etag.L(SessionBase.NewLine, start);
				etag.H(start, end);
				start = etag.dq("\"") + 1;
				end = etag.L("\"", start);
				etag.H(start, end);
				base.Prefix.L(etag.y());
			}
			TextBuffer2 range = new TextBuffer2();
			range.L(responseHeaders.y());
			start = range.dq("Content-Range:");
			if (start >= 0)
			{
				int end = range.L(SessionBase.NewLine, start);
				range.H(start, end);
				start = range.dq("bytes") + 5;
				end = range.j();
				range.H(start, end);
				range.X();
				NextToken2.L(range.y());
			}
			//An encrypted download is decrypted from the temporary file
			if (downloadTempFile.j() > 0)
			{
				RunCipher(downloadTempFile.y(), false, null, 0, null);
				DeleteFile(downloadTempFile.y());
				downloadTempFile.L();
			}
			return 0;
		}

		private int DecodeKey(byte[] data, TextBuffer2 result)
		{
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetHandleProgress(false);
			codec.SetOutputBytes(data);
			codec.SetMode(8);
			try
			{
				codec.GetSyncObject();
			}
			catch (ConnectionException)
			{
				result.P(SessionBase.emptyBytes);
			}
			result.P(codec.GetInputBytes());
			return 0;
		}

		public int CopyObject(string sourceObject, string destinationBucket, string destinationObject)
		{
			state.Position = ActionCopyObject;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 source = new TextBuffer2();
			TextBuffer2 destination = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			source.L("/");
			source.bs(state.StartDate.y());
			source.z('/');
			source.bs(sourceObject);
			destination.L("/");
			destination.bs(destinationBucket);
			destination.z('/');
			destination.bs(destinationObject);
			BuildAuthorization(state.Result, "PUT", destination.y(), -1L, source.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendHostUrl(destinationBucket, requestUrl);
					requestUrl.z('/');
					requestUrl.bs(destinationObject);
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(destination.y());
				}
				ExecuteVerb("PUT", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			return 0;
		}

		public int GetTorrent(string objectName)
		{
			state.Position = ActionGetTorrent;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("GET");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			resource.o("?torrent");
			BuildAuthorization(state.Result, "GET", resource.y());
			ApplyResult(localFile);
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.z('/');
						requestUrl.bs(objectName);
						requestUrl.o("?torrent");
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("GET", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				state.EndMonth.P(GetReceivedBytes());
				SetTargetFilePath("");
			}
			return 0;
		}

		public int ListObjects()
		{
			state.Position = ActionListObjects;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 path = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("GET");
			path.L("/");
			path.bs(state.StartDate.y());
			path.o("/");
			BuildAuthorization(state.Result, "GET", path.y());
			TextBuffer2 query = new TextBuffer2();
			if (state.Method.j() > 0)
			{
				query.L("?marker=");
				query.bs(state.Method.y());
			}
			if (state.EndYear.j() > 0)
			{
				if (query.j() == 0)
				{
					query.o("?prefix=");
				}
				else
				{
					query.o("&prefix=");
				}
				query.bs(state.EndYear.y());
			}
			if (state.StartMonth.j() > 0 && CompareOrdinal(state.StartMonth.y(), "-1") != 0)
			{
				if (query.j() == 0)
				{
					query.o("?max-keys=");
				}
				else
				{
					query.o("&max-keys=");
				}
				query.o(state.StartMonth.y());
			}
			if (state.StartYear.j() > 0)
			{
				if (query.j() == 0)
				{
					query.o("?delimiter=");
				}
				else
				{
					query.o("&delimiter=");
				}
				query.bs(state.StartYear.y());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					if (!requestUrl.dy("/") && query.j() > 0)
					{
						requestUrl.z('/');
					}
					requestUrl.o(query.y());
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(path.y());
					requestUrl.o(query.y());
				}
				ExecuteVerb("GET", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			parser.ValidateXPath("/ListBucketResult");
			int count = parser.GetNodeIndex();
			state.IsValid = false;
			if (state.Method.j() == 0)
			{
				ListClearer.ClearList<ArrayList>(objects, 'Ĵ', 'ŧ');
			}
			state.Method.L();
			XmlPathReader reader = new XmlPathReader();
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 lastModified = new TextBuffer2();
			TextBuffer2 etag = new TextBuffer2();
			TextBuffer2 size = new TextBuffer2();
			TextBuffer2 storageClass = new TextBuffer2();
			TextBuffer2 ownerId = new TextBuffer2();
			TextBuffer2 ownerName = new TextBuffer2();
			if (state.IsComplete)
			{
				state.Holder.w();
				prefixOtherData.w();
			}
			for (int index = 0; index < count; index++)
			{
				path.L("/ListBucketResult/[");
				path.v(index + 1);
				path.z(']');
				parser.ValidateXPath(path.y());
				if (CompareOrdinal(parser.GetNodeLocalName(), "Contents") == 0)
				{
					key.L(reader.y(parser, "/ListBucketResult/[%i]/Key", index));
					lastModified.L(reader.y(parser, "/ListBucketResult/[%i]/LastModified", index));
					etag.L(reader.y(parser, "/ListBucketResult/[%i]/ETag", index));
					size.L(reader.y(parser, "/ListBucketResult/[%i]/Size", index));
					storageClass.L(reader.y(parser, "/ListBucketResult/[%i]/StorageClass", index));
					ownerId.L(reader.y(parser, "/ListBucketResult/[%i]/Owner/ID", index));
					ownerName.L(reader.y(parser, "/ListBucketResult/[%i]/Owner/DisplayName", index));
					this.LastModified.L(size.y());
					this.FireObjectList(key.y(), lastModified.y(), (long)size.iy(), etag.y(), ownerId.y(), ownerName.y(), "", "");
					this.LastModified.L();
					CheckInterrupted();
					ServerProfile entry = new ServerProfile();
					entry.SetZone(etag.y());
					entry.SetName(key.y());
					entry.SetAddress(lastModified.y());
					entry.SetLabel(ownerName.y());
					entry.SetNotes(ownerId.y());
					entry.AssignCounter(size.y());
					entry.SetRegion(storageClass.y());
					SessionHandler.CollectState<ArrayList, object>(objects, entry, 881, 788);
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "IsTruncated") == 0)
				{
					if (CompareOrdinal(reader.G(parser, "/ListBucketResult/IsTruncated"), "true") == 0)
					{
						state.IsValid = true;
					}
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "NextMarker") == 0)
				{
					state.Method.L(reader.G(parser, "/ListBucketResult/NextMarker"));
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "CommonPrefixes") == 0)
				{
					int prefixCount = parser.GetNodeIndex();
					for (int prefixIndex = 0; prefixIndex < prefixCount; prefixIndex++)
					{
						string prefix = reader.o(parser, "/ListBucketResult/[%i]/[%i]", index, prefixIndex);
						FirePrefix(prefix, "");
						if (state.IsComplete)
						{
							state.Holder.q(prefix);
							prefixOtherData.q("");
						}
					}
				}
			}
			if (state.IsValid)
			{
				state.Method.L(key.y());
			}
			else
			{
				state.Method.L();
			}
			return 0;
		}

		public int PutBucketAcl()
		{
			state.Position = ActionPutBucketAcl;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("?acl");
			BuildAuthorization(state.Result, "PUT", resource.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.o("?acl");
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(resource.y());
				}
				ExecuteVerb("PUT", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			return 0;
		}

		public int PutObjectAcl(string objectName)
		{
			state.Position = ActionPutObjectAcl;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			resource.o("?acl");
			BuildAuthorization(state.Result, "PUT", resource.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.z('/');
					requestUrl.bs(objectName);
					requestUrl.o("?acl");
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(resource.y());
				}
				ExecuteVerb("PUT", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			return 0;
		}

		public string FetchBucketLocation()
		{
			state.Position = ActionGetLocation;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("GET");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("/?location");
			BuildAuthorization(state.Result, "GET", resource.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.o("/?location");
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(resource.y());
				}
				ExecuteVerb("GET", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			XmlPathReader reader = new XmlPathReader();
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			locationResult.L(reader.G(parser, "/LocationConstraint"));
			return locationResult.y();
		}

		public int ListBuckets()
		{
			state.Position = ActionListBuckets;
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("GET");
			ListClearer.ClearList<ArrayList>(state.Header, 'ͱ', '̢');
			BuildAuthorization(state.Result, "GET", "/");
			try
			{
				ExecuteVerb("GET", url.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			XmlPathReader reader = new XmlPathReader();
			string ownerId = reader.G(parser, "/ListAllMyBucketsResult/Owner/ID");
			string ownerName = reader.G(parser, "/ListAllMyBucketsResult/Owner/DisplayName");
			parser.ValidateXPath("/ListAllMyBucketsResult/Buckets/");
			int count = parser.GetNodeIndex();
			for (int index = 0; index < count; index++)
			{
				string name = reader.y(parser, "/ListAllMyBucketsResult/Buckets/[%i]/Name", index);
				string creationDate = reader.y(parser, "/ListAllMyBucketsResult/Buckets/[%i]/CreationDate", index);
				ConnectionSettings12 entry = new ConnectionSettings12();
				FireBucketList(name, creationDate, ownerId, ownerName, "");
				CheckInterrupted();
				entry.SetServer(creationDate);
				entry.SetUser(name);
				entry.SetPassword(ownerName);
				entry.SetDatabase(ownerId);
				SessionHandler.CollectState<ArrayList, object>(state.Header, entry, 713, 684);
			}
			return 0;
		}

		public int DeleteBucket()
		{
			state.Position = ActionDeleteBucket;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("/");
			BuildAuthorization(state.Result, "DELETE", resource.y());
			try
			{
				try
				{
					this.SetHttpVerb("DELETE");
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("DELETE", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			return 0;
		}

		public int DeleteObject(string objectName)
		{
			state.Position = ActionDeleteObject;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("DELETE");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			BuildAuthorization(state.Result, "DELETE", resource.y());
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.z('/');
						requestUrl.bs(objectName);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("DELETE", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			return 0;
		}

		public string GetPresignedUrl(string objectName, long expiresIn)
		{
			state.Position = ActionPresignUrl;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			RewindContent(true);
			long now = this.GetUnixTime();
			TextBuffer2 result = new TextBuffer2();
			state.Result.L();
			result.L("/");
			result.bs(state.StartDate.y());
			result.z('/');
			result.bs(objectName);
			TextBuffer2 query = new TextBuffer2();
			AppendResponseParams(query, false);
			if (query.j() > 0)
			{
				result.z('?');
				result.o(query.y());
			}
			BuildAuthorization(state.Result, "GET", result.y(), now + expiresIn, "");
			query.L();
			if (state.IsStart)
			{
				AppendVirtualHost(query);
				query.z('/');
				query.bs(objectName);
			}
			else
			{
				query.L(url.y());
				query.o(result.y());
			}
			int questionMark = query.dj('?');
			if (questionMark >= 0)
			{
				query.H(0, questionMark);
			}
			if (IsSigV4())
			{
				TextBuffer2 parameters = new TextBuffer2();
				TextBuffer2 canonicalRequest = new TextBuffer2();
				TextBuffer2 scratch = new TextBuffer2();
				TextBuffer2 amzDate = new TextBuffer2();
				TextBuffer2 credential = new TextBuffer2();
				TextBuffer2 date = new TextBuffer2();
				TextBuffer2 path = new TextBuffer2();
				DetectRegion();
				RequestSigner.SetAmzDate(scratch, amzDate);
				date.L(amzDate.y());
				date.H(0, 8);
				credential.o(base.GetAccessKeyId());
				credential.o("/");
				credential.o(date.y());
				credential.o("/");
				credential.o(GetRegion());
				credential.o("/");
				credential.o(GetServiceName());
				credential.o("/aws4_request");

				canonicalRequest.o("GET");
				canonicalRequest.o("\n/");
				path.L(base.GetPath());
				path.NX("%2F", "/");
				canonicalRequest.o(path.y());
				canonicalRequest.o("\n");

				parameters.o("X-Amz-Algorithm=AWS4-HMAC-SHA256");
				parameters.o("&X-Amz-Credential=");
				parameters.o(credential.y());
				parameters.o("&X-Amz-Date=");
				parameters.o(amzDate.y());
				parameters.o("&X-Amz-Expires=");
				parameters.j(expiresIn);
				parameters.o("&X-Amz-SignedHeaders=host");

				canonicalRequest.o(EncodeValue(parameters.y()));
				canonicalRequest.o("\n");
				canonicalRequest.o("host:");
				AppendHost(canonicalRequest);
				canonicalRequest.o("\n");
				canonicalRequest.o("\n");
				canonicalRequest.o("host");
				canonicalRequest.o("\n");
				canonicalRequest.o("UNSIGNED-PAYLOAD");

				TextBuffer2 stringToSign = new TextBuffer2();
				TextBuffer2 scope = new TextBuffer2();
				stringToSign.o("AWS4-HMAC-SHA256");
				stringToSign.o("\n");
				stringToSign.o(amzDate.y());
				stringToSign.o("\n");
				scope.L(date.y());
				scope.o("/");
				scope.o(GetRegion());
				scope.o("/");
				scope.o(GetServiceName());
				scope.o("/aws4_request");
				stringToSign.o(scope.y());
				stringToSign.o("\n");
				TextBuffer2 hash = new TextBuffer2();
				HashSha256(canonicalRequest, hash);
				stringToSign.o(hash.y());

				TextBuffer2 signingKey = new TextBuffer2();
				TextBuffer2 digest = new TextBuffer2();
				signingKey.o("AWS4");
				signingKey.o(base.GetSecretKey());
				ComputeHmac(signingKey, date.y(), digest);
				signingKey.k(digest.y(), digest.j());
				ComputeHmac(signingKey, GetRegion(), digest);
				signingKey.k(digest.y(), digest.j());
				ComputeHmac(signingKey, GetServiceName(), digest);
				signingKey.k(digest.y(), digest.j());
				ComputeHmac(signingKey, "aws4_request", digest);
				signingKey.k(digest.y(), digest.j());
				ComputeHmac(signingKey, stringToSign.y(), digest);

				TextBuffer2 signature = new TextBuffer2();
				this.EncodeHex(digest, signature);
				query.o("?");
				query.o(EncodeValue(parameters.y()));
				query.o(EncodeValue("&X-Amz-Signature="));
				query.o(EncodeValue(signature.y()));
				result.bo(query);
			}
			else
			{
				query.z('?');
				query.o(state.Result.y());
				result.bo(query);
				query.L();
				state.Result.L();
				AppendResponseParams(query, true);
				if (query.j() > 0)
				{
					result.z('&');
					result.o(query.y());
				}
			}
			return result.y();
		}

		public int CreateBucket()
		{
			state.Position = ActionCreateBucket;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("/");
			BuildAuthorization(state.Result, "PUT", resource.y());
			if (bucketLocation.j() > 0)
			{
				TextBuffer2 configuration = new TextBuffer2();
				configuration.L("<CreateBucketConfiguration>\r\n\t<LocationConstraint>");
				configuration.o(bucketLocation.y());
				configuration.o("</LocationConstraint>\r\n</CreateBucketConfiguration>");
				SetRequestPostData(configuration.A());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.z('/');
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(resource.y());
				}
				ExecuteVerb("PUT", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			return 0;
		}

		public int HeadObject(string objectName)
		{
			state.Position = ActionHeadObject;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("HEAD");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			BuildAuthorization(state.Result, "HEAD", resource.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.z('/');
					requestUrl.bs(objectName);
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(resource.y());
				}
				ExecuteVerb("HEAD", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			return 0;
		}

		public int SetMetadata(string name, string value)
		{
			state.Position = ActionSetMetadata;
			//Names without the x-amz-meta- prefix get it added
			if (((SessionBase)this).AddSignedElementId(name) >= 11 && 0 == CompareWithLength(name, "x-amz-meta-", 11))
			{
				state.Buffer.q(name);
			}
			else
			{
				TextBuffer2 header = new TextBuffer2();
				header.o("x-amz-meta-");
				header.o(name);
				state.Buffer.q(header.y());
			}
			metadataValues.q(value);
			return 0;
		}

		public void ClearMetadata()
		{
			state.Buffer.w();
			metadataValues.w();
			queryHeaders.L();
			localFile.S();
			((ISoapClientEngine)this).ResetRequest();
		}

		public int AbortMultipartUpload(string objectName, string uploadId)
		{
			state.Position = ActionAbortMultipart;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("/");
			resource.bs(objectName);
			resource.o("?uploadId=");
			resource.bs(uploadId);
			BuildAuthorization(state.Result, "DELETE", resource.y());
			try
			{
				try
				{
					this.SetHttpVerb("DELETE");
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.o("/");
						requestUrl.bs(objectName);
						requestUrl.o("?uploadId=");
						requestUrl.bs(uploadId);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("DELETE", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			return 0;
		}

		public int CompleteMultipartUpload(string objectName, string uploadId)
		{
			state.Position = ActionCompleteMultipart;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			if (parts.GetCount() == 0)
			{
				throw new ConnectionException(ErrAbortPartsFirst, "You must call ListParts before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("/");
			resource.bs(objectName);
			resource.o("?uploadId=");
			resource.bs(uploadId);
			BuildAuthorization(state.Result, "POST", resource.y());
			TextBuffer2 body = new TextBuffer2();
			body.o("<CompleteMultipartUpload>");
			for (int index = 0; index < parts.GetCount(); index++)
			{
				ReceiveOptions part = (ReceiveOptions)parts.GetItem(index);
				body.o("<Part>");
				body.o("<PartNumber>");
				body.v(part.GetRetryCount());
				body.o("</PartNumber>");
				body.o("<ETag>");
				body.o(part.GetSubject());
				body.o("</ETag>");
				body.o("</Part>");
			}
			body.o("</CompleteMultipartUpload>\n");
			SetRequestPostData(body.A());
			try
			{
				try
				{
					this.SetHttpVerb("POST");
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.o("/");
						requestUrl.bs(objectName);
						requestUrl.o("?uploadId=");
						requestUrl.bs(uploadId);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("POST", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			//The service can report an error inside a successful response
			TextBuffer2 responseError = new TextBuffer2();
			this.GetErrorText(responseError);
			if (!responseError.dn(""))
			{
				throw new ConnectionException(601, responseError.y());
			}
			return 0;
		}

		public string InitiateMultipartUpload(string objectName)
		{
			state.Position = ActionInitiateMultipart;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("POST");
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.o("/");
			resource.bs(objectName);
			resource.o("?uploads");
			//The initiating POST has no payload; it returns the upload id used by later actions.
			BuildAuthorization(state.Result, "POST", resource.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.z('/');
					requestUrl.bs(objectName);
					requestUrl.o("?uploads");
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(resource.y());
				}
				ExecuteVerb("POST", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			XmlPathReader reader = new XmlPathReader();
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			this.ObjectKey.L(reader.G(parser, "/InitiateMultipartUploadResult/UploadId"));
			return this.ObjectKey.y();
		}

		public int ListMultipartUploads()
		{
			state.Position = ActionListMultipartUploads;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 path = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("GET");
			path.L("/");
			path.bs(state.StartDate.y());
			path.o("/?uploads");
			BuildAuthorization(state.Result, "GET", path.y());
			TextBuffer2 query = new TextBuffer2();
			if (state.Method.j() > 0)
			{
				query.L("&key-marker=");
				query.bs(state.Method.y());
			}
			if (state.EndYear.j() > 0)
			{
				query.o("&prefix=");
				query.bs(state.EndYear.y());
			}
			if (state.StartMonth.j() > 0 && CompareOrdinal(state.StartMonth.y(), "-1") != 0)
			{
				query.o("&max-uploads=");
				query.o(state.StartMonth.y());
			}
			if (state.StartYear.j() > 0)
			{
				query.o("&delimiter=");
				query.bs(state.StartYear.y());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.o("/?uploads");
					requestUrl.o(query.y());
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(path.y());
					requestUrl.o(query.y());
				}
				ExecuteVerb("GET", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			parser.ValidateXPath("/ListMultipartUploadsResult");
			int count = parser.GetNodeIndex();
			state.IsValid = false;
			if (state.Method.j() == 0)
			{
				ListClearer.ClearList<ArrayList>(objects, 'Ž', 'Į');
			}
			state.Method.L();
			XmlPathReader reader = new XmlPathReader();
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 uploadId = new TextBuffer2();
			TextBuffer2 storageClass = new TextBuffer2();
			TextBuffer2 ownerId = new TextBuffer2();
			TextBuffer2 ownerName = new TextBuffer2();
			for (int index = 0; index < count; index++)
			{
				path.L("/ListMultipartUploadsResult/[");
				path.v(index + 1);
				path.z(']');
				parser.ValidateXPath(path.y());
				if (CompareOrdinal(parser.GetNodeLocalName(), "Upload") == 0)
				{
					key.L(reader.y(parser, "/ListMultipartUploadsResult/[%i]/Key", index));
					uploadId.L(reader.y(parser, "/ListMultipartUploadsResult/[%i]/UploadId", index));
					storageClass.L(reader.y(parser, "/ListMultipartUploadsResult/[%i]/StorageClass", index));
					ownerId.L(reader.y(parser, "/ListMultipartUploadsResult/[%i]/Owner/ID", index));
					ownerName.L(reader.y(parser, "/ListMultipartUploadsResult/[%i]/Owner/DisplayName", index));
					this.FireObjectList(key.y(), "", 0L, "", ownerId.y(), ownerName.y(), uploadId.y(), "");
					CheckInterrupted();
					ServerProfile entry = new ServerProfile();
					entry.SetName(key.y());
					entry.SetExtra(uploadId.y());
					entry.SetLabel(ownerName.y());
					entry.SetNotes(ownerId.y());
					entry.SetRegion(storageClass.y());
					SessionHandler.CollectState<ArrayList, object>(objects, entry, 750, 651);
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "IsTruncated") == 0)
				{
					if (CompareOrdinal(reader.G(parser, "/ListMultipartUploadsResult/IsTruncated"), "true") == 0)
					{
						state.IsValid = true;
					}
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "NextKeyMarker") == 0)
				{
					state.Method.L(reader.G(parser, "/ListMultipartUploadsResult/NextKeyMarker"));
				}
			}
			if (state.IsValid)
			{
				state.Method.L(key.y());
			}
			else
			{
				state.Method.L();
			}
			return 0;
		}

		public int ListParts(string objectName, string uploadId)
		{
			state.Position = ActionListParts;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 path = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("GET");
			path.L("/");
			path.bs(state.StartDate.y());
			path.o("/");
			path.bs(objectName);
			path.o("?uploadId=");
			path.bs(uploadId);
			BuildAuthorization(state.Result, "GET", path.y());
			TextBuffer2 query = new TextBuffer2();
			if (this.Owner.j() > 0)
			{
				query.o("&max-parts=");
				query.bs(this.Owner.y());
			}
			if (this.ContentMd5.j() > 0)
			{
				query.o("&part-number-marker=");
				query.bs(this.ContentMd5.y());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.o("/");
					requestUrl.bs(objectName);
					requestUrl.o("?uploadId=");
					requestUrl.bs(uploadId);
					requestUrl.o(query.y());
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(path.y());
					requestUrl.o(query.y());
				}
				ExecuteVerb("GET", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			parser.ValidateXPath("/ListPartsResult");
			int count = parser.GetNodeIndex();
			state.IsValid = false;
			if (this.ContentMd5.j() == 0)
			{
				ListClearer.ClearList<ArrayList>(parts, 'Σ', 'ϰ');
			}
			this.ContentMd5.L();
			XmlPathReader reader = new XmlPathReader();
			TextBuffer2 partNumber = new TextBuffer2();
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 lastModified = new TextBuffer2();
			TextBuffer2 size = new TextBuffer2();
			TextBuffer2 etag = new TextBuffer2();
			TextBuffer2 ownerId = new TextBuffer2();
			TextBuffer2 ownerName = new TextBuffer2();
			for (int index = 0; index < count; index++)
			{
				path.L("/ListPartsResult/[");
				path.v(index + 1);
				path.z(']');
				parser.ValidateXPath(path.y());
				if (CompareOrdinal(parser.GetNodeLocalName(), "Key") == 0)
				{
					key.L(reader.G(parser, "/ListPartsResult/Key"));
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "Owner") == 0)
				{
					ownerId.L(reader.y(parser, "/ListPartsResult/Owner/ID", index));
					ownerName.L(reader.y(parser, "/ListPartsResult/Owner/DisplayName", index));
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "Part") == 0)
				{
					partNumber.L(reader.y(parser, "/ListPartsResult/[%i]/PartNumber", index));
					lastModified.L(reader.y(parser, "/ListPartsResult/[%i]/LastModified", index));
					etag.L(reader.y(parser, "/ListPartsResult/[%i]/ETag", index));
					size.L(reader.y(parser, "/ListPartsResult/[%i]/Size", index));
					this.FirePart(partNumber.iy(), key.y(), lastModified.y(), size.iy(), etag.y(), ownerId.y(), ownerName.y());
					ReceiveOptions part = new ReceiveOptions();
					part.SetRetryCount(partNumber.iy());
					part.SetSender(key.y());
					part.SetRecipient(lastModified.y());
					part.SetPriority(size.iy());
					part.SetSubject(etag.y());
					part.SetBody(ownerName.y());
					part.SetAttachment(ownerId.y());
					SessionHandler.CollectState<ArrayList, object>(parts, part, 490, 399);
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "IsTruncated") == 0)
				{
					if (CompareOrdinal(reader.G(parser, "/ListPartsResult/IsTruncated"), "true") == 0)
					{
						state.IsValid = true;
					}
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "NextPartNumberMarker") == 0)
				{
					this.ContentMd5.L(reader.G(parser, "/ListPartsResult/NextPartNumberMarker"));
				}
			}
			if (state.IsValid)
			{
				this.ContentMd5.L(partNumber.y());
			}
			else
			{
				this.ContentMd5.L();
			}
			return 0;
		}

		public int UploadPart(string objectName, int partNumber, string uploadId)
		{
			state.Position = ActionUploadPart;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			if (encryptionPassword.j() > 0 || state.StartDay.j() > 0 || encryptionKey.j() > 0)
			{
				throw new ConnectionException(ErrNotSupported, "Encryption is not supported for multipart uploads.");
			}
			RewindContent(true);
			this.SetHttpVerb("PUT");
			bool sendFile = false;
			if (contentStream != null)
			{
				sendFile = true;
			}
			else if (localFile.F() > 0)
			{
				if (!new FileWrapper(IsConnected2()).Exists())
				{
					throw new ConnectionException(ErrCouldNotOpenUploadFile, TransferPump.ReplaceText<string, string, string>("Cannot open file \"", IsConnected2(), "\" for reading.", 'Ú', 'Ñ'));
				}
				sendFile = true;
			}
			else
			{
				SetRequestPostData(state.EndMonth.A());
				HashBodyPayload();
			}
			bool deleteTempFile = false;
			TextBuffer2 tempFile = new TextBuffer2();
			if (sendFile)
			{
				if (state.IsRounded)
				{
					TextBuffer2 content = new TextBuffer2();
					ReadContentInto(content);
					SetRequestPostData(content.A());
					HashBodyPayload();
				}
				else
				{
					if (contentStream != null)
					{
						SetDownloadStream(contentStream);
					}
					else
					{
						SetLocalFilePath(IsConnected2());
					}
					if (IsSigV4())
					{
						if (contentStream != null)
						{
							deleteTempFile = true;
						}
						tempFile.L(this.GetUrl());
						HashFilePayload(tempFile);
					}
				}
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.L();
			resource.L("/");
			resource.bs(state.StartDate.y());
			resource.z('/');
			resource.bs(objectName);
			resource.o("?partNumber=");
			resource.v(partNumber);
			resource.o("&uploadId=");
			resource.bs(uploadId);
			TextBuffer2 contentMd5 = new TextBuffer2();
			if (state.IsRounded)
			{
				ComputeContentMd5(contentMd5);
				if (contentMd5.j() > 0)
				{
					state.Result.L("Content-MD5: ");
					state.Result.o(contentMd5.y());
					state.Result.o(SessionBase.NewLine);
				}
			}
			BuildHeaders(state.Result, "PUT", resource.y(), -1L, contentMd5.y(), "");
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.z('/');
						requestUrl.bs(objectName);
						requestUrl.o("?partNumber=");
						requestUrl.v(partNumber);
						requestUrl.o("&uploadId=");
						requestUrl.bs(uploadId);
					}
					else
					{
						requestUrl.L(url.y());
						requestUrl.o(resource.y());
					}
					ExecuteVerb("PUT", requestUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			finally
			{
				SetRequestStream(null);
				if (deleteTempFile)
				{
					DeleteFile(tempFile.y());
				}
			}
			TextBuffer2 responseHeaders = new TextBuffer2();
			responseHeaders.L(GetResponseHeaderText());
			TextBuffer2 etag = new TextBuffer2();
			etag.L(responseHeaders.y());
			int start = etag.dq("ETag:");
			if (start >= 0)
			{
				int end = etag.L(SessionBase.NewLine, start);
				etag.H(start, end);
				start = etag.dq("\"") + 1;
				end = etag.L("\"", start);
				etag.H(start, end);
				this.Grantee.L(etag.y());
			}
			return 0;
		}

		public int CopyPart(string sourceObject, string destinationBucket, string destinationObject, int partNumber, string uploadId)
		{
			/*
			Uploads a part in a multipart upload by copying it from an existing object.
			*/
			state.Position = ActionCopyPart;
			if (state.StartDate.j() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 source = new TextBuffer2();
			TextBuffer2 destination = new TextBuffer2();
			state.Result.L();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			source.L("/");
			source.bs(state.StartDate.y());
			source.z('/');
			source.bs(sourceObject);
			destination.L("/");
			destination.bs(destinationBucket);
			destination.z('/');
			destination.bs(destinationObject);
			destination.o("?partNumber=");
			destination.v(partNumber);
			destination.o("&uploadId=");
			destination.bs(uploadId);
			BuildAuthorization(state.Result, "PUT", destination.y(), -1L, source.y());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendHostUrl(destinationBucket, requestUrl);
					requestUrl.z('/');
					requestUrl.bs(destinationObject);
					requestUrl.o("?partNumber=");
					requestUrl.v(partNumber);
					requestUrl.o("&uploadId=");
					requestUrl.bs(uploadId);
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o(destination.y());
				}
				ExecuteVerb("PUT", requestUrl.y());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.y());
			}
			XmlParser parser = new XmlParser(null, this);
			XmlPathReader reader = new XmlPathReader();
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			this.Grantee.L(reader.G(parser, "/CopyPartResult/ETag"));
			return 0;
		}

		private int ReadContentInto(TextBuffer2 data)
		{
			StreamWrapper source = contentStream;
			bool opened = false;
			try
			{
				try
				{
					//Without a stream, read the local file
					if (source == null && EncodeStream.GetStringLength<string>(IsConnected2(), 399, 440) > 0)
					{
						source = new FileReadStream(IsConnected2());
						opened = true;
					}
					byte[] buffer = new byte[SessionBase.MaxBufferSize];
					int read;
					while ((read = source.Read(buffer)) > 0)
					{
						data.F(buffer, read);
					}
				}
				catch (Exception)
				{
					throw new ConnectionException(2801, "Error encrypting object.");
				}
			}
			finally
			{
				if (opened && source != null)
				{
					try
					{
						source.Close();
					}
					catch (Exception)
					{
					}
				}
			}
			return 0;
		}

		private void ComputeContentMd5(TextBuffer2 result)
		{
			if (GetRequestPostData().Length > 0)
			{
				ComputeMd5(GetRequestPostData(), result);
			}
		}

		private void ComputeMd5(byte[] data, TextBuffer2 result)
		{
			byte[] hash = new byte[0];
			try
			{
				hash = CryptoHelper.ComputeHash("md5", data);
			}
			catch (Exception)
			{
				throw new ConnectionException(2801, "Error when using MD5 hashing post data.");
			}
			result.ND(hash, hash.Length);
		}

		private void AppendResponseParams(TextBuffer2 query, bool encode)
		{
			this.AppendResponseParam(query, "response-cache-control", this.Delimiter, encode);
			this.AppendResponseParam(query, "response-content-disposition", responseContentDisposition, encode);
			this.AppendResponseParam(query, "response-content-encoding", this.Bucket, encode);
			this.AppendResponseParam(query, "response-content-language", responseContentLanguage, encode);
			this.AppendResponseParam(query, "response-content-type", responseContentType, encode);
			this.AppendResponseParam(query, "response-expires", responseExpires, encode);
			if (query.dy("&"))
			{
				query.H(0, query.j() - 1);
			}
		}

		private void AppendResponseParam(TextBuffer2 query, string name, TextBuffer2 value, bool encode)
		{
			if (value.j() > 0)
			{
				query.o(name);
				query.z('=');
				if (encode)
				{
					query.bs(value.y());
				}
				else
				{
					query.o(value.y());
				}
				query.z('&');
			}
		}

		private void AppendVirtualHost(TextBuffer2 target)
		{
			AppendHostUrl(null, target);
		}

		private void AppendHostUrl(string bucket, TextBuffer2 target)
		{
			TextBuffer2 scheme = new TextBuffer2();
			TextBuffer2 host = new TextBuffer2();
			scheme.L(url.y());
			host.L(url.y());
			int position = scheme.dq("://") + 3;
			scheme.H(0, position);
			host.db(position);
			target.o(scheme.y());
			if (bucket == null)
			{
				target.o(state.StartDate.y());
			}
			else
			{
				target.o(bucket);
			}
			target.o(".");
			target.o(host.y());
			if (IsSigV4())
			{
				IndexOfUrl(target.y());
			}
		}

		private void ParseCustomUrl(string address, TextBuffer2 path, TextBuffer2 query, TextBuffer2 requestUrl)
		{
			/*
			Builds the resource path and request URL for a custom request and
			extracts the query parameters, if any.
			*/
			path.L();
			query.L();
			requestUrl.L();
			TextBuffer2 text = new TextBuffer2();
			text.L(address);
			if (text.dq("://") == -1)
			{
				if (text.dE("/"))
				{
					text.bg(1);
				}
				if (text.dE("?"))
				{
					text.bg(1);
				}
				path.L("/");
				if (state.StartDate.j() > 0)
				{
					path.o(state.StartDate.y());
					path.z('/');
				}
				if (state.IsStart)
				{
					path.z('?');
				}
				path.o(text.y());
				requestUrl.L();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.o("/?");
					requestUrl.bs(text.y());
				}
				else
				{
					requestUrl.L(url.y());
					requestUrl.o("/");
					if (state.StartDate.j() > 0)
					{
						requestUrl.bs(state.StartDate.y());
						requestUrl.o("/");
					}
					requestUrl.bs(text.y());
				}
			}
			else
			{
				requestUrl.bo(text);
				int questionMark = text.dj('?');
				if (questionMark != -1)
				{
					query.L(text.bv(questionMark + 1));
					text.bt(questionMark);
				}
				TextBuffer2 bucket = new TextBuffer2();
				TextBuffer2 key = new TextBuffer2();
				TextBuffer2 subresources = new TextBuffer2();
				subresources.bo(query);
				SplitBucketAndKey(text, bucket, key);
				FilterSubresources(subresources);
				if (bucket.j() > 0)
				{
					path.o("/");
					path.o(bucket.y());
				}
				if (key.j() > 0)
				{
					path.o("/");
					path.o(key.y());
				}
				if (text.dy("/"))
				{
					path.o("/");
				}
				if (subresources.j() > 0)
				{
					path.o("?");
					path.o(subresources.y());
				}
			}
		}

		private bool IsSigV4()
		{
			return SigningVersion.dn("4");
		}

		private void ExecuteVerb(string verb, string requestUrl)
		{
			TextBuffer2 method = new TextBuffer2();
			method.L(verb);
			if (IsSigV4())
			{
				DetectRegion();
				ApplyRequestUrl(requestUrl);
				ApplyHttpMethod(verb);
				ApplyRequestHeaders();
				ApplyPayloadHash();
				ApplySigV4Headers(this.Etag.y());
				BuildQueryUrl();
			}
			else if (method.dn("DELETE"))
			{
				((ISoapClientEngine)this).DoDelete(requestUrl);
			}
			else if (method.dn("GET"))
			{
				DoGet(requestUrl);
			}
			else if (method.dn("HEAD"))
			{
				base.DoHead(requestUrl);
			}
			else if (method.dn("POST"))
			{
				DoPost(requestUrl);
			}
			else if (method.dn("PUT"))
			{
				DoPut(requestUrl);
			}
		}

		private void HashFilePayload(TextBuffer2 file)
		{
			/*
			Computes the payload hash of the uploaded file. A content stream is first
			copied into a temporary file, which then becomes the file to send.
			*/
			TextBuffer2 hash = new TextBuffer2();
			if (file.j() == 0 && contentStream != null)
			{
				TextBuffer2 tempName = new TextBuffer2();
				LoadTempFileInto(tempName);
				file.L(tempName.y());
				StreamWrapper output = null;
				try
				{
					try
					{
						output = new FileWriteStream(file.y());
						byte[] buffer = new byte[SessionBase.MaxBufferSize];
						int read;
						while ((read = contentStream.Read(buffer)) > 0)
						{
							output.WriteBlock(buffer, 0, read);
						}
					}
					catch (System.IO.FileNotFoundException)
					{
						throw new ConnectionException(601, Asn1BitString.JoinValues<object, object, object>("Cannot create file \"", file, "\".", 801, 833));
					}
					catch (System.IO.IOException)
					{
						throw new ConnectionException(601, Asn1BitString.JoinValues<object, object, object>("Cannot write to file \"", file, "\".", 6, 102));
					}
				}
				finally
				{
					if (output != null)
					{
						try
						{
							output.Flush();
						}
						catch (System.IO.IOException)
						{
						}
					}
				}
				SetRequestStream(null);
				SetLocalFilePath(file.y());
			}
			SecureHashProcessor hasher = new SecureHashProcessor(this, syncObject);
			hasher.SetText(file.y());
			hasher.SetReady(false);
			hasher.SetAlgorithm(2);
			hasher.GetSigningCertificate();
			hash.P(hasher.FinishHash());
			this.Etag.L();
			this.EncodeHex(hash, this.Etag);
			//The payload hash replaces that of the request body
			this.AddHeader("x-amz-content-sha256", this.Etag.y());
		}

		private void HashBodyPayload()
		{
			/*
			Hash the contents of the request body when no file is sent.
			*/
			if (IsSigV4())
			{
				TextBuffer2 body = new TextBuffer2();
				body.P(GetRequestPostData());
				this.Etag.L();
				HashSha256(body, this.Etag);
				this.AddHeader("x-amz-content-sha256", this.Etag.y());
			}
		}

		private void ApplyHttpMethod(string verb)
		{
			switch (state.Position)
			{
				case 1:
					SetHttpMethod("GET");
					break;
				case 2:
					SetHttpMethod("PUT");
					break;
				case 3:
					SetHttpMethod("PUT");
					break;
				case 4:
					SetHttpMethod("PUT");
					break;
				case 5:
					SetHttpMethod("DELETE");
					break;
				case 6:
					SetHttpMethod("DELETE");
					break;
				case 7:
					SetHttpMethod("GET");
					break;
				case 8:
					SetHttpMethod("GET");
					break;
				case 9:
					SetHttpMethod("GET");
					break;
				case 10:
					SetHttpMethod("HEAD");
					break;
				case 11:
					SetHttpMethod("GET");
					break;
				case 12:
					SetHttpMethod("GET");
					break;
				case 13:
					SetHttpMethod("GET");
					break;
				case 14:
					SetHttpMethod(verb);
					break;
				case 15:
					SetHttpMethod("PUT");
					break;
				case 16:
					SetHttpMethod("PUT");
					break;
				case 17:
					SetHttpMethod("POST");
					break;
				case 18:
					SetHttpMethod("PUT");
					break;
				case 19:
					SetHttpMethod("POST");
					break;
				case 20:
					SetHttpMethod("DELETE");
					break;
				case 21:
					SetHttpMethod("GET");
					break;
				case 22:
					SetHttpMethod("GET");
					break;
				case 23:
					SetHttpMethod("PUT");
					break;
				default:
					SetHttpMethod("GET");
					break;
			}
		}

		private void ApplyRequestUrl(string requestUrl)
		{
			TextBuffer2 address = new TextBuffer2();
			TextBuffer2 query = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ClearQueryState();
			SetPath("");
			address.L(requestUrl);
			int position = address.dq("?");
			//Query parameters of the URL are passed on to the request
			if (position > 0 && position + 1 < address.j())
			{
				query.L(address.bv(position + 1));
				address.H(0, position);
			}
			if (query.j() > 0)
			{
				ParseQueryString(query.y());
			}
			position = address.dq("://");
			if (position > 0)
			{
				int hostStart = position + 3;
				path.L(address.bv(hostStart));
				position = path.dq("/");
				if (position > 0 && position + 1 < path.j())
				{
					path.db(position + 1);
					SetPath(path.y());
					address.H(0, hostStart + position + 1);
				}
			}
			IndexOfUrl(address.y());
		}

		private void ApplyRequestHeaders()
		{
			TextBuffer2 versionHeader = new TextBuffer2();
			ClearParams();
			versionHeader.o("x-amz-");
			versionHeader.o(GetServiceName());
			versionHeader.o("-version");
			this.AddHeader(versionHeader.y(), base.GetApiVersion());
			if (state.Result.j() > 0)
			{
				StringList names = new StringList();
				StringList values = new StringList();
				this.SplitHeaders(state.Result.y(), names, values);
				for (int index = 0; index < names.S(); index++)
				{
					this.AddHeader(names.G(index), values.G(index));
				}
			}
			if (state.EndDate.j() > 0)
			{
				this.AddHeader("Content-Disposition", state.EndDate.y());
			}
		}

		private void ApplyPayloadHash()
		{
			switch (state.Position)
			{
				case 4:
					this.AddHeader("x-amz-content-sha256", this.Etag.y());
					break;
				case 18:
					this.AddHeader("x-amz-content-sha256", this.Etag.y());
					break;
				default:
					HashBodyPayload();
					break;
			}
		}

		private void NormalizeVerb(TextBuffer2 verb, string defaultVerb)
		{
			if (!verb.dn("DELETE") && !verb.dn("GET") && !verb.dn("HEAD") && !verb.dn("POST") && !verb.dn("PUT"))
			{
				verb.L(defaultVerb);
			}
		}

		private string DecodeUri(string text)
		{
			uriEncoder.L(text);
			uriEncoder.iL();
			return uriEncoder.y();
		}

		private void SplitBucketAndKey(TextBuffer2 address, TextBuffer2 bucket, TextBuffer2 key)
		{
			bucket.L();
			key.L();
			int position = address.dq("://");
			if (position != -1)
			{
				address.bg(position + 3);
			}
			StringList segments = new StringList();
			SplitInto(address, "/", segments);
			if (segments.S() == 0)
			{
				return;
			}
			StringList hostParts = new StringList();
			TextBuffer2 host = new TextBuffer2();
			host.L(segments.G(0));
			SplitInto(host, ".", hostParts);
			if (hostParts.S() >= 4)
			{
				//The bucket is part of the host name
				bucket.o(DecodeUri(hostParts.G(0)));
				if (segments.S() == 1)
				{
					key.L("");
				}
				else if (segments.S() >= 2)
				{
					key.L();
					for (int index = 1; index < segments.S(); index++)
					{
						if (index > 1)
						{
							key.o("/");
						}
						key.o(DecodeUri(segments.G(index)));
					}
				}
			}
			else if (hostParts.S() == 3)
			{
				//The bucket is the first path segment
				if (segments.S() == 1)
				{
					bucket.L("");
					key.L("");
				}
				else if (segments.S() == 2)
				{
					bucket.L(DecodeUri(segments.G(1)));
					key.L("");
				}
				else if (segments.S() >= 3)
				{
					bucket.L(DecodeUri(segments.G(1)));
					for (int index = 2; index < segments.S(); index++)
					{
						if (index > 2)
						{
							key.o("/");
						}
						key.o(DecodeUri(segments.G(index)));
					}
				}
			}
		}

		private void FilterSubresources(TextBuffer2 query)
		{
			//Keeps only the sub-resources that take part in the signature, sorted by name.
			StringList pairs = new StringList();
			StringList kept = new StringList();
			SplitInto(query, "&", pairs);
			for (int index = 0; index < pairs.S(); index++)
			{
				StringList parts = new StringList();
				TextBuffer2 pair = new TextBuffer2();
				pair.L(pairs.G(index));
				SplitInto(pair, "=", parts);
				if (parts.S() == 1 || parts.S() == 2)
				{
					TextBuffer2 name = new TextBuffer2();
					name.L(parts.G(0));
					if (name.dn("acl") || name.dn("location") || name.dn("logging") ||
						name.dn("notification") || name.dn("partNumber") || name.dn("policy") ||
						name.dn("requestPayment") || name.dn("torrent") || name.dn("uploadId") ||
						name.dn("uploads") || name.dn("versionId") || name.dn("versioning") ||
						name.dn("versions") || name.dn("website") || name.dn("response-content-type") ||
						name.dn("response-content-language") || name.dn("response-expires") ||
						name.dn("response-cache-control") || name.dn("response-content-disposition") ||
						name.dn("response-content-encoding"))
					{
						pair.bo(name);
						if (parts.S() == 2)
						{
							pair.o("=");
							pair.o(DecodeUri(parts.G(1)));
						}
						kept.q(pair.y());
					}
				}
			}
			SortList(kept);
			if (kept.S() > 0)
			{
				query.L(kept.G(0));
				for (int index = 1; index < kept.S(); index++)
				{
					query.o("&");
					query.o(kept.G(index));
				}
			}
			else
			{
				query.L();
			}
		}

		private void SortList(StringList list)
		{
			int count = list.S();
			for (int index = 0; index < count; index++)
			{
				for (int other = count - 1; other > index; other--)
				{
					string previous = list.G(other - 1);
					string current = list.G(other);
					if (CompareOrdinal(previous, current) > 0)
					{
						list.H(other - 1, current);
						list.H(other, previous);
					}
				}
			}
		}

		private void SplitInto(TextBuffer2 text, string separator, StringList list)
		{
			QueryTokenizer tokenizer = new QueryTokenizer(text.y(), separator, false);
			while (tokenizer.v())
			{
				list.q(tokenizer.D());
			}
		}

		private void DetectRegion()
		{
			TextBuffer2 host = new TextBuffer2();
			host.P(url.A());
			host.z();
			if (host.bd("s3.amazonaws.com"))
			{
				this.SetRegion("us-east-1");
			}
			else if (host.bd("s3-external-1.amazonaws.com"))
			{
				this.SetRegion("us-east-1");
			}
			else if (host.bd("s3-us-west-1.amazonaws.com"))
			{
				this.SetRegion("us-west-1");
			}
			else if (host.bd("s3-us-west-2.amazonaws.com"))
			{
				this.SetRegion("us-west-2");
			}
			else if (host.bd("s3-eu-west-1.amazonaws.com"))
			{
				this.SetRegion("eu-west-1");
			}
			else if (host.bd("s3.eu-central-1.amazonaws.com"))
			{
				this.SetRegion("eu-central-1");
			}
			else if (host.bd("s3-eu-central-1.amazonaws.com"))
			{
				this.SetRegion("eu-central-1");
			}
			else if (host.bd("s3-ap-southeast-1.amazonaws.com"))
			{
				this.SetRegion("ap-southeast-1");
			}
			else if (host.bd("s3-ap-northeast-1.amazonaws.com"))
			{
				this.SetRegion("ap-northeast-1");
			}
			else if (host.bd("s3-ap-southeast-2.amazonaws.com"))
			{
				this.SetRegion("ap-southeast-2");
			}
			else if (host.bd("s3.ap-northeast-2.amazonaws.com"))
			{
				this.SetRegion("ap-northeast-2");
			}
			else if (host.bd("s3-ap-northeast-2.amazonaws.com"))
			{
				this.SetRegion("ap-northeast-2");
			}
			else if (host.bd("s3-sa-east-1.amazonaws.com"))
			{
				this.SetRegion("sa-east-1");
			}
			else if (host.bd("cn-north-1.amazonaws.com"))
			{
				this.SetRegion("cn-north-1");
			}
			else if (((SessionBase)this).AddSignedElementId(GetRegion()) == 0)
			{
				this.SetRegion("us-east-1");
			}
		}

		private void ApplyRegionEndpoint(TextBuffer2 region)
		{
			/*
			Points the endpoint URL at the host of the given region.
			*/
			if (IsSigV4())
			{
				if (region.j() > 0)
				{
					if (region.dv("EU") || region.dv("eu-west-1"))
					{
						url.L("http://s3-eu-west-1.amazonaws.com");
					}
					else if (region.dv("us-west-1"))
					{
						url.L("http://s3-us-west-1.amazonaws.com");
					}
					else if (region.dv("us-west-2"))
					{
						url.L("http://s3-us-west-2.amazonaws.com");
					}
					else if (region.dv("eu-central-1"))
					{
						url.L("http://s3.eu-central-1.amazonaws.com");
					}
					else if (region.dv("ap-southeast-1"))
					{
						url.L("http://s3-ap-southeast-1.amazonaws.com");
					}
					else if (region.dv("ap-southeast-2"))
					{
						url.L("http://s3-ap-southeast-2.amazonaws.com");
					}
					else if (region.dv("ap-northeast-1"))
					{
						url.L("http://s3-ap-northeast-1.amazonaws.com");
					}
					else if (region.dv("ap-northeast-2"))
					{
						url.L("http://s3.ap-northeast-2.amazonaws.com");
					}
					else if (region.dv("sa-east-1"))
					{
						url.L("http://s3-sa-east-1.amazonaws.com");
					}
					else if (region.dv("cn-north-1"))
					{
						url.L("http://s3-cn-north-1.amazonaws.com");
					}
					else
					{
						url.L("");
						url.b(region.A());
						url.o(".amazonaws.com");
					}
				}
			}
		}

		public override string ProcessRequest(string requestUrl, string body, string headers)
		{
			state.Position = ActionCustomRequest;
			TextBuffer2 path = new TextBuffer2();
			TextBuffer2 query = new TextBuffer2();
			TextBuffer2 method = new TextBuffer2();
			state.Result.L();
			ClearQueryState();
			ClearParams();
			if (headers != null)
			{
				ParseResponseText(headers);
			}
			if (body == null || ((SessionBase)this).AddSignedElementId(body) == 0)
			{
				if (!GetOnly)
				{
					return base.ProcessRequest(requestUrl, body, headers);
				}
				TextBuffer2 expires = new TextBuffer2();
				QueryTokenizer parameters = new QueryTokenizer();
				QueryTokenizer pair = new QueryTokenizer();
				if (ConnectionHandlerBase2.FindTextIndex<string, string>(requestUrl, "://", 239, 135) == -1)
				{
					throw new ConnectionException(601, "Url must be fully qualified for an S3 GET using SendCustomRequest");
				}
				//An already signed URL is sent as it is
				if (ConnectionHandlerBase2.FindTextIndex<string, string>(requestUrl, "Signature=", 940, 964) != -1)
				{
					return base.ProcessRequest(requestUrl, body, headers);
				}
				TextBuffer2 signedUrl = new TextBuffer2();
				string verb = HttpMethod.j() > 0 ? HttpMethod.y() : "GET";
				RewindContent(true);
				this.SetHttpVerb(verb);
				Qd(Marker.y());
				this.ParseCustomUrl(requestUrl, path, query, signedUrl);
				parameters.lK(query.y(), "&");
				if (!enforceBucketNameRestrictions)
				{
					requestUrl = signedUrl.y();
				}
				while (parameters.v())
				{
					pair.q();
					pair.lK(parameters.r(), "=");
					string name = pair.D();
					if (CompareOrdinal(name, "Expires") == 0)
					{
						expires.L(pair.D());
						while (parameters.v())
						{
							parameters.D();
						}
					}
				}
				TextBuffer2 finalUrl = new TextBuffer2();
				int expiry = expires.iy();
				if (expiry == 0)
				{
					expiry = -1;
				}
				state.Result.L();
				BuildHeaders(state.Result, verb, path.y(), (long)expiry, "", "");
				finalUrl.L(requestUrl);
				if (!IsSigV4())
				{
					finalUrl.z('&');
					finalUrl.o(state.Result.y());
				}
				if (expiry > 0)
				{
					state.Result.L();
				}
				try
				{
					method.L(HttpMethod.y());
					this.NormalizeVerb(method, "GET");
					ExecuteVerb(method.y(), finalUrl.y());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			else
			{
				base.ParseResponseText(body);
				TextBuffer2 signedUrl = new TextBuffer2();
				if (GetOnly)
				{
					state.Result.L();
					TextBuffer2 contentMd5 = new TextBuffer2();
					if (state.IsNegative)
					{
						ComputeContentMd5(contentMd5);
						if (contentMd5.j() > 0)
						{
							state.Result.L("Content-MD5: ");
							state.Result.o(contentMd5.y());
							state.Result.o(SessionBase.NewLine);
						}
					}
					string verb = HttpMethod.j() > 0 ? HttpMethod.y() : "PUT";
					RewindContent(true);
					this.SetHttpVerb(verb);
					Qd(Marker.y());
					this.ParseCustomUrl(requestUrl, path, query, signedUrl);
					if (query.j() > 0)
					{
						path.o("?");
						path.o(query.y());
					}
					BuildHeaders(state.Result, verb, path.y(), -1L, contentMd5.y(), "");
				}
				base.ParseResponseText(body);
				if (signedUrl.j() > 0)
				{
					requestUrl = signedUrl.y();
				}
				method.L(HttpMethod.y());
				this.NormalizeVerb(method, "PUT");
				try
				{
					ExecuteVerb(method.y(), requestUrl);
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.y());
				}
			}
			return EncodingHelper.DecodePlatformText(GetReceivedBytes());
		}

		protected internal int RewindContent(bool reset)
		{
			if (((ISoapClientEngine)this).IsSessionConnected())
			{
				SetLocalFilePath("");
				SetRequestPostData(null);
				return 0;
			}
			ProxySettings2 proxy = null;
			try
			{
				proxy = (ProxySettings2)GetRequestProxy().Clone();
			}
			catch (Exception)
			{
			}
			if (reset)
			{
				RunRequestAction(4);
			}
			else
			{
				base.ResetAll();
			}
			if (proxy != null)
			{
				SetRequestProxy(proxy);
			}
			return 0;
		}

		private void DeleteFile(string path)
		{
			if (path != null && EncodeStream.GetStringLength<string>(path, 840, 895) != 0)
			{
				try
				{
					new FileWrapper(path).TryRemove();
				}
				catch (Exception)
				{
				}
			}
		}

		protected internal override string ApplyConfigProperty(OptionSet settings)
		{
			/*
			Handle the configuration properties.
			*/
			if (settings.Is("MaxObjects"))
			{
				if (settings.IsValueRequest())
				{
					return state.StartMonth.y();
				}
				state.StartMonth.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("DebugTrace"))
			{
				if (settings.IsValueRequest())
				{
					return debugTrace ? "True" : "False";
				}
				debugTrace = settings.AsBool();
				return "";
			}
			if (settings.Is("IsTruncated") || settings.Is("IsPaged"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsValid, 70, 75);
				}
				return base.ApplyConfigProperty(settings);
			}
			if (settings.Is("LocationConstraint") || settings.Is("Region"))
			{
				if (settings.IsValueRequest())
				{
					return this.GetBucketLocation();
				}
				this.SetBucketLocation(settings.AsRawText());
				return "";
			}
			if (settings.Is("EncryptionIV"))
			{
				if (settings.IsValueRequest())
				{
					return state.StartDay.y();
				}
				state.StartDay.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("EncryptionKey"))
			{
				if (settings.IsValueRequest())
				{
					return encryptionKey.y();
				}
				encryptionKey.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("IfMatch"))
			{
				if (settings.IsValueRequest())
				{
					return state.EndDay.y();
				}
				state.EndDay.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ContentRange"))
			{
				if (settings.IsValueRequest())
				{
					return NextToken2.y();
				}
				return base.ApplyConfigProperty(settings);
			}
			if (settings.Is("ETag"))
			{
				if (settings.IsValueRequest())
				{
					return base.Prefix.y();
				}
				return base.ApplyConfigProperty(settings);
			}
			if (settings.Is("UserToken"))
			{
				if (settings.IsValueRequest())
				{
					return userToken.y();
				}
				userToken.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ProductToken"))
			{
				if (settings.IsValueRequest())
				{
					return state.Flags.y();
				}
				state.Flags.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("SigningTime"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.Ticks, 424, 421);
				}
				state.Ticks = settings.AsLong();
				return "";
			}
			if (settings.Is("Url"))
			{
				if (settings.IsValueRequest())
				{
					return url.y();
				}
				url.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("EnforceBucketNameRestrictions"))
			{
				if (settings.IsValueRequest())
				{
					return enforceBucketNameRestrictions ? "True" : "False";
				}
				enforceBucketNameRestrictions = settings.AsBool();
				return "";
			}
			if (settings.Is("EventObjectSize"))
			{
				return this.LastModified.y();
			}
			if (settings.Is("ObjectSize"))
			{
				if (settings.IsValueRequest())
				{
					return ((ServerProfile)this.GetObjects().GetAt(settings.AsIndex())).GetCounterText();
				}
				return base.ApplyConfigProperty(settings);
			}
			if (settings.Is("ResponseContentType"))
			{
				if (settings.IsValueRequest())
				{
					return responseContentType.y();
				}
				responseContentType.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseContentLanguage"))
			{
				if (settings.IsValueRequest())
				{
					return responseContentLanguage.y();
				}
				responseContentLanguage.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseExpires"))
			{
				if (settings.IsValueRequest())
				{
					return responseExpires.y();
				}
				responseExpires.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseCacheControl"))
			{
				if (settings.IsValueRequest())
				{
					return this.Delimiter.y();
				}
				this.Delimiter.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseContentDisposition"))
			{
				if (settings.IsValueRequest())
				{
					return responseContentDisposition.y();
				}
				responseContentDisposition.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseContentEncoding"))
			{
				if (settings.IsValueRequest())
				{
					return this.Bucket.y();
				}
				this.Bucket.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("UseServerSideEncryption"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetHttpMethod(), 552, 549);
				}
				SetUseServerSideEncryption(settings.AsBool());
				return "";
			}
			if (settings.Is("StorageClass"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ErrorCount, 361, 356);
				}
				ErrorCount = settings.AsInt();
				return "";
			}
			if (settings.Is("PartNumberMarker"))
			{
				if (settings.IsValueRequest())
				{
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", this.ContentMd5.y(), 336, 375);
				}
				this.ContentMd5.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("MaxParts"))
			{
				if (settings.IsValueRequest())
				{
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", this.Owner.y(), 965, 994);
				}
				this.Owner.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("CopyPartRange"))
			{
				if (settings.IsValueRequest())
				{
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", copyPartRange.y(), 572, 539);
				}
				copyPartRange.L(settings.AsRawText());
				return "";
			}
			if (settings.Is("IncludeObjectMD5"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsEmpty, 105, 100);
				}
				state.IsEmpty = settings.AsBool();
				return "";
			}
			if (settings.Is("IncludePartMD5"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsRounded, 49, 60);
				}
				state.IsRounded = settings.AsBool();
				return "";
			}
			if (settings.Is("IncludeContentMD5"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsNegative, 994, 1007);
				}
				state.IsNegative = settings.AsBool();
				return "";
			}
			if (settings.Is("StorePrefixList"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetStorePrefixList(), 846, 835);
				}
				this.SetStorePrefixList(settings.AsBool());
				return "";
			}
			if (settings.Is("PrefixCount"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.Holder.S(), 141, 128);
				}
				return "";
			}
			if (settings.Is("Prefix"))
			{
				int index = settings.AsIndex();
				if (settings.IsValueRequest())
				{
					if (index < 0 || index >= state.Holder.S())
					{
						return "";
					}
					return state.Holder.G(index);
				}
				return "";
			}
			if (settings.Is("PrefixOtherData"))
			{
				int index = settings.AsIndex();
				if (settings.IsValueRequest())
				{
					if (index < 0 || index >= prefixOtherData.S())
					{
						return "";
					}
					return prefixOtherData.G(index);
				}
				return "";
			}
			if (settings.Is("GSAuthorization"))
			{
				if (settings.IsValueRequest())
				{
					return this.GetGsAuthorization();
				}
				SetGsAuthorization(settings.AsString());
				return "";
			}
			if (settings.Is("GSProjectId"))
			{
				if (settings.IsValueRequest())
				{
					return GetGsProjectId();
				}
				this.SetGsProjectId(settings.AsString());
				return "";
			}
			if (settings.Is("TempPath"))
			{
				if (settings.IsValueRequest())
				{
					return tempPath.y();
				}
				tempPath.L(settings.AsString());
				return "";
			}
			if (settings.Is("DownloadTempFile"))
			{
				if (settings.IsValueRequest())
				{
					return downloadTempFile.y();
				}
				downloadTempFile.L(settings.AsString());
			}
			return base.ApplyConfigProperty(settings);
		}

		private string GetResponseXml()
		{
			byte[] response = GetReceivedBytes();
			if (timeoutWaiter.GetValue() != null && EncodeStream.GetStringLength<string>(timeoutWaiter.GetValue(), 91, 108) != 0)
			{
				//Skip a UTF-8 byte order mark
				if (ByteBuffer5.StartsWith(response, Utf8Bom))
				{
					return timeoutWaiter.SliceBytes(response, Utf8Bom.Length, response.Length - Utf8Bom.Length);
				}
				return timeoutWaiter.DecodeBytes(response);
			}
			return EncodingHelper.DecodePlatformText(response);
		}

		public void LoadTempFileInto(TextBuffer2 target)
		{
			FileWrapper file = FileWrapper.CreateForPath(tempPath.y());
			string path = file.GetPathOrFallback();
			file.TryRemove();
			target.L(path);
		}

		private void FireObjectList(string key, string lastModified, long size, string etag, string ownerId, string ownerName, string uploadId, string other)
		{
			if (listener != null)
			{
				listener.WriteEntry(key, lastModified, size, etag, ownerId, ownerName, uploadId, other);
			}
		}

		private void FirePrefix(string prefix, string other)
		{
			if (listener != null)
			{
				listener.SetSuffixText(prefix, other);
			}
		}

		private void FireBucketList(string name, string creationDate, string ownerId, string ownerName, string other)
		{
			if (listener != null)
			{
				listener.WriteQuintet(name, creationDate, ownerId, ownerName, "");
			}
		}

		private void FirePart(int partNumber, string key, string lastModified, int size, string etag, string ownerId, string ownerName)
		{
			if (listener != null)
			{
				listener.WriteExtendedEntry(partNumber, key, lastModified, size, etag, ownerId, ownerName);
			}
		}

		public override void OnError(int code, string message)
		{
			base.OnError(code, message);
			if (listener != null)
			{
				listener.SetMarkerText(code, message);
			}
		}

		public override void OnClosed(int code, string message)
		{
			base.OnClosed(code, message);
			if (listener != null)
			{
				listener.SetEntryText(code, message);
			}
		}

		public override void OnHeader(string name, string value)
		{
			base.OnHeader(name, value);
			if (listener != null)
			{
				listener.SetPairText(name, value);
			}
		}

		public override void OnFinished(int status)
		{
			base.OnFinished(status);
			if (listener != null)
			{
				listener.BeginEntry(status);
			}
		}

		public override void OnTransferStart(int count)
		{
			base.OnTransferStart(count);
			if (listener != null)
			{
				listener.EndEntry(count);
			}
		}

		public override void OnTransfer(int direction, long position, int length, byte[] data)
		{
			base.OnTransfer(direction, position, length, data);
			if (listener != null)
			{
				listener.WriteBlock(direction, position, length, data);
			}
		}

		public override void OnStatus(string source, int level, string message)
		{
			base.OnStatus(source, level, message);
			if (listener != null)
			{
				listener.WriteIndexedEntry(source, level, message);
			}
		}

		public override void OnMessage(string message)
		{
			base.OnMessage(message);
			if (listener != null)
			{
				listener.WriteHint(message);
			}
		}

		public override void OnReceive(byte[] data, string source, string target, string label, bool[] flags)
		{
			base.OnReceive(data, source, target, label, flags);
			if (listener != null)
			{
				listener.WriteFlaggedBlock(data, source, target, label, flags);
			}
		}

		protected internal static byte[] Utf8Bom = new byte[] {
		239,
		187,
		191};
	}
}
