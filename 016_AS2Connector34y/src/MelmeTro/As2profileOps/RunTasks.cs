/*
 * Runs scheduled housekeeping tasks from the local settings for every partner profile: archiving
 * or deleting aged files, moving and resending pending messages, and warning when the own
 * certificate nears expiry. Exec first adds two default tasks if they are absent. It then has
 * PartnerProfileMgr list the partners, whose FirePartner callback fills the partners list. For
 * each partner it caches the type, the retry limit and seven directories in dirCaches. Finally it
 * runs each task whose interval has elapsed and saves the settings once at the end. Most
 * per-partner work logs its failures and carries on with the next partner or directory.
 */
using System;
using System.IO;
using nsoftware.Sys;

namespace MelmeTro.As2profileOps
{
  public class RunTasks : PartnerOperationBase, RSBOperation, Util.IPartnerProfileEvents
  {
    /// <summary>
    /// Directory-kind indexes into dirCaches. SetDir grows that list so that every index used here
    /// exists before GetDir reads it.
    /// </summary>
    private const int INCOMING = 0;
    private const int LOGS = 1;
    private const int PENDINGINFO = 2;
    private const int SENT = 3;
    private const int PENDING = 4;
    private const int OUTGOING = 5;
    private const int RESTART = 6;

    /// <summary>
    /// Call-scheme names compared against the encoded task.callScheme in Exec. CHECK_CERT and
    /// MOVE_PENDING are also the keys Exec looks up when deciding whether to add the default tasks.
    /// </summary>
    private static String ARCHIVE_INCOMING = "archiveincoming";
    private static String ARCHIVE_LOGS = "archivelogs";
    private static String ARCHIVE_PENDING_INFO = "archivependinginfo";
    private static String ARCHIVE_SENT = "archivesent";
    private static String ARCHIVE_RESTART = "archiverestart";
    private static String CLEAR_INCOMING = "clearincoming";
    private static String CLEAR_LOGS = "clearlogs";
    private static String CLEAR_PENDING = "clearpending";
    private static String CLEAR_PENDING_INFO = "clearpendinginfo";
    private static String CLEAR_RESTART = "clearrestart";
    private static String CLEAR_SENT = "clearsent";
    private static String CHECK_CERT = "checkcertificate";
    private static String MOVE_PENDING = "movepending";
    private static String RESEND_PENDING = "resendpending";
    /// <summary>
    /// Partner ids, appended by FirePartner while profileMgr.ListPartners runs. dirCaches holds one
    /// StrStrHash per directory kind, mapping partner id to path.
    /// </summary>
    private Util.XMLHash partners = new Util.XMLHash();
    private Util.XMLHash dirCaches = new Util.XMLHash();

    /// <summary>
    /// Per-partner values keyed by id: types defaults to "AS2" when the profile leaves it empty,
    /// and maxAttempts keeps the raw string, which is parsed later with a default of 5.
    /// </summary>
    private Util.StrStrHash types = new Util.StrStrHash();
    private Util.StrStrHash maxAttempts = new Util.StrStrHash();

    /// <summary>
    /// Describes the operation's inputs and output in rsb:info markup.
    /// </summary>
    public String Info()
    {
      String info = "<rsb:info desc='Run the tasks.'>" +
      Util.NS + Util.DDIN +
      "<input name='localsettingsfeed' desc='The local settings feed.' />" +
      "<input name='mailfeed' desc='The mail feed.' />" +
      "<output name='result' desc='The result.' />" +
      "</rsb:info>";
      return info;
    }

    /// <summary>
    /// Outputs "result" as true only when at least one task exists and all of them ran without an
    /// escaping exception. With no tasks at all it reports false even though nothing failed.
    /// </summary>
    public void Exec(RSBContext ctx)
    {
      bool result = false;
      
      try
      {
        LocalSettings localSettings = new LocalSettings(ctx);
        bool certCreated = false;
        // Default certificate check every 604800000 ms (7 days), starting from now.
        if (localSettings.GetParameter(CHECK_CERT) == null)
        {
          localSettings.SetParameter(new Task(CHECK_CERT, Util.GetTime(), 604800000L));
          certCreated = true;
        }
        // Default pending-move task every 86400000 ms (1 day).
        if (localSettings.GetParameter(MOVE_PENDING) == null)
        {
          localSettings.SetParameter(new Task(MOVE_PENDING, Util.GetTime(), 86400000L));
          certCreated = true;
        }

        // Settings are saved and reloaded so that GetParameters below also returns the newly added
        // default tasks.
        if (certCreated)
        {
          localSettings.Update();
          localSettings = new LocalSettings(ctx);
        }
        
        Task[] tasks = localSettings.GetParameters();
        if (tasks != null && tasks.Length > 0)
        {
          // The data directory is resolved from the input only when no value has been set yet.
          if (dataDir == null || dataDir.Length == 0)
            dataDir = ctx.MapPath(ctx.GetInput(Util.DATA_DIR));

          Util.PartnerProfileMgr profileMgr = new Util.PartnerProfileMgr(this);
          profileMgr.SetRoot(dataDir);
          profileMgr.ListPartners();
          
          // Every partner's settings are cached before any task runs, because the task handlers
          // read only these caches and never the profile manager (except CheckCertificate).
          for (int i = 0; i < partners.Count; i++)
          {
            String id = (String) partners[i];
            profileMgr.SetPartner(id);
            types[id] = Util.DefaultIfEmpty(profileMgr.GetParameter(PartnerOperationBase.PARTNER_TYPE), "AS2");
            maxAttempts[id] = profileMgr.GetParameter(PartnerOperationBase.MAX_ATTEMPTS);
            SetDir(id, INCOMING, profileMgr.GetIncomingDir());
            SetDir(id, LOGS, profileMgr.GetLogsDir());
            SetDir(id, PENDINGINFO, profileMgr.GetPendingInfoDir());
            SetDir(id, SENT, profileMgr.GetSentDir());
            SetDir(id, PENDING, profileMgr.GetPendingDir());
            SetDir(id, OUTGOING, profileMgr.GetOutgoingDir());
            // The restart directory is a sibling of the logs directory, named Restart.
            SetDir(id, RESTART, Util.PathCombine(profileMgr.GetLogsDir(), "../Restart"));
          }

          bool updated = false;
          for (int i = 0; i < tasks.Length; i++)
          {
            Task task = tasks[i];
            
            // every is in milliseconds and is converted to seconds. For example, every = 86400000
            // adds 86400 s to lastCall, and the task runs once DateDiff from that point to now
            // falls below 1.
            DateTime nextCall = Util.AddSecondsToDate(task.lastCall, (int)(task.every / (long)1000));
            if (Util.DateDiff(nextCall, Util.GetTime()) < 1)
            {
              // lastCall is stamped before the scripts and the action run, so RunScript passes the
              // new call time on to them.
              task.lastCall = Util.GetTime();
              localSettings.SetParameter(task);
              updated = true;

              if (!Util.StringIsEmpty(task.beforeScript))
              {
                RunScript(ctx, task, task.beforeScript);
              }

              // A scheme matching none of the names leads to no action, but the before and after
              // scripts still run for that task.
              String scheme = Util.StringEncode(task.callScheme);
              if (Util.StringEquals(ARCHIVE_INCOMING, scheme))
              {
                ArchiveFiles(INCOMING, task.fileAge, task.logScheme, ctx, localSettings);
              }
              else if (Util.StringEquals(ARCHIVE_LOGS, scheme))
              {
                ArchiveFiles(LOGS, task.fileAge, task.logScheme, ctx, localSettings);
              }
              else if (Util.StringEquals(ARCHIVE_PENDING_INFO, scheme))
              {
                ArchiveFiles(PENDINGINFO, task.fileAge, task.logScheme, ctx, localSettings);
              }
              else if (Util.StringEquals(ARCHIVE_SENT, scheme))
              {
                ArchiveFiles(SENT, task.fileAge, task.logScheme, ctx, localSettings);
              }
              else if (Util.StringEquals(ARCHIVE_RESTART, scheme))
              {
                ArchiveFiles(RESTART, task.fileAge, task.logScheme, ctx, localSettings);
              }
              else if (Util.StringEquals(CLEAR_INCOMING, scheme))
              {
                ClearFiles(INCOMING, task.fileAge, ctx, localSettings);
              }
              else if (Util.StringEquals(CLEAR_LOGS, scheme))
              {
                ClearFiles(LOGS, task.fileAge, ctx, localSettings);
              }
              else if (Util.StringEquals(CLEAR_PENDING, scheme))
              {
                ClearFiles(PENDING, task.fileAge, ctx, localSettings);
              }
              else if (Util.StringEquals(CLEAR_PENDING_INFO, scheme))
              {
                ClearFiles(PENDINGINFO, task.fileAge, ctx, localSettings);
              }
              else if (Util.StringEquals(CLEAR_SENT, scheme))
              {
                ClearFiles(SENT, task.fileAge, ctx, localSettings);
              }
              else if (Util.StringEquals(CLEAR_RESTART, scheme))
              {
                ClearFiles(RESTART, task.fileAge, ctx, localSettings);
              }
              else if (Util.StringEquals(CHECK_CERT, scheme))
              {
                CheckCertificate(profileMgr, ctx, localSettings);
              }	
              else if (Util.StringEquals(MOVE_PENDING, scheme))
              {
                MovePendingFiles(ctx, localSettings);
              }	
              else if (Util.StringEquals(RESEND_PENDING, scheme))
              {
                ResendPendingFiles(task.fileAge, ctx, localSettings);
              }													


              if (!Util.StringIsEmpty(task.afterScript))
              {
                RunScript(ctx, task, task.afterScript);
              }
            }
          }
          // Settings are written only if at least one task was due.
          if (updated)
            localSettings.Update();

          result = true;
        }
      }
      catch (Exception e)
      {
        // The finally block still runs, so the "result" output is set to false and the item is
        // pushed before the wrapped exception propagates.
        result = false;
        throw new CoreException(e);
      }
      finally
      {
        ctx.SetOutput("result", Util.BoolToStr(result));
        ctx.PushItem();
      }
    }

    /// <summary>
    /// Passes the task's fields to the called script as attributes of a new item. Task.SCRIPT
    /// always carries beforeScript, whichever script is being called.
    /// </summary>
    private void RunScript(RSBContext ctx, Task task, String script)
    {
      RSBItem item = ctx.CreateItem();
      item.SetAttr(Task.CALLEDAT, Util.GetTimeString(task.lastCall));
      item.SetAttr(Task.FILEAGE, Util.ItoA(task.fileAge));
      item.SetAttr(Task.EVERY, Util.ItoA(task.every));
      item.SetAttr(Task.LOGSCHEME, task.logScheme);
      item.SetAttr(Task.AFTERSCRIPT, task.afterScript);
      item.SetAttr(Task.SCRIPT, task.beforeScript); 
      ctx.Call(script, item);
    }

    /// <summary>
    /// Resends files from the pending directory of AS2-type partners only. Resender decides for
    /// each file whether it is due, using the partner's attempt limit (5 when unset) and fileAge
    /// converted from milliseconds to seconds.
    /// </summary>
    private void ResendPendingFiles(long fileAge, RSBContext ctx, LocalSettings localSettings)
    {
      for (int i = 0; i < partners.Count; i++)
      {
        String id = (String) partners[i];
        if (!Util.StringEquals("AS2", (String)types[id]))
          continue;

        try
        {
          String dir = GetDir(id, PENDING);

          if (Util.DirExists(dir))
          {
            String[] files = Util.DirList(dir, "*");
            for (int k = 0; k < files.Length; k++)
            {
              String file = files[k];
              // Subdirectories in the pending folder are skipped; only files are considered.
              if (Util.IsDir(file))
                continue;
              
              if (Resender.IsTimeToResend(ctx, file, Util.StrToI((String)maxAttempts[id], 5), (int)(fileAge / 1000)))
              {
                Resender.ResendPendingFile(ctx, false, file, GetDir(id, SENT), GetDir(id, LOGS), GetDir(id, OUTGOING), localSettings);
              }
            }
          }
        }
        catch (Exception e)
        {
          ((RSBLogService)ctx.GetService("log.service")).LogError("Could not move pending files of partner " + id);
        }
      }
    }

    /// <summary>
    /// For every partner regardless of type, hands the pending-info, pending, sent, logs and
    /// outgoing directories to Resender. An exception for one partner is logged and the loop
    /// continues.
    /// </summary>
    private void MovePendingFiles(RSBContext ctx, LocalSettings localSettings)
    {
      for (int i = 0; i < partners.Count; i++)
      {
        String id = (String) partners[i];
        try
        {
          Resender.ResendPendingFiles(ctx, GetDir(id, PENDINGINFO), GetDir(id, PENDING), GetDir(id, SENT), GetDir(id, LOGS), GetDir(id, OUTGOING), localSettings);
        }
        catch (Exception e)
        {
          ((RSBLogService)ctx.GetService("log.service")).LogError("Could not move pending files of partner " + id);
        }
      }
    }

    /// <summary>
    /// Warns by mail and in the log when the own profile's certificate expires in fewer than 30
    /// days. It does nothing when warnings are disabled or the own profile has no certificate store
    /// configured. This switches profileMgr to the own profile, leaving it pointed there
    /// afterwards.
    /// </summary>
    private void CheckCertificate(Util.PartnerProfileMgr profileMgr, RSBContext ctx, LocalSettings localSettings)
    {
      if (!localSettings.AreWarningsEnabled())
        return;

      try
      {
        profileMgr.SetPartner(Util.PROFILE_SELF);
        String certStore = profileMgr.GetParameter(ProfileParams.CERTSTORE);
        if (Util.StringIsEmpty(certStore))
          return;

        // The store path in the profile is taken as relative to the profile root directory.
        certStore = Util.PathCombine(profileMgr.GetRootDir(), certStore);
        String certStorePass = profileMgr.GetParameter(ProfileParams.CERTSTOREPASS);
        // An empty subject setting falls back to "*".
        String subjectTemplate = Util.DefaultIfEmpty(profileMgr.GetParameter(ProfileParams.CERTSUBJECT), "*");
        Util.Certificate cert = new Util.Certificate();

        cert.SetCertificate(2, certStore, certStorePass, subjectTemplate);
        

        // Days left until the certificate's expiration date. For example, an expiry 20 days ahead
        // gives 20, which is below 30 and so sends the warning.
        int days = Util.DateDiffDays(Util.StrToDate(cert.GetExpirationDate()), Util.GetTime());

        if (days < 30)
        {
          String subject = Util.Format("WARNING! The private key for the AS2 profile {0} ({1}) will expire in less than {2} days.", 
            profileMgr.GetParameter(PartnerOperationBase.ORGANIZATION),
            subjectTemplate,
            "30");
          String body = Util.Format("This message is intended for the administrator of the AS2 Connect application for the organization configured as {0}. The private key with the subject {1} will expire on {2}. It is recommended that you obtain and configure a new certificate before this time. This message is automatically generated. Do not reply to this email.",
            profileMgr.GetParameter(PartnerOperationBase.ORGANIZATION),
            subjectTemplate,
            cert.GetExpirationDate());

          Resender.SendWarningMail(ctx, localSettings, subject, body);
          ((RSBLogService)ctx.GetService("log.service")).LogError(Util.Format("WARNING! Your private key will expire in less than {0} days.", "30"));          
        }
      }
      catch(Exception)
      {
        ((RSBLogService)ctx.GetService("log.service")).LogError("Could not check certificate");
      }
    }

    /// <summary>
    /// For the logs kind, each partner's Sent, Received and AsyncMDN subfolders are archived
    /// separately; every other kind archives the partner's directory itself.
    /// </summary>
    private void ArchiveFiles(int type, long fileAge, String scheme, RSBContext ctx, LocalSettings localSettings)
    {
      
      for (int i = 0; i < partners.Count; i++)
      {
        String id = (String) partners[i];
        if (type == LOGS)
        {
          ArchiveFiles(Util.PathCombine(GetDir(id, type), "Sent"), fileAge, scheme, true, "Sent", ctx, localSettings);
          ArchiveFiles(Util.PathCombine(GetDir(id, type), "Received"), fileAge, scheme, true, "Received", ctx, localSettings);
          ArchiveFiles(Util.PathCombine(GetDir(id, type), "AsyncMDN"), fileAge, scheme, true, "AsyncMDN", ctx, localSettings);
        }
        else
        {
          ArchiveFiles(GetDir(id, type), fileAge, scheme, false, "", ctx, localSettings);
        }
      }
    }

    /// <summary>
    /// Moves entries whose modification time is older than fileAge into a folder named by
    /// formatting that time with scheme. Non-log entries go into a folder inside the directory. Log
    /// entries go into a sibling date folder that contains the subFolder name, e.g. Logs/Sent/x
    /// moves to Logs/&lt;date&gt;/Sent.
    /// </summary>
    private void ArchiveFiles(String directory, long fileAge, String scheme, bool isLog, String subFolder, RSBContext ctx, LocalSettings localSettings)
    {
      // file tracks the entry currently being handled, so the error log names it. The first
      // exception stops the rest of this directory.
      String file = directory;
      if (!Util.DirExists(file))
        return ;

      try
      {
        String[] files = Util.DirList(directory, "*");
        for (int k = 0; k < files.Length; k++)
        {
          file = files[k];
          // In log folders, subdirectories are moved as well as files; elsewhere they are left in
          // place.
          if (!isLog)
          {
            if (Util.IsDir(file))
              continue;
          }
          
          Util.FileInfo info = new Util.FileInfo(file);
          DateTime date = new DateTime(info.GetModificationDate());
          // fileAge is in milliseconds, so 2592000000 gives 2592000 s, and an entry qualifies once
          // it is 30 days old.
          DateTime nextCallDate = Util.AddSecondsToDate(date, (int)(fileAge / 1000));
          if (Util.DateDiff(nextCallDate, Util.GetTime()) < 1)
          {
            String destination = Util.PathCombine(directory, (isLog ? "../" : "") + Util.GetTimeString(date, scheme) + (isLog ? "/" + subFolder : ""));

            if (!Util.DirExists(destination))
              Util.DirCreate(destination);
            Util.RenamePath(file, destination);
          }
        }
        // Log folders get a second pass over the plain file list, using the same age test and log
        // destination.
        if (isLog)
        {
          files = Util.FileList(directory, "*");
          for (int k = 0; k < files.Length; k++)
          {
            file = files[k];
            Util.FileInfo info = new Util.FileInfo(file);
            DateTime date = new DateTime(info.GetModificationDate());
            DateTime nextCallDate = Util.AddSecondsToDate(date, (int)(fileAge / 1000));
            if (Util.DateDiff(nextCallDate, Util.GetTime()) < 1)
            {
              String destination = Util.PathCombine(directory, "../" + Util.GetTimeString(date, scheme) + "/" + subFolder);
              if (!Util.DirExists(destination))
                Util.DirCreate(destination);

              Util.RenamePath(file, destination);
            }
          }
        }
      }
      catch (Exception e)
      {
        ((RSBLogService)ctx.GetService("log.service")).LogError("Could not archive " + file + ": " + Util.GetError(e));
      }
    }
    
    /// <summary>
    /// Same partner and subfolder layout as ArchiveFiles, but aged entries are deleted instead of
    /// moved.
    /// </summary>
    private void ClearFiles(int type, long fileAge, RSBContext ctx, LocalSettings localSettings)
    {
      for (int i = 0; i < partners.Count; i++)
      {
        String id = (String) partners[i];

        if (type == LOGS)
        {
          ClearFiles(Util.PathCombine(GetDir(id, type), "Sent"), fileAge, true, ctx, localSettings);
          ClearFiles(Util.PathCombine(GetDir(id, type), "Received"), fileAge, true, ctx, localSettings);
          ClearFiles(Util.PathCombine(GetDir(id, type), "AsyncMDN"), fileAge, true, ctx, localSettings);
        }
        else
          ClearFiles(GetDir(id, type), fileAge, false, ctx, localSettings);
      }
    }
    
    /// <summary>
    /// Deletes entries older than fileAge. The first pass calls DirRemove on every entry returned
    /// by DirList, and log folders get a second pass that removes plain files with RemovePath. The
    /// first exception stops the rest of this directory and is logged with the entry's path.
    /// </summary>
    private void ClearFiles(String directory, long fileAge, bool isLog, RSBContext ctx, LocalSettings localSettings)
    {
      String file = directory;
      if (!Util.DirExists(file))
        return ;

      try
      {
        String[] files = Util.DirList(directory, "*");
        for (int k = 0; k < files.Length; k++)
        {
          file = files[k];
          Util.FileInfo info = new Util.FileInfo(file);
          DateTime date = new DateTime(info.GetModificationDate());
          DateTime nextCallDate = Util.AddSecondsToDate(date, (int)(fileAge / 1000));
          if (Util.DateDiff(nextCallDate, Util.GetTime()) < 1)
          {
            Util.DirRemove(file);
          }
        }
        if (isLog)
        {
          files = Util.FileList(directory, "*");
          for (int k = 0; k < files.Length; k++)
          {
            file = files[k];
            Util.FileInfo info = new Util.FileInfo(file);
            DateTime date = new DateTime(info.GetModificationDate());
            DateTime nextCallDate = Util.AddSecondsToDate(date, (int)(fileAge / 1000));
            if (Util.DateDiff(nextCallDate, Util.GetTime()) < 1)
            {
              Util.RemovePath(file);
            }
          }
        }
      }
      catch (Exception e)
      {
        ((RSBLogService)ctx.GetService("log.service")).LogError("Could not clear " + file + ": " + Util.GetError(e));
      }
    }    
    
    /// <summary>
    /// Looks up the cached path by directory kind, then by partner id. It depends on Exec having
    /// called SetDir for that kind.
    /// </summary>
    private String GetDir(String id, int type)
    {
      Util.StrStrHash hash = (Util.StrStrHash)dirCaches[type];
      String result = (String)hash[id];
      return result;
    }

    /// <summary>
    /// Adds empty hashes until the list reaches index type, so kinds can be registered in any
    /// order.
    /// </summary>
    private void SetDir(String id, int type, String dir)
    {
      while (dirCaches.Count <= type)
        dirCaches.Add(new Util.StrStrHash());
      
      Util.StrStrHash hash = (Util.StrStrHash)dirCaches[type];
      hash[id] = dir;
    }

    /// <summary>
    /// Profile-manager errors are ignored here.
    /// </summary>
    public void FireError(int i, string s)
    {
    }

    /// <summary>
    /// Callback from ListPartners that collects each partner id; the url is not used.
    /// </summary>
    public void FirePartner(string id, string url)
    {
      partners.Add(id);
    }

    /// <summary>
    /// Directory and property events from the profile manager are not used.
    /// </summary>
    public void FirePartnerDirectory(string s, string[] strings)
    {
    }

    public void FireProperty(string s, string s1)
    {
    }
  }

}
