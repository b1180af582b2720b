/*
 * Wraps another ContextProvider so every connect goes to the endpoint taken from
 * TraceClient.RemoteEndPoint, while RemoteEndPoint reports the address the caller asked for, or
 * null when that was not an IPEndPoint.
 */
using System;
using System.Net;

namespace QuadeRix {
    internal sealed class RemoteSocket : ContextProvider {
        private JsonServiceDocumentWriter.EndpointHolder requested = new JsonServiceDocumentWriter.EndpointHolder();
        private IPEndPoint traceEndPoint;
        internal RemoteSocket(ContextProvider a, TraceClient c) : base(a) {
            // The TraceClient's endpoint is read once here, so SendTrace must already have set it.
            traceEndPoint = c.RemoteEndPoint;
        }

        public override void Connect(EndPoint a) {
            requested.EndPoint = a as IPEndPoint;
            base.Connect(traceEndPoint);
        }

        public override IAsyncResult BeginConnect(EndPoint a, AsyncCallback c, object h) {
            requested.EndPoint = a as IPEndPoint;
            object j = base.BeginConnect(traceEndPoint, c, h);
            return j as IAsyncResult;
        }

        public override EndPoint RemoteEndPoint {
            get {
                return requested.EndPoint;
            }
        }
    }
}
