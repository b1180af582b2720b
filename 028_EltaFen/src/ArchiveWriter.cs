/*
 * Opens a file for writing through EntryInfo.L, either truncating or appending, and rethrows any
 * failure as an IOException that keeps the original as its inner exception. Static helpers call
 * reflection, regex and ArrayList members only when their key arguments satisfy a fixed check.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;namespace EltaFen{
/// <summary>
/// Every constructor chains down to the path, append and share overload, which defaults to not
/// appending and to FileShare.None.
/// </summary>
internal sealed class ArchiveWriter:StreamAdapter2{internal ArchiveWriter(EntryInfo entry
):this(entry.Y(),false){}internal ArchiveWriter(EntryInfo entry,bool append):this(entry.Z(),append){}internal
ArchiveWriter(string path):this(path,false){}internal ArchiveWriter(string path,bool append):this(path,append,FileShare.
None){}internal ArchiveWriter(string path,bool append,FileShare share){try{BaseStream=EntryInfo.L(path,append?FileMode.
Append:FileMode.Create,FileAccess.Write,share);}catch(Exception caught){Exception error=caught;throw new
IOException(ErrorText.l<Exception>(error,'Ɉ',583),error);}}internal static object[]GetAssemblyAttributes<T>(T assembly,bool inherit,short key1,
int key2)where T:Assembly{object result=null;if(((key1^key2)-43)!=0){result=assembly.
GetCustomAttributes(inherit);}return result as object[];}internal static int GetCaptureIndex<T>(T
capture,short key1,short key2)where T:Capture{
// Returns Index whatever the keys are. RemoveRangeItems removes items only when key2 XOR key1 is
// 51, and otherwise leaves the list unchanged.
return capture.Index;}internal static void RemoveRangeItems<T>(T list,int index,int count,char key1,char key2)where
T:ArrayList{if(((key2^key1)-51)==0){list.RemoveRange(index,count);}}}}
