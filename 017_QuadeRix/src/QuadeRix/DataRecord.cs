/*
 * Holds eight strings and one long, which only the constructors set and getters read. Five values
 * sit in a CommaToken.EntryInfo member and four in private fields, and Clone makes a member-wise
 * copy.
 */
#region

using System.Collections;
using MelmeTro;

#endregion

namespace QuadeRix
{
	internal sealed class DataRecord : EdiNodeBase
	{
		/// <summary>
		/// Getter names do not follow the parameter names: GetHost returns queryId, GetUrl
		/// resultSchema, GetFrameworkLabel paramSchema, GetSubject originalSql, GetLookupText
		/// userId, GetPassword valueList, GetPort recordCount, GetPath sessionId and GetQuery
		/// dateRecorded.
		/// </summary>
		public DataRecord(string originalSql, long recordCount, string resultSchema, string paramSchema, string queryId, string valueList, string userId, string sessionId, string dateRecorded)
		{
			this.host = queryId;
			this.info.Key = resultSchema;
			this.frameworkLabel = paramSchema;
			this.subject = originalSql;
			this.info.Value = userId;
			this.info.Label = valueList;
			this.info.Offset = recordCount;
			this.path = sessionId;
			this.info.Tag = dateRecorded;
		}



		/// <summary>
		/// Every string starts as "" and the count as 0, so no getter on a default record returns
		/// null.
		/// </summary>
		public DataRecord()
		{
			this.host = "";
			this.info.Key = "";
			this.frameworkLabel = "";
			this.subject = "";
			this.info.Value = "";
			this.info.Label = "";
			this.info.Offset = 0L;
			this.path = "";
			this.info.Tag = "";
		}



		public string GetHost()
		{
			return this.host;
		}



		public string GetUrl()
		{
			return this.info.Key;
		}



		public string GetFrameworkLabel()
		{
			return this.frameworkLabel;
		}



		public string GetSubject()
		{
			return this.subject;
		}



		public string GetLookupText()
		{
			return this.info.Value;
		}



		public string GetPassword()
		{
			return this.info.Label;
		}



		public long GetPort()
		{
			return this.info.Offset;
		}



		public string GetPath()
		{
			return this.path;
		}



		public string GetQuery()
		{
			return this.info.Tag;
		}



		/// <summary>
		/// The copy refers to the same string objects as the original.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		private string host;

		private string frameworkLabel;

		private string subject;

		private string path;

		private CommaToken.EntryInfo info;

		/// <summary>
		/// Groups a target, a source, options, error and warning lists and a validity flag with no
		/// behaviour of its own; each field starts at its default value.
		/// </summary>
		internal sealed class ValidationState
		{
			internal CertificateRecord target;

			internal CertificateStore source;

			internal UserManager options;

			internal ArrayList errors;

			internal ArrayList warnings;

			internal bool isValid;

			internal ValidationState()
			{
			}
		}
	}
}
