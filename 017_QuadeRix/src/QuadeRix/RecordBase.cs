#pragma warning disable 1591
namespace QuadeRix {
/// <summary>
/// A record at byte offset offset of the source source; with no source the value stays in heldValue.
/// </summary>
internal abstract class RecordBase{internal RecordSource source;internal int offset;internal long heldValue;protected RecordBase(RecordSource source,int offset){this.source=source;this.offset=offset;}protected RecordBase(){}
}}
