namespace QuadeRix
{
	/// <summary>
	/// The certificate store of the platform's security API (used while
	/// ProviderBase.UsePlatformSecurityApi is set). In .NET the platform stores are reached
	/// through X509Store and the PKCS#12 and key file readers, so OpenStore picks the store that
	/// serves the store type (0 user and 1 machine: CertificateStore5; 2 and 3 PFX:
	/// Pkcs12CertificateStore; 6 and above: CertificateStore6; 11 and 12 PKCS#7:
	/// Pkcs7CertificateStore) and every member goes to it. Before OpenStore the system store
	/// serves.
	/// </summary>
	internal sealed class WindowsStore : IFileSessionWriter
	{
		private IFileSessionWriter store;

		private IFileSessionWriter Store()
		{
			if (store == null)
			{
				store = new CertificateStore5();
			}
			return store;
		}

		public void OpenStore(int funcID, byte[] funcParams, string Rs)
		{
			if (funcID == 11 || funcID == 12)
			{
				store = new Pkcs7CertificateStore();
			}
			else if (funcID == 0 || funcID == 1)
			{
				store = new CertificateStore5();
			}
			else if (funcID == 2 || funcID == 3)
			{
				store = new Pkcs12CertificateStore();
			}
			else if (funcID >= 6)
			{
				store = new CertificateStore6();
			}
			else
			{
				throw new ProtocolException(271, "Store type not supported.");
			}
			store.OpenStore(funcID, funcParams, Rs);
		}

		public void ImportCertificate(string DataSource, int Tables, int SampleSeed, Certificate RowCount, CertificateInfo2 Request, UntypedList Options, string StoreConfig, int ResponseFormat, string SampleStore) { Store().ImportCertificate(DataSource, Tables, SampleSeed, RowCount, Request, Options, StoreConfig, ResponseFormat, SampleStore); }
		public void ExportChain(CertificateManager options) { Store().ExportChain(options); }
		public void DeleteCertificate(string lDataSource) { Store().DeleteCertificate(lDataSource); }
		public CertificateInfo2 GetCertificateInfo(string value, byte[] output) { return Store().GetCertificateInfo(value, output); }
		public void ExportPfx(string value, string type) { Store().ExportPfx(value, type); }
		public Certificate[] FindCertificates(string value) { return Store().FindCertificates(value); }
		public nint GetHandle() { return Store().GetHandle(); }
		public int GetSlotIndex() { return Store().GetSlotIndex(); }
		public string ExportPrivateKey(string lrowName, string lcolName) { return Store().ExportPrivateKey(lrowName, lcolName); }
		public bool HasPrivateKey(string name) { return Store().HasPrivateKey(name); }
		public string GetKeyContainerName(string name) { return Store().GetKeyContainerName(name); }
		public IPrivateKey GetPrivateKeyInfo(string name, string password) { return Store().GetPrivateKeyInfo(name, password); }
		public string ExportPublicKey(string name, byte[] data) { return Store().ExportPublicKey(name, data); }
		public ICertificate GetPublicKeyInfo(string name, byte[] dset) { return Store().GetPublicKeyInfo(name, dset); }
		public void ImportPfxFile(string dataSource, string uid, string pword, int pFlag) { Store().ImportPfxFile(dataSource, uid, pword, pFlag); }
		public void ImportWithKeyContainer(byte[] dattaset, string uid, string pword, int pFlag) { Store().ImportWithKeyContainer(dattaset, uid, pword, pFlag); }
		public void ImportRawCertificate(string pPackageName, int pFixedDimensions, int pAccess, Certificate pCatalog, CertificateInfo2 pOperations, UntypedList pSType, string pOptions, int pLibrarypath, string pSource) { Store().ImportRawCertificate(pPackageName, pFixedDimensions, pAccess, pCatalog, pOperations, pSType, pOptions, pLibrarypath, pSource); }
		public void CloseStore() { Store().CloseStore(); }
		public void SetHandle(nint handle) { Store().SetHandle(handle); }
		public string CreateCertificateRequest(byte[] dataset, long pOptions, int pStringLength) { return Store().CreateCertificateRequest(dataset, pOptions, pStringLength); }
	}
}
