/*
 * Hook that the RSB host calls when the web application starts; Exec does nothing.
 */
namespace MelmeTro.SellanexOps
{
	public class WebStart : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
		}

		/// <summary>
		/// Returns encoding.GetString over the given byte range; the two int arguments are unused.
		/// </summary>
		internal static string GetDecodedString<T0>(T0 encoding, byte[] bytes, int offset, int count, int key1, int key2) where T0 : System.Text.Encoding
		{
		    return encoding.GetString(bytes, offset, count);
		}
	}
}
