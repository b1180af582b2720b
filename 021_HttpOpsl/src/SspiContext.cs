using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace HttpOpsl
{
	/// <summary>
	/// Holds buffers for a Windows security context handshake. The only method passes its arguments
	/// straight to SSLSockFilter.GetSecurityContext.
	/// </summary>
	sealed internal class SspiContext
	{
		public byte[] PrimaryBuffer;
		public byte[] SecondaryBuffer;

		public SspiContext() {}

		/// <summary>
		/// The check and salt parameters are not used. The result is the status code returned by
		/// the native call, passed through unchanged.
		/// </summary>
		static internal int InitializeSecurityContext<T>(byte[] inputToken, SecBuffer[] inputBuffers, uint requestFlags, T credential, bool useContext, int targetDataRep, int reserved, ref SecBuffer outputBuffer, ref SecHandle contextHandle, ref uint contextAttributes, ref ulong expiry, int check, int salt)
			where T : SecHandle
		{
			int result = nsoftware.Sys.Internal.Public.SSLSockFilter.GetSecurityContext(inputToken, inputBuffers, requestFlags, credential, useContext, targetDataRep, reserved, ref outputBuffer, ref contextHandle, ref contextAttributes, ref expiry);
			return result;
		}
	}
}
