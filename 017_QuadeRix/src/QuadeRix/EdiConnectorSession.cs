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
			// The base constructor leaves the mode at RUNTIME_NONE. This call moves it to
			// RUNTIME_HAVENAME and updates the scanner's handler.
			SetMode(RUNTIME_HAVENAME);
		}

		/// <summary>The configuration value under the name EdiConnection and EdiConnection2 call.</summary>
		public object b(string name) {
			// This returns the stored configuration value for the given name.
			return GetConfigValue(name);
		}
	}
}
