/*
 * Holds settings for a scheduled run, set one key/value pair at a time through ApplySetting. Keys
 * are matched after lowercasing, so "RunInterval" and "runinterval" hit the same field.
 * Unrecognised keys leave every field unchanged.
 */
using System;

#pragma warning disable 1591

namespace AS2Connector34y
{
  public class RunPolicy
  {
    public String FilePath;
    public DateTime LastRun = FileHelper.M();
    public Int64 RunInterval = 0;
    public Int64 FileAgeLimit = 0;
    public String ArchiveScheme = "yyyyMMdd";
    public String BeforeRunCommand = "";
    public String AfterRunCommand = "";

    public RunPolicy()
    {
    }

    public void ApplySetting(String a, String b)
    {
      if (FileHelper.RY(a))
        return;
      a = a.ToLower();
      if (a.Equals("lastrun"))
      {
        try
        {
          LastRun = FileHelper.Rl(b);
        }
        catch (Exception ex)
        {
          // Only a lastrun parse failure is wrapped in TaskException; errors from the other
          // conversions propagate unwrapped.
          throw new TaskException(ex);
        }
      }
      else if (a.Equals("runinterval"))
        RunInterval = FileHelper.RE(b);
      else if (a.Equals("fileage"))
        FileAgeLimit = FileHelper.RE(b);
      else if (a.Equals("archivescheme"))
        ArchiveScheme = b;
      else if (a.Equals("beforerun"))
        BeforeRunCommand = b;
      else
      {
        // Any key not matched above returns here without changing anything.
        if (!a.Equals("afterrun".ToLower()))
          return;
        AfterRunCommand = b;
      }
    }
  }
}
