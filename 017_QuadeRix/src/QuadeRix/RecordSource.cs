#pragma warning disable 1591
namespace QuadeRix {
/// <summary>
/// The bytes that record views read and write: k reads the little-endian long at a byte
/// position, w writes one there.
/// </summary>
internal class RecordSource{internal byte[] buffer;public RecordSource(byte[] buffer){this.buffer=buffer;}public long k(int position){return System.BitConverter.ToInt64(buffer,position);}public void w(int position,long value){byte[] bytes=System.BitConverter.GetBytes(value);System.Array.Copy(bytes,0,buffer,position,8);}
}}
