/*
 * Runs the automatic transfer pass for ports of type SQLServer. Exec hands the context to
 * ProcessPorts, which loads the port list from the data path. For each port it calls SendFile when
 * autosend is set and DownloadFile when autoreceive is set. Failures are logged through the log
 * service instead of being thrown, so one port's error does not stop the others. Three static
 * helpers wrap certificate export, PFX store export and DataRow lookup.
 */
using System;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
using MelmeTro.RnifportOps;
using QuadeRix;

namespace MelmeTro.DatabaseOps
{
/// <summary>
/// Operation that automatically sends and receives files for the configured ports.
/// </summary>
public class AutomationService : RSBOperation
{
	public virtual string Info()
	{
return "<rsb:info desc='Automatically transfer files.'></rsb:info>" ;
	}

	public virtual void Exec(RSBContext ctx)
	{
ProcessPorts(ctx, "SQLServer");
	}

	private void ProcessPorts(RSBContext c, string portType)
	{
		string dataPath = DbHelper.ReadDataPath(c);
		TypedList<Port2> ports = Port2.ListPorts(dataPath, portType);
		// Send and receive each have their own try block, so a failed send still lets the same
		// port's receive run.
		foreach (Port2 port in ports)
		{
			// autosend is parsed with false as the fallback, so a port sends only when the flag is
			// set.
			if (FileUtils.ParseBool(port.GetValue("autosend"), false))
			{
				try
				{
					RSBItem item = c.CreateItem();
					item.SetAttr("portId", port.GetPortId());
					item.SetAttr("isauto", "TRUE");
					item.SetAttr("file", "*");
					c.Call(new SendFile(), item);
				}
				catch (Exception ex)
				{
					string message = FileUtils.ExceptionMessage(ex);
					// For an RSBException, the bracketed error text from ComposeErrorText is put
					// in front of the message before it is logged.
					if (ex is RSBException)
					{
						message = ReceiveFile.ConcatStrings<string, string, string, string>("[", ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)ex, 556, 546), "] ", message, '\u02d9', 765);
					}
					((RSBLogService)c.GetService("log.service")).LogError(ReceiveFile.ConcatStrings<string, string, string, string>("Unable to send files to [", port.GetPortId(), "]: ", message, '\u0303', 807));
				}
			}
			if (FileUtils.ParseBool(port.GetValue("autoreceive"), false))
			{
				try
				{
					RSBItem item = c.CreateItem();
					item.SetAttr("portId", port.GetPortId());
					item.SetAttr("isauto", "TRUE");
					c.Call(new DownloadFile(), item);
				}
				catch (Exception ex)
				{
					string message = FileUtils.ExceptionMessage(ex);
					if (ex is RSBException)
					{
						message = ReceiveFile.ConcatStrings<string, string, string, string>("[", ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)ex, 282, 276), "] ", message, '\u020c', 552);
					}
					((RSBLogService)c.GetService("log.service")).LogError(ReceiveFile.ConcatStrings<string, string, string, string>("Unable to get data from [", port.GetPortId(), "]: ", message, '\u011b', 319));
				}
			}
		}
	}

	internal static byte[] ExportCertificate<T0>(T0 certificate, X509ContentType contentType, char tag1, char tag2) where T0 : X509Certificate
	{
		return certificate.Export(contentType);
	}

	internal static bool ExportPfxToStore<T0>(IntPtr store, CRYPT_BLOB blob, T0 password, uint flags, char tag1, short tag2) where T0 : class
	{
		// password must be a string at run time, since any other T0 makes this cast throw
		// InvalidCastException.
		return WinSSL.PFXExportCertStore(store, blob, (string)(object)password, flags);
	}

	internal static object GetRowValue<T0, T1>(T1 row, T0 column, int tag1, short tag2) where T0 : class where T1 : DataRow
	{
		// column is cast to string and used as the column name, so T0 must be a string at run
		// time.
		return row[(string)(object)column];
	}
}
}
