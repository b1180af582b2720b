using System.Data.Common;
using MelmeTro;
using MelmeTro.PortOps;
using QuadeRix;
using System.Net.Mail;
using MelmeTro.BeldeVio;

namespace MelmeTro.As2portOps
{
	public class WebStart : RSBOperation
	{
		public string Info() {
			string str = "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
	
			return str;
		}

		public void Exec(RSBContext context) {
		}
	}
}
