using MelmeTro;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Security.Cryptography;

namespace ZalroRex {
  /// <summary>
  /// Contract for an endpoint that can be started and stopped; Start returns whether it began.
  /// </summary>
  public interface IListener {
    bool Enable { get; }
    bool Started { get; }
    bool Start(bool silent);
    void Stop();
  }
}
