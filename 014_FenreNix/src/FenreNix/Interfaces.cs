using System;

namespace FenreNix
{
	/// <summary>
	/// Small internal contracts between components; the shown code names them but never calls them.
	/// </summary>
	internal interface IClock
	{
		long ReadTicks();
	}

	internal interface ILogWriter
	{
		void WriteLine(int level, string message);
	}

	internal interface IKeyListing
	{
		string[] ListKeys();
		bool HasKeys();
	}

	internal interface IStatusSink
	{
		void SetStatus(int code, string description);
		void SetCode(int code);
	}

	internal interface ICommandSink
	{
		void Execute(string command);
		void Prepare(string command);
		void Apply(int code, string command);
		void Load(string command);
		void Validate(string command);
	}

	internal interface IStreamBuffer
	{
		void Write(byte[] buffer, int offset, int count);
		byte[] ReadAll();
		long GetLength();
	}

	internal interface IBusMessageSink
	{
		void Publish(string message);
		void Enqueue(string message);
		void Dispatch(string target, string name, string value, bool flag);
		void Cancel(string message);
		void PublishCode(int code, string message);
		void Subscribe(string topic, string[] names);
		void Unsubscribe(string topic);
		void Acknowledge(string message);
		void Reject(string message);
		void Route(string source, string target);
		void Forward(string target, string name, string value, bool flag);
		void Notify(string name, string value);
	}

	internal interface IBusGateway
	{
		/// <summary>
		/// DeliverPacket and RelayPacket take the same arguments in the same order.
		/// </summary>
		void DeliverPacket(string name, int code, int flags, Certificate certificate, ConfigurationRecord record, TrackedArrayList items, string target, int port, string value);
		void Attach(CertificateStore2 store);
		void Detach(string name);
		ConfigurationRecord FetchPayload(string name, byte[] data);
		void Bind(string name, string value);
		Certificate[] FindRoutes(string name);
		IntPtr GetHandle();
		int GetCount2();
		string BuildKey(string name, string value);
		bool HasRoute(string name);
		string ResolveName(string name);
		KeyPairHandle Open(string name, string value);
		string Encode(string name, byte[] data);
		IPublicKey Create(string name, byte[] data);
		void Schedule(string name, string target, string value, int interval);
		void Store(byte[] data, string name, string value, int flags);
		void RelayPacket(string name, int code, int flags, Certificate certificate, ConfigurationRecord record, TrackedArrayList items, string target, int port, string value);
		void Emit(int code, byte[] data, string name);
		void Reset();
		void Release(IntPtr handle);
		string ComputeDigest(byte[] data, long length, int flags);
	}

	internal interface IFileTransfer
	{
		void Upload(byte[] data, string localPath, string remotePath, string name, int offset, int count);
		void Download(byte[] data, string remotePath, string localPath, string name, bool overwrite);
		void Transfer(string source, int offset, string target, int count);
		void Resume(int position, string name);
		void Abort(string name);
	}

	internal interface IStreamWriter
	{
		bool IsReady();
		int ReadChunk(byte[] buffer, int offset, int count);
		void WriteChunk(byte[] buffer, int offset, int count);
		void WriteFrame(byte[] buffer, int offset, int count, int flags);
		object GetState();
		void SetSink(IByteSink sink);
		void Touch(string name);
		void Tag(string name);
		void SetFlag(bool value);
		void SetRoute(Certificate certificate);
		void SetContext(object context);
		void SetLimit(int limit);
		void SetPolicy(EntryCache cache);
		void SetEnabled(bool enabled);
		void SetHeader(IHeaderWriter writer);
		void Clear();
	}

	internal interface IStateProvider
	{
		BigIntegerWrapper GetState();
	}

	internal interface IStateTriple
	{
		BigIntegerWrapper GetReadState();
		BigIntegerWrapper GetWriteState();
		BigIntegerWrapper GetSyncState();
	}

	/// <summary>
	/// A channel combines a state set, a public key and a raw byte source.
	/// </summary>
	internal interface IDuplexChannel : IStateSetProvider, IPublicKey, IBytesSource
	{
		BigIntegerWrapper GetChannelState();
	}

	internal interface IBytesSource
	{
		byte[] GetBytes();
	}

	internal interface IRecordChannel : IStateSetProvider, KeyPairHandle, IBytesSource
	{
		BigIntegerWrapper GetRecordState();
	}

	internal interface IStateSetProvider
	{
		IStateTriple GetStates();
	}

	internal interface IStateOutput : KeyPairHandle, IBytesSource, IStateProvider
	{
		BigIntegerWrapper GetOutputState();
	}

	/// <summary>
	/// Repeats the parents of IStateOutput, which C# allows and which adds no members.
	/// </summary>
	internal interface IFullState : IStateOutput, KeyPairHandle, IBytesSource, IStateProvider
	{
		BigIntegerWrapper GetPrimaryState();
		BigIntegerWrapper GetSecondaryState();
		BigIntegerWrapper GetTertiaryState();
		BigIntegerWrapper GetBackupState();
		BigIntegerWrapper GetCachedState();
		BigIntegerWrapper GetSharedState();
	}

	internal interface IStateReader : IPublicKey, IBytesSource, IStateProvider
	{
		BigIntegerWrapper GetReaderState();
	}

	internal interface IBatchSink : IChunkWriter
	{
		void SendBatch(int code, string[] values);
	}

	internal interface IValueHolder
	{
		void SetValue(object value);
		object GetValue();
		string GetName();
		int GetSize();
	}

	internal interface IHeaderWriter
	{
		void AddHeader(string header);
		void WriteHeader(byte[] data, string name, string value, string target, bool[] flags);
	}

	internal interface IBlockWriter
	{
		void WriteBlock(byte[] buffer, int offset, int count);
	}

	internal interface IByteSink
	{
		int ReadBlock(byte[] buffer, int offset, int count);
		/// <summary>
		/// Takes both an offset/count pair and a start/length pair over the same buffer.
		/// </summary>
		void WriteRegion(byte[] buffer, int offset, int count, int start, int length);
		void Consume(byte[] data);
		void Attach(CodecException error);
		void Pause();
		void SetPaused(bool paused);
		void Resume();
	}

	internal interface IConfigStore
	{
		void SetTitle(string title);
		string GetLabel();
		void SetOrder(int order);
		int GetOrder();
		void SetWidth(int width);
		int GetWidth();
		void SetHeight(int height);
		int GetHeight();
		void SetVisible(bool visible);
		bool IsVisible();
		bool IsEnabled();
		bool IsLocked();
		void SetOwner(Certificate owner);
		Certificate GetOwner();
	}

	internal interface IAuthorizer
	{
		bool Authorize(FileHandle file, string name);
	}

	internal interface IChunkWriter
	{
		void WriteRecord(byte[] data, string name, long position, int count);
		void WriteBatch(string[] values, bool[] flags);
		void WriteFields(string name, int offset, int count, string value, bool[] flags);
		void WriteFlags(int code, bool[] flags);
		void Seek(int position);
	}

	internal interface IRecordWriter
	{
		void WriteLine(int code, string text);
		void AppendEntry(string name, int code, string value);
		void WriteBytes(byte[] data, bool flush);
		void WriteNamed(int code, string name);
		void WriteIndexed(int index, string value);
		void Flush();
	}

	internal interface IRecordSink
	{
		void PutValue(int index, string value);
		void PutItem(string name, int index, string value);
		void PutIndexed(int index, string value);
		void RemoveAt(int index);
		void PutPair(int index, string value);
		void PutText(string name, string value);
		void PutFlags(string name, bool[] flags);
		void PutRecord(string name, string value, string type, string target, string comment, bool flag);
		void PutEntry(string name, int index, string value);
		void Truncate(int count);
		void PutBlock(int index, long position, int count, byte[] data);
	}

	internal interface IBlockChannel : IBlockWriter
	{
		void Chain(IBlockWriter next);
	}

	internal interface IStreamCodec
	{
		void SetCapacity(int capacity);
		void SetWritable(bool writable);
		void SetTarget(ZipEntryOptions2 options);
		void Open();
		void SetReadable(bool readable);
		void WriteData(byte[] buffer, int offset, int count);
		void Skip(int count);
		void Close();
		void Close2();
		void SetName(string name);
		void SetPosition(long position);
	}

	internal interface IBufferStream
	{
		void SetBuffered(bool buffered);
		void WriteSpan(byte[] buffer, int offset, int count);
		void SetTimeout(int timeout);
		void Start();
		void Stop();
		void SetLabel(string label);
		bool HasLabel(string label);
		void Release();
		bool IsOpen();
	}
}
