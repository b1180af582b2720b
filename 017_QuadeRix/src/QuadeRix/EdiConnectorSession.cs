using System.Web;

using MelmeTro;


namespace QuadeRix{
	/// <summary>
	/// EDI connector that starts in the named runtime state.
	/// </summary>
    internal sealed class EdiConnectorSession : EdiConnector {

		static internal byte[] sharedBuffer;

		//
		// constructor
		//
		public EdiConnectorSession(object aIniFile,object context) :
			base(aIniFile,context){
			SetMode(RUNTIME_HAVENAME);
		}
	}
}
