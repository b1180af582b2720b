/*
 * Exception deriving from RSBException with an empty code, built from a message or an inner
 * exception's message.
 */
namespace shared30f
{
using System;

class WrappedBusException : MelmeTro.RSBException
{
 public WrappedBusException ( string message) : base( "", message ) {
}
public WrappedBusException ( Exception inner) : base( "", inner == null ? "" : inner . Message, inner ) {
}
internal static bool g ( char first, char second)
 {
 bool result = false;
 // MessageLoop is read only when the chars XOR to 63; otherwise false.
 if ( ( first ^ second ) - 63 == 0 )
 {
 result = System . Windows . Forms . Application . MessageLoop;
 }
 return result;
}
}
}
