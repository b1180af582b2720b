/*
 * A plain holder of output settings with no logic of its own. It keeps envelope texts such as
 * sender, receiver and control number, a set of flags, paired left and right option lists and
 * trees, a root segment, two record lists and a byte buffer. Strings and references start null and
 * flags start false.
 */
namespace QuadeRix {
	
	internal sealed class OutputSettings {
		
		public string SenderName=null;
		
		public string ReceiverName=null;
		
		public string FunctionalCode=null;
		
		public string DateText=null;
		
		public string TimeText=null;
		
		public string ControlNumber=null;
		
		public string VersionText=null;
		
		public string ReleaseText=null;
		
		public bool IsSigned=false;
		
		public bool IsEncrypted=false;
		
		public bool IsCompressed=false;
		
		public bool IsValidated=false;
		
		public string AccountId=null;
		
		public string Reference=null;
		
		public string Sequence=null;
		
		public string Owner=null;
		
		public string Label=null;
		
		public bool IsEnabled=false;
		
		public bool IsActive=false;
		
		public bool IsReady=false;
		
		public bool IsFlagged=false;
		
		public SegmentList LeftOptions=null;
		
		public SegmentList RightOptions=null;
		
		public InterchangeGroup LeftTree=null;
		
		public InterchangeGroup RightTree=null;
		
		public SegmentBase Root=null;

		/// <summary>
		/// Each instance starts with its own empty list, unlike the other reference fields.
		/// </summary>
		public System.Collections.ArrayList Entries=new System.Collections.ArrayList();
		
		public System.Collections.ArrayList Records=new System.Collections.ArrayList();
		
		public byte[] Buffer = null;
		
		public bool IsDirty=false;
		
		public bool IsLocked=false;
		}
}
