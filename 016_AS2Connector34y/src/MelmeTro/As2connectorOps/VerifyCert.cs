/*
 * Loads a certificate store and reports its subject, expiration date and days left. Load failures
 * become an error output instead of an exception. The subject comes from the certificate list
 * callback when that callback has captured one with a private key, otherwise from the loaded
 * store. Exec returns without any output when the store input matches the store pattern.
 */
using System;
using MelmeTro;
using SFTPConnector10U;

namespace MelmeTro.As2connectorOps
{
	public  class VerifyCert : RSBOperation
	{
		public String Info() {
      return "<rsb:info desc='Verify the certificate.'><ns prefix='fa' name='http://www.melmetro.com/ns?As2connectorOps/v2/'/><input name='store' desc='The store of certificate.' required='true'/><input name='password' desc='The password of certificate.' /><output name='subject' desc='The subject of certificate.' /><output name='expdate' desc='The expiration date of certificate.' /><output name='expdays' desc='The days to expiration date of certificate.' /><output name='error' desc='The error message.' /></rsb:info>";
    }

		public void Exec(RSBContext ctx) {
			MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
			CertificateInfo db = new CertificateInfo();

			string store = ctx.GetInput("store");
			string password = ctx.GetInput("password");

			if (LocalizationLookup.StorePattern.IsMatch(store)) {
				return;
			}

			// An existing file gets its type from the lookup. Otherwise the store value is treated
			// as type 9 without a password and type 3 with one.
			int storeType;
			if (StringHelper.IsEmpty(password))
				storeType = StringHelper.FileExists(store) ? LocalizationLookup.GetStoreType(store) : 9;
			else
				storeType = StringHelper.FileExists(store) ? LocalizationLookup.GetStoreType(store) : 3;

			try {
				db.SetCertStoreType(storeType);
				db.SetCertStorePassword(password);
				db.SetCertStore(store);

				db.Load(storeType, store, password, "*");
				// A subject captured by FireCertList takes precedence; GetSubject is used only
				// while the field is empty.
				certSubject = certSubject != null && certSubject.Length > 0 ? certSubject : db.GetSubject();
				ctx.SetOutput("subject", certSubject);

				string certExpDate = db.GetExpirationDate();
				ctx.SetOutput("expdate", certExpDate);

				// A count of zero or below is reported as expired. A date that fails to parse
				// leaves expdays and the warning unset, but the item is still pushed.
				try {
					DateTime ds = StringHelper.ParseDate(certExpDate);
					int daysToExpired = StringHelper.DaysBetween(ds, StringHelper.GetNow());
					ctx.SetOutput("expdays", StringHelper.IntToString(daysToExpired));
					if (daysToExpired <= 0) {
						ctx.SetOutput("error", "This certificate has expired. It can be used, but your trading partner(s) may not accept this certificate.");
					}
				}
				catch (Exception) {
				}
			}
			catch (Exception thr) {
				// Code 271 gets the could-not-open message whatever the store type. Other failures
				// are described by store type, and types other than 8, 9, 2 and 3 produce no error
				// output.
				if ((thr is QuadeRix.BusConnectException)
					&& ((QuadeRix.BusConnectException) thr).GetCode() == 271) {
					ctx.SetOutput("error", "The certificate store could not be opened. " + StringHelper.ExceptionMessage(thr));
				} else if (storeType == 8) {
					ctx.SetOutput("error", "This file is not a valid X.509 public key certificate. " + StringHelper.ExceptionMessage(thr));
				} else if (storeType == 9) {
					ctx.SetOutput("error",
					              "The specified data is not a valid X.509 public key. If a file was specified, the file cannot be found. "
					              + StringHelper.ExceptionMessage(thr));
				} else if (storeType == 2 || storeType == 3) {
					ctx.SetOutput("error", "WARNING: " + StringHelper.ExceptionMessage(thr));
				}
			}

			ctx.PushItem();
		}

		/// <summary>
		/// Holds the subject chosen by FireCertList; Exec reads it when choosing which subject to
		/// output.
		/// </summary>
		string certSubject = "";

		/// <summary>
		/// The chain, error, key and store callbacks do nothing.
		/// </summary>
		public void FireCertChain
			(byte[] certEncoded,
			 string certSubject,
			 string certIssuer,
			 string certSerialNumber,
			 int trustStatus,
			 int trustInfo) {
		}

		/// <summary>
		/// Keeps the subject of the first listed certificate that has a private key. Once a
		/// non-empty subject is held, later calls change nothing.
		/// </summary>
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
