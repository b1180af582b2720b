using System;
using System.Globalization;

namespace MelmeTro.ZipOps
{
	/// <summary>
	/// What the ZipOps operations share: the parts of their info text and the text form of the
	/// lastmodified output.
	/// </summary>
	public class Core
	{
		public static String CONNECTOR_NAME = "zip";
		public static String NS = "<ns prefix='" + CONNECTOR_NAME + "' name='http://www.melmetro.com/ns?ZipOps/v1/'/>";
		public static String TYPE = "<input name='type' values='GZIP,JAR,TAR,ZIP' default='ZIP' desc='The type of the archive.' />";
		public static String ARCHIVE = "<input name='archive' desc='The path of the archive file, or the archive stream.' />";

		/// <summary>
		/// The archive readers give times as milliseconds since 1970-01-01 UTC; the output is the
		/// local date and time.
		/// </summary>
		public static String FormatDate(long modified)
		{
			DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(modified).ToLocalTime();
			return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
