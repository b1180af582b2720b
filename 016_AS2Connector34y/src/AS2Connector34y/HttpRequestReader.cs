/*
 * Captures the current HTTP request as soon as an instance is built: the whole body is read into a
 * byte array and the headers are flattened into one text block of "name: value" lines, both
 * returned by the getters. The header collection is held only while ReadRequestBody runs and is
 * set back to null after a successful read.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using MelmeTro.As2connectorOps.AppLock;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	internal sealed class HttpRequestReader
	{
		private HttpContext GetContext()
		{
			return DsaRawKey.GetHttpContext(960, 978);
		}
		
		/// <summary>
		/// The read happens inside the constructor, so a missing context or a failed read surfaces
		/// as a ConnectorException2 from new, and no half-built reader is returned.
		/// </summary>
		public HttpRequestReader()
		{
			this.settings = new AppLockSettings();
			this.settings.f = "";
			this.body = new byte[0];
			this.headers = null;
			this.ReadRequestBody();
		}
		
		public String GetHeaderText()
		{
			return this.settings.f;
		}
		
		public byte[] GetBodyBytes()
		{
			return this.body;
		}
		
		private void BuildHeaderText()
		{
			this.settings.f = "";
			string[] array = ArrayCaster.A<NameValueCollection>(this.headers, 'Ɛ', 410);
			int num = 0;
			// Each entry adds a line ending in CRLF, so two headers give "A: 1\r\nB: 2\r\n"; an
			// empty array leaves the text empty.
			while (num < array.Length)
			{
				string text = array[num];
				this.settings.f = this.settings.f + text + ": " + Rc4Unsupported.LookupValue<NameValueCollection, string>(this.headers, text, '˽', '˧') + "\r\n";
				num++;
			}
		}
		
		public void ReadRequestBody()
		{
			HttpContext hc = this.GetContext();
			if (hc == null)
			{
				throw new ConnectorException2(704, "There is not a current HTTP Context.");
			}
			try
			{
				HttpRequest httpRequest = NetworkParameters.k<HttpContext>(hc, 'ɟ', 'ɷ');
				this.headers = ClientException.C<HttpRequest>(httpRequest, 'Ω', 'ϝ');
				Stream stream = BuilderRemover.f<HttpRequest>(httpRequest, 57, 106);
				ByteBuffer value = new ByteBuffer();
				byte[] array = new byte[4096];
				int num;
				// Reads 4096-byte chunks until the read returns zero or less, so a 10000-byte body
				// arrives as 4096, 4096 and 1808 bytes.
				for (;;)
				{
					num = CertMgrLib.ReadStream<Stream>(stream, array, 0, array.Length, 601, 604);
					if (num <= 0)
					{
						break;
					}
					value.AppendRange(array, 0, num);
				}
				this.body = value.ToArray();
				// Must run before headers is set to null below, since BuildHeaderText walks that
				// collection.
				this.BuildHeaderText();
			}
			catch (Exception ex)
			{
				// ConnectorException2 errors keep their own code; anything else is wrapped with
				// code 703.
				if (ex is ConnectorException2)
				{
					throw (ConnectorException2)ex;
				}
				throw new ConnectorException2(703, ConnectorException2.GetMessage(ex));
			}
			this.headers = null;
		}

		private NameValueCollection headers;
		
		private byte[] body;
		
		private AppLockSettings settings;
		
		[StructLayout(LayoutKind.Auto)]
		internal struct BodyHolder
		{
			internal EdiStream stream;
		}
	}
}
