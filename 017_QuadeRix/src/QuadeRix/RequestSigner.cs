using System;
using System.Security.Cryptography;

using MelmeTro.help.mft;

namespace QuadeRix
{
	/// <summary>
	/// RequestSigner holds the query parameters of a request and signs them with an HMAC signature.
	/// </summary>
	internal sealed class RequestSigner : SessionBase
	{
		/* Signature hash modes */

		/// <summary>
		/// Signed using HMAC-SHA1.
		/// This is used if the hash mode's value is "0".
		/// </summary>
		public const int Sha1Mode = 0;

		/// <summary>
		/// Signed using HMAC-SHA256.
		/// This is used if the hash mode's value is "1".
		/// </summary>
		public const int Sha256Mode = 1;

		private const int ReservedErrorCode = 601;

		private const int CryptoUnavailableCode = 602;

		/* The encapsulated parameter names and values */
		private StringList names = new StringList();
		private TextBuffer2 secretKey = new TextBuffer2();
		private ConnectionError.ParameterStore values;
		private int hashMode;

		public RequestSigner() : base(new object())
		{
		}

		/* Accessors */ 
		
		/// <returns>the hash mode's value</returns>
		public int GetHashMode()
		{
			return hashMode;
		}
		
		/// <summary>
		/// Sets the hash mode to the given value
		/// </summary>
		public void SetHashMode(int mode)
		{
			hashMode = mode;
		}
		
		/* Public Interface */
		
		/// <summary>
		/// Adds the name-value pairs from an element list to this collection.
		/// </summary>
		public int AddNameValuePairs(ElementList pairs)
		{
			int result = 0;
			{
				int index = 0;
				while(index < pairs.GetCount())
				{
					NameValuePair pair = (NameValuePair) pairs.GetItem(index);
					names.q(pair.GetKey());
					values.t.q(pair.GetValue());
					index++;
				}
                
			}
			return result;
		}

		/// <summary>
		/// Adds a pair of lists to this collection, where the first list
		/// is a list of names, and the second is a list of values to associate with 
		/// the names.
		/// </summary>
		public int AddParameters(StringList nameList, StringList valueList)
		{
			int result = 0;
			{
				int index = 0;
				while(index < nameList.S())
				{
					names.q(nameList.G(index));
					values.t.q(valueList.G(index));
					index++;
				}
                
			}
			return result;
		}

		/// <summary>
		/// Sets the secret key from the given buffer.
		/// </summary>
		public int SignBytes(TextBuffer2 key)
		{
			int result = secretKey.bo(key);
			return result;
		}

		/// <summary>
		/// Sets the secret key from the given string.
		/// </summary>
		public int SetSecretKey(string key)
		{
			int result = secretKey.Set(key);
			return result;
		}

		/// <summary>
		/// Adds a name-value pair to the parameters being held by this
		/// object. There may be more than one value for a given name.
		/// </summary>
		/// <param name="name">
		/// The name for name-value pair.
		/// </param>
		/// <param name="value">
		/// The value for the name-value pair.
		/// </param>
		public int AddPair(string name, string value)
		{
			int result = 0;
			names.q(name);
			values.t.q(value);
			return result;
		}

		public int AddIntPair(string name, int value)
		{
			int result = 0;
			names.q(name);
			values.t.y(value);
			return result;
		}

		/// <summary>
		/// Sets the secret key.
		/// </summary>
		/// <param name="key">
		/// The secret key.
		/// </param> 
		public int LoadSecretKey(string key)
		{
			int result = secretKey.Set(key);
			return result;
		}

		/// <summary>
		/// Returns the secret key.
		/// </summary>
		public string GetSecretKey()
		{
			string key = secretKey.GetText();
			return (string) key;
		}

		/// <summary>
		/// Removes all parameters, the secret key and the hash mode.
		/// </summary>
		public int ResetAll()
		{
			names.w();
			values.t.w();
			secretKey.Reset();
			hashMode = 0;
			int result = 0;
			return result;
		}
		
		/// <summary>
		/// Removes all parameter names and values.
		/// </summary>
		public int ClearParameters()
		{
			names.w();
			values.t.w();
			int result = 0;
			return result;
		}

        /* Canonicalization and Signature computation  */

		/// <summary>
		/// Builds the string to sign and computes the signature.
		/// </summary>
		/// <param name="url">
		/// The URL of the query. Its host and path are used
		/// in generating the signature.
		/// </param>
		/// <param name="canonicalQuery">
		/// The canonical query string.
		/// </param>
		/// <param name="signature">
		/// Receives the computed signature.
		/// </param> 
		/// <param name="httpVerb">
		/// The HTTP verb -- GET or POST -- to be used when making the
		/// query. This is used in generating the signature.
		/// </param> 
		public int BuildSignature(string url, string canonicalQuery, TextBuffer2 signature, string httpVerb)
		{
			// The string to sign is the verb, host, path and canonical query, each on its own
			// line, so changing the order or the newline separators yields a different signature.
			object hmac = new TextBuffer2();
			object stringToSign = new TextBuffer2();
			object host = new TextBuffer2();
			object path = new TextBuffer2();

			((TextBuffer2) host).Set(url);

			// The scheme is stripped first so that the "/" found next starts the path and not the
			// slashes after the scheme.
			int index = ((TextBuffer2) host).IndexOf("://");
			if(index > -1)
			{
				((TextBuffer2) host).db(index + 3);
			}

			index = ((TextBuffer2) host).IndexOf("/");
			if(index > -1)
			{
				((TextBuffer2) path).bo((TextBuffer2) host);
				((TextBuffer2) path).db(index);
				((TextBuffer2) host).H(0, index);
			}

			if(((TextBuffer2) path).GetLength() == 0)
			{
				((TextBuffer2) path).Append("/");
			}

			((TextBuffer2) stringToSign).Set(httpVerb);
			((TextBuffer2) stringToSign).Append("\n");
			((TextBuffer2) stringToSign).Append(((TextBuffer2) host).GetText());
			((TextBuffer2) stringToSign).Append("\n");
			((TextBuffer2) stringToSign).Append(((TextBuffer2) path).GetText());
			((TextBuffer2) stringToSign).Append("\n");
			((TextBuffer2) stringToSign).Append(canonicalQuery);

			// Only a hash mode of 1 selects SHA-256; any other value, including modes never set,
			// falls back to SHA1.
			ComputeHmac(secretKey, (TextBuffer2) stringToSign, hashMode == 1 ? "SHA-256" : "SHA1", (TextBuffer2) hmac);
			int result = signature.Set(((TextBuffer2) hmac).GetText());
			return (result);
		}

		/// <summary>
		/// Computes an RFC 2104-compliant HMAC signature.
		/// </summary>
		/// <returns>
		/// The signature.
		/// </returns>
		public int ComputeHmac(TextBuffer2 key, TextBuffer2 data, string algorithm, TextBuffer2 result)
		{
			int length = TryComputeHmac(key, data, algorithm, result, true);
			return length;
		}

		/// <summary>
		/// When encode is true the raw HMAC bytes are unwrapped before being turned into text;
		/// ComputeHmac always passes true.
		/// </summary>
		public int TryComputeHmac(TextBuffer2 key, TextBuffer2 data, string algorithm, TextBuffer2 result, bool encode)
		{
			object hmac = new TextBuffer2();
			// Any failure while building or running the hash is reported as the crypto-unavailable
			// error, so key or data faults surface under that code as well.
			try
			{
				if(encode)
				{
					((TextBuffer2) hmac).Set(EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(HmacBase2.ComputeHmac(SocketConnectionBase.CreateHashAlgorithm<string>(algorithm, 997, 'ύ'), HmacBase2.NormalizeHmacKey(SocketConnectionBase.CreateHashAlgorithm<string>(algorithm, 873, '́'), key.ToArray()), data.ToArray()))));
				}
				else
				{
					((TextBuffer2) hmac).Set(EncodingHelper.DecodePlatformText(HmacBase2.ComputeHmac(SocketConnectionBase.CreateHashAlgorithm<string>(algorithm, 50, '\u001A'), HmacBase2.NormalizeHmacKey(SocketConnectionBase.CreateHashAlgorithm<string>(algorithm, 868, '͌'), key.ToArray()), data.ToArray())));
				}	    
			}
			catch(Exception)
			{
				throw new ConnectionException(CryptoUnavailableCode, "Cryptographic packages not available, unable to compute HMAC");
			}
 
			// The result buffer receives the text together with its length, and that length is
			// what this method returns.
			int length = result.k(((TextBuffer2) hmac).GetText(), ((TextBuffer2) hmac).GetLength());
			return length;
		}

		/* Private Interface */

		/// <summary>
		/// Sorts the encapsulated name-value pairs by name and writes them,
		/// encoded and separated by ampersands, to the given buffer.
		/// </summary>
		private int BuildCanonicalQuery(TextBuffer2 query)
		{
			int result = 0;
			query.Reset();
			object firstName = new TextBuffer2();
			object secondName = new TextBuffer2();
			object firstValue = new TextBuffer2();
			object secondValue = new TextBuffer2();
			int first = 0;
			// This is a pairwise exchange sort, quadratic in the number of parameters. Names and
			// values are swapped together, so each value stays with its name.
			while(first < names.S() - 1)
			{
				{
					int second = first + 1;
					while(second < names.S())
					{
						{
							((TextBuffer2) firstName).Set(names.G(first));
							((TextBuffer2) firstValue).Set(values.t.G(first));
							((TextBuffer2) secondName).Set(names.G(second));
							((TextBuffer2) secondValue).Set(values.t.G(second));
							// Pairs are swapped only when the first name compares strictly
							// greater, so equal names keep their relative order here.
							if(CompareStrings2(((TextBuffer2) firstName).GetText(), ((TextBuffer2) secondName).GetText()) > 0)
							{
								names.H(first, ((TextBuffer2) secondName).GetText());
								names.H(second, ((TextBuffer2) firstName).GetText());
								values.t.H(first, ((TextBuffer2) secondValue).GetText());
								values.t.H(second, ((TextBuffer2) firstValue).GetText());
							}
                        
						}
						second++;
					}
				}
				first++;
			}
			{
				int index = 0;
				while(index < names.S())
				{
					{
						if(query.GetLength() > 0)
						{
							query.Append("&");
						}
						// The table holds 96 entries and marks which characters the value encoder
						// may leave unescaped. Its layout must match whatever NL expects.
						bool[] unreserved = 
						{
							false, false, false, false, false, false,
							false, false, false, false, false, false,
							false, true,  true,  false, true,  true,
							true,  true,  true,  true,  true,  true,
							true,  true,  false, false, false, false,
							false, false, false, true,  true,  true,
							true,  true,  true,  true,  true,  true,
							true,  true,  true,  true,  true,  true,
							true,  true,  true,  true,  true,  true,
							true,  true,  true,  true,  true,  false,
							false, false, false, true,  false, true,
							true,  true,  true,  true,  true,  true,
							true,  true,  true,  true,  true,  true,
							true,  true,  true,  true,  true,  true,
							true,  true,  true,  true,  true,  true,
							true,  false, false, false, true,  false
						};
						// Names go through bs while values go through NL with the table, so names
						// and values are escaped by different rules.
						query.bs(names.G(index));
						query.Append("=");
						query.NL(values.t.G(index), unreserved);
					}
					index++;
				}
            
			}
			return result;
		}

		/// <summary>
		/// Signs the parameters for a POST request and appends them to the request.
		/// </summary>
		// The request builders under the names Ec2Client, AmazonEcsClient, SesClient and the
		// SimpleDB client call.
		public int V(string name, string value) { return AddPair(name, value); }
		public int E(string name, int value) { return AddIntPair(name, value); }
		public int w(ElementList pairs) { return AddNameValuePairs(pairs); }
		public int f(string prefix, ElementList fields, bool nameOnly) { return AddValueFields(prefix, fields, nameOnly); }
		public int j(string url, TextBuffer2 request) { return BuildGetRequest(url, request); }
		public int y(TextBuffer2 key, TextBuffer2 data, string hashName, TextBuffer2 output) { return ComputeHmac(key, data, hashName, output); }

		public int BuildPostSignature(string url, TextBuffer2 request)
		{
			int result = SignRequest(url, request, "POST");
			return (result);
        }

		/// <summary>
		/// The canonical query is built first, so the parameters are already sorted when
		/// EncodeQuery later writes them into the request.
		/// </summary>
		public int SignRequest(string url, TextBuffer2 request, string httpVerb)
		{
			int result = 0;
			object canonical = new TextBuffer2();
			object signature = new TextBuffer2();
			object encodedSignature = new TextBuffer2();
			object query = new TextBuffer2();
			
			/* Go through canonicalization process */
			BuildCanonicalQuery((TextBuffer2) canonical);
			// Only the canonical query is signed. The Signature parameter is appended afterwards
			// and is never part of the signed text.
			BuildSignature(url, ((TextBuffer2) canonical).GetText(), (TextBuffer2) signature, httpVerb);
			EncodeQuery((TextBuffer2) query);
			request.Append(((TextBuffer2) query).GetText());
			((TextBuffer2) encodedSignature).bs(((TextBuffer2) signature).GetText());
			
			/* Add the signature */
			request.Append("&Signature=");
			request.Append(((TextBuffer2) encodedSignature).GetText());
			int returnValue = result;
			return (returnValue);
		}

		/// <summary>
		///  Generates the URL necessary to make an HTTP GET request, including the 
		///  encoded query arguments and the signature.
		/// </summary>
		/// <param name="url">
		/// The base URL for the request. It is also used
		/// to generate the signature.
		/// </param>
		/// <param name="request">
		/// Receives the URL for the request.
		/// </param>
		public int BuildGetRequest(string url, TextBuffer2 request)
		{
			int result = this.BuildRequest(url, request, "GET");
			return result;
		}

		/// <summary>
		/// Any earlier content of the request buffer is discarded; the result is the URL, then "?",
		/// then the signed query.
		/// </summary>
		public int BuildRequest(string url, TextBuffer2 request, string httpVerb)
		{
			int result = 0;
			request.Reset();
			request.Append(url);
			request.Append("?");
			SignRequest(url, request, httpVerb);
			int returnValue = result;
			return (returnValue);
		}		
		
		/// <summary>
		///  Writes the encoded query arguments to the given buffer.
		/// </summary>
		public int EncodeQuery(TextBuffer2 query)
		{
			int result = 0;
			query.Reset();
			int index = 0;
			// Pairs are written in their stored order, which matches the signed order only after
			// BuildCanonicalQuery has sorted them.
			while(index < names.S())
			{
				{
					if(query.GetLength() > 0)
					{
						query.Append("&");
					}
					object name = new TextBuffer2();
					object value = new TextBuffer2();
					((TextBuffer2) name).Set(names.G(index));
					((TextBuffer2) value).Set(values.t.G(index));
					query.Append(((TextBuffer2) name).GetText());
					// Names are written without escaping and only values are escaped, so a name
					// must already be safe in a query string.
					query.Append('=');
					query.bs(((TextBuffer2) value).GetText());
				}
				index++;
			}
            
			int returnValue = result;
			return (returnValue);
		}

		private const string AmzDateFormat = "yyyyMMddTHHmmssZ";
		private const string IsoTimestampFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
		/// <summary>
		/// Adds the Timestamp parameter required on every request. 
		/// </summary>
		public int AddTimestamp()
		{
			// Each call adds another Timestamp pair rather than replacing one, so calling it twice
			// sends two timestamps.
			int result = 0;
			object timestamp = new TextBuffer2();

			/* Add current Timestamp */
			SetIsoTimestamp((TextBuffer2) timestamp);
			names.q("Timestamp");
			values.t.q(((TextBuffer2) timestamp).GetText());

			int returnValue = result;
			return (returnValue);
		}

		/// <summary>
		/// Adds the fields of the given list under the given prefix.
		/// </summary>
		public int AddNamedFields(string prefix, ElementList fields)
		{
			int result = AddValueFields(prefix, fields, false);
			return result;
		}

		/// <summary>
		/// With nameOnly the key is prefix.N, for example "F.1". Otherwise three pairs are added
		/// per field: "F.1.Name", "F.1.Value.StringValue" or "F.1.Value.BinaryValue", and
		/// "F.1.Value.DataType".
		/// </summary>
		public int AddValueFields(string prefix, ElementList fields, bool nameOnly)
		{
			int result = 0;
			int index = 0;
			while(index < fields.GetCount())
			{
				{
					object field = (FieldValue) fields.GetItem(index);
					object key = new TextBuffer2();
					// keyLength records the end of "prefix.N." so that each suffix can be cut back
					// to that point before the next one is appended.
					int keyLength = -1;
					((TextBuffer2) key).Set(prefix);
					((TextBuffer2) key).Append(".");
					((TextBuffer2) key).v(index + 1);
					if(!nameOnly)
					{
						((TextBuffer2) key).Append(".");
						keyLength = ((TextBuffer2) key).GetLength();
						((TextBuffer2) key).Append("Name");
					}
					AddPair(((TextBuffer2) key).GetText(), ((FieldValue) field).GetName());
					if(!nameOnly)
					{
						((TextBuffer2) key).bt(keyLength);
						if(((FieldValue) field).GetDataType() == FieldValue.BinaryTypeIndex)
						{
							((TextBuffer2) key).Append("Value.BinaryValue");
						}
						else
						{
							((TextBuffer2) key).Append("Value.StringValue");
						}
						AddPair(((TextBuffer2) key).GetText(), ((FieldValue) field).GetValueText());
						((TextBuffer2) key).bt(keyLength);
						((TextBuffer2) key).Append("Value.DataType");
						AddPair(((TextBuffer2) key).GetText(), FieldValue.GetTypeName(((FieldValue) field).GetDataType()));
					}
				}
				index++;
			}
            
			int returnValue = result;
			return (returnValue);
		}

		/// <summary>
		/// Writes the current time as an RFC 1123 date and as a compact
		/// ISO 8601 timestamp that looks something like 20070115T121309Z.
		/// </summary>
		public static int SetAmzDate(TextBuffer2 httpDate, TextBuffer2 compactDate)
		{
			System.DateTime now = OpmlReader.GetTimestamp(223, 216);
			compactDate.Set(now.ToString(AmzDateFormat, (System.IFormatProvider) MelmeTro.ExcelOps.Open.GetInvariantCulture('ƃ', 'ƻ')));

			httpDate.Set(pg_op_excelget_rst.FormatDateValue<string>(ref now, "R", 58, 83));
			int result = 0;
			return result;
		}

		public static int SetIsoTimestamp(TextBuffer2 timestamp)
		{
			timestamp.Set(OpmlReader.GetTimestamp(627, 628).ToString(IsoTimestampFormat, (System.IFormatProvider) MelmeTro.ExcelOps.Open.GetInvariantCulture('ě', 'ģ')));
			int result = 0;
			return result;
		}

		/// <summary>
		/// Parses a URL-encoded query and adds its parameters.
		/// </summary>
		/// <param name="url">
		/// A URL or URL-encoded query. Anything from the "?" on
		/// is removed from it.
		/// </param>
		public int ParseQuery(TextBuffer2 url)
		{
			int result = 0;
			object query = new TextBuffer2();
			((TextBuffer2) query).Set(url.GetText());
			// The URL buffer passed in is truncated at "?", so the caller's URL loses its query as
			// a side effect.
			int mark = url.IndexOf("?");
			if(mark > -1)
			{
				((TextBuffer2) query).bg(mark + 1);
				url.bt(mark);
			}

			object pairs = new QueryTokenizer();
			object parts = new QueryTokenizer();
			((QueryTokenizer) pairs).lK(((TextBuffer2) query).GetText(), "&");
			while(((QueryTokenizer) pairs).v())
			{
				((QueryTokenizer) parts).q();
				((QueryTokenizer) parts).lK(((QueryTokenizer) pairs).r(), "=");

				object name = ((QueryTokenizer) parts).D();
				object value = ((QueryTokenizer) parts).D();
				// A pair is added only when both the name and the value pass the check, so a pair
				// missing its value is skipped.
				if(AddSignedElementId((string) name) != 0 && AddSignedElementId((string) value) != 0)
				{
					names.q((string) name);
					values.t.q((string) value);
				}
			}
			int returnValue = result;
			return (returnValue);
		}

		/// <summary>
		/// Writes an RFC 1123 date for the given offset from the Unix epoch,
		/// or for the current time when the offset is not positive.
		/// </summary>
		public static int SetUnixTimestamp(TextBuffer2 target, long offset)
		{
			// A zero or negative offset means the current time, not the epoch.
			if(offset > 0)
			{
				// An offset of 86400 gives a date one day after the Unix epoch, written in RFC
				// 1123 "R" form.
				System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
				System.DateTime local = MelmeTro.about_rst.AddSecondsOrMinutes(ref epoch, offset, 456, 447);
				epoch = pg_exevents_rst.ConvertToUtc(ref local, 391, 493);
				return target.Set(pg_op_excelget_rst.FormatDateValue<string>(ref epoch, "R", 512, 617));
			}
			else
			{
				return target.Set((OpmlReader.GetTimestamp(197, 195).ToUniversalTime()).ToString("R"));
			}
		}

		/// <summary>
		/// Compares two parameter names for sorting.
		/// </summary>
		public static int CompareStrings2(string first, string second)
		{
			int result = EncodingHelper.IndexOfText(first, second);
			return (result);
		}

		/// <summary>
		/// Compares two strings.
		/// </summary>
		public override int CompareStrings(string first, string second)
		{
			int result = EncodingHelper.CompareIgnoreCase(first, second);
			return (result);
		}

		/// <summary>
		/// Compares the first characters of two strings.
		/// </summary>
		public override int CompareWithLength(string first, string second, int length)
		{
			int result = TextHelper2.Matches<string, string>(EncodingHelper.Substring(first, 0, length), EncodingHelper.Substring(second, 0, length), 988, 1003) ? 0 : 1;
            return (result);
		}
	}
}
