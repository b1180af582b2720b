/*
 * Adapts a source object into a forward-only, read-only System.IO.Stream, so code that consumes
 * streams can pull bytes from it. Reads, Close and Flush all forward to members of the channel
 * field that the constructor sets. Seeking, Length, Position and the write methods all throw
 * NotSupportedException.
 */
using System;

namespace shared30b { internal partial class  ByteChannelReadStream : System .IO .Stream {

 internal ByteChannelReadStream (StreamSource source ) 
{
	channel =source ;
}
 public   override   bool  CanRead {get {
	bool  result =true ;
return  result ;}}


 public   override   bool  CanSeek {get {
	bool  result =false ;
return  result ;}}


 public   override   bool  CanWrite {get {
	bool  result =false ;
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
	var  bytesRead =channel .r (buffer ,offset ,count );
	int  result ;
	// The channel's r reports end of data as -1. Read turns that into 0, the value Stream callers
	// treat as end of data, and passes any other count through unchanged.
	var  isEnd =bytesRead ==-1;
	if (!isEnd )
	{
		result =bytesRead ;
	}
	else
	{
		result =0;
	}
	return  result ;
}

 public   override   int  ReadByte ()
{
	// Returns L's value as is, with none of the -1 translation that Read applies.
	var  value =channel .L ();
return  value ;}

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
	throw new  System .NotSupportedException ("Write not supported.");
}

 public   override   void  WriteByte (byte value )
{
	throw new  System .NotSupportedException ("Write not supported.");
}
}
}
