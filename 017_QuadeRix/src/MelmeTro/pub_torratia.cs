/*
 * Registers the pub.torratia operation and forwards each run to soapportExecuteEndpoint. The
 * constructor builds operation info with list treatment, a single optional wildcard input, default
 * validation on and an empty method list, then hands it to D. Exec makes one call with no input,
 * output or callbacks, and with the flag argument set to true.
 */
using System.Security;
using System.Data.SqlClient;
using System.Net.Security;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Runtime.CompilerServices;
using QuadeRix;
namespace MelmeTro {
	internal sealed class pub_torratia : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
		public pub_torratia () : base ((string)null, (string)null, (string)null, "*") {
			QuadeRix.OperationInfo operation = new QuadeRix.OperationInfo ("pub.torratia");
			operation.SetDefaultValidate (true);
			operation.Connect ("<rsb:info title=\"MelmeTro\" treatas=\"list\" >\n<input name=\"*\" description=\"\" required=\"False\" />\n</rsb:info>");
			operation.SetMethods ("");
			D (operation);
		}
		protected internal override void Exec (QuadeRix.ScriptContext ctxi) {
			// With no error callback given, any error raised by soapportExecuteEndpoint is not
			// handled in this method.
			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord ("soapportExecuteEndpoint", (string)null, (string)null, "_meta", (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, I (), b (), (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		public QuadeRix.HelpPageBase GetRootKeyWord () {
			QuadeRix.HelpPageBase root = this;

			return root;
		}
		public void ExecRSB (QuadeRix.ScriptContext ctxi) {
			QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
		}
	}
}
