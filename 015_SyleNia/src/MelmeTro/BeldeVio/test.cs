/*
 * Runs a template or script with its output captured in memory, then reports "OK" or a message as
 * the result. When an expected-output file is given, the captured bytes must match it byte for
 * byte and end at the same point. When saveto is given, the bytes are written there, replacing any
 * existing file. Any exception becomes the result text, and both file streams are closed in
 * finally.
 */
using System;
using System.IO;
using MelmeTro;
namespace MelmeTro.BeldeVio {
public class Test : RSBOperation
{
 public string Info() {
  return "<rsb:info desc='Tests a template or a script.'>"+
                     "<rsb:group name='util'/>" +
                     "<rsb:event type='input' default_xml='true' default_json='true'/>" +
                     "<rsb:event type='output' default_xml='true' default_json='true'/>"+
                   "<input name=file desc='The template or script file.' required=true/>"+
                   "<input name=output desc='Optional file containing expected output.'/>"+
                   "<input name=saveto desc='Optional file to save the output to.'/>"+
                   "<output name=result desc='Test result: OK or an error message.' />"+
				"</rsb:info>";
 }
 public void Exec(RSBContext ctx) {
  RsbContext c = (RsbContext)ctx;
  RootNode rn = (RootNode)c.GetRoot();
  string script = ctx.GetInput("file");
  string expOutput = ctx.GetInput("output");
  string output = ctx.GetInput("saveto");
  string result = "OK";
  MemoryStream outputStream = new MemoryStream();
  Stream rf = null;
  FileStream fs = null;
  try {
   // The new scope writes to outputStream, which captures everything the script produces.
   RootNode someNode = rn.CreateScope(new ScriptScope(null), null, outputStream);
   someNode.ProcessFile(script, null, null, null, null);
   if (expOutput != null)
   {
    rf = new FileStream(expOutput, FileMode.Open);
    byte[] b = outputStream.ToArray();
    bool f = true;
    // Stops at the first mismatch. A shorter expected file yields -1 from ReadByte, which no byte
    // equals.
    for (int i = 0; i < b.Length; i++) {
     if (rf.ReadByte() != b[i]) { f = false;break;}
    }
    // After every byte matches, leftover bytes in the expected file still count as a mismatch.
    if (f) { if (rf.ReadByte() != -1) { f = false; }}
    if (!f) result = "The output and the expected output do not match.";
   }
   if (output != null)
   {
     byte[] saved = outputStream.ToArray();
     FileInfo anything = new FileInfo(output);
     if (anything.Exists)
       anything.Delete();
     fs = new FileStream(output, FileMode.Create);
     fs.Write(saved, 0, saved.Length);
   }
  } catch ( Exception x) {
   result = x.ToString();
  } finally {
   if (rf != null) rf.Close();
   if (fs != null) fs.Close();
  }
  ctx.SetOutput("result", result);
  // One item is pushed whether the test passed or failed.
  ctx.PushItem();
 }
}
}
