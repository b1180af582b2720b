/*
 * Holds a name and a byte payload on a MessageBase and exposes both through getters.
 */
using System.Web;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography.X509Certificates;

namespace EltaFen
{
  internal sealed partial class NamedPayload : MessageBase
  {
    public NamedPayload(string name, byte[] payload)
    {
      this.Path = "";
      this.data = new byte[0];
      this.Path = name;
      this.data = payload;
    }

    public string GetName()
    {
      return this.Path as string;
    }

    public byte[] GetPlatform()
    {
      // Returns the stored array itself, so callers share it with this instance.
      return this.data as byte[];
    }

    public void SetData(byte[] payload)
    {
      this.data = CertificateCodec.CopyBytes(payload);
    }

    public override object Clone()
    {
      // This is a shallow copy, so the clone shares the same data array until SetData replaces it
      // on one side.
      return MemberwiseClone();
    }
  }
}
