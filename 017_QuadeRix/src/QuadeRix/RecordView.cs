#pragma warning disable 1591
namespace QuadeRix {
/// <summary>
/// Advance moves count*12 because records are 12 bytes long. The value sits 8 bytes into a record,
/// or in k when x is null.
/// </summary>
internal sealed class RecordView:RecordBase{public RecordView(RecordSource source,int offset):base(source,offset){}public RecordView(){}public long ReadValue(){long value;bool hasSource=!(this.x==null);if(!hasSource)value=k;else value=this.x.k(gxj+8);return value;}public void WriteValue(long value){bool hasSource=!(this.x==null);if(!hasSource)k=value;else this.x.w(gxj+8,value);}public static RecordReference ToRecordReference(RecordView view){object reference=new RecordReference(view.x,view.gxj);return(RecordReference)reference;}public int Advance(int count){gxj+=count*12;int position=gxj;return position;}
}}
