/*
 * Declares a sealed subclass of TarEntry whose constructors only pass their arguments to the
 * matching base constructors, plus three nested types that hold fields and have no behavior of
 * their own: CommandState, ReaderScope and the ParameterSpec struct.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Net.Sockets;
using System.Net.Mail;
using MelmeTro;
using System.Windows.Forms;

namespace EltaFen {
internal sealed class ProviderConnection : TarEntry {
  public ProviderConnection() {
  }
  public ProviderConnection(string name) : base(name) {
  }
  public ProviderConnection(string name, string value) : base(name, value) {
  }
  public ProviderConnection(string name, StreamAdapter2 stream) : base(name, stream) {
  }
  /// <summary>
  /// Each field keeps its default (zero, null or false) until some caller assigns it, since the
  /// constructor sets nothing.
  /// </summary>
  internal sealed class CommandState {
    internal int Index;
    internal byte[] Buffer;
    internal int Length;
    internal string Text;
    internal ByteBuffer3 Context;
    internal bool IsOpen;
    internal DeferredCall Session;
    internal StreamAdapter2 Owner;
    internal bool IsCompleted;
    internal CryptoConstants Options;
    internal Certificate Cursor;
    internal bool IsReady;
    internal SecureLogger Transaction;
    internal Bh Schema;
    internal CommandState() {
    }
  }
  /// <summary>
  /// The reader, command and holder all start null, so code reading them must expect unset values.
  /// </summary>
  internal sealed class ReaderScope {
    internal System.Data.Common.DbDataReader Reader;
    internal System.Data.Common.DbCommand Command;
    internal ObjectList Holder;
    internal ReaderScope() {
    }
  }
  /// <summary>
  /// Auto layout lets the runtime reorder fields, so this struct cannot be marshaled to unmanaged
  /// code.
  /// </summary>
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
  internal struct ParameterSpec {
    internal string ParameterName;
    internal System.Data.DbType ParameterDbType;
    internal System.Data.DbType SourceDbType;
    internal bool IsNullable;
    internal System.Data.DataRowVersion SourceVersion;
    internal object Value;
    internal bool IsReturned;
  }
}
}
