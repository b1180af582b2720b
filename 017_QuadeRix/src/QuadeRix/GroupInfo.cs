namespace QuadeRix
{
	/// <summary>
	/// One functional group of a received X12 interchange, as its 997/999 acknowledgment reports it:
	/// the group control number (GS06) and the number of transaction sets it includes and of those
	/// accepted (AK902 and AK903).
	/// </summary>
	public sealed class GroupInfo
	{
		public string Id;
		public string IncludedCount;
		public string AcceptedCount;
	}
}
