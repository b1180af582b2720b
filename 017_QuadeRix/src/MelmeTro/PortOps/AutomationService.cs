/*
 * Sends one automation request on to each port type's own automation operation, one after another,
 * through context.Call on the same context. Info describes the operation and Exec does the work.
 */
using QuadeRix;
namespace MelmeTro.PortOps
{
    public class AutomationService : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
		}

		/// <summary>
		/// The calls run in the order listed, from AS2 through AS4, and reuse one context. Nothing
		/// here catches exceptions, so one that escapes a context.Call ends Exec and the operations
		/// after it do not run. A new port type runs only once it has its own pair of lines here.
		/// </summary>
		public void Exec(RSBContext context)
		{
            RSBOperation op = null;

            op = new MelmeTro.As2portOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.OftpportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.SftpportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.FtpportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.ScpportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.S3portOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.EdiOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.ScriptportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.ExcelportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.IdocportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.OpenpgpportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.PdfportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.RnifportOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.SellanexOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.DatabaseOps.AutomationService();
            context.Call(op);

            op = new MelmeTro.As4portOps.AutomationService();
            context.Call(op);
        }
    }
}
