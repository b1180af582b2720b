/*
 * Converts the files in a port's send folder with OpenPGP settings, either encrypting and/or
 * signing them or decrypting and verifying them, and saves the results to the port's receive
 * folder. Exec loads the port by portid and passes it to ExecuteSend, which configures the pgp
 * object from the settings and then calls TranslateFiles. TranslateFiles gathers the ready files,
 * locks each one, derives its output name and calls TranslateFile, which runs the operation, saves
 * the output and records its status. Every step shares the context, settings and pgp fields that
 * ExecuteSend sets. A working log opened on the first WriteLog is copied into each message folder
 * and deleted by CleanupLogs, and the last per-file error is rethrown only after every file has
 * been tried.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using QuadeRix;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.PortOps;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
public class SendFile :RSBOperation, IQueueReader {
   /// <summary>
   /// Inputs are read as portid, file and isauto, and each file pushes result and messageid; locked
   /// files also push exmessage, which is not declared here.
   /// </summary>
   public string Info() {
      return
      "<rsb:info desc='Translating file(s).'>"+
      "<input name=PortId      desc='Port ID' required=true />"+ 
      "<input name='File'      desc='The source file.' required=true />"+
      "<input name='IsAuto'    desc='Is automation.' def='false' />"+
      "<output name='Messageid'   desc='The message id for the transfer.' />"+
      "<output name='Result'      desc='The result for the transfer.' />"+
      "</rsb:info>";
   }

   /// <summary>
   /// The port found by portid must be a PgpSettings, or the cast throws InvalidCastException
   /// before any work starts.
   /// </summary>
   public void Exec(RSBContext context) {
      PgpSettings pup =(PgpSettings) Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
      ExecuteSend(context, pup);
   }

   public void ExecuteSend(RSBContext context, PgpSettings pup) {
      GetLicenseInfo.RunWithEmptyBuffers(context);
      // Rejects the encrypt direction when Load() (the encrypt switch, as the branches in
      // TranslateFile show) and ClearSignature() are both set; the check is outside the try, so
      // the exception is not rewrapped and CleanupLogs does not run.
      if (pup.GetReceiveFolder() == 1 && pup.ClearSignature() && pup.Load()) throw new BusException("Unable to create clear text signatures when encrypting the message. This option is available only for signing messages.");
      try {
         // Every helper below reads these fields, so they must be set before TranslateFiles;
         // isauto falls back to false.
         this.context = context;
         this.logService = (RSBLogService)context.GetService("log.service");
         this.usingConnectIt = GetLicenseInfo.IsEnabled();
         this.isAuto= FileUtils.ParseBool(context.GetInput("isauto"), false);
         portId = ((Port2) pup).GetPortId(); 
         // The pgp object receives this instance, which implements IQueueReader through the Log*
         // methods at the end of the class.
         pgp = new ZipArchive(this);
         settings = pup;
         profile = new ConnectionProfile(DbHelper.ReadDataPath(context));
         pgp.ResolvePath("AutoSelectDSASignatureHashAlgorithm=False");
         // These output options apply only in the encrypt direction: the zip method only when
         // Load() is set, the signature algorithm and ClearSignature only when GetPortType() (the
         // sign switch) is set, and compression is forced to NONE when GetPortId() is false.
         if (settings.GetReceiveFolder() == 1){      //encrypt option
            if (settings.Load()) pgp.SetZipMethod(settings.GetSentFolder());
            if (settings.GetPortType()) {      //sign option
               pgp.SetSignatureAlgorithm(settings.SignatureAlgorithm());
               pgp.SetCompressed(settings.ClearSignature());      
            }
            if (settings.GetPortId()){
               pgp.SetCompressionMethod(settings.DataDirectory());
            }else{
               pgp.SetCompressionMethod("NONE");
            }
            pgp.SetEncrypted(settings.AsciiArmor());      
         }
         // Applied in both directions, unlike the options above.
         pgp.SetSigned(settings.EnableOverwrite());
         if (settings.GetReceiveFolder() == 1){      //encrypt press
            // Recipient and signing keys are added only when their ids are non-empty, and the
            // passphrase is set only together with the signing key.
            if (!FileUtils.IsNullOrEmpty(settings.GetPendingFolder())){
               pgp.AddRecipientKey(settings.HomeDirectory(), settings.GetPendingFolder());
            }
            if (!FileUtils.IsNullOrEmpty(settings.SigningKeyId())){
               pgp.AddSigningKey(settings.HomeDirectory(),settings.SigningKeyId());
               pgp.SetKeyPassphrase(0, settings.GetEmptyKeyValue());
            }
         } else {
            // In the decrypt direction, Save() names the key for AddDecryptionKey and
            // DecryptionKeyId() names the key for AddSigningKey; each is added only when
            // non-empty.
            if (!FileUtils.IsNullOrEmpty(settings.Save())){
               pgp.AddDecryptionKey(settings.HomeDirectory(),settings.Save());
            }
            if (!FileUtils.IsNullOrEmpty(settings.DecryptionKeyId())){
               pgp.AddSigningKey(settings.HomeDirectory(),settings.DecryptionKeyId());
               pgp.SetKeyPassphrase(0, settings.GetSentSubfolder());
            }
         }
         TranslateFiles();
      } catch (Exception e) {
         // Any failure reaches the caller as a BusException that carries only the message text;
         // this includes the RSBException that TranslateFiles throws for the last per-file error.
         throw new BusException(FileUtils.ExceptionMessage(e));
      } finally {
         // Runs on success and on failure, so the working log is closed, copied into the message
         // folders and removed.
         CleanupLogs();
      }

   }
   private void TranslateFiles() {
      // Starts from the configured send mask. A specific file input narrows the mask, while an
      // empty input or one ending in * keeps it unchanged.
      string item = settings.GetSendFolder();      //source file mask
      string source =context.GetInput("file");
      if (!(FileUtils.IsNullOrEmpty(source) || source.EndsWith("*"))) {
         // The file must stay inside the send folder: sub/a.txt is combined onto the mask, while
         // ../a.txt or a rooted path throws.
         if (!IsRelativeToFolder(source)) {
            throw new RSBException("SendFile", "The file [" + source + "] is not located in the send folder.");
         }
         item = FileUtils.CombineRelativePath(item, source);
      }

      TypedList<MimeMessage3> files = As2Connector.GetFilesReadyToSend(portId, item, settings.GetExcludedExtensions(), usingConnectIt);

      string xt;          
      // Cleared on each run, so only failures from this call are rethrown at the end.
      this.lastError= null;
      // Encrypted output gets .asc when ASCII armor or a clear signature is on, else .pgp; the
      // suffix is appended only in the encrypt direction.
      xt = (settings.AsciiArmor() || settings.ClearSignature())? ".asc":".pgp";
      for (int i=0; i < files.CountItems(); i++) {
         MimeMessage3 file = files.PeekAt(i); 
         // In automation runs, a file is skipped until it passes the safe-interval check and
         // ShouldRetryDelivery allows it; manual runs take every listed file.
         if (isAuto && !As2Connector.IsTimedOut(file.GetSourcePath(), settings.GetSafeInterval())) continue;
         if (isAuto && !As2Connector.ShouldRetryDelivery(file, 0, 0, 1)) continue;   
         // An empty lock path means the file is already being translated. It is reported with
         // result sending and skipped, with no status or transaction records.
         string tmpTranslateFile = FileLockHelper.ReadLockedFile(context, settings.GetLockFolder(), file.GetSourcePath());
         if (FileUtils.IsNullOrEmpty(tmpTranslateFile)) {
            string str= "["+file.GetSourcePath()+"] is translating already, so skip.";
            LogDebug(str);
            context.SetOutput("result", "sending");
            context.SetOutput("exmessage", str);
            context.PushItem();
            continue;
         }
         // The finally releases the lock even if building the name or TranslateFile throws.
         try {  
            string inFile = file.GetFileName();
            // For example, report.txt becomes report.txt.pgp when encrypting. When decrypting,
            // report.txt.asc or REPORT.TXT.PGP lose that extension, and any other name is kept.
            if (settings.GetReceiveFolder() == 1) inFile = inFile + xt; 
            else {      //decrypt Mode 
               string ext = FileUtils.ToStringOrEmpty(inFile).ToLower();
               if (ext.EndsWith(".asc") || ext.EndsWith(".pgp")) inFile =FileUtils.GetFileNameWithoutExtension(context, inFile);          
            }
            // The LocalFileScheme template renames the output only when usingConnectIt is false
            // and a scheme is set.
            if (!usingConnectIt) {
               if (!FileUtils.IsNullOrEmpty(settings.LocalFileScheme())){ 
                  inFile =As2Connector.ExpandFileTemplate(settings.LocalFileScheme(),inFile, (Port2) settings);
               }
            }
            // The name is placed under the folder from Port2's GetReceiveFolder, the same folder
            // TranslateFile saves the output to.
            inFile = FileUtils.CombineRelativePath(((Port2) settings).GetReceiveFolder(), inFile);
            TranslateFile(file, inFile);
         } finally {
            if (!FileUtils.IsNullOrEmpty(tmpTranslateFile)) FileLockHelper.ReleaseLock(context, tmpTranslateFile);
         }
      }
      // Only the most recent failure is thrown, after every file has been tried; earlier messages
      // remain only in the logs and transaction records.
      if (FileUtils.IsNullOrEmpty(this.lastError)== false) {
         throw new RSBException("SendFile", this.lastError);
      }
   }

   /// <summary>
   /// Splits on both slash kinds and trims each part, so a/../b and a/ .. /b are rejected while
   /// a/..b is accepted; rooted paths are rejected first.
   /// </summary>
   private static bool IsRelativeToFolder(string name) {
      if (Path.IsPathRooted(name)) return false;
      foreach (string part in name.Split('/', '\\')) {
         if (part.Trim() == "..") return false;
      }
      return true;
   }

   private   void TranslateFile(MimeMessage3 file, string outputfn) {
      // Set to 2 once the operation succeeds or to 3 in the catch, so the finally sees 2 or 3.
      int status = 0;
      // This is the per-message folder under the sent subfolder, named by message id;
      // WriteTransactionLogs builds the same path.
      string logFile = FileUtils.CombineRelativePath(((Port2) settings).GetSentSubfolder(), file.GetMessageId());
      string tfile;
      // The clone receives the output content and headers. It is set to null on failure, so no
      // Receive record is written for it.
      object log = As2Connector.CloneWithoutFileHeaders(file);
      FileUtils.EnsureDirectory(logFile);
      string str = null;
      try {
         WriteLog(As2Connector.ExecuteBeforeSend(context,(Port2) settings, file));
         // Outside message format, an existing output file is an error unless overwrite is on;
         // with overwrite, the file is deleted just before saving.
         if (settings.IsMessageFormat()== false && settings.EnableOverwrite()== false&& FileUtils.FileExists(outputfn)) {
            throw new RSBException("SendFile", "OutputFile already exists and Overwrite is False.");
         }      
         tfile = FileUtils.GetFileName3(context, outputfn);         

         // The source body and the clone's content stream are handed to pgp before the operation
         // is chosen below.
         pgp.ReadFromStream(file.GetBodyStream());            
         pgp.WriteToStream(((MimeMessage3) log).GetContentStream());
         
         // Load() and GetPortType() pick the operation: both give Close, only GetPortType() gives
         // Flush, only Load() gives Encrypt, and neither throws, which the catch turns into status
         // 3.
         if (settings.GetReceiveFolder() == 1){      //encryt operation
            if (settings.Load() && settings.GetPortType()) {  
               WriteLog("Sign And Encrypt file: "+ file.GetFileName());   
               pgp.Close();
            } else if (settings.GetPortType()) {  //sign only
               WriteLog("Sign file: "+ file.GetFileName());   
               pgp.Flush();
            } else if (settings.Load()){
               WriteLog("Encrypt file: "+ file.GetFileName());   
               pgp.Encrypt();
            }else{
               throw new BusException("You must select at least one of the options (encrypt/sign) to process messages.");
            }
            WriteLog("Done encrypting file: "+ tfile);   
         } else {                //dencrypt operation
            WriteLog("Decrypt And Verify Signature file: "+ file.GetFileName());   
            pgp.DecryptAndVerify();            
            WriteLog("Done decrypting file: "+ tfile);
         }
         // Set before saving, so a failure in the header copy, the save or the after-receive hook
         // still becomes status 3 in the catch.
         status = 2;
         CopyHeaders(file, (MimeMessage3) log);
         ((MimeMessage3)log).SetFileName(tfile);
         if (settings.IsMessageFormat()== false && settings.EnableOverwrite()&& FileUtils.FileExists(outputfn)){
            FileUtils.DeleteDirectory(outputfn);
         } 
         ((MimeMessage3)log).SaveWithRawOption(((Port2) settings).GetReceiveFolder(), settings.IsMessageFormat()); 
         WriteLog(As2Connector.RunAfterReceive(context, settings, (MimeMessage3) log, null));
      } catch (Exception ex) {
         // The message is kept in lastError so TranslateFiles rethrows it after the loop. In
         // automation runs with e-mail notification on, the administrator gets a subject that
         // names an encode or decode failure.
         status = 	3;
         this.lastError = FileUtils.ExceptionMessage(ex); str = this.lastError;
         WriteLog(str);
         ((MimeMessage3) log).Reset();
         log = null;
         if (isAuto && profile.NotifyByEmail() ) {
            if (settings.GetReceiveFolder() == 1) {  //encryt operation
               As2Connector.NotifyAdministrator(context, profile, "OpenPGP Automation Failure: Encode Failure.", "An attempt to encode files to [" + portId + "] failed: \r\n" + str);
            } else {  //decrypt operation
               As2Connector.NotifyAdministrator(context, profile, "OpenPGP Automation Failure: Decode Failure.", "An attempt to decode files to [" + portId +"] failed: \r\n" + str);
            }
         }
      } finally {
         // Always runs: applies the status, writes the transaction records, passes the error text
         // (null on success) to the after-send hook and pushes result (2 or 3) with messageid as
         // one output item.
         As2Connector.ApplySendStatus(settings, file, status, logFile);      
         // log status update
         WriteTransactionLogs(file, (MimeMessage3) log, status); 
         WriteLog(As2Connector.RunAfterSend(context,(Port2) settings, file, str));
         // write translate stats back
         context.SetOutput("result",FileUtils.IntToString(status));
         context.SetOutput("messageid",file.GetMessageId());
         context.PushItem();
      }
   }

   /// <summary>
   /// Order matters: the writer is closed before the file is copied to each collected target, and
   /// the working log is deleted only when at least one target was collected.
   /// </summary>
   private void CleanupLogs(){
      CloseLogFile(); // close log file
      CopyLogFiles(); // copy the log into each transfer's log folder
      if (logFiles.CountItems() > 0) DeleteLogFile();  // remove the working log file
   }
   /// <summary>
   /// Copies every value of every source header except Message-Id (in any case) onto the output
   /// message, so the output keeps its own id; the keys come from a copy of the header table.
   /// </summary>
   private void CopyHeaders(MimeMessage3 file, MimeMessage3 log) {
      object rdata =file.GetHeaders();
      var keys = FileUtils.CopyMap(rdata as TypedTable<string, TypedList<string>>);
      while (keys.HasNext()) {
         string s =(string) keys.Next();
         if (FileUtils.EqualsIgnoreCase(s, "Message-Id")==false){
            var iter=((TypedTable<string, TypedList<string>>)rdata).Get(s).GetEnumerator();
            while (iter.MoveNext()) {
               string d= (string) iter.Current;
               log.AddHeaderValue(s, d);
            }
         }
      }
   }
   /// <summary>
   /// Opens the working log on first use. If opening or writing fails, the error goes to the
   /// service log and the writer is closed, so the next call opens a new file under a new logName.
   /// </summary>
   private void WriteLog(string str) {
      try{
         if (logWriter == null) OpenLogFile();
         logWriter.WriteEntry(str);
      } catch (Exception ex) {
         LogErrorMessage("(OpenPGP) Unable to write log file ("+ FileUtils.ExceptionMessage(ex) +" )." );
         CloseLogFile();
      }
   } 
   /// <summary>
   /// Does nothing until ExecuteSend has set logService; the same holds for Log.
   /// </summary>
   private   void LogErrorMessage(string msg) { // write log into Connect It log file
      if (this.logService != null) {
         this.logService.LogError(msg);
      }
   }   
   private   void LogDebug(string msg) { // write log into Connect It log file
      Log("debug", msg);
   }
   private   void Log(string level,string msg) { 
      if (this.logService != null) {
         this.logService.Log(level, msg);
      }
   }
   private void OpenLogFile() {
      try{
         // WriteTransactionLogs, CopyLogFiles and DeleteLogFile reuse logName to rebuild this path
         // and the copy names.
         logName =FlexibleDateTime.Create().FormatWith("") +"-sent";
         string pui = ((Port2) settings).GetSentSubfolder();
         FileUtils.CreateDirectory(context, pui);
         string wf = FileUtils.CombineRelativePath(pui, logName) + ".log";
         logWriter = new FileLogger("OpenPGP", wf);
      }catch(Exception ex){
         throw new BusException("unable to create logfile"+ logName);
      }
   }
   /// <summary>
   /// Errors from Close are ignored, and the writer is cleared only when Close succeeds.
   /// </summary>
   private void CloseLogFile() {
      if (logWriter != null) {
         try{
            logWriter.Close();
            logWriter = null;
         }catch (Exception ex){
         }
      }
   }
   ////////////////////////////////////////////////////////////////////////////////
   private void DeleteLogFile() {
      // Rebuilds the same path as OpenLogFile and deletes the file only if it is present.
      try {
         var pui = ((Port2) settings).GetSentSubfolder();
         var logPath = FileUtils.CombineRelativePath(pui, logName) + ".log";
         if (FileUtils.FileExists(logPath)) FileUtils.DeleteDirectory(logPath);
      } catch(Exception ex){
         throw new BusException("Exception happens during delete log: "+ logName);
      }
   }

   private void CopyLogFiles() {
      try {
         var pui = ((Port2) settings).GetSentSubfolder();
         var logPath = FileUtils.CombineRelativePath(pui, logName) + ".log";
         if (FileUtils.FileExists(logPath)) {
            // Copies the working log to every target collected by WriteTransactionLogs, but only
            // when the working log exists.
            for (int i=0; i < logFiles.CountItems(); i++) { 
               FileUtils.CopyFile(logPath,logFiles.PeekAt(i),true);
            }
         }
      } catch(Exception ex){
         throw new BusException("Exception happens during delete log: "+ logName);
      }
   }
   /// <summary>
   /// Writes a Send record with status text, adds a copy target in the message folder and, for
   /// successful output, writes a Receive record describing the saved file. Failures only go to the
   /// service log, so the caller's finally continues. For example, status 3 writes Send Error, adds
   /// logName.err and skips the Receive record.
   /// </summary>
   private   void  WriteTransactionLogs(MimeMessage3 file, MimeMessage3 log, int status) {
      try{
         var pui = ((Port2) settings).GetSentSubfolder();
         var folder = FileUtils.CombineRelativePath(pui, file.GetMessageId());
         FileUtils.EnsureDirectory(folder);
         try{
            RSBItem item = context.CreateItem();
            item.SetAttr("portid", portId);
            item.SetAttr("messageId",file.GetMessageId());
            item.SetAttr("direction","Send");
            item.SetAttr("filename", file.GetFileName());
            item.SetAttr("filepath", file.GetSourcePath());  
            item.SetAttr("filesize", ""+file.GetDataLength()); 
            item.SetAttr("timestamp","" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
            // Statuses 1 and 4 are mapped here, but TranslateFile passes only 2 or 3.
            if (status == 2)item.SetAttr("status", "Sent"); 
            else if (status == 1)item.SetAttr("status", "Pending ACK"); 
            else if (status == 4)item.SetAttr("status", "Send Warning"); 
            else if (status == 3)item.SetAttr("status", "Send Error"); 
            else item.SetAttr("status", "Unknown"); 
            context.GetFeed( new PortOps.SetTransactionLogs(), item);      
         } catch (Exception ex) {
            LogErrorMessage("Can't write send log: "+ FileUtils.ExceptionMessage(ex));
         }
         //copy log to final folder
         var fpath = logName + ((status == 3) ? ".err" : ".log");
         // Added for every file, so CleanupLogs puts a copy of the shared working log in each
         // message folder.
         logFiles.Add(FileUtils.CombineRelativePath(folder,fpath));
         if (status != 3 && log != null) {
            try{
               RSBItem item = context.CreateItem();
               item.SetAttr("portid", portId);
               item.SetAttr("messageId",log.GetMessageId());
               item.SetAttr("direction","Receive"); 
               item.SetAttr("filename", log.GetFileName()); 
               item.SetAttr("filepath", log.GetSourcePath());  
               item.SetAttr("filesize", ""+log.GetDataLength()); 
               item.SetAttr("timestamp","" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
               item.SetAttr("status", "Received"); 
               context.GetFeed( new PortOps.SetTransactionLogs(), item);      
            } catch (Exception ex) {
               LogErrorMessage("Can't write receive log: "+ FileUtils.ExceptionMessage(ex));
            }
         }
      } catch (Exception ex) {
         LogErrorMessage("Unable to create a PI trail log for file transfer: " + FileUtils.ExceptionMessage(ex));
      }
   }


   /// <summary>
   /// This callback writes to the working log file; the callbacks below write to the service debug
   /// log.
   /// </summary>
   public void LogCodedMessage(int id, string status) {
      WriteLog(id+": " + status);   
   }
   /// <summary>
   /// Only whether a passphrase was passed is logged, as **** or NULL, never its value.
   /// </summary>
   public void LogPassphraseInfo(string userID, string keyid, params string[] passphrase) {
      LogDebug("userId="+ userID+",\tkeyId=" + keyid + ",\tpassphrase" +((passphrase != null && passphrase.Length>0)?"****":"NULL"));   
   }
   /// <summary>
   /// isEOF falls back to False when no value is passed.
   /// </summary>
   public void LogProgress(long bytes, int percent, int op, params bool[] isEOF) {
      LogDebug("bytesProcessed="+ bytes + ",\tpercentProcessed=" + percent+ ",\toperation" + op + ",\tisEOF" + ((isEOF != null && isEOF.Length>0)? FileUtils.BoolToString(isEOF[0]):"False"));   
   }
   public void LogKeyAlgorithm(string keyid,string publicKeyAlgorithm) {
      LogDebug("keyId=" + keyid + ",\tpublicKeyAlgorithm=" + publicKeyAlgorithm );   
   }
   public void LogSigningInfo(string keyid,string signingAlgorithm, string publicKeyAlgorithm) {
      LogDebug("keyId="+ keyid + ",\tsigningAlgorithm=" + signingAlgorithm + ",\tpublicKeyAlgorithm" + publicKeyAlgorithm );   
   }
   public void LogMessage(string msg) {
      LogDebug(msg);   
   }
   public void LogKeyStatus(string keyid,int status) {
      LogDebug("keyId=" + keyid + ",\tstatus=" + status );
   }

   /// <summary>
   /// Set by ExecuteSend and shared by all the helpers; null until then.
   /// </summary>
   private RSBContext context = null;
   private RSBLogService logService = null;

   private string portId = null; // Port ID
   private ZipArchive pgp = null;
   private PgpSettings settings = null;
   private ConnectionProfile profile = null;
   private bool usingConnectIt= false;
   private bool isAuto = false;
   private string logName = "";
   private string lastError= null;
   private FileLogger logWriter= null;
   /// <summary>
   /// Collects copy targets across all files in a run, and CleanupLogs uses its count to decide
   /// whether to delete the working log.
   /// </summary>
   private TypedList<string> logFiles = new TypedList<string>();
}

//===================================================================================
}
