using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelportOps
{
	/// <summary>
	/// The template files an Excel port can apply: the Excel and XML files in the port's folder,
	/// where SendFile looks its TemplateFile up; one item a file, by its name.
	/// </summary>
	public class ListTemplate : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='List template file(s).'><input name='portid' desc='Port ID' required='true'/><output name='filename' desc='Template file name.'/></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			ExcelPort port = (ExcelPort)Port2.GetPort(DbHelper.ReadDataPath(ctx), ctx.GetInput("portid"));
			string folder = Port2.GetPortDirectory(port.DataDirectory(), port.GetPortId());
			foreach (string file in Directory.GetFiles(folder))
			{
				string extension = Path.GetExtension(file).ToLowerInvariant();
				if (extension == ".xls" || extension == ".xlsx" || extension == ".xlsm" || extension == ".xml")
				{
					ctx.SetOutput("filename", Path.GetFileName(file));
					ctx.PushItem();
				}
			}
		}
	}
}
