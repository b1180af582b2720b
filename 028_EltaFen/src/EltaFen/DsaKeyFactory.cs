/*
 * DsaKeyFactory turns key specs into DSA key objects. CreateKeyFormatter accepts only a
 * KeyQuadSpec and builds a DsaPublicKey from it: the first part is the public value, and the next
 * three are the prime, subprime and generator. CreateKeyEncoder accepts only a DsaPublicKeySpec
 * and builds a DsaPublicKeyInfo from it. Either method throws System.Exception for any other spec
 * type. Both nested key classes keep p, q and g in a DsaParameters holder. Their Encode methods
 * write an algorithm sequence holding the DSA object identifier and the p, q, g integers.
 * DsaPublicKey then adds the key value as a bit string (tag 3). DsaPublicKeyInfo instead writes
 * integer 0 first and adds the value as an octet string (tag 4). Hash codes come from the base
 * class.
 */
namespace EltaFen{internal sealed class DsaKeyFactory:PrivateKeyProvider{internal DsaKeyFactory():base(null){}internal DsaKeyFactory(string keyName):
base(keyName){}public override DsaKeyMaterial CreateKeyFormatter(IKeySpec b){var d=0;d=(b is KeyQuadSpec)?0:1;if(d!=0){throw new System.Exception("KeySpec must be a DSA public key spec.");
}else{return new DsaKeyFactory.DsaPublicKey((KeyQuadSpec)b);}}public override IKeyEncoder CreateKeyEncoder(IKeySpec b){var d=0;d=(b is DsaPublicKeySpec)?0:1;if(d!=0){throw new System.Exception(
"KeySpec must be a DSA public key spec.");}else{return new DsaKeyFactory.DsaPublicKeyInfo((DsaPublicKeySpec)b);}}private sealed class DsaParameters:FileMetadata{private BigNumber prime;private
BigNumber generator;private ZipFileWriter.HolderState subprimeHolder;internal DsaParameters(BigNumber p,BigNumber q,BigNumber g){subprimeHolder=new ZipFileWriter.HolderState();this.prime=null;subprimeHolder.State=null;generator=null;this.prime=p;subprimeHolder.State=q;generator=
g;}public BigNumber GetPrime(){return prime;}public BigNumber GetSubprime(){return subprimeHolder.State as BigNumber;}public BigNumber GetGenerator(){return generator;}}private sealed class DsaPublicKey:DsaKey,km,
DsaKeyMaterial,IKeyBase{private BigNumber publicValue;private PostBackEventArgs.EngineHolder parameters;internal DsaPublicKey(KeyQuadSpec spec){parameters=new PostBackEventArgs.EngineHolder();publicValue=null;parameters.Engine=null;publicValue=spec.GetKeyA();var e=new DsaKeyFactory.DsaParameters(
spec.GetKeyB(),spec.GetKeyC(),spec.GetKeyD());parameters.Engine=e as FileMetadata;}public BigNumber GetPublicValue(){return publicValue;}public FileMetadata GetParameters(){return parameters.Engine as FileMetadata;}public byte[] Encode(){var b=new
BerStream();b.WriteRawBytesWithTag(parameters.Engine.GetPrime().dl(),2);b.WriteRawBytesWithTag(parameters.Engine.GetSubprime().dl(),2);b.WriteRawBytesWithTag(parameters.Engine.GetGenerator().dl(),2);var d=b.FinalizeEncoding() as byte[];b=
new BerStream();b.WriteOid("1.2.840.10040.4.1");b.WriteRawBytesWithTag(d,48);var e=b.FinalizeEncoding() as byte[];b=new BerStream();b.WriteRawBytesWithTag(publicValue.dl(
),2);var f=b.FinalizeEncoding() as byte[];var i=new byte[f.Length+1];AttributeValueSet.s<System.Array,System.Array>(f,0,i,1,
f.Length,635,616);f[0]=0;b=new BerStream();b.WriteRawBytesWithTag(e,48);b.WriteRawBytesWithTag(i,3);b.MarkAsSequence(
);var j=b.FinalizeEncoding() as byte[];return j;}public override int GetHashCode(){var b=base.GetHashCode();return b;
}public override bool Equals(object b){if(!(b is DsaKey)){
// Any DsaKey can compare equal, whatever its concrete class. Its parameters are cast to
// FileMetadata, and the prime, subprime and generator are then compared in that order, followed by
// the public value. The && chain stops at the first mismatch, so later getters are not called.
return false;}var other=(DsaKey)b;object i=other.GetParameters();return(RSBTemplatePanel.ObjectsEqual<object,object>(((FileMetadata)i).GetPrime(),parameters.Engine.GetPrime(),449,429)&&RSBTemplatePanel.ObjectsEqual<
object,object>(((FileMetadata)i).GetSubprime(),parameters.Engine.GetSubprime(),512,620))&&RSBTemplatePanel.ObjectsEqual<object,object>(((FileMetadata)i).GetGenerator(),parameters.Engine.GetGenerator(),419,463)&&other.GetPublicValue().Equals((
object)publicValue);}}private sealed class DsaPublicKeyInfo:kP,km,IKeyEncoder,IKeyBase{private LocalFileService.FileServiceState state;internal DsaPublicKeyInfo(DsaPublicKeySpec spec){state=new LocalFileService.FileServiceState();state.Handle=null;
// The public value goes into state.Handle and the p, q, g triple is wrapped in DsaParameters in
// state.Metadata. The getters, Equals and Encode all read back these two slots.
state.Metadata=null;var f=spec.GetPublicValue();state.Handle=f;var i=new DsaKeyFactory.DsaParameters(spec.GetP(),spec.GetQ(),spec.GetG());state.Metadata=i as FileMetadata;}public BigNumber GetPublicValue(){return state.Handle as BigNumber;
}public FileMetadata GetParameters(){return state.Metadata as FileMetadata;}public byte[] Encode(){var b=new BerStream();b.WriteRawBytesWithTag(state.Metadata.GetPrime().dl(),2);b.WriteRawBytesWithTag(state.Metadata.GetSubprime().dl(),2);b
.WriteRawBytesWithTag(state.Metadata.GetGenerator().dl(),2);var d=b.FinalizeEncoding() as byte[];b=new BerStream();b.WriteOid("1.2.840.10040.4.1");b.WriteRawBytesWithTag(d,48);var e=
b.FinalizeEncoding() as byte[];b=new BerStream();b.WriteRawBytesWithTag(state.Handle.dl(),2);var f=b.FinalizeEncoding() as byte[];b=new BerStream();b.WriteIntegerValue(0);b.WriteRawBytesWithTag(e,48);b.WriteRawBytesWithTag(f,4);b.MarkAsSequence();var i=b.FinalizeEncoding() as byte[];return i;}public override int
GetHashCode(){var b=base.GetHashCode();return b;}public override bool Equals(object b){if(!(b is kP)){return false;}var other=
(kP)b;object i=other.GetParameters();return(RSBTemplatePanel.ObjectsEqual<
object,object>(((FileMetadata)i).GetPrime(),state.Metadata.GetPrime(),192,172)&&RSBTemplatePanel.ObjectsEqual<object,object>(((FileMetadata)i).GetSubprime(),state.Metadata.GetSubprime(),591,547))&&RSBTemplatePanel.ObjectsEqual<object,object>((
(FileMetadata)i).GetGenerator(),state.Metadata.GetGenerator(),183,219)&&other.GetPublicValue().Equals((object)state.Handle);}}}}
