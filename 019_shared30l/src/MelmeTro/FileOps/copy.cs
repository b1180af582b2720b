/*
 * Copies files and directory trees through the file service in FileService, and reports each
 * handled entry as a pushed item with source and destination outputs. CopyDirectory lists
 * everything under a source directory. For each subdirectory whose target is absent it calls
 * RenameFile on the target, and it descends into subdirectories only when Recurse is set. Files go
 * to CopyFile, which refuses to replace an existing file unless AllowOverwrite is true. Both
 * methods need FileService and Context to be assigned before they run. GetSortedValues returns the
 * Values collection of a SortedList.
 */
using System;
using System.IO;
using System.Collections;
using shared30l;
using MelmeTro;

namespace MelmeTro.FileOps
{
	public class Copy: RSBOperation
	{
		internal String  SourceName      = null;
		internal String  Mask  = null;
        internal bool ReservedFlag = false;
		internal bool AllowOverwrite = false;
		internal bool Recurse  = false;
		internal RSBContext Context = null;
		internal IFileManager FileService = null;

		public Copy()
		{}

		public string Info()
		{
			string info =  Read.JoinStrings("<rsb:info desc='Copies a file or directory to the path specified.'>", FileHelper.NamespaceXml, FileHelper.ForceInputXml,
                    "<input name=source desc='The name of the file to be copied.' required=true/>" +
                    "<input name=destination desc='The name of the file after copying.' required=true/>" +
                    "<input name=mask desc='The pattern that will be used to select the entries to be copied.' default='*'/>" +
                    "<input name=recurse desc='Recursively copy files and directories. In this case the destination is assumed to be a directory.' values='false,true' defaul='false'/>" +
                    "<output name=source desc='The full path of the source file.'/>" +
                    "<output name=destination desc='The full path of the destination file.'/>" +
              "</rsb:info>", 519, 514
			);
            return info;
        }

		private void CopyFile(String source, String destination)
        {
            // The copy is refused only when all three hold: the destination exists, it resolves to
            // the kind file, and AllowOverwrite is false. An existing directory at the destination
            // does not block the copy here.
            if (FileService.Contains(destination, "") && StringChecks.AreEqual(FileService.Resolve(destination, ""), "file", 254, 157) && !AllowOverwrite)
            {
                throw new IOException(CryptoParameters.ConcatStrings("Cannot overwrite existing file ", destination, 138, 149));
            }

            // Outputs are set only after Assign returns, so if Assign throws, no item is pushed
            // for this file.
            FileService.Assign(source, destination, FileConstants.FileTypeCode);
            Context.SetOutput("source", source);
            Context.SetOutput("destination", destination);
            Context.PushItem(source, 
                string.Concat( 
                    "File \"", source, "\" was copied to \"", destination, "\" on ", FileHelper.FormatCurrentTime(), "."));
        }

        private void CopyDirectory(String source, String destination)
        {
            // Find with mask "*" and kind "all" lists both files and directories. Below, each
            // entry's Title is used as its name, Link as its full path and Author as its kind.
            FeedItemRecord[] entries = FileService.Find(source, "*", "all");
            for (int index = 0; index < entries.Length; index++)
            {
                FeedItemRecord entry = entries[index];
                // The target for each entry is built from the destination and the entry name
                // through WebUtils.ResolveUrlBase.
                String target = WebUtils.ResolveUrlBase(destination, entry.Title);
                // Entries of kind dir are handled in this branch. Entries of kind file go to
                // CopyFile only if Mask is null or matches their name, and entries of any other
                // kind are skipped.
                if (StringChecks.AreEqual(entry.Author, "dir", 317, 350))
                {
                    // An item is pushed only when the target was not already present. An existing
                    // target directory is reused silently, though it is still recursed into when
                    // Recurse is set.
                    if (!FileService.Contains(target, ""))
                    {
                        FileService.RenameFile(target, "f");
                        Context.SetOutput("source", entry.Link);
                        Context.SetOutput("destination", target);
                        Context.PushItem(entry.Link,
                            MetadataSection.ConcatStrings(new string[] {
                                "Directory \"", entry.Link, "\" was copied to \"", target, "\" on ", FileHelper.FormatCurrentTime(), "."}, 109, 0));
                    }
                    // Without Recurse only the first level of subdirectories is visited; their
                    // contents are not copied.
                    if (Recurse)
                        CopyDirectory(entry.Link, target);
                }
                else if (StringChecks.AreEqual(entry.Author, "file", 319, 348))
                    if (this.Mask == null || GlobMatcher.IsMatch(entry.Title, this.Mask))
                        CopyFile(entry.Link, target);
            }
        }

        internal static ICollection GetSortedValues(SortedList list, int a, int b)
        {
            return list.Values;
        }
    }
}
