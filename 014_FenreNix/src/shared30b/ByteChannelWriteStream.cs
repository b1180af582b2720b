/*
 * Exposes the same kind of source as a forward-only, write-only Stream, mirroring the read
 * adapter. Write and WriteByte pass data to the channel field that the constructor sets. Close and
 * Flush call the same channel members that the read adapter uses. Reads, seeking, Length and
 * Position throw NotSupportedException.
 */
using System;

namespace shared30b { internal partial class  ByteChannelWriteStream : System .IO .Stream {

 internal ByteChannelWriteStream (StreamSource source ) 
{
	channel =source ;
}
 public   override   bool  CanRead {get {
	bool  result =false ;
return  result ;}}


 public   override   bool  CanSeek {get {
	bool  result =false ;
return  result ;}}


 public   override   bool  CanWrite {get {
	bool  result =true ;
return  result ;}}


 public   override   long  Length {get {
	throw new  System .NotSupportedException ("Length property not supported.");
}}


 public   override   long  Position {get {
	throw new  System .NotSupportedException ("Position property not supported.");
}set{
	throw new  System .NotSupportedException ("Position property not supported.");
}}

 public   override   void  Close ()
{
	channel .C ();
}

 public   override   void  Flush ()
{
	channel .d ();
}

 public   override   int  Read (byte[] buffer ,int offset ,int count )
{
	throw new  System .NotSupportedException ("Reading not supported.");
}

 public   override   int  ReadByte ()
{
	throw new  System .NotSupportedException ("Reading not supported.");
}

 public   override   long  Seek (long offset ,System .IO .SeekOrigin origin )
{
	throw new  System .NotSupportedException ("Seeking not supported.");
}

 public   override   void  SetLength (long value )
{
	throw new  System .NotSupportedException ("SetLength not supported.");
}

 public   override   void  Write (byte[] buffer ,int offset ,int count )
{
	// The buffer, offset and count are handed to B as given, with no range check in this method.
	channel .B (buffer ,offset ,count );
}

 public   override   void  WriteByte (byte value )
{
	// The byte is widened to int before reaching w, so it always arrives as a value from 0 to 255.
	channel .w ((int )value );
}
}
}
