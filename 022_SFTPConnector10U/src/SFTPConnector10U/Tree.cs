/*
 * A FormatBase node with Root, Header, Footer, Prefix and Suffix references that start null, plus
 * Children and Entries lists that start empty.
 */
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.Collections;
using System.Web;

namespace SFTPConnector10U
{
		internal sealed class Tree : FormatBase
		{
			public Tree()
			{
			}

			public FormatBase Root = null;

			public ArrayList Children = new ArrayList();

			public Segment Header = null;

			public FormatBase Footer = null;

			public FormatBase Prefix = null;

			public FormatBase Suffix = null;

			public ArrayList Entries = new ArrayList();
		}
}
