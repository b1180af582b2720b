/*
 * Builds and sends a multipart/form-data request from two ordered lists: plain form fields and
 * file parts. Callers fill the lists with the Add methods or the indexed accessors, then
 * SendMultipart or SendToUrl runs action 1. Action 1 refills the MimeMessage part list, writes the
 * body through a temporary file, sets a boundary content type and runs the base request. A state
 * index guarded by syncObject lets only one action run at a time; a second action fails with code
 * 532. The event overrides pass base notifications on to an optional owner taken from the first
 * constructor argument.
 */
using System;
using System.Collections;
using System.Threading;

namespace QuadeRix
{
    internal class MultipartFormRequest : ISoapClientEngine
    {
        /// <summary>
        /// Error code for starting an action while state.Index is non-zero; PerformAction throws
        /// the literal 532 with this meaning.
        /// </summary>
        public const int BusyErrorCode = 532;

        /// <summary>
        /// Matches the argument that RunAction treats as abort; 1 builds and sends, and 2 resets.
        /// </summary>
        private const int ActionAbort = 0;

        internal const int ActionBuild = 1;

        private const int ActionReset = 2;

        /// <summary>
        /// FormDataPart entries, added to the body after all form fields in index order.
        /// </summary>
        private ElementList fileVars;

        /// <summary>
        /// FormField entries, added to the body first, in index order.
        /// </summary>
        private ElementList formVars;

        /// <summary>
        /// Assembles the parts of the multipart body; it is created with its encode flag off and a
        /// part count of -1.
        /// </summary>
        protected internal MimeMessage bodyWriter;

        /// <summary>
        /// Index is the number of the running action, or 0 when idle. Owner receives forwarded
        /// events and is only set when the first constructor argument is an IRecordReader2.
        /// </summary>
        private FindFunction.SearchState state;

        public MultipartFormRequest(object aa, object ac) : base(aa, ac)
        {
            state = new FindFunction.SearchState();
            bool flag;
            int value = 0;
            state.Index = value;
            fileVars = new ElementList();
            formVars = new ElementList();
            // Events are forwarded only when Owner is set, so an owner of any other type gets no
            // callbacks.
            flag = !(aa is IRecordReader2);
            if (!flag)
            {
                MultipartFormRequest request = this;
                object obj = (IRecordReader2)aa;
                request.state.Owner = obj as IRecordReader2;
            }
            // The body writer gets the same second argument as the base constructor.
            bodyWriter = new MimeMessage(null, ac);
            bodyWriter.SetEncodeFlag(false);
            bodyWriter.SetPartCount(-1);
        }

        /// <summary>
        /// The body writer is disposed before base cleanup, but only when it exists.
        /// </summary>
        public override void DisposeManaged(bool aa)
        {
            bool flag = bodyWriter == null;
            if (!flag)
            {
                bodyWriter.Dispose();
            }
            base.DisposeManaged(aa);
        }

        /// <summary>
        /// Handles three names and passes every other name to the base: DontFoldHeaders goes to the
        /// body writer, and the other two read or write one list entry chosen by aa.AsIndex(). An
        /// index outside the list makes GetFormVar or GetFileVar throw code 202.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet aa)
        {
            object obj;
            int index;
            bool flag = !aa.Is("DontFoldHeaders");
            if (!flag)
            {
                obj = bodyWriter.ApplyConfigProperty(aa);
            }
            else
            {
                flag = !aa.Is("FormVarContentType");
                if (!flag)
                {
                    index = aa.AsIndex();
                    // When aa.IsValueRequest() is true the call is a read and the current value is returned;
                    // otherwise the value from aa.AsString() is stored and an empty string is returned.
                    flag = !aa.IsValueRequest();
                    if (!flag)
                    {
                        return GetFormVar(index).GetContentType();
                    }
                    GetFormVar(index).SetContentType(aa.AsString());
                }
                else
                {
                    flag = !aa.Is("FileVarContentTransferEncoding");
                    if (!flag)
                    {
                        // Works like FormVarContentType, but on the file list and its transfer
                        // encoding.
                        index = aa.AsIndex();
                        flag = !aa.IsValueRequest();
                        if (!flag)
                        {
                            return this.GetFileVar(index).GetTransferEncoding();
                        }
                        this.GetFileVar(index).SetTransferEncoding(aa.AsString());
                    }
                    else
                    {
                        return base.ApplyConfigProperty(aa);
                    }
                }
                // After a write, an empty string is returned.
                obj = "";
            }
            return (string)obj;
        }

        /// <summary>
        /// Appends a file part built from aa and ac with no stream and no byte data.
        /// </summary>
        public void AddFileVar(string aa, string ac)
        {
            SessionHandler.CollectState<ArrayList, object>(fileVars, new FormDataPart(aa, ac, (StreamWrapper)null, (byte[])null),
            601, 572);
        }

        /// <summary>
        /// Appends a plain field built from aa and ac.
        /// </summary>
        public void AddFormVar(string aa, string ac)
        {
            SessionHandler.CollectState<ArrayList, object>(formVars, new FormField(aa, ac),
            605, 568);
        }

        /// <summary>
        /// Action 0 calls AbortAction directly and does not take the lock.
        /// </summary>
        public void Finish()
        {
            RunAction(0);
        }

        /// <summary>
        /// Action 2 empties both lists and then runs request action 4.
        /// </summary>
        public void Reset()
        {
            RunAction(2);
        }

        public void SendMultipart()
        {
            RunAction(1);
        }

        /// <summary>
        /// Sets the target URL before the build, so action 1 sends to this URL.
        /// </summary>
        public void SendToUrl(string aa)
        {
            SetTargetUrl(aa);
            RunAction(1);
        }

        /// <summary>
        /// Validates the index and fills an empty slot before the cast, so a valid index never
        /// returns a null entry.
        /// </summary>
        public FormField GetFormVar(int aa)
        {
            EnsureFormVar(aa);
            object obj = (FormField)formVars.GetAt(aa);
            return (obj as FormField);
        }

        /// <summary>
        /// Valid indexes are 0 to count-1: with 3 entries, index 3 or -1 throws 202. If the slot
        /// holds null, a new empty FormField is inserted at that index, so GetAt(aa) returns it
        /// afterwards.
        /// </summary>
        internal void EnsureFormVar(int aa)
        {
            bool flag = aa >= 0 && aa < formVars.GetCount();
            if (!flag)
            {
                throw new ConnectionException(202, "Invalid FormVarIndex.");
            }
            flag = !(formVars.GetAt(aa) == null);
            if (!flag)
            {
                formVars.InsertBefore(new FormField(), aa);
            }
        }

        /// <summary>
        /// Returns the field itself, so changes made through it change the list that is sent.
        /// </summary>
        public ElementList GetFormVars()
        {
            ArrayList arrayList = formVars;
            return (ElementList)(object)arrayList;
        }

        public int GetFormVarCount()
        {
            int result = formVars.GetCount();
            return result;
        }

        /// <summary>
        /// A negative count throws 202; otherwise the list is passed to TrimTo. Unlike
        /// SetFileVarCount, this method never appends empty entries.
        /// </summary>
        private void SetFormVarCount(int aa)
        {
            bool flag = aa >= 0;
            if (!flag)
            {
                throw new ConnectionException(202, "Invalid FormVarCount.");
            }
            formVars.TrimTo(aa);
        }

        public void AddFormVarItem(FormField aa)
        {
            SessionHandler.CollectState<ArrayList, object>(formVars, aa,
            94, 59);
        }

        /// <summary>
        /// The index is not checked here, unlike the Get accessors.
        /// </summary>
        public void RemoveFormVarAt(int aa)
        {
            formVars.RemoveAtIndex(aa);
        }

        public FormDataPart GetFileVar(int aa)
        {
            EnsureFileVar(aa);
            object obj = (FormDataPart)fileVars.GetAt(aa);
            return obj as FormDataPart;
        }

        /// <summary>
        /// Same rules as EnsureFormVar, applied to the file list with an empty FormDataPart.
        /// </summary>
        internal void EnsureFileVar(int aa)
        {
            bool flag = aa >= 0 && aa < fileVars.GetCount();
            if (!flag)
            {
                throw new ConnectionException(202, "Invalid FileVarIndex.");
            }
            flag = !(fileVars.GetAt(aa) == null);
            if (!flag)
            {
                fileVars.InsertBefore(new FormDataPart(), aa);
            }
        }

        public ElementList GetFileVars()
        {
            ArrayList arrayList = fileVars;
            return arrayList as ElementList;
        }

        public int GetFileVarCount()
        {
            int result = fileVars.GetCount();
            return result;
        }

        /// <summary>
        /// Grows the list by adding empty file parts, or shrinks it to the given count, so
        /// SetFileVarCount(0) during reset removes every file part.
        /// </summary>
        private void SetFileVarCount(int aa)
        {
            int num;
            bool flag = aa >= 0;
            if (!flag)
            {
                throw new ConnectionException(202, "Invalid FileVarCount.");
            }
            // Trace: with 4 entries and aa = 1, the list is trimmed to 1. The growth check then
            // passes and no entries are added.
            if (aa < fileVars.GetCount())
            {
                fileVars.TrimTo(aa);
            }
            // Trace: with 2 entries and aa = 4, the loop appends two empty FormDataParts, so the
            // count becomes 4.
            flag = aa <= fileVars.GetCount();
            if (!flag)
            {
                num = fileVars.GetCount();
                while (num < aa)
                {
                    SessionHandler.CollectState<ArrayList, object>(fileVars, new FormDataPart(),
                    951, 978);
                    num++;
                }
            }
        }

        public void AddFileVarItem(FormDataPart aa)
        {
            SessionHandler.CollectState<ArrayList, object>(fileVars, aa,
            946, 983);
        }

        public void RemoveFileVarAt(int aa)
        {
            fileVars.RemoveAtIndex(aa);
        }

        /// <summary>
        /// 0 means idle; any other value is the number of the action that is running.
        /// </summary>
        public int GetActionState()
        {
            return state.Index;
        }

        public void RunAction(int aa)
        {
            PerformAction(aa);
        }

        /// <summary>
        /// Action 0 aborts. Every other action claims the busy slot under the lock, does its work,
        /// and then always clears the slot and raises pending errors in the finally blocks.
        /// </summary>
        private void PerformAction(int aa)
        {
            object obj;
            int num;
            int num2;
            ArrayList arrayList;
            int num3;
            MimeEntity rH;
            MimeEntity rH2;
            // Abort skips the lock and the busy check, so it can be called while another action
            // holds the busy slot.
            bool flag = aa != 0;
            if (!flag)
            {
                AbortAction();
            }
            else
            {
                object obj3;
                MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj3 = syncObject, '\u03F8', 977);
                try
                {
                    // The check and the setting of the state index both happen while the lock is
                    // held, so two callers cannot both pass the check.
                    flag = state.Index != 0;
                    if (flag)
                    {
                        throw new ConnectionException(532, "Busy performing current action.");
                    }
                    MarkComplete();
                    MultipartFormRequest request = this;
                    int value = aa;
                    request.state.Index = value;
                }
                finally
                {
                    ResponseWrapper.ReleaseLock<object>(obj3, '\u01B6', 433);
                }
                // Holds the temporary file. It stays null for action 2 and for a build with no
                // parts, so the finally block has nothing to delete.
                obj = null;
                try
                {
                    // Action 2 clears the form list and runs file-count handling before RunRequestAction(4).
                    // Action 1 builds the multipart body.
                    switch (aa)
                    {
                        case 2:
                            SetFormVarCount(0);
                            SetFileVarCount(0);
                            RunRequestAction(4);
                            break;
                        case 1:
                            {
                                // The body writer runs action 5 before its part list is refilled
                                // from the two lists.
                                bodyWriter.RunAction(5);
                                num = GetFormVarCount();
                                num2 = GetFileVarCount();
                                // The live part list of the body writer: form fields are added
                                // first, then file parts.
                                arrayList = bodyWriter.GetParts();
                                num3 = 0;
                                while (num3 < num)
                                {
                                    // Each field's body is set from the encoded GetDispositionType
                                    // value. When GetBoundary is true the content type is cleared.
                                    // Encoding index 0 and an empty transfer encoding are always
                                    // set.
                                    rH = GetFormVar(num3);
                                    (rH as FormField).SetBody(EncodingHelper.EncodeDefault((rH as FormField).GetDispositionType()));
                                    flag = !(rH as FormField).GetBoundary();
                                    if (!flag)
                                    {
                                        (rH as FormField).SetContentType("");
                                    }
                                    (rH as FormField).SetEncodingIndex(0);
                                    (rH as FormField).SetTransferEncoding("");
                                    SessionHandler.CollectState<ArrayList, object>(arrayList, rH as FormField,
                                    1014, 915);
                                    num3++;
                                }
                                num3 = 0;
                                while (num3 < num2)
                                {
                                    rH2 = GetFileVar(num3);
                                    // A file part with an empty content type is sent as
                                    // application/octet-stream.
                                    flag = !(EncodeStream.GetStringLength<string>((rH2 as FormDataPart).GetContentType(), 340, 355) == 0);
                                    if (!flag)
                                    {
                                        (rH2 as FormDataPart).SetContentType("application/octet-stream");
                                    }
                                    // A part whose GetFileName4 is empty gets encoding index 4 and
                                    // an empty transfer encoding.
                                    flag = !(EncodeStream.GetStringLength<string>((rH2 as FormDataPart).GetFileName4(), 565, 514) == 0);
                                    if (!flag)
                                    {
                                        (rH2 as FormDataPart).SetEncodingIndex(4);
                                        (rH2 as FormDataPart).SetTransferEncoding("");
                                    }
                                    else
                                    {
                                        (rH2 as FormDataPart).SetTransferEncoding((rH2 as FormDataPart).GetFileName4());
                                    }
                                    SessionHandler.CollectState<ArrayList, object>(arrayList, rH2 as FormDataPart,
                                    177, 212);
                                    num3++;
                                }
                                // A body file is made only when there is at least one part. With 0
                                // fields and 0 files, request action 2 runs with no local file
                                // path.
                                flag = num + num2 <= 0;
                                if (!flag)
                                {
                                    // The temporary file's full path becomes the body writer's
                                    // body before its action 3. The request content type is built
                                    // from the multipart/form-data prefix, the body writer's
                                    // content type and a closing quote.
                                    obj = FileWrapper.CreateFromDefault("ipw", "tmp");
                                    bodyWriter.SetBody(EncodingHelper.EncodeDefault(((FileWrapper)obj).GetFullPath()));
                                    bodyWriter.RunAction(3);
                                    Qd(TransferPump.ReplaceText<string, string, string>("multipart/form-data; boundary=\"", bodyWriter.GetContentType(), "\"", '\u00DD', '\u00D6'));
                                    SetLocalFilePath((obj as FileWrapper).GetFullPath());
                                }
                                // Both branches end with request action 2.
                                RunRequestAction(2);
                                break;
                            }
                    }
                }
                finally
                {
                    // The temporary file is removed even if the build or the request threw. A
                    // failed removal is reported through ReportResult with code 304 and does not
                    // throw.
                    flag = (FileWrapper)obj == null;
                    if (!flag)
                    {
                        try
                        {
                            (obj as FileWrapper).TryRemove();
                        }
                        catch (Exception)
                        {
                            ReportResult(new ConnectionException(304, TransferPump.ReplaceText<string, string, string>("Could not delete temporary file \"", (obj as FileWrapper).GetName(), "\".", '\u00B8', '\u00B3')));
                        }
                    }
                    MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj3 = syncObject, '\u01AB', 386);
                    try
                    {
                        try
                        {
                            // This runs under the lock. If the last error has code 201, the
                            // connection is switched with both flags false, and any
                            // ConnectionException from that is ignored. Pending errors are then
                            // thrown.
                            flag = lastError == null;
                            if (!flag)
                            {
                                flag = !(lastError.ReadErrorCode() == 201);
                                if (!flag)
                                {
                                    try
                                    {
                                        SwitchConnection(false, false);
                                    }
                                    catch (ConnectionException)
                                    {
                                    }
                                }
                                ThrowPendingErrors();
                            }
                        }
                        finally
                        {
                            // Runs even when ThrowPendingErrors throws, so the busy slot is always
                            // cleared and a new action can start.
                            MultipartFormRequest request2 = this;
                            int value = 0;
                            request2.state.Index = value;
                            ThrowPendingErrors();
                        }
                    }
                    finally
                    {
                        // The lock is released only after the state index has been reset.
                        Monitor.Exit(obj3);
                    }
                }
            }
        }

        /// <summary>
        /// Each override below checks Owner for null and then calls an owner method with a
        /// different name.
        /// </summary>
        public override void OnError(int aa, string ac)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.OnProgress(aa, ac);
            }
        }

        public override void OnMessageReceived(string aa, int ac, string ad, string ae)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.OnMessage(aa, ac, ad);
            }
        }

        public override void OnRedirect(string aa, bool[] ac)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.OnFlagsReceived(aa, ac);
            }
        }

        public override void OnClosed(int aa, string ac)
        {
            base.OnClosed(aa, ac);
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.OnWarning(aa, ac);
            }
        }

        public override void OnResult(int aa, string ac)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.OnSessionOpened(aa, ac);
            }
        }

        /// <summary>
        /// Header and cookie notices are dropped once lastError is set.
        /// </summary>
        public override void OnHeader(string aa, string ac)
        {
            bool flag = state.Owner == null || lastError != null;
            if (!flag)
            {
                state.Owner.OnNotice(aa, ac);
            }
        }

        public override void OnSetCookie(string aa, string ac, string ad, string ae, string af, bool ag)
        {
            bool flag = state.Owner == null || lastError != null;
            if (!flag)
            {
                state.Owner.OnComplete(aa, ac, ad, ae, af, ag);
            }
        }

        /// <summary>
        /// Index 0 reports 0 to Owner.OnError at the start; any other index goes to OnAbort.
        /// </summary>
        public override void OnProgress(int aa)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                flag = aa != 0;
                if (!flag)
                {
                    state.Owner.OnError(0);
                }
                else
                {
                    state.Owner.OnAbort(aa);
                }
            }
        }

        /// <summary>
        /// The percent comes from Chunks[aa].GetPercent(ac). For index 0 only the percent is passed
        /// to OnError; other indexes also pass the position and the data.
        /// </summary>
        public override void OnDataBlock(int aa, long ac, byte[] ad)
        {
            int num;
            bool flag = state.Owner == null;
            if (!flag)
            {
                num = Chunks[aa].GetPercent(ac);
                flag = aa != 0;
                if (!flag)
                {
                    state.Owner.OnError(num);
                }
                else
                {
                    state.Owner.OnDataBlock(aa, ac, num, ad);
                }
            }
        }

        /// <summary>
        /// Index 0 reports 100 to Owner.OnError, which completes the 0, percent, 100 sequence from
        /// OnProgress and OnDataBlock.
        /// </summary>
        public override void OnFinished(int aa)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                flag = aa != 0;
                if (!flag)
                {
                    state.Owner.OnError(100);
                }
                else
                {
                    state.Owner.OnClosed(aa);
                }
            }
        }
    }
}
