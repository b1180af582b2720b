/*
 * Public static codes for three access modes and two kinds. They are plain mutable fields, so any
 * code can change them for every reader.
 */
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.Web;

namespace SFTPConnector10U
{
		internal class StatusCodes
		{
			public StatusCodes()
			{
			}

			public static int ReadMode = 1;

			public static int WriteMode = 2;

			public static int SeekMode = 3;

			public static int KindOne = 1;

			public static int KindTwo = 2;
		}
}
