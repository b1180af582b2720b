/*
 * Runs a named template or script in a child context whose output is captured in memory. It then
 * optionally compares those bytes with an expected-output file, optionally writes them to a file,
 * and reports "OK" or an error message as the single "result" output.
 */
using MelmeTro.FeedOps;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;
using System;
using System.IO;

namespace MelmeTro.BeldeVio {
	public class Test : RSBOperation {

		//reveals the usage and description of the operation and its inputs/outputs
		public String Info() {
			String info = @"
				<rsb:info desc='Tests a template or a script.'>
                     " + EltaFen.ServiceCatalog.RsbNamespaceDeclaration + @"
                   <input name=file desc='The template or script file.' required=true/>
                   <input name=output desc='Optional file containing expected output.'/>
                   <input name=saveto desc='Optional file to save the output to.'/>
                   <output name=result desc='Test result: OK or an error message.' />
				</rsb:info>";
			return info;
		}

		public void Exec(RSBContext ctx) {
            EltaFen.BusContext amv = ((EltaFen.OperationContext) ctx).GetSession();
            String conname = amv.Options.C;
			String file = ctx.GetInput("file").Trim();
			String output = ctx.GetInput("output");
			String saveto = ctx.GetInput("saveto");

			String str = "OK";

            MemoryStream baos = new MemoryStream();
			FileStream fis = null;
			FileStream fos = null;
			try {
                // The child context writes into baos, so everything the script produces lands in
                // memory; both the comparison and the save below read the same captured bytes.
                EltaFen.BusContext vk = amv.CreateChild(new EltaFen.ListDirHandler(null), null, (EltaFen.StreamAdapter2)(Stream)baos);
				vk.InvokeNamed(file, null, null, null, null);
				
				if (output != null) {
					fis = new FileStream(output, FileMode.Open);
					
					byte[] barray = baos.ToArray();
					
					bool match = true;
					// Compares byte by byte and stops at the first difference. For example,
					// captured "abc" against a file holding "abd" fails at index 2.
					for (int i = 0; i < barray.Length; i++) {
						if (fis.ReadByte() != barray[i]) {
							match = false;
							break;
						}
					}
					
					// All captured bytes matched, so the expected file must also be at its end. A
					// file holding "abcd" against captured "abc" fails here on the extra byte.
					if (match) {
						if (fis.ReadByte() != -1)
							match = false;
					}
					
					if (!match)
						str = "The output and the expected output do not match.";
				}
				
				if (saveto != null) {
					byte[] saved = baos.ToArray();
					FileInfo toFile = new FileInfo(saveto);
					if (toFile.Exists)
						toFile.Delete();
					fos = new FileStream(saveto, FileMode.Create);
					fos.Write(saved, 0, saved.Length);
				}
				
			} catch (Exception e) {
				// Any failure, such as a missing file or a script error, becomes the reported
				// result instead of propagating, so a result is set on every path.
				str = e.Message;
			} finally {
				if (fis != null)
					fis.Close();
				if (fos != null)
					fos.Close();
			}

			ctx.SetOutput("result", str);
			ctx.PushItem();
		}
	}

}
