/*
 * Sends HTTP GET, POST and DELETE requests, decodes the transferred bytes to a string and parses
 * it into a JsonDomBuilder. Before parsing, the response is rejected when JSON is required and the
 * reported content type lacks "json". After parsing, if an error path has been set and exists in
 * the result, its value is thrown as an AsnDecodeException. Event callbacks and Send methods are
 * forwarded to the constructor's first argument when it implements IFieldWriter, and are dropped
 * otherwise.
 */
using System;
using System.Windows.Forms;
using MelmeTro;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace XmlOpsu
{
	internal class XmlClientSession : HttpConnection, ITextWriter
	{
		private JsonDomBuilder jsonBuilder;
		private IFieldWriter fieldWriter;
		private string errorPath;
		private bool requireJson = false;

		public XmlClientSession(object x,
			object w)
			: base(x, w)
		{
			if (x is IFieldWriter)
			{
				fieldWriter = (IFieldWriter)x;
			}

			jsonBuilder = new JsonDomBuilder(
				this, la);

			// An AsnDecodeException from the initial reset is swallowed, so construction still
			// succeeds.
			try
			{
				ResetState();
			}
			catch (AsnDecodeException)
			{
			}
		}


		public override void Dispose3(bool x)
		{
			if (jsonBuilder != null)
			{
				jsonBuilder.Dispose();
			}

			base.Dispose3(x);
		}


		public bool GetJsonRequired()
		{
			return requireJson;
		}


		public void SetJsonRequired(bool x)
		{
			requireJson = x;
		}


		/// <summary>
		/// For each recognized key, a true x.hQ() returns the current setting; otherwise the new
		/// value is applied and the shared return at the end is reached. Unknown keys go to the
		/// base class.
		/// </summary>
		protected internal override string GetConfigValue(ConfigAttribute x)
		{
			if (x.hM("CacheContent"))
			{
				if (x.hQ())
				{
					return ReflectionMethodLocator.w(
						BufferDefaults.jt,
						jsonBuilder.IsCapturing(), 740, 712);
				}

				jsonBuilder.SetCapture(x.hg());
			}
			else if (x.hM("RequireJSONContentType"))
			{
				if (x.hQ())
				{
					return ReflectionMethodLocator.w(
						BufferDefaults.jt,
						GetJsonRequired(), 610, 590);
				}

				SetJsonRequired(x.hg());
			}
			else if (x.hM("ReturnRawString"))
			{
				// This setting is the inverse of unescaping: setting ReturnRawString true disables
				// unescape, and reading it reports true while unescape is off.
				if (x.hQ())
				{
					return ReflectionMethodLocator.w(
						BufferDefaults.jt,
						!jsonBuilder.IsUnescapeEnabled(), 153, 181);
				}

				jsonBuilder.SetUnescape(!x.hg());
			}
			else if (x.hM("AttachedFile"))
			{
				if (x.hQ())
				{
					return ((StreamingConnection)this).GetSourcePath();
				}

				((StreamingConnection)this).SetSourcePath(x.hc());
			}
			else
			{
				return base.GetConfigValue(x);
			}

			return BufferDefaults.jt;
		}


		/// <summary>
		/// Clears the error path and restarts the builder after the base-class calls, so a reused
		/// session carries no earlier error check.
		/// </summary>
		public void ResetState()
		{
			hh(-1L);
			errorPath = "";

			Pj(BufferDefaults.jr);
			PerformAction(4);
			Pl("text/xml");
			jsonBuilder.Restart();
		}


		public override void Get(
			string x)
		{
			SendRequest(1, x);
		}


		public override void Post(
			string x)
		{
			SendRequest(2, x);
		}


		public override void Delete(
			string x)
		{
			SendRequest(5, x);
		}


		/// <summary>
		/// Get, Post and Delete differ only in the action code passed here.
		/// </summary>
		private void SendRequest(
			int x,
			string w)
		{
			Navigate(w);
			PerformAction(x);

			if (GetJsonRequired())
			{
				// This is a case-sensitive substring test, so "application/json" passes and
				// "text/xml" throws.
				if (Pl().IndexOf("json") < 0)
				{
					string P = "Server returned unexpected content type \"" +
						Pl() + "\".";

					throw new AsnDecodeException(10232, P);
				}
			}

			ParseResponse(ByteEncoder.hk(GetTransferredData()));
		}


		private void ParseResponse(string x)
		{
			jsonBuilder.Restart();

			jsonBuilder.ParseChars(x);

			// An empty errorPath skips the check, and an errorPath absent from the response lets
			// it through; only a present node turns the response into an exception carrying that
			// node's value.
			if (errorPath.Length > 0)
			{
				if (jsonBuilder.HasNodeAt(errorPath))
				{
					jsonBuilder.ValidateXPath(errorPath);

					throw new AsnDecodeException(0, jsonBuilder.GetSelectedValue());
				}
			}
		}


		public void SetCacheable(bool x)
		{
			jsonBuilder.SetBuildDom(x);
		}


		public void RegisterName(string x)
		{
			jsonBuilder.ValidateXPath(x);
		}


		public void SetContentName(string x)
		{
			errorPath = x;
		}


		public override void OnFault(int x,
			string w)
		{
			if (fieldWriter != null)
			{
				fieldWriter.wx(x, w);
			}
		}


		public override void OnDataEvent(string x,
			int w,
			string P,
			string h)
		{
			if (fieldWriter != null)
			{
				fieldWriter.c(x, w, P);
			}
		}


		public override void OnNotice(int x,
			string w)
		{
			if (fieldWriter != null)
			{
				fieldWriter.ww(x, w);
			}
		}


		public override void OnStatus(int x,
			string w)
		{
			if (fieldWriter != null)
			{
				fieldWriter.wP(x, w);
			}
		}


		public override void OnHeader(string x,
			string w)
		{
			// Header and event callbacks are forwarded only while kt is null; the other callbacks
			// are forwarded whenever fieldWriter is set.
			if ((fieldWriter != null) && (kt == null))
			{
				fieldWriter.wh(x, w);
			}
		}


		public override void OnFlags(string x,
			bool[] w)
		{
			if (fieldWriter != null)
			{
				fieldWriter.wM(x, w);
			}
		}


		public override void OnEvent(string x,
			string w,
			string P,
			string h,
			string M,
			bool N)
		{
			if ((fieldWriter != null) && (kt == null))
			{
				fieldWriter.h(x, w, P, h, M, N);
			}
		}


		public override void OnDetail(string x,
			int w,
			string P)
		{
			if (fieldWriter != null)
			{
				fieldWriter.A(x, w, P);
			}
		}


		public void SendBinary(byte[] x)
		{
			if (fieldWriter != null)
			{
				fieldWriter.hQ(x);
			}
		}


		public void SendNode(string x)
		{
			if (fieldWriter != null)
			{
				fieldWriter.hV(x);
			}
		}


		public void SendFile(string x)
		{
			if (fieldWriter != null)
			{
				fieldWriter.hc(x);
			}
		}


		public void SendMarkup(string x)
		{
			if (fieldWriter != null)
			{
				fieldWriter.hA(x);
			}
		}
	}
}
