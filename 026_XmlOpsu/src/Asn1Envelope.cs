/*
 * Models a DER SEQUENCE (tag 48) made of a header, a body and an optional trailer, and also
 * carries a few static pass-throughs. Encode writes the children into a scratch writer and then
 * wraps them in the outer tag. Decode parses the header, then the body, and returns early as soon
 * as one does not report Decoded. Only after both succeed does it probe the next tag to decide
 * whether a trailer follows.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
namespace XmlOpsu
{
	internal sealed class Asn1Envelope : AsnElement
	{
		internal DefaultTagHolder header = new DefaultTagHolder();

		internal ContentInfo body = new ContentInfo();

		internal Asn1Wrapper trailer = new Asn1Wrapper();

		private bool trailerChecked = false;

		public Asn1Envelope()
		{
			this.Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			// A separate writer collects the children first so the outer tag and length can be
			// wrapped around their finished bytes.
			Asn1Writer mc = new Asn1Writer();
			this.header.Encode(mc);
			this.body.Encode(mc);
			bool flag = !this.trailer.IsPresent();
			if (!flag)
			{
				this.trailer.Encode(mc);
			}
			mc.WrapWithTag(this.Tag);
			writer.WriteBytes(mc.ToArray());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = this.header.Parse(data, offset);
			if (!this.header.Decoded)
			{
				return offset;
			}
			offset = this.body.Parse(data, offset);
			if (!this.body.Decoded)
			{
				return offset;
			}
			// The probe runs once per instance. If the body ends exactly at the end of data, the
			// method returns before any probe or SkipToEnd.
			if (!this.trailerChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectTrailer(data, offset);
			}
			if (this.trailer.IsPresent())
			{
				offset = this.trailer.Parse(data, offset);
			}
			offset = this.SkipToEnd(data, offset);

			return offset;
		}

		private void DetectTrailer(byte[] data, int offset)
		{
			// Only a following SEQUENCE tag marks the trailer present; any other tag leaves its
			// presence flag unchanged.
			bool flag = this.PeekTag(data, offset) == 48;
			if (flag)
			{
				this.trailer.SetPresent(true);
			}
			this.trailerChecked = true;
		}

		/// <summary>
		/// The static helpers from here down each forward a single call or property and ignore
		/// check1 and check2.
		/// </summary>
		internal static int ParseInt(string value, int check1, int check2)
		{
			return int.Parse(value);
		}

		internal static string DecodeString(Encoding encoding, byte[] bytes, int index, int count, int check1, int check2)
		{
			return encoding.GetString(bytes, index, count);
		}

		internal static bool IsBlocking(Socket socket, int check1, int check2)
		{
			return socket.Blocking;
		}

		internal static void SetWebProxy(WebRequest request, IWebProxy proxy, int check1, int check2)
		{
			request.Proxy = proxy;
		}

		internal static void SetUiCulture(Thread thread, CultureInfo culture, int check1, int check2)
		{
			thread.CurrentUICulture = culture;
		}

		internal static X509Certificate2 GetCurrentCertificate(X509Certificate2Enumerator enumerator, int check1, int check2)
		{
			return enumerator.Current;
		}
	}
}
