/*
 * Groups a head node, an untyped Items list that starts empty, and a Segment tail, all filled in
 * by other code.
 */
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.Collections;
using System.Web;

namespace SFTPConnector10U
{
		internal sealed class Branch
		{
			public FormatBase Head = null;

			public ArrayList Items = new ArrayList();

			public Segment Tail = null;

			public Branch()
			{
			}
		}
}
