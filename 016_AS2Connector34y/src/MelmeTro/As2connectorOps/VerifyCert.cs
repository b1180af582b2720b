using System;
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public  class VerifyCert : RSBOperation, ICertSink
	{
		public String Info() {
      return "<rsb:info desc='Verify the certificate.'><ns prefix='fa' name='http://www.melmetro.com/ns?As2connectorOps/v2/'/><input name='store' desc='The store of certificate.' required='true'/><input name='password' desc='The password of certificate.' /><output name='subject' desc='The subject of certificate.' /><output name='expdate' desc='The expiration date of certificate.' /><output name='expdays' desc='The days to expiration date of certificate.' /><output name='error' desc='The error message.' /></rsb:info>";
    }

		public void Exec(RSBContext ctx) {
			LicenseValidator.CheckLicense(ctx);
			As2Client db = new As2Client(this);

			string store = ctx.GetInput("store");
			string password = ctx.GetInput("password");

			if (As2Helper.MacAddressPattern.IsMatch(store)) {
				return;
			}

			int storeType;
			if (FileHelper.IsEmpty(password))
				storeType = FileHelper.Exists(store) ? As2Helper.GetCertificateType(store) : 9;
			else
				storeType = FileHelper.Exists(store) ? As2Helper.GetCertificateType(store) : 3;

			try {
				db.SetPort(storeType);
				db.SetPartnerId(password);
				db.SetLocalId(store);
				db.GetResult();

				db.SendMessage(storeType, store, password, "*");
				certSubject = certSubject != null && certSubject.Length > 0 ? certSubject : db.GetSummary();
				ctx.SetOutput("subject", certSubject);

				string certExpDate = db.GetVersion();
				ctx.SetOutput("expdate", certExpDate);

				try {
					DateTime ds = FileHelper.ParseDate(certExpDate);
					int daysToExpired = FileHelper.DaysBetween(ds, FileHelper.Now());
					ctx.SetOutput("expdays", FileHelper.FormatInt(daysToExpired));
					if (daysToExpired <= 0) {
						ctx.SetOutput("error", "This certificate has expired. It can be used, but your trading partner(s) may not accept this certificate.");
					}
				}
				catch (Exception) {
				}
			}
			catch (Exception thr) {
				if ((thr is ClientException)
					&& ((ClientException) thr).GetErrorCode() == 271) {
					ctx.SetOutput("error", "The certificate store could not be opened. " + FileHelper.GetErrorMessage(thr));
				} else if (storeType == 8) {
					ctx.SetOutput("error", "This file is not a valid X.509 public key certificate. " + FileHelper.GetErrorMessage(thr));
				} else if (storeType == 9) {
					ctx.SetOutput("error",
					              "The specified data is not a valid X.509 public key. If a file was specified, the file cannot be found. "
					              + FileHelper.GetErrorMessage(thr));
				} else if (storeType == 2 || storeType == 3) {
					ctx.SetOutput("error", "WARNING: " + FileHelper.GetErrorMessage(thr));
				}
			}

			ctx.PushItem();
		}

		string certSubject = "";

		public void FireCertChain
			(byte[] certEncoded,
			 string certSubject,
			 string certIssuer,
			 string certSerialNumber,
			 int trustStatus,
			 int trustInfo) {
		}

		public void FireCertList
			(byte[] certEncoded,
			 string certSubject,
			 string certIssuer,
			 string certSerialNumber,
			 bool hasPrivateKey) {

			if (this.certSubject != null && this.certSubject.Length != 0) {
				return;
			}

			if (hasPrivateKey) {
				this.certSubject = certSubject;
			}
		}

		public void FireError(int errorCode, string description) {}

		public void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) {}

		public void FireStoreList(string certStore) {}
	}
}
