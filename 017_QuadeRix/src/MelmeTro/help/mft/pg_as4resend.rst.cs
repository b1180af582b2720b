using QuadeRix;
namespace MelmeTro.help.mft{internal sealed class pg_as4resend_rst:HelpPageBase,IKeywordResolver{
		/// <summary>The symmetric key (CryptoHelper2.GetKey); the last two arguments are not used.</summary>
		internal static byte[] GetInitVector<T0>(T0 algorithm, int check1, int check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.Key;
		}
public pg_as4resend_rst():base((string)null,(string)null,(string)null,"*"){}
/// <summary>
/// The frame header condition is the same as on the sibling pages: a non-null wrapper and
/// ctxi.Format.Validity.Depth() of 1 or less. When it does not hold, the header is omitted and the page is
/// still written. Unlike the AS2 page, this text points to the Ports automation settings and gives
/// a resend default of 5 attempts after 10 minutes. The retry default is 5 retries every 60
/// minutes. These figures are fixed prose and must be kept in step by hand with the actual
/// settings. The literal is written unescaped, and the marker pair follows it, enclosing nothing.
/// </summary>
protected internal override void Exec(ScriptContext ctxi){IFileAccessor context=ContextFactory.CreateWrapper();if(context != null && ctxi.Format.Validity.Depth() <= 1L)context.CreateResponse().SetHeader("X-Frame-Options","SAMEORIGIN");PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Resend and Retry Configuration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>When an error occurs during the automated sending of a transmission, the Resend and Retry settings, in the <b>Ports->Settings->Automation Settings</b> section of the application, can be used to govern how the application will respond to transmission errors without user intervention.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Retry Interval and Count</h2>\r\r\n</p>\r\r\n\r\r\n<p>\r\nA Retry is triggered when the response from the trading partner does not contain a 200 OK positive status, indicating that the server has received the transmission. Errors that occur under these conditions may be transient, since the server may be temporarily unavailable. </p>\r\r\n\r\r\n<p>By default, MelmeTro Connect will make up to 5 attempts to retry sending a failed file every 60 minutes before considering the transmission a failure. You can configure the interval in minutes that the application will wait before retrying the transmission in the <b>Retry Interval</b> field. You can configure the maximum number of retries that the application will attempt in the <b>Retry Count</b> field.\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Resend Interval and Count</h2>\r\r\n</p>\r\r\n\r\r\n<p>\r\nA Resend is triggered when an asynchronous receipt is requested from the partner and an asynchronous receipt does not arrive in the specified resend interval. The application will then attempt to resend the transmission to the trading partner. </p>\r\r\n\r\r\n<p>By default MelmeTro Connect will make up to 5 attempts to resend a transmission for which the receipt has not arrived 10 minutes after the message was sent. </p>\r\r\n\r\r\n<p>Since a resend of the transmission takes place after a 200 OK server response has been received from the trading partner, the retry count for a file is reset between potential resend attempts. \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n",false,false),ctxi);PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);}
/// <summary>
/// The page acts as its own root keyword.
/// </summary>
public HelpPageBase GetRootKeyWord(){return this;}
/// <summary>
/// Uses the base helper so that this page runs the same way as the others.
/// </summary>
public void ExecRSB(ScriptContext ctxi){HelpPageBase.ApplyContext(this,ctxi);}
/// <summary>
/// A nested holder with a label, a target and an enabled flag. Its fields are internal and mutable,
/// and its constructor sets none of them, so they start as null, null and false.
/// </summary>
internal sealed class HelpState{internal string Label;internal ChannelInfo Target;internal bool IsEnabled;internal HelpState(){}
}
}
}
