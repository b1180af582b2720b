/*
 * Drives requests to the Amazon Glacier vault API. Each public operation stores its inputs in
 * shared buffers, puts its operation number in ConnectTimeout and calls ExecuteOperation.
 * ExecuteOperation resets per-operation state, builds the path and query, picks the HTTP method,
 * adds headers, builds and hashes the body, signs, sends, and parses response headers or JSON back
 * into the same fields and lists. List operations page by keeping the response Marker in a
 * per-list buffer, and they empty their list only when that marker is empty, so later pages
 * accumulate. Multipart uploads depend on call order: InitiateMultipartUpload resets the running
 * size and part hashes, each UploadPart adds to them, and CompleteMultipartUpload combines them
 * into the archive tree hash. Optional client-side encryption routes uploads and job-output
 * downloads through temporary files or a decrypting stream, and parsed items and base events go to
 * the owner when it implements IDataWriter2.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace QuadeRix
{
  /// <summary>
  /// Request inputs, parsed results and paging markers all live in instance fields and in
  /// requestState. One instance therefore runs one operation at a time, and its results stay
  /// readable until the next operation's reset clears them.
  /// </summary>
  sealed class GlacierVaultClient : SignedQueryRequest
  {
    /// <summary>
    /// Every buffer and list is allocated before InitializeClient runs, because InitializeClient
    /// calls Clear on each of them. A ConnectionException thrown during that reset is swallowed, so
    /// construction still completes with whatever defaults were applied before the throw.
    /// </summary>
    public GlacierVaultClient(Object owner, Object context) : base(owner, context)
    {
      // Create collection objects
      this.requestState = new GlacierVaultState.RequestState();
      this.jobs = new ElementList();
      this.uploads = new ElementList();
      this.ParameterList = new ElementList();

      this.requestState.Vaults = new ElementList();

      this.notification = new CountedValue();

      this.ResponseReader = new HeaderCollection();
      this.TimestampText = new TextBuffer2();
      this.requestState.OutputData = new TextBuffer2();
      this.AmzDate = new TextBuffer2();

      this.vaultMarker = new TextBuffer2();
      this.requestState.JobMarker = new TextBuffer2();

      this.partMarker = new TextBuffer2();
      this.requestState.UploadMarker = new TextBuffer2();

      this.archiveId = new TextBuffer2();
      this.requestState.SnsTopic = new TextBuffer2();

      this.DateStamp = new TextBuffer2();
      this.archiveDescription = new TextBuffer2();
      this.PayloadHash = new TextBuffer2();

      this.requestState.UploadId = new TextBuffer2();
      this.requestState.JobId = new TextBuffer2();
      this.requestState.RetrievalRange = new TextBuffer2();

      this.QueryString = new TextBuffer2();
      this.CanonicalHeaders = new TextBuffer2();

      this.requestState.ContentHash = new TextBuffer2();
      this.requestState.Location = new TextBuffer2();

      this.SignedHeaderList = new TextBuffer2();

      this.HeaderValues = new StringList();
      this.EndpointHost = new TextBuffer2();
      this.encryptionIv = new TextBuffer2();
      this.encryptionPassword = new TextBuffer2();
      this.tempPath = new TextBuffer2();

      this.writer = null;
      // writer stays null unless the owner implements IDataWriter2. Every Notify method and event
      // override checks it before forwarding, so an owner without that interface gets no
      // callbacks.
      if (owner is IDataWriter2)
      {
        this.writer = (owner as IDataWriter2);
      }

      ((ProxyClient)this).hasListener = true;

      try
      {
        this.InitializeClient();
      }
      catch (ConnectionException) {}
    }

    /// <summary>
    /// Returns the local file path kept in ResponseReader. The as cast gives null when the stored
    /// value is not a string.
    /// </summary>
    public String GetText()
    {
      String obj1 = this.ResponseReader.GetValue() as String;
      return obj1;
    }

    /// <summary>
    /// Reads the same value as GetText, but the direct cast throws InvalidCastException rather than
    /// returning null when the stored value is not a string.
    /// </summary>
    public String GetTextValue()
    {
      object value = this.ResponseReader.GetValue();
      return (String)value;
    }

    /// <summary>
    /// A non-empty local path and the encryptor stream exclude each other: this setter drops the
    /// encryptor, and SetEncryptor clears this path in turn. Whichever was set last decides where
    /// LoadUploadData reads from.
    /// </summary>
    public void IndexOfEndpoint(String s)
    {
      this.ResponseReader.SetValue(s);

      // If we're setting the local file path, then reset the encryptor property
      // to null.
      if ((this.ResponseReader.Length() > 0))
      {
        this.encryptor = null;
      }
    }

    /// <summary>
    /// Reports base.IsConnected2. It does not call this class's own IsConnected2, which tests the
    /// part marker instead.
    /// </summary>
    public bool GetSecretKey()
    {
      bool b1;

      b1 = base.IsConnected2();

      return b1;
    }

    /// <summary>
    /// Returns the job-list paging marker that ParseJobList fills from the ListJobs response.
    /// SetArchiveDescription writes this same buffer.
    /// </summary>
    public String ResetRequest()
    {
      String obj1 = this.requestState.JobMarker.GetString() as String;
      return obj1;
    }

    /// <summary>
    /// Returns the vault-list paging marker filled by ParseVaultList. SetVaultName writes this same
    /// buffer.
    /// </summary>
    public String GetHttpMethod()
    {
      String obj1 = this.vaultMarker.GetString() as String;
      return obj1;
    }

    /// <summary>
    /// Returns the part-list paging marker filled by ParsePartList. SetJobId writes this same
    /// buffer.
    /// </summary>
    public String GetJobId()
    {
      String obj1 = this.partMarker.GetString() as String;
      return obj1;
    }

    /// <summary>
    /// Returns the multipart-upload paging marker filled by ParseUploadList. IndexOfAction writes
    /// this same buffer.
    /// </summary>
    public String GetRegion()
    {
      String obj1 = this.requestState.UploadMarker.GetString() as String;
      return obj1;
    }

    /// <summary>
    /// A non-empty marker means the last ListVaults response named a further page. The next
    /// ListVaults sends it as the marker query parameter, and while it is non-empty
    /// ResetForOperation keeps the vaults already collected.
    /// </summary>
    public bool HasMoreVaults()
    {
      bool b1;

      b1 = (this.vaultMarker.Length() > 0);
      return b1;
    }

    /// <summary>
    /// Tests the job-list marker in the same way, so a non-empty value means ListJobs has more
    /// pages to fetch.
    /// </summary>
    public bool AddSignatureParameters()
    {
      bool b1;

      b1 = (this.requestState.JobMarker.Length() > 0);
      return b1;
    }

    /// <summary>
    /// Tests the part-list marker, so a non-empty value means ListParts has more pages to fetch.
    /// </summary>
    public bool IsConnected2()
    {
      bool b1;

      b1 = (this.partMarker.Length() > 0);
      return b1;
    }

    /// <summary>
    /// Tests the multipart-upload marker, so a non-empty value means ListMultipartUploads has more
    /// pages to fetch.
    /// </summary>
    public bool HasMoreMultipartUploads()
    {
      bool b1;

      b1 = (this.requestState.UploadMarker.Length() > 0);
      return b1;
    }

    public bool GetOverwriteFlag()
    {
      bool b1;

      b1 = this.overwrite;
      return b1;
    }

    public void SetVerbose(bool c)
    {
      SetSecure(c);
    }

    public void SetArchiveDescription(String s)
    {
      this.requestState.JobMarker.SetText(s);
    }

    public void SetVaultName(String s)
    {
      this.vaultMarker.SetText(s);
    }

    public void SetJobId(String s)
    {
      this.partMarker.SetText(s);
    }

    public void IndexOfAction(String s)
    {
      this.requestState.UploadMarker.SetText(s);
    }

    /// <summary>
    /// Checked by PrepareDownloadTarget before a job-output download starts. ProcessEncryption also
    /// passes it on when it decrypts into an existing local path.
    /// </summary>
    public void SetOverwriteFlag(bool c)
    {
      this.overwrite = c;
    }

    public int GetEncryptionAlgorithm()
    {
      int i1;

      i1 = this.encryptionAlgorithm;
      return i1;
    }

    /// <summary>
    /// Selects the key and IV sizes in DeriveKeyAndIv and the decryptor class in CreateDecryptor.
    /// Only 0 through 9 are handled there, and CreateDecryptor throws error 2801 for any other
    /// value.
    /// </summary>
    public void SetEncryptionAlgorithm(int i)
    {
      this.encryptionAlgorithm = i;
    }

    /// <summary>
    /// The key text is kept in EndpointHost. DeriveKeyAndIv uses it directly only when encryptionIv
    /// is also non-empty; otherwise the password is used.
    /// </summary>
    public String GetEncryptionKey()
    {
      object value = this.EndpointHost.GetString();
      return (String)value;
    }

    public void SetEncryptionKey(String s)
    {
      this.EndpointHost.SetText(s);
    }

    public String GetEncryptionIv()
    {
      String obj1 = this.encryptionIv.GetString() as String;
      return obj1;
    }

    /// <summary>
    /// Stores the IV text in encryptionIv. A non-empty value alone is enough to turn on the
    /// encryption paths in LoadUploadData and PrepareDownloadTarget.
    /// </summary>
    public void IndexOfApiVersion(String s)
    {
      this.encryptionIv.SetText(s);
    }

    /// <summary>
    /// Returns the contents of encryptionPassword. ProcessEncryption uses this as the password
    /// whenever it is non-empty.
    /// </summary>
    public String GetSnsTopicArn()
    {
      object obj1 = this.encryptionPassword.GetString();
      return (String)obj1;
    }

    public void SetSecretKey(String s)
    {
      this.encryptionPassword.SetText(s);
    }

    public String GetTempPath()
    {
      String obj1 = this.tempPath.GetString() as String;
      return obj1;
    }

    /// <summary>
    /// The stored value is passed to FileWrapper.CreateForPath by ReadEncryptionKey each time a
    /// temporary file name is needed.
    /// </summary>
    public void SetTempPath(String s)
    {
      this.tempPath.SetText(s);
    }

    /// <summary>
    /// Accepts 1 to 255 by the measure AddSignedElementId returns, and only ASCII letters, digits,
    /// '.', '-' and '_'. For example, "my vault" is rejected at the space with the message Invalid
    /// character ' ' present in vault name. Null, empty and too-long names throw error 607 before
    /// any character is checked.
    /// </summary>
    void ValidateVaultName(String str)
    {
      // Throw an exception if the vaultName is empty.
      if ((str == null) || (((SessionBase)this).AddSignedElementId(str) == 0))
      {
        throw new ConnectionException(607, "Vault name can not be empty.");
      }

      if (((SessionBase)this).AddSignedElementId(str) > 255)
      {
        throw new ConnectionException(607, "Vault name is too long (must be <= 255).");
      }

      TextBuffer2 obj1 = new TextBuffer2();
      obj1.SetText(str);
      for (int i = 0; i < obj1.Length(); ++i)
      {
        char ch;
        bool b1, b2;
        ch = obj1.CharAt(i);
        b1 = (ch >= '0') && (ch <= '9');
        b2 = (ch >= 'a') && (ch <= 'z') || (ch >= 'A') && (ch <= 'Z');

        if (!((ch == '.') || (ch == '-') || (ch == '_') || b1 || b2))
        {
          TextBuffer2 obj2 = new TextBuffer2();
          obj2.Append("Invalid character '");
          obj2.AppendChar(ch);
          obj2.Append("' present in vault name.");
          throw new ConnectionException(607, obj2.GetString());
        }
      }
    }

    /// <summary>
    /// Must run before ExecuteOperation for a job-output download, because it decides where the
    /// response body goes. The overwrite check comes first, so an existing local file stops the
    /// call before any request is sent.
    /// </summary>
    void PrepareDownloadTarget(TextBuffer2 fileData)
    {
      // If overwriting of local files is forbidden, and the local file
      // already exists, we won't attempt to download the file.
      if ((this.overwrite == false) && new FileWrapper(this.GetText()).Exists())
      {
        throw new ConnectionException(609, "LocalFile exists and Overwrite is set to False.");
      }

      // If client-side encryption of the file contents is to be performed,
      // then a download to temp file or through a decrypting stream is required.
      if ((this.encryptionPassword.Length() > 0) || (this.EndpointHost.Length() > 0) || (this.encryptionIv.Length() > 0))
      {
        // With a caller-supplied output stream, the decryptor built from the current key settings
        // wraps that stream in an EncryptingStream. Data is then decrypted as it arrives, and no
        // temporary file is made.
        if (((TransferConnection)this).GetOutputStream() != null)
        {
          DecryptionModeTransform p = this.CreateDecryptor();
          object obj1 = ((TransferConnection)this).GetOutputStream();
          EncryptingStream obj2 = new EncryptingStream((obj1 as StreamWrapper), p);
          ((TransferConnection)this).SetOutputStream(obj2);
        }
        else
        {
          // Without a stream, the download lands in a fresh temporary file whose name comes back
          // through fileData. GetJobOutput decrypts that file afterwards and then deletes it.
          this.ReadEncryptionKey(fileData);
          ((TransferConnection)this).SetTargetFilePath(fileData.GetString());
        }
      }
      else if (((TransferConnection)this).GetOutputStream() == null)
      {
        // If a local file is to be downloaded, channel the downloaded data
        // directly to the local file.
        this.ApplyResult(this.ResponseReader);
      }
    }

    /// <summary>
    /// Lowercases the topic before the prefix check, so "ARN:AWS:SNS:..." passes. An empty topic,
    /// or one with any other prefix, throws error 610 before the request is built.
    /// </summary>
    void ValidateSnsTopic()
    {
      TextBuffer2 obj1 = new TextBuffer2();
      obj1.SetText(this.notification.GetValue());
      obj1.ToLower();
      bool b1 = (obj1.StartsWith("arn:aws:sns") == true);

      if (!b1)
      {
        throw new ConnectionException(ErrorInvalidSnsTopic, "A valid SNS Topic must be set before attempting this operation.");
      }
    }

    /// <summary>
    /// Only acts when ListParts has filled ParameterList since the last InitiateMultipartUpload. It
    /// then rebuilds archiveSize and the per-part hashes from the listed parts, replacing what
    /// UploadPart calls gathered. With an empty list the values gathered during the upload are
    /// kept.
    /// </summary>
    void CollectPartHashes()
    {
      if (this.ParameterList.GetCount() != 0)
      {
        this.archiveSize = 0L;
        this.HeaderValues.Clear();

        for (int i = 0; i < this.ParameterList.GetCount(); ++i)
        {
          TimedRecord o = (TimedRecord)this.ParameterList.GetItem(i);
          TextBuffer2 s1 = new TextBuffer2();
          TextBuffer2 s2 = new TextBuffer2();

          // Each part's byte count comes from ParseRangeLength. For example, three full 1 MB parts
          // give an archiveSize of 3145728.
          this.archiveSize += o.GetExtraCount();
          s2.SetText(o.GetNote());
          this.EncodeLatin1(s2, s1);

          this.HeaderValues.AddRange(s1.GetString(), s1.Length());
        }
      }
    }

    /// <summary>
    /// Runs in GetJobOutput's finally block, so the target path is reset even when the request
    /// throws. When Chunks[1].total is zero and a local path is set, the target file is opened at
    /// offset 0 and the streams are closed before the reset.
    /// </summary>
    void FinishDownload()
    {
      if (this.Chunks[1].total == 0L && this.ResponseReader.Length() > 0)
      {
        ((TransferConnection)this).OpenTargetFile(0L);
        base.CloseStreams();
      }

      // Always reset the target file name.
      ((TransferConnection)this).SetTargetFilePath("");
    }

    /// <summary>
    /// Maps operation numbers to verbs. PUT is used for 1, 5 and 19; DELETE for 2, 7, 9 and 16;
    /// POST for 8, 10, 14 and 15. GET is used for 3, 4, 6, 11, 12, 13, 17 and 18 and for any
    /// unlisted number.
    /// </summary>
    void ApplyHttpMethod()
    {
      switch (this.ConnectTimeout)
      {
        case 1:
          SetHttpMethod("PUT");
          break;
        case 2:
          SetHttpMethod("DELETE");
          break;
        case 3:
          SetHttpMethod("GET");
          break;
        case 4:
          SetHttpMethod("GET");
          break;
        case 5:
          SetHttpMethod("PUT");
          break;
        case 6:
          SetHttpMethod("GET");
          break;
        case 7:
          SetHttpMethod("DELETE");
          break;
        case 8:
          SetHttpMethod("POST");
          break;
        case 9:
          SetHttpMethod("DELETE");
          break;
        case 10:
          SetHttpMethod("POST");
          break;
        case 11:
          SetHttpMethod("GET");
          break;
        case 12:
          SetHttpMethod("GET");
          break;
        case 13:
          SetHttpMethod("GET");
          break;
        case 14:
          SetHttpMethod("POST");
          break;
        case 15:
          SetHttpMethod("POST");
          break;
        case 16:
          SetHttpMethod("DELETE");
          break;
        case 17:
          SetHttpMethod("GET");
          break;
        case 18:
          SetHttpMethod("GET");
          break;
        case 19:
          SetHttpMethod("PUT");
          break;
        default:
          SetHttpMethod("GET");
          break;
      }
    }

    /// <summary>
    /// Replaces dest with the raw bytes received for the current response.
    /// </summary>
    void StoreResponseData(TextBuffer2 dest)
    {
      dest.SetData(this.GetReceivedBytes());
    }

    /// <summary>
    /// Clears only the outputs of the operation about to run, so results of other operations stay
    /// readable. RequestId text is cleared for every operation.
    /// </summary>
    void ResetForOperation()
    {
      // Any code that is common for all methods should appear
      // in this function.
      switch (this.ConnectTimeout)
      {
        case 1:
          this.requestState.Location.Clear();
          break;
        case 4:
          // A non-empty marker means a later page is being fetched, so the vaults already
          // collected are kept and the new page is appended.
          if (this.vaultMarker.Length() != 0)
          {
            break;
          }
          // Empty the local list object
          ListClearer.ClearList<System.Collections.ArrayList>(this.requestState.Vaults, '\u000B', 'X');
          break;
        case 3:
          // Empty the local list object
          ListClearer.ClearList<System.Collections.ArrayList>(this.requestState.Vaults, '\u02A6', '\u02F5');
          break;
        case 6:
        case 7:
          this.notification.ResetEntry();
          break;
        case 8:
          // This ensures we don't use any old values of the location field if the
          // response headers lack the Location field.
          this.requestState.Location.Clear();
          this.archiveId.Clear();
          break;
        case 10:
          this.requestState.Location.Clear();
          this.requestState.JobId.Clear();
          break;
        case 11:
          // Empty the local list object
          ListClearer.ClearList<System.Collections.ArrayList>(this.jobs, '\u01A2', '\u01F1');
          break;
        case 13:
          // The job list is emptied only on a first page, when the marker is empty, in the same
          // way as the vault list.
          if (this.requestState.JobMarker.Length() != 0)
          {
            break;
          }
          // Empty the local list object
          ListClearer.ClearList<System.Collections.ArrayList>(this.jobs, '2', 'a');
          break;
        case 14:
          // This ensures we don't use any old values of the location field if the
          // response headers lack the Location field.
          this.requestState.Location.Clear();
          // Starting a new multipart upload also empties ParameterList. CollectPartHashes then
          // keeps the hashes gathered by UploadPart unless ListParts runs again.
          this.requestState.UploadId.Clear();
          ListClearer.ClearList<System.Collections.ArrayList>(this.ParameterList, '\u0144', '\u0117');
          break;
        case 17:
          // The part list is emptied only on a first page, when the part marker is empty.
          if (this.partMarker.Length() != 0)
          {
            break;
          }
          ListClearer.ClearList<System.Collections.ArrayList>(this.ParameterList, '\u0014', 'G');
          break;
        case 18:
          // The upload list is emptied only on a first page, when the upload marker is empty.
          if (this.requestState.UploadMarker.Length() != 0)
          {
            break;
          }
          // Empty the local list object
          ListClearer.ClearList<System.Collections.ArrayList>(this.uploads, '\u019A', '\u01C9');
          break;
        case 15:
          this.requestState.Location.Clear();
          this.archiveId.Clear();
          break;
        default:
          break;
      }

      // Clear the responses
      this.TimestampText.Clear();
    }

    /// <summary>
    /// PageNumber holds the JobInventoryFormat option: 0 gives "JSON", 1 gives "CSV", and any other
    /// value gives an empty string. The result is written unchanged into the inventory-retrieval
    /// body.
    /// </summary>
    String GetInventoryFormatText()
    {
      String p;

      if (this.PageNumber == 0)
      {
        p = "JSON";
      }
      else if (this.PageNumber == 1)
      {
        p = "CSV";
      }
      else
      {
        p = "";
      }

      return p;
    }

    /// <summary>
    /// CompletionFilter holds the JobCompletionFilter option: 1 gives "true", 2 gives "false", and
    /// 0 or any other value gives an empty string for the completed query parameter.
    /// </summary>
    String GetCompletionFilterText()
    {
      String p;

      if (this.requestState.CompletionFilter == 1)
      {
        p = "true";
      }
      else if (this.requestState.CompletionFilter == 2)
      {
        p = "false";
      }
      else
      {
        p = "";
      }

      return p;
    }

    /// <summary>
    /// MaxRetries holds the JobStatusFilter option: 1, 2 and 3 give "InProgress", "Succeeded" and
    /// "Failed". Any other value gives an empty string for the statuscode parameter.
    /// </summary>
    String GetStatusFilterText()
    {
      String p;

      if (this.MaxRetries == 1)
      {
        p = "InProgress";
      }
      else if (this.MaxRetries == 2)
      {
        p = "Succeeded";
      }
      else if (this.MaxRetries == 3)
      {
        p = "Failed";
      }
      else
      {
        p = "";
      }

      return p;
    }

    /// <summary>
    /// Builds the Events JSON array for setVaultNotifications from the topic's count. 1 gives
    /// archive retrieval only, 2 gives inventory retrieval only, and 0 or any other value lists
    /// both events.
    /// </summary>
    String GetEventsJson(int c)
    {
      String p;

      switch (c)
      {
        case 1:
          p = "[\"ArchiveRetrievalCompleted\"]";
          break;

        case 2:
          p = "[\"InventoryRetrievalCompleted\"]";
          break;

        default:
          p = "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
          break;
      }

      return p;
    }

    /// <summary>
    /// Does the reverse of GetEventsJson with a case-insensitive search. For example,
    /// "[\"ArchiveRetrievalCompleted\"]" gives 1, while text naming both events, or neither, gives
    /// 0.
    /// </summary>
    int ParseEvents(String str)
    {
      int i;

      TextBuffer2 obj1 = new TextBuffer2();
      obj1.SetText(str);
      obj1.ToLower();
      bool b0 = obj1.Contains("archiveretrievalcompleted");
      bool b1 = obj1.Contains("inventoryretrievalcompleted");

      if (b0 && !b1)
      {
        i = 1;
      }
      else if (!b0 && b1)
      {
        i = 2;
      }
      else
      {
        i = 0;
      }

      return i;
    }

    /// <summary>
    /// An unrecognised action, including an empty one, falls back to 0, the same value as
    /// ArchiveRetrieval.
    /// </summary>
    int ParseJobAction(String str)
    {
      int i;

      // action: ArchiveRetrieval / InventoryRetrieval
      if (((SessionBase)this).CompareOrdinal(str, "ArchiveRetrieval") == 0)
      {
        i = 0;
      }
      else if (((SessionBase)this).CompareOrdinal(str, "InventoryRetrieval") == 0)
      {
        i = 1;
      }
      else
      {
        i = 0;
      }

      return i;
    }

    /// <summary>
    /// Does the reverse of GetStatusFilterText. Any unrecognised status, including an empty one,
    /// gives 0.
    /// </summary>
    int ParseStatusCode(String str)
    {
      int i;

      // status code: InProgress / Succeeded / Failed
      if (((SessionBase)this).CompareOrdinal(str, "InProgress") == 0)
      {
        i = 1;
      }
      else if (((SessionBase)this).CompareOrdinal(str, "Succeeded") == 0)
      {
        i = 2;
      }
      else if (((SessionBase)this).CompareOrdinal(str, "Failed") == 0)
      {
        i = 3;
      }
      else
      {
        i = 0;
      }

      return i;
    }

    /// <summary>
    /// Keeps the text before the first '-' and parses it. For example, "1048576-2097151" gives
    /// 1048576. When the dash is missing or comes first, the whole string is passed to ToLong.
    /// </summary>
    long ParseRangeStart(String str)
    {
      long i;

      TextBuffer2 obj1 = new TextBuffer2();
      obj1.SetText(str);
      int k = obj1.IndexOf("-");

      if (k > 0)
      {
        obj1.KeepRange(0, k);
      }

      i = obj1.ToLong();

      return i;
    }

    /// <summary>
    /// Computes end minus start plus one, because the range is inclusive. For example, "0-1048575"
    /// gives 1048575 - 0 + 1 = 1048576 bytes.
    /// </summary>
    long ParseRangeLength(String str)
    {
      long i;

      TextBuffer2 obj1 = new TextBuffer2();
      obj1.SetText(str);
      int k = obj1.IndexOf("-");

      if (k > 0)
      {
        obj1.RemoveFirst(k + 1);
      }

      long obj2 = obj1.ToLong();
      long length = this.ParseRangeStart(str);
      i = obj2 - length + 1;

      return i;
    }

    /// <summary>
    /// Each operation picks a path template with bracketed tokens and adds its own paging and
    /// filter query parameters. The tokens are then filled from the stored ids, and SetPath
    /// receives the result.
    /// </summary>
    void BuildRequestPath()
    {
      TextBuffer2 s = new TextBuffer2();

      this.ClearQueryState();

      switch (this.ConnectTimeout)
      {
        case 1:
          // createVault
          // [accountId]/vaults/[vaultName]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]");
          break;
        case 4:
          // listVaults
          // [accountId]/vaults?marker=[marker]&limit=[limit]
          s.Append("[ACCOUNTID]/vaults");
          // The limit comes from MaxListVaultResults, which InitializeClient sets to 1000. The
          // marker is whatever the previous ListVaults response stored.
          this.AddIntParam("limit", this.requestState.MaxVaultResults, 1000);
          this.AddStringParam("marker", this.vaultMarker.GetString(), "");
          break;
        case 2:
          // deleteVault
          // [accountId]/vaults/[vaultName]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]");
          break;
        case 3:
          // describeVault
          // [accountId]/vaults/[vaultName]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]");
          break;
        case 5:
        case 6:
        case 7:
          // setVaultNotifications / getVaultNotifications / deleteVaultNotifications
          // [accountId]/vaults/[vaultName]/notification-configuration
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/notification-configuration");
          break;
        case 8:
          // uploadArchive
          // [accountId]/vaults/[vaultName]/archives
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/archives");
          break;
        case 9:
          // deleteArchive
          // [accountId]/vaults/[vaultName]/archives/[archiveId]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/archives/[ARCHIVEID]");
          break;
        case 10:
          // initiateArchiveRetrievalJob
          // [accountId]/vaults/[vaultName]/jobs
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/jobs");
          break;
        case 13:
          // listJobs
          // [accountId]/vaults/[vaultName]/jobs?limit=[limit]&marker=[marker]&statuscode=[statuscode]&completed=[completed]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/jobs");
          // All four listJobs parameters are added on every call. The filter texts are empty when
          // their options are 0.
          this.AddStringParam("completed", this.GetCompletionFilterText(), "");
          this.AddIntParam("limit", this.requestState.MaxJobResults, 1000);
          this.AddStringParam("marker", this.requestState.JobMarker.GetString(), "");
          this.AddStringParam("statuscode", this.GetStatusFilterText(), "");
          break;
        case 11:
          // describeJob
          // [accountId]/vaults/[vaultName]/jobs/[jobId]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/jobs/[JOBID]");
          break;
        case 12:
          // getJobOutput
          // [accountId]/vaults/[vaultName]/jobs/[jobId]/output
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/jobs/[JOBID]/output");
          break;
        case 14:
          // initiateMultipartUpload
          // [accountId]/vaults/[vaultName]/multipart-uploads
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/multipart-uploads");
          break;
        case 18:
          // listMultipartUploads
          // [accountId]/vaults/[vaultName]/multipart-uploads?marker=[marker]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/multipart-uploads");

          // Add additional query string params specific to this method.
          this.AddIntParam("limit", this.PageSize, 1000);
          this.AddStringParam("marker", this.requestState.UploadMarker.GetString(), "");
          break;
        case 19:
        case 15:
        case 16:
          // uploadMultipartPart
          // [accountId]/vaults/[vaultName]/multipart-uploads/[multipartUploadId]
          // completeMultipartUpload
          // [accountId]/vaults/[vaultName]/multipart-uploads/[multipartUploadId]
          // abortMultipartUpload
          // [accountId]/vaults/[vaultName]/multipart-uploads/[multipartUploadId]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
          break;
        case 17:
          // listParts
          // [accountId]/vaults/[vaultName]/multipart-uploads/[multipartUploadId]?limit=[limit]&marker=[marker]
          s.Append("[ACCOUNTID]/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");

          // Add additional query string params specific to this method.
          this.AddIntParam("limit", this.maxPartResults, 1000);
          this.AddStringParam("marker", this.partMarker.GetString(), "");
          break;
        default:
          break;
      }

      // Replace template tokens if present.
      s.Replace("[ACCOUNTID]", "-");
      s.Replace("[VAULTNAME]", this.EncodeValue(this.DateStamp.GetString()));
      s.Replace("[ARCHIVEID]", this.EncodeValue(this.archiveId.GetString()));
      s.Replace("[JOBID]", this.EncodeValue(this.requestState.JobId.GetString()));
      s.Replace("[MULUPLOADID]", this.EncodeValue(this.requestState.UploadId.GetString()));

      this.SetPath(s.GetString());
    }

    /// <summary>
    /// Must run before BuildRequestBody. ClearParams here starts the header set afresh, and
    /// BuildRequestBody then adds the tree-hash, Content-Range and content-hash headers on top.
    /// </summary>
    void AddRequestHeaders()
    {
      TextBuffer2 field = new TextBuffer2();

      this.ClearParams();

      // ------------------------------------
      // Add HTTP header and query params
      // ------------------------------------

      // Always send the version header
      this.AddHeader("x-amz-glacier-version", this.GetApiVersion());

      switch (this.ConnectTimeout)
      {
        case 8:
          // uploadArchive
          // x-amz-glacier-version: ""2012-06-01""
          // x-amz-content-sha256: [sha256Value]
          // x-amz-sha256-tree-hash: [treeHashValue]
          // x-amz-archive-description: [archiveDescriptionValue]

          this.AddHeader("x-amz-archive-description", this.archiveDescription.GetString());
          break;
        case 12:
          // Outgoing headers:
          if (!(this.QueryString.Length() > 0))
          {
            break;
          }

          field.SetText("bytes=");
          field.Append(this.QueryString.GetString());
          this.AddHeader("Range", field.GetString());
          break;

        case 14:
          // initiateMultipartUpload
          // x-amz-glacier-version: ""2012-06-01""
          // x-amz-part-size: [partSizeBytes]
          // x-amz-archive-description: [optArchiveDescriptionValue]
          field.AppendInt(this.partSizeMb * 1024 * 1024);
          this.AddHeader("x-amz-archive-description", this.archiveDescription.GetString());
          this.AddHeader("x-amz-part-size", field.GetString());
          break;
        // The part's tree hash and Content-Range headers are added later, in BuildRequestBody,
        // once the part data has been read.
        case GlacierVaultClient.OpUploadMultipartPart:
          // uploadMultipartPart
          // x-amz-glacier-version: ""2012-06-01""
          // x-amz-content-sha256: [sha256Value]
          // x-amz-sha256-tree-hash: [partTreeHashValue]
          // Content-Type: application/octet-stream

          this.AddHeader("Content-Type", "application/octet-stream");
          break;
        case 15:
          // completeMultipartUpload
          // x-amz-glacier-version: ""2012-06-01""
          // x-amz-content-sha256: [sha256Value]
          // x-amz-archive-size: [archiveSize]
          // x-amz-sha256-tree-hash: [archiveTreeHash]
          {
            TextBuffer2 field2 = new TextBuffer2();
            // archiveSize and the per-part hashes must already hold every part, either through
            // UploadPart calls or through CollectPartHashes, before this header is built.
            field.AppendLong(this.archiveSize);
            this.ComputeArchiveTreeHash(field2);
            this.AddHeader("x-amz-sha256-tree-hash", field2.GetString());
            this.AddHeader("x-amz-archive-size", field.GetString());
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Splits the source into 1 MB chunks, hashes each with SHA-256 and concatenates the digests,
    /// then hands the list to CombineTreeHashes. For example, a 2.5 MB source gives chunks of 1 MB,
    /// 1 MB and 0.5 MB, that is three digests or 96 bytes. An empty source skips the loop, so an
    /// empty digest list is passed on.
    /// </summary>
    void ComputeTreeHash(TextBuffer2 source, TextBuffer2 sha256Base64, bool calcTreeHash)
    {
      TextBuffer2 remainingData = new TextBuffer2();
      TextBuffer2 fileHash = new TextBuffer2();
      TextBuffer2 buf = new TextBuffer2();
      int bufSize = 1024*1024;

      // 1. divide it into 1 MB chunks
      // 2. compute a SHA256 hash for each chunk
      // 3. combine the chunk hashes
      // 4. hash the combined hashes

      remainingData.SetRange(source.GetString(), source.Length());

      while (remainingData.Length() > 0)
      {
        // Copy up to 1Mb into buf

        int numInBuf;
        numInBuf = ((remainingData.Length() > bufSize) ? (bufSize) : (remainingData.Length()));
        buf.SetRange(remainingData.GetString(), numInBuf);
        this.ComputeHash(buf, "sha-256", 0, sha256Base64);
        fileHash.AppendRange(sha256Base64.GetString(), sha256Base64.Length());

        // Remove from remainingData that portion removed for buf...

        if (numInBuf == remainingData.Length())
        {
          // Clearing the buffer when the chunk used up the rest ends the loop without calling
          // RemoveFirst on the full length.
          remainingData.Clear();
        }
        else
        {
          remainingData.RemoveFirst(numInBuf);
        }
      }

      this.CombineTreeHashes(fileHash, sha256Base64, calcTreeHash);
    }

    /// <summary>
    /// Reduces the concatenated digests level by level until one 32-byte root remains, and returns
    /// it as hex text or raw bytes depending on calcTreeHash. sha256Base64 is used as scratch space
    /// for each digest and only holds the result at the end.
    /// </summary>
    void CombineTreeHashes(TextBuffer2 fileHash, TextBuffer2 sha256Base64, bool calcTreeHash)
    {
      TextBuffer2 hash = new TextBuffer2();
      TextBuffer2 otherHash = new TextBuffer2();
      TextBuffer2 bigBuf = new TextBuffer2();

      sha256Base64.Clear();

      otherHash.SetRange(fileHash.GetString(), fileHash.Length());
      // Each pass hashes adjacent 64-byte pairs, and an odd digest left at the end is carried up
      // unchanged. For example, 96 bytes become one pair hash plus the carried digest, 64 bytes in
      // all, and the next pass hashes those into the 32-byte root. The loop relies on every digest
      // being DigestSize bytes.
      while (otherHash.Length() > GlacierVaultClient.DigestSize)
      {
        // Take combined hash and split if > 32 bytes
        hash.SetRange(otherHash.GetString(), otherHash.Length());
        otherHash.Clear();
        while (hash.Length() >= 64)
        {
          // Copy 64 bytes into bigBuf and hash them
          bigBuf.SetRange(hash.GetString(), 64);
          this.ComputeHash(bigBuf, "sha-256", 0, sha256Base64);
          otherHash.AppendRange(sha256Base64.GetString(), sha256Base64.Length());
          if (64 == hash.Length())
          {
            hash.Clear();
          }
          else
          {
            hash.RemoveFirst(64);
          }
        }
        otherHash.AppendRange(hash.GetString(), hash.Length());
      }

      // Part uploads ask for raw bytes so that UploadPart can store the binary root for the later
      // archive hash. Whole-archive callers ask for hex text, which is the form the header needs.
      if (calcTreeHash)
      {
        sha256Base64.Clear();
        this.EncodeHex(otherHash, sha256Base64);
      }
      else
      {
        sha256Base64.SetRange(otherHash.GetString(), otherHash.Length());
      }
    }

    /// <summary>
    /// Concatenates the stored binary part roots in upload order and reduces them as one more tree,
    /// giving the hex hash sent with completeMultipartUpload. Hashes stored out of part order would
    /// give a different root.
    /// </summary>
    void ComputeArchiveTreeHash(TextBuffer2 hash)
    {
      TextBuffer2 fileHash = new TextBuffer2();
      for (int i = 0; i < this.HeaderValues.Count(); ++i)
      {
        fileHash.AppendRange(this.HeaderValues.GetItem(i), this.HeaderValues.GetItemLength(i));
      }

      this.CombineTreeHashes(fileHash, hash, true);
    }

    /// <summary>
    /// Reads the whole source into sBuf. A non-empty path opens that file, otherwise the local file
    /// is opened when no stream is set, and otherwise the encryptor stream is read. Any failure
    /// becomes error 2801. A stream opened here is closed in finally. A stream supplied by the
    /// caller is not closed.
    /// </summary>
    int ReadSource(TextBuffer2 sBuf, String path)
    {
      object enc = this.encryptor;
      bool b0 = false;

      try
      {
        // An explicit path takes priority, and LoadUploadData uses it for the encrypted temporary
        // file. Otherwise a set local path is opened only when no encryptor stream is present.
        if (((SessionBase)this).AddSignedElementId(path) > 0)
        {
          enc = new FileReadStream(path);
          b0 = true;
        }
        else if (!(enc is StreamWrapper) && EncodeStream.GetLength<string>(this.GetText(), 920, 943) > 0)
        {
          enc = new FileReadStream(this.GetText());
          b0 = true;
        }

        byte[] buf = new byte[SessionBase.MaxBufferSize];
        int numRead = 0;

        // Reads in blocks of SessionBase.MaxBufferSize bytes until Read returns zero or less,
        // appending each block to sBuf.
        while ((numRead = ((StreamWrapper)enc).Read(buf)) > 0)
        {
          sBuf.AppendBytes(buf, numRead);
        }
      }
      catch (Exception)
      {
        throw new ConnectionException(2801, "Error encrypting object.");
      }
      finally
      {
        if (b0 && (StreamWrapper)enc != null)
        {
          try
          {
            ((StreamWrapper)enc).Close();
          }
          catch (Exception) {}
        }
      }

      return 0;
    }

    /// <summary>
    /// Picks the upload source in priority order: encryption settings, then the encryptor stream,
    /// then the local file path, then the in-memory OutputData. src ends up holding exactly the
    /// bytes that will be hashed and sent.
    /// </summary>
    void LoadUploadData(TextBuffer2 src)
    {
      // Prepare the source...
      TextBuffer2 tempSrc = new TextBuffer2();

      // The condition is true when any of the password, key or IV is non-empty.
      bool b1 = !(this.encryptionPassword.Length() <= 0 && this.EndpointHost.Length() <= 0 && !(this.encryptionIv.Length() > 0));
      if (b1 == true)
      {
        // The data is first encrypted into a temporary file named by ReadEncryptionKey, then read
        // back into src. The file is deleted afterwards.
        this.ReadEncryptionKey(tempSrc);
        this.ProcessEncryption(tempSrc.GetString(), true, this.requestState.OutputData.ToBytes(), this.requestState.OutputData.Length(), false, this.encryptor);
        this.ReadSource(src, tempSrc.GetString());
        this.DeleteLocalFile(tempSrc.GetString());
      }
      else if (this.encryptor != null)
      {
        this.ReadSource(src, "");
      }
      else if (this.ResponseReader.Length() > 0)
      {
        // Throws error 608 before reading when the local file is missing, so no request is sent.
        if (new FileWrapper(this.GetText()).Exists() == false)
        {
          throw new ConnectionException(608, TransferPump.FormatMessage<String, String, String>("Cannot open file \"", this.GetText(), "\" for reading.", '\u023A', '\u0231'));
        }
        // Process from a file path.
        this.ReadSource(src, "");
      }
      else
      {
        src.SetData(this.requestState.OutputData.ToBytes());
      }
    }

    /// <summary>
    /// Builds the request body for the current operation and may add body-dependent headers, so it
    /// must follow AddRequestHeaders and come before signing. Operations without a case send an
    /// empty body, whose SHA-256 is still computed for signing.
    /// </summary>
    void BuildRequestBody()
    {
      TextBuffer2 strBuf = new TextBuffer2();
      TextBuffer2 calculatedSha256 = new TextBuffer2();
      TextBuffer2 base64Sha = new TextBuffer2();
      long dataSize;
      long bytesOffset, bytesEnd;

      switch (this.ConnectTimeout)
      {
        case 5:
          // setVaultNotifications
          strBuf.Append("{\r\n");
          strBuf.Append("\"SNSTopic\":\"");
          // The topic and event choice come from the CountedValue set by SetSnsTopic, after
          // ValidateSnsTopic has checked the prefix.
          strBuf.Append(this.notification.GetValue());
          strBuf.Append("\",\r\n\"Events\":");
          strBuf.Append(this.GetEventsJson(this.notification.GetCount()));
          strBuf.Append("\r\n}");
          break;
        case 8:
          // uploadArchive
          // Sets strBuf with contents of upload file correctly encrypted.
          this.LoadUploadData(strBuf);

          this.ComputeTreeHash(strBuf, calculatedSha256, true);
          this.AddHeader("x-amz-sha256-tree-hash", calculatedSha256.GetString());
          break;
        case 10:
          // ReadTimeout holds the jobType passed to InitiateJob: 0 builds an archive-retrieval
          // request and 1 builds an inventory-retrieval request. Any other value leaves the body
          // empty.
          if (this.ReadTimeout == 0)
          {
            strBuf.Append("{\r\n");
            strBuf.Append("\"Type\":\"archive-retrieval\",\r\n");

            strBuf.Append("\"ArchiveId\":\"");
            strBuf.Append(this.archiveId.GetString());
            strBuf.Append("\",\r\n\"Description\":\"");
            strBuf.Append(this.CanonicalHeaders.GetString());
            strBuf.Append("\",\r\n");

            // RetrievalByteRange is included only when the JobRetrievalByteRange option has been
            // set.
            if (this.requestState.RetrievalRange.Length() > 0)
            {
              strBuf.Append("\"RetrievalByteRange\":\"");
              strBuf.Append(this.requestState.RetrievalRange.GetString());
              strBuf.Append("\",\r\n");
            }

            strBuf.Append("\"SNSTopic\":\"");
            strBuf.Append(this.requestState.SnsTopic.GetString());
            strBuf.Append("\"\r\n}");
          }
          else if (this.ReadTimeout == 1)
          {
            strBuf.Append("{\r\n");
            strBuf.Append("\"Type\":\"inventory-retrieval\",\r\n");
            strBuf.Append("\"Description\":\"");
            strBuf.Append(this.CanonicalHeaders.GetString());
            strBuf.Append("\",\r\n\"Format\":\"");
            strBuf.Append(this.GetInventoryFormatText());
            strBuf.Append("\",\r\n\"SNSTopic\":\"");
            strBuf.Append(this.requestState.SnsTopic.GetString());
            strBuf.Append("\"\r\n}");
          }
          break;
        case 19:
          // uploadMultipartPart
          // The tree hash of a part is computed from its 1 MB chunks.

          this.LoadUploadData(strBuf);

          dataSize = (this.partSizeMb*1024*1024);
          bytesOffset = (this.BufferSize2*dataSize);
          bytesEnd = ((strBuf.Length()+bytesOffset)-1);
          // archiveSize and the binary part roots accumulate across UploadPart calls.
          // CompleteMultipartUpload reads them, so parts must be uploaded in index order for the
          // combined hash to match.
          this.archiveSize += strBuf.Length();

          this.ComputeTreeHash(strBuf, calculatedSha256, false);

          this.HeaderValues.AddRange(calculatedSha256.GetString(), calculatedSha256.Length());
          this.EncodeHex(calculatedSha256, base64Sha);

          this.AddHeader("x-amz-sha256-tree-hash", base64Sha.GetString());

          calculatedSha256.SetText("bytes ");
          calculatedSha256.AppendLong(bytesOffset);

          calculatedSha256.Append("-");
          calculatedSha256.AppendLong(bytesEnd);
          calculatedSha256.Append("/*");

          this.AddHeader("Content-Range", calculatedSha256.GetString());
          break;
        default:
          break;
      }

      this.ParseResponseStream(strBuf);

      // ContentHash is computed for every operation because signing needs it. The
      // x-amz-content-sha256 header, however, is added only for uploadArchive and
      // uploadMultipartPart.
      this.HashSha256(strBuf, this.requestState.ContentHash);
      bool b1 = !(this.ConnectTimeout != 8 && this.ConnectTimeout != GlacierVaultClient.OpUploadMultipartPart);
      if (b1)
      {
        this.AddHeader("x-amz-content-sha256", this.requestState.ContentHash.GetString());
      }
    }

    /// <summary>
    /// Reads the six vault fields under path, appends a new record to the vault list and, when
    /// asResponse is true, reports it through NotifyJobSummary. With jSonArrayFormat set, the list
    /// is emptied first, so a single describeVault leaves exactly one entry.
    /// </summary>
    void ParseVault(String path, bool jSonArrayFormat, bool asResponse)
    {
      if (jSonArrayFormat == true)
      {
        ListClearer.ClearList<System.Collections.ArrayList>(this.requestState.Vaults, '\u00F5', '\u00A6');
      }

      TextRecord item = new TextRecord();
      TextBuffer2 j1 = new TextBuffer2();
      TextBuffer2 j2 = new TextBuffer2();
      TextBuffer2 j3 = new TextBuffer2();
      TextBuffer2 j4 = new TextBuffer2();
      TextBuffer2 j5 = new TextBuffer2();
      TextBuffer2 j6 = new TextBuffer2();

      this.AppendParameter(path, "CreationDate", j1);
      this.AppendParameter(path, "LastInventoryDate", j2);
      this.AppendParameter(path, "NumberOfArchives", j3);
      this.AppendParameter(path, "SizeInBytes", j4);
      this.AppendParameter(path, "VaultARN", j5);
      this.AppendParameter(path, "VaultName", j6);

      item.SetBase(j1.GetString());
      item.SetTail(j2.GetString());
      // Count and size are parsed with ToInt and ToLong.
      item.SetCount(j3.ToInt());
      item.SetTotal(j4.ToLong());
      item.SetHead(j5.GetString());
      item.SetMiddle(j6.GetString());

      SessionHandler.AddToList<System.Collections.ArrayList, Object>(this.requestState.Vaults, item, 3, 102);

      if (asResponse)
      {
        this.NotifyJobSummary(item.GetBase(), item.GetTail(), item.GetHead(), item.GetMiddle(), item.GetCount(), item.GetTotal());
      }
    }

    /// <summary>
    /// Stores the response Marker for paging, then parses each entry of /json/VaultList. Paths use
    /// 1-based indexes, such as "/json/VaultList/[1]/".
    /// </summary>
    void ParseVaultList()
    {
      TextBuffer2 j1 = new TextBuffer2();
      // Get the data from the JSON Response body.
      this.AppendParamValue("/json/Marker", this.vaultMarker);

      int inCount = this.CountParams("/json/VaultList");
      for (int i = 0; i < inCount; ++i)
      {
        j1.SetText("/json/VaultList/");
        j1.Append("[");
        j1.AppendInt(i+1);
        j1.Append("]/");

        this.ParseVault(j1.GetString(), false, true);
      }
    }

    /// <summary>
    /// Reads every element at path, using 1-based indexes such as "/json/Events/[2]", and writes
    /// them into dest as a comma-joined list in brackets. dest is reused as the per-element buffer
    /// and is overwritten with the joined text at the end.
    /// </summary>
    void ParseJsonArray(String path, TextBuffer2 dest)
    {
      StringList strs = new StringList();
      TextBuffer2 content = new TextBuffer2();
      TextBuffer2 innerPath = new TextBuffer2();
      int numItems = this.CountParams(path);
      for (int i = 1; i <= numItems; ++i)
      {
        innerPath.SetText(path);

        content.SetText("[");
        content.AppendInt(i);
        content.Append("]");

        this.AppendPrefixed(innerPath, content, "/");
        this.AppendParamValue(innerPath.GetString(), dest);

        strs.Add(dest.GetString());
      }

      content.Clear();
      this.JoinList(strs, ",", content);
      dest.SetText("[");
      dest.Append(content.GetString());
      dest.Append("]");
    }

    /// <summary>
    /// Stores the topic text as the notification value and turns the Events array into the 0, 1 or
    /// 2 count that GetEventsJson reads back when sending.
    /// </summary>
    void ParseNotificationConfiguration()
    {
      TextBuffer2 topics = new TextBuffer2();
      TextBuffer2 jActions = new TextBuffer2();

      this.AppendParamValue("/json/SNSTopic", jActions);
      this.ParseJsonArray("/json/Events", topics);

      this.notification.SetValue(jActions.GetString());
      this.notification.SetCount(this.ParseEvents(topics.GetString()));
    }

    /// <summary>
    /// Reads the job fields under path into an ItemRecord, appends it to jobs and, when asResponse
    /// is true, reports it through NotifyVaultSummary. With jSonArrayFormat set, the list is
    /// emptied first, so describeJob leaves exactly one entry.
    /// </summary>
    void ParseJob(String path, bool jSonArrayFormat, bool asResponse)
    {
      if (jSonArrayFormat == true)
      {
        ListClearer.ClearList<System.Collections.ArrayList>(this.jobs, '\u00BA', '\u00E9');
      }

      ItemRecord item = new ItemRecord();
      TextBuffer2 v1 = new TextBuffer2();
      TextBuffer2 v2 = new TextBuffer2();
      TextBuffer2 v3 = new TextBuffer2();
      TextBuffer2 v4 = new TextBuffer2();
      TextBuffer2 v5 = new TextBuffer2();
      TextBuffer2 v6 = new TextBuffer2();
      TextBuffer2 v7 = new TextBuffer2();
      TextBuffer2 v8 = new TextBuffer2();
      TextBuffer2 v9 = new TextBuffer2();
      TextBuffer2 v0 = new TextBuffer2();
      TextBuffer2 vb = new TextBuffer2();
      TextBuffer2 vc = new TextBuffer2();
      TextBuffer2 vd = new TextBuffer2();
      TextBuffer2 ve = new TextBuffer2();
      TextBuffer2 vf = new TextBuffer2();
      TextBuffer2 vg = new TextBuffer2();

      this.AppendParameter(path, "Action", v1);
      this.AppendParameter(path, "ArchiveId", v2);
      this.AppendParameter(path, "ArchiveSizeInBytes", v3);
      this.AppendParameter(path, "ArchiveSHA256TreeHash", v4);
      this.AppendParameter(path, "Completed", v5);
      this.AppendParameter(path, "CompletionDate", v6);
      this.AppendParameter(path, "CreationDate", v7);
      this.AppendParameter(path, "InventorySizeInBytes", v8);
      this.AppendParameter(path, "JobDescription", v9);
      this.AppendParameter(path, "JobId", v0);
      this.AppendParameter(path, "RetrievalByteRange", vb);
      this.AppendParameter(path, "SHA256TreeHash", vc);
      this.AppendParameter(path, "SNSTopic", vd);
      this.AppendParameter(path, "StatusCode", ve);
      this.AppendParameter(path, "StatusMessage", vf);
      this.AppendParameter(path, "VaultARN", vg);

      item.SetPageSize(this.ParseJobAction(v1.GetString()));
      item.SetName(v2.GetString());
      item.SetPrice(v3.ToLong());
      item.SetCode(v4.GetString());
      // Completed becomes true only when the text equals "true".
      item.SetEnabled(v5.EqualsText("true"));
      item.SetTitle(v6.GetString());
      item.SetCategory(v7.GetString());
      item.SetTicks(v8.ToLong());
      item.SetRegion(v9.GetString());
      item.SetBrand(v0.GetString());
      item.SetDescription(vc.GetString());
      item.SetKeywords(vd.GetString());
      item.SetPageNumber(this.ParseStatusCode(ve.GetString()));
      item.SetSortOrder(vf.GetString());
      item.SetUrl(vg.GetString());

      SessionHandler.AddToList<System.Collections.ArrayList, Object>(this.jobs, item, 81, 52);

      if (asResponse)
      {
        this.NotifyVaultSummary(item.GetPageSize(), item.GetName(), item.GetPrice(), item.GetCode(), item.GetEnabled(), item.GetTitle(), item.GetCategory(), item.GetRegion(), item.GetBrand(), item.GetKeywords(), item.GetDescription(), item.GetPageNumber(), item.GetSortOrder(), item.GetUrl(), item.GetTicks());
      }
    }

    /// <summary>
    /// Stores the response Marker for paging, then parses each entry of /json/JobList at 1-based
    /// paths such as "/json/JobList/[1]/".
    /// </summary>
    void ParseJobList()
    {
      TextBuffer2 j1 = new TextBuffer2();

      // Get the data from the JSON Response body.
      this.AppendParamValue("/json/Marker", this.requestState.JobMarker);
      int inCount = this.CountParams("/json/JobList");

      for (int i = 0; i < inCount; ++i)
      {
        j1.SetText("/json/JobList/");
        j1.Append("[");
        j1.AppendInt(i+1);
        j1.Append("]/");

        this.ParseJob(j1.GetString(), false, true);
      }
    }

    /// <summary>
    /// Reads the upload-level fields once, then appends one record per entry of /json/Parts and
    /// reports each through NotifyArchiveSummary. PartSizeInBytes is turned into whole megabytes
    /// and stored in partSizeMb. For example, 4194304 gives 4, and any size under 1 MB gives 0.
    /// </summary>
    void ParsePartList()
    {
      TextBuffer2 j1 = new TextBuffer2();
      TextBuffer2 j2 = new TextBuffer2();
      TextBuffer2 j3 = new TextBuffer2();
      TextBuffer2 j4 = new TextBuffer2();

      TextBuffer2 j5 = new TextBuffer2();
      TextBuffer2 j6 = new TextBuffer2();
      TextBuffer2 j7 = new TextBuffer2();
      TextBuffer2 j8 = new TextBuffer2();

      // Get the data from the JSON Response body.
      this.AppendParamValue("/json/ArchiveDescription", j1);
      this.AppendParamValue("/json/CreationDate", j2);
      this.AppendParamValue("/json/MultipartUploadId", j3);
      this.AppendParamValue("/json/Marker", this.partMarker);
      this.AppendParamValue("/json/PartSizeInBytes", j4);
      this.AppendParamValue("/json/VaultARN", j7);

      // One MB partSize yields 1 in this context
      this.partSizeMb = ((int)j4.ToInt()/1024/1024);

      int inCount = this.CountParams("/json/Parts");
      for (int i = 0; i < inCount; ++i)
      {
        TimedRecord rItem = new TimedRecord();

        j8.SetText("/json/Parts/");
        j8.Append("[");
        j8.AppendInt(i+1);
        j8.Append("]/");

        this.AppendParameter(j8.GetString(), "RangeInBytes", j5);
        this.AppendParameter(j8.GetString(), "SHA256TreeHash", j6);

        rItem.SetKey(j1.GetString());
        rItem.SetAlias(j2.GetString());
        rItem.SetLabel(j3.GetString());
        // The range text, such as "0-1048575", gives both the part length and the start offset.
        // The stored tree hash is what CollectPartHashes later reads back.
        rItem.SetExtraCount(this.ParseRangeLength(j5.GetString()));
        rItem.SetStamp(this.ParseRangeStart(j5.GetString()));
        rItem.SetHint(j7.GetString());
        rItem.SetNote(j6.GetString());
        SessionHandler.AddToList<System.Collections.ArrayList, Object>(this.ParameterList, rItem, 938, 975);
        this.NotifyArchiveSummary(rItem.GetKey(), rItem.GetAlias(), rItem.GetLabel(), rItem.GetStamp(), rItem.GetExtraCount(), rItem.GetNote(), rItem.GetHint());
      }
    }

    /// <summary>
    /// Stores the Marker, then parses each entry of /json/UploadsList into a record appended to
    /// uploads and reports it through NotifyPartSummary. The part size is reduced to whole
    /// megabytes as in ParsePartList.
    /// </summary>
    void ParseUploadList()
    {
      TextBuffer2 j1 = new TextBuffer2();
      TextBuffer2 j2 = new TextBuffer2();
      TextBuffer2 j3 = new TextBuffer2();
      TextBuffer2 j4 = new TextBuffer2();
      TextBuffer2 j5 = new TextBuffer2();

      TextBuffer2 j6 = new TextBuffer2();

      // Get the data from the JSON Response body.
      this.AppendParamValue("/json/Marker", this.requestState.UploadMarker);

      int inCount = this.CountParams("/json/UploadsList");
      for (int i = 0; i < inCount; ++i)
      {
        CategoryRecord tempListItem = new CategoryRecord();

        j6.SetText("/json/UploadsList/");
        j6.Append("[");
        j6.AppendInt(i+1);
        j6.Append("]/");

        this.AppendParameter(j6.GetString(), "ArchiveDescription", j1);
        this.AppendParameter(j6.GetString(), "CreationDate", j2);
        this.AppendParameter(j6.GetString(), "MultipartUploadId", j3);
        this.AppendParameter(j6.GetString(), "PartSizeInBytes", j4);
        this.AppendParameter(j6.GetString(), "VaultARN", j5);

        tempListItem.SetLabel(j1.GetString());
        tempListItem.SetSubtitle(j2.GetString());
        tempListItem.SetHeader(j3.GetString());
        tempListItem.SetFooter(j5.GetString());
        tempListItem.SetRank((int)(j4.ToLong()/1024/1024));
        SessionHandler.AddToList<System.Collections.ArrayList, Object>(this.uploads, tempListItem, 177, 212);

        this.NotifyPartSummary(tempListItem.GetLabel(), tempListItem.GetSubtitle(), tempListItem.GetHeader(), tempListItem.GetFooter(), tempListItem.GetRank());
      }
    }

    /// <summary>
    /// The steps run in a fixed order: reset, path and query, method, headers, body, signing,
    /// sending, and then response handling by operation. Signing needs the final headers and
    /// ContentHash, so it must come after BuildRequestBody, and the response switch reads headers
    /// and JSON of the request just sent.
    /// </summary>
    void ExecuteOperation()
    {
      TextBuffer2 j1 = new TextBuffer2();
      // Init fields before we start:
      this.ResetForOperation();
      this.BuildRequestPath();

      // Add query params and header fields:
      this.ApplyHttpMethod();
      this.AddRequestHeaders();

      // Deal with outgoing data...
      this.BuildRequestBody();

      // Calculate authorization from HTTP method/headers/query...
      this.ApplySigV4Headers(this.requestState.ContentHash.GetString());

      // ----------------------------------
      // Sends the HTTP request
      // ----------------------------------
      this.BuildQueryUrl();

      // Set generic response fields
      this.GetHeaderValue("x-amzn-RequestId", this.TimestampText);

      // Get incoming headers, handle and set according to method...
      switch (this.ConnectTimeout)
      {
        case 1:
          // createVault
          // Location: "/[accountId]/vaults/[vaultName]"
          this.GetHeaderValue("Location", this.requestState.Location);
          break;
        case 2:
          // deleteVault
          // Empty Body on 204
          break;
        case 3:
          // describeVault
          this.ParseVault("/json/", true, false);
          break;
        case 4:
          // listVaults
          this.ParseVaultList();
          break;

        case 5:
          // setVaultNotifications
          // Empty Body on 204
          break;
        case 6:
          // getVaultNotifications
          this.ParseNotificationConfiguration();
          break;
        case 7:
          // deleteVaultNotifications
          // Empty Body on 204
          break;
        case 8:
          // uploadArchive
          // location
          this.GetHeaderValue("Location", this.requestState.Location);
          // x-amz-archive-id
          this.GetHeaderValue("x-amz-archive-id", this.archiveId);
          break;
        case 9:
          // deleteArchive
          // Empty Body on 204
          break;
        case 10:
          // initiateArchiveRetrievalJob
          // Location of new Job
          this.GetHeaderValue("Location", this.requestState.Location);
          // x-amz-job-id
          this.GetHeaderValue("x-amz-job-id", this.requestState.JobId);
          break;
        case 11:
          // describeJob
          this.ParseJob("/json/", true, false);
          break;
        case 12:
          // getJobOutput
          this.GetHeaderValue("Content-Type", j1);
          // A response that is not application/octet-stream is kept in AmzDate and OutputData is
          // cleared. Binary output without client encryption goes to OutputData along with its
          // tree-hash header. Binary output with encryption is handled by GetJobOutput after the
          // request.
          if (j1.Contains("application/octet-stream") == false)
          {
            this.StoreResponseData(this.AmzDate);
            this.requestState.OutputData.Clear();
          }
          else if ((this.encryptionPassword.Length() == 0) && (this.EndpointHost.Length() == 0) && (this.encryptionIv.Length() <= 0))
          {
            // Without client-side encryption the job output is kept as it arrives.
            this.StoreResponseData(this.requestState.OutputData);
            this.AmzDate.Clear();

            // Get the archive checksum header for further checks...
            this.GetHeaderValue("x-amz-sha256-tree-hash", this.PayloadHash);
          }
          break;

        case 13:
          // listJobs
          this.ParseJobList();
          break;
        case 14:
          // initiateMultipartUpload
          // Status 201 Created
          // Location: /accountId/vaults/vaultName/multipart-uploads/uploadId
          this.GetHeaderValue("Location", this.requestState.Location);
          // x-amz-multipart-upload-id: multipartUploadId
          this.GetHeaderValue("x-amz-multipart-upload-id", this.requestState.UploadId);
          break;
        case 15:
          // completeMultipartUpload
          // 201 Created
          // location
          this.GetHeaderValue("Location", this.requestState.Location);
          // x-amz-archive-id
          this.GetHeaderValue("x-amz-archive-id", this.archiveId);
          break;
        case 16:
          // abortMultipartUpload
          // Empty body on 2xx...
          break;
        case 17:
          // listParts
          this.ParsePartList();
          break;
        case 18:
          // listMultipartUploads
          this.ParseUploadList();
          break;
        case 19:
          // uploadMultipartPart
          // x-amz-sha256-tree-hash
          this.GetHeaderValue("x-amz-sha256-tree-hash", this.PayloadHash);
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// DateStamp carries the vault name into BuildRequestPath. It is stored before validation, so a
    /// rejected name still replaces the previous one.
    /// </summary>
    public void CreateVault(String vaultName)
    {
      this.ConnectTimeout = 1;
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
    }

    public void DeleteVault(String vaultName)
    {
      this.ConnectTimeout = 2;
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
    }

    /// <summary>
    /// DescribeVault and ListVaults skip name validation, so an empty name reaches the request path
    /// as it is.
    /// </summary>
    public void DescribeVault(String vaultName)
    {
      this.ConnectTimeout = 3;
      this.DateStamp.SetText(vaultName);
      this.ExecuteOperation();
    }

    public void ListVaults()
    {
      this.ConnectTimeout = 4;
      this.ExecuteOperation();
    }

    public void SetVaultNotifications(String vaultName)
    {
      this.ConnectTimeout = 5;
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);
      this.ValidateSnsTopic();
      this.ExecuteOperation();
    }

    public void GetVaultNotifications(String vaultName)
    {
      this.ConnectTimeout = 6;
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
    }


    public void DeleteVaultNotifications(String vaultName)
    {
      this.ConnectTimeout = 7;
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
    }

    /// <summary>
    /// Returns the archive id from the x-amz-archive-id response header. ResetForOperation cleared
    /// it first, so a response without that header returns an empty string.
    /// </summary>
    public String UploadArchive(String vaultName, String description)
    {
      String i = "";

      this.ConnectTimeout = 8;
      this.DateStamp.SetText(vaultName);
      this.archiveDescription.SetText(description);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
      i = this.archiveId.GetString();

      return i;
    }

    public void DeleteArchive(String vaultName, String anID)
    {
      this.ConnectTimeout = 9;
      this.DateStamp.SetText(vaultName);
      this.archiveId.SetText(anID);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
    }

    /// <summary>
    /// jobType goes into ReadTimeout and selects the request body: 0 for archive retrieval, which
    /// uses archive, and 1 for inventory retrieval, which ignores it. Returns the job id from the
    /// x-amz-job-id header.
    /// </summary>
    public String InitiateJob(String vaultName, int jobType, String archive, String snsTopic)
    {
      String i = "";

      this.ConnectTimeout = 10;
      this.ReadTimeout = jobType;
      this.DateStamp.SetText(vaultName);
      this.archiveId.SetText(archive);
      this.requestState.SnsTopic.SetText(snsTopic);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
      i = this.requestState.JobId.GetString();

      return i;
    }

    public void DescribeJob(String vaultName, String jobId)
    {
      this.ConnectTimeout = 11;
      this.DateStamp.SetText(vaultName);
      this.requestState.JobId.SetText(jobId);
      this.ValidateVaultName(vaultName);
      this.ExecuteOperation();
    }

    /// <summary>
    /// PrepareDownloadTarget runs first, so an existing local file without the overwrite flag stops
    /// the call before sending. add is non-empty only when encrypted output was downloaded to a
    /// temporary file. That file is then decrypted into the local path or into memory and deleted.
    /// </summary>
    public void GetJobOutput(String vaultName, String jobId)
    {
      this.ConnectTimeout = 12;
      TextBuffer2 add = new TextBuffer2();

      this.DateStamp.SetText(vaultName);
      this.requestState.JobId.SetText(jobId);
      this.ValidateVaultName(vaultName);
      this.PrepareDownloadTarget(add);

      try
      {
        this.ExecuteOperation();
      }
      finally
      {
        this.FinishDownload();
      }

      if (add.Length() > 0)
      {
        TextBuffer2 ydCst = new TextBuffer2();
        bool bDefaultDesc = false;
        this.GetHeaderValue("Content-Type", ydCst);
        // The content type decides the in-memory destination of the decrypted data: binary job
        // output goes to OutputData and other output to AmzDate. The opposite buffer is cleared
        // here so it holds no stale data.
        if (ydCst.Contains("application/octet-stream"))
        {
          bDefaultDesc = false;
          this.AmzDate.Clear();
          this.GetHeaderValue("x-amz-sha256-tree-hash", this.PayloadHash);
        }
        else
        {
          bDefaultDesc = true;
          this.requestState.OutputData.Clear();
        }

        this.ProcessEncryption(add.GetString(), false, (byte[])null, 0, bDefaultDesc, (StreamWrapper)null);
        this.DeleteLocalFile(add.GetString());
      }
    }

    public void ListJobs(String vaultName)
    {
      // Set the operationId of the job
      this.ConnectTimeout = 13;
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);

      this.ExecuteOperation();
    }

    /// <summary>
    /// Starts the order that multipart uploads depend on: archiveSize and the stored part hashes
    /// are reset here, and then filled by UploadPart calls and read by CompleteMultipartUpload.
    /// Returns the id from the x-amz-multipart-upload-id header.
    /// </summary>
    public String InitiateMultipartUpload(String vaultName, String description)
    {
      String i = "";

      // Set the operationId of the job
      this.ConnectTimeout = 14;
      this.archiveSize = 0;
      this.HeaderValues.Clear();
      this.DateStamp.SetText(vaultName);
      this.archiveDescription.SetText(description);
      this.ValidateVaultName(vaultName);

      this.ExecuteOperation();

      i = this.requestState.UploadId.GetString();

      return i;
    }

    /// <summary>
    /// CollectPartHashes runs before the request, so a ListParts call made since the upload began
    /// replaces the locally gathered size and hashes with the listed ones. Returns the new archive
    /// id.
    /// </summary>
    public String CompleteMultipartUpload(String vaultName, String uploadId)
    {
      String i = "";

      // Set the operationId of the job
      this.ConnectTimeout = 15;
      this.DateStamp.SetText(vaultName);
      this.requestState.UploadId.SetText(uploadId);
      this.ValidateVaultName(vaultName);
      this.CollectPartHashes();

      this.ExecuteOperation();

      i = this.archiveId.GetString();

      return i;
    }

    public void AbortMultipartUpload(String vaultName, String uploadId)
    {
      // Set the operationId of the job
      this.ConnectTimeout = 16;
      this.DateStamp.SetText(vaultName);
      this.requestState.UploadId.SetText(uploadId);
      this.ValidateVaultName(vaultName);

      this.ExecuteOperation();
    }

    /// <summary>
    /// Repeated calls with the part marker set fetch further pages and append to ParameterList.
    /// </summary>
    public void ListParts(String vaultName, String uploadId)
    {
      // Set the operationId of the job
      this.ConnectTimeout = GlacierVaultClient.OpListParts;
      this.DateStamp.SetText(vaultName);
      this.requestState.UploadId.SetText(uploadId);
      this.ValidateVaultName(vaultName);

      this.ExecuteOperation();
    }

    public void ListMultipartUploads(String vaultName)
    {
      // Set the operationId of the job
      this.ConnectTimeout = GlacierVaultClient.OpListMultipartUploads;          // listMultipartUploads
      this.DateStamp.SetText(vaultName);
      this.ValidateVaultName(vaultName);

      this.ExecuteOperation();
    }

    /// <summary>
    /// partIndex is zero-based and is kept in BufferSize2 to place the part's Content-Range.
    /// Encryption settings are rejected with error 611 before any state changes.
    /// </summary>
    public void UploadPart(String vaultName, String uploadId, int partIndex)
    {
      bool b1 = !(this.encryptionPassword.Length() <= 0 && this.EndpointHost.Length() <= 0 && !(this.encryptionIv.Length() > 0));
      if (b1)
      {
        throw new ConnectionException(611, "Encryption is not supported for multipart uploads.");
      }

      // Set the operationId of the job
      this.ConnectTimeout = GlacierVaultClient.OpUploadMultipartPart;                // uploadMultipartPart
      this.BufferSize2 = partIndex;
      this.DateStamp.SetText(vaultName);
      this.requestState.UploadId.SetText(uploadId);
      this.ValidateVaultName(vaultName);

      this.ExecuteOperation();
    }

    /// <summary>
    /// Restores every list, buffer and option to its default and sets the Glacier service name, the
    /// us-east-1 region, the API version and JSON error locations. Both the constructor and callers
    /// wanting a clean state use it.
    /// </summary>
    public void InitializeClient()
    {
      // Reset global configuration variables to their defaults.
      ListClearer.ClearList<System.Collections.ArrayList>(this.jobs, '\u02D1', '\u0282');
      ListClearer.ClearList<System.Collections.ArrayList>(this.uploads, 'x', '+');
      ListClearer.ClearList<System.Collections.ArrayList>(this.ParameterList, '\u03C7', '\u0394');
      ListClearer.ClearList<System.Collections.ArrayList>(this.requestState.Vaults, '\u0298', '\u02CB');

      // Clear any items from lists that receive content
      this.notification.ResetEntry();
      this.ResponseReader.Clear();
      this.TimestampText.Clear();

      this.requestState.OutputData.Clear();
      this.AmzDate.Clear();

      this.vaultMarker.Clear();
      this.requestState.JobMarker.Clear();
      this.partMarker.Clear();
      this.requestState.UploadMarker.Clear();
      this.archiveId.Clear();
      this.requestState.SnsTopic.Clear();
      this.DateStamp.Clear();
      this.archiveDescription.Clear();
      this.PayloadHash.Clear();
      this.requestState.UploadId.Clear();
      this.requestState.JobId.Clear();
      this.requestState.RetrievalRange.Clear();
      this.QueryString.Clear();
      this.CanonicalHeaders.Clear();

      this.requestState.Location.Clear();
      this.SignedHeaderList.Clear();

      this.EndpointHost.Clear();
      this.encryptionIv.Clear();
      this.encryptionPassword.Clear();
      this.tempPath.Clear();

      this.MaxRetries = 0;
      this.requestState.CompletionFilter = 0;
      this.ConnectTimeout = 0;
      this.ReadTimeout = 0;
      this.BufferSize2 = 0;

      // The list limits and the multipart page size start at 1000, which BuildRequestPath sends as
      // each limit parameter until changed through ApplyConfigProperty.
      this.requestState.MaxVaultResults = 1000;
      this.requestState.MaxJobResults = 1000;
      this.maxPartResults = 1000;
      this.PageSize = 1000;
      this.PageNumber = 0;

      // Parts default to 1 MB, which sets the x-amz-part-size header and the Content-Range
      // offsets.
      this.partSizeMb = 1;

      this.archiveSize = 0;
      this.overwrite = false;
      this.encryptionAlgorithm = 0;

      this.SetSecure(false);

      // Service Specific
      this.SetServiceName("glacier");

      // Default Region
      this.SetRegion("us-east-1");
      base.IndexOfApiVersion(GlacierVaultClient.ApiVersion);

      // Default status code and message locations...
      base.IndexOfAction("/json/code");
      base.IndexOfEndpoint("/json/message");

      this.IsJsonResponse = true;
      this.encryptor = null;
    }

    /// <summary>
    /// Null or empty names are ignored, and any failure while removing the file is swallowed.
    /// </summary>
    public void DeleteLocalFile(String filename)
    {
      if (filename != null && EncodeStream.GetLength<string>(filename, 217, 238) != 0)
      {
        try
        {
          new FileWrapper(filename).TryRemove();
        }
        catch (Exception) {}
      }
    }

    /// <summary>
    /// convertUTF16 true encrypts into the file named by inValue, reading from outEncryption, then
    /// inBytes, then the local file. False decrypts the file named by inValue into the local path
    /// or, when none is set, into AmzDate or OutputData as chosen by defaultIV. The overwrite
    /// setting is cleared on the profile at the end.
    /// </summary>
    void ProcessEncryption(String inValue, bool convertUTF16, byte[] inBytes, int inLength, bool defaultIV, StreamWrapper outEncryption)
    {
      TeaSettingsProfile outBuf = new TeaSettingsProfile(null, ((SessionBase)this).syncObject);

      if (convertUTF16 == true)
      {
        if (outEncryption != null)
        {
          outBuf.SetInputSource(outEncryption);
          outBuf.AddSignedElementId(inValue);
        }
        else if (inLength > 0)
        {
          outBuf.InputData(inBytes);
        }
        else
        {
          outBuf.InputFileName(this.GetTextValue());
          outBuf.AddSignedElementId(inValue);
        }
      }
      else
      {
        // Process from a file path.
        outBuf.InputFileName(inValue);

        // When a local path is set, decryption writes there and the overwrite flag is applied.
        // Otherwise no output file is named, and the result is read back through GetIv below.
        if (((SessionBase)this).AddSignedElementId(this.GetTextValue()) > 0)
        {
          outBuf.Overwrite(this.GetOverwriteFlag());
          outBuf.AddSignedElementId(this.GetTextValue());
        }
      }

      outBuf.SetAlgorithm(this.GetEncryptionAlgorithm());

      // A password takes priority. Without one, the key and IV texts are decoded through
      // DecodeKeyData into explicit key material.
      if (this.encryptionPassword.Length() > 0)
      {
        outBuf.Password(this.GetSnsTopicArn());
      }
      else
      {
        TextBuffer2 keyData = new TextBuffer2();
        TextBuffer2 dataIV = new TextBuffer2();

        this.DecodeKeyData(this.encryptionIv.ToBytes(), keyData);
        this.DecodeKeyData(this.EndpointHost.ToBytes(), dataIV);

        outBuf.SetDerivedKey(keyData.ToBytes());
        outBuf.SetExplicitKey(dataIV.ToBytes());
      }

      if (convertUTF16 == true)
      {
        outBuf.EncryptFile();
      }
      else
      {
        outBuf.DecryptFile();

        if (this.ResponseReader.Length() == 0)
        {
          if (defaultIV == true)
          {
            this.AmzDate.SetData(outBuf.GetIv());
          }
          else
          {
            this.requestState.OutputData.SetData(outBuf.GetIv());
          }
        }
      }

      outBuf.Overwrite(false);
    }

    /// <summary>
    /// Passes the key text through a MultiFormatCodec in mode 8 and copies the codec's input bytes
    /// into dest. It always returns 0.
    /// </summary>
    int DecodeKeyData(byte[] k, TextBuffer2 dest)
    {
      int rValue = 0;
      MultiFormatCodec resampler = new MultiFormatCodec(null, new object());
      resampler.SetHandleProgress(false);
      resampler.SetOutputBytes(k);
      resampler.SetMode(8);

      try
      {
        resampler.GetSyncObject();
      }
      catch (ConnectionException)
      {
        dest.SetData(SessionBase.emptyBytes);
      }

      dest.SetData(resampler.GetInputBytes());

      int nstr = rValue;

      return nstr;
    }

    /// <summary>
    /// Returns OutputData, the binary job output or upload source, encoded with
    /// EncodingHelper.EncodePlatformText.
    /// </summary>
    public byte[] GetFirstChunk()
    {
      object rValue = EncodingHelper.EncodePlatformText(this.requestState.OutputData.GetString());
      return (byte[])rValue;
    }

    /// <summary>
    /// Returns AmzDate, the non-binary job output such as an inventory, encoded in the same way.
    /// </summary>
    public byte[] GetSecondChunk()
    {
      object rValue = EncodingHelper.EncodePlatformText(this.AmzDate.GetString());
      return (byte[])rValue;
    }

    /// <summary>
    /// Replaces OutputData with the decoded slice of inBytes starting at inBytesOffset for
    /// inBytesLen bytes. An upload with no file, stream or encryption sends these bytes.
    /// </summary>
    public int AppendFirstChunk(byte[] inBytes, int inBytesOffset, int inBytesLen)
    {
      int outInt;
      byte[] dstBytes1 = EncodingHelper.SliceBytes(inBytes, inBytesOffset, inBytesLen);
      outInt = this.requestState.OutputData.SetText(EncodingHelper.DecodePlatformText(dstBytes1));
      return outInt;
    }

    /// <summary>
    /// Replaces OutputData with the whole decoded array.
    /// </summary>
    public int AppendFirstChunkAll(byte[] inBytes)
    {
      int outInt = this.requestState.OutputData.SetText(EncodingHelper.DecodePlatformText(inBytes));
      return outInt;
    }

    /// <summary>
    /// Replaces AmzDate with the decoded slice of inBytes.
    /// </summary>
    public int AppendSecondChunk(byte[] inBytes, int inBytesOffset, int inBytesLen)
    {
      int outInt;
      byte[] dstBytes1 = EncodingHelper.SliceBytes(inBytes, inBytesOffset, inBytesLen);
      outInt = this.AmzDate.SetText(EncodingHelper.DecodePlatformText(dstBytes1));
      return outInt;
    }

    /// <summary>
    /// Replaces AmzDate with the whole decoded array.
    /// </summary>
    public int AppendSecondChunkAll(byte[] inBytes)
    {
      int outInt = this.AmzDate.SetText(EncodingHelper.DecodePlatformText(inBytes));
      return outInt;
    }

    public CountedValue GetSnsTopic()
    {
      object rValue = (this.notification);
      return (rValue as CountedValue);
    }

    /// <summary>
    /// Replacing the object affects later setVaultNotifications bodies and later
    /// getVaultNotifications results, which ResetEntry and SetValue apply to this instance.
    /// </summary>
    public void SetSnsTopic(CountedValue p_Value)
    {
      this.notification = p_Value;
    }

    /// <summary>
    /// Returns requestState.Vaults, the list filled by DescribeVault and ListVaults.
    /// </summary>
    public ElementList GetEventsList()
    {
      object rValue = this.requestState.Vaults;
      return (rValue as ElementList);
    }

    /// <summary>
    /// Returns jobs, filled by DescribeJob and ListJobs.
    /// </summary>
    public ElementList GetJobsList()
    {
      object rValue = this.jobs;
      return (rValue as ElementList);
    }

    /// <summary>
    /// Returns ParameterList, filled by ListParts.
    /// </summary>
    public ElementList GetPartsList()
    {
      object rValue = this.ParameterList;
      return (rValue as ElementList);
    }

    /// <summary>
    /// Returns uploads, filled by ListMultipartUploads.
    /// </summary>
    public ElementList GetVaultsList()
    {
      object rValue = this.uploads;
      return (rValue as ElementList);
    }

    /// <summary>
    /// A non-null stream becomes the upload source and clears the local path. Setting null leaves
    /// the path as it was.
    /// </summary>
    public void SetEncryptor(StreamWrapper p_Value)
    {
      this.encryptor = p_Value;

      if (this.encryptor != null)
      {
        // Reset the local file path property (if any).
        this.ResponseReader.Clear();
      }
    }

    /// <summary>
    /// Sets the base output stream used by GetJobOutput. A non-null stream clears the local path,
    /// so downloads go to the stream instead of a file.
    /// </summary>
    public void SetEncryptorAndWrite(StreamWrapper x)
    {
      ((TransferConnection)this).SetOutputStream(x);

      // Reset the local file path property (if any).
      if (x != null)
      {
        this.ResponseReader.Clear();
      }
    }

    /// <summary>
    /// Receives each parsed job from ParseJob and forwards all of its fields to
    /// writer.WriteFullRecord.
    /// </summary>
    public void NotifyVaultSummary(int action, String archive, long archiveSize, String archiveTreeHash, bool completed, String completionDate, String creationDate, String jobDescription, String jobId, String snsTopic, String treeHash, int statusCode, String statusMessage, String vaultArn, long inventorySize)
    {
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteFullRecord(action, archive, archiveSize, archiveTreeHash, completed, completionDate, creationDate, jobDescription, jobId, snsTopic, treeHash, statusCode, statusMessage, vaultArn, inventorySize);
      }
    }

    /// <summary>
    /// Receives each listed part from ParsePartList and forwards it to writer.WriteSummary.
    /// </summary>
    public void NotifyArchiveSummary(String description, String creationDate, String uploadId, long rangeStart, long rangeLength, String treeHash, String vaultArn)
    {
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteSummary(description, creationDate, uploadId, rangeStart, rangeLength, treeHash, vaultArn);
      }
    }

    /// <summary>
    /// Receives each parsed vault from ParseVault and forwards it to writer.WriteDetail.
    /// </summary>
    public void NotifyJobSummary(String creationDate, String lastInventoryDate, String vaultArn, String vaultName, int numberOfArchives, long sizeInBytes)
    {
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteDetail(creationDate, lastInventoryDate, vaultArn, vaultName, numberOfArchives, sizeInBytes);
      }
    }

    /// <summary>
    /// Receives each listed multipart upload from ParseUploadList and forwards it to
    /// writer.WriteBasic.
    /// </summary>
    public void NotifyPartSummary(String description, String creationDate, String uploadId, String vaultArn, int partSizeMb)
    {
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteBasic(description, creationDate, uploadId, vaultArn, partSizeMb);
      }
    }

    void NotifyValue(int code, String value)
    {
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.SetValue(code, value);
      }
    }

    /// <summary>
    /// Each event override below lets the base class handle the event first and then forwards the
    /// same arguments to the matching writer method.
    /// </summary>
    public override void OnError(int code, String message)
    {
      base.OnError(code, message);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.SetIntText(code, message);
      }
    }

    public override void OnClosed(int intIndex, String strValue)
    {
      base.OnClosed(intIndex, strValue);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.SetIndexText(intIndex, strValue);
      }
    }

    public override void OnHeader(String name, String text)
    {
      base.OnHeader(name, text);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.SetNameText(name, text);
      }
    }

    public override void OnFinished(int value)
    {
      base.OnFinished(value);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.BeginRow(value);
      }
    }

    public override void OnTransferStart(int value)
    {
      base.OnTransferStart(value);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.EndRow(value);
      }
    }

    public override void OnTransfer(int count, long length, int level, byte[] data)
    {
      base.OnTransfer(count, length, level, data);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteBlock(count, length, level, data);
      }
    }

    public override void OnStatus(String name, int code, String text)
    {
      base.OnStatus(name, code, text);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteRecord(name, code, text);
      }
    }

    public override void OnMessage(String text)
    {
      base.OnMessage(text);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteName(text);
      }
    }

    public override void OnReceive(byte[] data, String name, String type, String text, bool[] flags)
    {
      base.OnReceive(data, name, type, text, flags);
      // Call the callback if it is set.
      if (this.writer != null)
      {
        this.writer.WriteFlaggedBlock(data, name, type, text, flags);
      }
    }

    /// <summary>
    /// Creates a FileWrapper for tempPath, takes its path or fallback name, removes the file and
    /// returns only the name. The caller creates the file later, under that name.
    /// </summary>
    public void ReadEncryptionKey(TextBuffer2 filename)
    {
      object f = FileWrapper.CreateForPath(this.tempPath.GetString());
      object tempName = (f as FileWrapper).GetPathOrFallback();
      (f as FileWrapper).TryRemove();
      filename.SetText((tempName as String));
    }

    /// <summary>
    /// Uses the stored key and IV texts only when both are non-empty. Otherwise both are derived
    /// from the password, with sizes chosen by encryptionAlgorithm; 10 is passed to FillDerivedKey
    /// along with the arrays. Failures during derivation become error 2801.
    /// </summary>
    void DeriveKeyAndIv(TextBuffer2 key, TextBuffer2 iv)
    {
      KeyDerivation rng = new KeyDerivation();
      byte[] keyArray = null;
      byte[] ivArray = null;

      if ((this.EndpointHost.Length() > 0) && (this.encryptionIv.Length() > 0))
      {
        this.DecodeKeyData(this.EndpointHost.ToBytes(), key);
        this.DecodeKeyData(this.encryptionIv.ToBytes(), iv);
      }
      else
      {
        rng.SetPassword(this.encryptionPassword.GetString());

        // Set the output to match the cipher's key size...
        if (this.encryptionAlgorithm == 0)
        {
          keyArray = new byte[GlacierVaultClient.DigestSize];
          ivArray = new byte[16];
        }
        else if (this.encryptionAlgorithm == 1)
        {
          keyArray = new byte[56];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 2)
        {
          keyArray = new byte[16];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 3)
        {
          keyArray = new byte[8];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 4)
        {
          keyArray = new byte[16];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 5)
        {
          keyArray = new byte[16];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 6)
        {
          keyArray = new byte[128];
          ivArray = new byte[0];
        }
        else if (this.encryptionAlgorithm == 7)
        {
          keyArray = new byte[16];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 8)
        {
          keyArray = new byte[24];
          ivArray = new byte[8];
        }
        else if (this.encryptionAlgorithm == 9)
        {
          keyArray = new byte[GlacierVaultClient.DigestSize];
          ivArray = new byte[16];
        }

        try
        {
          rng.FillDerivedKey(10, keyArray, ivArray, false);
          key.SetData(keyArray);
          iv.SetData(ivArray);
        }
        catch (Exception)
        {
          // Rethrow the exception to the high-level handler.
          throw new ConnectionException(2801, "Error when get key and iv.");
        }
      }
    }

    /// <summary>
    /// Builds the decrypt transform that PrepareDownloadTarget wraps around a caller's output
    /// stream. Every choice uses CBC with PKCS7 padding, and algorithm 7 also gets an extra
    /// argument of 64.
    /// </summary>
    DecryptionModeTransform CreateDecryptor()
    {
      TextBuffer2 e2 = new TextBuffer2();
      TextBuffer2 e1 = new TextBuffer2();
      this.DeriveKeyAndIv(e2, e1);

      object n;
      if (this.encryptionAlgorithm == 0)
      {
        n = new AesDecryptor(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 1)
      {
        n = new WriterHelper(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 2)
      {
        n = new Cipher2Decryptor(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 3)
      {
        n = new Cipher3Decryptor(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 4)
      {
        n = new IdeaDecryptTransform(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 5)
      {
        n = new DecryptTransform(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 6)
      {
        n = new LongDecryptTransform(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 7)
      {
        n = new Cipher7Decryptor(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
      }
      else if (this.encryptionAlgorithm == 8)
      {
        n = new Cipher8Decryptor(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else if (this.encryptionAlgorithm == 9)
      {
        n = new Cipher9Decryptor(e2.ToBytes(), e1.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
      }
      else
      {
        // Throw the exception back to the caller.
        throw new ConnectionException(2801, "Error when get decryptor.");
      }

      return (n as DecryptionModeTransform);
    }

    /// <summary>
    /// Read-only options return RequestId, the Location header and the four paging flags as "True"
    /// or "False". Numeric and text options read or write the backing fields and return an empty
    /// string on write. Names not handled here go to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet option)
    {
      object result;

      if (option.HasName("RequestId") && option.IsRead())
      {
        result = this.TimestampText.GetString();
      }
      else if (option.HasName("LocationURI") && option.IsRead())
      {
        result = this.requestState.Location.GetString();
      }
      else if (option.HasName("IsVaultPaged") && option.IsRead())
      {
        result = (this.HasMoreVaults() ? "True" : "False");
      }
      else if (option.HasName("IsJobPaged") && option.IsRead())
      {
        result = (this.AddSignatureParameters() ? "True" : "False");
      }
      else if (option.HasName("IsPartPaged") && option.IsRead())
      {
        result = (this.IsConnected2() ? "True" : "False");
      }
      else if (option.HasName("IsMultipartUploadPaged") && option.IsRead())
      {
        result = (this.HasMoreMultipartUploads() ? "True" : "False");
      }
      else if (option.HasName("MaxListVaultResults"))
      {
        // Reads return the stored integer as text through Profile.ToStringOf. Writes take
        // option.GetInt with no range check.
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.requestState.MaxVaultResults, 173, 160);
        else
        {
          this.requestState.MaxVaultResults = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("MaxListJobResults"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.requestState.MaxJobResults, 161, 172);
        else
        {
          this.requestState.MaxJobResults = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("MaxListPartResults"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.maxPartResults, 928, 941);
        else
        {
          this.maxPartResults = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("MaxListMultipartUploadResults"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.PageSize, 427, 422);
        else
        {
          this.PageSize = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("JobRetrievalByteRange"))
      {
        if (option.IsRead())
          result = this.requestState.RetrievalRange.GetString();
        else
        {
          this.requestState.RetrievalRange.SetText(option.GetString());
          result = "";
        }
      }
      else if (option.HasName("JobOutputByteRange"))
      {
        if (option.IsRead())
          result = this.QueryString.GetString();
        else
        {
          this.QueryString.SetText(option.GetString());
          result = "";
        }
      }
      else if (option.HasName("JobDescription"))
      {
        if (option.IsRead())
          result = this.CanonicalHeaders.GetString();
        else
        {
          this.CanonicalHeaders.SetText(option.GetString());
          result = "";
        }
      }
      else if (option.HasName("JobInventoryFormat"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.PageNumber, 694, 699);
        else
        {
          this.PageNumber = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("PartSize"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.partSizeMb, 767, 754);
        else
        {
          this.partSizeMb = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("JobCompletionFilter"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.requestState.CompletionFilter, 751, 738);
        else
        {
          this.requestState.CompletionFilter = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("JobStatusFilter"))
      {
        if (option.IsRead())
          result = MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (object)this.MaxRetries, 117, 120);
        else
        {
          this.MaxRetries = option.GetInt();
          result = "";
        }
      }
      else if (option.HasName("Region"))
      {
        if (option.IsRead())
          result = base.GetRegion();
        else
        {
          this.SetRegion(option.GetString());
          result = "";
        }
      }
      else
      {
        // For EncryptionKey, EncryptionIV and TempPath, a read returns at once, while a write
        // stores the value and still falls through to base.ApplyConfigProperty, whose result is
        // returned.
        if (option.HasName("EncryptionKey"))
        {
          if (option.IsRead())
          {
            return this.GetEncryptionKey();
          }
          this.SetEncryptionKey(option.GetString());
        }
        else if (option.HasName("EncryptionIV"))
        {
          if (option.IsRead())
          {
            return this.GetEncryptionIv();
          }
          this.IndexOfApiVersion(option.GetString());
        }
        else if (option.HasName("TempPath"))
        {
          if (option.IsRead())
          {
            return this.GetTempPath();
          }
          this.SetTempPath(option.GetString());
        }

        result = base.ApplyConfigProperty(option);
      }

      return (String)result;
    }

    /// <summary>
    /// Holds the result lists, markers, upload and job ids, location, content hash and OutputData
    /// that operations share.
    /// </summary>
    private GlacierVaultState.RequestState requestState;
    private ElementList jobs;
    private ElementList uploads;
    private CountedValue notification;
    private TextBuffer2 vaultMarker;
    private TextBuffer2 partMarker;
    private TextBuffer2 archiveId;
    private TextBuffer2 archiveDescription;
    private TextBuffer2 encryptionIv;
    private TextBuffer2 encryptionPassword;
    private TextBuffer2 tempPath;
    /// <summary>
    /// Upload source stream set through SetEncryptor. It is never closed here, because ReadSource
    /// only closes streams it opened itself.
    /// </summary>
    private StreamWrapper encryptor;

    private int maxPartResults;
    /// <summary>
    /// Part size in megabytes, used for the x-amz-part-size header and for Content-Range offsets.
    /// ParsePartList overwrites it.
    /// </summary>
    private int partSizeMb;
    /// <summary>
    /// Running byte total of uploaded parts, sent as x-amz-archive-size on completion.
    /// </summary>
    private long archiveSize;
    private bool overwrite;
    private int encryptionAlgorithm;

    internal static int[] IntLookup;

    /// <summary>
    /// Error numbers passed to ConnectionException.
    /// </summary>
    private const int ErrorCode603 = 603;
    private const int ErrorCode604 = 604;
    private const int ErrorCode605 = 605;
    private const int ErrorCode606 = 606;
    private const int ErrorInvalidVaultName = 607;
    private const int ErrorCannotOpenFile = 608;
    private const int ErrorLocalFileExists = 609;
    private const int ErrorInvalidSnsTopic = 610;
    private const int ErrorEncryptionNotSupported = 611;

    /// <summary>
    /// Operation numbers stored in ConnectTimeout by the public methods and switched on by every
    /// step of ExecuteOperation.
    /// </summary>
    private const int OpNone = 0;
    private const int OpCreateVault = 1;
    private const int OpDeleteVault = 2;
    private const int OpDescribeVault = 3;
    private const int OpListVaults = 4;
    private const int OpSetVaultNotifications = 5;
    private const int OpGetVaultNotifications = 6;
    private const int OpDeleteVaultNotifications = 7;
    private const int OpUploadArchive = 8;
    private const int OpDeleteArchive = 9;
    private const int OpInitiateJob = 10;
    private const int OpDescribeJob = 11;
    private const int OpGetJobOutput = 12;
    private const int OpListJobs = 13;
    private const int OpInitiateMultipartUpload = 14;
    private const int OpCompleteMultipartUpload = 15;
    private const int OpAbortMultipartUpload = 16;
    private const int OpListParts = 17;
    private const int OpListMultipartUploads = 18;
    private const int OpUploadMultipartPart = 19;

    private const int RetrievalArchive = 0;
    private const int RetrievalInventory = 1;

    private const int FormatJson = 0;
    private const int FormatCsv = 1;

    private const int CompletionAny = 0;
    private const int CompletionTrue = 1;
    private const int CompletionFalse = 2;

    private const int StatusAny = 0;
    private const int StatusInProgress = 1;
    private const int StatusSucceeded = 2;
    private const int StatusFailed = 3;

    private const int EventsBoth = 0;
    private const int EventsArchive = 1;
    private const int EventsInventory = 2;

    /// <summary>
    /// Length in bytes of one SHA-256 digest. The tree-hash reduction stops once the buffer is this
    /// size or smaller.
    /// </summary>
    private const int DigestSize = 32;

    /// <summary>
    /// Sent as x-amz-glacier-version with every request through the base API version set in
    /// InitializeClient.
    /// </summary>
    private const string ApiVersion = "2012-06-01";

    /// <summary>
    /// Owner cast to IDataWriter2, or null when the owner does not implement it.
    /// </summary>
    private IDataWriter2 writer = null;
  }
}
