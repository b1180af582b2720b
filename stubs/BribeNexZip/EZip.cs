// Stand-in for nsoftware.BribeNexZip.EZip, the zip component of a third-party component vendor
// (not available from NuGet or Debian; the part's own copy, 009_FormulaEngine/src/nsoftware/
// BribeNexZip/EZip.cs, wraps an archive engine that no file holds). Only the members that
// FormulaEngine.ZipPackage calls, under the names it calls them, working on System.IO.Compression:
// SetOutputFile names the archive, Save opens and scans it, SetCharset extracts the named entry
// (to DataBlock events while WriteToProgressEvent=true), SetPassword removes the named entry,
// AddStreamEntry and Process write entries into the archive.
namespace nsoftware.BribeNexZip
{
	internal class EZip
	{
		private readonly IEZipEvents events;
		private readonly System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
		private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, System.IO.Stream>> entries = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, System.IO.Stream>>();
		private string archivePath = "";
		private bool expandDirectories;

		public EZip(IEZipEvents events)
		{
			this.events = events;
		}

		public void SetOutputFile(string archivePath)
		{
			this.archivePath = archivePath;
		}

		public string GetDescription()
		{
			return archivePath;
		}

		public void SetOption(bool expandDirectories)
		{
			this.expandDirectories = expandDirectories;
		}

		public string GetSetting(string setting)
		{
			int equals = setting.IndexOf('=');
			if (equals >= 0)
			{
				settings[setting.Substring(0, equals)] = setting.Substring(equals + 1);
				return "";
			}
			string value;
			return settings.TryGetValue(setting, out value) ? value : "";
		}

		public void Save()
		{
			try
			{
				using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(archivePath))
				{
					for (int i = 0; i < archive.Entries.Count; i++)
						if (events != null) events.EntryNames(i, new string[] { archive.Entries[i].FullName });
				}
			}
			catch (System.Exception e)
			{
				throw new BribeNexZipException(e.Message, e);
			}
		}

		public void SetCharset(string entryName)
		{
			using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(archivePath))
			{
				System.IO.Compression.ZipArchiveEntry entry = archive.GetEntry(entryName);
				if (entry == null)
					throw new System.IO.IOException("The entry " + entryName + " is not in " + archivePath + ".");
				if (GetSetting("WriteToProgressEvent") != "true")
					return;
				using (System.IO.Stream input = entry.Open())
				{
					byte[] buffer = new byte[8192];
					long position = 0;
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						byte[] block = new byte[read];
						System.Array.Copy(buffer, block, read);
						if (events != null) events.DataBlock(block, entryName, position, read);
						position += read;
					}
				}
			}
		}

		public void SetPassword(string entryName)
		{
			using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(archivePath, System.IO.Compression.ZipArchiveMode.Update))
			{
				System.IO.Compression.ZipArchiveEntry entry = archive.GetEntry(entryName);
				if (entry != null) entry.Delete();
			}
		}

		public void ClearEntries()
		{
			entries.Clear();
		}

		public void AddStreamEntry(string entryName, System.IO.Stream data)
		{
			entries.Add(new System.Collections.Generic.KeyValuePair<string, System.IO.Stream>(entryName, data));
		}

		public void Process()
		{
			using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(archivePath, System.IO.Compression.ZipArchiveMode.Update))
			{
				for (int i = 0; i < entries.Count; i++)
				{
					System.IO.Compression.ZipArchiveEntry old = archive.GetEntry(entries[i].Key);
					if (old != null) old.Delete();
					using (System.IO.Stream output = archive.CreateEntry(entries[i].Key).Open())
						entries[i].Value.CopyTo(output);
					if (events != null) events.EntryCompleted(i);
				}
			}
		}
	}
}
