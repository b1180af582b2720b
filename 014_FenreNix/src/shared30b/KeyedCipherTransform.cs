/*
 * Converts the key once with KeyConverter.O, then runs KeyConverter.a over the working block on
 * every ProcessBlocks call, whatever the mode.
 */
namespace shared30b { internal sealed   class  KeyedCipherTransform : BlockEncryptTransform {

 internal KeyedCipherTransform (byte[] key ,byte[] iv ,System.Security.Cryptography.CipherMode mode ,System.Security.Cryptography.PaddingMode padding ) : base ( iv ,8 ,8 ,mode ,padding ) 
{

	ey =KeyConverter .O (key );

	ai =true ;
	aj =true ;

}
 protected  override   void  ProcessBlocks ()
{
	KeyConverter .a (ao ,ey );
}
}
}
