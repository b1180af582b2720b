/*
 * Creates and saves a port of the given id and type under the data path, storing every other input
 * attribute as a port setting. It then echoes the saved id, type and all settings as one output
 * item.
 */
using System.Security;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.PortOps 
{
	public class CreatePort: RSBOperation 
	{
		public string Info ()
		{
			return @"<rsb:info title='Create Port' desc='Create a new port.'>  <input name='portid' desc='The id of port.' required='true'/>  <input name='porttype' desc='The type of port.' required='true' />  <input name='*' desc='All properties need to be set.'/>  <output name='*' desc='All properties were saved.'/></rsb:info>";
		} // Info
		
		public void Exec(RSBContext pContext)
		{
			var portid = pContext.GetInput("portid") as string;
			var porttype = pContext.GetInput("porttype") as string;
			var items = new TypedTable<string, string>();			
			var itemnames = pContext.GetInputItem().ListAttrs();
			
			foreach (var itemname in itemnames)
			{
				// Skips empty names, names TextHelper2.Matches pairs with "@" or "ds:", and portid
				// and porttype in any case, since those two go to Port2.CreatePort directly.
				if (!FileUtils.IsNullOrEmpty(itemname) 
					&& !TextHelper2.Matches<string, string>(itemname, "@", 672, 664) 
					&& !TextHelper2.Matches<string, string>(itemname, "ds:", 863, 871) 
					&& !TextCodec.EqualsIgnoreCase(itemname, "portid")
					&& !TextCodec.EqualsIgnoreCase(itemname, "porttype"))
				{
					items.Put(itemname, pContext.GetInput(itemname));
				}
			}

			var dirpath = DbHelper.ReadDataPath(pContext);
			var port = Port2.CreatePort(dirpath, portid, porttype);
			port.SetAll(items);
			port.Save();
			pContext.SetOutput("portid", port.GetPortId());
			pContext.SetOutput("porttype", port.GetPortType());
			
			// Outputs are read back from the saved port, so they show the values it holds after
			// SetAll and Save, not the raw inputs.
			var cursor = port.GetSettingsCursor();
			while (cursor.HasNext())
			{
				var outputname = (string)cursor.Next();
				pContext.SetOutput(outputname, port.GetValue(outputname));
			}
			pContext.PushItem();
		} // Exec
	} // class CreatePort
} // namespace MelmeTro.PortOps
