using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
/// <summary>
/// The ASCII-armored public key of a key in the keyring of an OpenPGP port, for the page that
/// offers it for download (it prints pubkickey).
/// </summary>
public class ExportPGPKey: RSBOperation {
   public string Info() {
      return "<rsb:info title='Export PGP Key' desc='Exports the public key of a key in the keyring of an OpenPGP port.'>" +
         "  <input name='portid'     desc='The id of the port.' required='true' />" +
         "  <input name='userid'     desc='The user id (or key id) of the key.' required='true' />" +
         "  <output name='pubkickey' desc='The ASCII-armored public key.' />" +
         "</rsb:info>";
   }

   public void Exec(RSBContext ctx) {
      PgpSettings port = (PgpSettings)Port2.GetPort(DbHelper.ReadDataPath(ctx), ctx.GetInput("portid"));
      PgpKeyCommands keys = new PgpKeyCommands(null, this);
      keys.OpenKeyring(port.HomeDirectory());
      keys.SetCurrentKey(new PgpKey(port.HomeDirectory(), ctx.GetInput("userid")));
      string file = Path.GetTempFileName();
      try {
         keys.ExportPublicKey(file, true);
         ctx.SetOutput("pubkickey", File.ReadAllText(file));
         ctx.PushItem();
      } finally {
         File.Delete(file);
      }
   }
}
//===================================================================================
}
