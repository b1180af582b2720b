/*
 * Drives S3 requests on top of SignedQueryRequest. Setters park settings in fields and in the
 * shared state object. Each public action records its code in state.Position, requires a bucket,
 * clears earlier content and builds a resource path. It then collects x-amz headers and, under
 * non-version-4 signing, an Authorization line into state.Result, and sends through ExecuteVerb;
 * under version 4 signing, ExecuteVerb passes the URL, method, headers and payload hash to the
 * base class. Send failures that carry S3 error XML are rethrown with code 601. List actions parse
 * the response XML into lists and report each entry to an IValueWriter owner, and optional
 * client-side encryption wraps uploads and downloads.
 */
using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Results of each action stay in fields and in state until the next action or ResetState
	/// overwrites them, so getters and ApplyConfigProperty read whatever the last action left
	/// behind.
	/// </summary>
	internal sealed class S3Connection : SignedQueryRequest
	{
		// The accepted server certificate, as the wrapper calls it.
		public CertificateRecord GetAcceptedCertificate() { return GetTrustedServerCertificate(); }
		public void SetAcceptedCertificate(CertificateRecord certificate) { SetTrustedServerCertificate(certificate); }

		//300 and below are connection errors, 600 and above are other errors
		private const int ErrInvalidBucketName = 603;
		/// <summary>
		/// Codes thrown by this class: 603 also marks a missing bucket in the bucket-bound actions,
		/// 601 wraps parsed S3 error text, 602 a failed HMAC, 2801 encryption and hashing errors,
		/// and 101 an unknown cipher mode.
		/// </summary>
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
		/// <summary>
		/// Action codes stored in state.Position by each public action. BuildHeaders reads them to
		/// leave the ACL header out of part uploads and part copies and to add a storage class or
		/// copy range. ApplyHttpMethod maps them to the HTTP method under version 4 signing, and
		/// ApplyPayloadHash uses 4 and 18 to keep a hash computed earlier.
		/// </summary>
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

		/// <summary>
		/// Default endpoints. SetUseHttps and ResetState choose between them, ApplyRegionEndpoint
		/// may replace the host under version 4 signing, and DetectRegion reads whichever one is
		/// current.
		/// </summary>
		private const string HttpUrl = "http://s3.amazonaws.com";
		private const string HttpsUrl = "https://s3.amazonaws.com";

		/// <summary>
		/// Canned ACL values sent as x-amz-acl. BuildHeaders maps the StatusCode set by
		/// SetCannedAcl as follows: 0 gives private, 1 public-read, 2 public-read-write, 3
		/// authenticated-read, and any other value gives private.
		/// </summary>
		private const string AclAuthenticatedRead = "authenticated-read";
		private const string AclPrivate = "private";
		private const string AclPublicRead = "public-read";
		private const string AclPublicReadWrite = "public-read-write";

		/// <summary>
		/// Filled with ServerProfile entries by ListObjects and ListMultipartUploads; both clear it
		/// only when they start without a marker, so the pages of one listing accumulate here.
		/// </summary>
		private ElementList objects;
		/// <summary>
		/// ReceiveOptions entries from ListParts; CompleteMultipartUpload refuses to run while this
		/// list is empty and builds its request body from it.
		/// </summary>
		private ElementList parts;
		/// <summary>
		/// Parallel lists: index i of the names belongs to index i of the values. BuildHeaders
		/// rebuilds both for every request, and SortAmzHeaders swaps both together so the pairing
		/// holds.
		/// </summary>
		private StringList amzHeaderNames;
		private StringList amzHeaderValues;
		/// <summary>
		/// Values matching the metadata names kept in state.Buffer, index for index, as queued by
		/// SetMetadata.
		/// </summary>
		private StringList metadataValues;
		/// <summary>
		/// Last LocationConstraint text returned by FetchBucketLocation.
		/// </summary>
		private TextBuffer2 locationResult;
		/// <summary>
		/// A non-empty key, password or IV (the IV lives in state.StartDay) switches PutObject and
		/// GetObject to their encrypted paths.
		/// </summary>
		private TextBuffer2 encryptionKey;
		private TextBuffer2 encryptionPassword;
		/// <summary>
		/// Region used for the CreateBucket LocationConstraint body and, through
		/// ApplyRegionEndpoint, for the endpoint host.
		/// </summary>
		private TextBuffer2 bucketLocation;
		/// <summary>
		/// IsConnected2 and GetUrl both read this holder's value, which the code uses as the local
		/// file path for uploads and downloads.
		/// </summary>
		private HeaderCollection localFile;
		/// <summary>
		/// Raw custom header lines stored by ParseResponseText and split by ExtractAmzHeaders at
		/// each BuildHeaders call.
		/// </summary>
		private TextBuffer2 queryHeaders;
		/// <summary>
		/// Custom header lines that are not x-amz headers, rebuilt by ExtractAmzHeaders and
		/// appended by SignV2 after the authorization text.
		/// </summary>
		private TextBuffer2 otherHeaders;
		/// <summary>
		/// Sent as x-amz-security-token when non-empty; set through the UserToken setting.
		/// </summary>
		private TextBuffer2 userToken;
		/// <summary>
		/// Endpoint base URL. Endpoint-plus-path requests append the resource to it, and
		/// AppendHostUrl splits it into scheme and host.
		/// </summary>
		private TextBuffer2 url;
		/// <summary>
		/// The response-* override values; cache-control and content-encoding are kept in the base
		/// Delimiter and Bucket fields instead.
		/// </summary>
		private TextBuffer2 responseContentType;
		private TextBuffer2 responseContentLanguage;
		private TextBuffer2 responseExpires;
		private TextBuffer2 responseContentDisposition;
		/// <summary>
		/// Byte range for CopyPart, sent as x-amz-copy-source-range.
		/// </summary>
		private TextBuffer2 copyPartRange;
		/// <summary>
		/// Other-data values kept parallel to the prefixes in state.Holder; ListObjects adds an
		/// empty entry for each stored prefix.
		/// </summary>
		private StringList prefixOtherData;
		/// <summary>
		/// Location handed to FileWrapper.CreateForPath by LoadTempFileInto when temporary file
		/// names are needed.
		/// </summary>
		private TextBuffer2 tempPath;
		/// <summary>
		/// Temporary file for encrypted downloads to a local file; GetObject creates one when
		/// needed, decrypts it afterwards and then forgets it.
		/// </summary>
		private TextBuffer2 downloadTempFile;

		/// <summary>
		/// Cipher settings. RunCipher passes them to its cipher as they are, while CreateDecryptor
		/// maps cipherMode and paddingMode to System.Security.Cryptography values first.
		/// </summary>
		protected internal int cipherMode;
		protected internal int paddingMode;
		protected internal int keyDerivationMethod;
		/// <summary>
		/// When true, IndexOfEndpoint validates bucket names. When false, BuildAuthorization
		/// rewrites the signed path under virtual-host URLs, and ProcessRequest sends the URL that
		/// ParseCustomUrl rebuilt.
		/// </summary>
		private bool enforceBucketNameRestrictions;
		/// <summary>
		/// Upload source. PutObject and UploadPart prefer it over the local file, and SetLocalPath
		/// and SetContentStream keep the two from being used together.
		/// </summary>
		private StreamWrapper contentStream;

		/// <summary>
		/// Makes SignV2 report its string to sign through OnStatus.
		/// </summary>
		protected internal bool debugTrace;

		/// <summary>
		/// The owner when it implements IValueWriter, otherwise null; every Fire method and event
		/// override checks it before forwarding.
		/// </summary>
		private IValueWriter listener;
		/// <summary>
		/// Scratch buffer reused by DecodeUri on every call.
		/// </summary>
		internal TextBuffer2 uriEncoder;
		/// <summary>
		/// State members are used as follows, whatever their names: StartDate bucket, EndYear
		/// prefix, StartYear delimiter, Method list marker, EndMonth body or received content,
		/// StartMonth max keys, StartDay encryption IV, EndDay If-Match value, EndDate
		/// Content-Disposition, Tally SetAccessKeyId value, Flags product token, Result header
		/// block, Header bucket list, Buffer metadata names, Holder stored prefixes, Position
		/// action code, Length encryption algorithm, IsStart virtual-host URLs, IsEnd HTTPS, IsLeap
		/// overwrite, IsSet server-side encryption, IsValid truncated, IsComplete store prefixes,
		/// Offset download start, Ticks signing time.
		/// </summary>
		private Days360Function.Days360State state = new Days360Function.Days360State();

		/// <summary>
		/// Every buffer and list is allocated before ResetState runs, because ResetState calls
		/// Reset, setters and list clearing on them. The owner becomes the event listener only when
		/// it implements IValueWriter.
		/// </summary>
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
			// Version 4 signing is the default. ResetState leaves SigningVersion alone, so IsSigV4
			// stays true unless SigningVersion is changed.
			SigningVersion.Set("4");
			try
			{
				// A ConnectionException here is swallowed so construction completes. For the empty
				// bucket that ResetState passes, IndexOfEndpoint returns before any validation.
				ResetState();
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// The prefix lives in state.EndYear and is read back through ResetRequest; ListObjects and
		/// ListMultipartUploads send it as the prefix parameter.
		/// </summary>
		public int SetPrefix(string value)
		{
			return state.EndYear.Set(value);
		}

		/// <summary>
		/// The delimiter lives in state.StartYear and is sent as the delimiter parameter by both
		/// list actions.
		/// </summary>
		public int SetDelimiter(string value)
		{
			return state.StartYear.Set(value);
		}

		/// <summary>
		/// The marker lives in state.Method. The list actions replace it after every page, and an
		/// empty marker makes them clear their result list before adding entries.
		/// </summary>
		public int SetMarker(string value)
		{
			return state.Method.Set(value);
		}

		/// <summary>
		/// The byte slice is decoded as platform text and kept in state.EndMonth. PutObject,
		/// UploadPart and AddSignatureParameters turn it back into bytes.
		/// </summary>
		public int SetBody(byte[] data, int offset, int count)
		{
			return state.EndMonth.Set(EncodingHelper.DecodePlatformText(EncodingHelper.SliceBytes(data, offset, count)));
		}

		public int SetBody(byte[] data)
		{
			return state.EndMonth.Set(EncodingHelper.DecodePlatformText(data));
		}

		/// <summary>
		/// Storing a path drops any content stream once localFile.F() is positive, so uploads then
		/// read the local file.
		/// </summary>
		public void SetLocalPath(string value)
		{
			localFile.H(value);
			if (localFile.F() > 0)
			{
				contentStream = null;
			}
		}

		/// <summary>
		/// Stores raw custom header lines, separated by SessionBase.NewLine, in queryHeaders.
		/// ExtractAmzHeaders splits them on the next BuildHeaders call, and ClearMetadata discards
		/// them.
		/// </summary>
		public void ParseResponseText(string value)
		{
			queryHeaders.Set(value);
		}

		/// <summary>
		/// The value goes into Marker, which GetRequestPath returns. SignV2 adds it to the string
		/// to sign under a condition, and PutObject and ProcessRequest pass Marker's text to the
		/// base before building headers.
		/// </summary>
		public void SetSecretKey(string value)
		{
			Marker.Set(value);
		}

		/// <summary>
		/// The value lands in state.Tally, which GetContentType reads and GetObject hands to
		/// SetCulture; signing reads base.GetAccessKeyId, not this value.
		/// </summary>
		public void SetAccessKeyId(string value)
		{
			state.Tally.Set(value);
		}

		/// <summary>
		/// Stores the value in state.EndDate; SignV2 and ApplyRequestHeaders send it as a
		/// Content-Disposition header, and GetApiVersion reads it back.
		/// </summary>
		public int GetResponseHeader(string value)
		{
			return state.EndDate.Set(value);
		}

		public int IndexOfEndpoint(string bucket)
		{
			if (bucket == null || ((SessionBase)this).AddSignedElementId(bucket) == 0)
			{
				return state.StartDate.Set("");
			}
			if (!enforceBucketNameRestrictions)
			{
				return state.StartDate.Set(bucket);
			}
			TextBuffer2 name = new TextBuffer2();
			name.Set(bucket);
			//Not valid to have a dash adjacent to a dot.
			if (name.IndexOf(".-") >= 0 || name.IndexOf("-.") >= 0)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names cannot contain dashes next to periods.");
			}
			//Not valid to have a dash at the end.
			if (name.dy("-"))
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not end with a dash.");
			}
			//Must be between 3 and 63 characters long.
			if (name.GetLength() > 63 || name.GetLength() < 3)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should be between 3 and 63 characters long.");
			}
			//An underscore only raises a warning.
			if (name.dj('_') >= 0)
			{
				// RaiseWarning only notifies the listener, so a name with an underscore is still
				// stored if it passes the later checks.
				RaiseWarning(ErrInvalidBucketName, "Bucket names should not contain underscores.");
			}
			//Not valid to have two adjacent dots.
			if (name.IndexOf("..") >= 0)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not contain two adjacent periods.");
			}
			//Not valid to have spaces.
			if (name.dj(' ') >= 0)
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names should not contain spaces.");
			}
			char current = 'a';
			for (int index = 0; index < name.GetLength(); index++)
			{
				current = name.CharAt(index);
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
				// Together with the check above, this leaves only characters from '-' through '9'
				// and from '_' through 'z'; '`' is refused next, and upper case was already caught
				// with its own message.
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
			current = name.CharAt(0);
			if (current == '_' || current == '-' || current == '.')
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names must start with a letter or number.");
			}
			//Bucket names can't be formatted as an IP address.
			if (IsIpAddress(name.GetText()))
			{
				throw new ConnectionException(ErrInvalidBucketName, "Bucket names must not be formatted as an IP address (eg: 192.168.5.4).");
			}
			return state.StartDate.Set(bucket);
		}

		/// <summary>
		/// AddSignedElementId bounds the character loop, so it serves as the text length. Empty
		/// text is not numeric; otherwise every character must be an ASCII digit, so "042" counts
		/// and "4a" does not.
		/// </summary>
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

		/// <summary>
		/// The number in state.Length picks the key and IV sizes in GetKeyAndIv, the decryptor
		/// class in CreateDecryptor, and the algorithm given to RunCipher's cipher. CreateDecryptor
		/// throws 2801 for values outside 0 to 9.
		/// </summary>
		public int SetEncryptionAlgorithm(int value)
		{
			state.Length = value;
			return 0;
		}

		/// <summary>
		/// A non-empty password, IV or key makes UploadPart refuse with ErrNotSupported. RunCipher
		/// uses the password when one is set, and otherwise the key and IV.
		/// </summary>
		public int SetEncryptionPassword(string value)
		{
			return encryptionPassword.Set(value);
		}

		/// <summary>
		/// The IV is kept in state.StartDay and passes through DecodeKey before use.
		/// </summary>
		public int SetEncryptionIv(string value)
		{
			return state.StartDay.Set(value);
		}

		public int SetEncryptionKey(string value)
		{
			return encryptionKey.Set(value);
		}

		/// <summary>
		/// StatusCode doubles as the canned ACL; the ACL constants list the mapping.
		/// </summary>
		public int SetCannedAcl(int value)
		{
			StatusCode = value;
			return 0;
		}

		/// <summary>
		/// When set, BuildHeaders adds x-amz-server-side-encryption with AES256 to PUT and POST
		/// requests; GetHttpMethod reads the flag back.
		/// </summary>
		public int SetUseServerSideEncryption(bool value)
		{
			state.IsSet = value;
			return 0;
		}

		/// <summary>
		/// Sets state.IsStart. When true, the actions put the bucket into the host name through
		/// AppendVirtualHost instead of appending the resource to url. BuildAuthorization also
		/// rewrites the signed path through EncodeBucketInPath unless bucket-name enforcement is
		/// on.
		/// </summary>
		public int SetUsePathStyle(bool value)
		{
			state.IsStart = value;
			return 0;
		}

		/// <summary>
		/// Overwrite is state.IsLeap. GetObject refuses an existing local file when it is false and
		/// no offset is set, and RunCipher hands it to the cipher when decrypting into the local
		/// file.
		/// </summary>
		public int SetOverwrite(bool value)
		{
			state.IsLeap = value;
			return 0;
		}

		/// <summary>
		/// Resets url to one of the default hosts, discarding any regional endpoint that
		/// SetBucketLocation chose. ApplyRegionEndpoint reads this flag for its scheme, so HTTPS
		/// has to be set before the bucket location.
		/// </summary>
		public int SetUseHttps(bool value)
		{
			state.IsEnd = value;
			if (state.IsEnd)
			{
				url.Set(HttpsUrl);
			}
			else
			{
				url.Set(HttpUrl);
			}
			return 0;
		}

		/// <summary>
		/// Only with this flag does ListObjects reset and fill state.Holder and prefixOtherData,
		/// which the PrefixCount, Prefix and PrefixOtherData settings read.
		/// </summary>
		public int SetStorePrefixList(bool value)
		{
			state.IsComplete = value;
			return 0;
		}

		/// <summary>
		/// Returns the state.EndMonth text encoded back to bytes: the body set through SetBody, or
		/// the content a download left there.
		/// </summary>
		public byte[] AddSignatureParameters()
		{
			return EncodingHelper.EncodePlatformText(state.EndMonth.GetText());
		}

		/// <summary>
		/// IsConnected2 and GetUrl return the same value from localFile. IsConnected2 yields null
		/// when the value is not a string, while GetUrl's cast throws in that case.
		/// </summary>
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

		/// <summary>
		/// Returns the custom header text in queryHeaders; SignV2 and GetPresignedUrl read the
		/// signing secret through base.GetSecretKey.
		/// </summary>
		public string GetSecretKey()
		{
			return queryHeaders.GetText();
		}

		public string ResetRequest()
		{
			return state.EndYear.GetText();
		}

		public string GetDelimiter()
		{
			return state.StartYear.GetText();
		}

		public string GetMarker()
		{
			return state.Method.GetText();
		}

		/// <summary>
		/// Returns Marker, the value stored by SetSecretKey.
		/// </summary>
		public string GetRequestPath()
		{
			return Marker.GetText();
		}

		public string GetContentType()
		{
			return state.Tally.GetText();
		}

		/// <summary>
		/// Returns the Content-Disposition value in state.EndDate; the version header built by
		/// ApplyRequestHeaders uses base.GetApiVersion instead.
		/// </summary>
		public string GetApiVersion()
		{
			return state.EndDate.GetText();
		}

		/// <summary>
		/// Returns the bucket in state.StartDate; GetPresignedUrl reads the request path through
		/// base.GetPath instead.
		/// </summary>
		public string GetPath()
		{
			return state.StartDate.GetText();
		}

		/// <summary>
		/// Returns the encryption password, which RunCipher hands to the cipher; signing reads
		/// base.GetAccessKeyId.
		/// </summary>
		public string GetAccessKeyId()
		{
			return encryptionPassword.GetText();
		}

		public int GetEncryptionAlgorithm()
		{
			return state.Length;
		}

		public int GetCannedAcl()
		{
			return StatusCode;
		}

		/// <summary>
		/// Returns the server-side encryption flag kept in state.IsSet.
		/// </summary>
		public bool GetHttpMethod()
		{
			return state.IsSet;
		}

		public bool GetUseHttps()
		{
			return state.IsEnd;
		}

		/// <summary>
		/// True after a list action whose response reported IsTruncated as true; the marker then
		/// holds the value for the next page.
		/// </summary>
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

		/// <summary>
		/// Kept in the base Location field. When non-empty, BuildHeaders writes it verbatim as the
		/// Authorization header instead of computing a SignV2 signature.
		/// </summary>
		public string GetGsAuthorization()
		{
			return this.Location.GetText();
		}

		public void SetGsAuthorization(string value)
		{
			this.Location.Set(value);
		}

		/// <summary>
		/// Kept in the base ByteRange field. When non-empty, BuildHeaders sends it as
		/// x-goog-project-id.
		/// </summary>
		public string GetGsProjectId()
		{
			return this.ByteRange.GetText();
		}

		public void SetGsProjectId(string value)
		{
			this.ByteRange.Set(value);
		}

		/// <summary>
		/// When the offset is above zero, GetObject sends a Range header starting there and resumes
		/// into the existing target where that is allowed.
		/// </summary>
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
			return bucketLocation.GetText();
		}

		/// <summary>
		/// Storing a location also repoints url at that region's host under version 4 signing, so
		/// this must follow SetUseHttps, which resets url.
		/// </summary>
		public void SetBucketLocation(string value)
		{
			bucketLocation.Set(value);
			ApplyRegionEndpoint(bucketLocation);
		}

		/// <summary>
		/// The field itself is returned, so a later list action that clears or fills it changes
		/// what the caller holds.
		/// </summary>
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

		/// <summary>
		/// Exchange sort by header name using RequestSigner.CompareStrings2, swapping names and
		/// values together so each index stays a pair. Each comparison rereads both entries because
		/// an earlier swap may have changed them. For example, names [x-amz-meta-b, x-amz-acl]
		/// become [x-amz-acl, x-amz-meta-b] after one swap, with their values following.
		/// </summary>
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

		/// <summary>
		/// BuildHeaders calls this after the built-in x-amz headers are queued, so custom x-amz
		/// headers come after them in the lists.
		/// </summary>
		private int ExtractAmzHeaders()
		{
			/*
			Split the custom headers into the AMZ headers (names and values kept in
			parallel lists) and all other headers.
			*/
			otherHeaders.Reset();
			if (queryHeaders.GetLength() == 0)
			{
				return 0;
			}
			QueryTokenizer tokenizer = new QueryTokenizer();
			TextBuffer2 line = new TextBuffer2();
			bool inAmzHeader = false;
			tokenizer.lK(queryHeaders.GetText(), SessionBase.NewLine);
			tokenizer.H(true);
			while (tokenizer.v())
			{
				line.Set(tokenizer.D());
				int colon = line.dj(':');
				// A line without a colon continues the previous header. It joins the last x-amz
				// value when that header was x-amz; otherwise it is copied to otherHeaders as its
				// own line.
				if (colon == -1)
				{
					if (inAmzHeader)
					{
						//append another value to the existing AMZ header value; separate with space
						line.b();
						amzHeaderValues.E(" ");
						amzHeaderValues.E(line.GetText());
					}
					else
					{
						otherHeaders.Append(line.GetText());
						otherHeaders.Append(SessionBase.NewLine);
					}
				}
				else if (line.dE("x-amz-"))
				{
					// The text before the colon is queued as a name and the rest of the line,
					// after the colon, becomes its value, so both lists grow by one.
					amzHeaderNames.o(line.GetText(), colon);
					line.bg(colon + 1);
					line.b();
					amzHeaderValues.q(line.GetText());
					inAmzHeader = true;
				}
				else
				{
					otherHeaders.Append(line.GetText());
					otherHeaders.Append(SessionBase.NewLine);
					// Any other header clears the continuation flag, so colon-free lines that
					// follow go to otherHeaders.
					inAmzHeader = false;
				}
			}
			return otherHeaders.b();
		}

		/// <summary>
		/// Builds the string to sign for non-version-4 signing from newline-separated parts: verb,
		/// Content-MD5, the GetRequestPath value when a condition on this.Uo() holds, the expiry,
		/// the canonical x-amz headers (only when there is no expiry), and the resource. A
		/// header-signed PUT thus signs "PUT", an empty MD5 line, the third line, an empty expiry,
		/// the sorted x-amz-acl and x-amz-date lines, and "/bucket/key". An HMAC-SHA1 keyed with
		/// base.GetSecretKey produces the signature.
		/// </summary>
		private int SignV2(TextBuffer2 headers, string verb, string contentMd5, string expires, string resource)
		{
			TextBuffer2 canonicalHeaders = new TextBuffer2();
			SortAmzHeaders();
			TextBuffer2 previousName = new TextBuffer2();
			TextBuffer2 currentName = new TextBuffer2();
			for (int index = 0; index < amzHeaderNames.S(); index++)
			{
				currentName.Set(amzHeaderNames.G(index));
				// Names are sorted by this point, so equal names sit next to each other. A
				// repeated name adds its value to the previous entry after a comma, as happens
				// when both security-token headers are set.
				if (currentName.dn(previousName.GetText()) && previousName.GetLength() > 0)
				{
					//A repeated header name: its values are delimited by commas
					canonicalHeaders.Append(",");
					canonicalHeaders.Append(amzHeaderValues.G(index));
				}
				else
				{
					//write a new line if it's not the first AMZ header
					if (index != 0)
					{
						canonicalHeaders.Append("\n");
					}
					TextBuffer2 entry = new TextBuffer2();
					entry.Set(amzHeaderNames.G(index));
					entry.z();
					entry.Append(':');
					entry.Append(amzHeaderValues.G(index));
					canonicalHeaders.Append(entry.GetText());
				}
				previousName.Set(currentName.GetText());
			}
			TextBuffer2 stringToSign = new TextBuffer2();
			stringToSign.Append(verb);
			stringToSign.Append("\n");
			stringToSign.Append(contentMd5);
			stringToSign.Append("\n");
			if (((SessionBase)this).AddSignedElementId(this.Uo()) > 0)
			{
				stringToSign.Append(GetRequestPath());
			}
			stringToSign.Append("\n");
			stringToSign.Append(expires);
			stringToSign.Append("\n");
			//When passing the signature as query parameter, the AMZ headers are omitted.
			if (((SessionBase)this).AddSignedElementId(expires) == 0)
			{
				stringToSign.Append(canonicalHeaders.GetText());
				stringToSign.Append("\n");
			}
			stringToSign.Append(resource);
			if (debugTrace)
			{
				TextBuffer2 message = new TextBuffer2();
				message.Set("Data to sign: ");
				message.Append(stringToSign.GetText());
				OnStatus("", -1, message.GetText());
			}
			TextBuffer2 signature = new TextBuffer2();
			byte[] key = EncodingHelper.EncodePlatformText(base.GetSecretKey());
			byte[] data = EncodingHelper.EncodePlatformText(stringToSign.GetText());
			try
			{
				// Any failure while computing the HMAC is reported as code 602.
				signature.Set(EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(HmacBase2.ComputeHmac(SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 81, 'y'), HmacBase2.NormalizeHmacKey(SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 938, '\u0382'), key), data))));
			}
			catch (Exception)
			{
				throw new ConnectionException(602, "Cryptographic packages not available, unable to compute HMAC");
			}
			// With an expiry, BuildHeaders passes headers in empty, so AWSAccessKeyId, Expires and
			// Signature become its whole text; GetPresignedUrl puts this text after a '?'.
			if (((SessionBase)this).AddSignedElementId(expires) > 0)
			{
				//Add the access key, expiry and signature to the URL rather than the header
				headers.Append("AWSAccessKeyId=");
				headers.Append(base.GetAccessKeyId());
				headers.Append("&Expires=");
				headers.Append(expires);
				headers.Append("&Signature=");
				TextBuffer2 encoded = new TextBuffer2();
				encoded.bs(signature.GetText());
				headers.b(encoded.GetText(), encoded.GetLength());
			}
			else
			{
				headers.Append("Authorization: AWS ");
				headers.Append(base.GetAccessKeyId());
				headers.Append(':');
				headers.Append(signature.GetText());
			}
			// Non-x-amz custom headers and the Content-Disposition value follow the authorization
			// text, each block placed after a NewLine.
			if (otherHeaders.GetLength() > 0)
			{
				headers.Append(SessionBase.NewLine);
				headers.Append(otherHeaders.GetText());
			}
			if (state.EndDate.GetLength() > 0)
			{
				headers.Append(SessionBase.NewLine);
				headers.Append("Content-Disposition: ");
				headers.Append(state.EndDate.GetText());
			}
			return 0;
		}

		/// <summary>
		/// Writes each queued pair as "name:value" plus NewLine, in list order. BuildHeaders calls
		/// it before SignV2 sorts the lists, so the request keeps insertion order while the
		/// signature uses sorted order.
		/// </summary>
		private int AppendAmzHeaders(TextBuffer2 headers)
		{
			for (int index = 0; index < amzHeaderNames.S(); index++)
			{
				headers.Append(amzHeaderNames.G(index));
				headers.Append(':');
				headers.Append(amzHeaderValues.G(index));
				headers.Append(SessionBase.NewLine);
			}
			return 0;
		}

		/// <summary>
		/// Seconds since the Unix epoch, with the milliseconds truncated by integer division.
		/// GetPresignedUrl adds the caller's lifetime to this to get the absolute Expires value.
		/// </summary>
		private long GetUnixTime()
		{
			TimeSpan elapsed = OpmlReader.GetTimestamp(182, 177) - new DateTime(1970, 1, 1);
			return (long)elapsed.TotalMilliseconds / 1000L;
		}

		/// <summary>
		/// Reads the received bytes as XML. When /Error/Code exists, the result is "Code:Message",
		/// plus "(Endpoint: …)" when an Endpoint element is present, for example
		/// "AccessDenied:Access Denied". An empty response, other XML or a parse failure leaves the
		/// result empty, and the actions then rethrow the original exception.
		/// </summary>
		private void GetErrorText(TextBuffer2 result)
		{
			/*
			The response error body is XML with the elements
			Code, Message, BucketName, RequestId, HostId
			*/
			TextBuffer2 response = new TextBuffer2();
			TextBuffer2 message = new TextBuffer2();
			response.P(GetReceivedBytes());
			if (response.GetLength() != 0)
			{
				try
				{
					XmlParser parser = new XmlParser(null, this);
					parser.SetBuildDom(true);
					parser.AppendXPath(response.GetText());
					if (parser.ExistsNode("/Error/Code"))
					{
						parser.ValidateXPath("/Error/Code");
						message.Set(parser.GetNodeTextCache());
						message.Append(':');
						parser.ValidateXPath("/Error/Message");
						message.Append(parser.GetNodeTextCache());
						if (parser.ExistsNode("/Error/Endpoint"))
						{
							parser.ValidateXPath("/Error/Endpoint");
							message.Append("(Endpoint: ");
							message.Append(parser.GetNodeTextCache());
							message.Append(")");
						}
					}
				}
				catch (Exception)
				{
				}
			}
			result.Set(message.GetText());
		}

		/// <summary>
		/// Warnings go only to the listener and never stop the action; without a listener they are
		/// dropped.
		/// </summary>
		private void RaiseWarning(int code, string text)
		{
			if (listener != null)
			{
				listener.SetTagText(code, text);
			}
		}

		/// <summary>
		/// Restores per-request defaults: flags off, zero offset and signing time, the HTTP
		/// endpoint, and empty prefix, marker, bucket and Content-Disposition. It also drops max
		/// keys, clears metadata, custom headers and result lists, sets a 64000 receive buffer,
		/// service name "s3" and a fixed API version. ErrorCount 1 means no storage-class header is
		/// sent. The encryption password, key and IV, the signing version, the virtual-host flag
		/// and the prefix-store flag keep their values.
		/// </summary>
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
			url.Set(HttpUrl);
			SetPrefix("");
			SetMarker("");
			SetSecretKey("");
			GetResponseHeader("");
			// Empty input returns before the name checks, so clearing the bucket here does not
			// reach validation.
			IndexOfEndpoint("");
			state.StartMonth.Reset();
			SetUseHttps(false);
			RunRequestAction(4);
			SetStartOffset(0L);
			SetReceiveBufferSize(64000);
			ClearMetadata();
			ListClearer.ClearList<ArrayList>(state.Header, 'ˣ', 'ʰ');
			ListClearer.ClearList<ArrayList>(objects, 'ę', 'Ŋ');
			ListClearer.ClearList<ArrayList>(parts, 'ϖ', '΅');
			userToken.Reset();
			state.Flags.Reset();
			enforceBucketNameRestrictions = false;
			responseContentType.Reset();
			responseContentLanguage.Reset();
			responseExpires.Reset();
			this.Delimiter.Reset();
			responseContentDisposition.Reset();
			this.Bucket.Reset();
			this.ObjectKey.Reset();
			this.ContentMd5.Reset();
			this.Owner.Reset();
			this.Grantee.Reset();
			copyPartRange.Reset();
			this.Location.Reset();
			this.ByteRange.Reset();
			tempPath.Reset();
			state.Options.Reset();
			downloadTempFile.Reset();
			this.SetServiceName("s3");
			this.IndexOfApiVersion("2009-02-01");
			contentStream = null;
			return 0;
		}

		/// <summary>
		/// Header-signed form: expiry -1 and no copy source.
		/// </summary>
		private int BuildAuthorization(TextBuffer2 headers, string verb, string resource)
		{
			return BuildAuthorization(headers, verb, resource, -1L, "");
		}

		/// <summary>
		/// With virtual-host URLs and enforcement off, EncodeBucketInPath rewrites the resource
		/// before signing; the URL itself is still built from the stored bucket name. BuildHeaders
		/// receives an empty Content-MD5 on this route.
		/// </summary>
		private int BuildAuthorization(TextBuffer2 headers, string verb, string resource, long expires, string copySource)
		{
			TextBuffer2 path = new TextBuffer2();
			if (!enforceBucketNameRestrictions && state.IsStart)
			{
				path.Set(resource);
				this.EncodeBucketInPath(path);
				resource = path.GetText();
			}
			return BuildHeaders(headers, verb, resource, expires, "", copySource);
		}

		/// <summary>
		/// Rebuilds the x-amz lists for one request in a fixed order: x-amz-date (non-version-4
		/// only, from state.Ticks), x-goog-project-id, x-amz-acl, copy source, copy range, the two
		/// security tokens, metadata directive, metadata pairs, server-side encryption, storage
		/// class, then custom headers. The pairs are written into headers. Under non-version-4
		/// signing an Authorization line or query signature is added here; under version 4,
		/// ApplyRequestHeaders later reads the state.Result lines and the base signs them.
		/// </summary>
		private int BuildHeaders(TextBuffer2 headers, string verb, string resource, long expires, string contentMd5, string copySource)
		{
			TextBuffer2 buffer = new TextBuffer2();
			amzHeaderNames.w();
			amzHeaderValues.w();
			if (!IsSigV4())
			{
				amzHeaderNames.q("x-amz-date");
				RequestSigner.SetUnixTimestamp(buffer, state.Ticks);
				amzHeaderValues.q(buffer.GetText());
			}
			if (this.ByteRange.GetLength() > 0)
			{
				amzHeaderNames.q("x-goog-project-id");
				amzHeaderValues.q(GetGsProjectId());
			}
			// Every PUT except a part upload or part copy carries an ACL, including CopyObject,
			// CreateBucket and both ACL actions.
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
			if (copyPartRange.GetLength() > 0 && state.Position == ActionCopyPart)
			{
				amzHeaderNames.q("x-amz-copy-source-range");
				buffer.Reset();
				buffer.Append("bytes=");
				buffer.Append(copyPartRange.GetText());
				amzHeaderValues.q(buffer.GetText());
			}
			// Both tokens use the header name x-amz-security-token. Each value is the literal
			// "{UserToken}" or "{ProductToken}" marker followed by the token text, and SignV2
			// comma-joins them when both are set.
			if (userToken.GetLength() > 0)
			{
				TextBuffer2 token = new TextBuffer2();
				amzHeaderNames.q("x-amz-security-token");
				token.Set("{UserToken}");
				token.Append(userToken.GetText());
				amzHeaderValues.q(token.GetText());
			}
			if (state.Flags.GetLength() > 0)
			{
				TextBuffer2 token = new TextBuffer2();
				amzHeaderNames.q("x-amz-security-token");
				token.Set("{ProductToken}");
				token.Append(state.Flags.GetText());
				amzHeaderValues.q(token.GetText());
			}
			//If copying the object and replacing the metadata, add the directive header.
			if (state.Buffer.S() > 0 && ((SessionBase)this).AddSignedElementId(copySource) > 0)
			{
				amzHeaderNames.q("x-amz-metadata-directive");
				amzHeaderValues.q("REPLACE");
			}
			// Metadata names in state.Buffer and values in metadataValues are parallel lists, and
			// every request built adds them until ClearMetadata runs.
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
			// ErrorCount holds the StorageClass setting. Only the value 2 adds REDUCED_REDUNDANCY,
			// and only for PutObject and CopyObject.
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
				// An expiry other than -1 means query signing. headers is emptied, dropping the
				// x-amz lines just written, and SignV2 then writes only query parameters there,
				// with the expiry digits as its expires text. With -1 the expiry text stays empty
				// and SignV2 signs the canonical headers instead.
				if (expires != -1L)
				{
					headers.Reset();
					expiry.AppendLong(expires);
				}
				if (((SessionBase)this).AddSignedElementId(this.GetGsAuthorization()) == 0)
				{
					SignV2(headers, verb, contentMd5, expiry.GetText(), resource);
				}
				else
				{
					headers.Append("Authorization: ");
					headers.Append(this.GetGsAuthorization());
				}
			}
			return 0;
		}

		/// <summary>
		/// Looks for the bucket text, after bs, inside path. When found, path is cut at that
		/// position through bt and rebuilt from the z() form of the bucket plus the text that
		/// followed the bucket. A path without the bucket is left as it was.
		/// </summary>
		private int EncodeBucketInPath(TextBuffer2 path)
		{
			TextBuffer2 encodedBucket = new TextBuffer2();
			TextBuffer2 remainder = new TextBuffer2();
			TextBuffer2 lowerBucket = new TextBuffer2();
			encodedBucket.bs(state.StartDate.GetText());
			int length = encodedBucket.GetLength();
			lowerBucket.Set(encodedBucket.GetText());
			lowerBucket.z();
			remainder.Set(path.GetText());
			int position = remainder.IndexOf(encodedBucket.GetText());
			if (position >= 0)
			{
				path.bt(position);
				path.Append(lowerBucket.GetText());
				remainder.bg(position + length);
				path.Append(remainder.GetText());
			}
			return 0;
		}

		/// <summary>
		/// Under non-version-4 signing the header block in state.Result, including Content-MD5 and
		/// Authorization, reaches the request here with a trailing NewLine; an empty block writes
		/// nothing. Version 4 leaves the headers to the base class.
		/// </summary>
		protected internal override void WriteAuthHeaders(TextBuffer3 output)
		{
			if (IsSigV4())
			{
				base.WriteAuthHeaders(output);
			}
			else if (state.Result.GetLength() > 0)
			{
				output.AppendString(state.Result.GetText());
				output.AppendString(SessionBase.NewLine);
			}
		}

		/// <summary>
		/// Uploads as bucket/objectName. Without encryption the source is the content stream if
		/// set, else an existing local file (a missing one throws 604), else the state.EndMonth
		/// body. With encryption settings, RunCipher first encrypts the source into a temporary
		/// file, which is uploaded and deleted afterwards. Headers are built with an optional
		/// Content-MD5 line first, and send errors are mapped through GetErrorText.
		/// </summary>
		public int PutObject(string objectName)
		{
			state.Position = ActionUpload;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			// Earlier post data and file settings are cleared before the new source is attached.
			RewindContent(true);
			this.SetHttpVerb("PUT");
			Qd(Marker.GetText());
			bool deleteTempFile = false;
			TextBuffer2 tempFile = new TextBuffer2();
			if (encryptionPassword.GetLength() == 0 && encryptionKey.GetLength() == 0 && state.StartDay.GetLength() == 0)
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
					SetRequestPostData(state.EndMonth.ToArray());
					HashBodyPayload();
				}
				if (sendFile)
				{
					// With IncludeObjectMD5 the stream or file is read fully into memory and sent
					// as post data, because ComputeContentMd5 below hashes post data only.
					if (state.IsEmpty)
					{
						TextBuffer2 content = new TextBuffer2();
						ReadContentInto(content);
						SetRequestPostData(content.ToArray());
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
						// Version 4 needs the payload hash before signing. When the local path is
						// empty, HashFilePayload copies the stream into a temporary file and
						// writes its name into tempFile so the finally block can delete it.
						if (IsSigV4())
						{
							if (contentStream != null)
							{
								deleteTempFile = true;
							}
							tempFile.Set(this.GetUrl());
							HashFilePayload(tempFile);
						}
					}
				}
			}
			else
			{
				//With encryption the file is encrypted to a temporary file first
				deleteTempFile = true;
				// RunCipher reads the stream, the body bytes or the local file, in that order of
				// preference, and writes the ciphertext to the temporary path; the base is then
				// pointed at that file instead of a stream.
				LoadTempFileInto(tempFile);
				RunCipher(tempFile.GetText(), true, state.EndMonth.ToArray(), state.EndMonth.GetLength(), contentStream);
				base.SetDownloadStream(null);
				SetLocalFilePath(tempFile.GetText());
				if (IsSigV4())
				{
					HashFilePayload(tempFile);
				}
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			TextBuffer2 contentMd5 = new TextBuffer2();
			// The Content-MD5 line goes into state.Result before BuildHeaders appends to it, and
			// the same digest enters the SignV2 string to sign, so header and signature match.
			if (state.IsEmpty)
			{
				ComputeContentMd5(contentMd5);
				if (contentMd5.GetLength() > 0)
				{
					state.Result.Set("Content-MD5: ");
					state.Result.Append(contentMd5.GetText());
					state.Result.Append(SessionBase.NewLine);
				}
			}
			BuildHeaders(state.Result, "PUT", resource.GetText(), -1L, contentMd5.GetText(), "");
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					// This choice recurs in every action: virtual-host URLs carry the bucket in
					// the host and append only the key and query, while the other form appends the
					// whole resource to url.
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append('/');
						requestUrl.bs(objectName);
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("PUT", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					// A parsed S3 error replaces the exception with code 601 and that text;
					// without one, the original exception is rethrown. The other actions handle
					// errors the same way.
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			finally
			{
				// Runs even when the send fails, so the request stream is detached and any
				// temporary file removed in that case too.
				SetRequestStream(null);
				//Delete the encrypted temporary file
				if (deleteTempFile)
				{
					DeleteFile(tempFile.GetText());
				}
			}
			return 0;
		}

		/// <summary>
		/// Runs the file cipher in one direction. Encrypting writes to path from the stream, the
		/// in-memory bytes or the local file, in that order of preference. Decrypting reads path
		/// and writes to the local file when one is set, using the Overwrite setting. The key comes
		/// from the password when one is set, otherwise from the IV and key after DecodeKey;
		/// algorithm, padding, cipher mode and iteration count are passed without mapping.
		/// </summary>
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
			if (encryptionPassword.GetLength() > 0)
			{
				cipher.Password(GetAccessKeyId());
			}
			else
			{
				TextBuffer2 iv = new TextBuffer2();
				TextBuffer2 key = new TextBuffer2();
				DecodeKey(state.StartDay.ToArray(), iv);
				DecodeKey(encryptionKey.ToArray(), key);
				cipher.SetDerivedKey(iv.ToArray());
				cipher.SetExplicitKey(key.ToArray());
			}
			if (encrypt)
			{
				cipher.EncryptFile();
			}
			else
			{
				cipher.DecryptFile();
				// Without a local file, the value from cipher.GetIv() is passed to state.EndMonth,
				// the buffer later read as content.
				if (localFile.F() == 0)
				{
					state.EndMonth.P(cipher.GetIv());
				}
			}
			cipher.Overwrite(false);
		}

		/// <summary>
		/// Produces key and IV bytes for CreateDecryptor. Explicit values are used only when both
		/// key and IV are set; with just one of them, derivation from the password runs instead.
		/// Sizes follow the algorithm number: 0 and 9 give a 32-byte key and 16-byte IV, 8 gives 24
		/// and 8, and 6 gives 128 bytes with no IV. For numbers outside 0 to 9 both arrays are
		/// still null when FillDerivedKey runs, and any exception there becomes code 2801.
		/// </summary>
		private void GetKeyAndIv(TextBuffer2 keyBuffer, TextBuffer2 ivBuffer)
		{
			KeyDerivation derivation = new KeyDerivation();
			byte[] key = null;
			byte[] iv = null;
			if (encryptionKey.GetLength() > 0 && state.StartDay.GetLength() > 0)
			{
				DecodeKey(encryptionKey.ToArray(), keyBuffer);
				DecodeKey(state.StartDay.ToArray(), ivBuffer);
			}
			else
			{
				derivation.SetPassword(encryptionPassword.GetText());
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

		/// <summary>
		/// Maps the cipher-mode setting to System.Security.Cryptography.CipherMode: 0 gives CBC, 1
		/// ECB, 2 and 5 OFB, 3 CFB and 4 CTS, while anything else throws 101. The default setting 1
		/// therefore gives ECB in CreateDecryptor.
		/// </summary>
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

		/// <summary>
		/// Maps the padding setting to PaddingMode: 0 gives PKCS7, 1 Zeros, 2 None, 3 ANSIX923 and
		/// 4 ISO10126, while other settings yield -1.
		/// </summary>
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

		/// <summary>
		/// Builds the decrypting transform for streamed downloads from GetKeyAndIv and the mapped
		/// mode and padding, choosing the class by algorithm number. The class for 7 also receives
		/// 64, and numbers outside 0 to 9 throw 2801.
		/// </summary>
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
					decryptor = new AesDecryptor(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 1:
					decryptor = new WriterHelper(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 2:
					decryptor = new Cipher2Decryptor(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 3:
					decryptor = new Cipher3Decryptor(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 4:
					decryptor = new IdeaDecryptTransform(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 5:
					decryptor = new DecryptTransform(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 6:
					decryptor = new LongDecryptTransform(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 7:
					decryptor = new Cipher7Decryptor(key.ToArray(), iv.ToArray(), mode, padding, 64);
					break;
				case 8:
					decryptor = new Cipher8Decryptor(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				case 9:
					decryptor = new Cipher9Decryptor(key.ToArray(), iv.ToArray(), mode, padding);
					break;
				default:
					throw new ConnectionException(2801, "Error when get decryptor.");
			}
			return (DecryptionModeTransform)decryptor;
		}

		/// <summary>
		/// A non-null stream is paired with localFile.S(), mirroring SetLocalPath, which drops the
		/// stream when a path is stored.
		/// </summary>
		public void SetContentStream(StreamWrapper value)
		{
			contentStream = value;
			if (contentStream != null)
			{
				localFile.S();
			}
		}

		/// <summary>
		/// Hands the stream to the base through SetUploadStream, the same call GetObject uses for
		/// its decrypting wrapper, and leaves contentStream unchanged.
		/// </summary>
		public void SetContentStreamAndClose(StreamWrapper value)
		{
			SetUploadStream(value);
			if (value != null)
			{
				localFile.S();
			}
		}

		/// <summary>
		/// Downloads bucket/objectName to the local file, an output stream or state.EndMonth,
		/// optionally resuming from an offset and decrypting. Encrypted data is either decrypted on
		/// the fly into the output stream or downloaded into DownloadTempFile and decrypted into
		/// the local file at the end. Afterwards the ETag and Content-Range response headers are
		/// parsed into base.Prefix and NextToken2, which the ETag and ContentRange settings read.
		/// </summary>
		public int GetObject(string objectName)
		{
			state.Position = ActionGetObject;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			state.Result.Reset();
			bool resume = false;
			// A fresh download refuses to replace an existing local file unless Overwrite is set;
			// with an offset the request becomes a ranged resume.
			if (state.Offset == 0L)
			{
				if (!state.IsLeap && new FileWrapper(IsConnected2()).Exists())
				{
					throw new ConnectionException(ErrLocalFileExists, "LocalFile exists and Overwrite is set to False.");
				}
			}
			else
			{
				// A plain resume appends only when a local file is set. An encrypted resume cannot
				// target a stream and appends only to an existing DownloadTempFile.
				if (encryptionPassword.GetLength() == 0 && encryptionKey.GetLength() == 0 && state.StartDay.GetLength() == 0)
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
					if (downloadTempFile.GetLength() > 0)
					{
						resume = true;
					}
				}
				// The range is open-ended from the offset; an offset of 1048576 gives "Range:
				// bytes=1048576-".
				state.Result.Append("Range: bytes=");
				state.Result.AppendLong(state.Offset);
				state.Result.Append("-\r\n");
			}
			// Unlike the other actions, the reset here goes through base.ResetAll rather than
			// RunRequestAction(4).
			RewindContent(false);
			this.SetHttpVerb("GET");
			base.SetCulture(state.Tally.GetText());
			// A non-empty IfMatch value is sent in quotes, so abc becomes If-match:"abc".
			if (state.EndDay.GetLength() > 0)
			{
				state.Result.Append("If-match:\"");
				state.Result.Append(state.EndDay.GetText());
				state.Result.Append("\"");
				state.Result.Append(SessionBase.NewLine);
			}
			TextBuffer2 resource = new TextBuffer2();
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			BuildAuthorization(state.Result, "GET", resource.GetText());
			if (encryptionPassword.GetLength() == 0 && encryptionKey.GetLength() == 0 && state.StartDay.GetLength() == 0)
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
					// An output object that is not a StreamWrapper is replaced by a file stream on
					// the local path when one is set; the decrypting stream then wraps the target
					// and is installed as the upload stream.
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
				// Without a stream, encrypted data goes to a temporary file first. A new one is
				// created only for a fresh download, because resuming needs the earlier partial
				// file and otherwise throws 609.
				if (downloadTempFile.GetLength() == 0)
				{
					if (state.Offset > 0L)
					{
						throw new ConnectionException(ErrInvalidSourceFileForResume, "DownloadTempFile must be specified when resuming download of an encrypted file.");
					}
					LoadTempFileInto(downloadTempFile);
				}
				SetTargetFilePath(downloadTempFile.GetText());
			}
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					// SetAppendToTarget receives the resume decision, and the finally block sets
					// it back to false.
					SetAppendToTarget(resume);
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append('/');
						requestUrl.bs(objectName);
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("GET", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.GetLength() == 0)
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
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
				// When the transfer total recorded in Chunks[1] is zero and a local file is set,
				// the target file is opened at position 0 and closed, so the local file is touched
				// even when nothing was received.
				if (Chunks[1].total == 0L && localFile.F() > 0)
				{
					this.OpenTargetFile(0L);
					this.CloseStreams();
				}
				SetTargetFilePath("");
				CheckInterrupted();
			}
			// Received content also goes to state.EndMonth when no temporary file, no
			// state.Options value and no output stream are involved.
			if (downloadTempFile.GetLength() == 0 && state.Options.GetLength() == 0 && OutputStream == null)
			{
				state.EndMonth.P(GetReceivedBytes());
			}
			TextBuffer2 responseHeaders = new TextBuffer2();
			responseHeaders.Set(GetResponseHeaderText());
			SetUploadStream(null);
			TextBuffer2 etag = new TextBuffer2();
			etag.Set(responseHeaders.GetText());
			// The ETag header's value between its first pair of quotes is stored in base.Prefix,
			// so a header like ETag: "9b2c" yields 9b2c.
			int start = etag.IndexOf("ETag:");
			if (start >= 0)
			{
				int end = etag.IndexOf(SessionBase.NewLine, start);
				etag.H(start, end);
				start = etag.IndexOf("\"") + 1;
				end = etag.IndexOf("\"", start);
				etag.H(start, end);
				base.Prefix.Set(etag.GetText());
			}
			TextBuffer2 range = new TextBuffer2();
			range.Set(responseHeaders.GetText());
			// Whatever follows "bytes" on the Content-Range line, such as the range and total in
			// "bytes 0-99/200", goes to NextToken2.
			start = range.IndexOf("Content-Range:");
			if (start >= 0)
			{
				int end = range.IndexOf(SessionBase.NewLine, start);
				range.H(start, end);
				start = range.IndexOf("bytes") + 5;
				end = range.GetLength();
				range.H(start, end);
				range.X();
				NextToken2.Set(range.GetText());
			}
			//An encrypted download is decrypted from the temporary file
			if (downloadTempFile.GetLength() > 0)
			{
				// The temporary file is decrypted into the local file, then deleted and its name
				// cleared, so the next encrypted download creates a new one.
				RunCipher(downloadTempFile.GetText(), false, null, 0, null);
				DeleteFile(downloadTempFile.GetText());
				downloadTempFile.Reset();
			}
			return 0;
		}

		/// <summary>
		/// Runs the key or IV text through MultiFormatCodec in a fixed mode and passes the codec's
		/// input bytes to result. When the codec call throws a ConnectionException,
		/// SessionBase.emptyBytes is passed to result before that.
		/// </summary>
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

		/// <summary>
		/// Copies an object from the current bucket to destinationBucket/destinationObject with one
		/// PUT. The source path travels in x-amz-copy-source, the signature covers the destination,
		/// and any queued metadata is sent with the REPLACE directive. Virtual-host URLs use the
		/// destination bucket's host.
		/// </summary>
		public int CopyObject(string sourceObject, string destinationBucket, string destinationObject)
		{
			state.Position = ActionCopyObject;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 source = new TextBuffer2();
			TextBuffer2 destination = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			source.Set("/");
			source.bs(state.StartDate.GetText());
			source.Append('/');
			source.bs(sourceObject);
			destination.Set("/");
			destination.bs(destinationBucket);
			destination.Append('/');
			destination.bs(destinationObject);
			BuildAuthorization(state.Result, "PUT", destination.GetText(), -1L, source.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendHostUrl(destinationBucket, requestUrl);
					requestUrl.Append('/');
					requestUrl.bs(destinationObject);
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(destination.GetText());
				}
				ExecuteVerb("PUT", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			return 0;
		}

		/// <summary>
		/// Fetches the object's ?torrent sub-resource into the target chosen by
		/// ApplyResult(localFile), and copies the received bytes into state.EndMonth whether or not
		/// the send failed.
		/// </summary>
		public int GetTorrent(string objectName)
		{
			state.Position = ActionGetTorrent;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("GET");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			resource.Append("?torrent");
			BuildAuthorization(state.Result, "GET", resource.GetText());
			ApplyResult(localFile);
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append('/');
						requestUrl.bs(objectName);
						requestUrl.Append("?torrent");
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("GET", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			finally
			{
				state.EndMonth.P(GetReceivedBytes());
				SetTargetFilePath("");
			}
			return 0;
		}

		/// <summary>
		/// Lists one page of keys in the bucket. The query carries marker, prefix, max-keys and
		/// delimiter in that order, the first after '?' and the rest after '&amp;'; max-keys is
		/// omitted when empty or "-1". Only "/bucket/" is signed, not the query. Callers repeat the
		/// call while GetIsTruncated() is true, since the marker is then set for the next page.
		/// </summary>
		public int ListObjects()
		{
			state.Position = ActionListObjects;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 path = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("GET");
			path.Set("/");
			path.bs(state.StartDate.GetText());
			path.Append("/");
			BuildAuthorization(state.Result, "GET", path.GetText());
			TextBuffer2 query = new TextBuffer2();
			if (state.Method.GetLength() > 0)
			{
				query.Set("?marker=");
				query.bs(state.Method.GetText());
			}
			if (state.EndYear.GetLength() > 0)
			{
				if (query.GetLength() == 0)
				{
					query.Append("?prefix=");
				}
				else
				{
					query.Append("&prefix=");
				}
				query.bs(state.EndYear.GetText());
			}
			if (state.StartMonth.GetLength() > 0 && CompareOrdinal(state.StartMonth.GetText(), "-1") != 0)
			{
				if (query.GetLength() == 0)
				{
					query.Append("?max-keys=");
				}
				else
				{
					query.Append("&max-keys=");
				}
				query.Append(state.StartMonth.GetText());
			}
			if (state.StartYear.GetLength() > 0)
			{
				if (query.GetLength() == 0)
				{
					query.Append("?delimiter=");
				}
				else
				{
					query.Append("&delimiter=");
				}
				query.bs(state.StartYear.GetText());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					if (!requestUrl.dy("/") && query.GetLength() > 0)
					{
						requestUrl.Append('/');
					}
					requestUrl.Append(query.GetText());
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(path.GetText());
					requestUrl.Append(query.GetText());
				}
				ExecuteVerb("GET", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			parser.ValidateXPath("/ListBucketResult");
			// After /ListBucketResult is selected, GetNodeIndex bounds the loop over its children,
			// which are then addressed by 1-based position.
			int count = parser.GetNodeIndex();
			state.IsValid = false;
			// Objects are cleared only for a listing that starts without a marker, so the pages of
			// one listing accumulate.
			if (state.Method.GetLength() == 0)
			{
				ListClearer.ClearList<ArrayList>(objects, 'Ĵ', 'ŧ');
			}
			state.Method.Reset();
			XmlPathReader reader = new XmlPathReader();
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 lastModified = new TextBuffer2();
			TextBuffer2 etag = new TextBuffer2();
			TextBuffer2 size = new TextBuffer2();
			TextBuffer2 storageClass = new TextBuffer2();
			TextBuffer2 ownerId = new TextBuffer2();
			TextBuffer2 ownerName = new TextBuffer2();
			// With StorePrefixList on, each page discards the prefixes stored by earlier calls
			// before adding its own.
			if (state.IsComplete)
			{
				state.Holder.w();
				prefixOtherData.w();
			}
			for (int index = 0; index < count; index++)
			{
				path.Set("/ListBucketResult/[");
				path.v(index + 1);
				path.Append(']');
				parser.ValidateXPath(path.GetText());
				if (CompareOrdinal(parser.GetNodeLocalName(), "Contents") == 0)
				{
					key.Set(reader.y(parser, "/ListBucketResult/[%i]/Key", index));
					lastModified.Set(reader.y(parser, "/ListBucketResult/[%i]/LastModified", index));
					etag.Set(reader.y(parser, "/ListBucketResult/[%i]/ETag", index));
					size.Set(reader.y(parser, "/ListBucketResult/[%i]/Size", index));
					storageClass.Set(reader.y(parser, "/ListBucketResult/[%i]/StorageClass", index));
					ownerId.Set(reader.y(parser, "/ListBucketResult/[%i]/Owner/ID", index));
					ownerName.Set(reader.y(parser, "/ListBucketResult/[%i]/Owner/DisplayName", index));
					// The size text sits in the base LastModified field only while the listener
					// handles this entry, which is when the EventObjectSize setting can read it.
					this.LastModified.Set(size.GetText());
					this.FireObjectList(key.GetText(), lastModified.GetText(), (long)size.iy(), etag.GetText(), ownerId.GetText(), ownerName.GetText(), "", "");
					this.LastModified.Reset();
					CheckInterrupted();
					// Stored fields: Zone is the ETag, Name the key, Address the last-modified
					// text, Label the owner name, Notes the owner ID, Counter the size (read by
					// ObjectSize) and Region the storage class.
					ServerProfile entry = new ServerProfile();
					entry.SetZone(etag.GetText());
					entry.SetName(key.GetText());
					entry.SetAddress(lastModified.GetText());
					entry.SetLabel(ownerName.GetText());
					entry.SetNotes(ownerId.GetText());
					entry.AssignCounter(size.GetText());
					entry.SetRegion(storageClass.GetText());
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
					state.Method.Set(reader.G(parser, "/ListBucketResult/NextMarker"));
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "CommonPrefixes") == 0)
				{
					int prefixCount = parser.GetNodeIndex();
					for (int prefixIndex = 0; prefixIndex < prefixCount; prefixIndex++)
					{
						// Each prefix under CommonPrefixes is reported, and when stored it is
						// paired with empty other data so Holder and prefixOtherData stay
						// parallel.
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
			// A truncated page sets the marker to the last key seen, replacing any NextMarker read
			// above; a complete listing leaves it empty.
			if (state.IsValid)
			{
				state.Method.Set(key.GetText());
			}
			else
			{
				state.Method.Reset();
			}
			return 0;
		}

		/// <summary>
		/// Sends PUT to /bucket?acl with no body; the ACL itself is the x-amz-acl header that
		/// BuildHeaders adds from the canned ACL setting.
		/// </summary>
		public int PutBucketAcl()
		{
			state.Position = ActionPutBucketAcl;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("?acl");
			BuildAuthorization(state.Result, "PUT", resource.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append("?acl");
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(resource.GetText());
				}
				ExecuteVerb("PUT", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			return 0;
		}

		/// <summary>
		/// The object counterpart of PutBucketAcl: PUT to /bucket/key?acl with the canned ACL
		/// header.
		/// </summary>
		public int PutObjectAcl(string objectName)
		{
			state.Position = ActionPutObjectAcl;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			resource.Append("?acl");
			BuildAuthorization(state.Result, "PUT", resource.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append('/');
					requestUrl.bs(objectName);
					requestUrl.Append("?acl");
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(resource.GetText());
				}
				ExecuteVerb("PUT", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			return 0;
		}

		/// <summary>
		/// Reads the LocationConstraint text from the bucket's ?location response, keeps it in
		/// locationResult and returns it; bucketLocation and url stay unchanged.
		/// </summary>
		public string FetchBucketLocation()
		{
			state.Position = ActionGetLocation;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("GET");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("/?location");
			BuildAuthorization(state.Result, "GET", resource.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append("/?location");
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(resource.GetText());
				}
				ExecuteVerb("GET", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			XmlParser parser = new XmlParser(null, this);
			XmlPathReader reader = new XmlPathReader();
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			locationResult.Set(reader.G(parser, "/LocationConstraint"));
			return locationResult.GetText();
		}

		/// <summary>
		/// Lists the account's buckets. No bucket is required, the URL is the bare endpoint even in
		/// virtual-host mode, and "/" is signed. The bucket list is cleared on each call because
		/// there is no paging, and the owner is read once and attached to every entry.
		/// </summary>
		public int ListBuckets()
		{
			state.Position = ActionListBuckets;
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("GET");
			ListClearer.ClearList<ArrayList>(state.Header, 'ͱ', '̢');
			BuildAuthorization(state.Result, "GET", "/");
			try
			{
				ExecuteVerb("GET", url.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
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
				// Stored fields: Server is the creation date, User the name, Password the owner
				// name and Database the owner ID.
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

		/// <summary>
		/// The verb stays empty while headers are built, is set to DELETE only around the send, and
		/// is cleared again in finally.
		/// </summary>
		public int DeleteBucket()
		{
			state.Position = ActionDeleteBucket;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("/");
			BuildAuthorization(state.Result, "DELETE", resource.GetText());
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
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("DELETE", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			return 0;
		}

		/// <summary>
		/// Unlike DeleteBucket, the verb is set before signing; it is still cleared in finally.
		/// </summary>
		public int DeleteObject(string objectName)
		{
			state.Position = ActionDeleteObject;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("DELETE");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			BuildAuthorization(state.Result, "DELETE", resource.GetText());
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append('/');
						requestUrl.bs(objectName);
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("DELETE", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			return 0;
		}

		/// <summary>
		/// Returns a signed GET URL for bucket/objectName without sending anything. Under
		/// non-version-4 signing, Expires is absolute (now plus expiresIn seconds), and the
		/// response-* overrides are signed unencoded but appended encoded. Under version 4,
		/// X-Amz-Expires is expiresIn itself and the URL is signed with the standard query-string
		/// scheme and an unsigned payload.
		/// </summary>
		public string GetPresignedUrl(string objectName, long expiresIn)
		{
			state.Position = ActionPresignUrl;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			RewindContent(true);
			long now = this.GetUnixTime();
			TextBuffer2 result = new TextBuffer2();
			state.Result.Reset();
			result.Set("/");
			result.bs(state.StartDate.GetText());
			result.Append('/');
			result.bs(objectName);
			TextBuffer2 query = new TextBuffer2();
			AppendResponseParams(query, false);
			if (query.GetLength() > 0)
			{
				result.Append('?');
				result.Append(query.GetText());
			}
			// Under non-version-4 signing, the expiry makes BuildHeaders leave the AWSAccessKeyId,
			// Expires and Signature parameters in state.Result rather than headers.
			BuildAuthorization(state.Result, "GET", result.GetText(), now + expiresIn, "");
			query.Reset();
			if (state.IsStart)
			{
				AppendVirtualHost(query);
				query.Append('/');
				query.bs(objectName);
			}
			else
			{
				query.Set(url.GetText());
				query.Append(result.GetText());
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
				// The region derived from the endpoint host enters both the credential scope and
				// the signing key, so it is settled before either is built.
				DetectRegion();
				RequestSigner.SetAmzDate(scratch, amzDate);
				date.Set(amzDate.GetText());
				date.H(0, 8);
				credential.Append(base.GetAccessKeyId());
				credential.Append("/");
				credential.Append(date.GetText());
				credential.Append("/");
				credential.Append(GetRegion());
				credential.Append("/");
				credential.Append(GetServiceName());
				credential.Append("/aws4_request");

				// Canonical request in the version 4 layout: method, path, query string, the host
				// header line, an empty line, the signed header list "host" and UNSIGNED-PAYLOAD.
				canonicalRequest.Append("GET");
				canonicalRequest.Append("\n/");
				path.Set(base.GetPath());
				path.NX("%2F", "/");
				canonicalRequest.Append(path.GetText());
				canonicalRequest.Append("\n");

				parameters.Append("X-Amz-Algorithm=AWS4-HMAC-SHA256");
				parameters.Append("&X-Amz-Credential=");
				parameters.Append(credential.GetText());
				parameters.Append("&X-Amz-Date=");
				parameters.Append(amzDate.GetText());
				parameters.Append("&X-Amz-Expires=");
				parameters.AppendLong(expiresIn);
				parameters.Append("&X-Amz-SignedHeaders=host");

				canonicalRequest.Append(EncodeValue(parameters.GetText()));
				canonicalRequest.Append("\n");
				canonicalRequest.Append("host:");
				AppendHost(canonicalRequest);
				canonicalRequest.Append("\n");
				canonicalRequest.Append("\n");
				canonicalRequest.Append("host");
				canonicalRequest.Append("\n");
				canonicalRequest.Append("UNSIGNED-PAYLOAD");

				TextBuffer2 stringToSign = new TextBuffer2();
				TextBuffer2 scope = new TextBuffer2();
				stringToSign.Append("AWS4-HMAC-SHA256");
				stringToSign.Append("\n");
				stringToSign.Append(amzDate.GetText());
				stringToSign.Append("\n");
				scope.Set(date.GetText());
				scope.Append("/");
				scope.Append(GetRegion());
				scope.Append("/");
				scope.Append(GetServiceName());
				scope.Append("/aws4_request");
				stringToSign.Append(scope.GetText());
				stringToSign.Append("\n");
				TextBuffer2 hash = new TextBuffer2();
				HashSha256(canonicalRequest, hash);
				stringToSign.Append(hash.GetText());

				// Standard version 4 key derivation: HMAC runs from "AWS4" plus the secret through
				// date, region, service and "aws4_request", each digest becoming the next key. The
				// final key signs the string to sign, and the hex digest becomes X-Amz-Signature.
				TextBuffer2 signingKey = new TextBuffer2();
				TextBuffer2 digest = new TextBuffer2();
				signingKey.Append("AWS4");
				signingKey.Append(base.GetSecretKey());
				ComputeHmac(signingKey, date.GetText(), digest);
				signingKey.k(digest.GetText(), digest.GetLength());
				ComputeHmac(signingKey, GetRegion(), digest);
				signingKey.k(digest.GetText(), digest.GetLength());
				ComputeHmac(signingKey, GetServiceName(), digest);
				signingKey.k(digest.GetText(), digest.GetLength());
				ComputeHmac(signingKey, "aws4_request", digest);
				signingKey.k(digest.GetText(), digest.GetLength());
				ComputeHmac(signingKey, stringToSign.GetText(), digest);

				TextBuffer2 signature = new TextBuffer2();
				this.EncodeHex(digest, signature);
				query.Append("?");
				query.Append(EncodeValue(parameters.GetText()));
				query.Append(EncodeValue("&X-Amz-Signature="));
				query.Append(EncodeValue(signature.GetText()));
				result.bo(query);
			}
			else
			{
				// The query parameters follow the '?', then the encoded response overrides are
				// added after '&'; state.Result is emptied so no header block goes out.
				query.Append('?');
				query.Append(state.Result.GetText());
				result.bo(query);
				query.Reset();
				state.Result.Reset();
				AppendResponseParams(query, true);
				if (query.GetLength() > 0)
				{
					result.Append('&');
					result.Append(query.GetText());
				}
			}
			return result.GetText();
		}

		/// <summary>
		/// Creates the bucket with PUT. A set bucket location becomes a CreateBucketConfiguration
		/// body with that value inside LocationConstraint. The body is attached after headers are
		/// built, and under version 4 ApplyPayloadHash hashes it at send time.
		/// </summary>
		public int CreateBucket()
		{
			state.Position = ActionCreateBucket;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("/");
			BuildAuthorization(state.Result, "PUT", resource.GetText());
			if (bucketLocation.GetLength() > 0)
			{
				TextBuffer2 configuration = new TextBuffer2();
				configuration.Set("<CreateBucketConfiguration>\r\n\t<LocationConstraint>");
				configuration.Append(bucketLocation.GetText());
				configuration.Append("</LocationConstraint>\r\n</CreateBucketConfiguration>");
				SetRequestPostData(configuration.ToArray());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append('/');
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(resource.GetText());
				}
				ExecuteVerb("PUT", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			return 0;
		}

		/// <summary>
		/// HEAD request for one object; the result arrives only as response headers, which OnHeader
		/// reports.
		/// </summary>
		public int HeadObject(string objectName)
		{
			state.Position = ActionHeadObject;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("HEAD");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			BuildAuthorization(state.Result, "HEAD", resource.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append('/');
					requestUrl.bs(objectName);
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(resource.GetText());
				}
				ExecuteVerb("HEAD", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			return 0;
		}

		/// <summary>
		/// Queues one metadata header, adding the x-amz-meta- prefix when it is missing, so "color"
		/// becomes x-amz-meta-color. A repeated name is queued again rather than replaced, and
		/// every request built adds the pairs until ClearMetadata or ResetState runs.
		/// </summary>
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
				header.Append("x-amz-meta-");
				header.Append(name);
				state.Buffer.q(header.GetText());
			}
			metadataValues.q(value);
			return 0;
		}

		/// <summary>
		/// Drops queued metadata and custom header lines, calls localFile.S(), and resets the
		/// engine's request through ISoapClientEngine; ResetState calls this too.
		/// </summary>
		public void ClearMetadata()
		{
			state.Buffer.w();
			metadataValues.w();
			queryHeaders.Reset();
			localFile.S();
			((ISoapClientEngine)this).ResetRequest();
		}

		/// <summary>
		/// Aborts an upload with DELETE on key?uploadId=…, handling the verb the same way
		/// DeleteBucket does.
		/// </summary>
		public int AbortMultipartUpload(string objectName, string uploadId)
		{
			state.Position = ActionAbortMultipart;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("/");
			resource.bs(objectName);
			resource.Append("?uploadId=");
			resource.bs(uploadId);
			BuildAuthorization(state.Result, "DELETE", resource.GetText());
			try
			{
				try
				{
					this.SetHttpVerb("DELETE");
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append("/");
						requestUrl.bs(objectName);
						requestUrl.Append("?uploadId=");
						requestUrl.bs(uploadId);
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("DELETE", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			finally
			{
				this.SetHttpVerb("");
			}
			return 0;
		}

		/// <summary>
		/// Completes an upload from the parts list filled by ListParts, which must be non-empty
		/// (606 otherwise). The body lists each part's number and ETag in list order, for example
		/// &lt;Part&gt;&lt;PartNumber&gt;1&lt;/PartNumber&gt;&lt;ETag&gt;…&lt;/ETag&gt;&lt;/Part&gt;.
		/// It is attached after headers are built, and under version 4 it is hashed at send time.
		/// </summary>
		public int CompleteMultipartUpload(string objectName, string uploadId)
		{
			state.Position = ActionCompleteMultipart;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			if (parts.GetCount() == 0)
			{
				throw new ConnectionException(ErrAbortPartsFirst, "You must call ListParts before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("/");
			resource.bs(objectName);
			resource.Append("?uploadId=");
			resource.bs(uploadId);
			BuildAuthorization(state.Result, "POST", resource.GetText());
			TextBuffer2 body = new TextBuffer2();
			body.Append("<CompleteMultipartUpload>");
			for (int index = 0; index < parts.GetCount(); index++)
			{
				ReceiveOptions part = (ReceiveOptions)parts.GetItem(index);
				body.Append("<Part>");
				body.Append("<PartNumber>");
				body.v(part.GetRetryCount());
				body.Append("</PartNumber>");
				body.Append("<ETag>");
				body.Append(part.GetSubject());
				body.Append("</ETag>");
				body.Append("</Part>");
			}
			body.Append("</CompleteMultipartUpload>\n");
			SetRequestPostData(body.ToArray());
			try
			{
				try
				{
					this.SetHttpVerb("POST");
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append("/");
						requestUrl.bs(objectName);
						requestUrl.Append("?uploadId=");
						requestUrl.bs(uploadId);
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("POST", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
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
				throw new ConnectionException(601, responseError.GetText());
			}
			return 0;
		}

		/// <summary>
		/// Starts a multipart upload with POST key?uploads and returns the UploadId from the
		/// response, which is also kept in the base ObjectKey field.
		/// </summary>
		public string InitiateMultipartUpload(string objectName)
		{
			state.Position = ActionInitiateMultipart;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("POST");
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append("/");
			resource.bs(objectName);
			resource.Append("?uploads");
			//The initiating POST has no payload; it returns the upload id used by later actions.
			BuildAuthorization(state.Result, "POST", resource.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append('/');
					requestUrl.bs(objectName);
					requestUrl.Append("?uploads");
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(resource.GetText());
				}
				ExecuteVerb("POST", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			XmlParser parser = new XmlParser(null, this);
			XmlPathReader reader = new XmlPathReader();
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			this.ObjectKey.Set(reader.G(parser, "/InitiateMultipartUploadResult/UploadId"));
			return this.ObjectKey.GetText();
		}

		/// <summary>
		/// Lists in-progress uploads, paged like ListObjects but with key-marker and max-uploads.
		/// Every query parameter starts with '&amp;' because the path already ends in ?uploads.
		/// Entries share the objects list with ListObjects and carry the upload ID in Extra.
		/// </summary>
		public int ListMultipartUploads()
		{
			state.Position = ActionListMultipartUploads;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 path = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("GET");
			path.Set("/");
			path.bs(state.StartDate.GetText());
			path.Append("/?uploads");
			BuildAuthorization(state.Result, "GET", path.GetText());
			TextBuffer2 query = new TextBuffer2();
			if (state.Method.GetLength() > 0)
			{
				query.Set("&key-marker=");
				query.bs(state.Method.GetText());
			}
			if (state.EndYear.GetLength() > 0)
			{
				query.Append("&prefix=");
				query.bs(state.EndYear.GetText());
			}
			if (state.StartMonth.GetLength() > 0 && CompareOrdinal(state.StartMonth.GetText(), "-1") != 0)
			{
				query.Append("&max-uploads=");
				query.Append(state.StartMonth.GetText());
			}
			if (state.StartYear.GetLength() > 0)
			{
				query.Append("&delimiter=");
				query.bs(state.StartYear.GetText());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append("/?uploads");
					requestUrl.Append(query.GetText());
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(path.GetText());
					requestUrl.Append(query.GetText());
				}
				ExecuteVerb("GET", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			parser.ValidateXPath("/ListMultipartUploadsResult");
			int count = parser.GetNodeIndex();
			state.IsValid = false;
			if (state.Method.GetLength() == 0)
			{
				ListClearer.ClearList<ArrayList>(objects, 'Ž', 'Į');
			}
			state.Method.Reset();
			XmlPathReader reader = new XmlPathReader();
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 uploadId = new TextBuffer2();
			TextBuffer2 storageClass = new TextBuffer2();
			TextBuffer2 ownerId = new TextBuffer2();
			TextBuffer2 ownerName = new TextBuffer2();
			for (int index = 0; index < count; index++)
			{
				path.Set("/ListMultipartUploadsResult/[");
				path.v(index + 1);
				path.Append(']');
				parser.ValidateXPath(path.GetText());
				if (CompareOrdinal(parser.GetNodeLocalName(), "Upload") == 0)
				{
					key.Set(reader.y(parser, "/ListMultipartUploadsResult/[%i]/Key", index));
					uploadId.Set(reader.y(parser, "/ListMultipartUploadsResult/[%i]/UploadId", index));
					storageClass.Set(reader.y(parser, "/ListMultipartUploadsResult/[%i]/StorageClass", index));
					ownerId.Set(reader.y(parser, "/ListMultipartUploadsResult/[%i]/Owner/ID", index));
					ownerName.Set(reader.y(parser, "/ListMultipartUploadsResult/[%i]/Owner/DisplayName", index));
					this.FireObjectList(key.GetText(), "", 0L, "", ownerId.GetText(), ownerName.GetText(), uploadId.GetText(), "");
					CheckInterrupted();
					ServerProfile entry = new ServerProfile();
					entry.SetName(key.GetText());
					entry.SetExtra(uploadId.GetText());
					entry.SetLabel(ownerName.GetText());
					entry.SetNotes(ownerId.GetText());
					entry.SetRegion(storageClass.GetText());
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
					state.Method.Set(reader.G(parser, "/ListMultipartUploadsResult/NextKeyMarker"));
				}
			}
			if (state.IsValid)
			{
				state.Method.Set(key.GetText());
			}
			else
			{
				state.Method.Reset();
			}
			return 0;
		}

		/// <summary>
		/// Lists the parts of one upload into parts. MaxParts comes from the base Owner field and
		/// the part-number marker from the base ContentMd5 field, which also receives the next
		/// marker. Key and Owner are read when those elements are reached, so each part takes the
		/// values of elements that came before it in the response.
		/// </summary>
		public int ListParts(string objectName, string uploadId)
		{
			state.Position = ActionListParts;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 path = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("GET");
			path.Set("/");
			path.bs(state.StartDate.GetText());
			path.Append("/");
			path.bs(objectName);
			path.Append("?uploadId=");
			path.bs(uploadId);
			BuildAuthorization(state.Result, "GET", path.GetText());
			TextBuffer2 query = new TextBuffer2();
			if (this.Owner.GetLength() > 0)
			{
				query.Append("&max-parts=");
				query.bs(this.Owner.GetText());
			}
			if (this.ContentMd5.GetLength() > 0)
			{
				query.Append("&part-number-marker=");
				query.bs(this.ContentMd5.GetText());
			}
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append("/");
					requestUrl.bs(objectName);
					requestUrl.Append("?uploadId=");
					requestUrl.bs(uploadId);
					requestUrl.Append(query.GetText());
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(path.GetText());
					requestUrl.Append(query.GetText());
				}
				ExecuteVerb("GET", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			XmlParser parser = new XmlParser(null, this);
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			parser.ValidateXPath("/ListPartsResult");
			int count = parser.GetNodeIndex();
			state.IsValid = false;
			if (this.ContentMd5.GetLength() == 0)
			{
				ListClearer.ClearList<ArrayList>(parts, 'Σ', 'ϰ');
			}
			this.ContentMd5.Reset();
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
				path.Set("/ListPartsResult/[");
				path.v(index + 1);
				path.Append(']');
				parser.ValidateXPath(path.GetText());
				if (CompareOrdinal(parser.GetNodeLocalName(), "Key") == 0)
				{
					key.Set(reader.G(parser, "/ListPartsResult/Key"));
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "Owner") == 0)
				{
					ownerId.Set(reader.y(parser, "/ListPartsResult/Owner/ID", index));
					ownerName.Set(reader.y(parser, "/ListPartsResult/Owner/DisplayName", index));
				}
				else if (CompareOrdinal(parser.GetNodeLocalName(), "Part") == 0)
				{
					partNumber.Set(reader.y(parser, "/ListPartsResult/[%i]/PartNumber", index));
					lastModified.Set(reader.y(parser, "/ListPartsResult/[%i]/LastModified", index));
					etag.Set(reader.y(parser, "/ListPartsResult/[%i]/ETag", index));
					size.Set(reader.y(parser, "/ListPartsResult/[%i]/Size", index));
					this.FirePart(partNumber.iy(), key.GetText(), lastModified.GetText(), size.iy(), etag.GetText(), ownerId.GetText(), ownerName.GetText());
					// Stored fields: RetryCount is the part number, Sender the key, Recipient the
					// last-modified text, Priority the size, Subject the ETag, Body the owner name
					// and Attachment the owner ID; CompleteMultipartUpload reads RetryCount and
					// Subject.
					ReceiveOptions part = new ReceiveOptions();
					part.SetRetryCount(partNumber.iy());
					part.SetSender(key.GetText());
					part.SetRecipient(lastModified.GetText());
					part.SetPriority(size.iy());
					part.SetSubject(etag.GetText());
					part.SetBody(ownerName.GetText());
					part.SetAttachment(ownerId.GetText());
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
					this.ContentMd5.Set(reader.G(parser, "/ListPartsResult/NextPartNumberMarker"));
				}
			}
			// A truncated listing sets the marker to the last part number seen.
			if (state.IsValid)
			{
				this.ContentMd5.Set(partNumber.GetText());
			}
			else
			{
				this.ContentMd5.Reset();
			}
			return 0;
		}

		/// <summary>
		/// Uploads one part of a multipart upload. Source choice and version 4 hashing follow
		/// PutObject, with IncludePartMD5 choosing the in-memory Content-MD5 path, and encryption
		/// settings are refused. No ACL header is sent for this action, and the part's ETag from
		/// the response is stored in the base Grantee field.
		/// </summary>
		public int UploadPart(string objectName, int partNumber, string uploadId)
		{
			state.Position = ActionUploadPart;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			if (encryptionPassword.GetLength() > 0 || state.StartDay.GetLength() > 0 || encryptionKey.GetLength() > 0)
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
				SetRequestPostData(state.EndMonth.ToArray());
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
					SetRequestPostData(content.ToArray());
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
						tempFile.Set(this.GetUrl());
						HashFilePayload(tempFile);
					}
				}
			}
			TextBuffer2 resource = new TextBuffer2();
			state.Result.Reset();
			resource.Set("/");
			resource.bs(state.StartDate.GetText());
			resource.Append('/');
			resource.bs(objectName);
			resource.Append("?partNumber=");
			resource.v(partNumber);
			resource.Append("&uploadId=");
			resource.bs(uploadId);
			TextBuffer2 contentMd5 = new TextBuffer2();
			if (state.IsRounded)
			{
				ComputeContentMd5(contentMd5);
				if (contentMd5.GetLength() > 0)
				{
					state.Result.Set("Content-MD5: ");
					state.Result.Append(contentMd5.GetText());
					state.Result.Append(SessionBase.NewLine);
				}
			}
			BuildHeaders(state.Result, "PUT", resource.GetText(), -1L, contentMd5.GetText(), "");
			try
			{
				try
				{
					TextBuffer2 requestUrl = new TextBuffer2();
					if (state.IsStart)
					{
						AppendVirtualHost(requestUrl);
						requestUrl.Append('/');
						requestUrl.bs(objectName);
						requestUrl.Append("?partNumber=");
						requestUrl.v(partNumber);
						requestUrl.Append("&uploadId=");
						requestUrl.bs(uploadId);
					}
					else
					{
						requestUrl.Set(url.GetText());
						requestUrl.Append(resource.GetText());
					}
					ExecuteVerb("PUT", requestUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			finally
			{
				SetRequestStream(null);
				if (deleteTempFile)
				{
					DeleteFile(tempFile.GetText());
				}
			}
			TextBuffer2 responseHeaders = new TextBuffer2();
			responseHeaders.Set(GetResponseHeaderText());
			TextBuffer2 etag = new TextBuffer2();
			etag.Set(responseHeaders.GetText());
			int start = etag.IndexOf("ETag:");
			if (start >= 0)
			{
				int end = etag.IndexOf(SessionBase.NewLine, start);
				etag.H(start, end);
				start = etag.IndexOf("\"") + 1;
				end = etag.IndexOf("\"", start);
				etag.H(start, end);
				this.Grantee.Set(etag.GetText());
			}
			return 0;
		}

		public int CopyPart(string sourceObject, string destinationBucket, string destinationObject, int partNumber, string uploadId)
		{
			/*
			Uploads a part in a multipart upload by copying it from an existing object.
			*/
			state.Position = ActionCopyPart;
			if (state.StartDate.GetLength() == 0)
			{
				throw new ConnectionException(603, "You must specify a Bucket before attempting this action.");
			}
			TextBuffer2 source = new TextBuffer2();
			TextBuffer2 destination = new TextBuffer2();
			state.Result.Reset();
			RewindContent(true);
			this.SetHttpVerb("PUT");
			source.Set("/");
			source.bs(state.StartDate.GetText());
			source.Append('/');
			source.bs(sourceObject);
			destination.Set("/");
			destination.bs(destinationBucket);
			destination.Append('/');
			destination.bs(destinationObject);
			destination.Append("?partNumber=");
			destination.v(partNumber);
			destination.Append("&uploadId=");
			destination.bs(uploadId);
			// Only this action sends x-amz-copy-source-range, as bytes= followed by the
			// CopyPartRange text such as 0-5242879; the new part's ETag is read from the XML body
			// into the base Grantee field.
			BuildAuthorization(state.Result, "PUT", destination.GetText(), -1L, source.GetText());
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				if (state.IsStart)
				{
					AppendHostUrl(destinationBucket, requestUrl);
					requestUrl.Append('/');
					requestUrl.bs(destinationObject);
					requestUrl.Append("?partNumber=");
					requestUrl.v(partNumber);
					requestUrl.Append("&uploadId=");
					requestUrl.bs(uploadId);
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append(destination.GetText());
				}
				ExecuteVerb("PUT", requestUrl.GetText());
			}
			catch (ConnectionException)
			{
				TextBuffer2 error = new TextBuffer2();
				this.GetErrorText(error);
				if (error.dn(""))
				{
					throw;
				}
				throw new ConnectionException(601, error.GetText());
			}
			XmlParser parser = new XmlParser(null, this);
			XmlPathReader reader = new XmlPathReader();
			parser.SetBuildDom(true);
			parser.AppendXPath(GetResponseXml());
			this.Grantee.Set(reader.G(parser, "/CopyPartResult/ETag"));
			return 0;
		}

		/// <summary>
		/// Reads the whole content stream, or the local file when there is no stream, into data in
		/// MaxBufferSize chunks. Only a file opened here is closed; a caller's stream is left open
		/// and read to its end. Any read error becomes code 2801.
		/// </summary>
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

		/// <summary>
		/// Empty post data leaves result untouched, so callers skip the Content-MD5 line.
		/// </summary>
		private void ComputeContentMd5(TextBuffer2 result)
		{
			if (GetRequestPostData().Length > 0)
			{
				ComputeMd5(GetRequestPostData(), result);
			}
		}

		/// <summary>
		/// Hashes with CryptoHelper and passes the digest bytes to result through ND; a hashing
		/// failure becomes code 2801.
		/// </summary>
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

		/// <summary>
		/// Adds the response-* overrides in a fixed order; cache-control is read from the base
		/// Delimiter field and content-encoding from the base Bucket field, and encode decides
		/// whether values go through bs.
		/// </summary>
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
				query.H(0, query.GetLength() - 1);
			}
		}

		/// <summary>
		/// Empty values are skipped; each parameter that is added ends with '&amp;'.
		/// </summary>
		private void AppendResponseParam(TextBuffer2 query, string name, TextBuffer2 value, bool encode)
		{
			if (value.GetLength() > 0)
			{
				query.Append(name);
				query.Append('=');
				if (encode)
				{
					query.bs(value.GetText());
				}
				else
				{
					query.Append(value.GetText());
				}
				query.Append('&');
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
			scheme.Set(url.GetText());
			host.Set(url.GetText());
			int position = scheme.IndexOf("://") + 3;
			scheme.H(0, position);
			host.db(position);
			target.Append(scheme.GetText());
			if (bucket == null)
			{
				target.Append(state.StartDate.GetText());
			}
			else
			{
				target.Append(bucket);
			}
			target.Append(".");
			target.Append(host.GetText());
			if (IsSigV4())
			{
				IndexOfUrl(target.GetText());
			}
		}

		private void ParseCustomUrl(string address, TextBuffer2 path, TextBuffer2 query, TextBuffer2 requestUrl)
		{
			/*
			Builds the resource path and request URL for a custom request and
			extracts the query parameters, if any.
			*/
			path.Reset();
			query.Reset();
			requestUrl.Reset();
			TextBuffer2 text = new TextBuffer2();
			text.Set(address);
			if (text.IndexOf("://") == -1)
			{
				if (text.dE("/"))
				{
					text.bg(1);
				}
				if (text.dE("?"))
				{
					text.bg(1);
				}
				path.Set("/");
				if (state.StartDate.GetLength() > 0)
				{
					path.Append(state.StartDate.GetText());
					path.Append('/');
				}
				if (state.IsStart)
				{
					path.Append('?');
				}
				path.Append(text.GetText());
				requestUrl.Reset();
				if (state.IsStart)
				{
					AppendVirtualHost(requestUrl);
					requestUrl.Append("/?");
					requestUrl.bs(text.GetText());
				}
				else
				{
					requestUrl.Set(url.GetText());
					requestUrl.Append("/");
					if (state.StartDate.GetLength() > 0)
					{
						requestUrl.bs(state.StartDate.GetText());
						requestUrl.Append("/");
					}
					requestUrl.bs(text.GetText());
				}
			}
			else
			{
				requestUrl.bo(text);
				int questionMark = text.dj('?');
				if (questionMark != -1)
				{
					query.Set(text.bv(questionMark + 1));
					text.bt(questionMark);
				}
				TextBuffer2 bucket = new TextBuffer2();
				TextBuffer2 key = new TextBuffer2();
				TextBuffer2 subresources = new TextBuffer2();
				subresources.bo(query);
				SplitBucketAndKey(text, bucket, key);
				FilterSubresources(subresources);
				if (bucket.GetLength() > 0)
				{
					path.Append("/");
					path.Append(bucket.GetText());
				}
				if (key.GetLength() > 0)
				{
					path.Append("/");
					path.Append(key.GetText());
				}
				if (text.dy("/"))
				{
					path.Append("/");
				}
				if (subresources.GetLength() > 0)
				{
					path.Append("?");
					path.Append(subresources.GetText());
				}
			}
		}

		/// <summary>
		/// Tests SigningVersion against "4", the value the constructor sets.
		/// </summary>
		private bool IsSigV4()
		{
			return SigningVersion.dn("4");
		}

		/// <summary>
		/// Under version 4 this feeds the base the region, the URL, the method chosen by action
		/// code, headers from state.Result and the payload hash, then signs with the Etag field's
		/// hash and finishes with BuildQueryUrl. Otherwise it dispatches on the verb to the
		/// matching base call; a verb outside the five sends nothing, and custom requests pass
		/// through NormalizeVerb first.
		/// </summary>
		private void ExecuteVerb(string verb, string requestUrl)
		{
			TextBuffer2 method = new TextBuffer2();
			method.Set(verb);
			if (IsSigV4())
			{
				DetectRegion();
				ApplyRequestUrl(requestUrl);
				ApplyHttpMethod(verb);
				ApplyRequestHeaders();
				ApplyPayloadHash();
				ApplySigV4Headers(this.Etag.GetText());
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
			if (file.GetLength() == 0 && contentStream != null)
			{
				TextBuffer2 tempName = new TextBuffer2();
				LoadTempFileInto(tempName);
				file.Set(tempName.GetText());
				StreamWrapper output = null;
				try
				{
					try
					{
						output = new FileWriteStream(file.GetText());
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
				// By now the stream has been read to its end into the temporary file, which
				// replaces the stream as the upload source; its name stays in file so the caller
				// can delete it.
				SetRequestStream(null);
				SetLocalFilePath(file.GetText());
			}
			// The hex digest goes into the base Etag field, which ApplyPayloadHash and
			// ApplySigV4Headers reuse at send time.
			SecureHashProcessor hasher = new SecureHashProcessor(this, syncObject);
			hasher.SetText(file.GetText());
			hasher.SetReady(false);
			hasher.SetAlgorithm(2);
			hasher.GetSigningCertificate();
			hash.P(hasher.FinishHash());
			this.Etag.Reset();
			this.EncodeHex(hash, this.Etag);
			//The payload hash replaces that of the request body
			this.AddHeader("x-amz-content-sha256", this.Etag.GetText());
		}

		private void HashBodyPayload()
		{
			/*
			Hash the contents of the request body when no file is sent.
			*/
			if (IsSigV4())
			{
				// The body hash also goes into Etag, replacing any earlier file hash.
				TextBuffer2 body = new TextBuffer2();
				body.P(GetRequestPostData());
				this.Etag.Reset();
				HashSha256(body, this.Etag);
				this.AddHeader("x-amz-content-sha256", this.Etag.GetText());
			}
		}

		/// <summary>
		/// Chooses the method by action code rather than by the verb argument, so code 17 gives
		/// POST; code 14 (custom request) uses the given verb, and unknown codes use GET.
		/// </summary>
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

		/// <summary>
		/// Splits the URL for the base. The text after '?' goes to ParseQueryString only when the
		/// '?' is neither first nor last. The part after the host's first slash becomes the path
		/// when non-empty, leaving scheme, host and slash for IndexOfUrl. Query state and path are
		/// cleared first so nothing carries over from the previous request.
		/// </summary>
		private void ApplyRequestUrl(string requestUrl)
		{
			TextBuffer2 address = new TextBuffer2();
			TextBuffer2 query = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ClearQueryState();
			SetPath("");
			address.Set(requestUrl);
			int position = address.IndexOf("?");
			//Query parameters of the URL are passed on to the request
			if (position > 0 && position + 1 < address.GetLength())
			{
				query.Set(address.bv(position + 1));
				address.H(0, position);
			}
			if (query.GetLength() > 0)
			{
				ParseQueryString(query.GetText());
			}
			position = address.IndexOf("://");
			if (position > 0)
			{
				int hostStart = position + 3;
				path.Set(address.bv(hostStart));
				position = path.IndexOf("/");
				if (position > 0 && position + 1 < path.GetLength())
				{
					path.db(position + 1);
					SetPath(path.GetText());
					address.H(0, hostStart + position + 1);
				}
			}
			IndexOfUrl(address.GetText());
		}

		/// <summary>
		/// Rebuilds the base header list: a version header named from the service (x-amz-s3-version
		/// after ResetState) with base.GetApiVersion, every header line in state.Result, and
		/// Content-Disposition when it is set.
		/// </summary>
		private void ApplyRequestHeaders()
		{
			TextBuffer2 versionHeader = new TextBuffer2();
			ClearParams();
			versionHeader.Append("x-amz-");
			versionHeader.Append(GetServiceName());
			versionHeader.Append("-version");
			this.AddHeader(versionHeader.GetText(), base.GetApiVersion());
			if (state.Result.GetLength() > 0)
			{
				StringList names = new StringList();
				StringList values = new StringList();
				this.SplitHeaders(state.Result.GetText(), names, values);
				for (int index = 0; index < names.S(); index++)
				{
					this.AddHeader(names.G(index), values.G(index));
				}
			}
			if (state.EndDate.GetLength() > 0)
			{
				this.AddHeader("Content-Disposition", state.EndDate.GetText());
			}
		}

		/// <summary>
		/// Uploads and part uploads keep the hash computed while their source was prepared; every
		/// other action hashes its post data now.
		/// </summary>
		private void ApplyPayloadHash()
		{
			switch (state.Position)
			{
				case 4:
					this.AddHeader("x-amz-content-sha256", this.Etag.GetText());
					break;
				case 18:
					this.AddHeader("x-amz-content-sha256", this.Etag.GetText());
					break;
				default:
					HashBodyPayload();
					break;
			}
		}

		/// <summary>
		/// Any verb other than the five supported ones becomes the default, so "PATCH" turns into
		/// GET for a bodiless custom request.
		/// </summary>
		private void NormalizeVerb(TextBuffer2 verb, string defaultVerb)
		{
			if (!verb.dn("DELETE") && !verb.dn("GET") && !verb.dn("HEAD") && !verb.dn("POST") && !verb.dn("PUT"))
			{
				verb.Set(defaultVerb);
			}
		}

		/// <summary>
		/// Works in the shared uriEncoder buffer and returns its text straight away, so a later
		/// call leaves an earlier result as it was.
		/// </summary>
		private string DecodeUri(string text)
		{
			uriEncoder.Set(text);
			uriEncoder.iL();
			return uriEncoder.GetText();
		}

		/// <summary>
		/// Finds bucket and key from the number of dot-separated parts in the host. Four or more
		/// mean the bucket is the first label: photos.s3.amazonaws.com/a/b gives photos and a/b.
		/// Exactly three mean the bucket is the first path segment, as in
		/// s3.amazonaws.com/photos/a/b. Fewer leave both empty. Segments pass through DecodeUri and
		/// are rejoined with slashes.
		/// </summary>
		private void SplitBucketAndKey(TextBuffer2 address, TextBuffer2 bucket, TextBuffer2 key)
		{
			bucket.Reset();
			key.Reset();
			int position = address.IndexOf("://");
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
			host.Set(segments.G(0));
			SplitInto(host, ".", hostParts);
			if (hostParts.S() >= 4)
			{
				//The bucket is part of the host name
				bucket.Append(DecodeUri(hostParts.G(0)));
				if (segments.S() == 1)
				{
					key.Set("");
				}
				else if (segments.S() >= 2)
				{
					key.Reset();
					for (int index = 1; index < segments.S(); index++)
					{
						if (index > 1)
						{
							key.Append("/");
						}
						key.Append(DecodeUri(segments.G(index)));
					}
				}
			}
			else if (hostParts.S() == 3)
			{
				//The bucket is the first path segment
				if (segments.S() == 1)
				{
					bucket.Set("");
					key.Set("");
				}
				else if (segments.S() == 2)
				{
					bucket.Set(DecodeUri(segments.G(1)));
					key.Set("");
				}
				else if (segments.S() >= 3)
				{
					bucket.Set(DecodeUri(segments.G(1)));
					for (int index = 2; index < segments.S(); index++)
					{
						if (index > 2)
						{
							key.Append("/");
						}
						key.Append(DecodeUri(segments.G(index)));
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
			// For example "uploadId=abc&foo=1&acl" keeps "acl&uploadId=abc" after sorting. Pieces
			// with more than one '=' are dropped, and when nothing matches the query ends up
			// empty.
			for (int index = 0; index < pairs.S(); index++)
			{
				StringList parts = new StringList();
				TextBuffer2 pair = new TextBuffer2();
				pair.Set(pairs.G(index));
				SplitInto(pair, "=", parts);
				if (parts.S() == 1 || parts.S() == 2)
				{
					TextBuffer2 name = new TextBuffer2();
					name.Set(parts.G(0));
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
							pair.Append("=");
							pair.Append(DecodeUri(parts.G(1)));
						}
						kept.q(pair.GetText());
					}
				}
			}
			SortList(kept);
			if (kept.S() > 0)
			{
				query.Set(kept.G(0));
				for (int index = 1; index < kept.S(); index++)
				{
					query.Append("&");
					query.Append(kept.G(index));
				}
			}
			else
			{
				query.Reset();
			}
		}

		/// <summary>
		/// Bubble sort by ordinal comparison; each pass moves the smallest remaining entry to the
		/// front, and equal entries keep their order.
		/// </summary>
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
			QueryTokenizer tokenizer = new QueryTokenizer(text.GetText(), separator, false);
			while (tokenizer.v())
			{
				list.q(tokenizer.D());
			}
		}

		/// <summary>
		/// Sets the version 4 region from the endpoint host, testing known hosts in the listed
		/// order so the first match wins. An unmatched host keeps a region that is already set, or
		/// falls back to us-east-1 when none is.
		/// </summary>
		private void DetectRegion()
		{
			TextBuffer2 host = new TextBuffer2();
			host.P(url.ToArray());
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
			Points the endpoint URL at the host of the given region, keeping HTTPS when it is on.
			*/
			string scheme = state.IsEnd ? "https://" : "http://";
			// Only version 4 signing with a non-empty region changes url. "EU" counts as
			// eu-west-1, and an unlisted region is placed between "s3." and ".amazonaws.com".
			if (IsSigV4())
			{
				if (region.GetLength() > 0)
				{
					if (region.dv("EU") || region.dv("eu-west-1"))
					{
						url.Set(scheme + "s3-eu-west-1.amazonaws.com");
					}
					else if (region.dv("us-west-1"))
					{
						url.Set(scheme + "s3-us-west-1.amazonaws.com");
					}
					else if (region.dv("us-west-2"))
					{
						url.Set(scheme + "s3-us-west-2.amazonaws.com");
					}
					else if (region.dv("eu-central-1"))
					{
						url.Set(scheme + "s3.eu-central-1.amazonaws.com");
					}
					else if (region.dv("ap-southeast-1"))
					{
						url.Set(scheme + "s3-ap-southeast-1.amazonaws.com");
					}
					else if (region.dv("ap-southeast-2"))
					{
						url.Set(scheme + "s3-ap-southeast-2.amazonaws.com");
					}
					else if (region.dv("ap-northeast-1"))
					{
						url.Set(scheme + "s3-ap-northeast-1.amazonaws.com");
					}
					else if (region.dv("ap-northeast-2"))
					{
						url.Set(scheme + "s3.ap-northeast-2.amazonaws.com");
					}
					else if (region.dv("sa-east-1"))
					{
						url.Set(scheme + "s3-sa-east-1.amazonaws.com");
					}
					else if (region.dv("cn-north-1"))
					{
						url.Set(scheme + "s3-cn-north-1.amazonaws.com");
					}
					else
					{
						url.Set(scheme + "s3.");
						url.b(region.ToArray());
						url.Append(".amazonaws.com");
					}
				}
			}
		}

		/// <summary>
		/// Sends a caller-built request, storing any given header lines as custom headers. Without
		/// a body, a false GetOnly hands everything to the base. Otherwise the URL must be
		/// absolute, an already signed URL goes out unchanged, and the rest is parsed, signed and
		/// sent, with an Expires query parameter taken as a query-signature expiry. With a body,
		/// GetOnly adds an optional Content-MD5 and header signing first. The received bytes are
		/// returned as text.
		/// </summary>
		public override string ProcessRequest(string requestUrl, string body, string headers)
		{
			state.Position = ActionCustomRequest;
			TextBuffer2 path = new TextBuffer2();
			TextBuffer2 query = new TextBuffer2();
			TextBuffer2 method = new TextBuffer2();
			state.Result.Reset();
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
				string verb = HttpMethod.GetLength() > 0 ? HttpMethod.GetText() : "GET";
				RewindContent(true);
				this.SetHttpVerb(verb);
				Qd(Marker.GetText());
				this.ParseCustomUrl(requestUrl, path, query, signedUrl);
				parameters.lK(query.GetText(), "&");
				// With bucket-name enforcement off, the URL rebuilt by ParseCustomUrl is sent
				// instead of the caller's.
				if (!enforceBucketNameRestrictions)
				{
					requestUrl = signedUrl.GetText();
				}
				while (parameters.v())
				{
					pair.q();
					pair.lK(parameters.r(), "=");
					string name = pair.D();
					// Once Expires is found, the remaining parameters are consumed so the loop
					// ends.
					if (CompareOrdinal(name, "Expires") == 0)
					{
						expires.Set(pair.D());
						while (parameters.v())
						{
							parameters.D();
						}
					}
				}
				TextBuffer2 finalUrl = new TextBuffer2();
				int expiry = expires.iy();
				// A missing or zero Expires means header signing, expressed as -1.
				if (expiry == 0)
				{
					expiry = -1;
				}
				state.Result.Reset();
				BuildHeaders(state.Result, verb, path.GetText(), (long)expiry, "", "");
				finalUrl.Set(requestUrl);
				// Under non-version-4 signing the built text is appended to the URL after '&'.
				// With an expiry it is the query signature, and state.Result is then emptied so
				// WriteAuthHeaders adds no header block.
				if (!IsSigV4())
				{
					finalUrl.Append('&');
					finalUrl.Append(state.Result.GetText());
				}
				if (expiry > 0)
				{
					state.Result.Reset();
				}
				try
				{
					method.Set(HttpMethod.GetText());
					this.NormalizeVerb(method, "GET");
					ExecuteVerb(method.GetText(), finalUrl.GetText());
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			else
			{
				base.ParseResponseText(body);
				TextBuffer2 signedUrl = new TextBuffer2();
				if (GetOnly)
				{
					state.Result.Reset();
					TextBuffer2 contentMd5 = new TextBuffer2();
					// IncludeContentMD5 controls the Content-MD5 line for custom bodies, computed
					// from the post data that the body was parsed into.
					if (state.IsNegative)
					{
						ComputeContentMd5(contentMd5);
						if (contentMd5.GetLength() > 0)
						{
							state.Result.Set("Content-MD5: ");
							state.Result.Append(contentMd5.GetText());
							state.Result.Append(SessionBase.NewLine);
						}
					}
					string verb = HttpMethod.GetLength() > 0 ? HttpMethod.GetText() : "PUT";
					RewindContent(true);
					this.SetHttpVerb(verb);
					Qd(Marker.GetText());
					this.ParseCustomUrl(requestUrl, path, query, signedUrl);
					// The query parameters are added to the path before signing.
					if (query.GetLength() > 0)
					{
						path.Append("?");
						path.Append(query.GetText());
					}
					BuildHeaders(state.Result, verb, path.GetText(), -1L, contentMd5.GetText(), "");
				}
				base.ParseResponseText(body);
				if (signedUrl.GetLength() > 0)
				{
					requestUrl = signedUrl.GetText();
				}
				method.Set(HttpMethod.GetText());
				this.NormalizeVerb(method, "PUT");
				try
				{
					ExecuteVerb(method.GetText(), requestUrl);
				}
				catch (ConnectionException)
				{
					TextBuffer2 error = new TextBuffer2();
					this.GetErrorText(error);
					if (error.dn(""))
					{
						throw;
					}
					throw new ConnectionException(601, error.GetText());
				}
			}
			return EncodingHelper.DecodePlatformText(GetReceivedBytes());
		}

		/// <summary>
		/// Prepares the engine for a new request. On a connected session only the local file path
		/// and post data are cleared. Otherwise the proxy is cloned before the reset and restored
		/// after it, so proxy settings survive it. A true reset uses RunRequestAction(4) and false
		/// uses base.ResetAll; if the clone fails, no proxy is restored.
		/// </summary>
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

		/// <summary>
		/// Null or empty paths are ignored and removal errors are swallowed; this runs in finally
		/// blocks, where a new exception would replace the one already in flight.
		/// </summary>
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
				// Each named setting either answers a value request with its current text or
				// stores the given value and returns empty text, while unknown names and writes to
				// read-only settings here go to the base. MaxObjects is state.StartMonth, which
				// the list actions leave out when it is empty or "-1".
				if (settings.IsValueRequest())
				{
					return state.StartMonth.GetText();
				}
				state.StartMonth.Set(settings.AsRawText());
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
			// IsTruncated and IsPaged read state.IsValid; setting either one is passed to the
			// base.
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
					return state.StartDay.GetText();
				}
				state.StartDay.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("EncryptionKey"))
			{
				if (settings.IsValueRequest())
				{
					return encryptionKey.GetText();
				}
				encryptionKey.Set(settings.AsRawText());
				return "";
			}
			// IfMatch is the state.EndDay value that GetObject sends in quotes.
			if (settings.Is("IfMatch"))
			{
				if (settings.IsValueRequest())
				{
					return state.EndDay.GetText();
				}
				state.EndDay.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("ContentRange"))
			{
				if (settings.IsValueRequest())
				{
					return NextToken2.GetText();
				}
				return base.ApplyConfigProperty(settings);
			}
			if (settings.Is("ETag"))
			{
				if (settings.IsValueRequest())
				{
					return base.Prefix.GetText();
				}
				return base.ApplyConfigProperty(settings);
			}
			if (settings.Is("UserToken"))
			{
				if (settings.IsValueRequest())
				{
					return userToken.GetText();
				}
				userToken.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("ProductToken"))
			{
				if (settings.IsValueRequest())
				{
					return state.Flags.GetText();
				}
				state.Flags.Set(settings.AsRawText());
				return "";
			}
			// SigningTime is state.Ticks, which SetUnixTimestamp turns into x-amz-date under
			// non-version-4 signing; ResetState sets it to zero.
			if (settings.Is("SigningTime"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.Ticks, 424, 421);
				}
				state.Ticks = settings.AsLong();
				return "";
			}
			// Url replaces the endpoint directly; SetUseHttps, SetBucketLocation and ResetState
			// overwrite it when they run later.
			if (settings.Is("Url"))
			{
				if (settings.IsValueRequest())
				{
					return url.GetText();
				}
				url.Set(settings.AsRawText());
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
			// EventObjectSize returns the base LastModified text for any request type; that text
			// holds a size only during ListObjects object events.
			if (settings.Is("EventObjectSize"))
			{
				return this.LastModified.GetText();
			}
			// ObjectSize reads the Counter text of the object entry at the given index.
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
					return responseContentType.GetText();
				}
				responseContentType.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseContentLanguage"))
			{
				if (settings.IsValueRequest())
				{
					return responseContentLanguage.GetText();
				}
				responseContentLanguage.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseExpires"))
			{
				if (settings.IsValueRequest())
				{
					return responseExpires.GetText();
				}
				responseExpires.Set(settings.AsRawText());
				return "";
			}
			// ResponseCacheControl and ResponseContentEncoding are kept in the base Delimiter and
			// Bucket fields.
			if (settings.Is("ResponseCacheControl"))
			{
				if (settings.IsValueRequest())
				{
					return this.Delimiter.GetText();
				}
				this.Delimiter.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseContentDisposition"))
			{
				if (settings.IsValueRequest())
				{
					return responseContentDisposition.GetText();
				}
				responseContentDisposition.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("ResponseContentEncoding"))
			{
				if (settings.IsValueRequest())
				{
					return this.Bucket.GetText();
				}
				this.Bucket.Set(settings.AsRawText());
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
			// StorageClass is stored in ErrorCount; 2 selects reduced redundancy for uploads and
			// copies.
			if (settings.Is("StorageClass"))
			{
				if (settings.IsValueRequest())
				{
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ErrorCount, 361, 356);
				}
				ErrorCount = settings.AsInt();
				return "";
			}
			// PartNumberMarker and MaxParts live in the base ContentMd5 and Owner fields that
			// ListParts reads.
			if (settings.Is("PartNumberMarker"))
			{
				if (settings.IsValueRequest())
				{
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", this.ContentMd5.GetText(), 336, 375);
				}
				this.ContentMd5.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("MaxParts"))
			{
				if (settings.IsValueRequest())
				{
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", this.Owner.GetText(), 965, 994);
				}
				this.Owner.Set(settings.AsRawText());
				return "";
			}
			if (settings.Is("CopyPartRange"))
			{
				if (settings.IsValueRequest())
				{
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", copyPartRange.GetText(), 572, 539);
				}
				copyPartRange.Set(settings.AsRawText());
				return "";
			}
			// The three MD5 flags serve different actions: IncludeObjectMD5 is for PutObject,
			// IncludePartMD5 for UploadPart, and IncludeContentMD5 for custom requests with a
			// body. The first two make the upload source be read into memory.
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
			// Indexed prefix reads outside the stored range return empty text, and writes are
			// ignored.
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
					return tempPath.GetText();
				}
				tempPath.Set(settings.AsString());
				return "";
			}
			// DownloadTempFile is stored and then also passed to the base, since this branch has
			// no early return.
			if (settings.Is("DownloadTempFile"))
			{
				if (settings.IsValueRequest())
				{
					return downloadTempFile.GetText();
				}
				downloadTempFile.Set(settings.AsString());
			}
			return base.ApplyConfigProperty(settings);
		}

		/// <summary>
		/// Decodes the received bytes for XML parsing. When timeoutWaiter holds a non-empty value,
		/// decoding goes through timeoutWaiter and a leading Utf8Bom sequence is skipped; otherwise
		/// platform text decoding is used.
		/// </summary>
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

		/// <summary>
		/// Takes a path from a FileWrapper created for tempPath, removes any file there through
		/// TryRemove, and returns only the path, which callers then write to.
		/// </summary>
		public void LoadTempFileInto(TextBuffer2 target)
		{
			FileWrapper file = FileWrapper.CreateForPath(tempPath.GetText());
			string path = file.GetPathOrFallback();
			file.TryRemove();
			target.Set(path);
		}

		/// <summary>
		/// The Fire methods forward to the listener and do nothing when the owner is not an
		/// IValueWriter.
		/// </summary>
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

		/// <summary>
		/// Each event override runs the base handling first and then mirrors the event to the
		/// listener when there is one.
		/// </summary>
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

		/// <summary>
		/// Three-byte sequence that GetResponseXml skips at the start of a response before
		/// decoding.
		/// </summary>
		protected internal static byte[] Utf8Bom = new byte[] {
		239,
		187,
		191};
	}
}
