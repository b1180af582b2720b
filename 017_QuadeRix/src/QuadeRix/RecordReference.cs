#pragma warning disable 1591
namespace QuadeRix {
/// <summary>
/// Where a record stands: its source and byte offset.
/// </summary>
internal sealed class RecordReference{internal RecordSource source;internal int offset;public RecordReference(RecordSource source,int offset){this.source=source;this.offset=offset;}
}}
