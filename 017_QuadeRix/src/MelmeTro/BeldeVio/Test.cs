/*
 * Runs a template or script through a clone of the server script context and captures its output
 * in a memory stream. It can then compare that output byte by byte with an expected-output file
 * and save it to a file. The single result output is "OK", a mismatch message, or the message of
 * any exception raised along the way.
 */
using System;
using System.IO;
using MelmeTro;
using System.Windows.Forms;
using QuadeRix;

namespace MelmeTro.BeldeVio
{
	public class Test : RSBOperation
	{
		
		public string Info()
		{
			return @"
				<rsb:info desc='Tests a template or a script.'>
                     " + ProfileHelper.RsbNamespaceDecl + @"
                   <input name=file desc='The template or script file.' required=true/>
                   <input name=output desc='Optional file containing expected output.'/>
                   <input name=saveto desc='Optional file to save the output to.'/>
                   <output name=result desc='Test result: OK or an error message.' />
				</rsb:info>";
		}


		public void Exec(RSBContext ctx)
		{
			ScriptContext engine = ((OperationContext)ctx).GetServerContext() as ScriptContext;

			string file = RfcConnection2.BuildPath(ctx.GetInput("file"), '\u0187', 425);
			string output = ctx.GetInput("output");
			object saveto = ctx.GetInput("saveto");
			string result = "OK";
			Stream m = new MemoryStream();
			Stream ofstream = null;
			Stream sfstream = null;

			
			try {
                // The clone is given the memory stream m. Its bytes are later read back as the
                // script's output.
                ScriptContext pctx = (ScriptContext)(engine.Clone(new FeedHandler(null), null, (InputStream)m));
                pctx.Execute(file, null, null, null, null);

                if ((output as string)!=null) {
                    ofstream = new FileStream(output, FileMode.Open);

                    byte[] m1 	= (byte[])(ScheduledTask2.ToBytes((MemoryStream)m, '\u0303', '\u0323'));
                    bool passed = true; 
                    // Stops at the first byte that differs. If the output is "ab" and the expected
                    // file is "abc", this loop passes, but the extra read below returns 'c'
                    // instead of -1, so the test fails.
                    for (int i=0; i<((byte[])m1).Length; i++) {
                        if (ConnectionEventsBase4.ReadDecoded((FileStream)ofstream, 130, '\u00BF') != ((byte[])m1)[i]) {
                            passed = false;
                            break;
                        }
                    }
                        
                    if (passed) {
                        //check that the output stream has nothing else left in it.
                        if (ConnectionEventsBase4.ReadDecoded((FileStream)ofstream, 1008, '\u03CD') != -1) {
                            passed = false;
                        }
                    }

                    if (!passed) {
                        result = "The output and the expected output do not match.";
                    }
                }

                if ((saveto as string) != null) {
                    byte[] m2 = (byte[])(ScheduledTask2.ToBytes((MemoryStream)m, '\u0303', '\u0323'));
                    FileInfo f = new FileInfo((string)saveto);
                    // An existing file is deleted before a new one is created, so the saved copy
                    // holds only this run's output.
                    if (f.Exists) { f.Delete(); }

                    sfstream = new FileStream((string)saveto, FileMode.Create);
                    RsaPublicKeyDecoder.WriteToStream((FileStream)sfstream, (byte[])m2, 0, ((byte[])m2).Length, 976, 997);
                }
            }
			catch (Exception e) {
				// Any failure becomes the result text, so the output is still set and an item is
				// still pushed.
				result = ((Exception)e).Message;
			}
			finally {
				// Both file streams are closed whether or not an exception was thrown.
				if ((ofstream as FileStream) != null) { ((FileStream)ofstream).Close(); }
				if ((sfstream as FileStream) != null) { ((FileStream)sfstream).Close(); }
			}
		
			ctx.SetOutput("result", result);

			ctx.PushItem();
		}
	}
}
