using System;
using System.IO;
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
public class ImportPGPKey: RSBOperation {
   public string Info() {
      return "<rsb:info title='Import PGP Key' desc='Imports the key of an uploaded key file (.gpg) into the keyring of an OpenPGP port.'>" +
         "  <input name='portid'       desc='The id of the port.' required='true' />" +
         "  <input name='inputname'    desc='The name of the file input tag.' required='true' />" +
         "  <output name='userid'      desc='The user id of the imported key.' />" +
         "  <output name='hassecretkey' desc='Whether the imported key holds a secret key.' />" +
         "</rsb:info>";
   }

   public void Exec(RSBContext ctx) {
      if (FileUtils.IsNullOrEmpty(ctx.GetInput("inputname"))) {
         throw new RSBException("ImportPGPKey", "The InputName must be set.");
      }
      PgpSettings port = (PgpSettings)Port2.GetPort(DbHelper.ReadDataPath(ctx), ctx.GetInput("portid"));
      // The uploaded file is received into a folder of its own and removed after the import.
      string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      try {
         RSBItem inItem = ctx.CreateItem();
         inItem.SetAttr("inputname#", ctx.GetInput("inputname"));
         inItem.SetAttr("path#", folder);
         RSBItem[] items = ctx.GetFeed("httpReceive", inItem);
         if (items.Length == 0 || FileUtils.IsNullOrEmpty(items[0].GetAttr("http:filename"))) {
            throw new RSBException("ImportPGPKey", "No key file was received.");
         }
         string file = Path.Combine(folder, Path.GetFileName(items[0].GetAttr("http:filename")));
         // The file's own key is read with no keyring open: after an import into the port's keyring
         // its first key, not the imported one, is current.
         PgpKeyCommands read = new PgpKeyCommands(null, this);
         read.ImportKey(file, "*");
         PgpKeyCommands keys = new PgpKeyCommands(null, this);
         keys.OpenKeyring(port.HomeDirectory());
         keys.ImportKey(file, "*");
         PgpKey key = read.GetSyncObject();
         // The user id, as ListKeys gives it (GetName is the key's algorithm).
         ctx.SetOutput("userid", key.GetFingerprintHex());
         ctx.SetOutput("hassecretkey", key.HasSecretKey() ? "True" : "False");
         ctx.PushItem();
      } finally {
         Directory.Delete(folder, true);
      }
   }

   /// <summary>A key ring list and a home directory path, which PgpImportBatch, MailHeaderCodec and AtomEntry keep their state in.</summary>
   internal sealed class ImportContext {
      internal ElementList KeyRing;
      internal string HomeDirectoryPath;
   }
}
//===================================================================================
}
