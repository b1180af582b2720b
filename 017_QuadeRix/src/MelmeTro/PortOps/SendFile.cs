/*
 * Sends one named file through the port's own send operation. It rejects file inputs that match
 * path-navigation text, then looks up the port by portid. It hands the call to the database
 * SendFile operation for an RssConnector port, or else to an operation named after the port type.
 */
using System;
using System.IO;
using System.Web;
using MelmeTro;
using MelmeTro.DatabaseOps;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// SendFile operation.
	/// </summary>
	public class SendFile : RSBOperation
	{
		/// <summary>
		/// Gets the info document.
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			string result = "<rsb:info title='SendFile' description='Sends a file for this port.'>" +
					"    <input  name='portid'           desc='The id of the port.' required='true'/>" +
					"    <input  name='file'             desc='The file name.'          required='true'/>" +
					"    <input  name='isauto'            desc='Is automation.' def='false' />" +
					"    <input  name='attachment#'      desc='The attachment file.'/>" +
					"    <output name='result'           desc='The result for the transaction.' />" +
					"    <output name='messageid'        desc='The message Id.'/>" +
					"  </rsb:info>";

			return result;
		}

		/// <summary>
		/// Executes the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		public void Exec(RSBContext context)
		{
			object file = context.GetInput("file");

			// The file input is tested against "..", "/" and, only when As2Connector.IsSupported()
			// returns true, "\\"; any match throws before the port is looked up.
			if (QuadeRix.TextHelper2.Matches<string, string>(file as string, "..", 707, 756) || QuadeRix.Extensions.MatchesValue<string, string>(file as string, "/", 164, 179) || ((QuadeRix.As2Connector.IsSupported()) && QuadeRix.Extensions.MatchesValue<string, string>(file as string, "\\", 291, 308)))
			{
				throw new RSBException("SendFile", QuadeRix.TransferPump.ReplaceText<string, string, string>("Invalid File [", file as string, "].", '̪', '̡'));
			}

			object info = QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(context), context.GetInput("portid"));

			// Ports of type RssConnector are sent by DatabaseOps.SendFile instead of a type-named
			// operation.
			if (info is QuadeRix.RssConnector)
			{
				context.Call(new MelmeTro.DatabaseOps.SendFile());
			}
			else
			{
				// The operation name is the lowercased port type plus "portSendFile"; for example,
				// type "As2" gives "as2portSendFile".
				context.Call(((QuadeRix.Port2)info).GetPortType().ToLower() + "portSendFile");
			}
		}

		/// <summary>
		/// Converts the value to a double.
		/// </summary>
		internal static double ConvertToDouble(long value, char check, short mask)
		{
			// A long converts exactly to double only up to 2^53 in magnitude; larger values are
			// rounded.
			return Convert.ToDouble(value);
		}
	}
}
