using System;

namespace QuadeRix
{
	/// <summary>The state GlacierVaultClient keeps across its requests.</summary>
	internal sealed class GlacierVaultState
	{
		internal sealed class RequestState
		{
			// The vaults listed, and the marker and page size of the vault, job and upload lists.
			internal ElementList Vaults;
			internal int MaxVaultResults;
			internal int MaxJobResults;
			internal int CompletionFilter;
			internal TextBuffer2 JobMarker;
			internal TextBuffer2 UploadMarker;

			// The job and upload the requests name, and what the responses return.
			internal TextBuffer2 JobId;
			internal TextBuffer2 UploadId;
			internal TextBuffer2 SnsTopic;
			internal TextBuffer2 RetrievalRange;
			internal TextBuffer2 ContentHash;
			internal TextBuffer2 Location;
			internal TextBuffer2 OutputData;

			internal RequestState()
			{
			}
		}
	}
}
