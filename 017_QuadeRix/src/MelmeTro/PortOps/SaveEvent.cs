using System;
using System.IO;
using System.Xml;
using MelmeTro;
using nsoftware;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// SaveEvent operation.
	/// </summary>
	public class SaveEvent : RSBOperation
	{
		/// <summary>
		/// Gets the info document.
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			string results = "<rsb:info desc='Saves the event.'>" +
				"  <input name='portid' desc='The port name.' required='true'/>" +
				"  <input name='name' desc='The event name.' required='true'/>" +
				"  <input name='data' desc='The event data.' required='true'/>" +
				"</rsb:info>";

			return results;
		}

		/// <summary>
		/// Execs the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		public void Exec(RSBContext context)
		{
			string name = context.GetInput("name");
			string portId = context.GetInput("portid");

			if (!IsPathSegment(portId) || !IsPathSegment(name))
			{
				throw new RSBException("SaveEvent", "Invalid event [" + name + "].");
			}

			string path = QuadeRix.Port2.GetEventScriptPath(QuadeRix.DbHelper.ReadDataPath(context), portId, name);

			try
			{
				QuadeRix.FileUtils.CreateDirectory(context, QuadeRix.FileUtils.NormalizePath(path));
			}
			catch (System.IO.IOException e)
			{
				throw new QuadeRix.BusException(e);
			}
			
			QuadeRix.FileUtils.WriteText(context, QuadeRix.FileUtils.XmlUnescape(context.GetInput("data")), path, false);
		}

		private static bool IsPathSegment(string value)
		{
			return value == null || (value != "." && value != ".." && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
		}

		/// <summary>
		/// Gets the extension value of the certificate with the given handle.
		/// </summary>
		internal static byte[] GetCertExtension(IntPtr handle, short check, int mask)
		{
			return nsoftware.Sys.Internal.Public.CertLib.GetExtensionValue(handle) as byte[];
		}

		/// <summary>
		/// Gets the node type of the current node of the reader.
		/// </summary>
		internal static XmlNodeType GetNodeType<T0>(T0 reader, short check, int mask) where T0 : XmlReader
		{
			return reader.NodeType;
		}
	}
}
