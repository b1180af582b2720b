/*
 * Defines an exception that carries an integer error code next to its message. Every constructor
 * chains to the one taking an inner exception, a number and a description. When wrapping another
 * exception, the code and description are derived from it: an SslChainException passes on its own
 * code and detail, a SocketException's code is read through a helper, and anything else gets code
 * 700. Two static wrappers forward certificate calls to native library functions.
 */
using System;
using SyleNia;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SyleNia
{
	internal class SslChainException : System.Exception
	{
		/// <summary>
		/// Stays 0 (NoError) unless a constructor passes another number.
		/// </summary>
		private int code = (int)0;

		public const int UnknownError = -1;

		public const int NoError = (int)0;

		public const int ChainFailed = (int)699;

		public const int SocketFailed = (int)700;

		static SslChainException()
		{
			AsnResolverElement.RegisterResolver();
		}

		public SslChainException(System.Exception anException, int number, string description) : base(description, anException)
		{
			code = number;
		}

		public SslChainException(int number, string description) : this((System.Exception)null, number, description)
		{
		}

		public SslChainException(string description) : this((int)0, description)
		{
		}

		/// <summary>
		/// The code comes from the wrapped exception, as ResolveErrorCode works out.
		/// </summary>
		public SslChainException(System.Exception anException, string description) : this(anException, GetErrorCode(anException), description)
		{
		}

		/// <summary>
		/// Both code and description come from the wrapped exception, so wrapping an
		/// SslChainException keeps its code and detail.
		/// </summary>
		public SslChainException(System.Exception anException) : this(anException, BuildDescription(anException))
		{
		}

		public static string GetMessage(System.Exception anException)
		{
			System.IConvertible obj = global::SyleNia.ExceptionCodec.GetExceptionMessage<System.Exception>(anException, 'F', 117);
			return (string)obj;
		}

		public static int GetErrorCode(System.Exception anException)
		{
			int result = ResolveErrorCode(anException);
			return result;
		}

		/// <summary>
		/// For example, an IOException falls to the last branch and gets 700, the value of
		/// SocketFailed.
		/// </summary>
		private static int ResolveErrorCode(System.Exception anException)
		{
			int result = default(int);
			if (anException is SslChainException)
			{
				result = ((SslChainException)(object)anException).GetCode();
			}
			else if (anException is System.Net.Sockets.SocketException)
			{
				result = global::SyleNia.CryptoSettingsNode.GetErrorCode<global::System.Runtime.InteropServices.ExternalException>((System.Net.Sockets.SocketException)(object)anException, 'ˡ', '˭');
			}
			else
			{
				result = 700;
			}
			return result;
		}

		private static string BuildDescription(System.Exception anException)
		{
			// Non-SslChainException messages are prefixed with "System error: " so their source
			// stays visible.
			System.IComparable<string> obj = ((!(anException is SslChainException)) ? global::SyleNia.DsaKeyBase.JoinStrings<string, string>("System error: ", GetMessage(anException), 460, 'Ǹ') : ((SslChainException)(object)anException).GetDetail());
			return (string)obj;
		}

		public virtual int GetCode()
		{
			int result = code;
			return result;
		}

		public virtual string GetDetail()
		{
			object obj = global::SyleNia.ExceptionCodec.GetExceptionMessage<System.Exception>(this, 'Ş', 365);
			return (string)obj;
		}

		internal static global::nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO GetPublicKeyInfo(nint certificateContext, char key, short check)
		{
			return global::nsoftware.Sys.Internal.Public.CertLib.GetSubjectPublicKeyInfo(certificateContext);
		}

		/// <summary>
		/// policyIdentifier is cast to string before forwarding, so the argument must be a string
		/// at runtime.
		/// </summary>
		internal static bool VerifyChain<T0>(T0 policyIdentifier, nint chainContext, uint flags, int options, ref global::nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS status, char key, int check) where T0 : class
		{
			return global::nsoftware.Sys.Internal.Public.SSLSockFilter.VerifyCertificateChainPolicy((string)(object)policyIdentifier, chainContext, flags, options, ref status);
		}
	}
}
