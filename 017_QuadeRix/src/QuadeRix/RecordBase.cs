#pragma warning disable 1591
namespace QuadeRix {
/// <summary>
/// A record at byte offset gxj of the source x; with no source the value stays in k.
/// </summary>
internal abstract class RecordBase{internal RecordSource x;internal int gxj;internal long k;protected RecordBase(RecordSource source,int offset){this.x=source;this.gxj=offset;}protected RecordBase(){}
}}
