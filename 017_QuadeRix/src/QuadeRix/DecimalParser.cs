/*
 * Holds row and column counts on a segment subtype, plus two static helpers. DecimalToInt
 * truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. GetContentType reads the content type
 * of a request.
 */
namespace QuadeRix {
	
	internal sealed class DecimalParser : SegmentBase{
		
		public int RowCount;
		
		public int ColumnCount;
		internal sealed class ParseContext{
			internal FormFiller Source;
			internal IConnectionNotifier Node;
			}
		/// <summary>The decimal cut to an int (the explicit conversion); the last two arguments are not used.</summary>
		internal static int DecimalToInt(decimal value, char key1, int key2) { return (int)value; }
		}
	
	internal sealed class SegmentList {
		
		public SegmentBase CurrentSegment=null;
		
		public System.Collections.ArrayList Segments=new System.Collections.ArrayList();
		
		public DecimalParser Parser=null;
		internal sealed class CharHolder{
			internal char[] Chars;
			}

			/// <summary>
			/// The as cast gives null for any argument that is not an HttpRequest, and both int
			/// arguments are ignored.
			/// </summary>
			internal static string GetContentType<T0>(T0 request, int key1, int key2) where T0 : class
			{
				return (request as System.Web.HttpRequest).ContentType;
			}
		}
}
