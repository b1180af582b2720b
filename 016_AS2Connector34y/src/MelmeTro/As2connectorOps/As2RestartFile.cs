using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	///   This operation is no longer used. Use As2ReceiveFile and/or As2ReceiveMDN to receive files and MDNs.
	/// </summary>
  public class As2RestartFile : RSBOperation
  {
    MelmeTro.PortOps.RestartFile obj = new MelmeTro.PortOps.RestartFile();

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
      MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
      obj.Exec(ctx);
    }
  }
}
