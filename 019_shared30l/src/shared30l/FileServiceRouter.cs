/*
 * Routes each file operation to a backend chosen from the path's URI scheme. Relative paths, file
 * URIs and unparseable strings go to LocalFileService, http and https go to HttpFileService, mscs
 * and mscss go to AzureFileService, and s3 and s3s go to BufferedFileService. Each operation calls
 * GetService anew, so a fresh backend is built per call and no state is shared beyond the session
 * handed to local services. Some members cast the chosen backend to IFileManager before
 * forwarding.
 */
using System;
using System.IO;

using MelmeTro.FileOps;
using MelmeTro;

namespace shared30l
{
	sealed class FileServiceRouter : IFileManager, RSBFileService
	{
		/// <summary>
		/// These mode characters are read by LocalFileService.OpenStream, and a mode string may
		/// combine them, e.g. "rw".
		/// </summary>
		public    const   char   ReadFlag = 'r';
		public    const   char   WriteFlag = 'w';
		public    const   char   AppendFlag = '+';
		public    const   char   CreateFlag = 'f';

		/// <summary>
		/// Passed only to LocalFileService instances; the other backends are built without it.
		/// </summary>
		QuerySession session;

		public FileServiceRouter( QuerySession  session ) {
		this.session = session;
	}

		public System.IO.Stream Open( string  path,  string  mode,  bool  truncate ) {
		RSBFileService  service = GetService( path );

System.IO.Stream  stream = service.Open( path, mode, truncate );

return stream;	}

		public System.IO.Stream OpenWrite( string  path,  string  mode,  bool  truncate ) {
		RSBFileService  service = GetService( path );

System.IO.Stream  stream = service.OpenWrite( path, mode, truncate );

return stream;	}

		public void Move( string  source,  string  target ) {
		RSBFileService  service = GetService( source );

service.Move( source, target );	}

		public void Define( string  source,  string  target,  string  options ) {
		// The cast throws InvalidCastException if the chosen backend does not implement
		// IFileManager, and the same holds for each IFileManager cast below.
		IFileManager  manager = (IFileManager) GetService( source );

manager.Define( source, target, options );	}

		public void Delete( string  path ) {
		RSBFileService  service = GetService( path );

service.Delete( path );	}

		public void Assign( string  source,  string  target,  string  options ) {
		// The backend that runs the operation is the one picked for source.
		IFileManager  manager = (IFileManager) GetService( source );
IFileManager  targetManager = (IFileManager) GetService( target );

manager.Assign( source, target, options );	}

		public void RemoveFile( string  path,  string  options ) {
		IFileManager  manager = (IFileManager) GetService( path );

manager.RemoveFile( path, options );	}

		public void CreateDir( string  path ) {
		RSBFileService  service = GetService( path );

service.CreateDir( path );	}

		public void RenameFile( string  path,  string  options ) {
		IFileManager  manager = (IFileManager) GetService( path );

manager.RenameFile( path, options );	}

		public string GetFileName( string  path ) {
		RSBFileService  service = GetService( path );

string  name = service.GetFileName( path );

return name;	}

		public long GetLastModified( string  path ) {
		RSBFileService  service = GetService( path );

long  modified = service.GetLastModified( path );

return modified;	}

		RSBFileService GetService( string  path ) {
		System.Uri uri = null;
RSBFileService  service;

// A string that does not parse as a URI skips all scheme checks and reaches the local service in
// the final else branch.
if( OperationRegistry.TryParseUri( path, System.UriKind.RelativeOrAbsolute, ref uri, 665, 668 ) )
{

 // Relative URIs are checked first, so a relative path never reaches the scheme comparisons.
 if( !MelmeTro.RSBTemplatePanel.ArgArrayTypeConverter.IsAbsolute( uri, 756, 761 ) || SavedFeedSource.IsFileUri( uri, 190, 252 ) )
	{
	 service = new LocalFileService( session );
	 }
 else if( MelmeTro.FeedOps.Union.TextComparer.M( NotNullElement.GetScheme( uri, 99, 126 ), System.Uri.UriSchemeHttp, 502, 491 ) || MelmeTro.FeedOps.Union.TextComparer.M( NotNullElement.GetScheme( uri, 330, 343 ), System.Uri.UriSchemeHttps, 1000, 1013 ) )
	{
	 service = new HttpFileService();
	 }
 else if( MelmeTro.FeedOps.Union.TextComparer.M( NotNullElement.GetScheme( uri, 550, 571 ), "mscs", 294, 315 ) || MelmeTro.FeedOps.Union.TextComparer.M( NotNullElement.GetScheme( uri, 347, 326 ), "mscss", 454, 475 ) )
	{
	 service = new AzureFileService();
	 }
 else if( "s3".Equals( uri.Scheme ) || "s3s".Equals( uri.Scheme ) )
	 {
	 service = new BufferedFileService();
	 }
 else
 {
	 throw new System.NotSupportedException( "URI scheme not supported by File Service" );
 }
 }
else
{
 // If not a valid URI, use the default implementation.
 service = new LocalFileService( session );
}

return service;
	}

		public FeedItemRecord[] Find( string  path,  string  filter,  string  options ) {
		IFileManager  manager = (IFileManager) GetService( path );
 FeedItemRecord[]  records = manager.Find( path, filter, options );

return records;	}

		public bool Contains( string  path,  string  options ) {
		IFileManager  manager = (IFileManager) GetService( path );
 bool  exists = manager.Contains( path, options );

return exists;	}

		public string Resolve( string  path,  string  options ) {
		IFileManager  manager = (IFileManager) GetService( path );

string  kind = manager.Resolve( path, options );

return kind;	}

		public string Describe( string  path ) {
		IFileManager  manager = (IFileManager) GetService( path );

string  description = manager.Describe( path );

return description;	}
	}
}
