/*
 * Declares the signing, verification and key import/export members a DSA-style algorithm must
 * provide, and creates its one supported implementation by name. Its static helpers forward to a
 * stream write, a number parse and a socket control call.
 */
using System.IO;
using System.Security.Cryptography;

namespace shared30l {
  internal abstract class DsaAlgorithm:AsymmetricAlgorithm{
    public abstract byte[] CreateSignature(byte[] m);
    public abstract DSAParameters ExportParameters(bool m);
    public abstract void ImportParameters(DSAParameters m);
    public abstract bool VerifySignature(byte[] m,byte[] r);
    public static AsymmetricAlgorithm Create(){
      AsymmetricAlgorithm s=DsaAlgorithm.CreateByName("DSA");
      return s;
    }
    public static AsymmetricAlgorithm CreateByName(string m){
      AsymmetricAlgorithm a;
      // A name that passes StringChecks.p yields a new DsaImplementation, and any other name
      // throws, so Create fails only if "DSA" itself does not pass.
      if(StringChecks.p(m,"DSA",837,806)){
        a=new DsaImplementation();
      }else{
        throw new CryptographicException("DSA implementation "+m+" is not supported.");
      }
      return a;
    }
    public override void FromXmlString(string K){
    }
    public override string ToXmlString(bool K){
      string A="";
      return A;
    }
    protected DsaAlgorithm(){
    }
    internal static void WriteToStream(Stream a,byte[] b,int o,int w,int x,int y){
      a.Write(b,o,w);
    }
    internal static long ParseAsLong(string a,int b,int o){
      // Uses long.Parse when b XOR o is 90 (for example b=0, o=90), and otherwise hands the string
      // to MelmeTro.DortaRo.GetAsLong.
      if((o^b)==90){
        return long.Parse(a);
      }
      return MelmeTro.DortaRo.GetAsLong(a);
    }
    internal static int ControlSocket(System.Net.Sockets.Socket a,int b,byte[] o,byte[] w,int x,int y){
      // Returns the count of output bytes that Socket.IOControl reports.
      return a.IOControl(b,o,w);
    }
  }
}
