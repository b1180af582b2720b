namespace QuadeRix
{
	/// <summary>Constants the OFTP port operations share.</summary>
	public static class OftpConstants
	{
		/// <summary>The inputs every OFTP operation takes, for its rsb:info.</summary>
		public const string OftpNamespaceXml = "<input name='portid' desc='The port id.' />";

		/// <summary>The OFTP virtual file date format (CCYYMMDDHHMMSScccc).</summary>
		public const string ReceivedDateFormat = "yyyyMMddHHmmssffff";
	}
}
