/*
 * Hook that the RSB host calls when the web application ends; Exec does nothing.
 */
namespace MelmeTro.SellanexOps
{
	public class WebEnd : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
		}
	}
}
