/*
 * Rewrites line endings while reading from an inner StreamWrapper. The rewrite uses the inherited
 * pendingChar and afterCr fields as a two-state machine across ReadByte calls. ReadBlock builds on
 * ReadByte.
 */
namespace QuadeRix
{
	/// <summary>
	/// Reads from an inner stream, turning each line ending into CR LF.
	/// </summary>
	internal sealed class CarriageReturnFilter : StreamWrapper
	{
		public override int ReadByte(){
			int c, rc;
			// A CR or LF seen on the previous call is emitted now as LF. After a CR, the next raw
			// LF is swallowed. So "a\r\nb" reads as a, 13, 10, b, and a lone "\n" or "\r" also
			// becomes 13, 10.
			if (pendingChar != -1){
				if ( pendingChar == 13) afterCr = true;
				pendingChar = -1;
				rc = 10;
			}else{
				c = this.source.ReadByte();
				if (afterCr){
					afterCr = false;
					if(c == 10){
						rc = ReadByte();
						return rc;
					}
				}
				if(c == 13 || c == 10){
					pendingChar = c;
					rc = 13;
				}else{
					rc = c;
				}
			}
			return rc;
		}

		/// <summary>
		/// Stops at v bytes, at the array end, or at -1. It returns 0 at end of data, not the base
		/// class's -1.
		/// </summary>
		public override int ReadBlock(byte[] q, int r, int v) {
			int temp;
			int ib = r;
			for (int i = 0; i < v && ib < q.Length; i++) {
				temp = ReadByte ();
				if (temp == -1) {
					break;
				} else {
					q [ib] = (byte)temp;
					ib++;
				}
			}
			int numread = ib - r;
			return numread;
		}

		private	StreamWrapper source;
		internal CarriageReturnFilter(StreamWrapper inner){
			source = null;
			pendingChar = -1;
			afterCr = false;
			source = inner;
		}
	}
}
