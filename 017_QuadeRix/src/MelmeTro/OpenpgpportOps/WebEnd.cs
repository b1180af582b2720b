using System.Security.Cryptography;
using QuadeRix;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.PortOps;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
public class WebEnd: RSBOperation {
   public string Info() {
      return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
   }
   public void Exec(RSBContext context) {
   }	
	
}

//===================================================================================
}
