/*
 * Collects the current HTTP request's parameters into a MultiValueMap and its body into a byte
 * array, or takes both from the caller through SetBody and SetParameters. Load fetches the request
 * from the current context, then fills the text field, the parameters and the body in that order,
 * and marks data present. The state field holds the map and the flag HasData returns; Clear resets
 * it along with the request, body and text. A missing context raises ConnectionException 4002, and
 * an IOException while opening the stream or reading the body raises it with 4001 or 305.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using MelmeTro;

namespace QuadeRix {

	/// <summary>Reads the body and the parameters of the current HTTP request.</summary>
	internal sealed class HttpRequestReader {
		private System.Web.HttpRequest request;
		private byte[] body;
		private string text;
		/// <summary>
		/// When set, OpenInputStream wraps the request stream in a CarriageReturnFilter.
		/// </summary>
		private bool stripCarriageReturns;
		private MelmeTro.help.mft.pg_apiactions_rst.ahg state;

		public void Load(bool stripCarriageReturns) {
			// Clear runs first, so nothing from an earlier request or from SetBody or
			// SetParameters survives a reload.
			Clear();
			this.stripCarriageReturns = stripCarriageReturns;
			request = GetRequest();
			text = DrawingPart.q<System.Web.HttpRequest>(request, 503, 431);
			LoadParameters();
			ReadBody();
			// Set without checking the body or parameters, unlike SetBody and SetParameters, so
			// HasData is true after any Load that returns.
			state.q = true;
		}

		private System.Web.HttpRequest GetRequest() {
			System.Web.HttpContext context = (object)ContextProvider.GetCurrentContext('Ϙ', 'μ') as System.Web.HttpContext;
			// A null context, or one that is not an HttpContext, throws 4002; the request is taken
			// with an as-cast, so a result that is not an HttpRequest comes back as null without
			// an error.
			if (context == null) {
				throw new ConnectionException(4002, "Cannot obtain HTTP request context;");
			}
			object result = HttpServiceAccessor.GetRequest<System.Web.HttpContext>(context, 594, 559);
			return result as System.Web.HttpRequest;
		}

		private void Clear() {
			request = null;
			body = null;
			state.H.ClearAll();
			state.q = false;
			text = "";
		}

		public bool HasData() {
			return state.q;
		}

		public StreamWrapper OpenInputStream() {
			try {
				if (this.stripCarriageReturns) {
					return new CarriageReturnFilter((StreamWrapper)RequestCaster.GetInputStream<System.Web.HttpRequest>(request, 829, 781));
				}
				return new StreamWrapper(RequestCaster.GetInputStream<System.Web.HttpRequest>(request, 115, 67));
			} catch (IOException) {
				throw new ConnectionException(4001, "Cannot obtain HTTP request input stream;");
			}
		}

		private void LoadParameters() {
			state.H.ClearAll();
			NameValueCollection parameters = (NameValueCollection)(object)MelmeTro.api.profile_rsd.GetHeaders<System.Web.HttpRequest>(request, 142, 174);
			string[] keys = (string[])(object)PgpEncryptionProcessor.GetAllKeys<NameValueCollection>(parameters, 'õ', 138);
			// Every value of every key is added, so a key with two values gets two entries in the
			// map.
			for (int keyIndex = 0; keyIndex < keys.Length; keyIndex++) {
				string key = keys[keyIndex];
				string[] values = (object)NameValueEncoder.GetNameValues<string, NameValueCollection>(parameters, key, 413, 395) as string[];
				for (int valueIndex = 0; valueIndex < values.Length; valueIndex++) {
					state.H.AddValue(key, values[valueIndex]);
				}
			}
		}

		private void ReadBody() {
			try {
				ByteBuffer5 buffer = new ByteBuffer5();
				StreamWrapper stream = OpenInputStream();
				byte[] chunk = new byte[4096];
				int count;
				// Reads 4096-byte chunks until ReadBlock returns 0 or less, copying only count
				// bytes of each chunk.
				while ((count = stream.ReadBlock(chunk, 0, chunk.Length)) > 0) {
					buffer.AppendRange(chunk, 0, count);
				}
				body = buffer.ToArray();
			} catch (IOException) {
				throw new ConnectionException(305, "Cannot read data from HTTP request.");
			}
		}

		public string GetText() {
			return text;
		}

		public byte[] GetBody() {
			// The body is read on demand when absent; with no request and no body, the shared
			// SessionBase.emptyBytes array is returned instead.
			if (body == null) {
				if (request == null) {
					return SessionBase.emptyBytes;
				}
				ReadBody();
			}
			return body;
		}

		public MultiValueMap GetContext() {
			return state.H;
		}

		public void SetBody(byte[] data) {
			if (request != null) {
				// After Load, this Clear drops the request, the text and every loaded parameter
				// before the body is replaced.
				Clear();
			}
			// Null and zero-length data both leave body null.
			if (data != null && data.Length != 0) {
				body = data;
			} else {
				body = null;
			}
			// HasData needs a non-empty body and at least one parameter name, so SetBody after
			// Load gives false until SetParameters adds parameters; since request is now null,
			// that later call keeps the body.
			state.q = body != null && body.Length > 0 && state.H.GetRootList().GetCount() > 0;
		}

		public void SetParameters(ElementList parameters) {
			if (request != null) {
				Clear();
			}
			state.H.ClearAll();
			if (parameters != null) {
				for (int index = 0; index < parameters.GetCount(); index++) {
					// Each item must be a TextAccumulator2; its GetFrameworkLabel becomes the key
					// and GetBuffer the value.
					TextAccumulator2 parameter = (TextAccumulator2)parameters.GetItem(index);
					state.H.AddValue(parameter.GetFrameworkLabel(), parameter.GetBuffer());
				}
			}
			state.q = body != null && body.Length > 0 && state.H.GetRootList().GetCount() > 0;
		}

		public ElementList GetParameters() {
			ElementList result = new ElementList();
			ElementList names = state.H.GetRootList();
			for (int index = 0; index < names.GetCount(); index++) {
				string name = (string)names.GetItem(index);
				// One TextAccumulator2 is built per entry of GetRootList, holding the value
				// GetFirst returns for that name.
				SessionHandler.CollectState<System.Collections.ArrayList, object>(result, new TextAccumulator2(name, state.H.GetFirst(name)), 395, 494);
			}
			return result;
		}

		public HttpRequestReader() {
			state = new MelmeTro.help.mft.pg_apiactions_rst.ahg();
			request = null;
			state.H = new MultiValueMap();
			body = null;
			text = "";
			state.q = false;
			this.stripCarriageReturns = false;
		}

		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so the struct cannot be handed to
		/// unmanaged code that expects a fixed field order.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ParseState {
			internal int Position;
			internal bool HasRelease;
			internal int Length;
			internal int Offset;
			internal SshChannel Cursor;
			internal bool Done;
			internal string CurrentTag;
			internal string PendingName;
			internal string LastValue;
			internal StreamWrapper Reader;
			internal StreamWrapper Writer;
			internal byte[] Buffer;
			internal int ReadCount;
			internal DataHolder Token;
			internal string Text;
			internal ElementList Pairs;
			internal bool Flag;
			internal bool Ready;
			internal byte[] Scratch;
			internal bool Finished;
			internal bool Pending;
			internal int Depth;
			internal ElementList Children;
		}
	} // class.HttpRequestReader

} // namespace.QuadeRix
