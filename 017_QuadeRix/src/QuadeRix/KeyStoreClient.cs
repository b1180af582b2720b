namespace QuadeRix
{
	/// <summary>
	/// The certificate manager of the port operations: CertStoreClient over the CertificateStore,
	/// under the names the operations call.
	/// </summary>
	internal class KeyStoreClient : CertStoreClient
	{
		/// <summary>Sets ("Name=value") or reads ("Name") a setting of the store, such as CertValidityTime or CertIsGenerated.</summary>
		public string ReadEntryEnumerable(string setting) { return ReadNamedText(setting); }
		public void SetStorageIndex(int type) { WriteRawKind(type); }
		public void SetCommitText(string password) { WriteRawName(password); }
		public void CommitText(string path) { WriteRawText(path); }
		public void WriteRecord(int type, string store, string password, string subject) { AddIdRecord(type, store, password, subject); }
		public byte[] ReadBlob() { return ReadFirstBlob(); }
		public string ReadKeyComparableAlt() { return ReadEquatableKeyText(); }
		public string ReadKeyCharSequence() { return ReadComparableTextB(); }
		public string ReadKeyText() { return ReadSecondText(); }
		public string ReadKeyConvertibleTwo() { return ReadEquatableTextB(); }
		public string ReadKeyChars() { return ReadTextAlt(); }
		/// <summary>Creates a self-signed certificate for the subject with the serial number.</summary>
		public void SetEntry(string subject, int serialNumber) { WriteNamedNumber(subject, serialNumber); }
		/// <summary>Saves the certificate and its key as a PFX file.</summary>
		public void MoveEntry(string pfxFile, string password) { WriteTwoTexts(pfxFile, password); }
		/// <summary>Saves the certificate's public part as a .cer file.</summary>
		public void WriteKeyTag(string cerFile) { RemoveEntryByName(cerFile); }
	}
}
