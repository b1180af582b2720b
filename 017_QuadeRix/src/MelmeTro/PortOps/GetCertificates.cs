/*
 * Lists or reads certificate files stored in the user's data path. Without a name, Exec lists the
 * files that match the requested category and pushes one item per file with its name, store type
 * and base-64 contents. With a name, it first checks that the path stays inside the data folder.
 * It then loads the certificate through KeyStoreClient with the given password and pushes a single
 * item with subject, password, expiry details and contents. Every failure is rethrown as an
 * RSBException named GetCertificates.
 */
using System;
using System.Collections.Generic;


using QuadeRix;
namespace MelmeTro.PortOps
{
	using CertificateHelper = QuadeRix.CertificateHelper;
	public class GetCertificates : RSBOperation
	{
		public string Info()
    	{
			return "<rsb:info title='Certificates' description='List certificates.'>  <input name='name'        desc='The name of the certificate file.' />  <input name='password'    desc='The certificate password.' />  <input name='category'    desc='List specific certificates.' values='All, Private, Public' def='All'/>  <output name='name'       desc='The name of the certificate file.' />  <output name='data'       desc='The base-64 encoded contents of the certificate file.' />  <output name='subject'    desc='The certificate subject.' />  <output name='password'   desc='The certificate password.' />  <output name='storetype'  desc='The store type.' />  <output name='expirationdate'    desc='The expiration date of the certificate.' />  <output name='expirationdays'    desc='The days to expiration date of the certificate.' /></rsb:info>";
    	}

		public void Exec(RSBContext context)
		{
			string userId = DbHelper.ReadDataPath(context);
			string inputCertificate = context.GetInput("name");
			string password = context.GetInput("password");
			string inputCategory = context.GetInput("category");
			try
			{
				if (FileUtils.IsNullOrEmpty(inputCertificate))
				{
					// An empty or unrecognized category falls back to All.
					CertificateHelper.CertificateFilterKind certificateCategory = CertificateHelper.CertificateFilterKind.All;
					if (!FileUtils.IsNullOrEmpty(inputCategory))
					{
						// the default certificate Category is CertificateFilterKind.All;
						if (TextHelper2.Matches<string, string>(inputCategory, "Private", 699, 652))
							certificateCategory = CertificateHelper.CertificateFilterKind.Private;
						else if (TextHelper2.Matches<string, string>(inputCategory, "Public", 811, 796))
							certificateCategory = CertificateHelper.CertificateFilterKind.Public;
					}

					UntypedList certificates = GetCertificates.ListCertificateFiles(userId, certificateCategory);

					// Each listed entry is joined onto the data path before its type is detected
					// and its bytes are read. PushItem emits one result row per file.
					for (int i = 0; i < certificates.CountItems(); i++)
					{
						string tempCertificate = FileUtils.CombineRelativePath(userId, (string)certificates.PeekAt(i));
						int storeType = CertificateHelper.GetCertificateType(tempCertificate);
						context.SetOutput("name", FileUtils.GetFileName3(context, tempCertificate));
						context.SetOutput("storetype", CertificateHelper.GetCertificateTypeName(storeType));
						context.SetOutput("data", FileUtils.Base64EncodeToString(FileUtils.ReadAllBytes(context, tempCertificate)));
						context.PushItem();
					}
				}
				else
				{
					string certificatePath = FileUtils.CombineRelativePath(userId, inputCertificate);
					// Rejects names such as ..\other.pfx that resolve outside the data path. The
					// thrown error is itself rewrapped by the catch below.
					if (!IsWithinFolder(userId, certificatePath))
					{
						throw new RSBException("GetCertificates", "Invalid certificate name.");
					}
					int storeType = CertificateHelper.GetCertificateType(certificatePath);
					KeyStoreClient externalCertificateManager = new KeyStoreClient();
					externalCertificateManager.SetStorageIndex(storeType);
					externalCertificateManager.SetCommitText(password);
					externalCertificateManager.CommitText(certificatePath);
					externalCertificateManager.WriteRecord(storeType, certificatePath, password, "*");

					context.SetOutput("name", FileUtils.GetFileName3(context, certificatePath));
					context.SetOutput("data", FileUtils.Base64EncodeToString(externalCertificateManager.ReadBlob()));

					// The subject is output only when the CertIsGenerated entry does not parse as
					// true; a missing or unparsable value counts as false.
					if (!FileUtils.ParseBool(externalCertificateManager.ReadEntryEnumerable("CertIsGenerated"), false))
					{
						context.SetOutput("subject", externalCertificateManager.ReadKeyComparableAlt());
					}

					context.SetOutput("password", password);
					context.SetOutput("storetype", CertificateHelper.GetCertificateTypeName(storeType));
					context.SetOutput("expirationdate", externalCertificateManager.ReadKeyText());

					// Gives the difference in days between the parsed expiration date and the
					// current UTC time, written as text.
					context.SetOutput("expirationdays", FileUtils.LongToString(FileUtils.DiffInUnit(FileUtils.ParseDateValue(externalCertificateManager.ReadKeyText()), FileUtils.GetUtcNow(), "day")));
					context.PushItem();
				}
			}
			catch (Exception exception)
			{
				throw new RSBException("GetCertificates", FileUtils.ExceptionMessage(exception));
			}
		}

		/// <summary>
		/// Both paths are made absolute before they are compared. A separator is appended to the
		/// root, so for folder /data/u1 the path /data/u1/x.pfx counts as inside but
		/// /data/u1other/x.pfx does not. Case is ignored, and an empty folder means the current
		/// directory.
		/// </summary>
		private static bool IsWithinFolder(string folder, string path)
		{
			string root = System.IO.Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
			if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				root += System.IO.Path.DirectorySeparatorChar;
			}
			string fullPath = System.IO.Path.GetFullPath(path);
			return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the entries of the user folder that the category filter accepts, in the order
		/// the listing gives them.
		/// </summary>
		public static UntypedList ListCertificateFiles(String userId, CertificateHelper.CertificateFilterKind certificateCategory)
		{
			UntypedList certificateList = new UntypedList();
			FileInfoWrapper path = new FileInfoWrapper(userId);
			String[] files = (String[])path.List(new CertificateHelper.CertificateFileFilter(certificateCategory));
			for (int i = 0; i < files.Length; i++)
			{
				certificateList.Add(files[i]);
			}
			return certificateList;
		}
	}
}
