/*
 * Supplies web-side pieces for feed processing. FeedAuthOperation builds an authentication object
 * from its fields and adds it to the query session, then runs the base Invoke. Each item it is
 * fired is copied into its own Channel list. HttpFileService opens HTTP URLs as write streams or
 * as response read streams; every other file operation except GetFileName throws.
 * RequestContextFactory returns a WebRequestContext only while an HTTP context exists, and null
 * otherwise. The remaining small internal statics each forward to a single framework call.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.BeldeVio;

namespace shared30l
{
	#pragma warning disable 1591

	/// <summary>
	/// The caller sets UserName, Password and AuthScheme before Invoke. FireItem fills Channel and
	/// sets Session once, when the first item arrives.
	/// </summary>
	internal class FeedAuthOperation : AsyncState
	{
		public string UserName;
		public string Password;
		public string AuthScheme;

		public FeedAuthOperation() {}

		override public void Invoke()
		{
			// Registration needs all three fields set. If any of them is null, the operation skips
			// straight to the base Invoke.
			if(UserName != null && Password != null && AuthScheme != null)
			{
				NativeInteropHelpers auth = new NativeInteropHelpers();
				auth.Password = UserName;
				auth.StoreLocation = Password;
				auth.SubjectName = Feed;

				// Handle becomes 0 when StringChecks.p is true for "basic" and 1 when it is true
				// for "digest". For any other scheme, Handle keeps the value it had on the new
				// object.
				if (StringChecks.p(AuthScheme, "basic", 555, 584) == true)
					auth.Handle = 0;
				else if(StringChecks.p(AuthScheme, "digest", 463, 428) == true)
					auth.Handle = 1;

				// ContextUsed must be an RssScriptContext here, or the cast throws
				// InvalidCastException.
				QuerySession session = ((RssScriptContext) ContextUsed).GetContext();
				session.AddRegistration(auth);
			}

			// Reached on both paths, after any registration has been added.
			base.Invoke();
		}

		/// <summary>
		/// The fired item is not stored itself. A fresh item from ContextUsed takes its contents,
		/// and that copy goes into Channel.
		/// </summary>
		override public void FireItem(RSBItem item)
		{
			RSBItem ti = ContextUsed.CreateItem();

			// Captured only while Session is null, so normally from the first fired item; later
			// items leave it unchanged.
			if(Session == null)
				Session = ((RssScriptContext) ContextUsed).GetContext().PeekInput();

			ti.CopyFrom(item);
			Asn1Object.AddOrIndexOf(Channel, ti, 744, 740);
		}

		public FeedList			Channel = new FeedList();
		public ItemAttributes	Session = null;

		internal static void InitializeHash(HashAlgorithm hash, int b, int o)
		{
			hash.Initialize();
		}

		internal static string GetTypeFullName(Type type, int b, int o)
		{
			return type.FullName;
		}
	}



	/// <summary>
	/// Inherits Invoke and FireItem unchanged, adding only a Title field and two static forwarding
	/// helpers.
	/// </summary>
	internal sealed class CertificateKeyAccess : FeedAuthOperation
	{
		public CertificateKeyAccess() {}

		public string Title = null;

		/// <summary>
		/// The result of the WinSSL call is returned as is. keyHandle, keySpec and callerFree
		/// receive their values through the ref parameters.
		/// </summary>
		internal static bool AcquireCertificatePrivateKey(IntPtr certContext, int flags, ref IntPtr keyHandle, ref int keySpec, ref bool callerFree, int y, int z)
		{
			return nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireCertificatePrivateKey(certContext, flags, ref keyHandle, ref keySpec, ref callerFree);
		}

		internal static StringBuilder AppendFormatted(StringBuilder builder, string format, object arg, int w, int x)
		{
			return builder.AppendFormat(format, arg);
		}
	}



	internal sealed partial class HttpFileService : RSBFileService
	{
		public HttpFileService() {}

		/// <summary>
		/// The mode is scanned for characters. Example: "r" reads the response, "w" returns a write
		/// stream, and "rw" or any mode containing '+' throws before a request is created.
		/// </summary>
		public Stream Open(string path, string mode, bool shared)
		{
			if(mode.IndexOf('w') >= 0 && mode.IndexOf('r') >= 0)
				throw new NotSupportedException("Can't read and write to HTTP files at the same time");
			if(mode.IndexOf('+') >= 0)
				throw new NotSupportedException("Appending to HTTP files not supported at this time");

			HttpWebRequest req = (HttpWebRequest) WebRequest.Create(path);
			SymmetricCrypto.SetUseDefaultCredentials(req, true, 996, 993);

			Stream s;

			// The write path fetches no response here; the request is wrapped in a
			// WebRequestStream instead.
			if(mode.IndexOf('w') >= 0)
				s = new WebRequestStream(req);
			else
			{
				// Reading sends the request at once, and an error status surfaces as a
				// WebException from GetResponse. The caller owns the returned stream and must
				// close it.
				HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
				s = resp.GetResponseStream();
			}

			return s;
		}

		public void Move(string from, string into)
		{
			throw new NotSupportedException("Move() not supported for HTTP access");
		}

		public void Delete(string path)
		{
			throw new NotSupportedException("Delete() not supported for HTTP access");
		}

		public void CreateDir(string path)
		{
			throw new NotSupportedException("CreateDir() not supported for HTTP access");
		}

		public string GetFileName(string path)
		{
			// Throws UriFormatException for a relative or malformed path.
			Uri u = new Uri(path);

			string rs = OperationEntry.ExtractFileName(RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(u, 772, 777), 666, 705);
			return rs;
		}

		public long GetLastModified(string path)
		{
			throw new NotSupportedException("GetLastModified() not supported for HTTP access");
		}

		public Stream OpenWrite(string path, string mode, bool shared)
		{
			// "w" is joined onto the mode so that Open takes the write branch. A mode already
			// holding 'r' or '+' still throws inside Open.
			Stream retVal = Open(path, CryptoParameters.ConcatStrings(mode, "w", 824, 807), shared);
			return retVal;
		}

		/// <summary>
		/// h XOR b selects the operation. Example: b = 1 and h = 34 give 35, so the result is the
		/// directory part; 36 gives the lower-cased path, and any other value gives the trimmed
		/// path.
		/// </summary>
		internal static string NormalizePath(string path, int b, int h)
		{
			switch(h ^ b)
			{
				case 35:
					return Path.GetDirectoryName(path);
				case 36:
					return path.ToLowerInvariant();
				default:
					return path.Trim();
			}
		}

		/// <summary>
		/// Returns the number of bytes actually read. This can be fewer than count, and it is 0 at
		/// end of stream.
		/// </summary>
		internal static int ReadBytes(BinaryReader reader, byte[] buffer, int offset, int count, int w, int x)
		{
			return reader.Read(buffer, offset, count);
		}
	}



	internal static class RequestContextFactory
	{
		public static IFeedNode CreateRequestContext()
		{
			IFeedNode t = null;

			// A failure while getting the request is swallowed, leaving t null. The caller sees
			// the same null result as when no context exists.
			if(Test.GetHttpContext(923, 937) != null)
			{
				try
				{
					HttpRequest r = VerifyScript.GetHttpRequest(Test.GetHttpContext(150, 164), 932, 901);
					t = new WebRequestContext();
				}
				catch(Exception)
				{}
			}

			return t;
		}

		public static IFeedNode CreateDefaultContext()
		{
			if(Test.GetHttpContext(53, 7) != null)
				return new WebRequestContext();
			else
				return null;
		}

		internal static Encoding GetAsciiEncoding(int a, int b)
		{
			return Encoding.ASCII;
		}

		internal static TextWriter GetConsoleWriter(int a, int b)
		{
			return Console.Out;
		}
	}



	#pragma warning restore 1591

}
