/*
 * Saves configuration values into a connection profile chosen by the type input, defaulting to
 * "Application" when type is empty. Input attributes are copied under keys passed through
 * TransferEventsBase.EncodeValue, except empty ones, those matching "@", type and null values.
 * They are then applied with SetAll and saved; no output is pushed.
 */
using System;


using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps {
public class SetProfile : RSBOperation {

public string Info() {
return "<rsb:info title='As2 SetProfile' desc='Sets the configuration self information'>" +
"  <input name='type' desc='Port Type.'/>" +
"  <input name='*' desc='All properties' />" +
"</rsb:info>";
}

public void Exec(RSBContext ctx) {
	object attrs = ctx.GetInputItem().ListAttrs();
	object properties = new TypedTable<string, string>();
	
	for (int i=0; i<((string[])attrs).Length; i++) {
		object attr = ((string[])attrs)[i];
		if (FileUtils.IsNullOrEmpty((string)attr) || TextHelper2.Matches<string, string>((string)attr, "@", 656, 680) || TextCodec.EqualsIgnoreCase((string)attr, "type")) {
			continue;
		}
		object value = ctx.GetInput((string) attr);
		// Attributes that are listed but have no value are skipped rather than stored as null.
		if (value==null) { 
			continue;
		}

		((TypedTable<string, string>) properties).Put(TransferEventsBase.EncodeValue<string>((string)attr, 'R', 73), (string) value);
	}

	object port = ConnectionProfile.GetProfile(DbHelper.ReadDataPath(ctx), FileUtils.DefaultIfEmpty(ctx.GetInput("type"), "Application"));
	((ConnectionProfile) port).SetAll((TypedTable<string, string>) properties);
	((ConnectionProfile) port).Save();
}
}
}
