/*
 * Translates between XML Signature and XML Encryption algorithm identifier URIs and short
 * upper-case names (RSA-SHA1, C14N, AES128 and so on), and between canonicalization or
 * element-kind names and small integer indices. Each mapping method runs an ordered chain of
 * ContainsText tests, and the first test that succeeds picks the output. When nothing matches,
 * some methods write a fixed default or pass the input through, and others leave the caller's
 * buffer as it was. The class also has string helpers that share one scratch buffer, null-guarded
 * forwarding of log and progress calls to an optional IStreamPosition target, and helpers that
 * copy a node's attribute, text or inner content from an XmlParser only when the XPath exists.
 */
using System;
using System.Management;
using System.Windows.Forms;
namespace QuadeRix
{
	internal class XmlCryptoAlgorithms : XmlParser
	{
		/// <summary>
		/// Fifteen consecutive status codes, 600 through 614.
		/// </summary>
		protected internal const int StatusCode600 = 600;
		protected internal const int StatusCode601 = 601;
		protected internal const int StatusCode602 = 602;
		protected internal const int StatusCode603 = 603;
		protected internal const int StatusCode604 = 604;
		protected internal const int StatusCode605 = 605;
		protected internal const int StatusCode606 = 606;
		protected internal const int StatusCode607 = 607;
		protected internal const int StatusCode608 = 608;
		protected internal const int StatusCode609 = 609;
		protected internal const int StatusCode610 = 610;
		protected internal const int StatusCode611 = 611;
		protected internal const int StatusCode612 = 612;
		protected internal const int StatusCode613 = 613;
		protected internal const int StatusCode614 = 614;
		protected internal const int OptionNone = 0;
		protected internal const int OptionFirst = 1;
		protected internal const int OptionSecond = 2;
		protected internal const int TokenKindNone = 0;
		protected internal const int TokenKindStart = 1;
		protected internal const int TokenKindEnd = 2;
		protected internal const int TokenKindText = 3;
		protected internal const int TokenKindValue = 4;
		protected internal const int TokenKindOther = 5;
		/// <summary>
		/// Slot indices 0 through 7. GetDigestIndex returns values from this range: 0, 1, 2, 3, 4
		/// and 7.
		/// </summary>
		protected internal const int SlotIndex0 = 0;
		protected internal const int SlotIndex1 = 1;
		protected internal const int SlotIndex2 = 2;
		protected internal const int SlotIndex3 = 3;
		protected internal const int SlotIndex4 = 4;
		protected internal const int SlotIndex5 = 5;
		protected internal const int SlotIndex6 = 6;
		protected internal const int SlotIndex7 = 7;
		/// <summary>
		/// The mapping methods test input against these constants and also against identical string
		/// literals typed inline. Editing a constant here does not change those literal copies, so
		/// both must be kept in step.
		/// </summary>
		protected internal const string XmlDsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		protected internal const string XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";
		protected internal const string RsaMd5Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
		protected internal const string RsaSha512Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
		protected internal const string RsaSha384Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
		protected internal const string RsaSha224Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha224";
		protected internal const string RsaSha256Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		protected internal const string RsaSha1Uri = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		protected internal const string HmacSha1Uri = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
		protected internal const string DsaSha1Uri = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
		protected internal const string EnvelopedSignatureUri = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
		protected internal const string Base64Uri = "http://www.w3.org/2000/09/xmldsig#base64";
		protected internal const string ExcC14nUri = "http://www.w3.org/2001/10/xml-exc-c14n#";
		protected internal const string ExcC14nWithCommentsUri = "http://www.w3.org/2001/10/xml-exc-c14n#WithComments";
		protected internal const string C14nUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		protected internal const string C14nWithCommentsUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
		protected internal const string C14n11Uri = "http://www.w3.org/2006/12/xml-c14n11";
		protected internal const string C14n11WithCommentsUri = "http://www.w3.org/2006/12/xml-c14n11#WithComments";
		public const string Sha512DigestUri = "http://www.w3.org/2001/04/xmlenc#sha512";
		public const string Sha384DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha384";
		public const string Sha256DigestUri = "http://www.w3.org/2001/04/xmlenc#sha256";
		public const string Sha224DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha224";
		public const string Sha1DigestUri = "http://www.w3.org/2000/09/xmldsig#sha1";
		public const string Md5DigestUri = "http://www.w3.org/2001/04/xmldsig-more#md5";
		/// <summary>
		/// Short names produced from the URIs above and accepted back when URIs are rebuilt. Each
		/// one pairs with one algorithm URI constant.
		/// </summary>
		protected internal const string RsaSha1Name = "RSA-SHA1";
		protected internal const string RsaSha256Name = "RSA-SHA256";
		protected internal const string DsaSha1Name = "DSA-SHA1";
		protected internal const string HmacSha1Name = "HMAC-SHA1";
		protected internal const string C14nName = "C14N";
		protected internal const string C14nCommentsName = "C14N_COMMENTS";
		protected internal const string C14n11Name = "C14N11";
		protected internal const string C14n11CommentsName = "C14N11_COMMENTS";
		protected internal const string ExcC14nName = "EXC_C14N";
		protected internal const string ExcC14nCommentsName = "EXC_C14N_COMMENTS";
		protected internal const string EnvelopedName = "ENVELOPED";
		protected internal const string Base64Name = "BASE64";
		public const string Sha1Name = "SHA1";
		public const string Sha224Name = "SHA224";
		public const string Sha384Name = "SHA384";
		public const string Sha256Name = "SHA256";
		public const string Sha512Name = "SHA512";
		public const string Md5Name = "MD5";
		/// <summary>
		/// Canonicalization mode indices 0 through 5. AddSignedElementId returns these values and
		/// AppendC14nNameForIndex accepts them.
		/// </summary>
		public const int C14nMode = 0;
		public const int C14nCommentsMode = 1;
		public const int C14n11Mode = 2;
		public const int C14n11CommentsMode = 3;
		public const int ExcC14nMode = 4;
		public const int ExcC14nCommentsMode = 5;
		/// <summary>
		/// Encryption algorithm URIs. GetCipherAlgorithmName recognizes all seven cipher URIs,
		/// while AppendCipherUri writes only the five CBC ones.
		/// </summary>
		public const string Aes256CbcUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
		public const string Aes128CbcUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
		public const string Aes128GcmUri = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
		public const string Aes256GcmUri = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
		public const string Aes192CbcUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
		public const string TripleDesCbcUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
		public const string DesCbcUri = "http://www.w3.org/2001/04/xmlenc#des-cbc";
		public const string RsaOaepMgf1pUri = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
		public const string RsaOaepUri = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
		public const string RsaPkcs1Uri = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
		public const string TripleDesName = "3DES";
		public const string Aes128Name = "AES128";
		public const string Aes192Name = "AES192";
		public const string Aes256Name = "AES256";
		public const string DesName = "DES";
		public const string Aes128GcmName = "AES128GCM";
		public const string Aes256GcmName = "AES256GCM";
		/// <summary>
		/// Element-kind indices. They match the 0 and 1 that GetElementKindIndex returns and that
		/// AppendElementUriForKind accepts.
		/// </summary>
		public const int ContentKindElement = 0;
		public const int ContentKindContent = 1;
		public const string ElementTypeUri = "http://www.w3.org/2001/04/xmlenc#Element";
		public const string ContentTypeUri = "http://www.w3.org/2001/04/xmlenc#Content";
		public const string ListSeparator = ",";
		public const int LegacyModeNone = 0;
		public const int LegacyModeSet = 1;
		public const int ValueKindNone = 0;
		public const int ValueKindFirst = 1;
		public const int ValueKindSecond = 2;
		public const int ValueKindThird = 3;
		public const int StateKindNone = 0;
		public const int StateKindFirst = 1;
		public const int StateKindSecond = 2;
		public const int DefaultCount = 0;
		public const int MaximumBatchSize = 100;
		public const int MinimumBatchSize = 5;
		public const int InitialDelay = 45;
		public const int MediumDelay = 50;
		public const int LongDelay = 70;
		public const int ExtendedDelay = 75;
		public const int MaxDelay = 95;
		public const int MinDelay = 0;
		public const int DefaultDelay = 100;
		public const int ShortDelay = 40;
		public const int RetryDelay = 80;
		public const int BaseDelay = 5;
		public const int StepDelay = 45;
		public const int HalfDelay = 50;
		public const int TopDelay = 95;
		public const int TinyDelay = 10;
		public const int SmallDelay = 30;
		public const int SlightDelay = 35;
		public const int MidDelay = 65;
		public const int SteadyDelay = 70;
		public const int HighDelay = 90;
		public const int LowDelay = 5;
		public const int ThresholdDelay = 70;
		public const int LimitDelay = 75;
		public const int CeilingDelay = 95;
		public const int FloorDelay = 5;
		public const int QuickDelay = 20;
		public const int BriefDelay = 25;
		public const int PauseDelay = 40;
		public const int HoldDelay = 45;
		public const int WaitDelay = 55;
		public const int LingerDelay = 60;
		public const int SpanDelay = 95;
		/// <summary>
		/// Optional receiver for log messages and progress. Every method that uses it checks for
		/// null first, so with no target the reporting calls do nothing and the count getters
		/// return 0.
		/// </summary>
		protected internal IStreamPosition target;
		internal bool isEnabled;
		internal bool isStrict;
		internal TextBuffer2 primaryBuffer;
		internal TextBuffer2 secondaryBuffer;
		/// <summary>
		/// Scratch buffer shared by MatchesPattern, the Format helpers, SubstringFrom,
		/// SubstringRange and IndexOfText. Each of them starts by calling Set on it, which
		/// overwrites whatever the previous call left there.
		/// </summary>
		private TextBuffer2 formatBuffer = new TextBuffer2();
		protected internal TextBuffer2 outputBuffer = new TextBuffer2();
		protected internal TextBuffer2 inputBuffer = new TextBuffer2();
		/// <summary>
		/// Passes a null owner and a freshly created object as the sync root to the XmlParser base.
		/// The target starts out null.
		/// </summary>
		public XmlCryptoAlgorithms() : base(null, new object())
		{
			this.target = null;
		}
		/// <summary>
		/// Hands owner and syncRoot straight to the base. The target starts out null, so reporting
		/// stays off until SetTarget is called.
		/// </summary>
		public XmlCryptoAlgorithms(object owner, object syncRoot) : base(owner, syncRoot)
		{
			this.target = null;
		}
		/// <summary>
		/// Converts a transform or canonicalization URI to its short name. It tests enveloped, then
		/// base64, then the C14N, C14N 1.1 and exclusive C14N families in that order, and the first
		/// test that succeeds decides the result. A value that passes none of the tests is written
		/// to output as given.
		/// </summary>
		public void AppendCanonicalMethod(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, EnvelopedSignatureUri))
			{
				output.Set(EnvelopedName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2000/09/xmldsig#base64"))
			{
				output.Set(Base64Name);
			}
			else if (this.ContainsText(value, "http://www.w3.org/TR/2001/REC-xml-c14n-20010315"))
			{
				output.Set(C14nName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments"))
			{
				output.Set(C14nCommentsName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2006/12/xml-c14n11"))
			{
				output.Set(C14n11Name);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2006/12/xml-c14n11#WithComments"))
			{
				output.Set(C14n11CommentsName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2001/10/xml-exc-c14n#"))
			{
				output.Set(ExcC14nName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2001/10/xml-exc-c14n#WithComments"))
			{
				output.Set(ExcC14nCommentsName);
			}
			else
			{
				output.Set(value);
			}
		}
		/// <summary>
		/// Recognizes only the SHA-1, SHA-256 and SHA-512 digest URIs. Any other value, including
		/// the SHA-224, SHA-384 and MD5 URIs declared above, leaves output as the caller left it.
		/// </summary>
		public void AppendDigestMethodName(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, Sha1DigestUri))
			{
				output.Set(Sha1Name);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2001/04/xmlenc#sha256"))
			{
				output.Set(Sha256Name);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2001/04/xmlenc#sha512"))
			{
				output.Set(Sha512Name);
			}
		}
		/// <summary>
		/// Runs the same canonicalization tests as AppendCanonicalMethod, without the enveloped and
		/// base64 cases and without the pass-through. An unrecognized value leaves output
		/// unchanged.
		/// </summary>
		public void AppendC14nVariantName(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, "http://www.w3.org/TR/2001/REC-xml-c14n-20010315"))
			{
				output.Set(C14nName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments"))
			{
				output.Set(C14nCommentsName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2006/12/xml-c14n11"))
			{
				output.Set(C14n11Name);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2006/12/xml-c14n11#WithComments"))
			{
				output.Set(C14n11CommentsName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2001/10/xml-exc-c14n#"))
			{
				output.Set(ExcC14nName);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2001/10/xml-exc-c14n#WithComments"))
			{
				output.Set(ExcC14nCommentsName);
			}
		}
		/// <summary>
		/// Maps four signature-method URIs to short names. Any other value leaves output unchanged.
		/// </summary>
		public void AppendSignatureMethodName(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, "http://www.w3.org/2000/09/xmldsig#rsa-sha1"))
			{
				output.Set(RsaSha1Name);
			}
			else if (this.ContainsText(value, RsaSha256Uri))
			{
				output.Set(RsaSha256Name);
			}
			else if (this.ContainsText(value, "http://www.w3.org/2000/09/xmldsig#dsa-sha1"))
			{
				output.Set(DsaSha1Name);
			}
			else if (this.ContainsText(value, HmacSha1Uri))
			{
				output.Set(HmacSha1Name);
			}
		}
		/// <summary>
		/// Works as the reverse of AppendCanonicalMethod: it turns a short transform name into its
		/// URI, testing in the same order. A value that passes none of the tests is written through
		/// unchanged.
		/// </summary>
		public void AppendTransformName(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, EnvelopedName))
			{
				output.Set(EnvelopedSignatureUri);
			}
			else if (this.ContainsText(value, Base64Name))
			{
				output.Set("http://www.w3.org/2000/09/xmldsig#base64");
			}
			else if (this.ContainsText(value, C14nName))
			{
				output.Set("http://www.w3.org/TR/2001/REC-xml-c14n-20010315");
			}
			else if (this.ContainsText(value, C14nCommentsName))
			{
				output.Set("http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments");
			}
			else if (this.ContainsText(value, C14n11Name))
			{
				output.Set("http://www.w3.org/2006/12/xml-c14n11");
			}
			else if (this.ContainsText(value, C14n11CommentsName))
			{
				output.Set("http://www.w3.org/2006/12/xml-c14n11#WithComments");
			}
			else if (this.ContainsText(value, ExcC14nName))
			{
				output.Set("http://www.w3.org/2001/10/xml-exc-c14n#");
			}
			else if (this.ContainsText(value, ExcC14nCommentsName))
			{
				output.Set("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
			}
			else
			{
				output.Set(value);
			}
		}
		/// <summary>
		/// Turns six digest names into digest URIs. Any other name leaves output unchanged.
		/// </summary>
		public void AppendDigestUri(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, Sha1Name))
			{
				output.Set(Sha1DigestUri);
			}
			else if (this.ContainsText(value, Sha224Name))
			{
				output.Set("http://www.w3.org/2001/04/xmldsig-more#sha224");
			}
			else if (this.ContainsText(value, Sha256Name))
			{
				output.Set("http://www.w3.org/2001/04/xmlenc#sha256");
			}
			else if (this.ContainsText(value, Sha384Name))
			{
				output.Set("http://www.w3.org/2001/04/xmldsig-more#sha384");
			}
			else if (this.ContainsText(value, Sha512Name))
			{
				output.Set("http://www.w3.org/2001/04/xmlenc#sha512");
			}
			else if (this.ContainsText(value, Md5Name))
			{
				output.Set("http://www.w3.org/2001/04/xmldsig-more#md5");
			}
		}
		/// <summary>
		/// Tests the same six names as AppendDigestUri, but the SHA256 and SHA512 branches write
		/// RsaSha256Uri and RsaSha512Uri. For those two names its output therefore differs from
		/// AppendDigestUri.
		/// </summary>
		public void AppendDigestAlgorithmUri(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, Sha1Name))
			{
				output.Set("http://www.w3.org/2000/09/xmldsig#sha1");
			}
			else if (this.ContainsText(value, Sha224Name))
			{
				output.Set("http://www.w3.org/2001/04/xmldsig-more#sha224");
			}
			else if (this.ContainsText(value, Sha256Name))
			{
				output.Set(RsaSha256Uri);
			}
			else if (this.ContainsText(value, Sha384Name))
			{
				output.Set("http://www.w3.org/2001/04/xmldsig-more#sha384");
			}
			else if (this.ContainsText(value, Sha512Name))
			{
				output.Set(RsaSha512Uri);
			}
			else if (this.ContainsText(value, Md5Name))
			{
				output.Set("http://www.w3.org/2001/04/xmldsig-more#md5");
			}
		}
		/// <summary>
		/// Turns a short canonicalization name into its URI. An unrecognized name leaves output
		/// unchanged.
		/// </summary>
		public void AppendC14nAlgorithmUri(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, C14nName))
			{
				output.Set("http://www.w3.org/TR/2001/REC-xml-c14n-20010315");
			}
			else if (this.ContainsText(value, C14nCommentsName))
			{
				output.Set("http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments");
			}
			else if (this.ContainsText(value, C14n11Name))
			{
				output.Set("http://www.w3.org/2006/12/xml-c14n11");
			}
			else if (this.ContainsText(value, C14n11CommentsName))
			{
				output.Set("http://www.w3.org/2006/12/xml-c14n11#WithComments");
			}
			else if (this.ContainsText(value, ExcC14nName))
			{
				output.Set("http://www.w3.org/2001/10/xml-exc-c14n#");
			}
			else if (this.ContainsText(value, ExcC14nCommentsName))
			{
				output.Set("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
			}
		}
		/// <summary>
		/// Turns a short signature name into its URI. Any other name leaves output unchanged.
		/// </summary>
		public void AppendSignatureAlgorithmUri(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, RsaSha1Name))
			{
				output.Set("http://www.w3.org/2000/09/xmldsig#rsa-sha1");
			}
			else if (this.ContainsText(value, RsaSha256Name))
			{
				output.Set(RsaSha256Uri);
			}
			else if (this.ContainsText(value, DsaSha1Name))
			{
				output.Set("http://www.w3.org/2000/09/xmldsig#dsa-sha1");
			}
			else if (this.ContainsText(value, HmacSha1Name))
			{
				output.Set(HmacSha1Uri);
			}
		}
		/// <summary>
		/// Maps a canonicalization short name to a mode index from C14nMode (0) through
		/// ExcC14nCommentsMode (5). When nothing matches it also returns 0, so the caller cannot
		/// tell an unknown name from C14N.
		/// </summary>
		public int AddSignedElementId(string value)
		{
			int result;
			if (this.ContainsText(value, C14nName))
			{
				result = 0;
			}
			else if (this.ContainsText(value, C14nCommentsName))
			{
				result = 1;
			}
			else if (this.ContainsText(value, C14n11Name))
			{
				result = 2;
			}
			else if (this.ContainsText(value, C14n11CommentsName))
			{
				result = 3;
			}
			else if (this.ContainsText(value, ExcC14nName))
			{
				result = 4;
			}
			else if (this.ContainsText(value, ExcC14nCommentsName))
			{
				result = 5;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Turns a mode index back into its short name. Any value outside 0 through 5, such as 7 or
		/// -1, falls to the last branch and writes C14N.
		/// </summary>
		public void AppendC14nNameForIndex(int mode, TextBuffer2 output)
		{
			if (mode == 0)
			{
				output.Set(C14nName);
			}
			else if (mode == 1)
			{
				output.Set(C14nCommentsName);
			}
			else if (mode == 2)
			{
				output.Set(C14n11Name);
			}
			else if (mode == 3)
			{
				output.Set(C14n11CommentsName);
			}
			else if (mode == 4)
			{
				output.Set(ExcC14nName);
			}
			else if (mode == 5)
			{
				output.Set(ExcC14nCommentsName);
			}
			else
			{
				output.Set(C14nName);
			}
		}
		/// <summary>
		/// Maps a cipher URI to its short name. When nothing matches it returns "3DES", the same
		/// result as a real triple-DES URI.
		/// </summary>
		public string GetCipherAlgorithmName(string value)
		{
			string result;
			if (this.ContainsText(value, TripleDesCbcUri))
			{
				result = TripleDesName;
			}
			else if (this.ContainsText(value, Aes128CbcUri))
			{
				result = Aes128Name;
			}
			else if (this.ContainsText(value, Aes192CbcUri))
			{
				result = Aes192Name;
			}
			else if (this.ContainsText(value, Aes256CbcUri))
			{
				result = Aes256Name;
			}
			else if (this.ContainsText(value, DesCbcUri))
			{
				result = DesName;
			}
			else if (this.ContainsText(value, Aes128GcmUri))
			{
				result = Aes128GcmName;
			}
			else if (this.ContainsText(value, Aes256GcmUri))
			{
				result = Aes256GcmName;
			}
			else
			{
				result = TripleDesName;
			}
			return result;
		}
		/// <summary>
		/// Writes the CBC URI for 3DES, AES128, AES192, AES256 or DES. Any other name leaves output
		/// unchanged.
		/// </summary>
		public void AppendCipherUri(string value, TextBuffer2 output)
		{
			if (this.ContainsText(value, TripleDesName))
			{
				output.Set(TripleDesCbcUri);
			}
			else if (this.ContainsText(value, Aes128Name))
			{
				output.Set(Aes128CbcUri);
			}
			else if (this.ContainsText(value, Aes192Name))
			{
				output.Set(Aes192CbcUri);
			}
			else if (this.ContainsText(value, Aes256Name))
			{
				output.Set(Aes256CbcUri);
			}
			else if (this.ContainsText(value, DesName))
			{
				output.Set(DesCbcUri);
			}
		}
		/// <summary>
		/// Returns 0 for the Element type URI, 1 for Content, and 0 for anything else.
		/// </summary>
		public int GetElementKindIndex(string value)
		{
			int result;
			if (this.ContainsText(value, ElementTypeUri))
			{
				result = 0;
			}
			else if (this.ContainsText(value, ContentTypeUri))
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// A kind other than 0 or 1 leaves output unchanged. This differs from
		/// AppendC14nNameForIndex, which writes a default for out-of-range values.
		/// </summary>
		public void AppendElementUriForKind(int kind, TextBuffer2 output)
		{
			if (kind == 0)
			{
				output.Set(ElementTypeUri);
			}
			else if (kind == 1)
			{
				output.Set(ContentTypeUri);
			}
		}
		/// <summary>
		/// Maps a digest name to a slot index: SHA1 to 0, SHA224 to 1, SHA256 to 2, SHA384 to 3,
		/// SHA512 to 4 and MD5 to 7. SHA384 is tested before SHA256. An unmatched name returns 0,
		/// the same as SHA1.
		/// </summary>
		public int GetDigestIndex(string value)
		{
			int result;
			if (this.ContainsText(value, Sha1Name))
			{
				result = 0;
			}
			else if (this.ContainsText(value, Sha224Name))
			{
				result = 1;
			}
			else if (this.ContainsText(value, Sha384Name))
			{
				result = 3;
			}
			else if (this.ContainsText(value, Sha256Name))
			{
				result = 2;
			}
			else if (this.ContainsText(value, Sha512Name))
			{
				result = 4;
			}
			else if (this.ContainsText(value, Md5Name))
			{
				result = 7;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Splits a qualified name at its first colon into prefix and local name. Both buffers
		/// start as copies of the whole name, and the colon's position then selects one of three
		/// cases.
		/// </summary>
		public void SplitPrefixedName(string qualifiedName, TextBuffer2 prefix, TextBuffer2 localName)
		{
			localName.Set(qualifiedName);
			prefix.Set(qualifiedName);
			// For "ds:Signature" num is 2. That makes num + 1 = 3 the index just past the colon
			// and num the prefix length, the values passed to localName and prefix.
			int num = localName.IndexOf(":");
			if (num > 0)
			{
				localName.db(num + 1);
				prefix.H(0, num);
			}
			else if (num == 0)
			{
				localName.db(1);
				prefix.Reset();
			}
			else
			{
				prefix.Reset();
			}
		}
		/// <summary>
		/// Fills tokens from text split at delimiters, first calling w() on the list. Each piece is
		/// set into a buffer and run through X(), and it is added only if its length after that is
		/// above 0.
		/// </summary>
		public void CopyTokensUntilEnd(string text, string delimiters, StringList tokens)
		{
			TextBuffer2 buffer = new TextBuffer2();
			QueryTokenizer tokenizer = new QueryTokenizer();
			tokens.w();
			tokenizer.lK(text, delimiters);
			while (tokenizer.v())
			{
				buffer.Set(tokenizer.r());
				buffer.X();
				if (buffer.GetLength() > 0)
				{
					tokens.q(buffer.GetText());
				}
			}
		}
		/// <summary>
		/// Uses the same loop but calls tokenizer.H(false) before it, and has no length check. A
		/// piece whose length is 0 after X() is still added, so the list keeps one entry per piece
		/// the tokenizer yields.
		/// </summary>
		public void CopyTokensWithFlag(string text, string delimiters, StringList tokens)
		{
			TextBuffer2 buffer = new TextBuffer2();
			QueryTokenizer tokenizer = new QueryTokenizer();
			tokens.w();
			tokenizer.lK(text, delimiters);
			tokenizer.H(false);
			while (tokenizer.v())
			{
				buffer.Set(tokenizer.r());
				buffer.X();
				tokens.q(buffer.GetText());
			}
		}
		/// <summary>
		/// Resets output and then appends every token. The separator goes before every token except
		/// the first.
		/// </summary>
		public void JoinTokens(StringList tokens, string separator, TextBuffer2 output)
		{
			output.Reset();
			for (int num = 0; num < tokens.S(); num++)
			{
				// When tokens.S() is 3, the separator is appended before indices 1 and 2 only, so
				// it appears twice.
				if (num > 0)
				{
					output.Append(separator);
				}
				output.Append(tokens.G(num));
			}
		}
		/// <summary>
		/// Builds a fresh buffer for each call, so the many mapping methods that use it never
		/// disturb formatBuffer. The answer comes from that buffer's dv test.
		/// </summary>
		public bool ContainsText(string text, string value)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(text);
			bool result = buffer.dv(value);
			return result;
		}
		/// <summary>
		/// Same pattern as ContainsText, but the answer comes from the buffer's dn test.
		/// </summary>
		public bool ContainsAnyText(string text, string value)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(text);
			bool result = buffer.dn(value);
			return result;
		}
		/// <summary>
		/// Unlike the two methods above, this one works in the shared formatBuffer and overwrites
		/// what is held there.
		/// </summary>
		public bool MatchesPattern(string text, string pattern)
		{
			this.formatBuffer.Set(text);
			bool result = this.formatBuffer.dE(pattern);
			return result;
		}
		/// <summary>
		/// Loads the format into formatBuffer, then passes the token "{0}" and arg0 to its NX call
		/// before reading the text back.
		/// </summary>
		public string FormatWithOneArg(string format, string arg0)
		{
			this.formatBuffer.Set(format);
			this.formatBuffer.NX("{0}", arg0);
			return (string)this.formatBuffer.GetText();
		}
		/// <summary>
		/// Runs the "{0}" step and then the "{1}" step, in that order, on the shared buffer.
		/// </summary>
		public string FormatWithTwoArgs(string format, string arg0, string arg1)
		{
			this.formatBuffer.Set(format);
			this.formatBuffer.NX("{0}", arg0);
			this.formatBuffer.NX("{1}", arg1);
			return (string)this.formatBuffer.GetText();
		}
		/// <summary>
		/// Renders the integer into a separate buffer first. formatBuffer then holds only the
		/// format while the three token steps run, with "{2}" getting the number's text.
		/// </summary>
		public string FormatWithThreeArgs(string format, string arg0, string arg1, int arg2)
		{
			TextBuffer2 number = new TextBuffer2();
			number.v(arg2);
			this.formatBuffer.Set(format);
			this.formatBuffer.NX("{0}", arg0);
			this.formatBuffer.NX("{1}", arg1);
			this.formatBuffer.NX("{2}", number.GetText());
			return this.formatBuffer.GetText() as string;
		}
		/// <summary>
		/// Returns text with suffix appended, built in the shared buffer.
		/// </summary>
		public string FormatWithDelimiter(string text, string suffix)
		{
			this.formatBuffer.Set(text);
			this.formatBuffer.Append(suffix);
			return (string)this.formatBuffer.GetText();
		}
		/// <summary>
		/// Checks start against the text's length before calling db. A start at or past the end
		/// never reaches db and yields the reset buffer's text.
		/// </summary>
		public string SubstringFrom(string text, int start)
		{
			this.formatBuffer.Set(text);
			string result;
			// For text "abc" and start 3, the length is 3, so the reset branch is taken. A start
			// of 1 would go to db(1).
			bool flag = start >= this.formatBuffer.GetLength();
			if (flag)
			{
				this.formatBuffer.Reset();
				result = (string)this.formatBuffer.GetText();
			}
			else
			{
				this.formatBuffer.db(start);
				result = (string)this.formatBuffer.GetText();
			}
			return result;
		}
		public string SubstringRange(string text, int start, int end)
		{
			this.formatBuffer.Set(text);
			this.formatBuffer.H(start, end);
			return this.formatBuffer.GetText() as string;
		}
		/// <summary>
		/// Renders value in its own buffer and delegates to FormatWithOneArg, so "{0}" is the token
		/// the number is paired with.
		/// </summary>
		public string FormatIntegerArg(string format, int value)
		{
			TextBuffer2 number = new TextBuffer2();
			number.v(value);
			return (string)this.FormatWithOneArg(format, number.GetText());
		}
		/// <summary>
		/// The search runs over the shared buffer and begins at startIndex.
		/// </summary>
		public int IndexOfText(string text, string value, int startIndex)
		{
			this.formatBuffer.Set(text);
			return this.formatBuffer.IndexOf(value, startIndex);
		}
		/// <summary>
		/// May return null when no target has been set.
		/// </summary>
		public IStreamPosition GetTarget()
		{
			return this.target as IStreamPosition;
		}
		public void SetTarget(IStreamPosition value)
		{
			this.target = value;
		}
		/// <summary>
		/// Central null guard for log messages. The next three wrappers differ only in the level
		/// they pass: 1, 2 or 3.
		/// </summary>
		public void NotifyTarget(string message, int level)
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.LogIfAboveLevel(message, level);
			}
		}
		/// <summary>
		/// Only forwards message to NotifyTarget at level 1.
		/// </summary>
		public void AppendXPath(string message)
		{
			this.NotifyTarget(message, 1);
		}
		/// <summary>
		/// Only forwards message to NotifyTarget at level 2.
		/// </summary>
		public void SetDefaultNamespace(string message)
		{
			this.NotifyTarget(message, 2);
		}
		/// <summary>
		/// Only forwards message to NotifyTarget at level 3.
		/// </summary>
		public void SetCulture(string message)
		{
			this.NotifyTarget(message, 3);
		}
		/// <summary>
		/// Stores value as the target's range start. NotifyCode stores the range end, and
		/// GetFirstCount and GetSecondCount read them back.
		/// </summary>
		public void NotifyLevel(int value)
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.SetRangeStart(value);
			}
		}
		public void NotifyCode(int value)
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.SetRangeEnd(value);
			}
		}
		/// <summary>
		/// Returns the target's range start, or 0 when there is no target.
		/// </summary>
		public int GetFirstCount()
		{
			bool flag = this.target != null;
			int result;
			if (flag)
			{
				result = this.target.GetRangeStart();
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Returns the target's range end, or 0 when there is no target.
		/// </summary>
		public int GetSecondCount()
		{
			bool flag = this.target != null;
			int result;
			if (flag)
			{
				result = this.target.GetRangeEnd();
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Passes the caller's flags array straight through to ReportPercent.
		/// </summary>
		public void ApplyFlags(int first, int second, bool[] flags)
		{
			bool flag = this.target != null;
			if (flag)
			{
				this.target.ReportPercent(first, second, flags);
			}
		}
		/// <summary>
		/// Sends a new two-element flags array, the current position and the target's own stored
		/// range start and end, together with first and second.
		/// </summary>
		public void ResetRange(int first, int second)
		{
			bool flag = this.target != null;
			if (flag)
			{
				bool[] array = new bool[2];
				array[0] = false;
				this.target.UpdateProgress(this.target.GetPosition2(), this.target.GetRangeStart(), this.target.GetRangeEnd(), first, second, array);
			}
		}
		/// <summary>
		/// Same as ResetRange, except the range start and end come from the caller rather than from
		/// the target.
		/// </summary>
		public void ResetRangeWide(int rangeStart, int rangeEnd, int first, int second)
		{
			bool flag = this.target != null;
			if (flag)
			{
				bool[] array = new bool[2];
				array[0] = false;
				this.target.UpdateProgress(this.target.GetPosition2(), rangeStart, rangeEnd, first, second, array);
			}
		}
		/// <summary>
		/// Moves the position by delta, then reads it back for ReportBytes. With position 100 and
		/// delta 20, SetPosition receives 120 and ReportBytes gets the position as read after that
		/// call.
		/// </summary>
		public void AdvanceAndReset(long delta, int value)
		{
			bool flag = this.target != null;
			if (flag)
			{
				bool[] array = new bool[2];
				array[0] = false;
				this.target.SetPosition(this.target.GetPosition2() + delta);
				this.target.ReportBytes(this.target.GetPosition2(), value, array);
			}
		}
		/// <summary>
		/// Checks ExistsNode before ValidateXPath, so a missing node causes no validation call and
		/// leaves output untouched, keeping any default the caller placed there. The attribute is
		/// read with true as the second argument.
		/// </summary>
		public void AppendOptionalValue(XmlParser parser, string xpath, string attribute, TextBuffer2 output)
		{
			bool flag = parser.ExistsNode(xpath);
			if (flag)
			{
				parser.ValidateXPath(xpath);
				output.Set(parser.GetAttributeValueNs(attribute, true));
			}
		}
		/// <summary>
		/// Same existence check, then copies the node text cache into output.
		/// </summary>
		public void AppendCheckedValue(XmlParser parser, string xpath, TextBuffer2 output)
		{
			bool flag = parser.ExistsNode(xpath);
			if (flag)
			{
				parser.ValidateXPath(xpath);
				output.Set(parser.GetNodeTextCache());
			}
		}
		/// <summary>
		/// Same existence check, then copies the node's inner content into output.
		/// </summary>
		public void AppendCheckedOutput(XmlParser parser, string xpath, TextBuffer2 output)
		{
			bool flag = parser.ExistsNode(xpath);
			if (flag)
			{
				parser.ValidateXPath(xpath);
				output.Set(parser.GetNodeInner());
			}
		}
		/// <summary>
		/// Compares buffer.r() with value. A different value leads to I(value), and an equal one
		/// leads to y().
		/// </summary>
		public void SkipOrAdvance(ByteBuffer buffer, int value)
		{
			bool flag = buffer.r() != value;
			if (flag)
			{
				buffer.I(value);
			}
			else
			{
				buffer.y();
			}
		}
		/// <summary>
		/// True when any of three checks is positive. Because || short-circuits, later getters on
		/// certificate are not called once an earlier check succeeds.
		/// </summary>
		public bool HasContent(CertificateRecord certificate)
		{
			bool result = EncodeStream.GetStringLength<string>(certificate.GetSubjectName(), 460, 507) > 0 || certificate.GetExportData().Length > 0 || EncodeStream.GetStringLength<string>(certificate.GetBase64Text(), 820, 771) > 0;
			return result;
		}
		/// <summary>
		/// The path is read before TryRemove runs, so output still receives it even though the
		/// removal happens afterward.
		/// </summary>
		public void ReadTemporaryText(TextBuffer2 output)
		{
			FileWrapper tempFile = FileWrapper.CreateFromDefault("ipw", "tmp");
			string value = (string)tempFile.GetPathOrFallback();
			tempFile.TryRemove();
			output.Set(value);
		}
		/// <summary>
		/// A null or zero-length path does nothing. Any exception thrown during removal is
		/// swallowed, so the caller gets no signal of whether the file was removed.
		/// </summary>
		public void TryDeleteFile(string path)
		{
			bool flag = path == null || EncodeStream.GetStringLength<string>(path, 438, 385) == 0;
			if (!flag)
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
		/// <summary>
		/// ByteBuffer form of AppendCheckedValue. It passes the node text cache to output.c only
		/// when the node exists.
		/// </summary>
		public void AppendOptionalNode(XmlParser parser, string xpath, ByteBuffer output)
		{
			bool flag = parser.ExistsNode(xpath);
			if (flag)
			{
				parser.ValidateXPath(xpath);
				output.c(parser.GetNodeTextCache());
			}
		}
		/// <summary>
		/// ByteBuffer form of AppendCheckedOutput. It passes the node's inner content to output.c
		/// only when the node exists.
		/// </summary>
		public void AppendOptionalNodeAlt(XmlParser parser, string xpath, ByteBuffer output)
		{
			bool flag = parser.ExistsNode(xpath);
			if (flag)
			{
				parser.ValidateXPath(xpath);
				output.c(parser.GetNodeInner());
			}
		}
	}
}
