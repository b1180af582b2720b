/*
 * Converts the key once with KeyConverter.O and applies the result to the working block each time
 * ProcessBlocks runs. The routine used depends on the mode: CFB and OFB go through KeyConverter.a,
 * and every other mode goes through KeyConverter.g.
 */
namespace shared30b { internal sealed partial  class  ChainedCipherTransform : BlockDecryptTransform {

 internal ChainedCipherTransform (byte[] key ,byte[] iv ,System.Security.Cryptography.CipherMode mode ,System.Security.Cryptography.PaddingMode padding ) : base ( iv ,8 ,8 ,mode ,padding ) 
{

	var  isFeedbackMode =mode ==System .Security .Cryptography .CipherMode .CFB ||mode ==System .Security .Cryptography .CipherMode .OFB ;
	if (!isFeedbackMode )
	keyData =KeyConverter .O (key );
	else
	keyData =KeyConverter .O (key );

	ai =true ;
	aj =true ;

}
 protected  override   void  ProcessBlocks ()
{
	
	var  isFeedbackMode =av ==System .Security .Cryptography .CipherMode .CFB ||av ==System .Security .Cryptography .CipherMode .OFB ;

	if (isFeedbackMode )
	KeyConverter .a (ao ,keyData );
	else
	KeyConverter .g (ao ,keyData );
}
}
}
