/*
 * Exposes a holder of two objects as an InputStream whose ReadByte checks certificateSettings.q(),
 * calls portSettings.G() when that is true, then returns certificateSettings.D(8).
 */
using MelmeTro;
using MelmeTro.includes;

namespace QuadeRix
{
	internal sealed class StreamAdapter2 : InputStream
	{
		public StreamAdapter2(CertificateSettings ds, BZip2Stream mDst)
		{
			this.holder = new sellaNexSettingsForm_rst.FormFieldsHolder();
			this.holder.certificateSettings = null;
			this.holder.portSettings = null;
			this.holder.certificateSettings = ds;
			this.holder.portSettings = mDst;
		}

		public override int ReadByte()
		{
			bool flag = this.holder.certificateSettings.q();
			if (flag)
			{
				this.holder.portSettings.G();
			}
			return this.holder.certificateSettings.D(8);
		}

		private sellaNexSettingsForm_rst.FormFieldsHolder holder;
	}
}
