using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	internal interface ICertificateHandler
	{
		void HandleCertificate(FeedContext context);
	}
	internal interface IStreamController
	{
		void SetPriority(int priority);

		void SetAsync(bool async);

		void SetHandler(ZipEntry entry);

		void Start();

		void SetVerbose(bool verbose);

		void ProcessBuffer(byte[] buffer, int offset, int count);

		void SetRetryCount(int count);

		void Pause();

		void Resume();

		void SetLabel(string label);

		void SetStreamLimit(long limit);
	}
	internal interface ICacheConnection
	{
		void StoreRecord(string table, TableSchemaBuilder schema, bool overwrite);

		void SetRecordFlag(string table, bool flag);

		void AddItem(string table, ResultSchema item);

		void UpdateItem(string table, ResultSchema item);

		void SetRecordCode(int code, string message);
	}
	internal interface HttpContextInfo
	{
		string GetIdentity();

		HttpRequestReader GetConfig();

		IMutableStore GetMutableStore();

		IValueStore GetValues();

		string GetToken();

		bool IsReady();

		bool CanUse(string name);

		string ResolveName(string name);
	}
	internal interface HttpRequestReader
	{
		bool IsEnabled();

		bool IsKeySet(string key);

		string GetHost();

		string[] GetHosts();

		string GetValueFor(string key);

		string GetUser();

		string[] GetKeys();

		string GetRelatedValue(string key);

		string GetPassword();

		string GetDomain();

		string GetPath();

		string GetSetting(string name);

		string[] GetNames();

		int GetPort();

		string GetProtocol();

		string GetDatabase();

		string GetAlias();

		string GetVersion();

		StreamWrapper3 GetSettings();

		string GetNamedValue(string name);

		string[] GetTags();

		string[] GetValues(string name);

		string GetLabel(string name);

		string GetPrefix(string name);

		string[] GetPatterns();

		string[] GetExcludes();

		string GetScheme();

		string GetRealm();

		void SetRealm(string realm);
	}
	internal interface IFeedHost
	{
		void Dispatch(FeedContext context, AttributeItem item);
	}
	internal interface ElementHandlerBase
	{
		void ApplyState(FeedContext context);

		string GetStateName();
	}
	internal interface OperationSpec
	{
		void Connect(string connectionString);

		void Initialize(FeedContext context, bool reset);

		OperationInfo BuildEntry(FeedContext context);
	}
	internal interface IConditional
	{
		void Process(XmlNode node);
	}
	internal interface FeedWriterBase : IFeedHost
	{
		void OnConnecting(FeedContext context);

		void OnFailed(FeedContext context, RSBException error);

		void OnDisconnected(FeedContext context);
	}
	internal abstract class SchemaReaderBase : DatabaseCache
	{
		/// <summary>
		/// Replaces any connection attached before; nothing is released here.
		/// </summary>
		protected internal void Attach(CacheConnection connection)
		{
			this.U = connection;
		}

		/// <summary>
		/// The base returns the reader's schema table unchanged and ignores query and parameters. A
		/// null from the reader therefore reaches the caller as is.
		/// </summary>
		internal virtual DataTable ReadSchemaTable(NameResolver query, IDataReader reader, ListWrapper<QueryParameter2> parameters)
		{
			DataTable schemaTable = reader.GetSchemaTable();
			return schemaTable;
		}
	}
}
