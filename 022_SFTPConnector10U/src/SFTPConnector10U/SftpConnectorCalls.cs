// The SFTP connector's helper classes under the names its files call them by, joined to the built
// classes that hold the same work: StringHelper is 017's FileUtils, SqliteCommands is 017's
// SqliteOperations, ItemList is 017's UntypedList. The members these callers name differently are one-line aliases.
using System;
using MelmeTro;

namespace SFTPConnector10U
{
	internal class StringHelper : QuadeRix.FileUtils
	{
		public static readonly string NewLine = Environment.NewLine;
		public static bool Z(string value) { return IsNullOrEmpty(value); }
		public static bool IsEmpty(string value) { return IsNullOrEmpty(value); }
		public static bool C(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
		public static string JL(string value, string defaultValue) { return DefaultIfEmpty(value, defaultValue); }
		public static string Qx(Exception ex) { return ExceptionMessage(ex); }
		public static string GetMessage(Exception ex) { return ExceptionMessage(ex); }
		public static string i(string path, string name) { return CombineRelativePath(path, name); }
		public static string CombinePath(string path, string name) { return CombineRelativePath(path, name); }
		public static bool x(string path) { return FileExists(path); }
		public static string a(int value) { return IntToString(value); }
		public static void V(RSBContext ctx, byte[] data, string path) { WriteAllBytes(ctx, data, path); }
		public static string t(RSBContext ctx, string path) { return GetFileName3(ctx, path); }
		public static RSBHttpService QK(RSBContext ctx) { return GetHttpService(ctx); }
		public static string QB(byte[] data) { return Base64EncodeToString(data); }
		public static string[] JB(string value, char separator) { return SplitByChar(value, separator); }
		public static long GetFileLength(string path) { return GetFileSize(path); }
		public static DateTime GetNow() { return GetCurrentTime(); }
		public static DateTime ParseDate(string value) { return ParseDateValue(value); }
		public static string valstring(string value, string defaultValue) { return DefaultIfEmpty(value, defaultValue); }
		public static bool toBool(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
		public static int toInt(string value, int defaultValue) { return ParseIntOrDefault(value, defaultValue); }
		public static int D(string value, int defaultValue) { return ParseIntOrDefault(value, defaultValue); }
		public static string FormatBool(bool value) { return BoolToString(value); }
		public static string s(RSBContext ctx, string path) { return GetFileNameWithoutExtension(ctx, path); }
		public static DateTime now() { return GetCurrentTime(); }
		public static DateTime Q() { return GetCurrentTime(); }
		public static DateTime addMin(DateTime date, int minutes) { return AddMinutes(date, minutes); }
		public static DateTime toDate(string value, DateTime defaultValue) { return ParseDateTimeOrDefault(value, defaultValue); }
		public static string practoString(DateTime date, string format) { return FormatDate(date, format); }
		public static string getStackTrace(Exception ex) { return ExceptionText(ex); }
		public static string[] H(string path, string pattern) { return SplitString(path, pattern); }
		public static string[] V(string path, string pattern) { return SplitStringStrict(path, pattern); }
		public static string[] JJ(string value, string separator) { return SplitByString(value, separator); }
		public static string r(long value) { return LongToString(value); }
		public static void r(RSBContext ctx, string path) { CreateDirectory(ctx, path); }
		public static byte[] Bytes(RSBContext ctx, string path) { return ReadAllBytes(ctx, path); }
		public static string Format(string format, string[] args) { return string.Format(format, args); }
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
	}
}
