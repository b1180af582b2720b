/*
 * An operation called when the web application starts; Info describes it and Exec does nothing.
 * The nested WebStartState only holds a hash processor handler and a retry sink target, and no
 * shown method uses it.
 */
using System.Security.Cryptography;
using QuadeRix;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.PortOps;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
public class WebStart: RSBOperation {
	internal sealed class WebStartState {
		internal QuadeRix.PgpHashProcessorBase handler;
		internal QuadeRix.IMessageRetrySink target;
	}
   public string Info() {
      return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
   }
   public void Exec(RSBContext context) {
   }	
	
}

//===================================================================================
}
