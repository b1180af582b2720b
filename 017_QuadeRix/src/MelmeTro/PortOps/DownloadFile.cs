/*
 * Routes a port's download request: RssConnector ports go to the database DownloadFile operation,
 * and any other port goes to a portDownloadFile operation whose name is prefixed with a value
 * encoded from the port type.
 */
using QuadeRix;
using MelmeTro;

namespace MelmeTro.PortOps
{
  public class DownloadFile : RSBOperation
  {
		public string Info()
    	{
		    return @"<rsb:info title='DownloadFile' description='Download files for this port.'>    <input  name='portid'           desc='The id of the port.' required='true'/>    <output name='result'           desc='The result for the transaction.' />    <output name='messageid'        desc='The message Id.'/>  </rsb:info>";
    	}

		public void Exec(RSBContext context)
		{
			Port2 port = Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			if(port is RssConnector)
			{
				context.Call(new global::MelmeTro.DatabaseOps.DownloadFile());
				// Returning here keeps the port-type call below from also running.
				return;
			}

			context.Call(TransferEventsBase.EncodeValue<string>(port.GetPortType(), 'ʥ', 702) + "portDownloadFile");
		}
	}
}
