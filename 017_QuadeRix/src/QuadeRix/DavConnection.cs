/*
 * Runs WebDAV requests over an HTTP session base: LOCK, UNLOCK, MKCOL, COPY, MOVE, DELETE,
 * PROPFIND and PROPPATCH, plus put, post and file transfers. Each request method calls PushState,
 * which resets the base session but keeps the request user, the password and a copy of the proxy.
 * It then sets extra headers built by CreateRequestWriter, the verb, the URL and a body, and runs
 * the request; the verb-based methods clear the verb in a finally. PROPFIND and PROPPATCH bodies
 * are XML built from the namespace declarations and the property list. During SendDavRequest a
 * response state lets OnDataBlock feed reply bytes to a MultiStatusReader. Event overrides forward
 * to the owner when it implements IRecordWriter3.
 */
namespace QuadeRix
{
	#region Using Directives

	using System;
	using MelmeTro;
	using System.Web;
	using System.Xml;
	using System.Collections;

	#endregion

	/// <summary>
	/// Lock token, lock type, owner, timeout text, depth code, resource limit and password text are
	/// all kept in the mInfo struct rather than in named fields.
	/// </summary>
	internal class DavConnection : ISoapClientEngine
	{
		#region Constants
		/// <summary>
		/// Codes carried by the ConnectionException values this class throws: 471 for a 207 reply
		/// to MKCOL, DELETE, COPY or MOVE, 472 from GetPropertyValue, 476 and 9999 from Lock, and
		/// 477 from BuildPropertyUpdateBody.
		/// </summary>
		public const int ServerErrorCode						= 471;
		public const int NoSuchPropertyCode						= 472;
		public const int LockConflictCode						= 473;
		public const int ForbiddenCode							= 474;
		public const int NotFoundCode							= 475;
		public const int MissingLockTokenCode					= 476;
		public const int PatchFailedCode						= 477;
		public const int UnknownResponseCode					= 9999;
		private const int USER_AGENT							= 0;
		private const int DEPTH									= 1;
		private const int CONTENT_LENGTH						= 2;
		protected internal const string XmlDeclaration			= "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		private const string DAV_PROPFIND						= "propfind";
		private const string DAV_PROPERTYUPDATE					= "propertyupdate";
		private const string DAV_PROP							= "prop";
		private const string DAV_LOCKINFO						= "lockinfo";
		private const string DAV_LOCKSCOPE						= "lockscope";
		private const string DAV_LOCKTYPE						= "locktype";
		private const string DAV_OWNER							= "owner";
		private const string DAV_HREF							= "href";
		private const string DAV_PROPNAME						= "propname";
		private const string DAV_ALLPROP						= "allprop";
		protected internal const string DavNamespaceUri			= "DAV:";
		private const string DAV_XMLNS 							= "xmlns";
		private const string DAV_LOCKSCOPE_EXCLUSIVE			= "exclusive";
		private const string DAV_LOCKSCOPE_SHARED				= "shared";
		private const string DAV_LOCKTYPE_WRITE					= "write";
		private const int DEPTH_ZERO							= 0; 
		private const int DEPTH_INFINITY						= 1;
		/// <summary>
		/// Indexed by a property's GetDepth value in BuildPropertyUpdateBody, so 1 gives a "set"
		/// element and 2 a "remove" element; properties with 0 are skipped there.
		/// </summary>
		private static string[] sDepthStr						= { "", "set", "remove"};
		#endregion

		#region Fields
		private string mBaseUrl;
		private string mDestPath;
		private string mLockScope;
		/// <summary>
		/// Set to true only for the length of ListResources.
		/// </summary>
		public bool IsPropFindRequest;
		/// <summary>
		/// 1 only while SendDavRequest's request runs; OnDataBlock feeds the multistatus reader
		/// only in that state.
		/// </summary>
		private int mResponseState;
		private MultiStatusReader mMultiStatusReader;
		protected internal ElementList namespaceDeclarations;
		private ElementList mProperties;
		private ElementList mResources;
		private bool mOverwrite;
		protected internal string requestContent;
		private string mSourcePath;
		private IRecordWriter3 mEvents;
		/// <summary>
		/// Label holds the lock token, Title the lock type, Kind the lock owner, Path the Timeout
		/// header text, Width the depth code, Height the resource limit, and Note the text sent as
		/// request password.
		/// </summary>
		private MelmeTro.help.mft.pg_op_excelopen_rst.ExcelOpenInfo mInfo;
		internal string lockTypeName;
		internal string connectionLabel;
		internal int responseCode;
		internal int retryCount;
		internal bool isLocked;
		internal string authHeader;
		internal string proxyUser;
		internal string proxyPassword;
		internal string userAgent;
		internal string hostName;
		internal string remotePath;
		internal TextBuffer2 serverInfo;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Starts with no lock token, lock type "write", depth code 0 (no Depth header), no
		/// resource limit (-1) and overwrite off. The reader is made last, after Initialize and
		/// SetStartOffset(0L), so it is attached to an instance whose state is already set.
		/// </summary>
		public DavConnection(object owner, object context) : base(owner, context) 
		{
			mBaseUrl					= "";
			mDestPath					= "";
			mInfo.Label					= "";
			mLockScope					= "";
			mInfo.Title					= "write";
			mInfo.Kind					= "";
			mInfo.Path					= "";
			IsPropFindRequest			= false;
			mInfo.Width					= 0;
			mResponseState				= 0;
			mMultiStatusReader			= null;
			namespaceDeclarations		= new ElementList();
			mProperties					= new ElementList();
			mResources					= new ElementList();
			mInfo.Height				= -1;
			mOverwrite					= false;
			requestContent				= "";
			mSourcePath					= "";
			mInfo.Note					= "";
			mEvents						= null;
			// Only an owner that implements IRecordWriter3 becomes the event sink; otherwise every
			// event override below does nothing.
			if (owner is IRecordWriter3)
			{
				mEvents = (IRecordWriter3)owner;
			}
			// A ConnectionException from Initialize is swallowed so that construction still
			// completes.
			try
			{
				Initialize();
			}
			catch(ConnectionException)
			{
			}
			SetStartOffset(0L);
			mMultiStatusReader = new MultiStatusReader(this, context);
		}

		#endregion

		#region Public methods
		public override void DisposeManaged(bool disposing)
		{
			// The reader is disposed before the base class so it is released while the connection
			// it was built on still exists.
			if (mMultiStatusReader != null) {
				mMultiStatusReader.Dispose();
			}

			base.DisposeManaged(disposing);
		}
		#region public Accessor Methods
		public void SetBaseUrl(string url)
		{
			// Each new header buffer from CreateRequestWriter is created with this value, so it is
			// the start of every request's extra-header text.
			mBaseUrl = EncodingHelper.TrimTrailingNewlines(url);
		}
		protected internal void WriteRequestBody(string body)
		{
			SetExtraHeaders(body);
		}
		public string GetBaseUrl()
		{
			return mBaseUrl;
		}
		/// <summary>
		/// Takes a code, not a depth: 1 writes "Depth: 0", 2 writes "Depth: 1", 3 writes "Depth:
		/// infinity", and 0 or any other value writes no Depth header.
		/// </summary>
		public void SetDepth(int depth)
		{
			mInfo.Width = depth;
		}
		public int GetDepth()
		{
			return mInfo.Width;
		}
		/// <summary>
		/// Used by Lock, SendCopyOrMove and SendDavRequest; the other request methods never send a
		/// Depth header.
		/// </summary>
		private void AppendDepthHeader(TextBuffer3 buffer) 
		{
			switch(mInfo.Width) 
			{
				case 1:
					buffer.AppendString("Depth: 0\r\n");
					break;
				case 2:
					buffer.AppendString("Depth: 1\r\n");
					break;
				case 3:
					buffer.AppendString("Depth: infinity\r\n");
					break;
			}
		}
		public string GetSourcePath()
		{
			return mSourcePath;
		}
		/// <summary>
		/// PushState passes this value to SetRequestUser before every request.
		/// </summary>
		public void SetSourcePath(string path)
		{
			mSourcePath = EncodingHelper.NullToEmptyString(path);
		}
		public string GetOwnerText()
		{
			return mInfo.Note;
		}
		/// <summary>
		/// PushState passes this value to SetRequestPassword before every request, so it travels as
		/// the password and not as lock owner text.
		/// </summary>
		public void SetOwnerText(string text)
		{
			mInfo.Note = EncodingHelper.NullToEmptyString(text);
		}
		public string GetRequestContent()
		{
			return requestContent;
		}
		/// <summary>
		/// requestContent is used as the target file path by PutResource and as the local file path
		/// by FetchContent; the write is done while holding syncObject and the lock is released in
		/// finally.
		/// </summary>
		public void SetRequestContent(string content)
		{
			object syncLock;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncLock = this.syncObject, 'ɷ', 606);
			try
			{
				requestContent = EncodingHelper.NullToEmptyString(content);
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(syncLock, 'ʵ', 690);
			}
		}
		public void AssignResource(StreamWrapper stream)
		{
			// The text content is cleared only when a non-null stream is given, so passing null
			// keeps the earlier content.
			SetUploadStream(stream);
			if (stream != null) {
				requestContent = "";
			}
		}
		/// <summary>
		/// Here the clearing depends on OutputStream being set after SetDownloadStream runs, not on the argument
		/// being non-null.
		/// </summary>
		public void AssignStream(StreamWrapper stream)
		{
			SetDownloadStream(stream);
			if (OutputStream != null) {
				requestContent = "";
			}
		}
		/// <summary>
		/// Sent in an If header by Lock and COPY/MOVE and in a Lock-Token header by Unlock; a
		/// non-empty token also makes Lock send no lockinfo body. A successful Lock overwrites it
		/// with the server's token.
		/// </summary>
		public void SetLockToken(string token)
		{
			mInfo.Label = token != null ? token : "";
		}
		public string GetLockToken()
		{
			return mInfo.Label;
		}
		public void SetLockScope(string scope)
		{
			// BuildLockInfo prefixes "exclusive" and "shared" with the DAV namespace prefix,
			// writes any other value as given, and leaves out the lockscope element when this is
			// empty.
			mLockScope = scope != null ? scope : "";
		}
		public string GetLockScope()
		{
			return mLockScope;
		}
		public void SetLockType(string type)
		{
			mInfo.Title = type != null ? type : "";
		}
		public string GetLockType()
		{
			return mInfo.Title;
		}
		public void SetLockOwner(string owner)
		{
			// Written inside owner/href in the lockinfo body; the owner element is sent even when
			// this is empty.
			mInfo.Kind = owner != null ? owner : "";
		}
		public string GetLockOwner()
		{
			return mInfo.Kind;
		}
		public void SetTimeoutSeconds(int seconds)
		{
			// 0 stores "" so Lock sends no Timeout header, -1 stores "Infinite", and any other
			// value stores a Second- value built from the number.
			mInfo.Path = seconds == 0 ? "" : (seconds == -1) ? "Infinite" : MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Second-", (object)seconds, 184, 181);
		}
		/// <summary>
		/// Reverses SetTimeoutSeconds. Text matching "second-" is parsed from the part after that
		/// prefix, "infinite" gives -1, and anything else, including "", gives 0. After a
		/// successful Lock the text comes from the server's timeout element, so this reports the
		/// granted timeout.
		/// </summary>
		public int GetTimeoutSeconds()
		{
			int timeout;
			if(TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(mInfo.Path, 'Ö', 205), "second-", 622, 598)) 
			{
				timeout = (int)MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(EncodingHelper.SubstringFrom(mInfo.Path, EncodeStream.GetStringLength<string>("second-", 45, 26)), 'ʑ', 762);
			}
			else if (TransferEventsBase.EncodeValue<string>(mInfo.Path, '˩', 754).Equals("infinite")) 
			{
				timeout = -1;
			}
			else 
			{
				timeout = 0;
			}
			return timeout;
		}
		public ElementList GetNamespaceList()
		{
			return namespaceDeclarations;
		}
		public int GetNamespaceCount()
		{
			return namespaceDeclarations.GetCount();
		}
		public void AddNamespace(XmlAttribute attribute)
		{
			SessionHandler.CollectState<ArrayList, object>(namespaceDeclarations, attribute, 901, 992);
		}
		public void RemoveNamespace(string name)
		{
			// Every declaration whose attribute name matches the given name is a candidate for
			// removal; names are compared on the attribute name, not on the namespace URI.
			int i = 0;
			while (i < namespaceDeclarations.GetCount()) 
			{
				if (TextHelper2.Matches<string, string>(((XmlAttribute)namespaceDeclarations.GetAt(i)).GetName(), name, 394, 445)) 
				{
					namespaceDeclarations.RemoveAtIndex(i);
				}
				i++;
			}
		}
		/// <summary>
		/// If no declaration has the value "DAV:", a default declaration named "xmlns" is added.
		/// GetNamespacePrefix ignores a declaration with that name, so in that case DAV elements
		/// are written without a prefix.
		/// </summary>
		protected internal virtual void EnsureDavNamespace()
		{
			int i = 0;
			while (i < namespaceDeclarations.GetCount()) 
			{
				if (TextHelper2.Matches<string, string>(DavNamespaceUri, ((XmlAttribute)namespaceDeclarations.GetItem(i)).GetValue(), 9, 62)) 
				{
					return;
				}
				i++;
			}
			namespaceDeclarations.Add(new XmlAttribute(DavNamespaceUri, DAV_XMLNS));
		}
		/// <summary>
		/// Each declaration is appended after a space, ready to be placed inside an opening tag.
		/// EnsureDavNamespace runs first, so the DAV namespace is always declared; a
		/// ConnectionException stops the loop and the text built so far is returned.
		/// </summary>
		protected internal string BuildNamespaceDeclarations()
		{
			TextBuffer3 buffer = new TextBuffer3();
			EnsureDavNamespace();
			try
			{
				for(int i = 0; i < namespaceDeclarations.GetCount(); i++) 
				{
					XmlAttribute attribute = (XmlAttribute)namespaceDeclarations.GetAt(i);
					buffer.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(" ", EdiHelpers.FormatAsString<object>(attribute, 'Ƿ', 433), 843, 876));
				}
			}
			catch(ConnectionException)
			{
			}
			return buffer.ToText();
		}
		public DavProperty GetDavProperty(int index)
		{
			this.EnsurePropertyAt(index);
			return (DavProperty)this.mProperties.GetAt(index);
		}
		internal void EnsurePropertyAt(int index)
		{
			// An index below 0 or at or past the count throws with code 202; no list growth
			// happens here.
			if(!(index >= 0 && index < this.mProperties.GetCount()))
			{
				throw new ConnectionException(202, "Invalid DAVPropertyIndex.");
			}
            
            if(this.mProperties.GetAt(index) == null)
            {
                this.mProperties.InsertBefore(new HostEntry(), index);
            }
		}
		internal void ClearProperties()
		{
			ListClearer.ClearList<ArrayList>(this.mProperties, 'ǘ', 'Ƌ');
		}
		public ElementList GetProperties()
		{
			return this.mProperties;
		}
		public int GetPropertyCount()
		{
			return this.mProperties.GetCount();
		}
		/// <summary>
		/// Shrinks by trimming or grows by appending empty DavProperty objects; for example, going
		/// from 2 to 5 appends three new entries, and an equal count trims nothing away.
		/// </summary>
		internal void SetPropertyCount(int count)
		{
			if(count <= this.mProperties.GetCount()) 
			{
				this.mProperties.TrimTo(count);
				return;
			}            
			for(int i = this.mProperties.GetCount(); i < count; i++) 
			{
				this.mProperties.AddItem(new DavProperty());
			}
		}
		public void AddProperty(DavProperty property)
		{
			SessionHandler.CollectState<ArrayList, object>(this.mProperties, property, 166, 195);
		}
		public void RemoveProperty(int index)
		{
			this.mProperties.RemoveAtIndex(index);
		}
		public HostEntry GetDavResource(int index)
		{
			EnsureResourceAt(index);
			return (HostEntry)mResources.GetAt(index);
		}
		private void EnsureResourceAt(int index)
		{
			if(!(index >= 0 && index < GetResourceCount())) 
			{
				throw new ConnectionException(202, "Invalid DAVResourceIndex.");
			}
			if(mResources.GetAt(index) == null)
			{
				mResources.InsertBefore(new HostEntry(), index);
			}
		}
		public ElementList GetResources()
		{
			return mResources;
		}
		public int GetResourceCount()
		{
			return mResources.GetCount();
		}
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			// MaxResources reads or writes mInfo.Height: setting returns "" and querying returns
			// the number as text. Any other option name is passed to the base class.
			if(option.Is("MaxResources"))
			{
				if(!option.IsValueRequest())
				{
					mInfo.Height = option.AsInt();
					return "";
				}
				else
				{
					return "" + mInfo.Height;
				}
			}
			else
			{
				return base.ApplyConfigProperty(option);
			}
		}
		/// <summary>
		/// Names are compared without regard to case, and the first match wins; -1 means no
		/// property has that name.
		/// </summary>
		public int FindPropertyIndex(string name)
		{
			for(int i = 0; i < this.mProperties.GetCount(); i++) 
			{
				if(EncodingHelper.EqualsIgnoreCaseText(name, this.GetDavProperty(i).GetName())) 
				{
					return i;
				}
			}
			return -1;
		}
		public int FindEmptyPropertyIndex()
		{
			for(int i = 0; i < this.mProperties.GetCount(); i++) 
			{
				if(EncodingHelper.EqualsIgnoreCaseText("", this.GetDavProperty(i).GetName())) 
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// An existing property with the name is updated in place. Otherwise the first slot whose
		/// name and value are both empty is reused. If neither is found, a new property in the DAV:
		/// namespace is appended.
		/// </summary>
		public void SetProperty(string name, string value)
		{
			int iSet, iRemove;
			iSet = FindPropertyIndex(name);
			if(iSet == -1)
			{
				iRemove = 0;
				while(iRemove < this.mProperties.GetCount()) 
				{
					// Each slot from iRemove onwards is checked in turn for an empty name.
					if(!EncodingHelper.EqualsIgnoreCaseText("", this.GetDavProperty(iRemove).GetName())) 
					{
						iRemove++;
						continue;
					}
					if(TextHelper2.Matches<string, string>(this.GetDavProperty(iRemove).GetOsMajorVersion(), "", 527, 568)) 
					{
						iSet = iRemove;
						break;
					}
					iRemove++;
				}
			}
			if(iSet == -1) 
			{
				this.mProperties.AddItem(new DavProperty(DavNamespaceUri, name, 0, "", value, ""));
			}
			else 
			{
				this.GetDavProperty(iSet).SetName(name);
				this.GetDavProperty(iSet).SetDetail(value);
			}
		}
		public void AddNamespaceEntry(string prefix, string namespaceUri)
		{
			SessionHandler.CollectState<ArrayList, object>(this.namespaceDeclarations, new XmlAttribute(namespaceUri, prefix), 428, 457);
		}
		/// <summary>
		/// The first property whose name matches gives its value; if none matches, code 472 is
		/// thrown with the name in the message.
		/// </summary>
		public string GetPropertyValue(string name)
		{
			for(int i = 0; i < this.mProperties.GetCount(); i++)
			{
				if(TextHelper2.Matches<string, string>(this.GetDavProperty(i).GetName(), name, 829, 778))
				{
					return this.GetDavProperty(i).GetOsMajorVersion();
				}
			}
			throw new ConnectionException(NoSuchPropertyCode, TransferPump.ReplaceText<string, string, string>("No such property: ", name, ".", 'ͧ', 'ͬ'));
		}
		#endregion
		public void Initialize()
		{
			this.ResetToDefaults();
		}
		/// <summary>
		/// base.ResetAll runs first and the DAV defaults are then restored, with lock type "write",
		/// no token, scope, owner or timeout, depth code 0 and overwrite off. Properties and
		/// namespace declarations are emptied. Resources, the source path, the password text and
		/// the resource limit are not touched here.
		/// </summary>
		protected internal void ResetToDefaults()
		{
			base.ResetAll();
			mInfo.Path						= "";
			mInfo.Kind						= "";
			mInfo.Title						= DAV_LOCKTYPE_WRITE;
			this.mLockScope					= "";
			mInfo.Label						= "";
			this.mDestPath					= "";
			this.mBaseUrl					= "";
			requestContent					= "";
			mInfo.Width						= 0;
			mOverwrite						= false;
			ListClearer.ClearList<ArrayList>(this.mProperties, 'Ʌ', 'Ȗ');
			this.namespaceDeclarations.Clear();
		}
		public void SetOverwrite(bool overwrite)
		{
			this.mOverwrite				= overwrite;
		}
		public bool GetOverwrite()
		{
			return this.mOverwrite;
		}
		/// <summary>
		/// The header text is built before PushState into a local buffer, so the reset inside
		/// PushState does not lose it, and it is applied after the verb is set. A lockinfo body is
		/// sent only when no token is held.
		/// </summary>
		public void Lock(string url)
		{
			XmlParser parser;
			TextBuffer3 buffer  = this.CreateRequestWriter();
			this.AppendDepthHeader(buffer);
			if(EncodeStream.GetStringLength<string>(mInfo.Path, 54, 1) > 0) 
			{
				buffer.AppendString("Timeout: ").AppendString(mInfo.Path).AppendString(SessionBase.NewLine);
			}
			if(EncodeStream.GetStringLength<string>(mInfo.Label, 33, 22) > 0) 
			{
				buffer.AppendString("If: (<").AppendString(mInfo.Label).AppendString(">)\r\n");
			}
			this.PushState();
			this.SetTargetUrl(url);
			this.SetHttpVerb("LOCK");
			this.SetExtraHeaders(buffer.ToText());
			if(EncodeStream.GetStringLength<string>(mInfo.Label, 586, 637) == 0) 
			{
				this.SetRequestPostData(EncodingHelper.EncodePlatformText(this.BuildLockInfo()));
			}
			try 
			{
				this.RunRequestAction(2);
			}
			finally 
			{
				this.SetHttpVerb("");
				this.SetRequestPostData(SessionBase.emptyBytes);
			}
			// Only status code 200 is accepted; any other code throws UnknownResponseCode with the
			// status line. In the reply, the lock type, scope, owner and timeout are each taken
			// from the activelock element, or set to "" when absent.
			if(TextHelper2.Matches<string, string>(this.GetStatusCode(this.GetStatusLine()), "200", 355, 340))
			{
				parser = new XmlParser(null, this.syncObject);
				parser.Parse(timeoutWaiter.DecodeBytes(this.GetReceivedBytes()), true);
				if(parser.ExistsNode("/prop/lockdiscovery/activelock/locktype/[1]"))  
				{
					parser.ValidateXPath("/prop/lockdiscovery/activelock/locktype/[1]");
					mInfo.Title					= parser.GetNodePrefix();
				}
				else
				{
					mInfo.Title					= "";
				}
				if(parser.ExistsNode("/prop/lockdiscovery/activelock/lockscope/[1]"))  
				{
					parser.ValidateXPath("/prop/lockdiscovery/activelock/lockscope/[1]");
					mLockScope = parser.GetNodePrefix();
				}
				else 
				{
					mLockScope = "";
				}
				if(parser.ExistsNode("/prop/lockdiscovery/activelock/owner/href"))  
				{
					parser.ValidateXPath("/prop/lockdiscovery/activelock/owner/href");
					mInfo.Kind					= parser.GetNodeTextCache();
				}
				else 
				{
					mInfo.Kind					= "";
				}
				if(parser.ExistsNode("/prop/lockdiscovery/activelock/timeout"))  
				{
					parser.ValidateXPath("/prop/lockdiscovery/activelock/timeout");
					mInfo.Path					= parser.GetNodeTextCache();
				}
				else 
				{
					mInfo.Path					= "";
				}
				// A reply without a lock token throws code 476, after the type, scope, owner and
				// timeout fields have already been overwritten.
				if(parser.ExistsNode("/prop/lockdiscovery/activelock/locktoken/href")) 
				{
					parser.ValidateXPath("/prop/lockdiscovery/activelock/locktoken/href");
					mInfo.Label					= parser.GetNodeTextCache();
				}
				else
				{
					throw new ConnectionException(MissingLockTokenCode, "Server did not return a locktokens value.");
				}
			}
			else
			{
				throw new ConnectionException(UnknownResponseCode, "Unknown server response: " + this.GetStatusLine() + ".");
			}
		}
		/// <summary>
		/// The Lock-Token header is added only when a token is held. The status is not checked, and
		/// the stored token is not cleared after unlocking.
		/// </summary>
		public void Unlock(string url)
		{
			TextBuffer3 buffer = this.CreateRequestWriter();
			if(EncodeStream.GetStringLength<string>(mInfo.Label, 313, 270) > 0) 
			{
				buffer.AppendString("Lock-Token: <").AppendString(mInfo.Label).AppendString(">\r\n");
			}
			this.PushState();
			this.SetExtraHeaders(buffer.ToText());
			this.SetTargetUrl(url);
			this.SetHttpVerb("UNLOCK");
			try 
			{
				this.RunRequestAction(2);
			}
			finally
			{
				this.SetHttpVerb("");
			}
		}
		public void MakeCollection(string url)
		{
			this.PushState();
			this.SetExtraHeaders(this.CreateRequestWriter().ToText());
			this.SetTargetUrl(url);
			this.SetHttpVerb("MKCOL");
			try 
			{
				this.RunRequestAction(2);
			}
			finally 
			{
				this.SetHttpVerb("");
			}
			// Only a 207 status raises ServerErrorCode here; any other status returns normally.
			// DeleteResource and SendCopyOrMove apply the same rule.
			if(TextHelper2.Matches<string, string>(this.GetStatusCode(this.GetStatusLine()), "207", 43, 28))
			{
				throw new ConnectionException(ServerErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Server error: ", this.GetStatusLine(), 470, 497));
			}
		}
		public void PutResource(string url)
		{
			try 
			{
				this.PushState();
				// requestContent is used as the target file path, and that path is cleared in
				// finally even when the request fails.
				this.SetTargetFilePath(requestContent);
				this.SetExtraHeaders(this.CreateRequestWriter().ToText());
				this.SetTargetUrl(url);
				this.RunRequestAction(1);
			}
			finally 
			{
				this.SetTargetFilePath("");
			}
		}
		public void UploadContent(string url, byte[] content)
		{
			this.PushState();
			// Post data is set after PushState so the reset does not clear it, and it is set back
			// to the empty array in finally.
			this.SetRequestPostData(content);
			this.SetExtraHeaders(this.CreateRequestWriter().ToText());
			try 
			{
				base.DoPost(url);
			}
			finally
			{
				this.SetRequestPostData(SessionBase.emptyBytes);
			}
		}
		public void FetchContent(string url)
		{
			try 
			{
				this.PushState();
				// requestContent is used as the local file path for the transfer run by
				// base.DoPut, and the path is cleared again in finally.
				this.SetLocalFilePath(this.requestContent);
				this.SetExtraHeaders(this.CreateRequestWriter().ToText());
				base.DoPut(url);
			}
			finally 
			{
				this.SetLocalFilePath("");
			}
		}
		public void CopyResource(string source, string destination)
		{
			this.SendCopyOrMove("COPY", source, destination);
		}
		public void MoveResource(string source, string destination)
		{
			this.SendCopyOrMove("MOVE", source, destination);
		}
		public void DeleteResource(string url)
		{
			this.PushState();
			this.SetExtraHeaders(this.CreateRequestWriter().ToText());
			this.SetTargetUrl(url);
			this.SetHttpVerb("DELETE");
			try 
			{
				this.RunRequestAction(2);
			}
			finally 
			{
				this.SetHttpVerb("");
			}
			if(TextHelper2.Matches<string, string>(this.GetStatusCode(this.GetStatusLine()), "207", 178, 133))
			{
				throw new ConnectionException(ServerErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Server error: ", this.GetStatusLine(), 650, 685));
			}
		}
		public void ListPropertyNames(string url)
		{
			string prefix;
			// The prefix is read before BuildNamespaceDeclarations adds any missing DAV
			// declaration, so with no DAV declaration the body is unprefixed under the default
			// namespace. SendDavRequest clears the declarations only after this body is built.
			prefix = GetNamespacePrefix();
			String httpResult = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><", prefix, "propfind", this.BuildNamespaceDeclarations(), "><",
				prefix, "propname/></", prefix, "propfind>" }, 421, 410);
			SendDavRequest(url, "PROPFIND", httpResult);
		}
		public void ListAllProperties(string url)
		{
			SendDavRequest(url, "PROPFIND", BuildPropFindBody());
		}
		public void PatchProperties(string url)
		{
			SendDavRequest(url, "PROPPATCH", BuildPropertyUpdateBody());
		}
		public void ListResources(string url)
		{
			// The resource list is emptied before sending, and AddResource refills it as the
			// multistatus reply is parsed. The body is empty, so no propfind XML is sent.
			this.IsPropFindRequest = true;
			ListClearer.ClearList<ArrayList>(this.mResources, '6', 'e');
			SendDavRequest(url, "PROPFIND", "");
			this.IsPropFindRequest = false;
		}
		/// <summary>
		/// Starts from the base URL text and adds "Cache-Control: no-cache" only when the current
		/// proxy has a non-empty server URL.
		/// </summary>
		protected internal TextBuffer3 CreateRequestWriter()
		{
			TextBuffer3 buffer;
			buffer = new TextBuffer3(this.mBaseUrl);
			if(EncodeStream.GetStringLength<string>(this.GetRequestProxy().GetServerUrl(), 710, 753) > 0) 
			{
				buffer.AppendString("Cache-Control: no-cache\r\n");
			}
			return buffer;
		}
		/// <summary>
		/// Headers are Destination, then Depth, then "Overwrite: T" only when overwrite is on (no
		/// header is sent when it is off), then If with the lock token. mDestPath becomes the body
		/// only when it is non-empty.
		/// </summary>
		private void SendCopyOrMove(string method, string source, string destination) 
		{
			TextBuffer3 buffer;
			buffer = this.CreateRequestWriter();
			buffer.AppendString("Destination: ").AppendString(destination).AppendString(SessionBase.NewLine);
			this.AppendDepthHeader(buffer);
			if(this.mOverwrite) 
			{
				buffer.AppendString("Overwrite: ").AppendString("T").AppendString(SessionBase.NewLine);
			}
			if(EncodeStream.GetStringLength<string>(mInfo.Label, 112, 71) > 0)
			{
				buffer.AppendString("If: (<").AppendString(mInfo.Label).AppendString(">)\r\n");
			}
			if(EncodeStream.GetStringLength<string>(this.mDestPath, 614, 593) > 0) 
			{
				this.SetRequestPostData(EncodingHelper.EncodePlatformText(this.mDestPath));
			}
			this.PushState();
			this.SetHttpVerb(method);
			this.SetTargetUrl(source);
			this.SetExtraHeaders(buffer.ToText());
			try 
			{
				this.RunRequestAction(2);
			}
			finally 
			{
				this.SetHttpVerb("");
			}
			if(TextHelper2.Matches<string, string>(this.GetStatusCode(this.GetStatusLine()), "207", 949, 898)) 
			{
				throw new ConnectionException(ServerErrorCode, "Server error: " + this.GetStatusLine());
			}
		}
		/// <summary>
		/// With the DAV prefix D: and owner text "me", the owner part reads
		/// &lt;D:owner&gt;&lt;D:href&gt;me&lt;/D:href&gt;&lt;/D:owner&gt;. The owner part is always
		/// written, while the lockscope and locktype parts are left out when their text is empty.
		/// Only "write" is prefixed as a lock type; other types are written as given.
		/// </summary>
		private string BuildLockInfo()
		{
			TextBuffer3 buffer = new TextBuffer3();
			String xmlnsType = this.GetNamespacePrefix();
			buffer
				.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>")
				.AppendString(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "<", xmlnsType, "lockinfo", this.BuildNamespaceDeclarations(), ">" }, 738, 733));
			string lockScope;
			if(EncodeStream.GetStringLength<string>(this.mLockScope, SessionBase.CodeAborted, 649) > 0) 
			{
				lockScope = this.mLockScope;
				if(TextHelper2.Matches<string, string>(lockScope, DAV_LOCKSCOPE_EXCLUSIVE, 870, 849) || TextHelper2.Matches<string, string>(lockScope, DAV_LOCKSCOPE_SHARED, 931, 916)) 
				{
					lockScope = PathAndCryptoSupport.JoinPaths<string, string>(xmlnsType, lockScope, 463, 488);
				}
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("<", xmlnsType, "lockscope>", 'Ŋ', 'Ł'))
					.AppendString("<")
					.AppendString(lockScope)
					.AppendString("/>")
					.AppendString(TransferPump.ReplaceText<string, string, string>("</", xmlnsType, "lockscope>", 'ɸ', 'ɳ'));
			}
			if(EncodeStream.GetStringLength<string>(mInfo.Title, 95, 104) > 0) 
			{
				string lockType = mInfo.Title;
				if(TextHelper2.Matches<string, string>(lockType, "write", 612, 595)) 
				{
					lockType = PathAndCryptoSupport.JoinPaths<string, string>(xmlnsType, lockType, 429, 394);
				}
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("<", xmlnsType, "locktype>", '·', 'Ό'))
					.AppendString("<").AppendString(lockType).AppendString("/>")
					.AppendString(TransferPump.ReplaceText<string, string, string>("</", xmlnsType, "locktype>", 'ǋ', 'ǀ'));
			}
			buffer.AppendString("<" + xmlnsType + "owner>")
				.AppendString("<" + xmlnsType + "href>")
				.AppendString(mInfo.Kind)
				.AppendString("</" + xmlnsType + "href>")
				.AppendString("</" + xmlnsType + "owner>");
			buffer.AppendString("</" + xmlnsType + "lockinfo>");

			string httpResult = buffer.ToText();
			return httpResult;
		}
		/// <summary>
		/// Returns the last declaration whose value is "DAV:" and whose name is non-empty and not
		/// "xmlns", joined with a colon; for example, a declaration named D gives D:. It returns ""
		/// when none qualifies.
		/// </summary>
		protected internal virtual string GetNamespacePrefix()
		{
			string supportsNamespace = "";
			for(int i = 0; i < this.namespaceDeclarations.GetCount(); i++) 
			{
				XmlAttribute xmlAttr = (XmlAttribute)this.namespaceDeclarations.GetItem(i);
				if(TextHelper2.Matches<string, string>(xmlAttr.GetValue(), DavNamespaceUri, 231, 208) 
					&& EncodeStream.GetStringLength<string>(xmlAttr.GetName(), 506, 461) > 0 
					&& !TextHelper2.Matches<string, string>(xmlAttr.GetName(), DAV_XMLNS, 293, 274))
				{
					supportsNamespace = PathAndCryptoSupport.JoinPaths<string, string>(((XmlAttribute) this.namespaceDeclarations.GetItem(i)).GetName(), ":", 914, 949);
				}

			}
			return supportsNamespace;
		}
		// This method is a helper method for executing a PROPFIND
		// command.
		private string BuildPropFindBody()
		{
			TextBuffer3 buffer;
			buffer = new TextBuffer3();
			buffer.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			string xmlnsType = this.GetNamespacePrefix();
			buffer.AppendString(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "<", xmlnsType, "propfind", this.BuildNamespaceDeclarations(), ">" }, 1013, 970));
			// With no properties the body asks for allprop; otherwise each property becomes an
			// empty element. A property with its own namespace uses that namespace's prefix, and a
			// property without one uses the DAV prefix.
			if(this.mProperties.GetCount() == 0) 
			{
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("<", xmlnsType, "allprop/>", '̄', '̏'));
			}
			else 
			{
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("<", xmlnsType, "prop>", 'Ȭ', 'ȧ'));
				for(int i = 0; i < this.mProperties.GetCount(); i++) 
				{
					DavProperty property;
					property = this.GetDavProperty(i);
					buffer.AppendString("<")
						.AppendString(EncodeStream.GetStringLength<string>(property.GetNamespace(), 577, 630) > 0
						? this.GetPrefixForNamespace(property.GetNamespace()) : xmlnsType)
						.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(property.GetName(), "/>", 657, 694));
				}
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("</", xmlnsType, "prop>", 'ɪ', 'ɡ'));
			}
			buffer.AppendString("</" + xmlnsType + "propfind>");
			return buffer.ToText();
		}
		/// <summary>
		/// The first declaration with this URI, other than one named "xmlns", supplies the prefix.
		/// When none exists the result is "", so the element is written unprefixed.
		/// </summary>
		private string GetPrefixForNamespace(string namespaceUri)
		{
			int i=0;
			while(i < this.namespaceDeclarations.GetCount())
			{
				XmlAttribute xmlAttr;
				xmlAttr = (XmlAttribute)this.namespaceDeclarations.GetItem(i);
				if( TextHelper2.Matches<string, string>(xmlAttr.GetValue(), namespaceUri, 873, 862)
					&& !TextHelper2.Matches<string, string>(xmlAttr.GetName(), DAV_XMLNS, 308, 259))
				{
					return PathAndCryptoSupport.JoinPaths<string, string>(xmlAttr.GetName(), ":", 2, 37);
				}
				i++;
			}
			return "";
		}
		/// <summary>
		/// Properties with type 0 are skipped, while type 1 and type 2 are wrapped in set and
		/// remove elements through sDepthStr. A property with a value gets open and close tags
		/// around that value, and one without gets a self-closing tag.
		/// </summary>
		private string BuildPropertyUpdateBody()
		{
			TextBuffer3 buffer;
			string xmlnsType;
			buffer = new TextBuffer3();
			xmlnsType = this.GetNamespacePrefix();
			buffer.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			buffer.AppendString(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "<", xmlnsType, "propertyupdate", this.BuildNamespaceDeclarations(), ">" }, 283, 292));
			bool bNoTypes = false;
			for(int i = 0; i < this.mProperties.GetCount(); i++) 
			{
				int type = this.GetDavProperty(i).GetDepth();
				if(type == 0) 
				{
					continue;
				}
				bNoTypes = true;
				DavProperty prop = this.GetDavProperty(i);
				buffer.AppendString(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("<", xmlnsType, sDepthStr[type], ">", 'ɤ', 576))
					.AppendString(TransferPump.ReplaceText<string, string, string>("<", xmlnsType, "prop>", 'û', 'ð'))
					.AppendString("<")					
					.AppendString((EncodeStream.GetStringLength<string>(prop.GetNamespace(), 1007, 984) > 0) ? this.GetPrefixForNamespace(prop.GetNamespace()) : xmlnsType).AppendString(prop.GetName());
				if(EncodeStream.GetStringLength<string>(prop.GetOsMajorVersion(), 932, 915) > 0) 
				{
					buffer.AppendString(TransferPump.ReplaceText<string, string, string>(">", prop.GetOsMajorVersion(), "</", '̰', '̻'))
						.AppendString((EncodeStream.GetStringLength<string>(prop.GetNamespace(), 730, 749) > 0)
						? this.GetPrefixForNamespace(prop.GetNamespace()) : xmlnsType).AppendString(PathAndCryptoSupport.JoinPaths<string, string>(prop.GetName(), ">", 805, 770));
				}
				else 
				{
					buffer.AppendString("/>");
				}
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("</", xmlnsType, "prop>", 'ñ', 'ú'))
					.AppendString(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("</", xmlnsType, sDepthStr[type], ">", 'ǖ', 498));
			}
			// bNoTypes is true once any property had a non-zero type. If none did, code 477 is
			// thrown before any request is sent.
			if(!bNoTypes) 
			{
				throw new ConnectionException(PatchFailedCode, "PatchProperties cannot be performed when no property operations are specified.");
			}
			buffer.AppendString("</" + xmlnsType + "propertyupdate>");
			string httpResult = buffer.ToText();
			return httpResult;
		}
		/// <summary>
		/// The properties and namespace declarations are emptied and the reader is reset before
		/// sending, so that the multistatus reply fills them again. State 1 lets OnDataBlock
		/// feed the reader, and finally always resets that state to 0.
		/// </summary>
		protected internal void SendDavRequest(string url, string method, string body)
		{
			this.PushState();
			TextBuffer3 buffer = this.CreateRequestWriter();
			this.AppendDepthHeader(buffer);
			SetExtraHeaders(buffer.ToText());
			Qd("text/xml; charset=\"utf-8\"");
			this.SetHttpVerb(method);
			SetTargetUrl(url);
			SetRequestPostData(EncodingHelper.EncodePlatformText(body));
			mResponseState			= 1;
			mProperties.TrimTo(0);
			ListClearer.ClearList<ArrayList>(namespaceDeclarations, '̂', '͑');
			mMultiStatusReader.FinalizeParser();
			try 
			{
				RunRequestAction(2);
			}
			finally 
			{
				SetRequestPostData(SessionBase.emptyBytes);
				this.SetHttpVerb("");
				mResponseState = 0;
			}
		}
		/// <summary>
		/// The value read from D before ResetAll is handed to n after it. The proxy is cloned
		/// before the reset and restored after it; if cloning throws, the proxy is not restored.
		/// The user and password are then taken from the source path and the owner text.
		/// </summary>
		protected internal void PushState()
		{
			ProxySettings2 backupData = null;
			string savedValue = base.D();
			try 
			{
				backupData = (ProxySettings2) this.GetRequestProxy().Clone();
			}
			catch(Exception) 
			{
			}
			base.ResetAll();
			n(savedValue);
			SetRequestUser(this.mSourcePath);
			SetRequestPassword(mInfo.Note);
			if(backupData != null) 
			{
				SetRequestProxy(backupData);
			}
		}	
		#endregion

		#region WebDAVNetDataEvents
		/// <summary>
		/// Every chunk is forwarded with its progress percent. Only index 1 chunks, received while
		/// SendDavRequest is running and whose status passes the check against "2", are decoded as
		/// ASCII and appended to the multistatus reader. Without an event sink nothing is fed to
		/// the reader. Reader errors go to ReportResult, and other ConnectionExceptions are
		/// swallowed.
		/// </summary>
		public override void OnDataBlock(int index, long offset, byte[] data)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnChunkReceived(index, offset, this.Chunks[index].GetPercent(offset), data);

				try 
				{
					if(index == 1 && this.mResponseState == 1 && TextHelper2.Matches<string, string>(this.GetStatusCode(this.GetStatusLine()), "2", 582, 638)) 
					{
						try 
						{
							string text = EncodingHelper.DecodeAsciiText(data);
							mMultiStatusReader.AppendString(text);
						}
						catch(ConnectionException exc) 
						{
							ReportResult(exc);
						}
					}
				}
				catch(ConnectionException)
				{
				}
			}
		}

		/// <summary>
		/// Forwarded as OnErrorRaised; the detail argument is not passed on.
		/// </summary>
		public override void OnMessageReceived(string name, int code, string description, string detail)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnErrorRaised(name, code, description);
			}
		}

		public override void OnError(int code, string description)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnStatusChanged(code, description);
			}
		}

		/// <summary>
		/// The base handler runs before the sink is told, as OnDataReceived.
		/// </summary>
		public override void OnClosed(int code, string text)
		{
			base.OnClosed(code, text);
			if(this.mEvents != null) 
			{
				this.mEvents.OnDataReceived(code, text);
			}
		}

		/// <summary>
		/// Headers are forwarded only while lastError is null; OnSetCookie applies the same rule.
		/// </summary>
		public override void OnHeader(string name, string value)
		{
			if(this.mEvents != null && this.lastError == null) 
			{
				this.mEvents.OnCookieReceived(name, value);
			}
		}

		public override void OnRedirect(string name, bool[] flags)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnFlagsChanged(name, flags);
			}
		}

		public override void OnStatus(string name, int code, string description)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnConnectionLost(name, code, description);
			}
		}

		public override void OnTransferStart(int value)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnRetry(value);
			}
		}

		public override void OnFinished(int value)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnTimeout(value);
			}
		}

		public override void OnResult(int code, string text)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnHeaderReceived(code, text);
			}
		}

		public override void OnSetCookie(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if(this.mEvents != null && this.lastError == null) 
			{
				this.mEvents.OnAuthenticationRequired(first, second, third, fourth, fifth, flag);
			}
		}

		public void OnProperty(string name, string value)
		{
			if(this.mEvents != null) 
			{
				this.mEvents.OnMessage(name, value);
			}
		}
		
		/// <summary>
		/// The entry is stored only when the limit is -1 or positive and not yet reached, so a
		/// limit of 0 stores none. With a limit of 2, a third resource is not stored, but the event
		/// is still raised for every resource.
		/// </summary>
		public virtual void AddResource(string first, string second, string third, string fourth, string fifth, string sixth)
		{	
			HostEntry r;
			if(this.mInfo.Height == -1 || (this.mInfo.Height > 0 && this.mResources.GetCount() < this.mInfo.Height))
			{
				r = new HostEntry(first, second, third, fourth, fifth, sixth);
				mResources.AddItem(r);
			}
			if(mEvents != null) 
			{
				mEvents.OnTransferProgress(first, second, third, fourth, fifth, sixth);
			}
		}
		#endregion
	}
}
