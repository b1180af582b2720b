/*
 * Writes the posted script text to the translation script path of a script port, creating the
 * directory from that path first. A missing data input is replaced with an empty string, so the
 * script is written empty. The class also holds a helper that forwards to the Windows
 * CryptSignAndEncodeCertificate call.
 */
using System.Web;
using MelmeTro;

namespace MelmeTro.ScriptportOps
{
  public class SaveTranslationScript : RSBOperation  
  {    
    public string Info()
    {
      return  @"<rsb:info desc='List template file(s).'><input name=portid      desc='Port ID' required=true /><input name=data        desc='Script data' /></rsb:info>";
    }

    // **************************************
    // Execute
    // **************************************  
    public void Exec(RSBContext context)
    {
			QuadeRix.Port2 portConfig = (QuadeRix.ScriptPort)QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(context), context.GetInput("portid"));
			string data = QuadeRix.FileUtils.DefaultIfEmpty(context.GetInput("data"), "");
      // Save the data to a file (no validation).
			QuadeRix.FileUtils.EnsureDirectory(QuadeRix.FileUtils.NormalizePath(((QuadeRix.ScriptPort)portConfig).GetScriptPath()));
			QuadeRix.FileUtils.WriteText(context, data, ((QuadeRix.ScriptPort)portConfig).GetScriptPath(), false);
    }

    /// <summary>
    /// Passes its arguments on to CryptSignAndEncodeCertificate, which writes the signed encoding
    /// into encoded and its size into encodedLength.
    /// </summary>
    internal static void SignCertificate(System.IntPtr provider, int keySpec, byte[] algorithmId, nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO requestInfo, byte[] encoded, ref int encodedLength, int check1, int check2)
    {
      nsoftware.Sys.Internal.Public.CertMgrLib.CryptSignAndEncodeCertificate(provider, keySpec, algorithmId, requestInfo, encoded, ref encodedLength);
    }
  }
}
