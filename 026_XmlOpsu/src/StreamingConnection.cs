/*
 * Adds a constructor that passes a null socket.
 */
using System.Net.Sockets;

namespace XmlOpsu {
	partial class StreamingConnection {
		internal StreamingConnection(object sender, object poCallback) : this(sender, null, poCallback) { }
	}
}
