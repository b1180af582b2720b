/*
 * Counter that starts at 1 and rises by one on each Y; IIQ.xJ keeps one per property name so
 * repeated properties get increasing numbers in their output keys.
 */
using System.CodeDom;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Web;
using System.Web.Configuration;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ServiceProcess;

using MelmeTro;

namespace shared30f
{
	internal sealed class IIn
	{
		public int I = 1;

		public void Y()
		{
			I = I + 1;
		}

		internal sealed class w
		{
			internal PQ e;
			internal PG c;
			internal string o;
			internal bool bqb;
			internal KI Q;
			internal nj a;
		}
	}
}
