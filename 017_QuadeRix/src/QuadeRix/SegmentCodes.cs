/*
 * SegmentCodes carries five static version numbers shared by every subclass, and SegmentBase adds
 * an element name and count.
 */
namespace QuadeRix {
	/// <exclude/>
	internal class SegmentCodes{
		
		/// <summary>
		/// These fields are static and not readonly, so assigning one changes the value seen
		/// everywhere.
		/// </summary>
		public static int MajorVersion=1;
		
		public static int MinorVersion=2;
		
		public static int PatchVersion=3;
		
		public static int ReleaseVersion=1;
		
		public static int BuildVersion=2;
		
		internal XmlParser Codes;
		}
	
	internal class SegmentBase : SegmentCodes{
		
		public string ElementName;
		
		public int ElementCount;
		internal sealed class ElementBuffer{
			internal byte[] Data;
			internal int Offset;
			internal int Length;
			internal string Label;
			internal int Index;
			internal bool IsValid;
			}
		}
}
