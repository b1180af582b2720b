using System;
using System.Diagnostics;
using System.IO;

namespace SyleNia
{
    internal sealed class DailyFileTraceListener : TextWriterTraceListener
    {
        private int maxFileAgeDays = 0;
        private int retentionDays = 0;
        private object syncRoot = new object();
        private string filePath = "";
        private string directory = "";
        private string baseName = "";
        private string extension = "";
        private const string DateFormat = "yyyy-MM-dd";
        private DateTime? lastCheck;

        public DailyFileTraceListener(string fileName, int maxFileAgeDays, int retentionDays)
            : base(fileName)
        {
            this.maxFileAgeDays = maxFileAgeDays;
            this.retentionDays = retentionDays;
            this.filePath = fileName;
            this.directory = this.filePath.EndsWith(@"\") ? this.filePath.TrimEnd(@"\".ToCharArray()) : Path.GetDirectoryName(this.filePath);
            this.baseName = Path.GetFileNameWithoutExtension(this.filePath);
            this.extension = Path.GetExtension(this.filePath);
            this.extension = this.extension == "" ? "txt" : this.extension.Substring(1);
        }

        private void RollOverIfNeeded()
        {
            if (this.lastCheck.HasValue && (DateTime.Now - this.lastCheck.Value).TotalDays < 1d)
                return;
            if (this.maxFileAgeDays > 0 && File.Exists(this.filePath))
            {
                DateTime created = File.GetCreationTime(this.filePath).Date;
                DateTime lastWrite = File.GetLastWriteTime(this.filePath);
                if (lastWrite < created)
                {
                    try
                    {
                        File.SetCreationTime(this.filePath, lastWrite);
                    }
                    catch
                    {
                    }
                    created = lastWrite.Date;
                }
                if ((DateTime.Now - created).TotalDays >= (double)this.maxFileAgeDays)
                {
                    try
                    {
                        DateTime? nullable = this.lastCheck;
                        DateTime logDate;
                        if (!nullable.HasValue)
                            logDate = File.GetLastWriteTime(this.filePath);
                        else
                            logDate = nullable.GetValueOrDefault();
                        TextWriter writer = this.Writer;
                        if (writer != null)
                        {
                            writer.Close();
                            this.Writer = (TextWriter)null;
                        }
                        string str = this.baseName + "-" + logDate.ToString(DateFormat) + "." + this.extension;
                        File.Move(this.filePath, Path.Combine(this.directory, str));
                        File.Create(this.filePath).Close();
                        File.SetCreationTime(this.filePath, DateTime.Now);
                    }
                    catch
                    {
                    }
                }
            }
            if (this.retentionDays > 0)
            {
                string[] files = Directory.GetFiles(this.directory, this.baseName + "-????-??-??." + this.extension, SearchOption.TopDirectoryOnly);
                for (int index = 0; index < files.Length; ++index)
                {
                    string file = files[index];
                    try
                    {
                        if ((DateTime.Now.Date - DateTime.Parse(Path.GetFileNameWithoutExtension(file).Substring(Path.GetFileNameWithoutExtension(file).Length - DateFormat.Length))).TotalDays > (double)this.retentionDays)
                            File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
            this.lastCheck = new DateTime?(DateTime.Now.Date);
        }

        public override void Write(string message)
        {
            lock (this.syncRoot)
            {
                this.RollOverIfNeeded();
                base.Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            lock (this.syncRoot)
            {
                this.RollOverIfNeeded();
                base.WriteLine(message);
            }
        }
    }
}
