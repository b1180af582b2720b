/*
 * Deletes one XML template file for a port, choosing its folder from the port and the requested
 * direction. The folder comes from GetPortType when the "Send" check against Direction holds, and
 * from GetOutputTemplate otherwise. The template name gets ".xml" appended. The resolved path must
 * stay inside that folder before anything is deleted.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.DbOps;

namespace MelmeTro.DatabaseOps
{
	public class DeleteTemplate : RSBOperation
	{
		public void Exec(RSBContext ctxt)
		{
			var profile = (QuadeRix.RssConnector)QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(ctxt), ctxt.GetInput("PortId"));
			string folder = QuadeRix.TextHelper2.Matches<string, string>("Send", ctxt.GetInput("Direction"), 539, 556) ? (profile as QuadeRix.RssConnector).GetPortType() : profile.GetOutputTemplate();
			var file = QuadeRix.FileUtils.CombineRelativePath(folder, QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(ctxt.GetInput("TemplateName"), ".xml", 905, 942));
			// Rejects names that resolve outside the folder, such as "..\other", before anything
			// is deleted.
			if (!IsInsideFolder(folder, file as string))
			{
				throw new ArgumentException("Invalid template name: " + ctxt.GetInput("TemplateName"));
			}
			QuadeRix.FileUtils.DeleteDirectory(file as string);
		}
		
		private static bool IsInsideFolder(string folder, string file)
		{
			// The trailing separator stops a sibling such as "C:\tpl2\a.xml" from matching a base
			// of "C:\tpl". An empty folder means the current directory, and the comparison ignores
			// case.
			string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(file).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}
		
		public string Info()
		{
			return "<rsb:info desc='Delete template'><input name='PortId'        desc='Port ID' required='true'/><input name='Direction'     desc='The direction of the transportation.' values='Send,Receive' required='true'/><input name='TemplateName'  desc='Template name.' required='true'/></rsb:info>";
		}
		// y: stops a timer for good (disposes it), as MockSocket's flush timer is stopped.
		internal static void y<T0>(T0 timer, char keyA, int keyB) where T0 : IDisposable { timer.Dispose(); }
	}
}
