/*
 * Saves a template file for a port after checking it against the template schema rules. Exec reads
 * the port settings, picks the target folder by direction, builds "<TemplateName>.xml" under it
 * and writes the content. Schema validation problems are reported as a warning item, and the file
 * is still written. The small static helpers below wrap certificate loading and number formatting.
 */
using System;
using System.IO;

using MelmeTro;
using QuadeRix;

using nsoftware.Sys.Internal.Public;

namespace MelmeTro.DatabaseOps
{
	public class SetTemplate : RSBOperation
	{
		/// <summary>
		/// Describes the inputs. PortId, Direction and TemplateName are required, and Content is
		/// optional.
		/// </summary>
		public string Info()
		{
			return "<rsb:info desc='Save template'>" +
                "<input name='PortId'        desc='Port ID' required='true'/>" +
                "<input name='Direction'     desc='The direction of the transportation.' values='Send,Receive' required='true'/>" +
                "<input name='TemplateName'  desc='Template name.' required='true'/>" +
                "<input name='Content'       desc='The content of the template file.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// A blank TemplateName stops the call before any port lookup or file access.
		/// </summary>
		public void Exec(RSBContext context)
		{
            if (FileUtils.IsNullOrEmpty(context.GetInput("TemplateName")))
            {
                throw new BusException("The template name can not be empty.");
            }
            string tplt = context.GetInput("TemplateName");

            // The cast assumes the port stored under PortId is an RssConnector.
            RssConnector settings = (RssConnector)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("PortId"));
            // Only the exact value "Send" selects the send folder, so "Receive" or any other value
            // selects the second folder.
            bool isSend = "Send".Equals(context.GetInput("Direction"));
            string sPath = isSend ? settings.GetPortType() : settings.GetOutputTemplate();

            string fp = tplt + ".xml";
            if (!FileUtils.IsBlank(fp))
            {
                fp = FileUtils.CombineRelativePath(sPath, fp);
            }
            // The template is saved only when the normalized path equals the chosen folder (both
            // made full). Otherwise the request is rejected with the resolved path in the message.
            if (string.Equals(FileUtils.NormalizePathIfSet(sPath), FileUtils.NormalizePath(fp)))
            {
                //validate the new template
                FileUtils.EnsureDirectory(sPath);
                // Missing content becomes an empty string, so LoadFromString always gets a
                // non-null value.
                string content = FileUtils.DefaultIfEmpty(context.GetInput("Content"), "");
                TemplateSchema tplts = TemplateSchema.LoadFromString(content);
                // Only RSBException from CanHandle is caught. Other exceptions, and any failure in
                // LoadFromString above, end the call before the file is written.
                try
                {
                    tplts.CanHandle(null);
                }
                catch (RSBException ex)
                {
                    context.SetOutput("result", "warning");
                    context.SetOutput("message", FileUtils.ExceptionMessage(ex));
                    // The warning becomes one output item, and execution then continues on to save
                    // the file anyway.
                    context.PushItem();
                }

                //save the new template file
                FileUtils.WriteText(context, content, fp, false);
            }
            else
            {
                // The message shows the resolved path, so the caller can see where the name led.
                throw new RSBException("SetTemplate", "The template name is invalid, can not save the template under: " + FileUtils.NormalizePath(fp));
            }
		}

        /// <summary>
        /// Passes the raw PFX bytes and the password straight to CertLib and returns its handle.
        /// </summary>
        internal static IntPtr OpenPfxStore(byte[] data, string password)
        {
            //to load a .pfx file
            return CertLib.OpenPFXStore(data, password);
        }

        /// <summary>
        /// value is passed by ref but only read, and the standard ushort format string rules apply.
        /// </summary>
        internal static string FormatValue(ref ushort value, string format)
        {
            return value.ToString(format);
        }

        /// <summary>
        /// key1 and key2 are not used. A password that is not a string makes the cast throw
        /// InvalidCastException.
        /// </summary>
        internal static IntPtr OpenPfxStore<T0>(byte[] data, T0 password, int key1, int key2) where T0 : class
        {
            return OpenPfxStore(data, (string)(object)password);
        }

        /// <summary>
        /// Same pattern as the generic OpenPfxStore: the extra ints are ignored and format must
        /// really be a string.
        /// </summary>
        internal static string FormatValue<T0>(ref ushort value, T0 format, int key1, int key2) where T0 : class
        {
            return value.ToString((string)(object)format);
        }

        /// <summary>
        /// Holds fields only, with no behaviour. Its default constructor leaves every field at its
        /// default value.
        /// </summary>
        internal sealed class TemplateRecord
        {
            internal string Name;
            internal string Path;
            internal string Value;
            internal bool Enabled;
            internal INodeWriter Writer;

            internal TemplateRecord()
            {
            }
        }
	}
}
