/*
 * Holds one connection profile's settings under the AS4 section. Typed getters read stored values
 * with defaults, and a static table maps lowercase keys to display names. The same keys, each with
 * an empty value, form ImportedKeys, which is added to the values on load and before save so that
 * every known key is present. Saving also recomputes the private certificate subject when a
 * certificate is stored.
 */
using System.Collections;
using MelmeTro.PortOps;
using QuadeRix;

namespace QuadeRix
{
	public class ConnectionSettings8 : ConnectionProfile
	{
		/// <summary>
		/// Maps each stored lowercase key to its display name; it is filled once by the static
		/// constructor and read by MapKey.
		/// </summary>
		public static TypedTable<string, string> DisplayNames;
		public static TypedTable<string, string> ImportedKeys;
		public ConnectionSettings8(string portId)
			: base(portId)
		{
		}

		static ConnectionSettings8()
		{
			DisplayNames = new TypedTable<string, string>();


			ImportedKeys = new TypedTable<string, string>();


			DisplayNames.Put("identifier", "Identifier");
			DisplayNames.Put("privatecertificate", "PrivateCertificate");
			DisplayNames.Put("privatecertificatepassword", "PrivateCertificatePassword");
			DisplayNames.Put("privatecertificatesubject", "PrivateCertificateSubject");
			DisplayNames.Put("signingcertificate", "SigningCertificate");
			DisplayNames.Put("signingcertificatepassword", "SigningCertificatePassword");
			DisplayNames.Put("signingcertificatesubject", "SigningCertificateSubject");
			DisplayNames.Put("tokenuser", "TokenUser");
			DisplayNames.Put("tokenpassword", "TokenPassword");
			DisplayNames.Put("publicdomain", "PublicDomain");
			// Each display-name key is copied into ImportedKeys with an empty value, ten in all; a
			// key that is already present keeps its value.
			object w = FileUtils.CopyMap<string, string>(DisplayNames);
			while ((w as ListCursor).HasNext())
			{
				string key = (string)((w as ListCursor).Next());
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ImportedKeys, key, 890, '\u0321'))
				{
					ImportedKeys.Put(key, "");
				}
			}
		}

		public string GetIdentifier()
		{
			object ap = FileUtils.DefaultIfEmpty(GetValue("identifier"), "");
			return (string)ap;
		}

		public string GetPrivateCertificate()
		{
			// The stored certificate path is resolved against the data directory, and an empty
			// result becomes an empty string.
			object ap = FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("privatecertificate")), "");
			return ap as string;
		}

		public string GetPrivateCertificatePassword()
		{
			object ap = FileUtils.DefaultIfEmpty(GetValue("privatecertificatepassword"), "");
			return ap as string;
		}

		public string GetPrivateCertificateSubject()
		{
			// An empty subject defaults to "*", unlike the other getters, which default to an
			// empty string.
			object ap = FileUtils.DefaultIfEmpty(GetValue("privatecertificatesubject"), "*");
			return ap as string;
		}

		public string GetSigningCertificate()
		{
			object ap = FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("signingcertificate")), "");
			return ap as string;
		}

		public string GetSigningCertificatePassword()
		{
			object ap = FileUtils.DefaultIfEmpty(GetValue("signingcertificatepassword"), "");
			return ap as string;
		}

		public string GetSigningCertificateSubject()
		{
			object ap = FileUtils.DefaultIfEmpty(GetValue("signingcertificatesubject"), "*");
			return (string)ap;
		}

		public string GetTokenUser()
		{
			object yt = FileUtils.DefaultIfEmpty(GetValue("tokenuser"), "");
			return yt as string;
		}

		public string GetTokenPassword()
		{
			object bl = FileUtils.DefaultIfEmpty(GetValue("tokenpassword"), "");
			return (string)bl;
		}

		/// <summary>
		/// Empty keys pass through unchanged, known keys get their display name, and any other key
		/// falls back to the base mapping.
		/// </summary>
		protected override string MapKey(string key)
		{
			object nN;
			if (FileUtils.IsNullOrEmpty(key))
			{
				nN = key;
			}
			else
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(DisplayNames, key, 176, '\u00eb'))
				{
					nN = DisplayNames.Get(key);
				}
				else
				{
					nN = base.MapKey(key);
				}
			return nN as string;
		}

		protected override void PrepareSave()
		{
			// When a private certificate path is stored, its subject is rewritten from the file
			// under the data directory and its password, before the missing keys are added and the
			// base save runs.
			if (!FileUtils.IsNullOrEmpty(GetValue("privatecertificate")))
			{
				SetValue("privatecertificatesubject", CertificateHelper.GenerateCertificate(FileUtils.CombineRelativePath(DataDirectory(), GetValue("privatecertificate")), GetValue("privatecertificatepassword")));
			}
			AddMissing(ImportedKeys);
			base.PrepareSave();
		}

		protected override void OnLoaded()
		{
			AddMissing(ImportedKeys);
			base.OnLoaded();
		}

		protected override string GetSectionName()
		{
			return "AS4";
		}
	}
}
