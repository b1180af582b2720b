/*
 * Appends tab-separated log entries (timestamp, level, connection tag and message) to a file, when
 * a log file is given and the level passes the threshold.
 */
using System;
using System.IO;

namespace App.Metadata {
  internal class TraceLogger {
    public static string DefaultFilePath;
    public static string DefaultFileName;
    public static int DefaultLogLevel;
  
    internal static void Log(string connection, string message, int level, string logFile, string directory, int verbosity)
    {
      // A verbosity of -1 defers to DefaultLogLevel; e.g. with a threshold of 3, level 2 passes
      // and level 4 is dropped.
      int threshold = verbosity != -1 ? verbosity : TraceLogger.DefaultLogLevel;
    
      if (!Utility.IsNullOrEmpty(logFile))
      {
        if (level <= threshold) 
        {
          System.DateTime now = System.DateTime.Now;
          string timestamp = now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzzz");
          string entry = Utility.FormatString("{0}\t{1}\t{2}\t{3}", new string[] { timestamp, level.ToString(), "[Connection: " + connection + "]", message });
  
          // Level 3 entries pass the threshold check but are never written.
          switch (level) {
            case 3:
            break;
            default:
            TraceLogger.WriteEntry(logFile != null ? logFile : TraceLogger.DefaultFilePath, entry, directory != null ? directory : TraceLogger.DefaultFileName);
            break;
          }
        }
      }
    }

    /// <summary>
    /// A rooted path is used as it is, while a relative one is combined with directory. An
    /// RSBException from the append is discarded; other exceptions propagate.
    /// </summary>
    private static void WriteEntry(string path, string entry, string directory)
    {
      string filePath = "";
      if (System.IO.Path.IsPathRooted(path))
      {
        filePath = path;
      }
      else
      {
        filePath = Utility.CombinePath(directory, path);
      }

      try {
        Utility.AppendLine(entry, filePath);
      }
      catch (MelmeTro.RSBException) {
      }
    }
  }
}
