// Stand-in for the ARIS (Sellanex) elaboration-status service, which cannot be had here.
// It asks no server and reports every load as still being processed ("Process"), so an upload
// stays pending and nothing is filed as sent on the word of a service that was never asked.
namespace MelmeTro.SellanexOps
{
	internal static class ElaborationStatus
	{
		/// <summary>The elaboration status of a load: "Success", "Process" or an error status.</summary>
		internal static string FetchStatus(RSBLogService log, string loadCode, string scope)
		{
			if (log != null)
				log.Log("debug", "ElaborationStatus stand-in: load " + loadCode + " (" + scope + ") is reported as in process.");
			return "Process";
		}
	}
}
