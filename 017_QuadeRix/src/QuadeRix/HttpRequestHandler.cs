/*
 * Registers a handler on the owner connection that, once enabled, reads incoming ASCII data
 * starting with "GET " and hands the request target to the owner's HandleRedirect. SendRequest
 * first runs CloseAllConnections, which clears the ready flag and blocks until the previous
 * connection is down. It then configures the local port and optional host, starts the host, and
 * applies a client certificate only when the owner uses SSL. Data is ignored until SetReady(true)
 * is called.
 */
#define EXP
using System;
using QuadeRix;
using MelmeTro;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design.Behavior;


namespace QuadeRix {
	internal sealed class HttpRequestHandler : ConnectionHost {

		private OAuthConnection connection;
		/// <summary>
		/// The ready flag starts false, so NotifyData drops everything until SetReady is called.
		/// </summary>
		public HttpRequestHandler(OAuthConnection owner, object lockObject) : base(owner, lockObject) {
			connection = null;
			IsReady = false;
			this.connection = owner;
			SetOverwriteFlag(true);
			SetImportance(QuadeRix.SessionBase.MaxBufferSize);
		}


		public void SetReady(bool enable) {
			IsReady = enable;
		}


		/// <summary>
		/// Returns the ready flag that SetReady sets and CloseAllConnections clears.
		/// </summary>
		public bool GetSigningCertificate() {
			bool ret1 = IsReady;
			return ret1;
		}


		public void SendRequest(string host, int port) {
			this.CloseAllConnections();
			BeginOperation();
			SetLocalPort(port);
			// An empty or null host leaves the local host setting unchanged, so only the port is
			// set.
			if (EncodingHelper.IsNullOrEmpty(host)) {
			} else {
				SetLocalHost(host);
			}
			SetClosing(true);
			this.Start(true);
			SetAcceptingData(true);
			if (this.connection.UsesSsl()) {
				// The certificate is built from the owner's store type, store, password and
				// subject each time SendRequest runs.
				SetSslClientCertificate(new CertificateRecord(connection.GetSslCertStoreType(), connection.GetSslCertStore(), connection.GetSslCertStorePassword(), connection.GetSslCertSubject()));
				GetRecipient(0);
			} else {
				SetSslClientCertificate(null);
				GetRecipient(3);
			}
		}

		public void CloseAllConnections() {
			IsReady = false;
			SetAcceptingData(false);
			SwitchConnection(false, false);
			// Keeps servicing the connection every 20 ms until IsConnectionDown reports true, then stops the
			// listener.
			while (!this.IsConnectionDown()) {
				this.connection.DoEvents();
				WaitForMilliseconds(20);
			}
			this.Start(false);
		}


		protected internal override void NotifyData(string remoteHost, byte[] data, bool eol) {
			// Both conditions must hold: data arriving before SetReady(true), or empty data, is
			// discarded.
			if (IsReady && data.Length > 0) {
				string strS = EncodingHelper.DecodeAsciiText(data);
				if (strS.StartsWith("GET ")) {
					// Passes index 4, just past "GET ", and the last space, which precedes the
					// protocol version in a request line.
					strS = EncodingHelper.Substring(strS, 4, strS.LastIndexOf(" "));
					this.connection.HandleRedirect(remoteHost, strS);
				}

			}
		}


		/// <summary>
		/// Always reports a free slot, so capacity never limits incoming connections.
		/// </summary>
		protected internal override bool HasFreeSlot() {
			bool ret2 = true;
			return ret2;
		}


		/// <summary>
		/// Writes true into the first element of the array, accepting every pending connection.
		/// </summary>
		protected internal override void NotifyPending(string host, int port, bool[] accept) {
			accept[0] = true;
		}

	}

}
