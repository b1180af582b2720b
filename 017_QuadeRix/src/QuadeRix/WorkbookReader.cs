/*
 * Opens one worksheet of a spreadsheet workbook and exposes its rows and cells through a
 * cursor-style API. LoadSheet builds a QueryFactory for the file. It then creates and finishes the
 * workbook, relationship, shared-string, style and worksheet readers in that order, keeping them
 * in fields and in the shared CommentAnchors holder. Every read method goes through EnsureOpen and
 * delegates to the worksheet reader, passing along the style or shared-string reader it needs.
 * GetSigningCertificate2 releases the readers and the factory, and close errors are forwarded
 * through OnResult to the optional sink given to the constructor.
 */
using System;

namespace QuadeRix {
    internal sealed class WorkbookReader : ExpectSession, IStatusSink2 {
        /// <summary>
        /// Error codes passed to ConnectionException and OnResult; the busy check in LoadSheet uses
        /// the literal 555, which equals BusyErrorCode.
        /// </summary>
        public const int LoadErrorCode = 551;
        public const int FileNameErrorCode = 552;
        public const int SheetNameErrorCode = 553;
        public const int CloseErrorCode = 554;
        public const int BusyErrorCode = 555;
        /// <summary>
        /// Non-null from early in LoadSheet until GetSigningCertificate2 finishes; LoadSheet treats
        /// a non-null factory as busy, so after a failed load the reader stays busy until it is
        /// closed.
        /// </summary>
        private QueryFactory factory;
        private WorkbookRelsReader relsReader;
        private StylesReader styles;
        /// <summary>
        /// Holds the workbook reader (Shape), the shared strings (Anchor), the worksheet reader
        /// (AnchorStyle) and the status sink (AnchorFill); the other methods here reach them
        /// through this object.
        /// </summary>
        private CommentAnchors parts;

        public WorkbookReader(object aa, object ac)
            : base(ac) {
            bool ad;
            object ae;
            // parts must exist before AnchorFill is set; AnchorFill is cleared first and set only
            // when aa implements IStatusSink2, so with any other object OnResult drops every
            // status message.
            parts = new CommentAnchors();
            ae = null;
            parts.AnchorFill = ae as IStatusSink2;
            ad = !(aa is IStatusSink2);
            if (!ad) {
                WorkbookReader ah;
                object af;
                ah = this;
                af = (IStatusSink2)aa;
                ah.parts.AnchorFill = (IStatusSink2)af;
            }
        }

        public void LoadSheet(string aa, string ac) {
            bool ae;

            // Checks run in order: busy first, then file name, then sheet name; nothing is created
            // if any of them fails.
            ae = factory == null;
            if (!ae) {
                throw new ConnectionException(555, "The component is busy, please close it first.");
            }
            ae = !EncodingHelper.IsNullOrEmpty(aa);
            if (!ae) {
                throw new ConnectionException(FileNameErrorCode, "Please specify a file name");
            }
            ae = !EncodingHelper.IsNullOrEmpty(ac);
            if (!ae) {
                throw new ConnectionException(SheetNameErrorCode, "Please specify a sheet name");
            }
            // The factory shares the base session's syncObject. Each part below is created and
            // then Finish is called; a ConnectionException from Finish is rethrown with
            // LoadErrorCode and a message naming the part, and the later parts are not created.
            factory = new QueryFactory(((SessionBase)this).syncObject);
            try {
                factory.Send(aa);
            } catch (ConnectionException ai) {
                throw new ConnectionException(LoadErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Error loading file: ", ai.Describe(), 532, 563));
            }

            parts.Shape = factory.CreateCursor() as WorkbookReader2;
            try {
                parts.Shape.Finish();
            } catch (ConnectionException al) {
                throw new ConnectionException(LoadErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Error loading workbook part: ", al.Describe(), 770, 805));
            }
            relsReader = factory.CreateParameter();
            try {
                relsReader.Finish();
            } catch (ConnectionException an) {
                throw new ConnectionException(LoadErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Error loading relationship part: ", an.Describe(), 790, 817));
            }

            parts.Anchor = factory.CreateCommand() as SharedStringsReader;
            try {
                parts.Anchor.Finish();
            } catch (ConnectionException ap) {
                throw new ConnectionException(LoadErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Error loading shareString part: ", ap.Describe(), 322, 357));
            }

            styles = factory.CreateSchema();
            try {
                styles.Finish();
            } catch (ConnectionException aq) {
                throw new ConnectionException(LoadErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Error loading style part:", aq.Describe(), 800, 775));
            }

            // The worksheet reader needs the sheet name plus the workbook and relationship
            // readers, so it is built last, after both of those have finished.
            parts.AnchorStyle = (SheetReader)factory.CreateTransaction(ac, parts.Shape, relsReader);
            try {
                parts.AnchorStyle.Finish();
            } catch (ConnectionException at) {
                throw new ConnectionException(LoadErrorCode, "Error loading worksheet part: " + at.Describe());
            }
        }

        public void GetSigningCertificate2() {
            // This protocol has a dependency order, but we want
            // to apply each cleanup step even if a previous step
            //  raises an exception, which makes this very verbose.
            bool ac;
            Exception ati;
            // Nothing happens when no load was started. Each release has its own try, so one
            // failure is reported through OnResult with CloseErrorCode and the remaining parts are
            // still released.
            ac = factory != null;
            if (ac) {
                ac = parts.Shape != null;
                if (ac) {
                    try {
                        parts.Shape.Release();
                    } catch (Exception atf) {
                        ati = atf;
                        OnResult(WorkbookReader.CloseErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Workbook part close error: ", ConnectionException.GetExceptionText(ati), 123, 92));
                    }
                    parts.Shape = null;
                }

                ac = relsReader != null;
                if (ac) {
                    try {
                        relsReader.Release();
                    } catch (Exception atg) {
                        ati = atg;
                        OnResult(WorkbookReader.CloseErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Workbook part close error: ", ConnectionException.GetExceptionText(ati), 133, 162));
                    }
                    relsReader = null;
                }

                ac = parts.AnchorStyle != null;
                if (ac) {
                    try {
                        parts.AnchorStyle.Release();
                    } catch (Exception ath) {
                        ati = ath;
                        OnResult(WorkbookReader.CloseErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Worksheet part close error: ", ConnectionException.GetExceptionText(ati), 521, 558));
                    }
                    parts.AnchorStyle = null;
                }

                ac = parts.Anchor != null;
                if (ac) {
                    try {
                        parts.Anchor.Release();
                    } catch (Exception ati2) {
                        ati = ati2;
                        OnResult(WorkbookReader.CloseErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("ShareString part close error: ", ConnectionException.GetExceptionText(ati), 234, 205));
                    }
                    parts.Anchor = null;
                }

                ac = styles != null;
                if (ac) {
                    try {
                        styles.Release();
                    } catch (Exception atj) {
                        ati = atj;
                        OnResult(WorkbookReader.CloseErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Style part close error: ", ConnectionException.GetExceptionText(ati), 761, 734));
                    }
                }

                try {
                    // The factory is finished only after every part reader above has been
                    // released.
                    factory.Finish();
                } catch (Exception atk) {
                    ati = atk;
                    OnResult(WorkbookReader.CloseErrorCode, string.Concat("EntryManager close error: ", ConnectionException.GetExceptionText(ati)));
                }
                factory = null;
            }
        }

        public bool HasData() {
            EnsureOpen();
            bool aa;
            // Advances the worksheet reader and returns its result, so each call moves the cursor;
            // GetRowCount, GenerateKeyParameters and the read methods then report on the position
            // reached.
            aa = parts.AnchorStyle.Advance();
            return aa;
        }

        public int GetRowCount() {
            EnsureOpen();
            int aa;
            aa = parts.AnchorStyle.GetRow();
            return aa;
        }

        public int GenerateKeyParameters() {
            EnsureOpen();
            int aa;
            aa = parts.AnchorStyle.GetColumn();
            return aa;
        }

        public string ReadCurrentString() {
            EnsureOpen();
            // The style reader is passed so the worksheet reader can use it for the value; a
            // result that is not a string comes back as null.
            object ac = parts.AnchorStyle.GetCellValue(styles);
            return ac as string;
        }

        public string ReadCellText(int aa) {
            EnsureOpen();
            // aa goes to GetCellType together with the style reader; a result that is not a string
            // becomes null.
            object ad = parts.AnchorStyle.GetCellType(aa, styles);
            return ad as string;
        }

        public string ReadAllText() {
            EnsureOpen();
            // Uses the shared-string reader; unlike the two methods above, the cast throws
            // InvalidCastException if the result is not a string.
            object ad = parts.AnchorStyle.GetSharedString(parts.Anchor);
            return (string)ad;
        }

        /// <summary>
        /// Forwards to the sink passed to the constructor, and without one the message is dropped;
        /// close errors from GetSigningCertificate2 arrive here.
        /// </summary>
        public override void OnResult(int aa, string ac) {
            bool ad;
            ad = parts.AnchorFill == null;
            if (!ad) {
                parts.AnchorFill.OnResult(aa, ac);
            }
        }

        /// <summary>
        /// Use1904 and Dimension are answered here only when aa.IsValueRequest() is true. All other names go to
        /// the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet aa) {
            // The result is an empty string when the matching part is not loaded yet or when
            // aa.IsValueRequest() is false.
            object ad = "";
            bool ae;
            ae = !aa.Is("Use1904");
            if (!ae) {
                ae = !aa.IsValueRequest();
                if (!ae) {
                    ae = parts.Shape == null;
                    if (!ae) {
                        // Example: a value request for "Use1904" with the workbook reader loaded
                        // returns "true" when Is1904 reports true, otherwise "false".
                        ad = parts.Shape.Is1904() ? "true" : "false";
                    }
                }
            } else {
                ae = !aa.Is("Dimension");
                if (!ae) {
                    ae = !aa.IsValueRequest();
                    if (!ae) {
                        ae = parts.AnchorStyle == null;
                        if (!ae) {
                            // The Dimension value comes from the worksheet reader through
                            // ReadUntilValue.
                            ad = parts.AnchorStyle.ReadUntilValue();
                        }
                    }
                } else {
                    ad = base.ApplyConfigProperty(aa);
                }
            }
            return (string)ad;
        }

        /// <summary>
        /// Only the worksheet reader is checked; it is set in the last step of LoadSheet and
        /// cleared by GetSigningCertificate2, so reads before a load or after a close throw with
        /// LoadErrorCode.
        /// </summary>
        private void EnsureOpen() {
            bool aa;
            aa = !(parts.AnchorStyle == null);
            if (!aa) {
                throw new ConnectionException(LoadErrorCode, "Please open a file first");
            }
        }

        internal sealed class ReadState {
            internal bool HasValue; internal bool IsTruncated; internal string Text; internal int Index; internal string Label; internal ElementList Source;
            internal CertificateRecord Owner;
            internal IReader Context;
        }
        /// <summary>The zero-terminated UTF-16 text at a native pointer; the last two arguments are not used.</summary>
        internal static string ReadUnicodeString(System.IntPtr pointer, int key1, char key2) { return System.Runtime.InteropServices.Marshal.PtrToStringUni(pointer); }
        /// <summary>
        /// Returns the entry's szDeviceName field; key and seed are not used.
        /// </summary>
        internal static string GetDeviceName<T0>(T0 entry, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { return entry.szDeviceName; }
    }
}
