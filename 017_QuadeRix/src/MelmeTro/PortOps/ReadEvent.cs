/*
 * Returns the saved event script for a port. It reads the portid and name inputs and rejects any
 * value that is not a single file-name segment. It then resolves the script path under the data
 * folder and, if that file exists, outputs its text as data and pushes one item.
 */
using System.IO;
using MelmeTro;
using nsoftware;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// ReadEvent operation.
	/// </summary>
	public class ReadEvent : RSBOperation
	{
		/// <summary>
		/// Gets the info document.
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			return "<rsb:info desc='Reads the event'>" +
				"  <input name='portid' desc='The port id.' required='true'/>" +
				"  <input name='name' desc='The event name.' required='true'/>" +
				"  <output name='data' desc='The event data.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// Reads the event data.
		/// </summary>
		/// <param name="context">The current context.</param>
		public void Exec(RSBContext context)
		{
			string portId = context.GetInput("portid");
			string name = context.GetInput("name");

			if (!IsPathSegment(portId) || !IsPathSegment(name))
			{
				throw new RSBException("ReadEvent", "Invalid event [" + name + "].");
			}

			string path = QuadeRix.Port2.GetEventScriptPath(QuadeRix.DbHelper.ReadDataPath(context), portId, name);

			// A missing script is not an error: no item is pushed, so the caller gets an empty
			// result.
			if (QuadeRix.FileUtils.FileExists(path))
			{
				context.SetOutput("data", QuadeRix.FileUtils.ReadAllText(path));

				context.PushItem();
			}
		}

		private static bool IsPathSegment(string value)
		{
			// Rejects "." and "..", which would move up or stay in a directory, and any character
			// from Path.GetInvalidFileNameChars, such as '/'; a null value passes this check.
			return value == null || (value != "." && value != ".." && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
		}
	}
}
