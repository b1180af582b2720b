/*
 * Passes its arguments straight to the SSL socket filter's BuildAlertMessage, with the output
 * buffer forwarded by reference so the filter fills it, and returns that call's int result
 * unchanged.
 */
namespace XmlOpsu 
{
	internal sealed class AlertMessageBuilder : EncodableCrypto
	{
		public AlertMessageBuilder() { }
		internal static int BuildAlert(ref nsoftware.Sys.Internal.Public.SecBuffer output,
			nsoftware.Sys.Internal.Public.SecHandle credentialHandle,
			nsoftware.Sys.Internal.Public.SecHandle contextHandle, uint alertType, bool firstOption, bool secondOption, uint alertCode,
			int key1, int key2)
		{
			return
				nsoftware.Sys.Internal.Public.SSLSockFilter.
				BuildAlertMessage(ref output, credentialHandle, contextHandle, alertType, firstOption, secondOption, alertCode);
		}
	}
}
