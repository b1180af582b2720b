using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuadeRix {
    internal sealed class TraceClient {
        /// <summary>
        /// Parameters given at construction; SendTrace sends all those TextHelper2.Matches does not
        /// pair with "serveraddress:".
        /// </summary>
        private string[] traceParams;
        internal IPEndPoint RemoteEndPoint;
        private UdpConnection.SocketHolder socketHolder = new UdpConnection.SocketHolder();

        internal TraceClient(string host, string[] parameters) {
            IPAddress address = null;
            try {
                // A host that does not parse as an address is resolved instead; the parse error is
                // swallowed and the first resolved address is used.
                address = (IPAddress)ProperFunction.ParseAddress<string>(host, 618, 615);
            } catch {
            }
            if (address == null) {
                address = (IPAddress)OlapCubeCommand.GetHostAddresses<IPHostEntry>(ElseElement.ResolveHost<string>(host, 293, 369), '?', 'H')[0];
            }
            Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socketHolder.socket = socket;
            try {
                MelmeTro.help.mft.pg_x12port_rst.ConnectSocket<EndPoint, Socket>(socketHolder.socket, new IPEndPoint(address, 55555), 971, 900);
            } catch (Exception) {
                // For any other host the connect failure is caught and construction goes on with
                // the socket as it is.
                bool isLocal = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(host, '̮', 821), "localhost", 132, 179) || TextHelper2.Matches<string, string>(host, "127.0.0.1", 693, 642);
                if (isLocal) {
                    // Each later start location is tried only when the one before throws; a
                    // failure at the last one propagates.
                    try {
                        ProcessLauncherModule.StartProcess<string>("TestFramework.exe", 459, 'ǈ');
                    } catch {
                        try {
                            ProcessLauncherModule.StartProcess<string>("\\dev\\branches\\v8_beta\\TestFramework\\bin\\Debug\\TestFramework.exe", 14, '\r');
                        } catch {
                            ProcessLauncherModule.StartProcess<string>("\\dev\\trunk\\TestFramework\\bin\\Debug\\TestFramework.exe", 324, 'Ň');
                        }
                    }
                    // Waits one second before retrying; a second connect failure is not caught.
                    Thread.Sleep(1000);
                    socketHolder.socket.Connect(new IPEndPoint(address, 55555));
                }
            }
            traceParams = parameters;
        }

        /// <summary>
        /// Needs the connection made by the constructor. The finally block closes the trace stream
        /// whether or not the exchange succeeds, and errors from Close are swallowed.
        /// </summary>
        internal void SendTrace(Stream trace) {
            try {
                // The parameter text starts with "SocketTraceParams=" and takes each kept
                // parameter together with ";" through ExcelSession.N.
                StringBuilder parameters = new StringBuilder("SocketTraceParams=");
                foreach (string parameter in traceParams) {
                    if (!TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(parameter, 'Θ', 899), "serveraddress:", 867, 859)) {
                        ExcelSession.N<StringBuilder, string>(ExcelSession.N<StringBuilder, string>(parameters, parameter, 317, 325), ";", 973, 949);
                    }
                }

                // Header pieces in order: "SocketTraceParams: ", the parameter text, CR LF,
                // "Content-Length: ", the trace length from GetStreamLength, then two CR LF pairs,
                // which leave an empty line before the body.
                StringBuilder header = new StringBuilder();
                ExcelSession.N<StringBuilder, string>(header, "SocketTraceParams: ", 770, 890);
                ExcelSession.N<StringBuilder, string>(header, EdiHelpers.FormatAsString<object>(parameters, 'ʓ', 725), 869, 797);
                ExcelSession.N<StringBuilder, string>(header, "\r\n", 944, 968);
                ExcelSession.N<StringBuilder, string>(header, "Content-Length: ", 282, 354);
                MelmeTro.includes.uploadCertModal_rst.b<StringBuilder>(header, MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(trace, 291, 'č'), 262, 372);
                ExcelSession.N<StringBuilder, string>(header, "\r\n", 855, 815);
                ExcelSession.N<StringBuilder, string>(header, "\r\n", 283, 355);
                ContentInfo2.SendData<Socket>(socketHolder.socket, PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(StringLiteral.GetEncoding('Ϥ', 944), EdiHelpers.FormatAsString<object>(header, 'ť', 291), 347, 'Ğ'), 381, 259);

                // The body is read as one block of the trace's full length and sent after the
                // header.
                byte[] body = new byte[MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(trace, 440, 'Ɩ')];
                MelmeTro.XmlOps.Put.ReadBlock<Stream>(trace, body, 0, body.Length, '͟', '̑');
                ContentInfo2.SendData<Socket>(socketHolder.socket, body, 615, 537);

                string result = null;
                string ipAddress = null;
                int port = 0;
                byte[] buffer = new byte[4096];
                // Keeps receiving until a result: line arrives. A reply line split across two
                // receives is not joined, and a closed connection yielding zero bytes throws.
                while (result == null) {
                    int count = PropertyEntry.ReceiveInto<Socket>(socketHolder.socket, buffer, 423, 422);
                    if (count == 0) {
                        throw new IOException("Connection closed before a result line was received.");
                    }
                    string[] lines = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(StringLiteral.GetEncoding('ö', 162), buffer, 0, count, 70, 89), ConfigKeys5.ConvertToChars<string>("\r\n", 767, 658), 'Ʉ', 615);
                    foreach (string line in lines) {
                        // Keys are tested on the line as passed through EncodeValue, but values
                        // are cut from the original line; a reply with several ipaddress: or
                        // ipport: lines keeps the last one.
                        string key = TransferEventsBase.EncodeValue<string>(line, 'κ', 929);
                        if (TextHelper2.Matches<string, string>(key, "ipaddress:", 719, 759)) {
                            ipAddress = EnumParser.TrimText<string>(OpmlReader.SliceFrom<string>(line, EncodeStream.GetStringLength<string>("ipaddress:", 265, 318), 454, 456), 473, 467);
                        } else if (key.StartsWith("ipport:")) {
                            port = int.Parse(line.Substring("ipport:".Length).Trim());
                        } else if (key.StartsWith("result:")) {
                            result = line.Substring("result:".Length).Trim();
                        }
                    }
                }
                // Without an ipaddress: line IPAddress.Parse gets null and throws; without ipport:
                // the port stays 0.
                RemoteEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            } finally {
                if (trace != null) {
                    try {
                        trace.Close();
                    } catch {
                    }
                }
            }
        }
    }
}
