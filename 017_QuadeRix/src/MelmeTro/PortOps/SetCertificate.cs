/*
 * Stores a certificate file in the data folder and reports its contents and details. Exec takes
 * the file either from a multipart upload through the httpReceive feed or from base-64 data in the
 * input, then reopens it from the data folder. When the store type or a given password calls for
 * it, the file is read through KeyStoreClient for its subject and expiration; otherwise its raw
 * bytes are returned. ResolveDataFile keeps every name inside the data folder.
 */
using System;

using System.Web;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps {
	using CertificateHelper = QuadeRix.CertificateHelper; // not the global one of 015
public class SetCertificate : RSBOperation {
public string Info() {
	return "<rsb:info title='Certificates' description='List certificates.'>" +
"  <input name='name'        desc='The name of the certificate file.' />" +
"  <input name='data'        desc='The base-64 encoded contents of the certificate file.' />" +
"  <input name='inputname'   desc='The name of the file input tag.' />" +
"  <output name='name'       desc='The name of the certificate file.' />" +
"  <output name='data'       desc='The base-64 encoded contents of the certificate file.' />" +
"  <output name='subject'    desc='The certificate subject.' />" +
"  <output name='password'   desc='The certificate password.' />" +
"  <output name='storetype'  desc='The store type.' />" +
"  <output name='expirationdate'    desc='The expiration date of the certificate.' />" +
"  <output name='expirationdays'    desc='The days to expiration date of the certificate.' />" +
"</rsb:info>";
}


public void Exec(RSBContext ctx) {
	HttpRequest httpReq = (HttpRequest)FileUtils.GetHttpService(ctx).GetRequest();
	 
	string typeForm = SegmentList.GetContentType<HttpRequest>(httpReq, 947, 942);
	
    object name = null;
	// Only requests whose content type, after TransferEventsBase.EncodeValue, matches
	// multipart/form-data take the upload path; any other or missing content type uses the name
	// and data inputs.
	if (!FileUtils.IsNullOrEmpty(typeForm) && Extensions.MatchesValue<string, string>(TransferEventsBase.EncodeValue<string>(typeForm, '\u00E6', 253), "multipart/form-data", 733, 714)) { 
		if (FileUtils.IsNullOrEmpty(ctx.GetInput("inputname"))) {
			throw new RSBException("SetCertificate", "The InputName must be set.");
		}
		RSBItem inItem = ctx.CreateItem();
		inItem.SetAttr("inputname#", ctx.GetInput("inputname"));
		inItem.SetAttr("path#", DbHelper.ReadDataPath(ctx));
		// The feed receives the upload into the data path; only the first item's http:filename is
		// used, and if there is none, name stays null and no output item is pushed.
		RSBItem[] items = ctx.GetFeed("httpReceive", inItem);
		if (items.Length > 0) { 
			name = items[0].GetAttr("http:filename");
		}

	} else {
		name = ctx.GetInput("name");
		if (FileUtils.IsNullOrEmpty((string)name)) {
			throw new RSBException("SetCertificate", "The Name must be set.");
		}
		byte[] contents = FileUtils.Base64DecodeStandard(ctx.GetInput("data"));
		// ResolveDataFile checks the name before writing, so a name that escapes the data folder
		// fails before any bytes reach disk.
		FileUtils.WriteAllBytes(ctx, contents, ResolveDataFile(DbHelper.ReadDataPath(ctx), (string)name));
	}
	
    if (!FileUtils.IsNullOrEmpty((string)name)) {
        try {
            string password = ctx.GetInput("password");
            string fileName = ResolveDataFile(DbHelper.ReadDataPath(ctx), (string)name);
            int storeType = QuadeRix.CertificateHelper.GetCertificateType(fileName);
	        
		    // Store type 8 is opened even without a password; other types are opened only when a
		    // password is given, and otherwise their raw file bytes are returned.
		    if (storeType == 8 || !FileUtils.IsNullOrEmpty(password)) {
		        KeyStoreClient cert = new KeyStoreClient();
                cert.SetStorageIndex(storeType);
                cert.CommitText(fileName);
		        cert.WriteRecord(storeType, fileName, password, "*");

                ctx.SetOutput("data", FileUtils.Base64EncodeToString(cert.ReadBlob()));
                // The subject is left out when the certificate reports CertIsGenerated as true; a
                // missing value counts as false.
                if (!FileUtils.ParseBool(cert.ReadEntryEnumerable("CertIsGenerated"), false)) {
                    ctx.SetOutput("subject", cert.ReadKeyComparableAlt());
                }
                ctx.SetOutput("expirationdate", cert.ReadKeyText());
                // Expiration days is the difference in days between the parsed expiration date and
                // the current UTC time, written as a string.
                ctx.SetOutput("expirationdays", FileUtils.LongToString(FileUtils.DiffInUnit(FileUtils.ParseDateValue(cert.ReadKeyText()), FileUtils.GetUtcNow(), "day")));
		    } else {
                ctx.SetOutput("data", FileUtils.Base64EncodeToString(FileUtils.ReadAllBytes(ctx, fileName)));
		    }

            ctx.SetOutput("name", (string)name);
            ctx.SetOutput("password", password);
            ctx.SetOutput("storetype", CertificateHelper.GetCertificateTypeName(storeType));
           
            ctx.PushItem();
        	} catch (System.Exception ex) {
            // Any failure, including an invalid name found by ResolveDataFile, is rethrown with
            // only its message.
            throw new RSBException("SetCertificate", FileUtils.ExceptionMessage(ex));
	        }
	}
}

private static string ResolveDataFile(string baseDir, string name) {
	string combined = FileUtils.CombineRelativePath(baseDir, name);
	// An empty baseDir is treated as the current directory; the root always ends with one
	// separator, so a sibling folder that shares the prefix cannot pass.
	string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
	if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
		root += System.IO.Path.DirectorySeparatorChar;
	}
	string full = System.IO.Path.GetFullPath(combined);
	if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
		throw new RSBException("SetCertificate", "Invalid certificate name [" + name + "].");
	}
	// The combined path is returned rather than the fully resolved one, so callers keep the data
	// path's own form.
	return combined;
}
}
}
