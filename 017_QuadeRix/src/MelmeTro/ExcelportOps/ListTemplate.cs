using System.IO;
using QuadeRix;
using MelmeTro;

namespace MelmeTro.ExcelportOps {
/// <summary>
/// The Excel workbooks in the port's folder, which the Excel port's settings form offers as its
/// template (SendFile fills the one chosen); as PdfportOps.ListTemplate does for PDF forms.
/// </summary>
public class ListTemplate : RSBOperation {
   public string Info() {
      return
      "<rsb:info desc='List template file(s).'>"+
      "<input name=portid      desc='Port ID' required=true />"+
      "<output name='filename'   desc='The name of template file.' />" +
      "</rsb:info>";
   }

   public void Exec(RSBContext context) {
      ExcelPort port = (ExcelPort)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
      try {
         string[] fs = FileUtils.SplitString(Port2.GetPortDirectory(port.DataDirectory(), port.GetPortId()), "*.xls*");
         for (int i = 0; i < fs.Length; i++) {
            if (FileUtils.IsNullOrEmpty(fs[i]) == false) {
               context.SetOutput("filename", FileUtils.GetPathName(fs[i]));
               context.PushItem();
            }
         }
      } catch (IOException ex) {
         throw new RSBException("ListTemplate", FileUtils.ExceptionMessage(ex), ex);
      }
   }
}
}
