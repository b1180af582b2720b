/*
 * Accumulates bytes in a growable array: Append copies a slice in, EnsureCapacity enlarges the
 * backing array to a quarter beyond what is needed, and ToArray returns a copy sized to exactly
 * the bytes held.
 */
namespace XmlOpsu {
  internal sealed class ByteBuffer {
    private byte [] buffer;
    private int length;
    private int mark = -1;
    private string charset = ConnectorHelpers.DefaultCharset;
    private bool collectAfterGrow=false;
    internal ByteBuffer() {
      this.buffer = new byte[256];
    }

    /// <summary>
    /// end is exclusive, so the slice holds end minus start bytes; null data leaves the buffer
    /// unchanged and still returns it.
    /// </summary>
    internal ByteBuffer Append(byte[] data, int start, int end) {
     while(data!=null){int count=end-start;this.EnsureCapacity(count);TransportHelpers.CopyArray(data,start,this.buffer,length,count);length+=count;break;}return this;
    }
    /// <summary>
    /// Example: with length 250 and extra 10, required is 260, which exceeds 256, so the new array
    /// holds 260 + 65 = 325 bytes.
    /// </summary>
    private void EnsureCapacity(int extra) {
     int required=length+extra;
     if(this.buffer.Length<required){
       byte[] grown=new byte[required+required/4];
       TransportHelpers.CopyArray(this.buffer,0,grown,0,length);
       this.buffer=grown;
       if(collectAfterGrow){HeaderParser.CollectGarbage(537,526);}
     }
    }
    internal byte[] ToArray() {
      byte[] result=new byte[length];
      TransportHelpers.CopyArray(this.buffer,0,result,0,length);
      return result;
    }
    public static byte[] EmptyBytes=new byte[0];
  }
}
