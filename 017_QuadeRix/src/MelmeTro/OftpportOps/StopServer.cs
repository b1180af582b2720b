/*
 * Stops OFTP listening by calling CommitStore on each CertificateStoreClient in StartServer's
 * shared serverList, then passing that list to ListClearer.Clear once every entry has been
 * committed.
 */
using MelmeTro;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.OftpportOps
{
	public class StopServer : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Stops listening for incoming OFTP requests.'>" + OftpConstants.OftpNamespaceXml
				+ "</rsb:info>";
		}

		public void Exec(RSBContext c)
		{
			for (int i = 0; i < StartServer.serverList.CountItems(); i++)
			{
				CertificateStoreClient o = (CertificateStoreClient)StartServer.serverList.PeekAt(i);

				o.CommitStore();
			}

			// This runs only after the loop, so the clear cannot shift the indexes the loop reads.
			ListClearer.Clear(StartServer.serverList, '\u0313', '\u0310');
		}

		// The last child and the name data of an XPathNode.
		internal struct ServerHandles
		{
			internal QuadeRix.XPathNode Primary;
			internal QuadeRix.NodeData Secondary;
		}
	}
}
