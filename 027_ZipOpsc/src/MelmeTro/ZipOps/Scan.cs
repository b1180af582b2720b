/*
 * Lists the entries of an archive as an RSB operation. Exec reads the "archive" and "type" inputs
 * and compares the converted type against GZIP, TAR, JAR and ZIP, in that order. The first match
 * picks a reader, which fills the filename, compressedsize, decompressedsize and lastmodified
 * outputs and pushes one item per entry. A type that matches none of the four pushes nothing. Info
 * returns the operation's description, and the empty Fire handlers make this class the event sink
 * each reader is built with.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MelmeTro;
using ZipOpsc;

namespace MelmeTro.ZipOps
{
	public class Scan : Core, RSBOperation, IZipEvents, ITarEvents, IArchiveNotifier, IArchiveEvents
	{
		/// <summary>
		/// An IOException raised anywhere in the body is rethrown wrapped in
		/// ArchiveMessageException, and any other exception passes through unchanged. In either
		/// case the archive's G call at the end is skipped.
		/// </summary>
		public void Exec(RSBContext ctx) {
	try
	{
		var input = ctx.GetInput("archive");
		var archive = (ArchiveSource)(ArchiveOpener.e(ctx, input));
		
		// Get the supplied archive type.
		var suppliedType = (string)ctx.GetInput("type");
		// Each branch below tests archiveType, not suppliedType, against a fixed archive name.
		var archiveType = (TripleTeaEncryptor.ToUpperText<string>(suppliedType,498,428));
		var isMatch = (EncodingGuard.CompareStrings<string, string>(archiveType,"GZIP",724,'\u02DD'));
		
		// If the supplied archive type is gzip, unzip
		if (isMatch)
		{
			// A gzip source yields a single item, so there is no loop here, and both size outputs
			// are set to empty strings.
			var gzip = new ArchiveWrapper((IArchiveEvents)this);
			gzip.LoadFrom((Stream)archive);
			gzip.Open();
			var fileName = (gzip.GetComment());
			ctx.SetOutput("filename#",fileName);
			ctx.SetOutput("compressedsize#","");
			ctx.SetOutput("decompressedsize#","");
			var modified = (gzip.GetLength());
			var lastModified = (Core.FormatDate(modified));
			ctx.SetOutput("lastmodified#",lastModified);
			// PushItem comes only after all four outputs for this entry have been set.
			ctx.PushItem(fileName,(string)null);
		}
		else
		{
			isMatch = (EncodingGuard.CompareStrings<string, string>(archiveType,"TAR",647,'\u028E'));
			
			// If the supplied archive type is tar, unpack
			if (isMatch)
			{
				// The Scan instance itself is passed as the event sink, so every callback this
				// reader raises lands in one of the empty handlers below.
				var tar = new PathHelper((ITarEvents)this);
				tar.SetInput((Stream)archive);
				tar.Open();
				// EntryCount is evaluated again on each pass, and an archive with zero entries
				// produces no items.
				for (var index = 0; index<tar.EntryCount(); index++)
				{
					var fileName = (tar.EntryName(index));
					ctx.SetOutput("filename#",fileName);
					// The size is passed with an empty string to ConcatPair, and the output
					// receives that call's result rather than the raw number.
					var compressedSize = (TripleTeaEncryptor.ConcatPair<object,object>("",tar.CompressedSize(index),727,649));
					ctx.SetOutput("compressedsize#",compressedSize);
					var decompressedSize = (TripleTeaEncryptor.ConcatPair<object,object>("",tar.DecompressedSize(index),556,626));
					ctx.SetOutput("decompressedsize#",decompressedSize);
					var modified = (tar.LastModifiedMillis(index));
					var lastModified = (Core.FormatDate(modified));
					ctx.SetOutput("lastmodified#",lastModified);
					ctx.PushItem(fileName,(string)null);
					
				}
				
			}
			
			// If the supplied archive type is jar, unjar
			else
			{
				isMatch = (EncodingGuard.CompareStrings<string, string>(archiveType,"JAR",668,'\u0295'));
				if (isMatch)
				{
					var jar = new ArchiveFacade((IArchiveNotifier)this);
					jar.LoadFrom((Stream)archive);
					jar.Flush();
					// Follows the same per-entry pattern as the TAR branch, using the
					// ArchiveFacade accessors after Flush.
					for (var index = 0; index<jar.GetCount(); index++)
					{
						var fileName = (jar.GetName(index));
						ctx.SetOutput("filename#",fileName);
						var compressedSize = (TripleTeaEncryptor.ConcatPair<object,object>("",jar.GetOffset(index),194,156));
						ctx.SetOutput("compressedsize#",compressedSize);
						var decompressedSize = (TripleTeaEncryptor.ConcatPair<object,object>("",jar.GetCrc(index),711,665));
						ctx.SetOutput("decompressedsize#",decompressedSize);
						var modified = (jar.GetSize(index));
						var lastModified = (Core.FormatDate(modified));
						ctx.SetOutput("lastmodified#",lastModified);
						ctx.PushItem(fileName,(string)null);
						
					}
					
				}
				
				// If the supplied archive type is zip, unzip
				else
				{
					// ZIP is the last type tested. If it also fails, no outputs are set and
					// control falls through to the archive's G call.
					isMatch = (EncodingGuard.CompareStrings<string, string>(archiveType,"ZIP",211,'\u00DA'));
					if (isMatch)
					{
						var zip = new ZipReader((IZipEvents)this);
						zip.SetInput((Stream)archive);
						zip.Open();
						for (var index = 0; index<zip.EntryCount(); index++)
						{
							var fileName = (zip.EntryName(index));
							ctx.SetOutput("filename#",fileName);
							var compressedSize = (TripleTeaEncryptor.ConcatPair<object,object>("",zip.CompressedSize(index),298,372));
							ctx.SetOutput("compressedsize#",compressedSize);
							var decompressedSize = (TripleTeaEncryptor.ConcatPair<object,object>("",zip.DecompressedSize(index),556,626));
							ctx.SetOutput("decompressedsize#",decompressedSize);
							var modified = (zip.LastModifiedMillis(index));
							var lastModified = (Core.FormatDate(modified));
							ctx.SetOutput("lastmodified#",lastModified);
							ctx.PushItem(fileName,(string)null);
							
						}
						
					}
				}
			}
		}
		
		// Close the archive
		archive.G();
		
	}
	catch (IOException ex)
	{
		var error = (ex);
		throw new ArchiveMessageException((Exception)error);
	}
}

		/// <summary>
		/// Appends the XML fragments in order, with the shared NS, TYPE and ARCHIVE fragments
		/// placed between the opening rsb:info tag and the output elements. The closing tag must be
		/// appended last.
		/// </summary>
		public string Info() {
	var builder = new InfoBuilder();
	builder.Append("<rsb:info desc='Scan an archive for information on the files it contains. (GZIP,JAR, TAR, ZIP)'>");
	builder.Append(NS);
	builder.Append(TYPE);
	builder.Append(ARCHIVE);
	builder.Append("<output name='filename' desc='The name, including path, of the file or directory.' />");
	builder.Append("<output name='compressedsize' desc='The size, in bytes, of the file when compressed.' />");
	builder.Append("<output name='decompressedsize' desc='The size, in bytes, of the file when decompressed.' />");
	builder.Append("<output name='result' desc='If the operation is successful, SUCCESS will be returned.' />");
	builder.Append("</rsb:info>");
	var info = (BuilderHelper.A<object>(builder,'\u021C',618));
	return info;
}
		/// <summary>
		/// Left empty, so the password array is returned with its elements unchanged.
		/// </summary>
		public void FirePassword(int index, string[] password) {
	
}

		/// <summary>
		/// A single method satisfies both IZipEvents and ITarEvents, which declare the same
		/// signature. The skip array is left unchanged.
		/// </summary>
		public void FireBeginFile(int Index, bool[] skip) {
	
}

		public void FireEndFile(int Index) {
	
}

		/// <summary>
		/// The ignore array is left unchanged, and no error is recorded.
		/// </summary>
		public void FireError(string Description, int errorCode, int Index, string Filename, bool[] ignore) {
	
}

		public void FireOverwrite(string[] Filename, bool[] Overwrite) {
	
}

		public void FireProgress(byte[] Data, string Filename, long TotalIn, int Percent) {
	
}

		
	}
}
