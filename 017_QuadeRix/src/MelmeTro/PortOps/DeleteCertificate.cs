/*
 * Deletes one certificate file under the data path. The name must be non-empty, must be paired by
 * TextHelper2.Matches with the file name FileUtils.GetFileName3 derives from the combined path,
 * and must not match the ".db" suffix check.
 */
using System.IO;
using System.Security;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

using MelmeTro.DatabaseOps;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.PortOps 
{
	public class DeleteCertificate: RSBOperation
	{
		public string Info ()
		{
			return @"<rsb:info title='Certificates' description='List certificates.'>  <input name='name' desc='The name of the certificate file.' required='true' /></rsb:info>";
		} // Info
		
		public void Exec(RSBContext pContext)
		{
			var name = pContext.GetInput("name");
			if(FileUtils.IsNullOrEmpty((string)name))
			{
				throw( new RSBException("DeleteCertificate", "Name cannot be null or empty."));
			}

			var file = FileUtils.CombineRelativePath(DbHelper.ReadDataPath(pContext), (string)name);
			
			try
			{
				if(!(TextHelper2.Matches<string, string>((string)name, FileUtils.GetFileName3(pContext, file), 242, 197) 
					&& !GetTemplate.MatchesSuffix<string, string>((string)name, ".db", 940, 'α')))
				{
					throw( new RSBException("DeleteCertificate", "Invalid certificate name."));					
				}
			}
			catch(IOException)
			{
				// An IOException from the name checks is reported as a missing certificate.
				throw( new RSBException("DeleteCertificate", "The certificate cannot be found."));
			}
			
			// A name that passes the checks but has no file ends without error or output.
			if(FileUtils.FileExists(file))
			{
				FileUtils.DeleteDirectory(file);
			}			
		} // Exec
		
	} // class DeleteCertificate
} // namespace MelmeTro.PortOps
