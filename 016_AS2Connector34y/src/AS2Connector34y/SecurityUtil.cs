/*
 * Adapts SystemNTLM security calls for callers that keep handles as plain objects. Each method
 * casts the object to SecHandle and calls the library. Where a parameter is passed by ref, the
 * updated handle is stored back into the caller's object. The context that GetAuthToken writes
 * back is the value that the encrypt, decrypt and free methods take. The remaining helpers write a
 * byte to a stream, test whether a file exists, and read a Uri's local path.
 */
using System;
using System.IO;
namespace AS2Connector34y
{
	// Helper class for NTLM security context handling
	internal sealed class SecurityUtil
	{
		public static void FreeContextHandles(ref object context, ref object credentials)
		{
			nsoftware.Sys.Internal.Public.SecHandle a0 = (nsoftware.Sys.Internal.Public.SecHandle)context, a1 = (nsoftware.Sys.Internal.Public.SecHandle)credentials;
			nsoftware.Sys.Internal.Public.SystemNTLM.FreeHandles(ref a0, ref a1);
			context = a0;
			credentials = a1;
		}
		/// <summary>
		/// Only context and credentials are copied back to the caller. securityHandle is not passed
		/// by ref, so any change the library makes to that copy is not returned to the caller.
		/// </summary>
		public static byte[] GetAuthToken(string userName, string password, string domain, string targetName, string packageName, byte[] inputToken, bool firstCall, ref object context, ref object credentials, object securityHandle, bool option, int contextFlags)
		{
			nsoftware.Sys.Internal.Public.SecHandle contextHandle = (nsoftware.Sys.Internal.Public.SecHandle)context, credentialHandle = (nsoftware.Sys.Internal.Public.SecHandle)credentials, extraHandle = (nsoftware.Sys.Internal.Public.SecHandle)securityHandle;
			object retObj = nsoftware.Sys.Internal.Public.SystemNTLM.GetAuthenticationToken(userName, password, domain, targetName, packageName, inputToken, firstCall, ref contextHandle, ref credentialHandle, ref extraHandle, option, contextFlags);
			context = contextHandle;
			credentials = credentialHandle;
			// This cast throws if retObj is a non-null object that is not a byte array; a null
			// passes through as null.
			var token = (byte[])retObj;
			var result = token as byte[];
			return result;
		}
		public static byte[] DecryptData(object context, byte[] data, int length, ref bool result)
		{
			object handle = (nsoftware.Sys.Internal.Public.SecHandle)context;
			// DecryptMessage sets result through the ref parameter, so the caller gets a status
			// along with the returned bytes.
			var decrypted = nsoftware.Sys.Internal.Public.SystemNTLM.DecryptMessage((nsoftware.Sys.Internal.Public.SecHandle)handle, data, length, ref result);
			return decrypted as byte[];
		}
		public static byte[] EncryptData(object context, bool option, byte[] data, int length)
		{
			object handle = (nsoftware.Sys.Internal.Public.SecHandle)context;
			System.Array retBuf = nsoftware.Sys.Internal.Public.SystemNTLM.EncryptMessage((nsoftware.Sys.Internal.Public.SecHandle)handle, option, data, length);
			return (Object)retBuf as byte[];
		}
		internal static void EmitMarkedByte<T0>(T0 stream, byte value, short marker, char seed) where T0 : Stream
		{
			stream.WriteByte(value);
		}
		internal static bool CheckFileExists<T0>(T0 path, int marker, short seed) where T0 : class
		{
			// The cast throws InvalidCastException unless path is a string.
			string fileName = (string)(object)path;
			// A relative path returns false before any file system check, so only rooted paths can
			// report true.
			if (!Path.IsPathRooted(fileName))
			{
				return false;
			}
			return File.Exists(fileName);
		}
		internal static string GetLocalPath<T0>(T0 uri, int marker, int seed) where T0 : Uri
		{
			// LocalPath decodes escaped characters, so a %20 in the URI becomes a space in the
			// returned string.
			return uri.LocalPath;
		}
	}
}
