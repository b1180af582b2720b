/*
 * Lists the PDF template files of one port. Exec loads the settings by the portid input, applies
 * FileUtils.SplitString to the port directory under the data directory with the pattern *.pdf, and
 * pushes one filename output per non-empty entry. An IOException is rethrown as an RSBException
 * that keeps the original as its inner exception, and other exceptions pass through.
 */
using System.IO;
using QuadeRix;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace MelmeTro.PdfportOps {
//===================================================================================
public class ListTemplate : RSBOperation { // listing existing template files
   public string Info() {
      return
      "<rsb:info desc='List template file(s).'>"+
      "<input name=portid      desc='Port ID' required=true />"+ 
      "<output name='filename'   desc='The name of template file.' />" +
      "</rsb:info>";
   }

   public void Exec(RSBContext context) {
      PdfPortSettings pup =(PdfPortSettings) Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
      try {
         var fs = FileUtils.SplitString(Port2.GetPortDirectory(pup.DataDirectory(), pup.GetPortId()),"*.pdf");
         for (int i=0; i < fs.Length; i++) {
            if (FileUtils.IsNullOrEmpty(fs[i]) == false) {
               context.SetOutput("filename", FileUtils.GetPathName(fs[i]));
               context.PushItem();
            }
         }
      } catch (IOException ex){ 
         throw new RSBException("ListTemplate", FileUtils.ExceptionMessage(ex), ex); 
      }
   }	
}

//===================================================================================
}
