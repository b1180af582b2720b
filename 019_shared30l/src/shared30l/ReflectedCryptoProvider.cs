/*
 * Serves CryptoFactory queries by forwarding each one through reflection to a provider object
 * resolved from a name at construction. List queries call a parameterless method on it, and
 * single-algorithm queries call a method that takes the algorithm name; in both cases the
 * lowerCamel method name goes through ToMethodName first. CallMethod turns any lookup or
 * invocation failure into a CryptographicException, and CreateInstance wraps that again with the
 * algorithm kind and name.
 */
using System;
using System.Security.Cryptography;
using System.Collections;

namespace shared30l {
  internal sealed class ReflectedCryptoProvider:CryptoFactory{
    private static string ToMethodName(string m){
      char a=m[0];
      // If MatchCharClass rejects the first character, the name is rebuilt from that character's
      // upper-case form followed by AttributeNameMatcher.rm(m,1); otherwise it comes back
      // unchanged. An empty name throws on m[0], which CallMethod's catch reports as a
      // CryptographicException.
      if(!Pkcs12Importer.MatchCharClass(a,324,316)){
        m=char.ToUpper(a)+AttributeNameMatcher.rm(m,1);
      }
      return m;
    }
    private static Object CallMethod(Object m,String r,Object[] h){
      Object j;
      try{
        r=ToMethodName(r); 
        // With no arguments, the empty type array selects the parameterless overload.
        Type[] a=new Type[0];
        if(h!=null){
          a=new Type[h.Length];
          for(int c=0;c<h.Length;c++){
            // Lookup uses each argument's runtime type, so a null argument throws here and ends in
            // the catch below.
            a[c]=h[c].GetType(); 
          }
        }
        Type b=m.GetType();
        System.Reflection.MethodInfo d=b.GetMethod(r, a);
        j=d.Invoke(m, h);
      }catch(Exception p){
        throw new CryptographicException("Could not call method \""+r+"\": method does not exist.");
      }
      return j;
    }
    private static Object CreateInstance(Object j,String m,String r,String c){
      Object o;
      try{
        // Passes the algorithm name as the single string argument; c serves only to label the
        // error message.
        o=CallMethod(j,m,new Object[]{r});
      }catch(Exception e){
        throw new CryptographicException("Could not create instance of "+c+" \""+r+"\": "+ServiceException.DescribeException(e));
      }
      return o;
    }
    private String providerName="";
    private Object provider=null;
    public ReflectedCryptoProvider(String m){
      // The provider is resolved before the name is stored, and if that lookup throws, no instance
      // is created.
      provider=CryptoFactory.j(DsaPrivateParams.Y(m,892,853));
      providerName=m;
    }
    public override String GetProviderName(){
      String s=providerName;
      return s;
    }
    public override IList GetAsymmetricAlgorithms(){
      // The cast happens outside CallMethod's try, so a result that is not an IList throws an
      // unwrapped InvalidCastException, while a null result is returned as null.
      IList c=(IList)CallMethod(provider,"getAsymmetricAlgorithms",null);
      return c;
    }
    public override IList GetHashAlgorithms(){
      IList s=(IList)CallMethod(provider,"getHashAlgorithms",null);
      return s;
    }
    public override IList GetKeyedHashAlgorithms(){
      IList b=(IList)CallMethod(provider,"getKeyedHashAlgorithms",null);
      return b;
    }
    public override IList GetRandomNumberGenerators(){
      IList s=(IList)CallMethod(provider,"getRandomNumberGenerators",null);
      return s;
    }
    public override IList GetSymmetricAlgorithms(){
      IList h=(IList)CallMethod(provider,"getSymmetricAlgorithms",null);
      return h;
    }
    public override AsymmetricAlgorithm GetAsymmetricAlgorithm(String m){
      AsymmetricAlgorithm s=(AsymmetricAlgorithm)CreateInstance(provider,"getAsymmetricAlgorithm",m,"asymmetric algorithm");
      return s;
    }
    public override HashAlgorithm GetHashAlgorithm(String m){
      HashAlgorithm h=(HashAlgorithm)CreateInstance(provider,"getHashAlgorithm",m,"hash algorithm");
      return h;
    }
    public override KeyedHashAlgorithm GetKeyedHashAlgorithm(String m){
      KeyedHashAlgorithm c=(KeyedHashAlgorithm)CreateInstance(provider,"getKeyedHashAlgorithm",m,"keyed hash algorithm");
      return c;
    }
    public override RandomNumberGenerator GetRandomNumberGenerator(String m){
      RandomNumberGenerator a=(RandomNumberGenerator)CreateInstance(provider,"getRandomNumberGenerator",m,"random number generator");
      return a;
    }
    public override SymmetricAlgorithm GetSymmetricAlgorithm(String m){
      SymmetricAlgorithm r=(SymmetricAlgorithm)CreateInstance(provider,"getSymmetricAlgorithm",m,"symmetric algorithm");
      return r;
    }
  }
}
