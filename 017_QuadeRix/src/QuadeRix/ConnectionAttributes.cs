namespace QuadeRix
{
	/// <summary>
	/// The attributes of an open SAP connection (the partner system's information), as the
	/// connection reads them after logon. A new set is empty until FetchAttributes fills it.
	/// </summary>
	internal sealed class ConnectionAttributes
	{
		private string destination = "";
		private string ownHost = "";
		private string partnerHost = "";
		private string systemNumber = "";
		private string systemId = "";
		private string client = "";
		private string user = "";
		private string language = "";
		private int partnerType;
		private string isoLanguage = "";
		private int codepage;
		private string partnerCodepage = "";
		private string release = "";
		private int rfcType;
		private string partnerRelease = "";
		private int passwordState;
		private string kernelRelease = "";
		private int rfcRole;
		private string conversationId = "";
		private int traceLevel;
		private bool trace;
		private string programName = "";

		public string GetDestination() { return destination; }
		public string GetOwnHost() { return ownHost; }
		public string GetPartnerHost() { return partnerHost; }
		public string GetSystemNumber() { return systemNumber; }
		public string GetSystemId() { return systemId; }
		public string GetClient() { return client; }
		public string GetUser() { return user; }
		public string GetLanguage() { return language; }
		public int GetPartnerType() { return partnerType; }
		public string GetIsoLanguage() { return isoLanguage; }
		public int GetCodepage() { return codepage; }
		public string GetPartnerCodepage() { return partnerCodepage; }
		public string GetRelease() { return release; }
		public int GetRfcType() { return rfcType; }
		public string GetPartnerRelease() { return partnerRelease; }
		public int GetPasswordState() { return passwordState; }
		public string GetKernelRelease() { return kernelRelease; }
		public int GetRfcRole() { return rfcRole; }
		public string GetConversationId() { return conversationId; }
		public int GetTraceLevel() { return traceLevel; }
		public bool GetTrace() { return trace; }
		public string GetProgramName() { return programName; }

		public void SetDestination(string value) { destination = value; }
		public void SetPartnerHost(string value) { partnerHost = value; }
		public void SetSystemId(string value) { systemId = value; }
		public void SetClient(string value) { client = value; }
		public void SetUser(string value) { user = value; }
		public void SetLanguage(string value) { language = value; }
		public void SetPartnerCodepage(string value) { partnerCodepage = value; }
		public void SetPartnerRelease(string value) { partnerRelease = value; }
		public void SetKernelRelease(string value) { kernelRelease = value; }
		public void SetProgramName(string value) { programName = value; }
	}
}
