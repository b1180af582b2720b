using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
/// <summary>
/// Creates a key pair for "FirstName LastName &lt;Email&gt;" with the page's algorithm, length,
/// hashes and validity, protected by the passphrase, in the keyring of an OpenPGP port (its home
/// directory).
/// </summary>
public class CreatePGPKey: RSBOperation {
   public string Info() {
      return "<rsb:info title='Create PGP Key' desc='Creates a key in the keyring of an OpenPGP port.'>" +
         "  <input name='portid'                    desc='The id of the port.' required='true' />" +
         "  <input name='firstname'                 desc='The first name.' required='true' />" +
         "  <input name='lastname'                  desc='The last name.' />" +
         "  <input name='email'                     desc='The email.' required='true' />" +
         "  <input name='passphrase'                desc='The passphrase.' required='true' />" +
         "  <input name='validityperiod'            desc='Validity period (in years); 0 never expires.' />" +
         "  <input name='keyalgorithm'              desc='The public key algorithm.' />" +
         "  <input name='keylength'                 desc='The public key length.' />" +
         "  <input name='keyencryptionalgorithm'    desc='The algorithm that protects the secret key.' />" +
         "  <input name='keysignaturehashalgorithm' desc='The hash of the key signature.' />" +
         "  <output name='userid' desc='The user id of the key.' />" +
         "  <output name='keyid'  desc='The id of the key.' />" +
         "</rsb:info>";
   }

   public void Exec(RSBContext ctx) {
      PgpSettings port = (PgpSettings)Port2.GetPort(DbHelper.ReadDataPath(ctx), ctx.GetInput("portid"));
      string userId = (ctx.GetInput("firstname") + " " + ctx.GetInput("lastname")).Trim() + " <" + ctx.GetInput("email") + ">";
      PgpKeyCommands keys = new PgpKeyCommands(null, this);
      keys.OpenKeyring(port.HomeDirectory());
      Configure(keys, "PublicKeyAlgorithm", ctx.GetInput("keyalgorithm"));
      Configure(keys, "PublicKeyLength", ctx.GetInput("keylength"));
      Configure(keys, "KeyEncryptionAlgorithm", ctx.GetInput("keyencryptionalgorithm"));
      Configure(keys, "PublicKeySignatureHashAlgorithm", ctx.GetInput("keysignaturehashalgorithm"));
      if (!FileUtils.IsNullOrEmpty(ctx.GetInput("validityperiod"))) {
         Configure(keys, "KeyValidityTime", FileUtils.IntToString(FileUtils.ParseIntOrDefault(ctx.GetInput("validityperiod"), 1) * 365));
      }
      keys.CreateKey(userId, ctx.GetInput("passphrase"));
      keys.SaveKeyring(port.HomeDirectory());
      ctx.SetOutput("userid", userId);
      ctx.SetOutput("keyid", keys.GetSyncObject().GetKeyIdText());
      ctx.PushItem();
   }

   private static void Configure(PgpKeyCommands keys, string name, string value) {
      if (!FileUtils.IsNullOrEmpty(value)) {
         keys.GetConfigValue(name + "=" + value);
      }
   }
}
//===================================================================================
}
