using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace SmtpOpsu
{
	internal sealed class NativeHelpers
	{
		internal sealed class SocketState
		{
			internal object Owner;

			internal IPAddress Address;

			internal int Port;

			internal int Timeout;

			internal int ErrorCode;

			internal int Flags;

			internal int Index;

			internal bool Completed;

			internal WaitCallback Callback;

			internal SocketState()
			{
			}
		}

		internal static void CopyArray(Array src, int srcIndex, Array dest, int destIndex, int length)
		{
			Array.Copy(src, srcIndex, dest, destIndex, length);
		}

		internal static byte[] ComputeHash<_HashAlgorithm>(_HashAlgorithm ha, short cUnused1, int cUnused2) where _HashAlgorithm : HashAlgorithm
		{
			return ha.Hash;
		}

		internal static nint GetCertificateInfo(nint context, char cUnused1, int cUnused2)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetCertInfo(context);
		}
	}
}
