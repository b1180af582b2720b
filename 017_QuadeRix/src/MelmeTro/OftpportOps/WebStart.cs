/*
 * Runs when the Web application starts, reads the OFTP settings from the data path, and calls
 * StartServer only when the settings' GetSsid value is non-empty.
 */
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.OftpportOps
{
	public class WebStart : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		}

		public void Exec(RSBContext c)
		{
			OftpSettings settings = new OftpSettings(DbHelper.ReadDataPath(c));

			if (!FileUtils.IsNullOrEmpty(settings.GetSsid()))
			{
				c.Call(new StartServer());
			}
		}
	}
}
