/*
 * Runs a template or script file in a child session and captures its output in memory. It can
 * compare that output byte for byte with an expected-output file and can save the output to a
 * file. It reports "OK" or a message as its result.
 */
using System;
using System.IO;
using System.Web;
using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.BeldeVio;
using shared30l;

namespace MelmeTro.BeldeVio 
{
   public class Test : RSBOperation
   {
      /// <summary>
      /// Returns the descriptor markup that declares the file, output and saveto inputs and the
      /// result output.
      /// </summary>
      public string Info()
      {
         string info = @"
				<rsb:info desc='Tests a template or a script.'>
                     "+ScriptHelpers.RsbNamespaceDeclaration+@"
                   <input name=file desc='The template or script file.' required=true/>
                   <input name=output desc='Optional file containing expected output.'/>
                   <input name=saveto desc='Optional file to save the output to.'/>
                   <output name=result desc='Test result: OK or an error message.' />
				</rsb:info>";
         return info;
      }

      /// <summary>
      /// ctx must be an RssScriptContext or the cast throws. Errors are reported through the result
      /// output rather than thrown.
      /// </summary>
      public void Exec(RSBContext ctx) 
      {
            QuerySession r = ((RssScriptContext)ctx).GetContext();
            string t = r.settings.O;

            string file = ItemAttributes.ResolveFullPath(ctx.GetInput("file"),267,367);
            string output = (string) ctx.GetInput("output");
            string saveto = (string) ctx.GetInput("saveto");

            string res = "OK";
            MemoryStream ms = new MemoryStream();
            
            FileStream outstream1=null,outstream2=null;
            try {
                // The child session writes into ms, so the output can be compared and saved
                // afterwards.
                QuerySession s = r.CreateChild(new FeedOutputHandler(null),null,(ByteStream)ms);
                s.Execute(file,null,null,null,null);

                if (output != null) {
                    outstream1 = new FileStream(output,FileMode.Open);

                    byte[] res1 = ms.ToArray();
                    bool ok1 = true;
                    // Reads one expected byte for each produced byte. ReadByte returns -1 at end
                    // of file, so a shorter expected file fails the comparison.
                    for (int i=0;i<res1.Length;i++) {
                        int b = outstream1.ReadByte();
                        if (b != res1[i]) {
                            ok1 = false;
                            break;
                        }
                    }

                    if (ok1)
                    {
                        // After every produced byte has matched, any remaining byte means the
                        // expected file is longer.
                        int b = outstream1.ReadByte();
                        if (b != -1) ok1 = false;
                    }

                    if (!ok1) {
                        res = "The output and the expected output do not match.";
                    }
                }

                if (saveto!=null)
                {
                    byte[] res2 = ms.ToArray();
                    var fil = new FileInfo(saveto);
                    // An existing file at saveto is deleted first, then recreated with the
                    // captured output.
                    if (fil.Exists) fil.Delete();
                    outstream2 = new FileStream(saveto,FileMode.Create);
                    outstream2.Write(res2,0,res2.Length);
                }

            } catch (Exception e){
                // The exception message becomes the result, replacing "OK".
                res = e.Message;
            }
            finally 
            {
               if (outstream1 != null) outstream1.Close();
               if (outstream2 != null) outstream2.Close();
            }

            ctx.SetOutput("result",res);
            ctx.PushItem();
      }

   }
}
