/*
 * Carries a DSA public value and its p, q, g parameters, set once in the constructor and read back
 * through getters; CreateKeyEncoder accepts this spec type.
 */
namespace EltaFen{internal sealed class DsaPublicKeySpec:IKeySpec{private BigNumber publicValue;private CharAccessor.KeyPairBuffer keyParts;
public DsaPublicKeySpec(BigNumber y,BigNumber p,BigNumber q,BigNumber g){
// p, q and g land in KeyPairBuffer slots k, Q and c, which GetP, GetQ and GetG read back.
keyParts=new CharAccessor.KeyPairBuffer();publicValue=null;keyParts.k=null;keyParts.Q=null;keyParts.c=null;publicValue=y;keyParts.k=p;keyParts.Q=q;keyParts.c=g;}
public BigNumber GetPublicValue(){
return publicValue;}public BigNumber GetP(){return keyParts.k as BigNumber;}public BigNumber GetQ(){return keyParts.Q as BigNumber;}public BigNumber GetG(){return keyParts.c as BigNumber;}internal
sealed class SpecData{internal int Length;internal string Label;internal ObjectList Descriptor;}}}
