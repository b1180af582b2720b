/*
 * Updates a port's configuration from the request and echoes the saved settings. Exec copies each
 * input attribute into a table, except empty ones, those matching "@" and portid. It applies the
 * table to the port with SetAll and saves it. It then pushes one item with the port id, the port
 * type and each setting.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps { 
public class SetPort : RSBOperation {
public string Info() { 
	return "<rsb:info title='SetPort' desc='Update the configuration information for port.'>" +
"  <input name='portid' desc='The id for port.' required='true' />" +
"  <input name='*' desc='All properties need to be set.' />" +
"  <output name='*' desc='All properties were saved.'/>" +
"</rsb:info>";
}

public void Exec(RSBContext ctx) {
	object portId = ctx.GetInput("portid");
	
	object properties = new TypedTable<string, string>();
	object attrs = ctx.GetInputItem().ListAttrs();
	for (int i=0; i<((string[])attrs).Length; i++) {
		object attr = ((string[])attrs)[i];
		// portid identifies the port and is not stored as a setting.
		if (FileUtils.IsNullOrEmpty((string)attr) || TextHelper2.Matches<string, string>((string)attr, "@", 299, 275) || TextCodec.EqualsIgnoreCase((string)attr, "portid")) {
			continue;
		}
		((TypedTable<string, string>) properties).Put((string) attr, ctx.GetInput((string)attr));
	}

	PortBase2 port = Port2.GetPort(DbHelper.ReadDataPath(ctx), (string)portId);
	((Port2)port).SetAll((TypedTable<string, string>) properties);
	((Port2)port).Save();

	ctx.SetOutput("portid", ((Port2)port).GetPortId());
	ctx.SetOutput("porttype", ((Port2)port).GetPortType());

	// Outputs come from the port's settings after saving, not from the inputs.
	object it=((Port2)port).GetSettingsCursor();
	for (;((ListCursor) it).HasNext(); ) {
		object prop;
		prop = (string)((ListCursor) it).Next();
		ctx.SetOutput((string) prop, ((Port2)port).GetValue((string) prop));
	}
	
	ctx.PushItem(); 
}
}
}
