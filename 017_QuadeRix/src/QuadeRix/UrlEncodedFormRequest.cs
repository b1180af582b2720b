/*
 * Sends a list of form fields in one of three ways chosen by the encoding field: as an urlencoded
 * POST body, as a multipart/form-data body built with a MimeMessage, or appended to the target URL
 * as a query string. Callers add fields and set the encoding, then call RunAction(1) through
 * SendMultipart or SendToUrl. RunAction(2), which SendUrlEncoded calls, clears the fields and goes
 * back to encoding 0. busyState, read and written under syncObject, lets only one action run at a
 * time. The event overrides pass notifications on to an optional IRowWriter3 owner.
 */
using System;
using System.Collections;
using System.Threading;

namespace QuadeRix
{
    internal class UrlEncodedFormRequest : ISoapClientEngine
    {
        /// <summary>
        /// Action numbers used by PerformAction: 0 aborts, 1 sends using the current encoding, and
        /// 2 clears the fields and resets the encoding.
        /// </summary>
        protected const int ActionFinish = 0;

        protected internal const int ActionMultipart = 1;

        protected const int ActionUrlEncoded = 2;

        /// <summary>
        /// Encoding values read by PerformAction: each one selects both the send path and the
        /// content type set by SetEncoding.
        /// </summary>
        internal const int EncodingUrlEncoded = 0;

        internal const int EncodingMultipart = 1;

        internal const int EncodingNone = 2;

        /// <summary>
        /// Number of the running action, or 0 when idle.
        /// </summary>
        private int busyState;

        private int encoding;

        private ElementList formVars;

        private MimeMessage formWriter;

        /// <summary>
        /// Owner is set to null first and replaced only when the first constructor argument is an
        /// IRowWriter3.
        /// </summary>
        private ChannelAdapter.ChannelState state;

        public UrlEncodedFormRequest(object aa, object ac) : base(aa, ac)
        {
            state = new ChannelAdapter.ChannelState();
            busyState = 0;
            encoding = 0;
            formVars = new ElementList();
            formWriter = null;
            bool flag;
            object obj = null;
            state.Owner = (IRowWriter3)obj;
            flag = !(aa is IRowWriter3);
            if (!flag)
            {
                UrlEncodedFormRequest request = this;
                object obj2 = (IRowWriter3)aa;
                request.state.Owner = (IRowWriter3)obj2;
            }
            // Used only for encoding 1, to build the multipart body.
            formWriter = new MimeMessage(null, ac);
            formWriter.SetPartCount(-1);
        }

        public override void DisposeManaged(bool aa)
        {
            bool flag = formWriter == null;
            if (!flag)
            {
                formWriter.Dispose();
            }
            base.DisposeManaged(aa);
        }

        public void AddFormVar(string aa, string ac)
        {
            SessionHandler.CollectState<ArrayList, object>(formVars, new FormField(aa, ac), 22, 115);
        }

        public void Finish()
        {
            RunAction(0);
        }

        public void SendUrlEncoded()
        {
            RunAction(2);
        }

        public void SendMultipart()
        {
            RunAction(1);
        }

        public void SendToUrl(string aa)
        {
            SetTargetUrl(aa);
            RunAction(1);
        }

        /// <summary>
        /// Joins every field as label=value, with &amp; only between pairs; each label and value
        /// goes through DecodeNumberText mode 3. With no fields the result is an empty string.
        /// </summary>
        private string EncodeFormVars()
        {
            object obj = new TextBuffer3();
            int num = 0;
            while (num < GetFormVarCount())
            {
                MimeEntity obj2 = GetFormVar(num);
                (obj as TextBuffer3).AppendString(EncodingHelper.DecodeNumberText(3, (obj2 as FormField).GetFrameworkLabel()));
                ((TextBuffer3)obj).AppendChar('=');
                (obj as TextBuffer3).AppendString(EncodingHelper.DecodeNumberText(3, (obj2 as FormField).GetDispositionType()));
                // Trace: with 3 fields, & follows indexes 0 and 1 but not index 2, so no & is left
                // at the end.
                bool flag = num >= GetFormVarCount() - 1;
                if (!flag)
                {
                    ((TextBuffer3)obj).AppendChar('&');
                }
                num++;
            }
            ICloneable obj3 = (obj as TextBuffer3).ToText();
            return (string)(object)obj3;
        }

        public void RunAction(int aa)
        {
            PerformAction(aa);
        }

        /// <summary>
        /// Reading usePlatformURLEncoder always returns "false". Writing it is accepted and has no
        /// effect, and returns an empty string.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet aa)
        {
            string result;
            bool flag = !aa.Is("usePlatformURLEncoder");
            if (!flag)
            {
                flag = !aa.IsValueRequest();
                if (!flag)
                {
                    return "false";
                }
            }
            else
            {
                return base.ApplyConfigProperty(aa);
            }
            result = "";
            return result;
        }

        private void PerformAction(int aa)
        {
            object obj;
            int num;
            object obj2;
            bool flag = aa != 0;
            if (!flag)
            {
                AbortAction();
            }
            else
            {
                object obj3;
                MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj3 = syncObject, '\u0001', 40);
                try
                {
                    // The busy check and the setting of busyState happen while the lock is held; a
                    // busy request fails with code 143.
                    flag = busyState != 0;
                    if (flag)
                    {
                        throw new ConnectionException(143, "Busy performing other action.");
                    }
                    BeginOperation();
                    busyState = aa;
                }
                finally
                {
                    ResponseWrapper.ReleaseLock<object>(obj3, '\u033B', 828);
                }
                try
                {
                    // Action 2 returns from inside the try, so the finally block still resets
                    // busyState.
                    flag = aa != 2;
                    if (!flag)
                    {
                        ListClearer.ClearList<ArrayList>(formVars, '\u01EE', '\u01BD');
                        formWriter.RunAction(5);
                        RunRequestAction(4);
                        // Restores encoding 0, which also sets the urlencoded content type.
                        SetEncoding(0);
                        return;
                    }
                    // An encoding outside 0 to 2 matches no case, so no request is run.
                    switch (encoding)
                    {
                        case 0:
                            // The urlencoded field text becomes the POST body for request action
                            // 2.
                            SetRequestPostData(EncodingHelper.EncodeDefault(EncodeFormVars()));
                            RunRequestAction(2);
                            break;
                        case 1:
                            formWriter.RunAction(5);
                            obj = formWriter.GetParts();
                            num = 0;
                            while (num < GetFormVarCount())
                            {
                                // Each field's body is its encoded value. Its headers are rebuilt
                                // with a form-data Content-Disposition named from
                                // GetFrameworkLabel.
                                obj2 = GetFormVar(num);
                                (obj2 as FormField).SetBody(EncodingHelper.EncodeDefault((obj2 as FormField).GetDispositionType()));
                                (obj2 as FormField).SetEncodingIndex(0);
                                (obj2 as FormField).SetHeadersFromText(TransferPump.ReplaceText<string, string, string>("Content-Disposition: form-data; name=\"", (obj2 as FormField).GetFrameworkLabel(), "\"\r\n", '\u030E', '\u0305'));
                                SessionHandler.CollectState<ArrayList, object>((ElementList)obj, obj2 as FormField, 398, 491);
                                num++;
                            }
                            // After action 4 on the writer, its content type supplies the boundary
                            // and its body becomes the POST data.
                            formWriter.RunAction(4);
                            Qd(TransferPump.ReplaceText<string, string, string>("multipart/form-data; boundary=\"", formWriter.GetContentType(), "\"", '\u01B9', '\u01B2'));
                            SetRequestPostData(formWriter.GetBody());
                            RunRequestAction(2);
                            break;
                        case 2:
                            // The field text is joined to the current target URL with "?" and sent
                            // with request action 1 instead of a body.
                            SetTargetUrl(TransferPump.ReplaceText<string, string, string>(GetTargetUrl(), "?", EncodeFormVars(), 'P', '['));
                            RunRequestAction(1);
                            break;
                    }
                }
                finally
                {
                    // busyState is reset under the lock whether the action succeeded or threw.
                    Monitor.Enter(obj3 = syncObject);
                    try
                    {
                        busyState = 0;
                    }
                    finally
                    {
                        Monitor.Exit(obj3);
                    }
                }
            }
        }

        public int GetBusyState()
        {
            int result = busyState;
            return result;
        }

        /// <summary>
        /// The value is always stored, but the content type changes only for 0, 1 or 2.
        /// </summary>
        public void SetEncoding(int aa)
        {
            encoding = aa;
            switch (encoding)
            {
                case 0:
                    Qd("application/x-www-form-urlencoded");
                    break;
                case 1:
                    Qd("multipart/form-data");
                    break;
                case 2:
                    Qd("");
                    break;
            }
        }

        public int GetEncoding()
        {
            int result = encoding;
            return result;
        }

        /// <summary>
        /// Validates the index and fills an empty slot before the cast.
        /// </summary>
        public FormField GetFormVar(int aa)
        {
            EnsureFormVar(aa);
            MimeEntity obj = (FormField)formVars.GetAt(aa);
            return (FormField)(object)obj;
        }

        /// <summary>
        /// Valid indexes are 0 to count-1; others throw 202. A null slot gets a new empty FormField
        /// inserted at that index.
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
        /// Returns the field itself, so changes made through it change what is sent.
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
        /// A negative count throws 202; otherwise the list is passed to TrimTo and no entries are
        /// added.
        /// </summary>
        public void SetFormVarCount(int aa)
        {
            bool flag = aa >= 0;
            if (!flag)
            {
                throw new ConnectionException(202, "Invalid FormVarCount.");
            }
            formVars.TrimTo(aa);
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
                state.Owner.NotifyStatusChanged(aa, ac);
            }
        }

        public override void OnMessageReceived(string aa, int ac, string ad, string ae)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyRequestAdded(aa, ac, ad);
            }
        }

        public override void OnRedirect(string aa, bool[] ac)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyFlagsChanged(aa, ac);
            }
        }

        public override void OnClosed(int aa, string ac)
        {
            base.OnClosed(aa, ac);
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyErrorReported(aa, ac);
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
                state.Owner.NotifyProgressText(aa, ac);
            }
        }

        public override void OnSetCookie(string aa, string ac, string ad, string ae, string af, bool ag)
        {
            bool flag = state.Owner == null || lastError != null;
            if (!flag)
            {
                state.Owner.NotifyRecordUpdated(aa, ac, ad, ae, af, ag);
            }
        }

        public override void OnProgress(int aa)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyClosed(aa);
            }
        }

        /// <summary>
        /// The percent passed on comes from Chunks[aa].GetPercent(ac).
        /// </summary>
        public override void OnDataBlock(int aa, long ac, byte[] ad)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyDataReceived(aa, ac, Chunks[aa].GetPercent(ac), ad);
            }
        }

        public override void OnFinished(int aa)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyCancelled(aa);
            }
        }

        public override void OnResult(int aa, string ac)
        {
            bool flag = state.Owner == null;
            if (!flag)
            {
                state.Owner.NotifyWarning(aa, ac);
            }
        }
    }
}
