/*
 * Carries out file operations on the local file system for FileServiceRouter. Most members first
 * map the incoming path through ResolvePath, which reduces a URI via UriInfo and then resolves it
 * against the QuerySession with WebUtils.ResolveFilePath. Most members then wrap IndexFinder calls
 * and turn a false result into an RSBException. Open and OpenWrite share OpenStream, which
 * translates the router's mode characters into FileMode, FileAccess and FileShare.
 */
using System;
using System.IO;

using MelmeTro;
using MelmeTro.FileOps;

namespace shared30l
{
	sealed partial class LocalFileService : IFileManager, RSBFileService
	{
		/// <summary>
		/// The QuerySession given at construction; ResolvePath is its only reader here.
		/// </summary>
		internal QuerySession ServiceFactory;

		public LocalFileService( QuerySession  session ) {
		this.ServiceFactory = session;
	}

		System.IO.Stream OpenStream( string  path,  string  mode,  bool  truncate ) {
		// Flags apply in order: "r" adds read access and read sharing, "w" adds write access and
		// switches to OpenOrCreate, and "+" then overrides the mode with Append. E.g. "rw" gives
		// Read|Write, share Read, OpenOrCreate, while a bare "w" leaves sharing at None.
		System.IO.FileAccess  access = 0;
System.IO.FileShare  share = System.IO.FileShare.None;
System.IO.FileMode  fileMode = System.IO.FileMode.Open;
 string  parent;
 System.IO.Stream  stream;
 System.IO.Stream  result;

 if( mode.IndexOf( FileServiceRouter.ReadFlag ) >= 0 )
 {
 access |= System.IO.FileAccess.Read;
 share |= System.IO.FileShare.Read;
 }

 if( mode.IndexOf( FileServiceRouter.WriteFlag ) >= 0 )
 {
 access |= System.IO.FileAccess.Write;
 fileMode = System.IO.FileMode.OpenOrCreate;
 }

 if( mode.IndexOf( FileServiceRouter.AppendFlag ) >= 0 )
 {
 fileMode = System.IO.FileMode.Append;
 }

 if( mode.IndexOf( FileServiceRouter.CreateFlag ) >= 0 )
 {
 // With "f" in the mode, the value m() yields for the resolved path goes to CreateDir before the
 // file is opened; CreateDir resolves it again and throws if that step fails.
 parent = new IndexFinder( ResolvePath( path ) ).m();
 CreateDir( parent );
 }

 stream = MelmeTro.BeldeVio.SignScript.OpenFileStream( ResolvePath( path ), fileMode, access, share, 325, 337 );

 // Truncation needs both the truncate argument and "w" in the mode, so a read-only open ignores
 // truncate.
 if( truncate && mode.IndexOf( FileServiceRouter.WriteFlag ) >= 0 )
 {
 // Truncate the existing file contents.
 stream.SetLength( 0 );
 }

 result = stream;

 return result;	}

		public void Move( string  source,  string  target ) {
		IndexFinder  file = new IndexFinder( ResolvePath( source ) );

 if( !file.h( new IndexFinder( ResolvePath( target ) ) ) )
 {
 throw new MelmeTro.RSBException( "file:FileService", "The specified file could not be renamed." );
 }	}

		public void Delete( string  path ) {
		IndexFinder  file = new IndexFinder( ResolvePath( path ) );

 if( !file.N() )
 {
 throw new MelmeTro.RSBException( "file:FileService", "The specified file could not be deleted." );
 }	}

		public void CreateDir( string  path ) {
		IndexFinder  dir = new IndexFinder( ResolvePath( path ) );

 if( !dir.ry() )
 {
 throw new MelmeTro.RSBException( "file:FileService", "The specified directory could not be created." );
 }	}

		public string GetFileName( string  path ) {
		IndexFinder  file = new IndexFinder( ResolvePath( path ) );

string  name = file.r();
return name;	}

		public long GetLastModified( string  path ) {
		IndexFinder  file = new IndexFinder( ResolvePath( path ) );

long  modified;

 if( !file.y() )
 {
 throw new MelmeTro.RSBException( "file:FileService", "The specified file does not exist." );
 }

 modified = file.C();

return modified;	}

		public void Assign( string  source,  string  target,  string  options ) {
		bool  overwrite = true;

 // Overwrite stays on only when IndexFinder.M on options and FileConstants.FileTypeCode returns 0
 // or more.
 if( IndexFinder.M( options, FileConstants.FileTypeCode, 929, 1008 ) < 0 ) { overwrite = false; }

 source = ResolvePath( source );
 target = ResolvePath( target );

 // When this holds for target, the file name taken from source is joined onto it, so "out" and
 // "in/a.txt" give "out/a.txt".
 if( MelmeTro.BeldeVio.DataServices.IsFileOrFolderPath( target, 965, 1009 ) )
 {
 target = System.IO.Path.Combine( target, OperationEntry.ExtractFileName( source, 227, 184 ) );
 }

 // The copy uses the paths as resolved by ResolvePath, like the other members.
 System.IO.File.Copy( source, target, overwrite );	}

		public string ResolvePath( string  path ) {
			string  localPath = path;

			// If UriInfo or UserInfo throws, the exception is swallowed and the original string is
			// resolved as is.
			try {
				shared30l.UriInfo info = new shared30l.UriInfo( path );
				localPath = info.UserInfo();
			} catch( System.Exception ) { }
			string resolved = WebUtils.ResolveFilePath( ServiceFactory, localPath );

return resolved;
	}

		public System.IO.Stream Open( string  path,  string  mode,  bool  truncate ) {
			System.IO.Stream stream = OpenStream( path, mode, truncate );

return stream;
	}

		public System.IO.Stream OpenWrite( string  path,  string  mode,  bool  truncate ) {
			System.IO.Stream stream = OpenStream( path, mode, truncate );

return stream;
	}

		public void Define( string  source,  string  target,  string  options ) {
		IndexFinder  sourceFile = new IndexFinder( ResolvePath( source ) );
 IndexFinder  targetFile = new IndexFinder( ResolvePath( target ) );

 if( !sourceFile.h( targetFile ) )
 {
 throw new MelmeTro.RSBException( "file:FileService", "The specified file could not be moved." );
 }	}

		public void RemoveFile( string  path,  string  options ) {
		IndexFinder  file = new IndexFinder( ResolvePath( path ) );

 if( !file.N() )
 {
 throw new MelmeTro.RSBException( "file:FileService", "The specified file could not be deleted." );
 }	}

		public void RenameFile( string  path,  string  options ) {
		IndexFinder  dir = new IndexFinder( ResolvePath( path ) );
 string  parent;
 bool  parentExists;
 bool  createTree;
 string  message;

 // When rh() is false, creation goes ahead only if the parent from m() passes y() or IndexFinder.M
 // on options returns above -1; otherwise it throws.
 if( dir.rh() )
 {
 // nothing to do... directory already exists
 }
 else
 {
 // check to see if the parent directory exists
 parent = dir.m();
 parentExists = false;

 if( parent != null )
 {
 parentExists = new IndexFinder( parent ).y();
 }

 createTree = IndexFinder.M( options, FileConstants.FileTypeCode, 337, 256 ) > -1;

 if( !parentExists && !createTree )
 {
 message = "The specified directory \"" + path + "\" could not be created.";
 throw new MelmeTro.RSBException( "fileService: createDir", message );
 }

 CreateDir( path );
 }	}

		public bool Contains( string  path,  string  options ) {
		bool  exists = new IndexFinder( path ).y();

return exists;	}

		public string Resolve( string  path,  string  options ) {
		IndexFinder  file = new IndexFinder( path );

string  kind;

 // rK() is tested before rh(), so a path passing both reports "file", and one passing neither
 // reports "unknown".
 if( file.rK() )
 {
 kind = "file";
 }
 else if( file.rh() )
 {
 kind = "dir";
 }
 else
 {
 kind = "unknown";
 }
return kind;	}

		public string Describe( string  path ) {
IndexFinder  file = new IndexFinder( path );
 string  result;

 // Only when rK() holds does the path pass through NormalizePath and ResolveFullPath; otherwise it
 // comes back unchanged.
 if( file.rK() )
 {
 path = HttpFileService.NormalizePath( path, 601, 634 );
 path = ItemAttributes.ResolveFullPath( path, 79, 43 );
 }

 result = path;

return result;
	}
	}
}
