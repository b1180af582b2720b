/*
 * Helpers: r is true for null and otherwise returns vm.I's comparison of WI.W(value) with the
 * empty string; Y maps null to an empty string and passes other values through dP.x.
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
	internal sealed class IIC
	{
		public static bool r(string value)
		{
			bool result;
			if (value != null && !vm.I<string, string>(WI.W<string>(value, 636, '\u0247'), "", 505, 400))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public static string Y(object value)
		{
			string text = (value == null) ? "" : dP.x<object>(value, 689, 678);
			return text;
		}
	}
}
