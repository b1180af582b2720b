/*
 * Declares an abstract base implementing IRecordFilter whose eleven callback methods all have
 * empty virtual bodies, so a subclass overrides only the notifications it needs and the rest do
 * nothing.
 */
namespace QuadeRix {
internal abstract class ArchiveCallbacks: IRecordFilter {
 public virtual void OnFileStart(string name, int index, string text){
 }
 public virtual void OnFileEnd(int index){
 }
 public virtual void OnFileError(int code, string text){
 }
 public virtual void OnFileMatch(string name, string value, string[] values){
 }
 public virtual void OnFileProgress(int percent, string text){
 }
 public virtual void OnBytesWritten(long count, int index){
 }
 public virtual void OnDataBlock(byte[] data, string first, string second, string third, bool[] flags){
 }
 public virtual void OnWarning(string message){
 }
 public virtual void OnEntryCount(int count){
 }
 public virtual void OnMessage(string message){
 }
 public virtual void OnSizeReport(int index, long size, int total){
 }
protected ArchiveCallbacks() {
}
 /// <summary>
 /// Nested holder with four fields and no behaviour; the class itself neither fills nor reads them.
 /// </summary>
 internal sealed class ChainLink {
 internal TextBuffer2 Previous;
 internal int Position;
 internal ResultTable Source;
 internal TextBuffer2 Next;
internal ChainLink() {
}
 }
}}
