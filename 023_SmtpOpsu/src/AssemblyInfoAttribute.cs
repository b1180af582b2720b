using System;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class AssemblyInfoAttribute : Attribute
	{
		private string _reserved;

		private string _description;

		private DigestAlgorithmIdentifiers.ContentText _data;

		public string Data
		{
			get
			{
				return _data.Text;
			}
			set
			{
				_data.Text = value;
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		public AssemblyInfoAttribute()
		{
			_data = new DigestAlgorithmIdentifiers.ContentText();
			_data.Text = "";
			_reserved = "";
			_description = "";
		}

		internal static byte[] ExportCertificate<_X509Certificate>(_X509Certificate cert, X509ContentType format, int cUnused1, char cUnused2) where _X509Certificate : X509Certificate
		{
			return cert.Export(format);
		}

		internal sealed class StateHolder
		{
			internal object Value;

			internal StateHolder()
			{
			}
		}
	}
}
