/*
 * Plain record for one listed file-system entry, filled by LocalFileService.ListEntries.
 */
namespace App.Metadata
{
	using MelmeTro;

	internal sealed class FileEntry
	{
		public string Name;
		public string Path;
		public long ItemCount;
		public long Size;
		public string Kind;
		public string Created;
		public string Accessed;
		public string Modified;
		public string Attributes;

		public FileEntry()
		{
		}
	}
}
