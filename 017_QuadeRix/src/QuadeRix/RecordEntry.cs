/*
 * Holds six strings and a long for one entry, split between private fields and a
 * CommaToken.EntryInfo. Values are set only by constructors and read through getters, and Clone
 * makes a member-wise copy.
 */
#region


#endregion

namespace QuadeRix
{
	internal sealed class RecordEntry : EdiNodeBase
	{
		/// <summary>
		/// Getter names do not follow parameter names: GetName returns value, GetPath loweredValue,
		/// GetOwner modelName, GetKind eventName, GetLabel dateRecorded and GetSize elapsed.
		/// GetHash, GetNote and GetComment return "" after this constructor.
		/// </summary>
		public RecordEntry(string value, string loweredValue, string modelName, string eventName, string dateRecorded, long elapsed)
		{
			this.info.Label = value;
			this.path = loweredValue;
			this.info.Key = modelName;
			this.info.Value = eventName;
			this.label = dateRecorded;
			this.info.Offset = elapsed;
			this.info.Tag = "";
			this.note = "";
			this.comment = "";
		}



		/// <summary>
		/// Same mapping as the six-argument constructor, plus eventInfo for GetHash, userId for
		/// GetNote and sessionId for GetComment.
		/// </summary>
		public RecordEntry(string value, string loweredValue, string modelName, string eventName, string dateRecorded, long elapsed, string eventInfo, string userId, string sessionId)
		{
			this.info.Label = value;
			this.path = loweredValue;
			this.info.Key = modelName;
			this.info.Value = eventName;
			this.label = dateRecorded;
			this.info.Offset = elapsed;
			this.info.Tag = eventInfo;
			this.note = userId;
			this.comment = sessionId;
		}



		/// <summary>
		/// All strings start empty and the size at 0, so no getter returns null.
		/// </summary>
		public RecordEntry()
		{
			this.info.Label = "";
			this.path = "";
			this.info.Key = "";
			this.info.Value = "";
			this.label = "";
			this.info.Offset = 0L;
			this.info.Tag = "";
			this.note = "";
			this.comment = "";
		}



		public string GetName()
		{
			return this.info.Label;
		}



		public string GetPath()
		{
			return this.path;
		}



		public string GetOwner()
		{
			return this.info.Key;
		}



		public string GetKind()
		{
			return this.info.Value;
		}



		public string GetLabel()
		{
			return this.label;
		}



		public long GetSize()
		{
			return this.info.Offset;
		}



		public string GetHash()
		{
			return this.info.Tag;
		}



		public string GetNote()
		{
			return this.note;
		}



		public string GetComment()
		{
			return this.comment;
		}



		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		private string label;

		private string path;

		private string note;

		private string comment;

		private CommaToken.EntryInfo info;
	}
}
