using QuadeRix;

namespace MelmeTro.ScpportOps
{
	/// <summary>
	/// Startup hook for the Web application. This port type does nothing at startup.
	/// </summary>
	public class WebStart : RSBOperation
	{
		public WebStart() {
		}
		
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		}
		
		public void Exec(RSBContext context)
		{
		}

		internal static bool IsDigitCheck(char c, int key1, int key2)
		{
		    return char.IsDigit(c);
		}
	}
}
