namespace QuadeRix {
//===================================================================================
/// <summary>
/// The settings of an OpenPGP port, as its settings form stores them: the operation (Encode or
/// Decode), encryption, signing and compression with their keys and algorithms, the decryption
/// and verification keys, the keyring directory and the overwrite flag. Under the names
/// OpenpgpportOps.SendFile reads them by, GetReceiveFolder is the operation (1 for Encode),
/// Load, GetPortType and GetPortId the encrypt, sign and compress switches, GetSentFolder,
/// GetPendingFolder and Save the encryption algorithm, recipient key and decryption key, and
/// GetSentSubfolder the decryption key's passphrase; Port2's folders stay reachable through a
/// cast.
/// </summary>
public class PgpSettings: Port2 {
   public static TypedTable<string,string> KeyDisplayNames = new TypedTable<string,string>();
   public static TypedTable<string,string> DefaultValues = new TypedTable<string,string>();

   public PgpSettings(string t, string u): base(t, u) {
      this.SetPortType("OpenPGP");
   }

   static PgpSettings() {
      //present man hash table -> real db schema field
      KeyDisplayNames.Put("automationenabled", "AutomationEnabled");
      KeyDisplayNames.Put("operation", "Operation");
      KeyDisplayNames.Put("useencryption", "UseEncryption");
      KeyDisplayNames.Put("encryptionkeyid", "EncryptionKeyId");
      KeyDisplayNames.Put("encryptionalgorithm", "EncryptionAlgorithm");
      KeyDisplayNames.Put("usesigning", "UseSigning");
      KeyDisplayNames.Put("signingkeyid", "SigningKeyId");
      KeyDisplayNames.Put("signingkeypassphrase", "SigningKeyPassphrase");
      KeyDisplayNames.Put("signaturealgorithm", "SignatureAlgorithm");
      KeyDisplayNames.Put("usecompression", "UseCompression");
      KeyDisplayNames.Put("compressionmethod", "CompressionMethod");
      KeyDisplayNames.Put("decryptionkeyid", "DecryptionKeyId");
      KeyDisplayNames.Put("decryptionkeypassphrase", "DecryptionKeyPassphrase");
      KeyDisplayNames.Put("verificationkeyid", "VerificationKeyId");
      KeyDisplayNames.Put("homedirectory", "HomeDirectory");
      KeyDisplayNames.Put("enableoverwrite", "EnableOverwrite");
      KeyDisplayNames.Put("asciiarmor", "ASCIIArmor");
      KeyDisplayNames.Put("clearsignature", "ClearSignature");
      KeyDisplayNames.Put("localfilescheme", "LocalFileScheme");
      var mani = FileUtils.CopyMap(KeyDisplayNames);
      while (mani.HasNext()) {
         var paraminfo =(string) mani.Next();
         if (DefaultValues.ContainsKey(paraminfo)== false )
            DefaultValues.Put(paraminfo,"");
      }
   }

   private string Setting(string name) {
      return FileUtils.DefaultIfEmpty(GetValue(name), "");
   }

   private bool Flag(string name) {
      return FileUtils.ParseBool(GetValue(name), false);
   }

   /// <summary>1 for Encode (encrypt and/or sign), 0 for Decode (decrypt and verify).</summary>
   public new int GetReceiveFolder() {
      return Setting("operation").Equals("Encode", System.StringComparison.OrdinalIgnoreCase) ? 1 : 0;
   }

   public new bool Load() {
      return Flag("useencryption");
   }

   public new bool GetPortType() {
      return Flag("usesigning");
   }

   public new bool GetPortId() {
      return Flag("usecompression");
   }

   public new string GetSentFolder() {
      return Setting("encryptionalgorithm");
   }

   public new string GetPendingFolder() {
      return Setting("encryptionkeyid");
   }

   public new string Save() {
      return Setting("decryptionkeyid");
   }

   public new string GetSentSubfolder() {
      return Setting("decryptionkeypassphrase");
   }

   public string SignatureAlgorithm() {
      return Setting("signaturealgorithm");
   }

   public string DataDirectory() {
      return Setting("compressionmethod");
   }

   public string SigningKeyId() {
      return Setting("signingkeyid");
   }

   public string GetEmptyKeyValue() {
      return Setting("signingkeypassphrase");
   }

   public string DecryptionKeyId() {
      return Setting("verificationkeyid");
   }

   public string HomeDirectory() {
      return Setting("homedirectory");
   }

   public bool EnableOverwrite() {
      return Flag("enableoverwrite");
   }

   public bool AsciiArmor() {
      return Flag("asciiarmor");
   }

   public bool ClearSignature() {
      return Flag("clearsignature");
   }

   public string LocalFileScheme() {
      return Setting("localfilescheme");
   }

   public override bool IsActive() {
      bool parm = false ;

      return parm;
   }

   protected override void PrepareSave() {
      this.AddMissing(DefaultValues);
      base.PrepareSave();
   }

   protected override void OnLoaded() {
      this.AddMissing(DefaultValues);
      base.OnLoaded();
   }

}

//===================================================================================
}
