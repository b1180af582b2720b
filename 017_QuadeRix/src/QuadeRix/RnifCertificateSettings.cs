namespace QuadeRix
{
	/// <summary>
	/// The RNIF profile: this party's business identifier and its private and signing certificates.
	/// </summary>
	public class RnifCertificateSettings : ConnectionProfile
	{
		// The settings the profile form shows, added empty when the profile has none yet.
		private static readonly TypedTable<string, string> Keys = new TypedTable<string, string>();

		static RnifCertificateSettings()
		{
			foreach (string key in new string[] { "businessidentifier", "businesslocation", "publicdomain", "privatecertificate", "privatecertificatepassword", "privatecertificatesubject", "signingcertificate", "signingcertificatepassword", "signingcertificatesubject" })
				Keys.Put(key, "");
		}

		public RnifCertificateSettings(string dataDirectory) : base(dataDirectory)
		{
		}

		protected override void OnLoaded()
		{
			AddMissing(Keys);
			base.OnLoaded();
		}

		protected override void PrepareSave()
		{
			AddMissing(Keys);
			base.PrepareSave();
		}

		protected override string GetSectionName()
		{
			return "RNIF";
		}

		public string GetBusinessIdentifier()
		{
			return FileUtils.DefaultIfEmpty(GetValue("businessidentifier"), "");
		}

		/// <summary>The private certificate (decryption, and signing when no signing certificate is set).</summary>
		public new string GetSettings()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("privatecertificate")), "");
		}

		public string GetPrivateCertificatePassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("privatecertificatepassword"), "");
		}

		public string GetPrivateCertificateSubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("privatecertificatesubject"), "*");
		}

		public string GetSigningCertificate()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("signingcertificate")), "");
		}

		public string GetSigningCertificatePassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signingcertificatepassword"), "");
		}

		public string GetSigningCertificateSubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signingcertificatesubject"), "*");
		}
	}
}
