/*
 * Each instance owns one ReaderWriterLock, which r, Y, C and f pass with fixed numbers to outside
 * helpers; two static gated helpers follow.
 */
using System;using System . Security;using System . Security . Cryptography;
namespace shared30f
{
 class IQu {
 private System . Threading . ReaderWriterLock syncLock = new System . Threading . ReaderWriterLock ( );
public IQu ( ) {
 this . syncLock = new System . Threading . ReaderWriterLock();
}
public void r ( ) {
 Ilu . EM . I ( this . syncLock, 1000, 173, 128 );
}
public void Y ( ) {
 XH . W ( this . syncLock, 450, 400 );
}
public void C ( ) {
 MelmeTro . FeedOps . Core . o ( this . syncLock, 1000, 914, 957 );
}
public void f ( ) {
 XH . W ( this . syncLock, 580, 535 );
}
internal static string m<T0>(T0 reference, short key, short check)
 where T0 : System . Security . Principal . IdentityReference{
 string value = null;
 // XOR is zero only for equal values, so null is returned unless key equals check.
 if ( ( key ^ check ) == 0 )
 {
 value = reference . Value;
 }
 return value;
 }
internal static void U<T0>(T0 list, int index, int key, short check)
where T0 : System . Collections . ArrayList {
 // RemoveAt runs only when key XOR check is 1, for example 4 and 5, and throws for an out-of-range
 // index.
 if ( ( key ^ check ) - 1 == 0 )
 {
 list . RemoveAt ( index );
 }
}
}
}
