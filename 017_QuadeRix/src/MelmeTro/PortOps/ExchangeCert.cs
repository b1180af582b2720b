/*
 * Forwards a certificate exchange request to a portExchangeCert operation chosen by the port's
 * type, after first running GetLicenseInfo.RunWithEmptyBuffers on the same context.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using QuadeRix;
namespace MelmeTro.PortOps
{
	public class ExchangeCert : RSBOperation
	{
		public string Info()
    	{
			// Inputs marked AS2 or OFTP apply only to that protocol. Only PortId, Certificate and
			// ExchangeType are required.
			IEnumerable op_Information = @"<rsb:info desc='Exchange the specified certificate.'><input  name='PortId'  desc='The port id.' required='true'/><input  name='Certificate'  desc='The certificate to exchange.' required='true'/><input  name='ExchangeType' desc='The exchange type.Validate values are AS2(Request, Response), OFTP(Deliver, Request, Replace)' required='true'/><input name='CertificatePassword' description='The password of certificate(AS2).'/><input name='CertificateUsage' description='The function for the certificate. Validate values are ""Encryption,Verification,ServerTLS,ClientTLS""(AS2).'/><input name='ResponseURL' description='The URL which the response should be sent(AS2).'/><input name='RequestId'  desc='The Request id(AS2).'/></rsb:info>";
		    return (String)op_Information;
    	}

		public void Exec(RSBContext context)
		{
			GetLicenseInfo.RunWithEmptyBuffers(context);
			// The target operation's name is portExchangeCert prefixed by a value encoded from the
			// port type read from the user's data path.
			context.Call(TransferEventsBase.EncodeValue<string>(Port2.GetPortTypeOf(DbHelper.ReadDataPath(context), context.GetInput("portid")), 'Ɩ', 397) + "portExchangeCert");
		}
	}
}
