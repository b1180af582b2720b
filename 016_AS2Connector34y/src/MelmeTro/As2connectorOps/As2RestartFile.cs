using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	///   This operation is no longer used. Use As2ReceiveFile and/or As2ReceiveMDN to receive files and MDNs.
	/// </summary>
  public class As2RestartFile : RSBOperation
  {
    AS2Connector34y.RestartFileOperation obj = new AS2Connector34y.RestartFileOperation();

    public string Info()
    {
      var rs = obj.Info();
      return rs;
    }

    /// <summary>
    /// Still checks the license before delegating, like the other transfer operations.
    /// </summary>
    public void Exec(RSBContext ctx)
    {
      AS2Connector34y.LicenseValidator.CheckLicense(ctx);
      obj.Exec(ctx);
    }
  }
}
