/*
 * An operation that writes the current items to a file, refusing to replace an existing file
 * unless overwrite allows it. Exec checks the file name, builds a formatter from the context, and
 * writes through a StreamWriter over an ArchiveWriter. Any failure while opening or writing
 * becomes a single RSBException, and the writer and stream are closed afterwards.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.FileOps;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// WriteItem is used to write items to files.
	/// </summary>
	public class WriteItem : RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Reads an rsb item from a file.'>" +  
			ServiceCatalog.RsbNamespaceDeclaration +
			"<input name=file desc='The path of the file to write the item to.' required='true'/>" +
			"<input name=overwrite desc='Determines whether to overwrite the file if exists.' def='true' />" +
			"<input name=format desc='The format of the file to output.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/>" +
			"<input name=prefix desc='The prefix used to filter the attributes.' def='*'/>" +
			"<input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/>" +			
			"<output name=file desc='The path of the file.'/>" +
			"</rsb:info>";
			return info;
		}

		public void Exec(RSBContext ctx)
		{	
			string _sfile = ctx.GetInput("file");

			if( ValueConverter.b(_sfile) )
				throw new RSBException("rsb:read", "The file name cannot be null.");

			// The overwrite flag is parsed here; it is checked only when the o() call on the
			// target entry returns true.
			bool _overwrite = ListFormatters.TryGetBool<string>( ctx.GetInput("overwrite"), 496, 'ư' );
			
			var _check = new EntryInfo(_sfile);

			if( _check.o() && _overwrite == false )
				throw new RSBException("rsb:write", "File exists and overwrite is set to false.");
			
			// The formatter is built before the file is opened, so a failure here leaves the file
			// untouched.
			var trlist = ItemFormat.Create(ctx);
			
			ArchiveWriter fstream = null;
			StreamWriter sw = null;
			try
			{
				fstream = new ArchiveWriter(_sfile, false);
				sw = new StreamWriter((Stream)fstream, WildcardMatcher.GetEncoding(490, 405));
				
			// The whole item set is written in one call, then the writer is flushed before
			// closing.
			trlist.Write(sw);
	
				CachedFeedSource.FlushWriter<TextWriter>(sw, 'ξ', 997);
			}
			catch(System.Exception)
			{				
				// Every error from opening, writing or flushing is reported with this one message.
				throw new RSBException( "rsb:read", "Unable to open the file.");
			}
			finally
			{					
			// The writer is closed before the stream under it; errors during closing are swallowed
			// so they cannot hide the outcome of the try block.
			try
				{
				    if( sw != null )
					ZipWriterStream.CloseWriter<TextWriter>(sw, 801, 840);

				    if( fstream != null )
					fstream.Close();
				}
				catch
				{
				}
			}					
		}

		internal sealed class WriteState
		{
			internal int ByteLimit;
			internal bool IsReady;
			internal int Offset;
			internal bool[] Flags;
			internal char[] Buffer;
			internal int[] Codes;
			internal int[] Widths;
			internal long Position;
		}

		internal sealed class StreamHolder
		{
			internal StreamAdapter2 Stream;
			internal bool IsOpen;
		}
	}
}
