namespace QuadeRix
{
	/// <summary>
	/// The content decoded for bags with OID 10.1.2.
	/// </summary>
	internal sealed class ContentTypeSequence : TwoFieldSequence
	{
		public ContentTypeSequence()
		{
		}
	}
}
