/*
 * Shared constants and small helpers for the AS2 operations: the namespace tag appended to every
 * Info() description, the AS2 header names read from incoming requests, and file utilities for
 * hashing, renaming logs, clearing restart files and writing empty marker files. The file helpers
 * mostly return quietly on missing input or errors rather than throwing. ExtFileFilter matches
 * file names by suffix.
 */
using System;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using MelmeTro;
using AS2Connector32g;

namespace MelmeTro.As2Ops {
internal sealed class Util {

  /// <summary>
  /// Inserted right after the rsb:info opening tag in each operation's Info() string.
  /// </summary>
  public static string NS					= "<ns prefix='as2' name='http://www.melmetro.com/ns?As2Ops/v2/'/>";
  public static string NS_PREFIX			= "as2";


  public static string LICENSE_FEED			= "as2GetLicensedFeatures";

  public static string PARTNER_TYPE			= "as2";

  /// <summary>
  /// Header names that ReceiveMDN reads from the incoming HTTP request.
  /// </summary>
  public static string AS2_FROM				= "AS2-From";
  public static string AS2_TO				= "AS2-To";

  public static RSBException CreateException(String name, String message) {
	RSBException ex							= new RSBException(name, message);
	return ex;
  }

  /// <summary>
  /// Builds one "name:value\r\n" line per header in the order of AllKeys; returns an empty string
  /// when there are no headers.
  /// </summary>
  public static string GetRequestHeaders(HttpRequest request) {
	StringBuffer sb							= new StringBuffer();
	String[] headers						= request.Headers.AllKeys;
	if (headers != null) {
		for (int i=0; i<headers.Length; i++) {
			String header					= headers[i];
			sb.append(header + ":" + request.Headers[header] + "\r\n");
		}
	}
	String headersString					= sb.toString();
	return headersString;
  }

  /// <summary>
  /// Returns null instead of throwing when bytes is null, when the range runs past the end, or when
  /// hashing fails; e.g. a 7-byte array with index 4 and length 6 needs 10 bytes and yields null.
  /// </summary>
  public static byte[] Md5Hash(byte[] bytes, int index, int length)
  {
	byte[] md5	= null;
	if ((bytes != null) && (bytes.Length >= (index + length))) {
		try{
			HashAlgorithm d = HashAlgorithm.Create("MD5");
			md5		= d.ComputeHash(bytes, index, length);
		}catch(Exception){
			//do nothing
		}
	}

    return md5;
  }

  /// <summary>
  /// Renames a send's log files to the message id so they can be found by id; does nothing if any
  /// of the three strings is null or empty.
  /// </summary>
  public static void RenameLogs(RSBContext ctx, String logDir, String logFile, String msgId, bool isAsynMDN) {
	if ((Helper.IsNullOrEmpty(logDir)) || (Helper.IsNullOrEmpty(logFile)) || (Helper.IsNullOrEmpty(msgId))) {
		return;
	} else {
		// Only one leading "<" and one trailing ">" are stripped, e.g. "<abc@host>" becomes
		// "abc@host".
		if (msgId.StartsWith("<")) {
			msgId				= msgId.Substring(1);
		}

		if (msgId.EndsWith(">")) {
			msgId				= msgId.Substring(0, msgId.Length-1);
		}

		// Matches every file named after logFile, after replaceFilename, with any extension.
		String[] logFiles		= Helper.listFiles(logDir, Helper.replaceFilename(ctx, logFile) + ".*");
		if (logFiles != null) {
			for (int i=0; i<logFiles.Length; i++) {
				String tmpFile	= logFiles[i];
				// Each file keeps its own extension after the id; "_asyn" is appended when the log
				// belongs to an async MDN.
				String MoveFile	= Helper.dirJoin(logDir, msgId + Helper.getFileExtension(tmpFile) + (isAsynMDN ? "_asyn" : ""));
				Helper.fileMove(tmpFile, MoveFile);
			}
		}
	}
  }

  /// <summary>
  /// Removes restart data for an etag; returns at once if the etag or restart directory is empty or
  /// the directory does not exist.
  /// </summary>
  public static void DeleteRestartFiles(As2Info partnerInfo, String etag) {
	if ((Helper.IsNullOrEmpty(etag)) || (Helper.IsNullOrEmpty(partnerInfo.GetDirRestart())) || (!Helper.isDirectory(partnerInfo.GetDirRestart()))) {
		return;
	}
	try {
		// The two patterns cover a file named exactly the etag and any file named etag plus an
		// extension.
		String[] extensions			= {"", ".*"};
		for (int i=0; i<extensions.Length; i++) {
			String[] filenames		= Helper.listFiles(partnerInfo.GetDirRestart(), etag + extensions[i]);
			if (filenames != null) {
				for (int x=0; x<filenames.Length; x++) {
					// Delete errors are ignored per file, so one locked file does not stop the
					// rest.
					try {
						Helper.fileDelete(filenames[x]);
					} catch (Exception) {
					}
				}
			}
		}
	} catch (Exception) {
		//do nothing
	}
  }

  /// <summary>
  /// Writes an empty marker file "&lt;name&gt;.filename" in logDir; silently skipped if the
  /// directory is missing or not writable, and any error is swallowed.
  /// </summary>
  public static void CreateFilenameLog(RSBContext ctx, String logDir, String fileName) {
	try {
		if ((ctx == null)
			|| Helper.IsNullOrEmpty(fileName)
			|| (!Helper.isDirectory(logDir))
			|| (!Helper.canWrite(logDir))
		) {
			return;
		}
		String filenameLog		= Helper.dirJoin(logDir, Helper.replaceFilename(ctx, fileName) + ".filename");
		As2Helper.CreateFile(ctx, filenameLog, "", false);
	} catch (Exception) { 
		//do nothing
	}
  }

  /// <summary>
  /// Same as CreateFilenameLog, but the marker file ends in ".attachment".
  /// </summary>
  public static void CreateAttachmentLog(RSBContext ctx, String logDir, String fileName) {
	try {
		if ((ctx == null)
			|| Helper.IsNullOrEmpty(fileName)
			|| (!Helper.isDirectory(logDir))
			|| (!Helper.canWrite(logDir))
		) {
			return;
		}
		String attachmentLog	= Helper.dirJoin(logDir, Helper.replaceFilename(ctx, fileName) + ".attachment");
		As2Helper.CreateFile(ctx, attachmentLog, "", false);
	} catch (Exception) {
		//do nothing
	}
  }

}

//file name extension filter
internal sealed class ExtFileFilter : FilenameFilter {

  private String ext;

  internal ExtFileFilter(String ext) {
	this.ext				= ext;
  }

  /// <summary>
  /// This overload tests the full path; the directory-and-name overload tests only the name, and
  /// both just check the suffix.
  /// </summary>
  public bool Accept(LocalFile pathname) {
	return Accept(Path.GetFullPath(pathname.getPath()));
  }

  public bool Accept(LocalFile dir, String name) {
	return Accept(name);
  }
  private bool Accept(String filename) {
	return filename.EndsWith(ext);
  }
}

}
