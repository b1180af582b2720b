using System;
using System.IO;
using System.Text;

using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Inputs the Excel operations share, the choice between the workbook engine and OLE DB, and
    /// the connection string and empty workbook file the OLE DB path needs.
    /// </summary>
    internal sealed class ExcelHelper
    {
        public static string FileInputInfo = "<input name=file            desc='The name of the Excel workbook.' required='true'/>";
        public static string SheetInputInfo = "<input name=sheet           desc='The name of the Excel worksheet.' default='sheet1'/>";
        public static string ConnectionInputInfo = "<input name=version         desc='The version of the Excel workbook for the OLE DB driver (for example 12.0).' default=''/>" +
            "<input name=temporaryfolder desc='The folder the workbook is copied to while it is worked on.' default=''/>";
        public static string RowInputInfo = "<input name=limit           desc='The most rows to work on.' default='-1'/>";
        public static string OptionsInputInfo = "<input name=headernames     desc='Comma-delimited list of column or row headers that you want to use.'/>";
        public static string WorksheetNameInput = "<input name=headerlocation  desc='Location of the column headers, if any.' values='TOP,LEFT,BOTTOM,RIGHT,NONE,NONEVERTICAL' default='TOP'/>";
        public static string ModelInput = "<input name=name            desc='The custom name of the range.'/>";
        public static string UnsupportedOperationMessage = "The operation is supported only for Excel 2007 and later workbooks (.xlsx, .xlsm).";

        /// <summary>
        /// The workbook engine handles Excel 2007 and later workbooks; the older binary ones go
        /// through OLE DB.
        /// </summary>
        public static bool UseWorkbookCache(RSBContext context)
        {
            string file = context.GetInput("file");
            return file == null || !".xls".Equals(Path.GetExtension(file), StringComparison.OrdinalIgnoreCase);
        }

        public static string QuoteColumnName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public static string ConnectionString(string version, string file, string dataSource, string header, string importMode)
        {
            bool binary = ".xls".Equals(Path.GetExtension(file), StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(version))
                version = binary ? "8.0" : "12.0 Xml";
            StringBuilder properties = new StringBuilder("Excel " + version);
            if (!string.IsNullOrEmpty(header))
                properties.Append(";HDR=" + header);
            if (!string.IsNullOrEmpty(importMode))
                properties.Append(";IMEX=" + importMode);
            string provider = binary ? "Microsoft.Jet.OLEDB.4.0" : "Microsoft.ACE.OLEDB.12.0";
            return "Provider=" + provider + ";Data Source=" + dataSource + ";Extended Properties=\"" + properties + "\"";
        }

        /// <summary>
        /// Writes a workbook package without sheets, which the caller then adds to.
        /// </summary>
        public static void CreateWorkbookFile(RSBContext context, string file)
        {
            // An empty zip archive (its end record only) that the package then writes into.
            File.WriteAllBytes(file, new byte[] { 0x50, 0x4B, 5, 6, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            ZipPackage zip = new ZipPackage(file);
            WriteEntry(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/></Types>");
            WriteEntry(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            WriteEntry(zip, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets/></workbook>");
            WriteEntry(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"></Relationships>");
        }

        /// <summary>
        /// Creates the workbook file through the file service, for the OLE DB driver to add sheets to.
        /// </summary>
        public static void CreateWorkbookFile(RSBFileService fileService, string version, string file)
        {
            string tempFile = Path.GetTempFileName();
            try
            {
                CreateWorkbookFile(null, tempFile);
                byte[] data = File.ReadAllBytes(tempFile);
                using (Stream stream = fileService.OpenWrite(file, "w", true))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        private static void WriteEntry(ZipPackage zip, string name, string text)
        {
            zip.WriteEntry(name, Encoding.UTF8.GetBytes(text));
        }
    }
}
