namespace QuadeRix
{
	public class RequestState
	{
		public string Reference, Error, Title, Source, Label, Tag, Detail, Key;
	}
}
