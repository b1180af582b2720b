/*
 * Builds its keys the same way as TripleDesEcbTransform, but picks the block routine by mode. CFB
 * and OFB call CipherCore.X, and every other mode calls CipherCore.D, each with all three
 * schedules.
 */
namespace shared30b { internal sealed partial  class  TripleDesModeTransform : BlockDecryptTransform {

 internal TripleDesModeTransform (byte[] key ,byte[] iv ,System.Security.Cryptography.CipherMode mode ,System.Security.Cryptography.PaddingMode padding ) : base ( iv ,8 ,8 ,mode ,padding ) 
{
	keySchedule1 =new uint [32];
	keySchedule2 =new uint [32];
	keySchedule3 =new uint [32];
	NarrowBlockCore .B (key ,0,keySchedule1 );
	NarrowBlockCore .B (key ,8,keySchedule2 );
	// A 24-byte key fills the third schedule from offset 16. With any other length, the third
	// schedule shares the first schedule's array.
	var  hasThirdKey =key .Length ==24;
	if (hasThirdKey )
	{
		keySchedule3 =new uint [32];
		NarrowBlockCore .B (key ,16,keySchedule3 );
	}
	else
	{
		keySchedule3 =keySchedule1 ;
	}
	ai =true ;
	aj =true ;

}
 protected  override   void  ProcessBlocks ()
{
	
	var  isFeedbackMode =av ==System .Security .Cryptography .CipherMode .CFB ||av ==System .Security .Cryptography .CipherMode .OFB ;

	if (isFeedbackMode )
	CipherCore .X (ao ,keySchedule1 ,keySchedule2 ,keySchedule3 );
	else
	CipherCore .D (ao ,keySchedule1 ,keySchedule2 ,keySchedule3 );
}
} }
