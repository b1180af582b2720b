/*
 * Moves a file or directory through the file service and reports the move as one pushed item.
 * MoveFile depends on _rfs and _ctx being set first, and it reads _force to decide whether to pass
 * the "f" option. After MoveWithTarget returns, it writes the source and destination outputs and
 * pushes an item stamped with FileUtils.GetLookupValue().
 */
using MelmeTro;
using nsoftware.Sys.Internal.Public;
using System.IO;
using EltaFen;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// Moves a file or directory to the path specified.
	/// </summary>
	public class Move : RSBOperation
	{
		internal string _sdir = null;
		internal bool _isFile = false;
		internal bool _force = false;
		internal RSBContext _ctx = null;
		internal IFileService _rfs = null;

		public string Info() 
		{
			string info = 
				"<mirorel:info desc='Moves a file or directory to the path specified.'>" +
				"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
				"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>" +
				"<input name=source desc='The source path to be moved.' required=true/>" +
				"<input name=destination desc='The destination to be moved to.' required=true/>" +
				"<output name=source desc='The full path of the source file.'/>" +
				"<output name=destination desc='The full path of the destination file.'/>" +
				"</mirorel:info>"; 

			return(info);
		}

		private void MoveFile(string source, string destination)		
		{
			// The options string is "f" when _force is true and empty otherwise; if the move
			// throws, no outputs are set and no item is pushed.
			_rfs.MoveWithTarget(source, destination, ((this._force)?"f":""));
			_ctx.SetOutput("source", source);
			_ctx.SetOutput("destination", destination);
			_ctx.PushItem(source, "File \"" + source + "\" was moved to \"" + destination + "\" on " + FileUtils.GetLookupValue() + ".");
		}
	}
}
