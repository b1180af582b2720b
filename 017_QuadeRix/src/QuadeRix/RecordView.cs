#pragma warning disable 1591
namespace QuadeRix {
/// <summary>
/// Advance moves count*12 because records are 12 bytes long. The value sits 8 bytes into a record,
/// or in heldValue when source is null.
/// </summary>
internal sealed class RecordView:RecordBase{public RecordView(RecordSource source,int offset):base(source,offset){}public RecordView(){}public long ReadValue(){long value;bool hasSource=!(this.source==null);if(!hasSource)value=heldValue;else value=this.source.k(offset+8);return value;}public void WriteValue(long value){bool hasSource=!(this.source==null);if(!hasSource)heldValue=value;else this.source.w(offset+8,value);}public static RecordReference ToRecordReference(RecordView view){object reference=new RecordReference(view.source,view.offset);return(RecordReference)reference;}public int Advance(int count){offset+=count*12;int position=offset;return position;}
}}
