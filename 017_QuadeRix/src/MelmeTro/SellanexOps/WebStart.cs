namespace MelmeTro.SellanexOps
{
	/// <summary>
	/// An empty Exec means the web application starting triggers no work.
	/// </summary>
	public class WebStart : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
		}
	}
}
