using System;
using System.IO;
using System.Xml;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelportOps
{
	/// <summary>
	/// Translates each data file of the port's send folder into a workbook made from the port's
	/// template, saved to the receive folder. The data file is the items document the template
	/// ports read: each /Items/Item names a cell ("Sheet#B2", a named range, or a cell of the first
	/// sheet) in its name attribute and holds the value as its text.
	/// </summary>
	public class SendFile : MelmeTro.PortOps.SendFileOpBase
	{
		protected override void Setup(RSBContext context)
		{
			base.Setup(context);
			this.profileInfo = ConnectionProfile.GetProfile(this.profileName, "Excel");
		}

		protected override int RunOperation(MimeMessage3 message, string[] attachments)
		{
			ExcelPort port = (ExcelPort)portInfo;
			string template = port.GetTemplateFile();
			string templatePath = FileUtils.CombineRelativePath(Port2.GetPortDirectory(port.DataDirectory(), port.GetPortId()), template);
			if (FileUtils.IsNullOrEmpty(template) || !FileUtils.FileExists(templatePath))
			{
				throw new RSBException("SendFile", "Can't find template file");
			}
			MimeMessage3 output = null;
			try
			{
				output = As2Connector.CloneWithoutFileHeaders(message);
				output.SetFileName(FileUtils.GetFileNameWithoutExtension(context, message.GetFileName()) + Path.GetExtension(templatePath));
				WriteLog("Data File: " + message.GetSourcePath());
				WriteLog("Template: " + templatePath);
				WriteLog("Output File: " + output.GetFileName());
				XmlDocument data = new XmlDocument();
				Stream body = message.GetBodyStream();
				try
				{
					data.Load(body);
				}
				finally
				{
					body.Close();
				}
				ExcelSession workbook = new ExcelSession(null);
				workbook.SetLoadAllSheets(true);
				workbook.SetSheetName(templatePath);
				ExcelOperationBase sheets = new ExcelOperationBase();
				foreach (XmlElement item in data.SelectNodes("/Items/Item[@name]"))
				{
					string name = item.GetAttribute("name");
					// A plain cell reference stays on the sheet selected last (the first one at the start).
					string cell = name.IndexOf('#') >= 0 || !FileUtils.IsNullOrEmpty(workbook.GetNamedRange(name)) ? sheets.ParseSheetName(name, workbook) : name;
					WriteLog("Set cell: " + name + ", value: " + item.InnerText + ".");
					workbook.SetPassword(cell);
					workbook.SetHeaderRow(0);
					workbook.SetDateFormat(item.InnerText);
				}
				workbook.Recalculate();
				// SetQuery saves the workbook to the file, replacing it.
				workbook.SetUseSharedStrings(true);
				workbook.SetQuery(output.GetStoragePath());
				output.AddProcessResult(port.GetPortId(), 0);
				output.SaveWithRawOption(port.GetReceiveFolder(), port.IsMessageFormat());
				WriteLog("Workbook written.");
				WriteLog(As2Connector.RunAfterReceive(context, port, output, ""));
				return 2;
			}
			catch (Exception ex)
			{
				WriteLog("ERROR: " + FileUtils.ExceptionMessage(ex));
				if (output != null)
				{
					WriteLog(As2Connector.RunAfterReceive(context, port, output, FileUtils.ExceptionMessage(ex)));
					output.Reset();
				}
				throw new RSBException("SendFile", FileUtils.ExceptionMessage(ex), ex);
			}
		}
	}
}
