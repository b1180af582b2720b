using System.Security;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.PortOps 
{
	// remove port: <input name="portid" description="The id for port."/>
	public class DeletePort: RSBOperation 
	{
		public string Info ()
		{
			return @"<rsb:info title='DeletePort' desc='Delete a port'>  <input name='portid' desc='The id for port.' required='true' /></rsb:info>";
		} // Info
		
		public void Exec(RSBContext pContext)
		{
			var portid = pContext.GetInput("portid");
			string dirpath = DbHelper.ReadDataPath(pContext);
			// portid is not checked here. Input that is not a string reaches DeletePort as null.
			Port2.DeletePort(dirpath, portid as string);
		} // Exec	
	} // class DeletePort
} // namespace MelmeTro.PortOps
