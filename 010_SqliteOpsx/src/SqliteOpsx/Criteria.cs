/*
 * Defines the common contract for criteria expressions. Each subclass reports whether it is
 * constant, deep-copies itself, writes SQL into a SqlBuilder and evaluates against an EvalContext.
 * The class also holds small static helpers that pass straight through to framework calls.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

namespace SqliteOpsx {
	/// <summary>
	/// Base of a criteria expression that can be evaluated or written as SQL.
	/// </summary>
	public abstract class Criteria {
		public abstract bool IsConstant();
		public abstract Criteria Clone();
		public abstract void AppendSql(SqlBuilder sqlb, SqlParameterFormatter ttarget);
		/// <summary>
		/// A result may be a boolean or an unresolved Criteria, and CompoundCriteria relies on this
		/// when it combines two sides.
		/// </summary>
		public abstract object Evaluate(EvalContext context);

		protected Criteria() {}

		internal static StringBuilder AppendChars(StringBuilder sb, char[] chars, int start, int count, int t0, int t1) {
			return sb.Append(chars, start, count);
		}

		internal static bool IsNullColumn(DataRow row, string column, int t0, int t1) {
			return row.IsNull(column);
		}

		internal static AppDomainSetup GetSetupInformation(AppDomain domain, int t0, int t1) {
			return domain.SetupInformation;
		}

		internal static void ClearList(ArrayList list, int t0, int t1) {
			list.Clear();
		}

		internal static bool FileExists(string path, int t0, int t1) {
			return File.Exists(path);
		}
	} // class
}
