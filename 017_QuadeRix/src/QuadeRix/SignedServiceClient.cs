/*
 * Signs and sends requests to a query-style web service, using one of three schemes picked by the
 * SignatureVersion property: "2" adds HmacSHA1 signing parameters to the query, "3" adds an
 * X-Amzn-Authorization header computed over a date, and "4" builds an AWS4-HMAC-SHA256
 * Authorization header from a canonical request. DoGet and SetStateValue each reset the shared
 * RequestSigner in config, call PrepareSignature, send the request, and then pass the response
 * either to CheckResponseErrors when it looks like XML or as raw bytes to the attached writer.
 * Credentials, API version, region, service name and signature version are kept in TextBuffer2
 * fields. Initialize resets those fields to defaults, and ApplyConfigProperty reads or writes them
 * by name. Every event and Send override forwards to the IDocumentWriter passed to the
 * constructor, and does nothing when none was given.
 */
using System;
using System.Collections;
using MelmeTro;
using QuadeRix;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Inherits the connection, config, headers and several TextBuffer2 fields (primaryBuffer,
	/// secondaryBuffer, tertiaryBuffer, fallbackBuffer, cacheBuffer) from MelmeTroSessionState.
	/// This class gives them these roles: primaryBuffer holds the API version, secondaryBuffer the
	/// error-code path, tertiaryBuffer the signature date, fallbackBuffer the region and
	/// cacheBuffer the service name.
	/// </summary>
	internal sealed class SignedServiceClient : MelmeTroSessionState
	{
		#region Variable Declartions ...
		
		private const int ServiceErrorCode = 159;
		
		// The signature versions that a service can use.
		private const string SignatureVersion2 = "2";
		private const string SignatureVersion3 = "3";
		private const string SignatureVersion4 = "4";
		
		// This error code 601 represents the error condition when the component itself throws the error exception due to property validation
		private const int PropertyErrorCode = 601;
		
		/// <summary>
		/// Path looked up in a parsed XML response to find the error message text, read together
		/// with the error-code path in secondaryBuffer by CheckResponseErrors.
		/// </summary>
		private TextBuffer2 errorMessagePath;
		
		/// <summary>
		/// Holds the extra request header text given to SetPayload, one "Name: value" per line.
		/// Version 3 signing rewrites it, and version 4 parses it to seed the signed header list.
		/// </summary>
		private TextBuffer2 payloadBuffer;
		
		/// <summary>
		/// Primary holds the access key id, Secondary the secret key, and Tertiary the signature
		/// version text ("2", "3" or "4") that selects the signing branch.
		/// </summary>
		private StreamAdapter.StreamBuffers signingBuffers;
		
		#endregion	


		#region Constructors and Destructors...

		public SignedServiceClient(object aa, object ac):base(aa, ac)
		{
			// Every buffer has to exist before Initialize runs below, because Initialize skips any
			// buffer that is still null and would leave it without its default.
			signingBuffers = new StreamAdapter.StreamBuffers();
			connection = null;
			headers = new ElementList();
			config = new RequestSigner();
			
			
			bool ae;
			signingBuffers.Primary = new TextBuffer2();
			signingBuffers.Secondary = new TextBuffer2();
			primaryBuffer = new TextBuffer2();
			secondaryBuffer = new TextBuffer2();
			errorMessagePath = new TextBuffer2();
			signingBuffers.Tertiary = new TextBuffer2();
			tertiaryBuffer = new TextBuffer2();
			fallbackBuffer = new TextBuffer2();
			cacheBuffer = new TextBuffer2();
			payloadBuffer = new TextBuffer2();
			// The first constructor argument becomes the output sink only if it implements
			// IDocumentWriter; otherwise connection stays null and all forwarding overrides do
			// nothing.
			ae = !(aa is IDocumentWriter);
			if (!ae) 
			{
				connection = (IDocumentWriter)aa;
			}
						
			// isReady backs the IncludeParametersInRequestURI property; when false, SetStateValue
			// posts to the URL as given instead of having config build one.
			hasListener = true;
			isReady = false;
			try 
			{
				// A ConnectionException thrown while applying the defaults is ignored, so
				// construction always completes.
				this.Initialize();
			}
			catch (ConnectionException) 
			{
			}
		}

		#endregion	
		
		
		#region Public Methods...

		/// Adds a URL parameter.
		public void AddParameter(string aa, string ac)
		{
			// Stores a NameValuePair in the shared headers list. PrepareSignature hands the list
			// to config, and AppendParameters writes it into the version 4 canonical query, so
			// parameters must be added before the request call; Initialize replaces the list and
			// discards them.
			SessionHandler.AddToList<System.Collections.ArrayList, object>(headers, new NameValuePair(aa, ac), 496, 405);
		}

		/// The URL Parameters.
		public ElementList CommitMemory()
		{
			// Returns the live headers list itself, so changes made through the result affect the
			// next request.
			System.Collections.ArrayList aa = headers;
			return (ElementList)aa;
		}

		/// The URL Parameters.
		public void Parameters(ElementList aa)
		{
			headers = aa;
		}

		/// Sets the AWSAccessKeyId property.
		public int SetAccessKeyId(string aa)
		{
			int ac = 0;
			// Normalize is applied only to the access key, and this setter always returns 0,
			// unlike the other setters, which return the result of Set.
			signingBuffers.Primary.Set(aa);
			signingBuffers.Primary.Normalize();
			int ad = ac;
			return ad;
		}
		
		
		/// Sets the AWSSecretAccessKey property.
		public int SetSecretKey(string aa)
		{
			int ac = signingBuffers.Secondary.Set(aa);
			return ac;
		}

		/// Sets the APIVersion property.
		public int SetApiVersion(string aa)
		{
			int ac = primaryBuffer.Set(aa);
			return ac;
		}

		/// Sets the Region property.
		public int ContainsKey(string aa)
		{
			int ac = fallbackBuffer.Set(aa);
			return ac;
		}

		/// Sets the ServiceName property.
		public int SetServiceName(string aa)
		{
			int ac = cacheBuffer.Set(aa);
			return ac;
		}

		/// Gets the AWSAccessKeyId property.
		public string AccessKeyId()
		{
			System.IConvertible aa = signingBuffers.Primary.GetText();
			return (string)aa;
		}
		
		
		/// Gets the AWSSecretAccessKey property.
		public string SecretKey()
		{
			System.IConvertible aa = signingBuffers.Secondary.GetText();
			return (string)aa;
		}

		/// Gets the APIVersion property.
		public string ApiVersion()
		{
			System.Collections.IEnumerable aa = primaryBuffer.GetText();
			return aa as string;
		}

		/// Gets the Region property.
		public string Region()
		{
			object aa = fallbackBuffer.GetText();
			return aa as string;
		}

		/// Gets the ServiceName property.
		public string ServiceName()
		{
			object aa = cacheBuffer.GetText();
			return (string)aa;
		}

		/// Sets the additional request headers.
		public void SetPayload(string aa)
		{
			// Passes the text to SetOtherHeaders at once and also keeps a copy, because version 3
			// signing reads it back through Payload and version 4 parses it in BuildAuthorization.
			SetOtherHeaders(aa);
			payloadBuffer.Set(aa);
		}

		/// Gets the additional request headers.
		public string Payload()
		{
			System.IComparable<string> aa = payloadBuffer.GetText();
			return (string)aa;
		}

		/// <summary>
		/// Restores defaults: content type empty, signer state cleared, keys cleared, signature
		/// version "2", API version "2009-04-15", error code and message paths under
		/// /Response/Errors/Error, region "us-east-1", no signature date, and an empty parameter
		/// list.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			SetContentType("");
			bool aa = config == null;
			if (!aa) 
			{
				config.ResetAll();
			}
			
			aa = signingBuffers.Primary == null;
			if (!aa) 
			{
				signingBuffers.Primary.Clear();
			}
			
			aa = signingBuffers.Secondary == null;
			if (!aa) 
			{
				signingBuffers.Secondary.Clear();
			}
			
			aa = signingBuffers.Tertiary == null;
			if (!aa) 
			{
				signingBuffers.Tertiary.Set("2");
			}
			
			aa = primaryBuffer == null;
			if (!aa) 
			{
				primaryBuffer.Set("2009-04-15");
			}
			
			aa = secondaryBuffer == null;
			if (!aa) 
			{
				secondaryBuffer.Set("/Response/Errors/Error/Code");
			}
			
			aa = errorMessagePath == null;
			if (!aa) 
			{
				errorMessagePath.Set("/Response/Errors/Error/Message");
			}
			
			aa = fallbackBuffer == null;
			if (!aa) 
			{
				fallbackBuffer.Set("us-east-1");
			}
			
			aa = tertiaryBuffer == null;
			if (!aa) 
			{
				tertiaryBuffer.Clear();
			}
			
			headers = new ElementList();
		}

		/// <summary>
		/// Adds the URL parameters and the Version pair to config, then adds signing data for the
		/// version held in signingBuffers.Tertiary: aa is the HTTP method and ac the URL. Any
		/// version text other than "2", "3" or "4" adds no signing data. Always returns 0.
		/// </summary>
		private int PrepareSignature(string aa, string ac)
		{
			int ad = 0;
			config.AddNameValuePairs(CommitMemory());
			config.AddPair("Version", primaryBuffer.GetText());
			object ae, af, ag, ah, ai;
			int aj;
			bool al = !signingBuffers.Tertiary.IsEqual("2");
			// Version 2 puts the key id, SignatureVersion, SignatureMethod, secret key and
			// timestamp into config; the signed query itself is built later by BuildGetRequest or
			// BuildPostSignature.
			if (!al) 
			{
				config.AddPair("AWSAccessKeyId", signingBuffers.Primary.GetText());
				config.AddPair("SignatureVersion", "2");
				config.AddPair("SignatureMethod", "HmacSHA1");
				config.LoadSecretKey(SecretKey());
				config.AddTimestamp();
			}
			else 
			{
				al = !signingBuffers.Tertiary.IsEqual("3");
				if (!al) 
				{
					ae = new TextBuffer2();
					af = new TextBuffer2();
					// An empty SignatureDate makes RequestSigner.SetUnixTimestamp produce the date
					// text; otherwise the configured date is used unchanged, and that same text is
					// both signed and sent in the Date header.
					al = !(tertiaryBuffer.GetLength() == 0);
					if (!al) 
					{
						RequestSigner.SetUnixTimestamp((TextBuffer2) ae, 0L);
					}
					else 
					{
						(ae as TextBuffer2).Set(tertiaryBuffer.GetText());
					}
					
					// The version 3 signature is an HMAC-SHA256 of the date text keyed with the
					// secret key.
					config.ComputeHmac(signingBuffers.Secondary, (TextBuffer2) ae, "SHA-256", (TextBuffer2) af);
					ag = new TextBuffer2();
					ah = new TextBuffer2();
					(ag as TextBuffer2).Set("X-Amzn-Authorization: AWS3-HTTPS AWSAccessKeyId=");
					(ag as TextBuffer2).Append(signingBuffers.Primary.GetText());
					((TextBuffer2) ag).Append(", Algorithm=HmacSHA256, Signature=");
					((TextBuffer2) ag).Append((af as TextBuffer2).GetText());
					(ag as TextBuffer2).Append(SessionBase.NewLine);
					(ag as TextBuffer2).Append("Date: ");
					((TextBuffer2) ag).Append(((TextBuffer2) ae).GetText());
					((TextBuffer2) ah).Set(RemoveSignatureHeaders(this.Payload()));
					// Any earlier X-Amzn-Authorization and Date lines were stripped above, so
					// signing twice replaces the header lines instead of stacking duplicates; the
					// new lines go after the remaining headers, with a NewLine added only when one
					// is missing.
					al = !(((TextBuffer2) ah).GetLength() == 0);
					if (!al) 
					{
						this.SetPayload(((TextBuffer2) ag).GetText());
					}
					else 
					{
						al = (ah as TextBuffer2).EndsWith(SessionBase.NewLine);
						if (!al) 
						{
							((TextBuffer2) ah).Append(SessionBase.NewLine);
						}
						
						((TextBuffer2) ah).Append(((TextBuffer2) ag).GetText());
						this.SetPayload((ah as TextBuffer2).GetText());
					}
					
				}
				else 
				{
					al = !signingBuffers.Tertiary.IsEqual("4");
					if (!al) 
					{
						ai = new TextBuffer2();
						// Version 4 builds the whole Authorization value from the method and URL
						// and sets it as the request's authorization.
						BuildAuthorization(aa, ac, (TextBuffer2) ai);
						SetAuthorization((ai as TextBuffer2).GetText());
					}
					
				}
				
			}
			
			SetStartByte(0L);
			aj = ad;
			return aj;
		}

		public override void DoGet(string aa)
		{
			object ac = new TextBuffer2();
			object ad = new TextBuffer2();
			System.Exception ae;
			object af, ag;
			bool ah;
			bool ai = !(primaryBuffer.GetLength() == 0);
			if (!ai) 
			{
				// The API version is required on GET before any signing work, and a missing one is
				// reported with the property-validation code.
				throw new ConnectionException(601, "You must specify the APIVersion.");
			}
			
			config.ResetAll();
			(ac as TextBuffer2).Set(aa);
			// The query string of the URL is parsed into config, so its parameters take part in
			// version 2 signing together with the ones added by AddParameter.
			config.ParseQuery((ac as TextBuffer2));
			this.PrepareSignature("GET", aa);
			// Version 4 requests the URL exactly as given, because its signature is in the
			// Authorization header; the other versions request the URL rebuilt by config with the
			// signing parameters.
			ai = !signingBuffers.Tertiary.IsEqual("4");
			if (!ai) 
			{
				(ad as TextBuffer2).Set((ac as TextBuffer2).GetText());
			}
			else 
			{
				config.BuildGetRequest(((TextBuffer2) ac).GetText(), (TextBuffer2) ad);
			}
			
			this.SetUrl((ad as TextBuffer2).GetText());
			ae = null;
			try 
			{
				// A ConnectionException from the request is held back so the response body can
				// still be checked and passed on before it is rethrown.
				DoRequest(1);
			}
			catch (ConnectionException aj) 
			{
				af = aj;
				ae = af as ConnectionException;
			}
			
			ag = new TextBuffer2();
			(ag as TextBuffer2).Set(this.GetResponseContentType());
			ah = TextHelper2.Contains2<string, string>(EncodingHelper.DecodePlatformText(GetResponseBody()), "<?xml", 387, 443);
			// The response counts as XML if its content type contains "xml" or its body contains
			// "<?xml"; XML goes to CheckResponseErrors, anything else goes out through SendBytes.
			ai = ((TextBuffer2) ag).IndexOf("xml") < 0 && !ah;
			if (!ai) 
			{
				// If the body holds a service error, CheckResponseErrors throws here, and that
				// error replaces any transport exception held in ae.
				CheckResponseErrors();
			}
			else 
			{
				SendBytes(GetResponseBody());
			}
			
			ai = (object) ae as ConnectionException == null;
			if (!ai) 
			{
				throw (ConnectionException) (object) ae;
			}
			
		}

		public int SetStateValue(string aa)
		{
			int ac = 0;
			object ad = new TextBuffer2();
			config.ResetAll();
			// Signing runs before the post body is set below, so for version 4 the
			// x-amz-content-sha256 hash covers only post data that was set before this call.
			PrepareSignature("POST", aa);
			object ae, af;
			System.Exception ag;
			System.IConvertible ah;
			int ai;
			// For versions other than 4, config writes the signed form body into ad; for version
			// 4, ad stays empty.
			bool aj = signingBuffers.Tertiary.IsEqual("4");
			if (!aj) 
			{
				config.BuildPostSignature(aa, ad as TextBuffer2);
			}
			
			ae = null;
			try 
			{
				// The generated body and the form-urlencoded content type are used only when no
				// content type has been set, so a body and type chosen by the caller win.
				aj = !(EncodeStream.GetLength<string>(GetContentType(), 589, 634) == 0);
				if (!aj) 
				{
					SetPostData(((TextBuffer2) ad).ToBytes());
					this.SetContentType("application/x-www-form-urlencoded");
				}
				
				aj = isReady;
				if (!aj) 
				{
					Post(aa);
				}
				else 
				{
					af = new TextBuffer2();
					// With IncludeParametersInRequestURI on, config builds the URL that is
					// actually posted to from aa.
					config.BuildRequest(aa, (TextBuffer2) af, "POST");
					Post(((TextBuffer2) af).GetText());
				}
				
			}
			catch (ConnectionException al) 
			{
				ag = al;
				ae = (object) ag as ConnectionException;
			}
			
			ah = this.GetResponseContentType();
			// Response handling matches DoGet: XML goes to error checking, any other body goes raw
			// to the writer, and a held transport exception is rethrown last.
			aj = ConnectionHandlerBase2.IndexOf2<string, string>((object) ah as string, "xml", 431, 455) < 0 && !TextHelper2.Contains2<string, string>(EncodingHelper.DecodePlatformText(GetResponseBody()), "<?xml", 563, 523);
			if (!aj) 
			{
				CheckResponseErrors();
			}
			else 
			{
				SendBytes(GetResponseBody());
			}
			
			aj = (ConnectionException) ae == null;
			if (!aj) 
			{
				throw ae as ConnectionException;
			}
			
			ai = ac;
			return ai;
		}

		/// <summary>
		/// Builds the version 4 Authorization value into ad for method aa and URL ac, and may also
		/// reset the extra headers through SetOtherHeaders. It parses the stored header text, adds
		/// the date, service version and content-hash headers, builds the canonical request and
		/// string to sign, and derives the signing key by HMAC chaining. Always returns 0.
		/// </summary>
		private int BuildAuthorization(string aa, string ac, TextBuffer2 ad)
		{
			int ae;
			object af, ag, ah, ai, aj;
			int al, an;
			object ao;
			int ap;
			object aq, @as;
			int at;
			object au, av, aw, ax, ay, az, ba, bc, bf, bh, bi, bj, bk, bm;
			int bn;
			bool bp = !(cacheBuffer.GetLength() == 0);
			if (!bp) 
			{
				throw new ConnectionException(601, "ServiceName must be set.");
			}
			
			ae = 0;
			af = new StringList();
			ag = new StringList();
			ah = new TextBuffer2();
			ParseHeaders(payloadBuffer.GetText(), (StringList) af, (StringList) ag);
			ai = new TextBuffer2();
			aj = new TextBuffer2();
			// SetAmzDate fills ai with text for the Date header and aj with the x-amz-date value;
			// aj also supplies the credential-scope date and the second line of the string to
			// sign.
			RequestSigner.SetAmzDate(ai as TextBuffer2, (TextBuffer2) aj);
			al = ((StringList) af).IndexOf("Date");
			bp = !(al == - 1);
			if (!bp) 
			{
				((StringList) af).Add("Date");
				((StringList) ag).Add(((TextBuffer2) ai).GetText());
			}
			
			// If the caller already supplied x-amz-date, its value replaces the generated one in
			// aj, so the signature, the scope and the sent header all use the same timestamp.
			an = ((StringList) af).IndexOf("x-amz-date");
			bp = !(an == - 1);
			if (!bp) 
			{
				((StringList) af).Add("x-amz-date");
				((StringList) ag).Add((aj as TextBuffer2).GetText());
			}
			else 
			{
				(aj as TextBuffer2).Set(((StringList) ag).Get(an));
			}
			
			// The service version header name comes from the service name, so for a service named
			// "abc" it is "x-amz-abc-version". It is added from ApiVersion only when the caller
			// did not supply it.
			ao = new TextBuffer2();
			((TextBuffer2) ao).Append("x-amz-");
			(ao as TextBuffer2).Append(this.ServiceName());
			(ao as TextBuffer2).Append("-version");
			ap = ((StringList) af).IndexOf((ao as TextBuffer2).GetText());
			bp = !(ap == - 1);
			if (!bp) 
			{
				bp = !(((SessionBase)this).AddSignedElementId(ApiVersion()) == 0);
				if (!bp) 
				{
					throw new ConnectionException(601, "Please set APIVersion property.");
				}
				
				((StringList) af).Add(((TextBuffer2) ao).GetText());
				((StringList) ag).Add(ApiVersion());
			}
			
			aq = new TextBuffer2();
			((TextBuffer2) aq).SetBytes(this.GetPostData());
			// The content hash is taken over the current post data and is added as the
			// x-amz-content-sha256 header, and it is also the last line of the canonical request.
			this.HashHex(aq as TextBuffer2, ah as TextBuffer2);
			((StringList) af).Add("x-amz-content-sha256");
			((StringList) ag).Add((ah as TextBuffer2).GetText());
			// The headers are joined as "name:value" lines and sent through SetOtherHeaders at
			// this point, before host and Content-Type are added below, so those two are signed
			// but not added to this header text.
			@as = new TextBuffer2();
			at = 0;
			while (at < (af as StringList).Count())
			{
				bp = at <= 0;
				if (!bp) 
				{
					((TextBuffer2) @as).Append(SessionBase.NewLine);
				}
				
				(@as as TextBuffer2).Append(((StringList) af).Get(at));
				(@as as TextBuffer2).Append(":");
				(@as as TextBuffer2).Append(((StringList) ag).Get(at));
				at++;
			}
			
			this.SetOtherHeaders((@as as TextBuffer2).GetText());
			au = new TextBuffer2();
			av = new TextBuffer2();
			aw = new TextBuffer2();
			this.SplitUrl(ac, au as TextBuffer2, (TextBuffer2) av, (TextBuffer2) aw);
			this.AppendParameters((TextBuffer2) aw);
			// The leading "/" is dropped because the canonical request already writes "\n/" before
			// the path, so "/a/b" appears as "/a/b" and not "//a/b".
			bp = !(av as TextBuffer2).StartsWith("/");
			if (!bp) 
			{
				((TextBuffer2) av).DropLeading(1);
			}
			
			ax = new TextBuffer2();
			((TextBuffer2) ax).Append(aa);
			((TextBuffer2) ax).Append("\n/");
			(ax as TextBuffer2).Append(((TextBuffer2) av).GetText());
			(ax as TextBuffer2).Append("\n");
			(ax as TextBuffer2).Append(((TextBuffer2) aw).GetText());
			(ax as TextBuffer2).Append("\n");
			((StringList) af).Add("host");
			((StringList) ag).Add(((TextBuffer2) au).GetText());
			// Content-Type is signed only for POST, only when a content type is set, and only if
			// the caller's headers do not already carry one.
			bp = this.CompareOrdinal(aa, "POST") != 0 || ((SessionBase)this).AddSignedElementId(this.GetContentType()) <= 0 || !((af as StringList).IndexOf("Content-Type") == - 1);
			if (!bp) 
			{
				((StringList) af).Add("Content-Type");
				((StringList) ag).Add(this.GetContentType());
			}
			
			// Sorts the names and values by name so the canonical headers and the SignedHeaders
			// list come out in a fixed order. Names are lowercased only later, inside the loop, but
			// the sort compares them in lowercase.
			this.SortHeaders((af as StringList), (ag as StringList));
			// ay collects the lowercased names separated by ";" for SignedHeaders; each canonical
			// header line is the lowercased name, a colon, and the value with spaces trimmed from
			// both ends.
			ay = new TextBuffer2();
			at = 0;
			while (at < ((StringList) af).Count())
			{
				az = new TextBuffer2();
				ba = new TextBuffer2();
				((TextBuffer2) az).Set((af as StringList).Get(at));
				((TextBuffer2) ba).Set((ag as StringList).Get(at));
				((TextBuffer2) az).ToLower();
				((TextBuffer2) ba).TrimChar(' ');
				((TextBuffer2) ax).Append(((TextBuffer2) az).GetText());
				((TextBuffer2) ax).Append(":");
				(ax as TextBuffer2).Append(((TextBuffer2) ba).GetText());
				(ax as TextBuffer2).Append("\n");
				bp = ((TextBuffer2) ay).GetLength() <= 0;
				if (!bp) 
				{
					((TextBuffer2) ay).Append(";");
				}
				
				((TextBuffer2) ay).Append(((TextBuffer2) az).GetText());
				at++;
			}
			
			((TextBuffer2) ax).Append("\n");
			((TextBuffer2) ax).Append((ay as TextBuffer2).GetText());
			((TextBuffer2) ax).Append("\n");
			((TextBuffer2) ax).Append(((TextBuffer2) ah).GetText());
			// The string to sign is the algorithm name, the x-amz-date value, the scope
			// "date/region/service/aws4_request", and the hash of the canonical request, each on
			// its own line.
			bc = new TextBuffer2();
			(bc as TextBuffer2).Append("AWS4-HMAC-SHA256\n");
			(bc as TextBuffer2).Append(((TextBuffer2) aj).GetText());
			((TextBuffer2) bc).Append("\n");
			// bh keeps the first 8 characters of the x-amz-date value; that prefix begins the
			// scope and is the first message in the key chain.
			bf = new TextBuffer2();
			bh = new TextBuffer2();
			(bh as TextBuffer2).Set(((TextBuffer2) aj).GetText());
			(bh as TextBuffer2).KeepRange(0, 8);
			(bf as TextBuffer2).Set(((TextBuffer2) bh).GetText());
			((TextBuffer2) bf).Append("/");
			(bf as TextBuffer2).Append(this.Region());
			((TextBuffer2) bf).Append("/");
			(bf as TextBuffer2).Append(this.ServiceName());
			((TextBuffer2) bf).Append("/aws4_request");
			((TextBuffer2) bc).Append(((TextBuffer2) bf).GetText());
			(bc as TextBuffer2).Append("\n");
			bi = new TextBuffer2();
			this.HashHex((TextBuffer2) ax, (TextBuffer2) bi);
			(bc as TextBuffer2).Append((bi as TextBuffer2).GetText());
			// Derives the signing key by HMAC-SHA256 chaining: the key "AWS4" plus the secret
			// signs the date, each result then keys the next step over region, service and
			// "aws4_request", and the final key signs the string to sign.
			bj = new TextBuffer2();
			bk = new TextBuffer2();
			(bj as TextBuffer2).Append("AWS4");
			((TextBuffer2) bj).Append(SecretKey());
			// SetRange copies the previous result by its length, so the binary HMAC output is
			// carried whole into the next step's key.
			this.Hmac(bj as TextBuffer2, (bh as TextBuffer2).GetText(), (TextBuffer2) bk);
			((TextBuffer2) bj).SetRange(((TextBuffer2) bk).GetText(), ((TextBuffer2) bk).GetLength());
			this.Hmac((TextBuffer2) bj, Region(), (TextBuffer2) bk);
			(bj as TextBuffer2).SetRange(((TextBuffer2) bk).GetText(), (bk as TextBuffer2).GetLength());
			this.Hmac((TextBuffer2) bj, ServiceName(), (TextBuffer2) bk);
			(bj as TextBuffer2).SetRange(((TextBuffer2) bk).GetText(), ((TextBuffer2) bk).GetLength());
			this.Hmac((TextBuffer2) bj, "aws4_request", (TextBuffer2) bk);
			(bj as TextBuffer2).SetRange((bk as TextBuffer2).GetText(), ((TextBuffer2) bk).GetLength());
			this.Hmac((TextBuffer2) bj, ((TextBuffer2) bc).GetText(), (TextBuffer2) bk);
			bm = new TextBuffer2();
			this.ToHex((bk as TextBuffer2), (TextBuffer2) bm);
			// The header value takes the form "AWS4-HMAC-SHA256
			// Credential=keyid/scope,SignedHeaders=list,Signature=digest".
			ad.Set("AWS4-HMAC-SHA256 Credential=");
			ad.Append(AccessKeyId());
			ad.Append("/");
			ad.Append((bf as TextBuffer2).GetText());
			ad.Append(",SignedHeaders=");
			ad.Append(((TextBuffer2) ay).GetText());
			ad.Append(",Signature=");
			ad.Append((bm as TextBuffer2).GetText());
			bn = ae;
			return bn;
		}

		/// <summary>
		/// Splits URL aa into host (ac), path (ad) and query (ae) using a throwaway
		/// ISoapClientEngine. For a path "/a/b?x=1" the "?" is at index 4, so ad becomes "/a/b" and
		/// ae becomes "x=1". ae is left untouched when there is no "?". Always returns 0.
		/// </summary>
		private int SplitUrl(string aa, TextBuffer2 ac, TextBuffer2 ad, TextBuffer2 ae)
		{
			int af = 0;
			ISoapClientEngine ag = new ISoapClientEngine(null, new object());
			ag.SetUrl(aa);
			ac.Set(ag.GetHost());
			ad.Set(ag.GetPath());
			int ah = ad.IndexOf("?");
			int ai;
			bool aj = ah == - 1;
			if (!aj) 
			{
				ae.CopyFrom(ad);
				ad.KeepRange(0, ah);
				ae.RemoveFirst(ah + 1);
			}
			
			ai = af;
			return ai;
		}

		/// <summary>
		/// Appends each parameter from the headers list as key=value to query buffer aa, putting
		/// "&amp;" before each one whenever aa is already non-empty. For example, "x=1" plus a
		/// parameter a with value b gives "x=1&amp;a=b".
		/// </summary>
		private void AppendParameters(TextBuffer2 aa)
		{
			int ac = 0;
			while (ac < headers.GetCount())
			{
				object ad = (NameValuePair) headers.GetItem(ac);
				bool ae = aa.GetLength() <= 0;
				if (!ae) 
				{
					aa.Append("&");
				}
				
				aa.Append(((NameValuePair) ad).GetKey());
				aa.Append("=");
				aa.Append(((NameValuePair) ad).GetValue());
				ac++;
			}
			
		}

		/// <summary>
		/// Splits header text aa into names (ac) and values (ad) at the first colon of each
		/// non-empty line, trimming both sides, so "a: b:c" gives name "a" and value "b:c". A line
		/// without a colon is added whole as both name and value. The two lists stay index-aligned.
		/// Always returns 0.
		/// </summary>
		private int ParseHeaders(string aa, StringList ac, StringList ad)
		{
			int ae = 0;
			object af = new StringList();
			object ag = new TextBuffer2();
			object ah = new TextBuffer2();
			SplitIntoList(aa, SessionBase.NewLine, (StringList) af);
			int ai = 0;
			while (ai < (af as StringList).Count())
			{
				((TextBuffer2) ag).Set((af as StringList).Get(ai));
				(ah as TextBuffer2).Set((af as StringList).Get(ai));
				int aj = ((TextBuffer2) ag).IndexOfChar(':');
				bool an = aj == - 1;
				if (!an) 
				{
					((TextBuffer2) ag).KeepRange(0, aj);
					((TextBuffer2) ah).RemoveFirst(aj + 1);
					(ag as TextBuffer2).Trim();
					((TextBuffer2) ah).Trim();
				}
				
				ac.Add(((TextBuffer2) ag).GetText());
				ad.Add(((TextBuffer2) ah).GetText());
				ai++;
			}
			
			int al = ae;
			return al;
		}

		/// <summary>
		/// Clears ad and fills it with the pieces of aa split on separator ac, skipping zero-length
		/// pieces, so blank lines and a trailing separator add no entries.
		/// </summary>
		public static void SplitIntoList(string aa, string ac, StringList ad)
		{
			ad.Clear();
			string[] ae = EncodingHelper.SplitTextDefault(aa, ac);
			int af = 0;
			while (af < ae.Length)
			{
				bool ag = EncodeStream.GetLength<string>(ae[af], 342, 353) <= 0;
				if (!ag) 
				{
					ad.Add(ae[af]);
				}
				
				af++;
			}
			
		}
		
		/// <summary>
		/// Returns the header text without any X-Amzn-Authorization or Date lines.
		/// </summary>
		private string RemoveSignatureHeaders(string aa)
		{
			StringList ac = new StringList();
			TextBuffer2 ad = new TextBuffer2();
			SplitIntoList(aa, SessionBase.NewLine, ac);
			int ae = 0;
			while (ae < ac.Count())
			{
				TextBuffer2 af = new TextBuffer2();
				af.Set(ac.Get(ae));
				// A line is dropped when it begins with either prefix; kept lines are joined again
				// with NewLine, with no separator before the first.
				bool ag = af.StartsWith("X-Amzn-Authorization:") || af.StartsWith("Date:");
				if (!ag) 
				{
					if (ad.GetLength() > 0) 
					{
						ad.Append(SessionBase.NewLine);
					}
					
					ad.Append(ac.Get(ae));
				}
				
				ae++;
			}
			
			return ad.GetText();
		}

		/// <summary>
		/// Sorts names aa and values ac in place by comparing each pair of positions and swapping
		/// both lists together, so every value stays with its name. For example, "x-amz-date",
		/// "Date", "host" sort to "Date", "host", "x-amz-date". Always returns 0.
		/// </summary>
		private int SortHeaders(StringList aa, StringList ac)
		{
			int ad = 0;
			object ae = new TextBuffer2();
			object af = new TextBuffer2();
			object ag = new TextBuffer2();
			object ah = new TextBuffer2();
			int ai = 0;
			while (ai < aa.Count() - 1)
			{
				int aj = ai + 1;
				while (aj < aa.Count())
				{
					((TextBuffer2) ae).Set(aa.Get(ai));
					((TextBuffer2) af).Set(aa.Get(aj));
					(ag as TextBuffer2).Set(ac.Get(ai));
					(ah as TextBuffer2).Set(ac.Get(aj));
					bool an = RequestSigner.CompareStrings2((ae as TextBuffer2).GetText().ToLowerInvariant(), (af as TextBuffer2).GetText().ToLowerInvariant()) <= 0;
					if (!an) 
					{
						aa.SetAt(ai, (af as TextBuffer2).GetText());
						aa.SetAt(aj, (ae as TextBuffer2).GetText());
						ac.SetAt(ai, ((TextBuffer2) ah).GetText());
						ac.SetAt(aj, ((TextBuffer2) ag).GetText());
					}
					
					aj++;
				}
				
				ai++;
			}
			
			int al = ad;
			return al;
		}

		/// <summary>
		/// Appends to ac the ToHex form of the SHA-256 digest of aa's text, encoded with the
		/// platform text encoding; any hashing failure becomes a ConnectionException with the
		/// property-validation code.
		/// </summary>
		private int HashHex(TextBuffer2 aa, TextBuffer2 ac)
		{
			int ad = 0;
			object ae = EncodingHelper.EncodePlatformText(aa.GetText());
			System.Array af = new byte[0];
			try 
			{
				af = CryptoHelper.ComputeHash("sha-256", (ae as byte[]));
			}
			catch (System.Exception) 
			{
				throw new ConnectionException(601, "Error when using hashing data with hash method 'sha-256'.");
			}
			
			object ah = new TextBuffer2();
			((TextBuffer2) ah).SetBytes((object) af as byte[]);
			this.ToHex((TextBuffer2) ah, ac);
			int ai = ad;
			return ai;
		}

		/// <summary>
		/// Converts aa's text to bytes with the platform encoding, passes them through
		/// EncodingHelper.ProcessWithModeFlag, and appends the result read as US-ASCII. It appends
		/// rather than replaces, so callers pass empty buffers.
		/// </summary>
		private int ToHex(TextBuffer2 aa, TextBuffer2 ac)
		{
			int ad = 0;
			object ae = EncodingHelper.EncodePlatformText(aa.GetText());
			System.Array af = EncodingHelper.ProcessWithModeFlag(8, ae as byte[], false);
			ac.Append(EncodingHelper.DecodeWithCharset((object) af as byte[], "US-ASCII"));
			int ag = ad;
			return ag;
		}
		
		/// <summary>
		/// Computes an HMAC-SHA256 of message ac keyed by aa's full content into ad. It copies the
		/// key and message first and clears ad, so the same buffers can be used as key and output
		/// on the next step of a chain.
		/// </summary>
		private void Hmac(TextBuffer2 aa, string ac, TextBuffer2 ad)
		{
			object ae = new TextBuffer2();
			object af = new TextBuffer2();
			(ae as TextBuffer2).SetRange(aa.GetText(), aa.GetLength());
			(af as TextBuffer2).Set(ac);
			ad.Clear();
			config.TryComputeHmac((TextBuffer2) ae, (TextBuffer2) af, "SHA-256", ad, false);
		}

		private int CheckResponseErrors()
		{
			// Checks an XML response for a service error and throws it as a ConnectionException.
			// Setting useMemoryStore before parsing makes the parsed document available through
			// memoryStore; if AddSignedElementId returns 0 for the body text, nothing is parsed
			// and 0 is returned.
			useMemoryStore = true;
			object aa = EncodingHelper.DecodeBytesToText(GetResponseBody());
			object ac;
			int ad;
			bool ae = !(((SessionBase)this).AddSignedElementId(aa as string) == 0);
			if (!ae) 
			{
				ad = 0;
			}
			else 
			{
				memoryStore.Reset();
				memoryStore.Parse((string) aa, true);
				ac = new TextBuffer2();
				// The configured code and message paths are tried first, and together they give
				// "Code:Msg". If only a message is found, the text has no colon, and if only a
				// code is found, it ends with ":".
				ae = secondaryBuffer.GetLength() <= 0 || !memoryStore.HasPath(secondaryBuffer.GetText());
				if (!ae) 
				{
					memoryStore.SelectPath(secondaryBuffer.GetText());
					(ac as TextBuffer2).Set(memoryStore.GetValue());
					((TextBuffer2) ac).AppendChar(':');
				}
				
				ae = errorMessagePath.GetLength() <= 0 || !memoryStore.HasPath(errorMessagePath.GetText());
				if (!ae) 
				{
					memoryStore.SelectPath(errorMessagePath.GetText());
					(ac as TextBuffer2).Append(memoryStore.GetValue());
				}
				
				ae = (ac as TextBuffer2).GetLength() <= 0;
				if (!ae) 
				{
					throw new ConnectionException(601, ((TextBuffer2) ac).GetText());
				}
				
				// The fixed /Errors/Error paths are a fallback for responses without the /Response
				// wrapper. ac is always empty here, because any earlier text would already have
				// thrown, so the Append below cannot mix in old text.
				ae = !memoryStore.HasPath("/Errors/Error/Code");
				if (!ae) 
				{
					memoryStore.SelectPath("/Errors/Error/Code");
					((TextBuffer2) ac).Set(memoryStore.GetValue());
					((TextBuffer2) ac).AppendChar(':');
				}
				
				ae = !memoryStore.HasPath("/Errors/Error/Message");
				if (!ae) 
				{
					memoryStore.SelectPath("/Errors/Error/Message");
					(ac as TextBuffer2).Append(memoryStore.GetValue());
				}
				
				ae = ((TextBuffer2) ac).GetLength() <= 0;
				if (!ae) 
				{
					throw new ConnectionException(601, ((TextBuffer2) ac).GetText());
				}
				
				// No error text was found under either set of paths, so the response is taken as
				// successful.
				ad = 0;
			}
			
			return ad;
		}

		/// <summary>
		/// Reads or writes a named property: when IsSet returns true the current value is returned;
		/// otherwise GetValue is stored and "" is returned. Names that are not handled here fall
		/// through to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet aa)
		{
			object ac;
			bool ad = !aa.IsName("APIVersion");
			if (!ad) 
			{
				ad = !aa.IsSet();
				if (!ad) 
				{
					ac = primaryBuffer.GetText();
				}
				else 
				{
					primaryBuffer.Set(aa.GetValue());
					ac = "";
				}
				
			}
			else 
			{
				ad = !aa.IsName("ErrorCodePath");
				if (!ad) 
				{
					ad = !aa.IsSet();
					if (!ad) 
					{
						ac = secondaryBuffer.GetText();
					}
					else 
					{
						secondaryBuffer.Set(aa.GetValue());
						ac = "";
					}
					
				}
				else 
				{
					ad = !aa.IsName("ErrorMessagePath");
					if (!ad) 
					{
						ad = !aa.IsSet();
						if (!ad) 
						{
							ac = errorMessagePath.GetText();
						}
						else 
						{
							errorMessagePath.Set(aa.GetValue());
							ac = "";
						}
						
					}
					else 
					{
						// SentHeaders and FullRequest need TransferredRequest on even to read
						// them; when IsSet is false they store nothing and return "".
						ad = !aa.IsName("SentHeaders");
						if (!ad) 
						{
							ad = IsTransferredRequest();
							if (!ad) 
							{
								throw new ConnectionException(601, "You must set TransferredRequest to On first.");
							}
							
							ad = !aa.IsSet();
							if (!ad) 
							{
								ac = EncodingHelper.DecodePlatformText(this.sentHeaderBytes);
							}
							else 
							{
								ac = "";
							}
							
						}
						else 
						{
							ad = !aa.IsName("FullRequest");
							if (!ad) 
							{
								ad = IsTransferredRequest();
								if (!ad) 
								{
									throw new ConnectionException(601, "You must set TransferredRequest to On first.");
								}
								
								ad = !aa.IsSet();
								if (!ad) 
								{
									// FullRequest is the sent header text followed directly by the
									// decoded post data.
									ac = PathAndCryptoSupport.Concat2<string, string>(EncodingHelper.DecodePlatformText(this.sentHeaderBytes), EncodingHelper.DecodePlatformText(this.GetRequestPostData()), 219, 252);
								}
								else 
								{
									ac = "";
								}
								
							}
							else 
							{
								ad = !aa.IsName("FullResponse");
								if (!ad) 
								{
									ad = !aa.IsSet();
									if (!ad) 
									{
										// FullResponse joins the status line, headers and decoded
										// body, with NewLine between them.
										string[] ae = new string[5];
										ae[0] = GetResponseStatus();
										ae[1] = SessionBase.NewLine;
										ae[2] = GetResponseHeaders();
										ae[3] = SessionBase.NewLine;
										ae[4] = EncodingHelper.DecodePlatformText(GetResponseBody());
										ac = MelmeTro.ScpportOps.DownloadFile.JoinStrings(ae, 551, 536);
									}
									else 
									{
										ac = "";
									}
									
								}
								else 
								{
									ad = !aa.IsName("SignatureVersion");
									if (!ad) 
									{
										ad = !aa.IsSet();
										if (!ad) 
										{
											ac = signingBuffers.Tertiary.GetText();
										}
										else 
										{
											signingBuffers.Tertiary.Set(aa.GetValue());
											ac = "";
										}
										
									}
									else 
									{
										ad = !aa.IsName("SignatureDate");
										if (!ad) 
										{
											ad = !aa.IsSet();
											if (!ad) 
											{
												ac = tertiaryBuffer.GetText();
											}
											else 
											{
												tertiaryBuffer.Set(aa.GetValue());
												ac = "";
											}
											
										}
										else 
										{
											ad = !aa.IsName("Region");
											if (!ad) 
											{
												ad = !aa.IsSet();
												if (!ad) 
												{
													ac = this.Region();
												}
												else 
												{
													ContainsKey(aa.GetValue());
													ac = "";
												}
												
											}
											else 
											{
												ad = !aa.IsName("ServiceName");
												if (!ad) 
												{
													ad = !aa.IsSet();
													if (!ad) 
													{
														ac = ServiceName();
													}
													else 
													{
														SetServiceName(aa.GetValue());
														ac = "";
													}
													
												}
												else 
												{
													// IncludeParametersInRequestURI maps to isReady,
													// which SetStateValue reads to decide whether config
													// builds the POST URL.
													ad = !aa.IsName("IncludeParametersInRequestURI");
													if (!ad) 
													{
														ad = !aa.IsSet();
														if (!ad) 
														{
															ac = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) isReady, 643, 654);
														}
														else 
														{
															isReady = aa.GetBoolValue();
															ac = "";
														}
														
													}
													else 
													{
														ac = base.ApplyConfigProperty(aa);
													}
													
												}
												
											}
											
										}
										
									}
									
								}
								
							}
							
						}
						
					}
					
				}
				
			}
			
			return (string) ac;
		}

		public override void OnError(int aa, string ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.SetHeader(aa, ac);
			}
			
		}

		/// <summary>
		/// Passes only the first three arguments to the writer.
		/// </summary>
		public override void OnMessageReceived(string aa, int ac, string ad, string ae)
		{
			bool af = connection == null;
			if (!af) 
			{
				this.connection.WriteField(aa, ac, ad);
			}
			
		}

		public override void OnRedirect(string aa, bool[] ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.WriteFlags(aa, ac);
			}
			
		}

		public override void OnClosed(int aa, string ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.SetPrefix(aa, ac);
			}
			
		}

		/// <summary>
		/// Header events are not forwarded once lastError is set; OnSetCookie follows the same
		/// rule.
		/// </summary>
		public override void OnHeader(string aa, string ac)
		{
			bool ad = connection == null || lastError != null;
			if (!ad) 
			{
				this.connection.WriteAttribute(aa, ac);
			}
			
		}

		public override void OnSetCookie(string aa, string ac, string ad, string ae, string af, bool ag)
		{
			bool ah = connection == null || lastError != null;
			if (!ah) 
			{
				this.connection.WriteElement(aa, ac, ad, ae, af, ag);
			}
			
		}

		public override void OnResult(int aa, string ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.SetRowText(aa, ac);
			}
			
		}

		public override void OnStatus(string aa, int ac, string ad)
		{
			bool ae = connection == null;
			if (!ae) 
			{
				this.connection.WriteIndexedField(aa, ac, ad);
			}
			
		}

		public override void SendBytes(byte[] aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteBytes(aa);
			}
			
		}

		public override void SendText(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteComment(aa);
			}
			
		}

		public override void SendMessage(string aa, string ac, string ad, bool ae)
		{
			bool af = connection == null;
			if (!af) 
			{
				this.connection.WriteOptionalField(aa, ac, ad, ae);
			}
			
		}

		/// <summary>
		/// Sends the text as the middle field, with empty strings around it and the flag set to
		/// false; SendSimpleRecord below does the same with WriteFlaggedPair.
		/// </summary>
		public override void SendNotice(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteOptionalField("", aa, "", false);
			}
			
		}

		public override void SendLine(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteText(aa);
			}
			
		}

		public override void SendList(string aa, string[] ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.WriteList(aa, ac);
			}
			
		}

		public override void SendOption(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteTitle(aa);
			}
			
		}

		public override void SendField(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteLabel(aa);
			}
			
		}

		public override void SendBlock(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteKey(aa);
			}
			
		}

		public override void SendPair(string aa, string ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.WritePair(aa, ac);
			}
			
		}

		public override void SendRecord(string aa, string ac, string ad, bool ae)
		{
			bool af = connection == null;
			if (!af) 
			{
				this.connection.WriteFlaggedPair(aa, ac, ad, ae);
			}
			
		}

		public override void SendSimpleRecord(string aa)
		{
			bool ac = connection == null;
			if (!ac) 
			{
				this.connection.WriteFlaggedPair("", aa, "", false);
			}
			
		}

		#endregion	


		/// <summary>
		/// Forwards the two strings to the writer's WriteRange when a writer is attached.
		/// </summary>
		public override void SendAttribute(string aa, string ac)
		{
			bool ad = connection == null;
			if (!ad) 
			{
				this.connection.WriteRange(aa, ac);
			}
		}

	}
	
}
