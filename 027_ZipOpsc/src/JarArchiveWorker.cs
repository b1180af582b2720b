using System.Collections;
using FenreNix;

namespace ZipOpsc
{
	/// <summary>
	/// The JAR worker of ArchiveFacade: a JAR is a ZIP archive, so this is the archive engine's
	/// zip worker under the names the facade calls. Its entries are the engine's ZipEntryOptions,
	/// read through JarEntryNames.
	/// </summary>
	internal sealed class JarArchiveWorker : ZipArchive
	{
		public JarArchiveWorker(object callback, object owner) : base(callback, owner)
		{
		}

		public void Z(string path) { SetArchivePath(path); }
		public void k(string path) { GetDirectory(path); }
		public void F(string excluded) { AsComparable(excluded); }
		public void v(string comment) { SetFileName(comment); }
		public void e(bool recurse) { setRecurseSubdirectories(recurse); }
		public void X(bool overwrite) { setOverwriteExisting(overwrite); }
		public void w(ReadStream stream) { SetInputStream(stream); }
		public void R(ReadStream stream) { SetOutputStream(stream); }
		public void pJ() { Open(); }
		public void pK() { Save(); }
		public void C(string filter) { TryParseInt(filter); }
		public string y(string name) { return GetConfig(name); }
	}

	/// <summary>
	/// An entry as ArchiveFacade reads it: A the last-modified time in milliseconds since 1970,
	/// R the compressed size, B the size, C the name (R of a name renames it). The engine's zip
	/// worker keeps the modified ticks as Size, the compressed size as Timestamp and the size as
	/// CompressedSize.
	/// </summary>
	internal static class JarEntryNames
	{
		internal static long A(this ZipEntryOptions entry) { return DateTimeConverter.ToUnixMilliseconds(entry.GetSize()); }
		internal static long R(this ZipEntryOptions entry) { return entry.GetTimestamp(); }
		internal static long B(this ZipEntryOptions entry) { return entry.GetCompressedSize(); }
		internal static string C(this ZipEntryOptions entry) { return entry.GetEntryName(); }
		internal static void R(this ZipEntryOptions entry, string name) { entry.SetEntryName(name); }
	}
}
