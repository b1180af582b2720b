/*
 * Runs when the Web application ends and stops OFTP listening by calling StopServer through the
 * same context.
 */
using MelmeTro;
using MelmeTro.PortOps;

namespace MelmeTro.OftpportOps
{
	public class WebEnd : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
		}

		public void Exec(RSBContext c)
		{
			c.Call(new MelmeTro.OftpportOps.StopServer());
		}
	}
}
