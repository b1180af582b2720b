/*
 * Extends FormatBase with integer Start and End positions, both zero until a caller sets them.
 */
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.Web;

namespace SFTPConnector10U
{
		internal sealed class Segment : FormatBase
		{
			public Segment()
			{
			}

			public int Start;

			public int End;
		}
}
