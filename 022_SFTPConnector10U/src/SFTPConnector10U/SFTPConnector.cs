/*
 * Glue code for a socket client. A connection subclass relays transport events to its owning
 * FirewallSocketClient. A deferred-call holder stores one pending client callback and later runs
 * it under a lock object taken from that client. A stream wrapper reports read progress. Alongside
 * these sit a Digest authentication helper, an address record with a label and an integer flag,
 * and thin generic wrappers around framework calls. The digest helper expects SetCredentials and
 * SetRequest, then ParseChallenge, before BuildHeader yields a header.
 */
namespace SFTPConnector10U
{
using System;
using System.IO;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MelmeTro;
using Microsoft.VisualBasic;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Net;



/// <summary>
/// Each transport callback from TcpConnection is passed unchanged to the FirewallSocketClient given
/// to the constructor; the filter keeps no state of its own beyond that reference.
/// </summary>
internal sealed class SftpFilter : TcpConnection
{
   private SSLSockFilter.SessionState session = new SSLSockFilter.SessionState();
   // Member variables and constructor
   public SftpFilter(FirewallSocketClient mgr, Socket ws, object user): base(mgr, ws, user)
   {
      // Every override below reaches the client through this reference, so it must be set before
      // any callback arrives.
      session.Session = (FirewallSocketClient)mgr;
   }
   public override void SetDescriptor(SftpException2 e)
   {
      session.Session.OnRemoteDisconnect(e);
   }
   public override void SetSource(SftpException2 e)
   {
      session.Session.OnConnectResult(e);
   }
   public override void SetChunk(byte[] dataBlock, bool eof)
   {
      session.Session.t(dataBlock, eof);
   }
   public override void SetTarget(SftpException2 e)
   {
      session.Session.qq(e);
   }
   public override void Commit()
   {
      session.Session.LM();
   }
   public override void SetHeader(int reason, byte[] data)
   {
      session.Session.S(reason, data);
   }

   /// <summary>
   /// Returns the count reader.Read reports, which may be less than count and is zero at the end of
   /// the text.
   /// </summary>
   internal static int ReadBlock<T0>(T0 reader, char[] buffer, int index, int count, short key1, char key2) where T0 : TextReader
   {
      int read = reader.Read(buffer, index, count);
      return read;
   }

   /// <summary>
   /// Groups an input position and length, two byte arrays and a CharLookup; it has no behavior of
   /// its own.
   /// </summary>
   internal sealed class ReadState
   {
      internal ReadState()
      {
      }
      internal int offset;
      internal int count;
      internal byte[] buffer;
      internal byte[] output;
      internal CharLookup codec;
   }
}
/// <summary>
/// Parses a Digest challenge and builds the matching authorization header value, keeping
/// credentials and request details across challenges and a nonce count that rises with each header
/// built.
/// </summary>
internal sealed class DigestAuth
{
   private string qop;
   private string algorithm;
   private string cnonce;
   private string uri;
   private NamespaceEntry.CertRecord challenge;
   /// <summary>
   /// Clears only per-challenge values and sets the algorithm back to MD5, so credentials and the
   /// request survive a new challenge.
   /// </summary>
   public void Reset()
   {
      this.challenge.V = "";
      this.qop = "";
      this.challenge.l = "";
      this.challenge.h = "";
      this.algorithm = "MD5";
      this.cnonce = "";
      this.challenge.k = 0;
   }
   /// <summary>
   /// Also clears the user name, password, method, URI and body set through SetCredentials and
   /// SetRequest.
   /// </summary>
   public void ResetAll()
   {
      this.Reset();
      this.challenge.b = "";
      this.challenge.N = "";
      this.uri = "";
      this.challenge.X = "";
      this.challenge.W = new byte[0];
   }
   /// <summary>
   /// Every field is filled so none is null; the empty algorithm set here becomes MD5 through
   /// ResetAll calling Reset.
   /// </summary>
   public DigestAuth()
   {
      this.challenge.V = "";
      this.qop = "";
      this.challenge.l = "";
      this.challenge.h = "";
      this.algorithm = "";
      this.cnonce = "";
      this.challenge.k = 0;
      this.challenge.b = "";
      this.challenge.N = "";
      this.uri = "";
      this.challenge.X = "";
      this.challenge.W = new byte[0];
      this.ResetAll();
   }
   /// <summary>
   /// The first argument is the user name sent in the header and the second is the password; both
   /// feed the first hash input.
   /// </summary>
   public void SetCredentials(string a, string b)
   {
      this.challenge.b = a;
      this.challenge.N = b;
   }
   /// <summary>
   /// Stores the method, URI and body for the second hash input; a null body becomes an empty array
   /// so auth-int hashing has bytes to convert.
   /// </summary>
   public void SetRequest(string a, string b, byte[] d)
   {
      bool e = false;
      this.challenge.X = a;
      this.uri = b;
      this.challenge.W = d;
      e = this.challenge.W == null;
      if (e)
         this.challenge.W = new byte[0];
   }
   /// <summary>
   /// A missing algorithm defaults to MD5, and a missing realm, nonce or opaque comes back as an
   /// empty string.
   /// </summary>
   public void ParseChallenge(string a)
   {
      this.Reset();
      this.qop = GetParameter(a, "qop");
      this.algorithm = GetParameter(a, "algorithm");
      object parts_;
      int p = 0;
      bool e = this.algorithm.Length == 0;
      if (e)
      {
         this.algorithm = "MD5";
      }
      this.challenge.V = GetParameter(a, "realm");
      this.challenge.l = GetParameter(a, "nonce");
      this.challenge.h = GetParameter(a, "opaque");
      e = this.qop.Length > 0;
      if (e)
      {
         // The server may offer several comma-separated qop values; the first auth or auth-int is
         // kept, and if neither appears qop stays empty and the response omits count, client nonce
         // and qop.
         parts_ = PemCodec.SplitTextTrimmed(this.qop, ",", true);
         this.qop = "";
         for (p = 0; p < ((string[])parts_).Length; p++)
         {
            e = ((string[])parts_)[p]== "auth" || ((string[])parts_)[p] == "auth-int";
            if (e)
            {
               this.qop = ((string[])parts_)[p];
               break;
            }
         }
      }
      // A fresh client nonce is hashed from the challenge values and the current Unix time in
      // milliseconds, and the count restarts so the next header sends 1.
      e = this.qop.Length > 0 && !this.cnonce.StartsWith("*");
      if (e)
      {
         this.cnonce = string.Concat(new object[] { this.qop, this.algorithm, this.challenge.V, this.challenge.l, this.challenge.h, NetworkHelpers.GetUnixTimeMilliseconds() });
         this.cnonce = HashHex(6, this.cnonce);
         this.challenge.k = 0;
      }
   }
   /// <summary>
   /// The first input is user:realm:password, or for MD5-sess its hash followed by nonce and client
   /// nonce; the second is method:uri, plus the body hash for auth-int. The result hashes the first
   /// input's hash, a colon, and nonce, optional count, client nonce and qop, then the second
   /// input's hash.
   /// </summary>
   public string ComputeResponse()
   {
      // HashHex receives 6 when the algorithm starts with MD5 and -1 otherwise.
      int flag_ = -1;
      string cnonce_ = this.cnonce;
      bool e = cnonce_.StartsWith("*");
      // A leading asterisk is removed here and in BuildHeader so both use the same client nonce.
      if (e)
      {
         cnonce_ = cnonce_.Substring(1);
      }
      string ha1p_;
      ha1p_ = "";
      e = this.algorithm.StartsWith("MD5");
      if (e == true)
      {
         flag_ = 6;
         ha1p_ = this.challenge.b + ":" + this.challenge.V + ":" + this.challenge.N;
         e = this.algorithm == "MD5-sess";
         if (e == true)
         {
            ha1p_ = HashHex(flag_, ha1p_) + ":" + this.challenge.l + ":" + cnonce_;
         }
      }
      string ha2_;
      ha2_ = this.challenge.X + ":" + this.uri;
      e = PemCodec.EqualsIgnoreCase(this.qop, "auth-int");
      if (e)
      {
         ha2_ = ha2_ + ":" + HashHex(flag_, PemCodec.BytesToUtf8Text(this.challenge.W));
      }
      string result_;
      result_ = "";
      result_ = this.challenge.l + ":";
      e = this.qop.Length > 0;
      if (e)
      {
         // This count must equal the nc value BuildHeader has just written, which is why
         // BuildHeader increments it before calling this method.
         result_ = result_ + PemCodec.BytesToUtf8Text(PemCodec.IntToBytes(8, PemCodec.EncodeFixedBytes(this.challenge.k, 4))) + ":" + cnonce_ + ":" + this.qop + ":";
      }
      result_ = result_ + HashHex(flag_, ha2_);
      result_ = HashPair(flag_, HashHex(flag_, ha1p_), result_);
      return result_;
   }
   /// <summary>
   /// Returns an empty string until both a user name and a nonce are known.
   /// </summary>
   public string BuildHeader()
   {
      string result_ = "";
      bool e = this.challenge.b.Length != 0 && this.challenge.l.Length != 0;
      if (e == false)
      {
         result_ = "";
      }
      else
      {
         StringBuilder digest = new StringBuilder("Digest username=\"" + this.challenge.b + "\"");
         digest.Append(", realm=\"" + this.challenge.V + "\"");
         e = this.qop.Length > 0;
         if (e)
         {
            digest.Append(", qop=\"" + this.qop + "\"");
         }
         digest.Append(", algorithm=\"" + this.algorithm + "\"");
         digest.Append(", uri=\"" + this.uri + "\"");
         digest.Append(", nonce=\"" + this.challenge.l + "\"");
         int pos_ = 8;
         // The count is incremented before use, so the first header after ParseChallenge carries
         // 1, the next 2, and ComputeResponse below reads the same incremented value.
         digest.Append(", nc=" + PemCodec.BytesToUtf8Text(PemCodec.IntToBytes(pos_, PemCodec.EncodeFixedBytes(this.challenge.k += 1, 4))));
         string index_ = this.cnonce;
         e = index_.StartsWith("*");
         if (e)
         {
            index_ = index_.Substring(1);
         }
         digest.Append(", cnonce=\"" + index_ + "\"");
         digest.Append(", response=\"" + this.ComputeResponse() + "\"");
         e = this.challenge.h.Length > 0;
         if (e)
         {
            digest.Append(", opaque=\"" + this.challenge.h + "\"");
         }
         result_ = digest.ToString();
      }
      return result_;
   }
   /// <summary>
   /// Finds the first occurrence of name= and returns its value without surrounding quotes, or an
   /// empty string when the name is absent.
   /// </summary>
   static private string GetParameter(string a, string b)
   {
      int begin_ = 0;
      int end_ = -1;
      int inside_ = 0;
      begin_ = a.IndexOf(b + "=");
      bool e = begin_ == -1;
      if (e)
         return "";
      begin_ = begin_ + b.Length + 1;
      e = a[begin_]== '"';
      if (e)
      {
         begin_++;
         inside_ = inside_ + 1;
      }
      int i2_;
      // inside_ rises at an opening quote and falls at each later quote, so a comma ends the value
      // only outside quotes, and the loop stops at the first such comma.
      for (i2_ = begin_; end_ == -1 && i2_ < a.Length; i2_++)
      {
         switch (a[i2_])
         {
            case ',':
               e = inside_ == 0;
               if (e)
               {
                  end_ = i2_;
               }
               // Drops a closing quote before the comma: for realm="x", nonce="abc" and name
               // realm, begin points at x, the quote after x returns inside_ to 0, and the comma
               // sets end_, which moves back onto that quote.
               e = end_ > 0 && a[end_ - 1] == '"';
               if (e)
               {
                  end_--;
               }
               break;
            case '"':
               inside_--;
               break;
         }
      }
      e = end_ == -1;
      if (e)
      {
         // A value with no comma after it runs to the end of the header, less a closing quote.
         end_ = a.Length;
         e = end_ > begin_ && a[end_ - 1] == '"';
         if (e)
         {
            end_--;
         }
      }
      return PemCodec.Substring(a, begin_, end_);
   }
   /// <summary>
   /// Encodes the text as UTF-8, passes it through PemCodec.IntToBytes with the given selector and
   /// then with 8, and decodes the result as UTF-8 text.
   /// </summary>
   static private string HashHex(int a, string b)
   {
      byte[] temp_;
      temp_ = PemCodec.EncodeUtf8(b);
      temp_ = PemCodec.IntToBytes(a, temp_);
      temp_ = PemCodec.IntToBytes(8, temp_);
      string tmp_ = PemCodec.BytesToUtf8Text(temp_);
      return tmp_;
   }

   /// <summary>
   /// Joins the two strings with a colon and runs them through HashHex, the last step of
   /// ComputeResponse.
   /// </summary>
   static private string HashPair(int a, string b, string d)
   {
      string tmp_ = HashHex(a, b + ":" + d);
      return tmp_;
   }
}
/// <summary>
/// Holds at most one deferred callback for a FirewallSocketClient: each setter stores its arguments
/// and a nonzero code, replacing any code not yet run, and Invoke later dispatches that code to a
/// client method.
/// </summary>
internal sealed class AsyncOperation
{
   private FirewallSocketClient client;
   private int pending;
   private object userState;
   private byte[] buffer;
   private string name;
   private string text;
   private Sha224Hasher.HashRecord record;

   internal AsyncOperation(FirewallSocketClient e)
   {
      this.client = e;
      // The lock object comes from the client, so Invoke runs its callback while holding that
      // object's lock.
      this.record.Data = e.ks;
   }
   internal void SetException(SftpException2 e)
   {
      this.pending = 4;
      this.record.Kind = e;
   }
   internal void SetStatus(string j, SftpException2 e)
   {
      this.pending = 7;
      this.record.Label = j;
      this.record.Kind = e;
   }
   internal void SetResponse(SftpException2 e)
   {
      this.pending = 5;
      this.record.Kind = e;
   }
   internal void SetSendData(byte[] j, string z, string m, string d, bool[] V)
   {
      this.pending = 3;
      this.buffer = j;
      this.record.Tag = z;
      this.name = m;
      this.text = d;
      this.record.Flags = V;
   }
   internal void SetText(string d)
   {
      this.pending = 2;
      this.text = d;
   }
   /// <summary>
   /// Also drops the extra data and user state, so nothing from an earlier call is carried into
   /// this one.
   /// </summary>
   internal void SetFailure(SftpException2 a)
   {
      this.pending = 8;
      this.record.Kind = a;
      this.record.Extra = null;
      this.userState = null;
   }
   /// <summary>
   /// The code is read and zeroed inside the lock before dispatching, so a callback that stores a
   /// new code keeps it. Zero or an unmatched code dispatches nothing but still reaches the
   /// MimeTypeTable call.
   /// </summary>
   internal void Invoke()
   {
      int temp_;
      object se_;
      Monitor.Enter(se_ = this.record.Data);
      try
      {
         temp_ = this.pending;
         this.pending = 0;
         switch (temp_)
         {
            case 2:
               this.client.ql(text);
               break;
            case 3:
               this.client.u(this.buffer, this.record.Tag, this.name, this.text, this.record.Flags);
               break;
            case 6:
               this.client.C(this.record.Kind, this.record.Extra, this.userState);
               break;
            case 8:
               this.client.OnSslHandshakeDone(this.record.Kind);
               break;
            case 4:
               this.client.CloseConnection(this.record.Kind);
               break;
            case 7:
               this.client.s(this.record.Label, this.record.Kind);
               break;
            case 5:
               this.client.OnConnectFailed(this.record.Kind);
               break;
         }
         MimeTypeTable.B(this.record.Data);
      }
      finally
      {
         // The lock is released even when a callback throws.
         Monitor.Exit(se_);
      }
   }
   /// <summary>
   /// True when no code waits, either because none was set or because Invoke has taken it.
   /// </summary>
   internal bool IsIdle()
   {
      bool result = (this.pending == 0);
      return result;
   }
   /// <summary>
   /// Returns the span's total hours as a fractional value.
   /// </summary>
   internal static double ToHours(ref TimeSpan a, char b, int c)
   {
      double d = a.TotalHours;
      return d;
   }
}
/// <summary>
/// Stores a label, an address, a string value and an integer flag; Equals and GetHashCode use only
/// the address and flag, so entries differing in label or value compare equal.
/// </summary>
internal sealed class NamedAddress: SessionBase
{
  private string address;
  private string value;
  private AesEncryptor.StateHolder state;
   public NamedAddress(): this("", "", "", 0)
  {
  }
   public NamedAddress(string p, string n, string o, int q): base()
  {
    this.state = new AesEncryptor.StateHolder();
    this.Label = "";
    this.address = "";
    this.value = "";
    this.state.J = 0;
    this.Label = p;
    this.address = n;
    this.value = o;
    this.state.J = q;
  }
   public string GetName()
  {
    var i = this.address;
    return i;
  }
   public string GetValue()
  {
    var d = this.value;
    return (string)d;
  }
   public int GetFlags()
  {
    var w = this.state.J;
    return w;
  }
   /// <summary>
   /// With label Ops and address x the result is "Ops" &lt;x&gt;; an empty label gives just x.
   /// </summary>
   public string FormatAddress()
  {
    string n;
    if (this.Label.Length > 0)
    {
      n = "\"" + this.Label + "\" <" + this.address + ">";
    }
    else
    {
      n = this.address;
    }
    var f = n;
    return f;
  }
  public override bool Equals(object p)
  {
    if (p is NamedAddress)
    {
      var x = (NamedAddress)p;
      return this.address == x.GetName() && this.state.J == x.GetFlags();
    }
    else
    {
      return false;
    }
  }
   /// <summary>
   /// XORs the address hash with the flag, the same fields Equals compares, so equal entries hash
   /// alike.
   /// </summary>
   public override int GetHashCode()
  {
    var p = (this.address == null ? 0 : this.address.GetHashCode()) ^ this.state.J;
    return p;
  }
  public override object Clone()
  {
    var p = this.MemberwiseClone();
    return p;
  }

   /// <summary>
   /// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold the
   /// lock on p.
   /// </summary>
   internal static void Unlock<T0>(T0 p, int n, short q)
  {
    System.Threading.Monitor.Exit((object)p);
  }

  /// <summary>
  /// The format must be a string; a format item beyond {2} makes string.Format throw
  /// FormatException.
  /// </summary>
  internal static string FormatText<T0, T1, T2, T3>(T2 format, T3 arg0, T0 arg1, T1 arg2, int key1, char key2) where T2 : class
  {
    string temp_;
    temp_ = string.Format((string)(object)format, (object)arg0, (object)arg1, (object)arg2);
    return temp_;
  }
  /// <summary>
  /// The collection indexer throws ArgumentOutOfRangeException for an index outside the matches.
  /// </summary>
  internal static global::System.Text.RegularExpressions.Match GetMatch<T0>(T0 collection, int index, int key1, int key2) where T0 : System.Text.RegularExpressions.MatchCollection
  {
    System.Text.RegularExpressions.Match result = collection[index];
    return result;
  }
}
/// <summary>
/// Wraps another ChainedStream, counts bytes as they are read, and reports progress to the
/// MimeEncoder2 scaled into the range given by the constructor's two ints.
/// </summary>
internal sealed class ProgressStream: ChainedStream
{
   private ChainedStream inner;
   private long total;
   private long position;
   private MimeEncoder2 encoder;
   private SftpException.ParseState progress;
   internal ProgressStream(ChainedStream b, long c, int k, int l, MimeEncoder2 n, object t): base()
   {
      this.progress = new SftpException.ParseState();
      this.position = 0L;
      this.progress.StartOffset = 0L;
      this.inner = b;
      this.total = c;
      this.progress.LineIndex = k;
      this.progress.ColumnIndex = l;
      this.encoder = n;
      this.Tag = t;
      // Reports are spaced by total over the range width: total 1000 with range 0 to 100 gives a
      // report past every 10 bytes, and an empty or reversed range uses one per million bytes.
      this.progress.EndOffset = (long)(l > k ? this.total / ((long)(l - k)) : 1000000L);
   }
   /// <summary>
   /// Once more than one step has passed since the last report, reports range start plus position
   /// times width over total, under the lock on Tag. With 11 bytes read in the example: 0 +
   /// 11*100/1000 = 1. A zero total skips the report but still moves the mark.
   /// </summary>
   private void Advance(int b)
   {
      this.position += (long)(b);
      if ((long)(this.position - this.progress.StartOffset) > this.progress.EndOffset)
      {
         object se_;
         Monitor.Enter(se_ = this.Tag);
         try
         {
            if (this.total != 0L)
            {
               this.encoder.NotifyProgress(this.progress.LineIndex + (int)(this.position * (this.progress.ColumnIndex - this.progress.LineIndex) / this.total));
            }
            this.progress.StartOffset = this.position;
         }
         finally
         {
            Monitor.Exit(se_);
         }
      }
   }
   public override int ReadByte()
   {
      int num = this.inner.ReadByte();
      this.Advance(1);
      int result_ = num;
      return result_;
   }
   public override int Read(byte[] b)
   {
      int num = this.inner.Read(b);
      this.Advance(num);
      int result_ = num;
      return result_;
   }
   public override int ReadBlock(byte[] b, int c, int k)
   {
      int num = this.inner.ReadBlock(b, c, k);
      this.Advance(num);
      int result_ = num;
      return result_;
   }
   /// <summary>
   /// The position grows by the seek argument, not by the value the inner stream returns, and no
   /// progress report is made here.
   /// </summary>
   public override long Seek(long b)
   {
      long num = this.inner.Seek(b);
      this.position += (long)(b);
      long result_ = num;
      return result_;
   }
   public override void Flush()
   {
      this.inner.Flush();
   }

   /// <summary>
   /// Copies c into the request's ContentLength.
   /// </summary>
   internal static void ConfigureRequest<T0>(T0 b, long c, int k, short l) where T0 : WebRequest
   {
      b.ContentLength = c;
   }
}
}
