using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
using System.Text.RegularExpressions;


namespace HttpOpsl {
  internal sealed class CertificateUtils : AsnVersion {
    public CertificateUtils() {
    }
    internal static System.IntPtr ResolveNextChain(System.IntPtr e, int f, int i) {
      System.IntPtr m = nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChain(e);
      return m;
    }
    internal static void SignCertificate(System.IntPtr e, int f, nsoftware.Sys.Internal.Public.CERT_INFO i, nsoftware.Sys.Internal.Public.CRYPT_ALGORITHM_IDENTIFIER l, byte[] m, ref int n, int o, int p) {
      nsoftware.Sys.Internal.Public.CertMgrLib.CryptSignAndEncodeCertificate(e, f, i, l, m, ref n);
    }
    internal static byte[] ReadFileBytes<T0>(T0 e, int f, int i) where T0 : class {
      System.Array m = File.ReadAllBytes((string)(object)e);
      return (byte[])(object)m;
    }
    internal sealed class DataBlock {
      internal int Offset;
      internal int Length;
      internal byte[] Data;
      internal DataBlock() {
      }
    }
    internal sealed class RegexPattern {
      internal System.Text.RegularExpressions.RegexOptions Options;
      internal string Pattern;
      internal RegexPattern() {
      }
    }
  }
  internal sealed class ChannelSettings : Asn1Container {
    public ChannelSettings() {
      th = 160;
    }
  }
  internal sealed class ContextHandshake : AsnElement {
    internal CertificateUtils CertUtils = new CertificateUtils();
    internal CertificateNameSequence Codec = new CertificateNameSequence();
    internal ChannelSettings Settings = new ChannelSettings();
    internal DigestAlgorithmIdentifier Verifier = new DigestAlgorithmIdentifier();
    internal CertificateUtilities Encoder = new CertificateUtilities();
    public ContextHandshake() {
      th = 48;
    }
    public override void Encode(BerReader e) {
      object i = new BerReader();
      CertUtils.T(i as BerReader);
      Codec.Encode(i as BerReader);
      this.Verifier.T(i as BerReader);
      Encoder.T((BerReader)i);
      ((BerReader)i).SetLength(th);
      e.WriteEncodedChunk(((BerReader)i).EncodeChunk());
    }
    protected internal override int Decode(byte[] e, int i) {
      i = CertUtils.x(e, i);
      int m;
      bool n = CertUtils.a;
      if (!n) {
        m = i;
      }
      else {
        n = CertUtils.b != 0;
        if (!n) {
          i = Codec.x(e, i);
          n = Codec.a;
          if (!n) {
            return i;
          }
        }
        else {
          n = CertUtils.b != 2;
          if (!n) {
            i = Settings.x(e, i);
            n = Settings.a;
            if (!n) {
              return i;
            }
          }
        }
        i = Verifier.x(e, i);
        n = Verifier.a;
        if (!n) {
          m = i;
        }
        else {
          i = Encoder.x(e, i);
          n = Encoder.a;
          if (!n) {
            m = i;
          }
          else {
            i = j(e, i);
            m = i;
          }
        }
      }
      return m;
    }
    internal static int ReadHashSize<T0>(T0 e, char i, short m) where T0 : System.Security.Cryptography.HashAlgorithm {
      int o = e.HashSize;
      return o;
    }
    internal static void ResolveMacProxy<T0>(T0 e, ref string i, ref int m, short n, char o) where T0 : class {
      nsoftware.Sys.Internal.Public.CFLib.GetMacProxy((string)(object)e, ref i, ref m);
    }
    internal static string QueryContextNames<T0>(T0 e, short i, short m) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
      System.Collections.IEnumerable o = nsoftware.Sys.Internal.Public.SystemNTLM.QueryContextAttrNames((nsoftware.Sys.Internal.Public.SecHandle)e);
      return (object)o as string;
    }
    internal static System.Security.Cryptography.ICryptoTransform CreateTransform<T0>(T0 e, char i, int m) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
      object o = e.CreateEncryptor();
      return o as System.Security.Cryptography.ICryptoTransform;
    }
    internal static int ReadErrorCode<T0>(T0 e, short i, int m) where T0 : System.Runtime.InteropServices.ExternalException {
      int o = e.ErrorCode;
      return o;
    }
    internal static nint FindIssuer<T0, T1>(nint e, T0 i, T1 m, char n, short o) where T0 : class where T1 : class {
      nint q = CertLib.FindCertIssuer(e, (string)(object)i, (string)(object)m);
      return q;
    }
  }
  internal sealed class MessageDecryptor : CharBuffer {
    public MessageDecryptor() {
    }
    internal static byte[] DecryptPayload<T0>(T0 e, byte[] i, int l, ref bool m, short n, int o) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
      System.Array q = SystemNTLM.DecryptMessage((nsoftware.Sys.Internal.Public.SecHandle)e, i, l, ref m);
      return (byte[])(object)q;
    }
  }
  internal sealed class RdnSequence : Asn1Collection {
    public RdnSequence() {
      th = 49;
    }
    public override void Encode(BerReader e) {
      object i = new BerReader();
      for (int l = 0; l < this.x.G(); l++) {
        bool m = this.x.N(l) is ContextHandshake;
        if (!m) {
          throw new HttpOpsException(222, "Type validation error in RDNSequence.");
        }
        ((ContextHandshake)this.x.N(l)).WriteTo((BerReader)i);
      }
      (i as BerReader).SetLength(th);
      e.WriteEncodedChunk(((BerReader)i).EncodeChunk());
    }
    protected internal override AsnElement CreateChild() {
      object e = new ContextHandshake();
      return e as AsnElement;
    }
    internal sealed class IndexedItem {
      internal Http2Session Item;
      internal int Index;
      internal IndexedItem() {
      }
    }
    internal sealed class EncodingState {
      internal HeaderInfo Header;
      internal int Offset;
      internal int Position;
      internal bool IsFinal;
      internal int Length;
      internal bool IsEncoded;
      internal bool IsOpen;
      internal char Separator;
      internal bool IsReady;
      internal bool IsClosed;
      internal bool IsValid;
      internal bool IsLocked;
      internal bool IsDirty;
      internal bool IsReversed;
      internal ContextInfo Context;
      internal EncodingState() {
      }
    }
  }
  internal sealed class SequencePipeline : AsnElement {
    internal AsnSetField Store;
    internal CertificateUtils Helper = new CertificateUtils();
    internal RdnSequence Rdn = new RdnSequence();
    public SequencePipeline() {
      th = 48;
      this.Store = new AsnSetField();
    }
    public SequencePipeline(ChunkWriter e) {
      th = 48;
      this.Store = new AsnSetField(e);
    }
    public override void Encode(BerReader e) {
      object f = new BerReader();
      Helper.T(f as BerReader);
      Rdn.WriteTo(f as BerReader);
      Store.T(f as BerReader);
      (f as BerReader).SetLength(th);
      e.WriteEncodedChunk(((BerReader)f).EncodeChunk());
    }
    protected internal override int Decode(byte[] e, int f) {
      f = Helper.x(e, f);
      int i;
      bool l = Helper.a;
      if (!l) {
        i = f;
      }
      else {
        f = Rdn.x(e, f);
        l = Rdn.a;
        if (!l) {
          i = f;
        }
        else {
          f = Store.x(e, f);
          l = Store.a;
          if (!l) {
            i = f;
          }
          else {
            f = j(e, f);
            i = f;
          }
        }
      }
      return i;
    }
    internal static int AddUnique<T0, T1>(T1 e, T0 f, short i, char l) where T1 : System.Collections.ArrayList {
      int n = e.IndexOf((object)f);
      if (n < 0) {
        n = e.Add((object)f);
      }
      return n;
    }
  }
  internal sealed class ChainedStage : AsnElement {
    internal AsnElement Inner = null;
    public ChainedStage() {
      th = 160;
    }
    public ChainedStage(int e) {
      th = e;
    }
    public override void Encode(BerReader e) {
      object f = new BerReader();
      Inner.T((BerReader)f);
      ((BerReader)f).SetLength(th);
      e.WriteEncodedChunk(((BerReader)f).EncodeChunk());
    }
    public override int x(byte[] e, int f) {
      int i;
      bool l = !a;
      if (!l) {
        i = f;
      }
      else {
        f = base.x(e, f);
        if (Inner == null) {
          Inner = new AsnElement();
        }
        f = Inner.x(e, f);
        l = Inner.a;
        if (!l) {
          i = f;
        }
        else {
          f = j(e, f);
          i = f;
        }
      }
      return i;
    }
    public int ChainTo(byte[] e, int f, AsnElement i) {
      f = base.x(e, f);
      int l;
      if (Inner == null) {
        Inner = i;
      }
      f = Inner.x(e, f);
      bool m = Inner.a;
      if (!m) {
        l = f;
      }
      else {
        f = j(e, f);
        l = f;
      }
      return l;
    }
    protected internal override int Decode(byte[] e, int f) {
      int i = f;
      return i;
    }
    internal static string ConvertToString<T0>(ref ushort e, T0 f, char i, int l) where T0 : class {
      return e.ToString((string)(object)f);
    }
  }
  internal sealed class BufferedStage : Asn1Container {
    internal ChunkWriter Sink = null;
    internal int Consumed = 0;
    public BufferedStage() {
      th = 4;
    }
    public BufferedStage(ChunkWriter e) {
      th = 4;
      Sink = e;
      Consumed = 0;
    }
    public override void Encode(BerReader e) {
      object f;
      bool i = !(g.Length == 0);
      if (!i) {
        f = new BerReader();
        ((BerReader)f).SetStrictMode(false);
        (f as BerReader).SetLength(th | 32);
        e.WriteEncodedChunk((f as BerReader).EncodeChunk());
      }
      else {
        base.Encode(e);
      }
    }
    protected internal override int Decode(byte[] e, int f) {
      int i;
      object m;
      int n, o;
      if (tq) {
        while (!a) {
          N = false;
          i = u(e, f);
          tq = true;
          if (a) {
            break;
          }
          if (!N) {
            N = true;
            return f;
          }
          if (tn <= 0 || !(i + D < e.Length)) {
            return f;
          }
          if (Sink != null) {
            Sink.W(e, i, D);
          }
          else {
            m = CertificateCodec.CopyOrEmptyBytes(g);
            g = new byte[((byte[])m).Length + D];
            DateTimeUtility.CopyArray(m as byte[], 0, g, 0, (m as byte[]).Length);
            DateTimeUtility.CopyArray(e, i, g, ((byte[])m).Length, D);
          }
          f = i + D;
        }
      }
      else if (N && f + D <= e.Length) {
        if ((tn & 32) == 32) {
          n = f + D;
          while (!a && f < n) {
            N = false;
            i = u(e, f);
            if (a || i > n) {
              break;
            }
            if (!N) {
              N = true;
              break;
            }
            if (tn <= 0 || i + D > e.Length) {
              break;
            }
            if (Sink != null) {
              Sink.W(e, i, D);
            }
            else {
              m = CertificateCodec.CopyOrEmptyBytes(g);
              g = new byte[((byte[])m).Length + D];
              DateTimeUtility.CopyArray(m as byte[], 0, g, 0, (m as byte[]).Length);
              DateTimeUtility.CopyArray(e, i, g, ((byte[])m).Length, D);
            }
            f = i + D;
          }
          a = true;
          return n;
        }
        if (Sink != null) {
          Sink.W(e, f, D);
        }
        else {
          g = CertificateCodec.Slice(e, f, D);
        }
        f += D;
      }
      else {
        if (!N || Sink == null) {
          return f;
        }
        o = ClampHelper.L(D - Consumed, e.Length - f, 55, 'U');
        Sink.W(e, f, o);
        f += o;
        Consumed += o;
        if (Consumed < D) {
          return f;
        }
      }
      f = j(e, f);
      return f;
    }
    internal static char[] ConvertToChars<T0>(T0 e, int f, short i) where T0 : class {
      object n = ((string)(object)e).ToCharArray();
      return (char[])n;
    }
  }
}
