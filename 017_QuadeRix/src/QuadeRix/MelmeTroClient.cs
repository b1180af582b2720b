/*
 * Wraps a FormFiller so callers can set and read its output and template data, paths and streams,
 * keep a list of lookup entries, and relay connection events to an optional listener. The filler
 * and the listener both live in the context field, and the constructor builds and seeds the
 * filler. Wrappers that write filler values or streams convert a ConnectionException into
 * BusConnectException2, as do Lookup, Flush and Reset; the other getters and the list calls let
 * exceptions pass unchanged. Dispose releases and clears the filler, so members that use Source
 * must not be called afterwards.
 */
using System;
using System.Collections;
using System.Data;
using QuadeRix;


using System.IO;
namespace QuadeRix
{
	internal  class MelmeTroClient: IMessageWriter2, IDisposable
	{
		/// <summary>
		/// Holds the filler (Source) and the listener (Node); because this is a struct field,
		/// assignments through this.context change the stored value in place.
		/// </summary>
		private DecimalParser.ParseContext context;
		public MelmeTroClient()
			: this(null)
		{
		}
		public MelmeTroClient(IConnectionNotifier listener)
		{
			this.context = default(DecimalParser.ParseContext);
			this.context.Source = (FormFiller)null;
			this.context.Node = null;
			this.context.Node = listener;
			// A ConnectionException during setup is swallowed, so construction still succeeds; if
			// the FormFiller constructor itself threw, Source stays null.
			try
			{
				this.context.Source = new FormFiller(this, this);
				// Seeds empty output and template data and paths, with flattening off, before any
				// caller writes.
				this.context.Source.SetOutputData(new byte[0]);
				this.context.Source.SetOutputPath("");
				this.context.Source.SetFlatten(false);
				this.context.Source.SetTemplateData(new byte[0]);
				this.context.Source.SetTemplatePath("");
			}
			catch (ConnectionException)
			{
			}
		}
		public void Dispose()
		{
			if (this.context.Source != null)
			{
				this.context.Source.Dispose();
				// Nulling Source makes a second Dispose call do nothing.
				this.context.Source = (FormFiller)null;
			}
		}
		public void SetListener(IConnectionNotifier listener)
		{
			// Replaces any earlier listener; passing null stops event forwarding.
			this.context.Node = listener;
		}
		public void RemoveAt(int i)
		{
			BusException.RemoveItemAt<ArrayList>(this.context.Source.GetSignatureAlgorithm(), i, 'ˎ', 'ʈ');
		}
		public void Clear()
		{
			ListClearer.ClearList<ArrayList>(this.context.Source.GetSignatureAlgorithm(), '̤', 'ͷ');
		}
		public void AddEmpty()
		{
			// AddEmpty appends a blank LookupEntry, while AddEntry builds one from s1 and s2
			// instead.
			SessionHandler.CollectState<ArrayList, object>(this.context.Source.GetSignatureAlgorithm(), new LookupEntry(), 369, 276);
		}
		public void AddEntry(string s1, string s2)
		{
			SessionHandler.CollectState<ArrayList, object>(this.context.Source.GetSignatureAlgorithm(), new LookupEntry(s1, s2), 742, 643);
		}
		public int GetCount()
		{
			return Pop3Connection.CountItems<ArrayList>(this.context.Source.GetSignatureAlgorithm(), 243, '¿');
		}
		public string GetName(int i)
		{
			// The cast throws if the item is not a LookupEntry, and a name that is not a string
			// comes back as null.
			return ((LookupEntry)ListItemGetter.x<ArrayList>(this.context.Source.GetSignatureAlgorithm(), i, '̷', 774)).GetName() as string;
		}
		public void SetValue(int i, string s)
		{
			LookupEntry entry;
			try
			{
				entry = (LookupEntry)ListItemGetter.x<ArrayList>(this.context.Source.GetSignatureAlgorithm(), i, 'ĩ', 280);
				// Despite the method name, this writes the entry's name, which is the field
				// GetName returns.
				entry.SetName(s);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public string GetKey(int i)
		{
			LookupEntry entry;
			entry = (LookupEntry)ListItemGetter.x<ArrayList>(this.context.Source.GetSignatureAlgorithm(), i, 'ʺ', 651);
			return entry.GetValue() as string;
		}
		public void SetKey(int i, string s)
		{
			LookupEntry entry;
			try
			{
				entry = (LookupEntry)ListItemGetter.x<ArrayList>(this.context.Source.GetSignatureAlgorithm(), i, 'ŷ', 326);
				// Writes the entry's value, which GetKey returns.
				entry.SetValue(s);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public byte[] GetData()
		{
			// Returns null when GenerateKeyParameters yields something other than a byte array.
			return this.context.Source.GenerateKeyParameters() as byte[];
		}
		public void WriteBytes(byte[] _b)
		{
			try
			{
				// WriteBytes, WriteRange and WriteString all replace the same output data, while
				// ReadBytes reads the template data that WriteBuffer, WriteSegment and
				// WriteEncoded set.
				this.context.Source.SetOutputData(_b);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void WriteRange(byte[] _b, int i, int i0)
		{
			try
			{
				// Only the slice that EncodingHelper.SliceBytes returns for i and i0 is stored,
				// not the whole array.
				this.context.Source.SetOutputData(EncodingHelper.SliceBytes(_b, i, i0));
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void WriteString(string str)
		{
			byte[] byteArr;
			try
			{
				byteArr = EncodingHelper.EncodeDefault(str);
				this.context.Source.SetOutputData(byteArr);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public string ReadString()
		{
			// Unlike the as-cast in ReadText, this direct cast throws InvalidCastException for a
			// value that is not a string.
			return (string)this.context.Source.GetSigningCertificate();
		}
		public void WriteText(string _s)
		{
			try
			{
				this.context.Source.SetOutputPath(_s);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public bool HasData()
		{
			return this.context.Source.GetAttachments();
		}
		public void SetFlag(bool b)
		{
			try
			{
				this.context.Source.SetFlatten(b);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public byte[] ReadBytes()
		{
			return this.context.Source.GetTemplateData() as byte[];
		}
		public void WriteBuffer(byte[] _b)
		{
			try
			{
				this.context.Source.SetTemplateData(_b);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void WriteSegment(byte[] _b, int i, int i0)
		{
			try
			{
				this.context.Source.SetTemplateData(EncodingHelper.SliceBytes(_b, i, i0));
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void WriteEncoded(string str)
		{
			byte[] byteArr;
			try
			{
				byteArr = EncodingHelper.EncodeDefault(str);
				this.context.Source.SetTemplateData(byteArr);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public string ReadText()
		{
			return this.context.Source.GetSigningCertificate2() as string;
		}
		public void Append(string _s)
		{
			try
			{
				this.context.Source.SetTemplatePath(_s);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public string Lookup(string filename)
		{
			string result;
			try
			{
				// Lookup is the one getter that wraps ConnectionException; a result that is not a
				// string becomes null.
				result = this.context.Source.GetConfigValue(filename) as string;
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
			return result;
		}
		public void Flush()
		{
			try
			{
				this.context.Source.FillForm();
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void Reset()
		{
			try
			{
				// The IsDeliveryMode result is discarded, so Reset keeps only the call and its
				// exception wrapping.
				this.context.Source.IsDeliveryMode();
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void LoadStream(Stream inStream)
		{
			try
			{
				// A Stream that is not a StreamWrapper fails this cast with InvalidCastException,
				// which the catch does not wrap.
				this.context.Source.SetOutputStream((StreamWrapper)inStream);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public void SaveStream(Stream inStream)
		{
			try
			{
				// Sets the template stream, the counterpart of the output stream that LoadStream
				// sets.
				this.context.Source.SetTemplateStream((StreamWrapper)inStream);
			}
			catch (ConnectionException ex)
			{
				throw new BusConnectException2(ex);
			}
		}
		public virtual void ForwardRecordUpdate(int record_index, string column_name)
		{
			// With no listener the event is dropped, and the method is virtual so subclasses can
			// change how events are forwarded.
			if (this.context.Node != null)
			{
				this.context.Node.OnRecordUpdated(record_index, column_name);
			}
		}
		public virtual void ForwardBatch(string sql, string[] args)
		{
			if (this.context.Node != null)
			{
				this.context.Node.OnBatchReceived(sql, args);
			}
		}
		public virtual void ForwardStatus(string response)
		{
			if (this.context.Node != null)
			{
				this.context.Node.OnStatusChanged(response);
			}
		}
		/// <summary>
		/// Pairs a FileNotFoundException with a FileInfo; LayoutKind.Auto lets the runtime choose
		/// the field order.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct FileState
		{
			internal FileNotFoundException NotFoundError;
			internal FileInfo FileDetails;
		}
	}
}
