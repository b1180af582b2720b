/*
 * Starts, or restarts, the IDoc listening server for one port id. Exec returns early when the
 * SapServer registered for that id passes ValidateConnection. Otherwise it disconnects any
 * existing one, configures a new SapServer from the context, and registers it in PortRegistry in
 * place of the old entry.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.IdocportOps
{
	/// <summary>
	/// Start the listening server.
	/// </summary>
	public class StartServer : RSBOperation
	{
		/// <summary>Holds one key value for the key classes of RsaKeyFactory and DsaKeyFactory.</summary>
		internal sealed class ServerHolder
		{
			internal BigIntegerValue Server;
		}

		public string Info()
		{
			return "<rsb:info desc='Start IDoc Server.'><input name='PortId'  desc='The Port Id.' required='true' /></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			object portID = context.GetInput("portid");

			QuadeRix.TransferTaskBase port = QuadeRix.PortRegistry.FindServer((string)portID);

			if((port is QuadeRix.SapServer) && ( ((QuadeRix.SapServer)port).ValidateConnection(context)) )
			{
				return;
			}

			if(port as QuadeRix.SapServer != null)
			{
				((port as QuadeRix.SapServer)).Disconnect();
			}

			port = new QuadeRix.SapServer((string)portID);
			(port as QuadeRix.SapServer).Configure(context);
			QuadeRix.PortRegistry.RegisterServer((string)portID, (QuadeRix.SapServer)port);
		}
	}
}
