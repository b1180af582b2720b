/*
 * Groups helpers for an XMPP-style client. JabberId splits an address string into node, domain and
 * resource, and rebuilds its bare and full forms. StreamParser counts element depth in the
 * incoming XML and passes the raw text of the stream header, each top-level stanza and the stream
 * close to its XmppClient. FileTransfer opens, reads, writes and closes the local streams of one
 * transfer while counting bytes. Presence, Attribute and ConnectionSettings14 hold values behind
 * getters and setters, and Presence stores a JabberId and compares by it. Hasher computes digests
 * by algorithm name, either in one call or incrementally.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

#region JabberId (class)

namespace QuadeRix
{
	/*
	* JabberId
	* @summary Splits an address into node, domain and resource and builds its bare and full forms.
	*/
	sealed class JabberId
	{
		/// <summary>
		/// Each constructor runs Parse; the shorter forms pass empty strings for the default domain
		/// and resource, so an address without "@" or "/" leaves those parts empty.
		/// </summary>
		internal JabberId( string jid )
		{
			this.Parse( jid , "" , "" );
		}

		internal JabberId( string jid , string defaultDomain )
		{
			this.Parse( jid , defaultDomain , "" );
		}

		internal JabberId( string jid , string defaultDomain , string defaultResource )
		{
			this.Parse( jid , defaultDomain , defaultResource );
		}

		/// <summary>
		/// The bare and full forms are computed only in Parse and are not refreshed when Node,
		/// Domain or Resource are assigned later; ToBareString and ToFullString rebuild from the
		/// current parts instead.
		/// </summary>
		internal string BareJid = "";
		internal string FullJid = "";
		internal string Node = "";
		internal string Domain = "";
		internal string Resource = "";

		public void Reset( )
		{
      // The chained assignment sets all five parts to the empty string, so nothing from an earlier
      // Parse survives.
      this.BareJid = ( object ) ( this.FullJid = ( this.Node = ( this.Domain = ( this.Resource = "" ) as string ) as string ) as string ) as string;
		}

		public void Parse( string jid , string defaultDomain , string defaultResource )
		{
			Reset( );
			int index;
			bool check;

			// The resource is split off first, searching the whole input, so an "@" after the "/"
			// stays in Resource and never supplies the domain; when no index is found the default
			// resource is used and the whole input goes on to the node step.
			index = ConnectionHandlerBase2.FindTextIndex<string,string>( jid , "/" , 327 , 303 );
      check = index >= 0;
			if ( check )
			{
				Resource = EncodingHelper.SubstringFrom( jid , index + 1 );
				Node = EncodingHelper.Substring( jid , 0 , index );
			}
			else
			{
				Resource = defaultResource;
				Node = jid;
			}

			// The domain is then taken only from what remains before the resource; without an "@"
			// index the whole remainder stays as Node and defaultDomain is used, so "server"
			// parsed with no default gives Node "server" and an empty Domain.
			index = ConnectionHandlerBase2.FindTextIndex<string,string>( Node , "@" , 883 , 795 );
      check = index >= 0;
			if ( check )
			{
				Domain = EncodingHelper.SubstringFrom( Node , index + 1 );
				Node = EncodingHelper.Substring( Node , 0 , index );
			}
			else
        Domain = defaultDomain;

      // BareJid falls back to whichever part is non-empty: an empty Node gives just the domain and
      // an empty Domain gives just the node; only when both are set are they passed to ReplaceText
      // together with "@".
      check = !(EncodeStream.GetStringLength<string>(Node, 783, 824) == 0);
			if ( !check )
      {
        this.BareJid = Domain;
      }
			else
			{
        check = !(EncodeStream.GetStringLength<string>(Domain, 574, 521) == 0);
				if ( !check )
        {
          this.BareJid = Node;
        }
				else
        {
          this.BareJid = TransferPump.ReplaceText<string, string, string>(Node, "@", Domain, '\u0016', '\u001D');
        }
			}

			// A resource is added after "/" only when it is non-empty, so without a resource
			// FullJid equals BareJid.
			check = !( EncodeStream.GetStringLength<string>( Resource , 372 , 323 ) == 0 );
			if ( !check )
        this.FullJid = BareJid;
			else
        this.FullJid = BareJid + "/" + Resource;
		}

		/// <summary>
		/// Rebuilds the bare form from the current parts by plain concatenation, with the same
		/// empty-part rules as Parse, so it reflects later edits to Node or Domain.
		/// </summary>
		public string ToBareString( )
		{
			object result;

      bool check = !(EncodeStream.GetStringLength<string>(Node, 839, 880) == 0);
			if ( !check )
        result = Domain;
			else
      {
        check = !(EncodeStream.GetStringLength<string>(Domain, 803, 788) == 0);
				if ( !check )
          result = Node;
				else
          result = Node + "@" + Domain;
			}

			return result as string;
		}

		/// <summary>
		/// Without a resource the bare string is returned as is; otherwise the bare string, "/" and
		/// Resource go through ReplaceText.
		/// </summary>
		public string ToFullString( )
		{
      object bare = ToBareString();

      bool check = !(EncodeStream.GetStringLength<string>(Resource, 953, 910) == 0);
			if ( !check )
        return bare as string;

			return TransferPump.ReplaceText<string,string,string>( ( bare as string ) , "/" , Resource , 'Ɠ' , 'Ƙ' );
		}

		/// <summary>
		/// Equality uses only BareJid, compared case-insensitively, so two ids that differ only in
		/// resource are equal; a plain string is also compared against BareJid.
		/// </summary>
		public override bool Equals( object other )
		{
			if ( other is JabberId )
				return EncodingHelper.EqualsIgnoreCaseText( this.BareJid , ( ( JabberId ) other ).BareJid );

			if ( other is string )
				return EncodingHelper.EqualsIgnoreCaseText( this.BareJid , ( string ) other );

			return false;
		}

		public override int GetHashCode( )
		{
			// Hashing BareJid with OrdinalIgnoreCase gives ids that differ only in letter case the
			// same hash; a null BareJid hashes as the empty string.
			return StringComparer.OrdinalIgnoreCase.GetHashCode( this.BareJid ?? "" );
		}
	}

} // QuadeRix

#endregion

#region StreamParser (class)

namespace QuadeRix
{

	/*
	* StreamParser
	* @summary Reads the XML stream and hands each complete stanza to the client.
	*/
	sealed class StreamParser : XmlParser
	{
		/// <summary>
		/// The namespace the root element must carry; it is checked for both the stream open tag
		/// and the stream close tag.
		/// </summary>
		const string StreamNamespace = "http://etherx.jabber.org/streams";

		/// <summary>
		/// The base parser gets null and the given source. Text capture is switched off, and the
		/// capture buffer is created only when a client is given. That is why TakeText and the
		/// element callbacks can assume a buffer once client is non-null.
		/// </summary>
		public StreamParser( XmppClient client , object source )
      : base( null , source )
		{
			state = new ParseTools.ParseState( );
      this.client = null;
			this.depth = 0;

      this.state.o = (TextBuffer3) null;

      this.SetTextCapture(false);

      this.client = client;

			if ( client != null )
				this.state.o = new TextBuffer3( );
		}

		private XmppClient client;
		/// <summary>
		/// The number of currently open elements: 0 outside the root, 1 inside the stream element,
		/// and 2 or more inside a stanza.
		/// </summary>
		private int depth;
		private ParseTools.ParseState state;

		/// <summary>
		/// Each character is copied into the capture buffer before the base parser sees it, so the
		/// buffer holds the raw text of the markup that triggers the element callbacks;
		/// ThrowPendingErrors then runs after every character.
		/// </summary>
		protected internal override void AppendChar( char ch )
		{
			if ( state.o != null )
			{
        state.o.AppendChar(ch);
			}

			base.AppendChar( ch );

			ThrowPendingErrors( );
		}

		/// <summary>
		/// Resets depth and empties the buffer so that the parser can start over on a new stream.
		/// </summary>
		public override void FinalizeParser( )
		{
			depth = 0;

      if ( state.o != null )
      {
        state.o.SetCapacity(0);
      }

      base.FinalizeParser();
		}

		/// <summary>
		/// Returns everything captured since the last call and then empties the buffer, so each
		/// piece of text handed to the client starts where the previous one ended.
		/// </summary>
		private string TakeText( )
		{
			string text = (string) state.o.ToText();

			state.o.SetCapacity( 0 );

			return text as string;
		}

		public override void OnElementStart( string namespaceUri , string localName , string qualifiedName , bool isEmpty )
		{
			if ( this.client == null )
				return;

			// At depth 0 only the stream root is accepted; a wrong name or namespace records a
			// ConnectionException through SetError, yet OnStreamStart is still called with the
			// captured header text.
			if ( this.depth == 0 )
			{
				if ( !EncodingHelper.EqualsIgnoreCaseText( localName , "stream" ) || !EncodingHelper.EqualsIgnoreCaseText( namespaceUri , StreamNamespace ) )
				{
          object message = TransferPump.ReplaceText<string, string, string>("XML data is invalid: expected \"stream\" open tag but found \"", localName, "\".", 'Ǧ', 'ǭ');
					SetError( new ConnectionException( 603 , message as string ) );
				}
				this.client.OnStreamStart( TakeText( ) );
			}
			this.depth++;
		}

		public override void OnElementEnd( string namespaceUri , string localName , string qualifiedName , bool isEmpty )
		{
			if ( this.client == null )
				return;

			// Decrementing first makes depth the level of the closed element's parent: 0 means the
			// root itself closed, and 1 means a direct child of the stream closed.
			this.depth--;
			if ( this.depth == 0 )
			{
        if ( !EncodingHelper.EqualsIgnoreCaseText(localName, "stream") || !EncodingHelper.EqualsIgnoreCaseText(namespaceUri, StreamNamespace) )
				{
          object message = TransferPump.ReplaceText<string, string, string>("XML data is invalid: expected \"stream\" close tag but found \"", localName, "\".", 'Ͼ', 'ϵ');
					SetError( new ConnectionException( 603 , message as string ) );
				}
				this.client.OnStreamEnd( TakeText( ) );
				return;
			}

			if ( this.depth == 1 )
			{
				// A stanza's whole text, nested elements included, is handed over here. Ends at
				// depth 2 and deeper take no text, so the buffer keeps growing until the top-level
				// element closes; in <stream><message><body>x</body></message>, only </message>
				// triggers HandleIncoming.
				this.client.HandleIncoming( TakeText( ) );
				return;
			}
		}

	}

} // QuadeRix

#endregion

#region FileTransfer (class)

namespace QuadeRix
{
	/*
	* FileTransfer
	* @summary Transfer progress information and the local streams of a file transfer.
	*/
	sealed class FileTransfer : TransferBase
	{
		/// <summary>
		/// size becomes totalSize; SetSource later passes the input stream's available count to
		/// SetTotal.
		/// </summary>
		internal FileTransfer( int size )
		{
			this.totalSize = size;
		}

		internal string Name = "";
		internal string Title = "";

		/// <summary>
		/// The owned flags record whether this object opened the stream itself; CloseStreams relies
		/// on them to leave streams supplied by the caller open unless forced.
		/// </summary>
		internal StreamWrapper outputStream = null;
		internal bool outputOwned = false;
		internal StreamWrapper inputStream = null;
		internal bool inputOwned = false;
		/// <summary>
		/// Counts bytes in both directions: WriteChunk adds each written array's length, and
		/// ReadChunk adds each positive read count.
		/// </summary>
		internal long bytesTransferred = 0;
		internal string fileName = "";
		internal string fileDate = "";

		internal int unusedCounter = 0;
		internal int totalSize = 0;
		internal bool finished = false;

		/// <summary>
		/// A supplied stream takes precedence and is not owned. Otherwise a file named fileName is
		/// created in directory. When there is neither a stream nor both a non-empty directory and
		/// a non-empty fileName, nothing changes.
		/// </summary>
		public void OpenForWrite( string directory , StreamWrapper stream , bool overwrite )
		{
			if ( stream != null )
			{
				outputOwned = false;
				outputStream = stream;
			}
			else if ( directory != null && EncodeStream.GetStringLength<string>(directory, 1013, 962) > 0 && fileName != null && EncodeStream.GetStringLength<string>(fileName, 448, 503) > 0 )
			{
				outputOwned = true;
        // A trailing "/" is added when it is missing, so that the joined path places fileName
        // inside directory.
        if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(directory, "/", 627, 'ɮ'))
          directory = PathAndCryptoSupport.JoinPaths<string, string>( directory , "/" , 775 , 800 );

				// The joined path must resolve under directory; for example, fileName "../x" in
				// directory "/data/in" resolves to "/data/x" and is refused before any file is
				// touched.
				if ( !IsInsideDirectory( directory , PathAndCryptoSupport.JoinPaths<string,string>( directory , fileName , 888 , 863 ) ) )
					throw new ConnectionException( (Exception)new IOException( "LocalFile path is outside the target directory." ) );

				// Without overwrite, an existing file stops the transfer with code 613; with
				// overwrite, no existence check is made.
				if ( !overwrite && new FileWrapper( PathAndCryptoSupport.JoinPaths<string,string>( directory , fileName , 888 , 863 ) ).Exists( ) )
					throw new ConnectionException( 613 , "LocalFile exists and Overwrite is set to False." );

				try
				{
          // The file stream is wrapped in a BufferedStream, so data reaches the file on flush or
          // close; CloseStreams flushes owned streams before closing them.
          this.outputStream = (StreamWrapper)(Stream)new BufferedStream((Stream)(StreamWrapper)new FileWriteStream(PathAndCryptoSupport.JoinPaths<string, string>(directory, fileName, 98, 69)));
				}
				catch (IOException ex)
				{
					throw new ConnectionException( (Exception)ex );
				}
			}
		}

		/// <summary>
		/// Both paths are made absolute and the base gets a trailing separator, so "/data/inbox/f"
		/// does not count as inside "/data/in". A path no longer than the base, such as the
		/// directory itself, does not count either. The comparison ignores case.
		/// </summary>
		private static bool IsInsideDirectory( string directory , string path )
		{
			string basePath = Path.GetFullPath( directory );
			if ( !basePath.EndsWith( Path.DirectorySeparatorChar.ToString( ) ) && !basePath.EndsWith( Path.AltDirectorySeparatorChar.ToString( ) ) )
				basePath += Path.DirectorySeparatorChar;

			string fullPath = Path.GetFullPath( path );
			return fullPath.StartsWith( basePath , StringComparison.OrdinalIgnoreCase ) && fullPath.Length > basePath.Length;
		}

		/// <summary>
		/// A supplied stream is used as is, with name, or "unnamedfile" when name is empty, as
		/// fileName. A non-empty path opens an owned buffered file stream, and fileName and a
		/// timestamp ending in "Z" are taken from the file's metadata.
		/// </summary>
		public void SetSource( string path , StreamWrapper stream , string name )
		{
			if ( stream != null )
			{
				inputOwned = false;
				inputStream = stream;
        this.fileName = name == null || EncodeStream.GetStringLength<string>(name, 492, 475) <= 0 ? "unnamedfile" : name;
			}
      else if ( path != null && EncodeStream.GetStringLength<string>(path, 47, 24) > 0 )
			{
				inputOwned = true;
				inputStream = (StreamWrapper)(Stream)new BufferedReadStream2( (Stream)(StreamWrapper)new FileReadStream( path ) );

				FileInfo fileInfo = new FileInfo( path );

				this.fileName = fileInfo.Name;
				this.fileDate = DateTimeHelper.FormatNumericOffset( Atan2Function.FileTimestamp<FileSystemInfo>( fileInfo , 'Ȝ' , 'ɫ' ) , "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" );
			}

			// This runs after either branch, and also when neither branch applied but an input
			// stream had been set before.
			if ( inputStream != null )
				this.SetTotal( (long)inputStream.GetAvailable() );
		}

		public void WriteChunk( byte[] data )
		{
			// Null or empty arrays are ignored; the counter grows even when no output stream is
			// set.
			if ( data != null && data.Length > 0 )
			{
        this.bytesTransferred += data.Length;

				if ( outputStream != null )
					outputStream.Write( data );
			}
		}

		/// <summary>
		/// SetSource must have set inputStream first; zero or negative read results are returned
		/// without changing the count.
		/// </summary>
		public int ReadChunk( byte[] buffer )
		{
      int num = this.inputStream.Read(buffer);

			if ( num > 0 )
				this.bytesTransferred += num;

			return num;
		}

		public void CloseStreams( bool force )
		{
			// Streams this object opened itself are always flushed and closed; streams supplied by
			// the caller are flushed and closed only when force is true.
			if ( outputStream != null && ( outputOwned || force ) )
			{
				outputStream.Flush( );
				( (Stream) outputStream ).Close( );
				outputStream = null;
			}

			if ( inputStream != null && ( inputOwned || force ) )
			{
				inputStream.Flush( );
				( (Stream) inputStream ).Close( );
				inputStream = null;
			}
		}

		/// <summary>
		/// Only IOException is swallowed; any other exception from CloseStreams reaches the caller.
		/// </summary>
		public void TryClose( bool force )
		{
			try
			{
				this.CloseStreams( force );
			}
			catch ( IOException )
			{}
		}

    /// <summary>
    /// Delegates to the base class GetPercent with the bytes counted so far.
    /// </summary>
    public int GetPercentComplete()
    {
      return this.GetPercent(this.bytesTransferred);
    }

		internal sealed class StateHolder
		{
			internal TransferHandler Handler;
			internal StateHolder( ) { }
		}

		[StructLayout( LayoutKind.Auto )]
		internal struct TransferPair
		{
			internal string Key;
			internal UntypedList Left;
			internal UntypedList Right;
		}


		/// <summary>
		/// Returns the Success flag of the regex group; the two int arguments are not read.
		/// </summary>
		internal static bool IsMatchSuccess<T0>(T0 group, int key1, int key2) where T0 : System.Text.RegularExpressions.Group
		{
			return group.Success;
		}

		/// <summary>Creates the file for writing, or empties it when it exists.</summary>
		internal static Stream OpenFileStream<T0>(T0 path, int key1, int key2) where T0 : class
		{
			// path is cast with as, so a non-string argument becomes null and the FileStream
			// constructor throws ArgumentNullException.
			return new FileStream(path as string, FileMode.Create, FileAccess.Write);
		}
	}

} // QuadeRix

#endregion

#region Presence (class)

namespace QuadeRix
{
	/*
	* Presence
	* @summary Holds a contact's address, name, group, subscription and priority.
	*/
	sealed class Presence : EdiNodeBase
	{
		/// <summary>
		/// jid is parsed with no default domain or resource; Owner stays null, so SetName notifies
		/// no one.
		/// </summary>
		public Presence( string name , string jid , string group , string subscription , int priority )
		{
			Name9 = name;
			this.Jid = new JabberId( jid );
			Group = group;
			Subscription = subscription;
			Priority = priority;
		}

		/// <summary>
		/// Jid stays null here, so GetFullJid needs a Jid assigned before it is called.
		/// </summary>
		public Presence( XmppClient owner )
		{
			Name9 = "";
			this.Jid = null;
			Group = "";
			Subscription = "";
			Priority = 0;
			Owner = owner;
		}

		public Presence( )
			: this( (XmppClient) null )
		{}

		internal JabberId Jid = null;
		internal string Subscription = "";
		internal string Group = "";
		internal int Priority = 0;
		internal string Name9 = "";
		internal string Availability = "";
		internal int Rank = 0;
		/// <summary>
		/// Status starts as "Available." while Availability starts empty; the two fields are set
		/// separately.
		/// </summary>
		internal string Status = "Available.";
		internal XmppClient Owner = null;

		/// <summary>
		/// Two presences, or a presence and a JabberId, are compared by Jid through
		/// ConnectionFacade5.ValuesEqual; any other type is unequal.
		/// </summary>
		public override bool Equals( object other )
		{
			if ( other is Presence )
				return ConnectionFacade5.ValuesEqual<object,object>(Jid, ((Presence)other).Jid, 492, 437);

			if ( other is JabberId )
				return ConnectionFacade5.ValuesEqual<object,object>(Jid, other, 230, 191);

			return false;
		}

		public override int GetHashCode( )
		{
			int hash = base.GetHashCode( );
			return hash;
		}

		public string GetAvailability( )
		{
			object value = Availability;
			return (string) value;
		}

		public string GetName( )
		{
      System.IComparable<string> value = Name9;
			return value as string;
		}

		public string GetFullJid( )
		{
      System.IComparable<string> value = Jid.FullJid;
			return value as string;
		}

		public string GetLookupText( )
		{
      System.ICloneable value = Group;
			return value as string;
		}

		public string GetSubscription( )
		{
      System.IConvertible value = Subscription;
			return value as string;
		}

		public int GetFrameworkLabel( )
		{
			int value = Priority;
			return value;
		}

		/// <summary>
		/// Only a name change is pushed to the owner through UpdateRosterItem; SetGroup changes the
		/// field alone.
		/// </summary>
		public void SetName( string name )
		{
			this.Name9 = name;
			if ( this.Owner != null )
				this.Owner.UpdateRosterItem( this );
		}

		public void SetGroup( string group )
		{
			Group = group;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the same JabberId and Owner objects with
		/// the original.
		/// </summary>
		public override object Clone( )
		{
			object copy = MemberwiseClone( );
			return copy;
		}

		/// <summary>
		/// Formats with first as {0} and second as {1}, regardless of the order in which the type
		/// parameters are listed.
		/// </summary>
		internal static string FormatMessage<T0, T1, T2>(T0 format, T2 first, T1 second, int key1, int key2) { return string.Format(format as string, first, second); }
	}

} // QuadeRix

#endregion

#region Attribute (class)

namespace QuadeRix
{
	/*
	* Attribute
	* @summary Holds a name and a value.
	*/
	sealed class Attribute : EdiNodeBase
	{
		public Attribute( )
			: this( "" , "" )
		{}

		/// <summary>
		/// Stores name and value as given, including null; the parameterless constructor uses empty
		/// strings.
		/// </summary>
		public Attribute( string name , string value )
		{
			this.name = name;
			this.value = value;
		}

		internal string name;
		internal string value;

		public string GetName( )
		{
      System.IConvertible result = name;
			return result as string;
		}

		public string GetValue( )
		{
      object result = value;
			return result as string;
		}

		public void SetName( string text )
		{
			name = text;
		}

		public void SetValue( string text )
		{
			value = text;
		}

		/// <summary>
		/// The copy is shallow, but both fields are strings, so SetName or SetValue on the copy
		/// leaves the original unchanged.
		/// </summary>
		public override object Clone( )
		{
			object copy = MemberwiseClone( );
			return copy;
		}

	internal sealed class TargetHolder
	{
	   internal ISessionErrorSink Target;
	   internal TargetHolder() {}
	}
   }
} // QuadeRix

#endregion

#region ConnectionSettings14 (class)

namespace QuadeRix
{
	/*
	* ConnectionSettings14
	* @summary Holds connection settings and their items.
	*/
	sealed class ConnectionSettings14
	{
		/// <summary>
		/// Every string setting starts empty, the data array starts as SessionBase.emptyBytes, the
		/// flag starts false and the item list empty, so getters return non-null values until a
		/// setter stores null.
		/// </summary>
		internal ConnectionSettings14( )
		{
			this.settings = new CountOrValueResult.SettingsData();
      this.data = SessionBase.emptyBytes;
			this.sequence = 0;
      this.label = "";

			this.settings.k = "" as string;
			this.settings.V = "" as string;
			this.settings.E = "" as string;
      this.note = "";
			this.settings.p = "" as string;
			this.settings.j = ""as string;
			this.settings.q = "" as string;
			this.settings.W = "" as string;
			this.settings.I = "" as string;

			this.hint = "";
			this.tag = "";
			this.settings.N = "" as string;

			this.settings.b = false;

			this.settings.kqs = new ElementList( );
		}

		private byte[] data;
		private int sequence;
		private string label;
		private CountOrValueResult.SettingsData settings;
		private string note;
    private string hint;
	  private string tag;

		/// <summary>
		/// Returns the stored array itself, so changes the caller makes to it reach these settings.
		/// </summary>
		public byte[] GetData( )
		{
      System.Array result = this.data;
			return result as byte[];
		}

		public void SetData( byte[] value )
		{
			// Stores the result of EncodingHelper.CopyBytes rather than assigning the argument
			// directly.
			this.data = EncodingHelper.CopyBytes( value );
		}

		public string GetLabel( )
		{
			object result;
			result = this.label;
			return result as string;
		}

		public void SetLabel( string value )
		{
			this.label = value;
		}

		/// <summary>
		/// Reads settings.k; GetUser reads a different field, settings.q, so the two user values
		/// are independent.
		/// </summary>
		public string GetUserName( )
		{
      System.ICloneable result = this.settings.k;
			return result as string;
		}

		public void SetUserName( string value )
		{
			this.settings.k = value as string;
		}

		public ElementList GetItems( )
		{
      object result = this.settings.kqs;
			return (ElementList) result;
		}

		public void SetItems( ElementList value )
		{
			this.settings.kqs = value;
		}

		public string GetTitle( )
		{
      System.IConvertible result = this.settings.V;
			return result as string;
		}

		public void SetTitle( string value )
		{
			this.settings.V = value as string;
		}

		public string GetOwner( )
		{
			object result;
			result = this.settings.E;
			return (string) result;
		}

		public void SetOwner( string value )
		{
			this.settings.E = value as string;
		}

		public string GetNote( )
		{
			return this.note;
		}

		public void SetNote( string value )
		{
			this.note = value;
		}

		public int GetSequence( )
		{
			return this.sequence;
		}

		public void SetSequence( int value )
		{
			this.sequence = value;
		}

		public string GetHost( )
		{
			object result;
			result = this.settings.p;
			return (string) result;
		}

		public void SetHost( string value )
		{
			this.settings.p = value as string;
		}

		public string GetPath( )
		{
			object result;
			result = this.settings.j;
			return (string) result;
		}

		public void SetPath( string value )
		{
			this.settings.j = value as string;
		}

		public string GetUser( )
		{
			object result;
			result = this.settings.q;
			return (string) result;
		}

		public void SetUser( string value )
		{
			this.settings.q = value;
		}

		public string GetPassword( )
		{
      System.IConvertible result = this.settings.W;
			return result as string;
		}

		public void SetPassword( string value )
		{
			this.settings.W = value as string;
		}

		public string GetDomain( )
		{
      System.IEquatable<string> result = this.settings.I;
			return result as string;
		}

		public void SetDomain( string value )
		{
			this.settings.I = value as string;
		}

		public string GetHint( )
		{
      System.IComparable<string> result = this.hint;
			return result as string;
		}

		public void SetHint( string value )
		{
			this.hint = value;
		}

		public string GetKey( )
		{
      System.IComparable result = this.settings.N;
			return result as string;
		}

		public void SetKey( string value )
		{
			this.settings.N = value as string;
		}

		public string GetTag( )
		{
      System.Collections.Generic.IEnumerable<char> result = this.tag;
			return result as string;
		}

		public void SetTag( string value )
		{
			this.tag = value;
		}

		public bool IsEnabled( )
		{
			return this.settings.b;
		}

		public void SetEnabled( bool value )
		{
			this.settings.b = value;
		}

		/// <summary>The parameter of the collection under the name; the last two arguments are not used.</summary>
		internal static System.Data.IDataParameter GetParameter<T0, T1>(T0 parameters, T1 name, char key1, int key2) where T0 : System.Data.Common.DbParameterCollection where T1 : class
		{
			return parameters[(string)(object)name];
		}
	}

} // QuadeRix

#endregion

#region Hasher (class)

namespace QuadeRix
{
	using HashAlgorithm = System.Security.Cryptography.HashAlgorithm;

	/*
	* Hasher
	* @summary Computes hashes by algorithm name, refusing MD hashes in FIPS compliance mode.
	*/
	sealed class Hasher
	{
		/// <summary>
		/// Any exception, including the FIPS refusal in ComputeHashOf, is caught, and the result is
		/// then an empty array.
		/// </summary>
		public static byte[] ComputeSha1Hash( byte[] data )
		{
			byte[] hash = new byte[0];
			try
			{
				hash = Hasher.ComputeHashOf( "sha1" , data );
			}
			catch ( Exception )
			{}

      return hash as byte[];
		}

		public static byte[] ComputeHashOf( string algorithmName , byte[] data )
		{
			// A null or empty name returns null rather than throwing; the name is trimmed before
			// both the FIPS check and the algorithm lookup.
			if ( algorithmName == null || EncodeStream.GetStringLength<string>(algorithmName, 461, 506) <= 0 )
				return null;
			
			algorithmName = EnumParser.TrimText<string>( algorithmName , 528 , 537 );

			// In FIPS mode, a name for which TextHelper2.Matches against "MD" succeeds is refused
			// with a CryptographicException before any algorithm is created.
			if ( SessionBase.useFipsCompliant && TextHelper2.Matches<string,string>( algorithmName , "MD" , 864 , 856 ) )
				throw new CryptographicException( TransferPump.ReplaceText<string,string,string>( "Hash algorithm \"" , algorithmName , "\" is not supported in FIPS compliance mode." , 'ƥ' , 'Ʈ') );

			return new DefaultCryptoProvider( ).CreateHashAlgorithm( algorithmName ).ComputeHash( data );
		}
		/// <summary>
		/// Applies the same checks as ComputeHashOf, but reads the digest input from the stream;
		/// IOException while reading comes back as ConnectionException.
		/// </summary>
		public static byte[] ComputeStreamHash( string algorithmName , StreamWrapper stream )
		{
			if ( algorithmName == null || EncodeStream.GetStringLength<string>(algorithmName, 913, 934) <= 0 )
				return null;

			algorithmName = EnumParser.TrimText<string>( algorithmName , 768 , 777 );

			if ( SessionBase.useFipsCompliant && TextHelper2.Matches<string,string>( algorithmName , "MD" , 735 , 743 ) )
				throw new CryptographicException( TransferPump.ReplaceText<string,string,string>( "Hash algorithm \"" , algorithmName , "\" is not supported in FIPS compliance mode." , 'Z' , 'Q' ) );

			try
			{
				return new DefaultCryptoProvider().CreateHashAlgorithm(algorithmName).ComputeHash((Stream)stream);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		internal HashAlgorithm algorithm = null;

		/// <summary>
		/// The instance form hashes incrementally: the constructor creates the algorithm and calls
		/// Initialize, then Update or UpdateRange feed data, and Finish returns the digest.
		/// </summary>
		public Hasher( string algorithmName )
		{
			this.algorithm = new DefaultCryptoProvider( ).CreateHashAlgorithm( algorithmName );
			this.Initialize( );
		}

		public void Initialize( )
		{
			try
			{
        // A CryptographicException here, and in the other instance methods, is rethrown as
        // ConnectionException, so callers handle one exception type.
        SshClient2.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this.algorithm, 645, '˽');
			}
			catch ( CryptographicException ex )
			{
				throw new ConnectionException( ex as Exception );
			}
		}

		public void Update( byte[] data )
		{
			try
			{
				// The whole array is fed in and also passed as the output buffer; data must not be
				// null.
				ProviderCommand.TransformChunk<System.Security.Cryptography.HashAlgorithm>(algorithm, data, 0, data.Length, data, 0, 900, 1020);
			}
			catch ( CryptographicException ex )
			{
				throw new ConnectionException( ex as Exception );
			}
		}
    public void UpdateRange(byte[] data, int offset, int count)
    {
      try
      {
        // Only count bytes starting at offset are fed in, with the same array and offset given as
        // output.
        ProviderCommand.TransformChunk<System.Security.Cryptography.HashAlgorithm>(this.algorithm, data, offset, count, data, offset, 678, 734);
      }
      catch (CryptographicException ex)
      {
        throw new ConnectionException((Exception) ex);
      }
    }

    public byte[] Finish()
    {
      byte[] result;
      try
      {
        byte[] empty = new byte[0];
        // An empty final block is passed through AutomationService.TransformData before
        // HashFinalizer is called on the algorithm to get the returned array.
        MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(this.algorithm, empty, 0, 0, 663, 724);
        result = (byte[]) HashFinalizer.i<HashAlgorithm>(this.algorithm, 'ː', 'ʀ');
      }
      catch (CryptographicException ex)
      {
        throw new ConnectionException((Exception) ex);
      }
      return result;
    }
  }

} // QuadeRix

#endregion
