/*
 * Splits a connection string into entries and emits them together as the outputs of one pushed
 * item. Each output is keyed by the entry's name after ReplaceText(" ", ""), and entries whose
 * Value is null are skipped. Any failure is rethrown as an RSBException tagged parseconnection.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	public class ParseConnectionString : RSBOperation
	{	
		public string Info() {
            return "<rsb:info desc='Parses a connection string.'>" +
				"<input name='connectionstring' description='The connection string to parse.' required='true'/>" +
				"<output name='*' description='The connection string options.'/>"+
				"</rsb:info>";
		}	
		
		public void Exec(RSBContext context) {
			try {
				var connStrBuilder = new ConnectionStringParser(context.GetInput("connectionstring"));
				// ParseEntry returns null once no entries remain, which ends the loop.
				for (var o = connStrBuilder.ParseEntry(); o != null; o = connStrBuilder.ParseEntry())
                {
                    if (o.Value != null)
                    {
                        context.SetOutput(TransferPump.ReplaceText<string, string, string>(o.Name, " ", "", 'ϒ', 'Ϟ')
                            , o.Value
                        );
                    }
				}
				// A single PushItem after the loop, so every option lands on the same output item.
				context.PushItem();
			} catch(Exception e) {
				throw new RSBException("parseconnection", FileUtils.ExceptionMessage(e));
			}
		}
	}
}
