// The SFTP connector's helper classes under the names its files call them by, joined to the built
// classes that hold the same work: StringHelper and ConfigHelpers are 017's FileUtils, SqliteCommands
// is 017's SqliteOperations, ItemList is 017's UntypedList, PemEncoding 017's EncodingHelper, CertificateInfo
// 017's KeyStoreClient (the certificate manager). The
// members these callers name differently are one-line aliases. StringJoiner2, ObjectStack and
// FileStreamWriter, which no file holds, are the static call proxies the callers name: StringJoiner2.K
// joins three strings, or (keys 21) replaces the second in the first by the third.
using System;
using MelmeTro;

namespace SFTPConnector10U
{
	internal class StringHelper : QuadeRix.FileUtils
	{
		public static readonly string NewLine = Environment.NewLine;
		public static bool IsEmpty(string value) { return IsNullOrEmpty(value); }
		public static string GetMessage(Exception ex) { return ExceptionMessage(ex); }
		public static string CombinePath(string path, string name) { return CombineRelativePath(path, name); }
		public static long GetFileLength(string path) { return GetFileSize(path); }
		public static DateTime GetNow() { return GetCurrentTime(); }
		public static DateTime ParseDate(string value) { return ParseDateValue(value); }
		public static string valstring(string value, string defaultValue) { return DefaultIfEmpty(value, defaultValue); }
		public static bool toBool(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
		public static int toInt(string value, int defaultValue) { return ParseIntOrDefault(value, defaultValue); }
		public static string FormatBool(bool value) { return BoolToString(value); }
		public static DateTime now() { return GetCurrentTime(); }
		public static DateTime addMin(DateTime date, int minutes) { return AddMinutes(date, minutes); }
		public static DateTime toDate(string value, DateTime defaultValue) { return ParseDateTimeOrDefault(value, defaultValue); }
		public static string practoString(DateTime date, string format) { return FormatDate(date, format); }
		public static string getStackTrace(Exception ex) { return ExceptionText(ex); }
		public static byte[] Bytes(RSBContext ctx, string path) { return ReadAllBytes(ctx, path); }
		public static string Format(string format, string[] args) { return string.Format(format, args); }
		public static PropertyTable GetObj(RSBItem item, string prefix) { QuadeRix.ObjectTable map = GetAttributeMap(item, prefix); return map == null ? null : ToPropertyTable(map); }
		internal static PropertyTable ToPropertyTable(System.Collections.IDictionary values) { PropertyTable table = new PropertyTable(); foreach (System.Collections.DictionaryEntry entry in values) table.ReplaceValue(entry.Key, entry.Value); return table; }
		public static string GetFormatterTag(object formatter) { return Formattersu.FormatterUtil.GetTag(formatter); }
	}

	internal class SqliteCommands : QuadeRix.SqliteOperations
	{
		public static RSBItem[] Query(RSBContext ctx, string provider, string conn, string query, string tranid, RSBItem parameters) { return QueryRowsWithParent(ctx, provider, conn, query, tranid, parameters); }
		public static RSBItem[] BuildQuery(RSBContext ctx, string provider, string conn, string query, string tranid, RSBItem parameters, int mode) { return BuildQueryRows(ctx, provider, conn, query, tranid, parameters, mode); }
		public static RSBItem[] BeginTransaction(RSBContext ctx, string provider, string conn, string tranid) { return BeginTransactionRows(ctx, provider, conn, tranid); }
		public static RSBItem[] EndTransaction(RSBContext ctx, string provider, string conn, string tranid, bool commit) { return EndTransactionRows(ctx, provider, conn, tranid, commit); }
	}

	public class ItemList : QuadeRix.UntypedList
	{
		public ItemList() { }
		public ItemList(System.Collections.ICollection items) : base(items) { }
		internal virtual void AppendItem(object value) { Push(value); }
		internal virtual void AppendRange(System.Collections.ICollection items) { AppendAll(items); }
		internal object ItemAt(int index) { return GetAt(index); }
		internal object ValueAt(int index) { return GetAt(index); }
		internal virtual void RemoveAtIndex(int index) { RemoveIndex(index); }
		public ItemEnumerator CreateEnumerator() { return new ItemEnumerator(this); }
	}

	// FileStringHelper is StringHelper as LocalizationLookup calls it, with the one member FileUtils lacks.
	internal class FileStringHelper : StringHelper
	{
		public static string GetDirectoryName(string path) { return System.IO.Path.GetDirectoryName(path); }
	}

	// FileHandle is 014's FileHandle. 014 names its two existence checks the other way round: its
	// IsDirectory asks File.Exists and its IsFile Directory.Exists; IsPathValid asks for a file and
	// CheckCertificate for a folder. GetPath is the full name, or the path as given.
	internal class FileHandle : FenreNix.FileHandle
	{
		internal FileHandle(string path) : base(path) { }
		internal bool IsPathValid() { return IsDirectory(); }
		internal bool CheckCertificate() { return IsFile(); }
		internal new string GetPath() { return GetDisplayPath(); }
		public static string GetSeparator() { return SeparatorString; }
	}

	internal class ConfigHelpers : QuadeRix.FileUtils
	{
		public static string FormatUrl(string path, string name) { return CombineRelativePath(path, name); }
		public static string[] split(string value, bool removeEmpty, string separator) { return SplitByString(value, removeEmpty, separator); }
		public static string ParseDotNetExceptionMessage(Exception ex) { return ExceptionMessage(ex); }
	}

	internal class PemEncoding : QuadeRix.EncodingHelper
	{
		public static string[] SplitSimple(string text, string separators) { return SplitTextDefault(text, separators); }
		public static string Slice(string text, int start, int end) { return Substring(text, start, end); }
		public static bool EqualsIgnoreCase(string first, string second) { return EqualsIgnoreCaseText(first, second); }
	}

	internal class CertificateInfo : QuadeRix.KeyStoreClient
	{
		public void Load(int storeType, string store, string password, string subject) { WriteRecord(storeType, store, password, subject); }
		public string GetSubject() { return ReadKeyComparableAlt(); }
		public string GetExpirationDate() { return ReadKeyText(); }
		public string Config(string setting) { return ReadEntryEnumerable(setting); }
		public void SetCertStoreType(int storeType) { SetStorageIndex(storeType); }
		public void SetCertStore(string store) { CommitText(store); }
		public void SetCertStorePassword(string password) { SetCommitText(password); }
		public void CreateCertificate(string subject, int serialNumber) { SetEntry(subject, serialNumber); }
		public void SaveCertificate(string cerFile) { WriteKeyTag(cerFile); }
	}

	internal static class StringJoiner2
	{
		internal static string K<T0, T1, T2>(T0 first, T1 second, T2 third, int key1, int key2) where T0 : class where T1 : class where T2 : class
		{
			return (key1 ^ key2) == 21 ? ((string)(object)first).Replace((string)(object)second, (string)(object)third) : string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
		}
		internal static string K(string first, string second, string third, int key1, int key2) { return K<string, string, string>(first, second, third, key1, key2); }
		internal static string Replace<T0, T1, T2>(T0 text, T1 what, T2 with, int key1, int key2) where T0 : class where T1 : class where T2 : class { return K<T0, T1, T2>(text, what, with, 21, 0); }
	}

	internal class SetTaskCommand : QuadeRix.SetTaskCommand { public string DescribeSetTask() { return GetInfo(); } public void ExecuteSetTask(RSBContext ctx) { Run(ctx); } }

	internal static class ObjectStack
	{
		internal static string ConvertToStringOrNull<T0>(T0 value, int key1, int key2) { return value == null ? null : value.ToString(); }
	}

	// CodeLengthEncoder.cs is the other version of 017's SymbolTree; its string-compare proxy, which
	// the partner-profile and archive-settings code call, is 021's built one.
	internal static class CodeLengthEncoder
	{
		internal static bool AreStringsEqual<T0, T1>(T0 b, T1 d, char e, short f) where T0 : class where T1 : class { return HttpOpsl.CharsetComparer.AreEqual(b, d, e, f); }
	}

	internal static class FileStreamWriter
	{
		internal static bool ParseBoolean<T0>(T0 value, int key1, int key2) where T0 : class { return QuadeRix.FileUtils.ParseBool((string)(object)value, false); }
	}

	// MessageBlock.cs's ExtendedPacketBuffer is 017's; the two writes it names differently.
	internal static class ExtendedPacketBufferCalls
	{
		internal static void WriteUInt32(this QuadeRix.ExtendedPacketBuffer buffer, int value) { buffer.WriteInt32(value); }
		internal static void WriteAll(this QuadeRix.ExtendedPacketBuffer buffer, byte[] data) { buffer.WriteBytes(data); }
	}
}
