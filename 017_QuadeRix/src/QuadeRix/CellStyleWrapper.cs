/*
 * Gives callers a flat get/set interface over one PropertyBridge, which the constructor creates
 * and Dispose releases. Most style values are reached through the object the bridge returns from
 * GetSheet(), fetched again on every call; the rest use bridge members directly. Numbered settings
 * come in pairs: an int accessor that passes numbers through unchecked, and a Name accessor that
 * converts between that number and a fixed upper-case name, throwing outside its table. Apart from
 * the plain getters and Dispose, every member that touches the bridge turns ConnectionException
 * into BusSessionException. A replaceable listener receives whatever OnResult and ReportBatch
 * relay.
 */
namespace QuadeRix
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.XPath;

    /// <summary>
    /// Owns a single PropertyBridge for its lifetime and an optional listener, and hands itself to
    /// that bridge at construction. Errors come in two layers: bridge-level failures arrive as
    /// ConnectionException, and the public mutators and Name accessors rethrow them as
    /// BusSessionException built from the original, so callers of those members only need to catch
    /// the outer type.
    /// </summary>
    internal class CellStyleWrapper: IMessageSink2, IDisposable {
        public const int KindZero = 0;
        public const int KindOne = 1;
        public const int KindTwo = 2;
        public const int KindThree = 3;
        public const int KindFour = 4;
        /// <summary>
        /// Chains to the sink overload with null, so the wrapper starts with no listener and
        /// OnResult and ReportBatch drop every notification until SetListener supplies one.
        /// </summary>
        public CellStyleWrapper() : this(null) {
        }

        /// <summary>
        /// The one bridge every operation goes through. Dispose sets it back to null. It also keeps
        /// null when the PropertyBridge constructor throws ConnectionException, because the
        /// constructor swallows that exception.
        /// </summary>
        PropertyBridge bridge = null;

        // Event listeners
        private IConnectionLogSink listener = null;

        /// <summary>
        /// Stores the sink before anything can fail, so the listener is in place even when bridge
        /// setup does not complete. The wrapper is passed as both PropertyBridge constructor
        /// arguments.
        /// </summary>
        public CellStyleWrapper(IConnectionLogSink sink) {
            listener = sink;
            // All three bridge steps share one try. A ConnectionException from any of them is
            // swallowed and construction still returns normally. The field keeps whatever value it
            // had when the exception hit: null if the PropertyBridge constructor threw, or a
            // created bridge whose remaining setup steps were skipped.
            try {
                this.bridge = new PropertyBridge(this, this);
                // SetIndex is also the member SetCellType writes through, so this step matches
                // calling SetCellType(0) on a new wrapper.
                this.bridge.SetIndex(0);
                // SetContent is also the member SetLabel writes through, so this step matches
                // calling SetLabel with an empty string.
                this.bridge.SetContent("");
            } catch(ConnectionException) {
            }
        }

        /// <summary>
        /// Releases the bridge at most once: clearing the field makes a second Dispose do nothing.
        /// If bridge.Dispose throws, the field is not cleared and a later Dispose tries again.
        /// Afterwards only SetListener, OnResult and ReportBatch remain usable, because every other
        /// member dereferences bridge.
        /// </summary>
        public void Dispose() {
            if (this.bridge != null) {
                this.bridge.Dispose();
                this.bridge = null;
            }
        }

        /// <summary>
        /// Can replace the listener at any time, including with null to stop relaying. OnResult and
        /// ReportBatch read the field on each call, so the change applies from the next
        /// notification on.
        /// </summary>
        public void SetListener(IConnectionLogSink sink) {
            listener = sink;
        }

        /// <summary>
        /// Plain getter pattern: no try/catch, so anything the bridge throws reaches the caller
        /// unwrapped. The as-cast turns a non-string title into null instead of throwing.
        /// SetStyleName writes through AddSignedElementId, a different bridge member from the
        /// GetTitle read here.
        /// </summary>
        public String GetStyleName() {
            Object result;
            Object rval;
            result = this.bridge.GetTitle();
            rval = result;
            return rval as String;
        }

        /// <summary>
        /// Setter pattern used throughout the class. The value goes to the bridge unchanged,
        /// including null, and a ConnectionException is rethrown as BusSessionException built from
        /// it. Exceptions of any other type pass through untouched.
        /// </summary>
        public void SetStyleName(string value) {
            try {
                this.bridge.AddSignedElementId(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Uses a direct cast where most getters here use as-casts. A null from IsDeliveryMode is
        /// returned as null, but any non-string object raises InvalidCastException, which is
        /// neither caught nor wrapped.
        /// </summary>
        public string GetDisplayName() {
            Object result;
            Object rval;
            result = this.bridge.IsDeliveryMode();
            rval = result;
            return (String) rval;
        }

        /// <summary>
        /// Writes through the bridge's SetSheetName. The public SetSheetName method of this class
        /// goes to AddSource instead, so the two do not share a bridge member.
        /// </summary>
        public void SetDisplayName(string value) {
            try {
                this.bridge.SetSheetName(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads GetSyncObject and keeps the result only when it is a string; any other object
        /// gives null. The matching SetKeyName writes through the bridge's SetCaption.
        /// </summary>
        public string GetKeyName() {
            Object result;
            Object rval;
            result = this.bridge.GetSyncObject();
            rval = result;
            return rval as String;
        }

        /// <summary>
        /// Writes through the bridge's SetCaption, whereas this class's own SetCaption method calls
        /// SetCulture. Keep the two apart when editing either one.
        /// </summary>
        public void SetKeyName(string value) {
            try {
                this.bridge.SetCaption(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Hands the bridge a new StyleSettings through SetSheet. Every accessor from
        /// GetDescription through SetWrapText fetches the sheet again with GetSheet() on each call
        /// instead of holding a reference, so no wrapper member keeps the previous object after
        /// this call.
        /// </summary>
        public void ResetStyle() {
            try {
                this.bridge.SetSheet(new StyleSettings());
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Sheet-backed getter pattern: GetSheet() is called on every read and one value is taken
        /// from the result. There is no try/catch, so failures are not converted. A non-string
        /// value comes back as null.
        /// </summary>
        public String GetDescription() {
            Object result = this.bridge.GetSheet().GetDescription();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Sheet-backed setter pattern: the sheet is fetched and written in one expression inside
        /// the try, so a ConnectionException from either GetSheet or SetDescription surfaces as
        /// BusSessionException.
        /// </summary>
        public void SetDescription(string value) {
            try {
                this.bridge.GetSheet().SetDescription(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Same read path as GetDescription; a non-string category becomes null rather than an
        /// exception.
        /// </summary>
        public string GetCategory() {
            Object result = this.bridge.GetSheet().GetCategory();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the category to the sheet unchanged; this class applies no trimming or
        /// validation.
        /// </summary>
        public void SetCategory(string value) {
            try {
                this.bridge.GetSheet().SetCategory(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the stored number without a range check, so values outside 0 to 14 come back as
        /// they are. Only GetBorderStyleName rejects those.
        /// </summary>
        public int GetBorderStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetBorderStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Turns the number from GetBorderStyle into an upper-case name, using the same fifteen
        /// pairs as the table in SetBorderStyleName. The GetBorderStyle call sits inside the try,
        /// so a ConnectionException from reading the sheet also leaves as BusSessionException.
        /// </summary>
        public string GetBorderStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetBorderStyle();
                // Example: a stored 9 gives DASH_DOT and 14 gives MIXED_STYLE, while 15 or -1
                // falls through to default.
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "THIN";
                    break;
                case 2:
                    rval_0 = "MEDIUM";
                    break;
                case 3:
                    rval_0 = "DASHED";
                    break;
                case 4:
                    rval_0 = "DOTTED";
                    break;
                case 5:
                    rval_0 = "THICK";
                    break;
                case 6:
                    rval_0 = "DOUBLE";
                    break;
                case 7:
                    rval_0 = "HAIR";
                    break;
                case 8:
                    rval_0 = "MEDIUM_DASHED";
                    break;
                case 9:
                    rval_0 = "DASH_DOT";
                    break;
                case 10:
                    rval_0 = "MEDIUM_DASHDOT";
                    break;
                case 11:
                    rval_0 = "DASH_DOT_DOT";
                    break;
                case 12:
                    rval_0 = "MEDIUM_DASH_DOT_DOT";
                    break;
                case 13:
                    rval_0 = "SLANT_DASH_DOT";
                    break;
                case 14:
                    rval_0 = "MIXED_STYLE";
                    break;
                default:
                    // Thrown inside the try so the catch below rewraps it. For a stored 15, the
                    // inner exception's message reads The Enum value '15' is invalid.
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            // Every non-default case assigns rval_0 and the default always throws, which is why
            // rval_0 is definitely assigned here.
            return rval_0;
        }

        /// <summary>
        /// Any int, negative ones included, goes straight to the sheet. Only SetBorderStyleName
        /// limits input, and only to the names in its table.
        /// </summary>
        public void SetBorderStyle(int value) {
            try {
                this.bridge.GetSheet().SetBorderStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Converts a border style name to its number and stores it through SetBorderStyle. A null
        /// value, a null key from TrimText and a key missing from the table each raise
        /// ConnectionException inside the try, so the caller sees BusSessionException in all three
        /// cases.
        /// </summary>
        public void SetBorderStyleName(string value) {
            try {
                // Null is rejected before TrimText runs, so TrimText never receives null from
                // here.
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // TrimText derives the lookup key from value; the two numeric arguments differ
                // from method to method. A null result counts as an invalid name. Error messages
                // quote the caller's original value, not the derived key.
                System.Object key = EnumParser.TrimText<string>(value, 819, 826);
                if (key != null) {
                    // The table is built on the first call and stored in
                    // LookupTables.LookupTable163, so later calls find it already set and skip the
                    // build.
                    if (LookupTables.LookupTable163 == null) {
                        // The capacity of 15 matches the fifteen names added. Dictionary.Add
                        // throws on a duplicate key, so each name may appear only once. The
                        // numbers mirror the cases in GetBorderStyleName.
                        Dictionary<string, int> aux = new Dictionary<string, int>(15);
                        aux.Add("NONE"                                                             ,  0);
                        aux.Add("THIN"                                                             ,  1);
                        aux.Add("MEDIUM"                                                           ,  2);
                        aux.Add("DASHED"                                                           ,  3);
                        aux.Add("DOTTED"                                                           ,  4);
                        aux.Add("THICK"                                                            ,  5);
                        aux.Add("DOUBLE"                                                           ,  6);
                        aux.Add("HAIR"                                                             ,  7);
                        aux.Add("MEDIUM_DASHED"                                                    ,  8);
                        aux.Add("DASH_DOT"                                                         ,  9);
                        aux.Add("MEDIUM_DASHDOT"                                                   , 10);
                        aux.Add("DASH_DOT_DOT"                                                     , 11);
                        aux.Add("MEDIUM_DASH_DOT_DOT"                                              , 12);
                        aux.Add("SLANT_DASH_DOT"                                                   , 13);
                        aux.Add("MIXED_STYLE"                                                      , 14);
                        LookupTables.LookupTable163 = aux;
                    }
                    Int32 val;
                    // The default string comparer is ordinal and case-sensitive, so the key must
                    // match a listed name exactly. DASH_DOT finds 9, while a key of dash_dot or
                    // DASH-DOT is not found and ends in the invalid-value exception.
                    bool found = LookupTables.LookupTable163.TryGetValue(key as string, out val);
                    if (found) {
                        // Every number the table can yield has a case here, so each found key
                        // leads to exactly one SetBorderStyle call with that same number. For
                        // example, THICK finds 5 and calls SetBorderStyle(5).
                        switch(val) {
                        case 0:
                            SetBorderStyle(0);
                            break;
                        case 1:
                            SetBorderStyle(1);
                            break;
                        case 2:
                            SetBorderStyle(2);
                            break;
                        case 3:
                            SetBorderStyle(3);
                            break;
                        case 4:
                            SetBorderStyle(4);
                            break;
                        case 5:
                            SetBorderStyle(5);
                            break;
                        case 6:
                            SetBorderStyle(6);
                            break;
                        case 7:
                            SetBorderStyle(7);
                            break;
                        case 8:
                            SetBorderStyle(8);
                            break;
                        case 9:
                            SetBorderStyle(9);
                            break;
                        case 10:
                            SetBorderStyle(10);
                            break;
                        case 11:
                            SetBorderStyle(11);
                            break;
                        case 12:
                            SetBorderStyle(12);
                            break;
                        case 13:
                            SetBorderStyle(13);
                            break;
                        case 14:
                            SetBorderStyle(14);
                            break;
                        }
                    } else {
                        // The key was produced but is not among the fifteen names.
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    // TrimText returned null, which is treated like an unknown name.
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Read from the sheet on each call; a non-string comment becomes null.
        /// </summary>
        public String GetComment() {
            Object result = this.bridge.GetSheet().GetComment();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Stores the comment through the sheet, wrapping ConnectionException like the other sheet
        /// setters.
        /// </summary>
        public void SetComment(string value) {
            try {
                this.bridge.GetSheet().SetComment(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the escapement number unchecked. Only GetFontEscapementName limits it to 0
        /// through 5.
        /// </summary>
        public int GetFontEscapement() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetFontEscapement();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Maps six numbers to names. Example: 4 gives STRIKE_AND_SUP and 5 gives STRIKE_AND_SUB,
        /// while 6 throws and is rewrapped.
        /// </summary>
        public string GetFontEscapementName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetFontEscapement();
                switch(ret_0) {
                case 0:
                    rval_0 = "NORMAL";
                    break;
                case 1:
                    rval_0 = "STRIKETHROUGH";
                    break;
                case 2:
                    rval_0 = "SUPERSCRIPT";
                    break;
                case 3:
                    rval_0 = "SUBSCRIPT";
                    break;
                case 4:
                    rval_0 = "STRIKE_AND_SUP";
                    break;
                case 5:
                    rval_0 = "STRIKE_AND_SUB";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        /// <summary>
        /// No range check; out-of-range numbers reach the sheet and only fail later when
        /// GetFontEscapementName reads them.
        /// </summary>
        public void SetFontEscapement(int value) {
            try {
                this.bridge.GetSheet().SetFontEscapement(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Same lookup pattern as SetBorderStyleName, with a six-entry table kept in
        /// LookupTable164. Example: SUBSCRIPT finds 3 and stores 3, while SUB is not found.
        /// </summary>
        public void SetFontEscapementName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 814, 807);
                if (key != null) {
                    // Built on the first use and reused afterwards. Its pairs must stay in step
                    // with the cases of GetFontEscapementName for names to round-trip.
                    if (LookupTables.LookupTable164 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(6);
                        aux.Add("NORMAL"         , 0);
                        aux.Add("STRIKETHROUGH"  , 1);
                        aux.Add("SUPERSCRIPT"    , 2);
                        aux.Add("SUBSCRIPT"      , 3);
                        aux.Add("STRIKE_AND_SUP" , 4);
                        aux.Add("STRIKE_AND_SUB" , 5);
                        LookupTables.LookupTable164 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable164.TryGetValue(key as string, out val);
                    if (found) {
                        // Each of the six table values has a case, so a found key always results
                        // in a SetFontEscapement call.
                        switch(val) {
                        case 0:
                            SetFontEscapement(0);
                            break;
                        case 1:
                            SetFontEscapement(1);
                            break;
                        case 2:
                            SetFontEscapement(2);
                            break;
                        case 3:
                            SetFontEscapement(3);
                            break;
                        case 4:
                            SetFontEscapement(4);
                            break;
                        case 5:
                            SetFontEscapement(5);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Sheet-backed string read; returns null for a non-string family.
        /// </summary>
        public String GetFontFamily() {
            Object result = this.bridge.GetSheet().GetFontFamily();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the family name through as given; this class does not check it against any list.
        /// </summary>
        public void SetFontFamily(string value) {
            try {
                this.bridge.GetSheet().SetFontFamily(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the sheet's font size with no conversion or unit change.
        /// </summary>
        public int GetFontSize() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetFontSize();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Zero and negative sizes are forwarded without checks; any rejection would come from the
        /// sheet as a ConnectionException, which is rewrapped.
        /// </summary>
        public void SetFontSize(int value) {
            try {
                this.bridge.GetSheet().SetFontSize(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the style number unchecked; GetFontStyleName accepts only 0 through 3.
        /// </summary>
        public int GetFontStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetFontStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Maps four numbers: 0 REGULAR, 1 BOLD, 2 ITALIC, 3 BOLD_AND_ITALIC. Any other value, such
        /// as 4, throws and is rewrapped.
        /// </summary>
        public string GetFontStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetFontStyle();
                switch(ret_0) {
                case 0:
                    rval_0 = "REGULAR";
                    break;
                case 1:
                    rval_0 = "BOLD";
                    break;
                case 2:
                    rval_0 = "ITALIC";
                    break;
                case 3:
                    rval_0 = "BOLD_AND_ITALIC";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        /// <summary>
        /// Forwards any int to the sheet; bold and italic together are the single value 3, not a
        /// combination of separate flags in this class.
        /// </summary>
        public void SetFontStyle(int value) {
            try {
                this.bridge.GetSheet().SetFontStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Uses a chain of string.Equals tests instead of a cached table. Equals is ordinal and
        /// case-sensitive, so it matches exactly as the dictionary versions do: BOLD stores 1,
        /// while a key of Bold is rejected.
        /// </summary>
        public void SetFontStyleName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 793, 784);
                if (key != null) {
                    // Each test repeats the as-cast on the same key object; the chain stops at the
                    // first exact match.
                    if((key as string).Equals("REGULAR")) {
                        SetFontStyle(0);
                    } else if((key as string).Equals("BOLD")) {
                        SetFontStyle(1);
                    } else if((key as string).Equals("ITALIC")) {
                        SetFontStyle(2);
                    } else if((key as string).Equals("BOLD_AND_ITALIC")) {
                        SetFontStyle(3);
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the underline number unchecked; the name getter below limits it to 0 through 4.
        /// </summary>
        public int GetUnderline() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetUnderline();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Maps five numbers to names. The two doubled names have different prefixes: 3 is
        /// ACCOUNTING_SINGLE_UNDER_LINE and 4 is ACCOUNT_DOUBLE_UNDER_LINE, and the setter expects
        /// exactly these spellings.
        /// </summary>
        public string GetUnderlineName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetUnderline();
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "SINGLE_UNDER_LINE";
                    break;
                case 2:
                    rval_0 = "DOUBLE_UNDER_LINE";
                    break;
                case 3:
                    rval_0 = "ACCOUNTING_SINGLE_UNDER_LINE";
                    break;
                case 4:
                    rval_0 = "ACCOUNT_DOUBLE_UNDER_LINE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        /// <summary>
        /// Forwards any int to the sheet without validation.
        /// </summary>
        public void SetUnderline(int value) {
            try {
                this.bridge.GetSheet().SetUnderline(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Accepts the five spellings the getter produces, so a name read from GetUnderlineName can
        /// be written back whenever TrimText returns it unchanged. NONE stores 0.
        /// </summary>
        public void SetUnderlineName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 114, 123);
                if (key != null) {
                    if((key as string).Equals("NONE")) {
                        SetUnderline(0);
                    } else if((key as string).Equals("SINGLE_UNDER_LINE")) {
                        SetUnderline(1);
                    } else if((key as string).Equals("DOUBLE_UNDER_LINE")) {
                        SetUnderline(2);
                    } else if((key as string).Equals("ACCOUNTING_SINGLE_UNDER_LINE")) {
                        SetUnderline(3);
                    } else if((key as string).Equals("ACCOUNT_DOUBLE_UNDER_LINE")) {
                        SetUnderline(4);
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the formula text as stored, or null when the stored value is not a string; no
        /// evaluation happens here.
        /// </summary>
        public String GetFormulaText() {
            Object result = this.bridge.GetSheet().GetFormulaText();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the text through unchanged; this class does not parse or validate it.
        /// </summary>
        public void SetFormulaText(string value) {
            try {
                this.bridge.GetSheet().SetFormulaText(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the alignment number unchecked; only the name getter limits it to 0 through 7.
        /// </summary>
        public int GetHorizontalAlignment() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetHorizontalAlignment();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Maps eight numbers to names. Example: 6 gives CENTER_CONTINUOUS and 7 gives DISTRIBUTED.
        /// </summary>
        public string GetHorizontalAlignmentName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetHorizontalAlignment();
                switch(ret_0) {
                case 0:
                    rval_0 = "GENERAL";
                    break;
                case 1:
                    rval_0 = "LEFT";
                    break;
                case 2:
                    rval_0 = "CENTER";
                    break;
                case 3:
                    rval_0 = "RIGHT";
                    break;
                case 4:
                    rval_0 = "FILL";
                    break;
                case 5:
                    rval_0 = "JUSTIFY";
                    break;
                case 6:
                    rval_0 = "CENTER_CONTINUOUS";
                    break;
                case 7:
                    rval_0 = "DISTRIBUTED";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetHorizontalAlignment(int value) {
            try {
                this.bridge.GetSheet().SetHorizontalAlignment(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Same lookup pattern with an eight-entry table in LookupTable165. Names overlap with
        /// vertical alignment but numbers differ: JUSTIFY stores 5 here but 3 in
        /// SetVerticalAlignmentName, and DISTRIBUTED stores 7 here but 4 there. CENTER is 2 in
        /// both.
        /// </summary>
        public void SetHorizontalAlignmentName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 945, 952);
                if (key != null) {
                    if (LookupTables.LookupTable165 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(8);
                        aux.Add("GENERAL"            , 0);
                        aux.Add("LEFT"               , 1);
                        aux.Add("CENTER"             , 2);
                        aux.Add("RIGHT"              , 3);
                        aux.Add("FILL"               , 4);
                        aux.Add("JUSTIFY"            , 5);
                        aux.Add("CENTER_CONTINUOUS"  , 6);
                        aux.Add("DISTRIBUTED"        , 7);
                        LookupTables.LookupTable165 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable165.TryGetValue(key as string, out val);
                    if (found) {
                        // Every table value 0 to 7 has a case, so a found key always reaches
                        // SetHorizontalAlignment.
                        switch(val) {
                        case 0:
                            SetHorizontalAlignment(0);
                            break;
                        case 1:
                            SetHorizontalAlignment(1);
                            break;
                        case 2:
                            SetHorizontalAlignment(2);
                            break;
                        case 3:
                            SetHorizontalAlignment(3);
                            break;
                        case 4:
                            SetHorizontalAlignment(4);
                            break;
                        case 5:
                            SetHorizontalAlignment(5);
                            break;
                        case 6:
                            SetHorizontalAlignment(6);
                            break;
                        case 7:
                            SetHorizontalAlignment(7);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads the sheet's pattern as a string, or null. This is separate from SetFontFace, which
        /// writes through the bridge's SetPatternText instead of the sheet.
        /// </summary>
        public string GetPattern() {
            Object result = this.bridge.GetSheet().GetPattern();
            Object rval = result;
            return rval as String;
        }

        public void SetPattern(string value) {
            try {
                this.bridge.GetSheet().SetPattern(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the left border number unchecked; the name getter limits it to 0 through 14.
        /// </summary>
        public int GetLeftBorderStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetLeftBorderStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Uses the same fifteen pairs as GetBorderStyleName. Example: 12 gives
        /// MEDIUM_DASH_DOT_DOT.
        /// </summary>
        public string GetLeftBorderStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetLeftBorderStyle();
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "THIN";
                    break;
                case 2:
                    rval_0 = "MEDIUM";
                    break;
                case 3:
                    rval_0 = "DASHED";
                    break;
                case 4:
                    rval_0 = "DOTTED";
                    break;
                case 5:
                    rval_0 = "THICK";
                    break;
                case 6:
                    rval_0 = "DOUBLE";
                    break;
                case 7:
                    rval_0 = "HAIR";
                    break;
                case 8:
                    rval_0 = "MEDIUM_DASHED";
                    break;
                case 9:
                    rval_0 = "DASH_DOT";
                    break;
                case 10:
                    rval_0 = "MEDIUM_DASHDOT";
                    break;
                case 11:
                    rval_0 = "DASH_DOT_DOT";
                    break;
                case 12:
                    rval_0 = "MEDIUM_DASH_DOT_DOT";
                    break;
                case 13:
                    rval_0 = "SLANT_DASH_DOT";
                    break;
                case 14:
                    rval_0 = "MIXED_STYLE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetLeftBorderStyle(int value) {
            try {
                this.bridge.GetSheet().SetLeftBorderStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Same lookup flow as SetBorderStyleName, but the table lives in LookupTable166. It holds
        /// the same fifteen pairs in a separate field, so changing one border table does not change
        /// the others.
        /// </summary>
        public void SetLeftBorderStyleName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 790, 799);
                if (key != null) {
                    if (LookupTables.LookupTable166 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(15);
                        aux.Add("NONE"                                                             ,  0);
                        aux.Add("THIN"                                                             ,  1);
                        aux.Add("MEDIUM"                                                           ,  2);
                        aux.Add("DASHED"                                                           ,  3);
                        aux.Add("DOTTED"                                                           ,  4);
                        aux.Add("THICK"                                                            ,  5);
                        aux.Add("DOUBLE"                                                           ,  6);
                        aux.Add("HAIR"                                                             ,  7);
                        aux.Add("MEDIUM_DASHED"                                                    ,  8);
                        aux.Add("DASH_DOT"                                                         ,  9);
                        aux.Add("MEDIUM_DASHDOT"                                                   , 10);
                        aux.Add("DASH_DOT_DOT"                                                     , 11);
                        aux.Add("MEDIUM_DASH_DOT_DOT"                                              , 12);
                        aux.Add("SLANT_DASH_DOT"                                                   , 13);
                        aux.Add("MIXED_STYLE"                                                      , 14);
                        LookupTables.LookupTable166 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable166.TryGetValue(key as string, out val);
                    if (found) {
                        // Each of the fifteen table values has a case. For example, HAIR finds 7
                        // and calls SetLeftBorderStyle(7).
                        switch(val) {
                        case 0:
                            SetLeftBorderStyle(0);
                            break;
                        case 1:
                            SetLeftBorderStyle(1);
                            break;
                        case 2:
                            SetLeftBorderStyle(2);
                            break;
                        case 3:
                            SetLeftBorderStyle(3);
                            break;
                        case 4:
                            SetLeftBorderStyle(4);
                            break;
                        case 5:
                            SetLeftBorderStyle(5);
                            break;
                        case 6:
                            SetLeftBorderStyle(6);
                            break;
                        case 7:
                            SetLeftBorderStyle(7);
                            break;
                        case 8:
                            SetLeftBorderStyle(8);
                            break;
                        case 9:
                            SetLeftBorderStyle(9);
                            break;
                        case 10:
                            SetLeftBorderStyle(10);
                            break;
                        case 11:
                            SetLeftBorderStyle(11);
                            break;
                        case 12:
                            SetLeftBorderStyle(12);
                            break;
                        case 13:
                            SetLeftBorderStyle(13);
                            break;
                        case 14:
                            SetLeftBorderStyle(14);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads the number format as a string, or null; no formatting is applied here.
        /// </summary>
        public string GetNumberFormat() {
            Object result = this.bridge.GetSheet().GetNumberFormat();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Forwards the format string unchanged to the sheet.
        /// </summary>
        public void SetNumberFormat(string value) {
            try {
                this.bridge.GetSheet().SetNumberFormat(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the top border number unchecked.
        /// </summary>
        public int GetTopBorderStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetTopBorderStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Same mapping as the other border name getters. Example: 3 gives DASHED and 4 gives
        /// DOTTED; these two adjacent names are easy to mix up.
        /// </summary>
        public string GetTopBorderStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetTopBorderStyle();
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "THIN";
                    break;
                case 2:
                    rval_0 = "MEDIUM";
                    break;
                case 3:
                    rval_0 = "DASHED";
                    break;
                case 4:
                    rval_0 = "DOTTED";
                    break;
                case 5:
                    rval_0 = "THICK";
                    break;
                case 6:
                    rval_0 = "DOUBLE";
                    break;
                case 7:
                    rval_0 = "HAIR";
                    break;
                case 8:
                    rval_0 = "MEDIUM_DASHED";
                    break;
                case 9:
                    rval_0 = "DASH_DOT";
                    break;
                case 10:
                    rval_0 = "MEDIUM_DASHDOT";
                    break;
                case 11:
                    rval_0 = "DASH_DOT_DOT";
                    break;
                case 12:
                    rval_0 = "MEDIUM_DASH_DOT_DOT";
                    break;
                case 13:
                    rval_0 = "SLANT_DASH_DOT";
                    break;
                case 14:
                    rval_0 = "MIXED_STYLE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetTopBorderStyle(int value) {
            try {
                this.bridge.GetSheet().SetTopBorderStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Uses its own table field, LookupTable167, with the same pairs as the other border
        /// tables. Example: MEDIUM_DASHDOT finds 10, while MEDIUM_DASH_DOT is not a listed name and
        /// is rejected.
        /// </summary>
        public void SetTopBorderStyleName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 398, 391);
                if (key != null) {
                    if (LookupTables.LookupTable167 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(15);
                        aux.Add("NONE"                                                             ,  0);
                        aux.Add("THIN"                                                             ,  1);
                        aux.Add("MEDIUM"                                                           ,  2);
                        aux.Add("DASHED"                                                           ,  3);
                        aux.Add("DOTTED"                                                           ,  4);
                        aux.Add("THICK"                                                            ,  5);
                        aux.Add("DOUBLE"                                                           ,  6);
                        aux.Add("HAIR"                                                             ,  7);
                        aux.Add("MEDIUM_DASHED"                                                    ,  8);
                        aux.Add("DASH_DOT"                                                         ,  9);
                        aux.Add("MEDIUM_DASHDOT"                                                   , 10);
                        aux.Add("DASH_DOT_DOT"                                                     , 11);
                        aux.Add("MEDIUM_DASH_DOT_DOT"                                              , 12);
                        aux.Add("SLANT_DASH_DOT"                                                   , 13);
                        aux.Add("MIXED_STYLE"                                                      , 14);
                        LookupTables.LookupTable167 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable167.TryGetValue(key as string, out val);
                    if (found) {
                        switch(val) {
                        case 0:
                            SetTopBorderStyle(0);
                            break;
                        case 1:
                            SetTopBorderStyle(1);
                            break;
                        case 2:
                            SetTopBorderStyle(2);
                            break;
                        case 3:
                            SetTopBorderStyle(3);
                            break;
                        case 4:
                            SetTopBorderStyle(4);
                            break;
                        case 5:
                            SetTopBorderStyle(5);
                            break;
                        case 6:
                            SetTopBorderStyle(6);
                            break;
                        case 7:
                            SetTopBorderStyle(7);
                            break;
                        case 8:
                            SetTopBorderStyle(8);
                            break;
                        case 9:
                            SetTopBorderStyle(9);
                            break;
                        case 10:
                            SetTopBorderStyle(10);
                            break;
                        case 11:
                            SetTopBorderStyle(11);
                            break;
                        case 12:
                            SetTopBorderStyle(12);
                            break;
                        case 13:
                            SetTopBorderStyle(13);
                            break;
                        case 14:
                            SetTopBorderStyle(14);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Sheet-backed prefix read; returns null for a non-string value.
        /// </summary>
        public string GetPrefix() {
            Object result = this.bridge.GetSheet().GetPrefix();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Stores the prefix through the sheet without change.
        /// </summary>
        public void SetPrefix(string value) {
            try {
                this.bridge.GetSheet().SetPrefix(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the right border number unchecked.
        /// </summary>
        public int GetRightBorderStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetRightBorderStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Same fifteen-name mapping. Example: 0 gives NONE, so a sheet that holds 0 reports NONE
        /// rather than failing.
        /// </summary>
        public string GetRightBorderStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetRightBorderStyle();
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "THIN";
                    break;
                case 2:
                    rval_0 = "MEDIUM";
                    break;
                case 3:
                    rval_0 = "DASHED";
                    break;
                case 4:
                    rval_0 = "DOTTED";
                    break;
                case 5:
                    rval_0 = "THICK";
                    break;
                case 6:
                    rval_0 = "DOUBLE";
                    break;
                case 7:
                    rval_0 = "HAIR";
                    break;
                case 8:
                    rval_0 = "MEDIUM_DASHED";
                    break;
                case 9:
                    rval_0 = "DASH_DOT";
                    break;
                case 10:
                    rval_0 = "MEDIUM_DASHDOT";
                    break;
                case 11:
                    rval_0 = "DASH_DOT_DOT";
                    break;
                case 12:
                    rval_0 = "MEDIUM_DASH_DOT_DOT";
                    break;
                case 13:
                    rval_0 = "SLANT_DASH_DOT";
                    break;
                case 14:
                    rval_0 = "MIXED_STYLE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetRightBorderStyle(int value) {
            try {
                this.bridge.GetSheet().SetRightBorderStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Table field LookupTable168 with the same pairs as the other border tables. Example:
        /// DOUBLE finds 6 and stores 6.
        /// </summary>
        public void SetRightBorderStyleName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 503, 510);
                if (key != null) {
                    if (LookupTables.LookupTable168 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(15);
                        aux.Add("NONE"                                                             ,  0);
                        aux.Add("THIN"                                                             ,  1);
                        aux.Add("MEDIUM"                                                           ,  2);
                        aux.Add("DASHED"                                                           ,  3);
                        aux.Add("DOTTED"                                                           ,  4);
                        aux.Add("THICK"                                                            ,  5);
                        aux.Add("DOUBLE"                                                           ,  6);
                        aux.Add("HAIR"                                                             ,  7);
                        aux.Add("MEDIUM_DASHED"                                                    ,  8);
                        aux.Add("DASH_DOT"                                                         ,  9);
                        aux.Add("MEDIUM_DASHDOT"                                                   , 10);
                        aux.Add("DASH_DOT_DOT"                                                     , 11);
                        aux.Add("MEDIUM_DASH_DOT_DOT"                                              , 12);
                        aux.Add("SLANT_DASH_DOT"                                                   , 13);
                        aux.Add("MIXED_STYLE"                                                      , 14);
                        LookupTables.LookupTable168 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable168.TryGetValue(key as string, out val);
                    if (found) {
                        switch(val) {
                        case 0:
                            SetRightBorderStyle(0);
                            break;
                        case 1:
                            SetRightBorderStyle(1);
                            break;
                        case 2:
                            SetRightBorderStyle(2);
                            break;
                        case 3:
                            SetRightBorderStyle(3);
                            break;
                        case 4:
                            SetRightBorderStyle(4);
                            break;
                        case 5:
                            SetRightBorderStyle(5);
                            break;
                        case 6:
                            SetRightBorderStyle(6);
                            break;
                        case 7:
                            SetRightBorderStyle(7);
                            break;
                        case 8:
                            SetRightBorderStyle(8);
                            break;
                        case 9:
                            SetRightBorderStyle(9);
                            break;
                        case 10:
                            SetRightBorderStyle(10);
                            break;
                        case 11:
                            SetRightBorderStyle(11);
                            break;
                        case 12:
                            SetRightBorderStyle(12);
                            break;
                        case 13:
                            SetRightBorderStyle(13);
                            break;
                        case 14:
                            SetRightBorderStyle(14);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads the sheet's rotation angle with no range check. This is separate from GetRotation
        /// and SetRotation, which go through the bridge's ThrowPendingErrors and SetCount rather
        /// than the sheet.
        /// </summary>
        public int GetRotationAngle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetRotationAngle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Any int is forwarded, negative angles and values above a full turn included.
        /// </summary>
        public void SetRotationAngle(int value) {
            try {
                this.bridge.GetSheet().SetRotationAngle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Sheet-backed string read; returns null when the watermark is not a string.
        /// </summary>
        public String GetWatermark() {
            Object result = this.bridge.GetSheet().GetWatermark();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the watermark text through unchanged.
        /// </summary>
        public void SetWatermark(string value) {
            try {
                this.bridge.GetSheet().SetWatermark(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the bottom border number unchecked.
        /// </summary>
        public int GetBottomBorderStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetBottomBorderStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Same fifteen-name mapping. Example: 11 gives DASH_DOT_DOT and 13 gives SLANT_DASH_DOT.
        /// </summary>
        public string GetBottomBorderStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetBottomBorderStyle();
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "THIN";
                    break;
                case 2:
                    rval_0 = "MEDIUM";
                    break;
                case 3:
                    rval_0 = "DASHED";
                    break;
                case 4:
                    rval_0 = "DOTTED";
                    break;
                case 5:
                    rval_0 = "THICK";
                    break;
                case 6:
                    rval_0 = "DOUBLE";
                    break;
                case 7:
                    rval_0 = "HAIR";
                    break;
                case 8:
                    rval_0 = "MEDIUM_DASHED";
                    break;
                case 9:
                    rval_0 = "DASH_DOT";
                    break;
                case 10:
                    rval_0 = "MEDIUM_DASHDOT";
                    break;
                case 11:
                    rval_0 = "DASH_DOT_DOT";
                    break;
                case 12:
                    rval_0 = "MEDIUM_DASH_DOT_DOT";
                    break;
                case 13:
                    rval_0 = "SLANT_DASH_DOT";
                    break;
                case 14:
                    rval_0 = "MIXED_STYLE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetBottomBorderStyle(int value) {
            try {
                this.bridge.GetSheet().SetBottomBorderStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Table field LookupTable169, with the same pairs as the other border tables. Example:
        /// MIXED_STYLE finds 14.
        /// </summary>
        public void SetBottomBorderStyleName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 820, 829);
                if (key != null) {
                    if (LookupTables.LookupTable169 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(15);
                        aux.Add("NONE"                                                             ,  0);
                        aux.Add("THIN"                                                             ,  1);
                        aux.Add("MEDIUM"                                                           ,  2);
                        aux.Add("DASHED"                                                           ,  3);
                        aux.Add("DOTTED"                                                           ,  4);
                        aux.Add("THICK"                                                            ,  5);
                        aux.Add("DOUBLE"                                                           ,  6);
                        aux.Add("HAIR"                                                             ,  7);
                        aux.Add("MEDIUM_DASHED"                                                    ,  8);
                        aux.Add("DASH_DOT"                                                         ,  9);
                        aux.Add("MEDIUM_DASHDOT"                                                   , 10);
                        aux.Add("DASH_DOT_DOT"                                                     , 11);
                        aux.Add("MEDIUM_DASH_DOT_DOT"                                              , 12);
                        aux.Add("SLANT_DASH_DOT"                                                   , 13);
                        aux.Add("MIXED_STYLE"                                                      , 14);
                        LookupTables.LookupTable169 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable169.TryGetValue(key as string, out val);
                    if (found) {
                        switch(val) {
                        case 0:
                            SetBottomBorderStyle(0);
                            break;
                        case 1:
                            SetBottomBorderStyle(1);
                            break;
                        case 2:
                            SetBottomBorderStyle(2);
                            break;
                        case 3:
                            SetBottomBorderStyle(3);
                            break;
                        case 4:
                            SetBottomBorderStyle(4);
                            break;
                        case 5:
                            SetBottomBorderStyle(5);
                            break;
                        case 6:
                            SetBottomBorderStyle(6);
                            break;
                        case 7:
                            SetBottomBorderStyle(7);
                            break;
                        case 8:
                            SetBottomBorderStyle(8);
                            break;
                        case 9:
                            SetBottomBorderStyle(9);
                            break;
                        case 10:
                            SetBottomBorderStyle(10);
                            break;
                        case 11:
                            SetBottomBorderStyle(11);
                            break;
                        case 12:
                            SetBottomBorderStyle(12);
                            break;
                        case 13:
                            SetBottomBorderStyle(13);
                            break;
                        case 14:
                            SetBottomBorderStyle(14);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the vertical alignment number unchecked; the name getter limits it to 0 through
        /// 4.
        /// </summary>
        public int GetVerticalAlignment() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetVerticalAlignment();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Vertical alignment has its own numbering, where 0 means BOTTOM and 1 means TOP. A stored
        /// 0 therefore reads as BOTTOM here but as GENERAL in the horizontal getter.
        /// </summary>
        public string GetVerticalAlignmentName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetVerticalAlignment();
                switch(ret_0) {
                case 0:
                    rval_0 = "BOTTOM";
                    break;
                case 1:
                    rval_0 = "TOP";
                    break;
                case 2:
                    rval_0 = "CENTER";
                    break;
                case 3:
                    rval_0 = "JUSTIFY";
                    break;
                case 4:
                    rval_0 = "DISTRIBUTED";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetVerticalAlignment(int value) {
            try {
                this.bridge.GetSheet().SetVerticalAlignment(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Uses an Equals chain rather than a table. Example: TOP stores 1 and DISTRIBUTED stores
        /// 4, while GENERAL, which is valid for horizontal alignment, is rejected here.
        /// </summary>
        public void SetVerticalAlignmentName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 56, 49);
                if (key != null) {
                    if((key as string).Equals("BOTTOM")) {
                        SetVerticalAlignment(0);
                    } else if((key as string).Equals("TOP")) {
                        SetVerticalAlignment(1);
                    } else if((key as string).Equals("CENTER")) {
                        SetVerticalAlignment(2);
                    } else if((key as string).Equals("JUSTIFY")) {
                        SetVerticalAlignment(3);
                    } else if((key as string).Equals("DISTRIBUTED")) {
                        SetVerticalAlignment(4);
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Sheet-backed string read; returns null for a non-string tooltip.
        /// </summary>
        public String GetTooltip() {
            Object result = this.bridge.GetSheet().GetTooltip();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the tooltip text through unchanged.
        /// </summary>
        public void SetTooltip(string value) {
            try {
                this.bridge.GetSheet().SetTooltip(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the diagonal border number unchecked.
        /// </summary>
        public int GetDiagonalBorderStyle() {
            int rval = 0;
            int result = this.bridge.GetSheet().GetDiagonalBorderStyle();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Same fifteen-name mapping. Example: 1 gives THIN and 2 gives MEDIUM.
        /// </summary>
        public string GetDiagonalBorderStyleName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetDiagonalBorderStyle();
                switch(ret_0) {
                case 0:
                    rval_0 = "NONE";
                    break;
                case 1:
                    rval_0 = "THIN";
                    break;
                case 2:
                    rval_0 = "MEDIUM";
                    break;
                case 3:
                    rval_0 = "DASHED";
                    break;
                case 4:
                    rval_0 = "DOTTED";
                    break;
                case 5:
                    rval_0 = "THICK";
                    break;
                case 6:
                    rval_0 = "DOUBLE";
                    break;
                case 7:
                    rval_0 = "HAIR";
                    break;
                case 8:
                    rval_0 = "MEDIUM_DASHED";
                    break;
                case 9:
                    rval_0 = "DASH_DOT";
                    break;
                case 10:
                    rval_0 = "MEDIUM_DASHDOT";
                    break;
                case 11:
                    rval_0 = "DASH_DOT_DOT";
                    break;
                case 12:
                    rval_0 = "MEDIUM_DASH_DOT_DOT";
                    break;
                case 13:
                    rval_0 = "SLANT_DASH_DOT";
                    break;
                case 14:
                    rval_0 = "MIXED_STYLE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        public void SetDiagonalBorderStyle(int value) {
            try {
                this.bridge.GetSheet().SetDiagonalBorderStyle(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Table field LookupTable170; it is the sixth field holding these same fifteen pairs.
        /// </summary>
        public void SetDiagonalBorderStyleName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 852, 861);
                if (key != null) {
                    if (LookupTables.LookupTable170 == null) {
                        Dictionary<string, int> aux = new Dictionary<string, int>(15);
                        aux.Add("NONE"                                                             ,  0);
                        aux.Add("THIN"                                                             ,  1);
                        aux.Add("MEDIUM"                                                           ,  2);
                        aux.Add("DASHED"                                                           ,  3);
                        aux.Add("DOTTED"                                                           ,  4);
                        aux.Add("THICK"                                                            ,  5);
                        aux.Add("DOUBLE"                                                           ,  6);
                        aux.Add("HAIR"                                                             ,  7);
                        aux.Add("MEDIUM_DASHED"                                                    ,  8);
                        aux.Add("DASH_DOT"                                                         ,  9);
                        aux.Add("MEDIUM_DASHDOT"                                                   , 10);
                        aux.Add("DASH_DOT_DOT"                                                     , 11);
                        aux.Add("MEDIUM_DASH_DOT_DOT"                                              , 12);
                        aux.Add("SLANT_DASH_DOT"                                                   , 13);
                        aux.Add("MIXED_STYLE"                                                      , 14);
                        LookupTables.LookupTable170 = aux;
                    }
                    Int32 val;
                    bool found = LookupTables.LookupTable170.TryGetValue(key as string, out val);
                    if (found) {
                        switch(val) {
                        case 0:
                            SetDiagonalBorderStyle(0);
                            break;
                        case 1:
                            SetDiagonalBorderStyle(1);
                            break;
                        case 2:
                            SetDiagonalBorderStyle(2);
                            break;
                        case 3:
                            SetDiagonalBorderStyle(3);
                            break;
                        case 4:
                            SetDiagonalBorderStyle(4);
                            break;
                        case 5:
                            SetDiagonalBorderStyle(5);
                            break;
                        case 6:
                            SetDiagonalBorderStyle(6);
                            break;
                        case 7:
                            SetDiagonalBorderStyle(7);
                            break;
                        case 8:
                            SetDiagonalBorderStyle(8);
                            break;
                        case 9:
                            SetDiagonalBorderStyle(9);
                            break;
                        case 10:
                            SetDiagonalBorderStyle(10);
                            break;
                        case 11:
                            SetDiagonalBorderStyle(11);
                            break;
                        case 12:
                            SetDiagonalBorderStyle(12);
                            break;
                        case 13:
                            SetDiagonalBorderStyle(13);
                            break;
                        case 14:
                            SetDiagonalBorderStyle(14);
                            break;
                        }
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the sheet's flag as read, with no conversion.
        /// </summary>
        public bool GetWrapText() {
            bool rval = false;
            bool result = this.bridge.GetSheet().GetWrapText();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Forwards the flag to the sheet, wrapping ConnectionException like the other sheet
        /// setters.
        /// </summary>
        public void SetWrapText(bool value) {
            try {
                this.bridge.GetSheet().SetWrapText(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads the bridge's GetTag and returns null when the result is not a string. There is no
        /// matching setter in this class.
        /// </summary>
        public String GetName() {
            Object result;
            Object rval;
            result = this.bridge.GetTag();
            rval = result;
            return rval as String;
        }

        /// <summary>
        /// Reads GetSigningCertificate2 and returns its int unchecked. The matching SetCellType
        /// writes through SetIndex rather than a member of the same name.
        /// </summary>
        public int GetCellType() {
            int rval = 0;
            int result = this.bridge.GetSigningCertificate2();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Maps five numbers: 0 STRING, 1 NUMBER, 2 BOOLEAN, 3 ERROR, 4 FORMULA_STRING. Any other
        /// value throws and is rewrapped. The constants KindZero through KindFour span the same 0
        /// to 4 range.
        /// </summary>
        public string GetCellTypeName() {
            int ret_0;
            string rval_0;
            try {
                ret_0 = GetCellType();
                switch(ret_0) {
                case 0:
                    rval_0 = "STRING";
                    break;
                case 1:
                    rval_0 = "NUMBER";
                    break;
                case 2:
                    rval_0 = "BOOLEAN";
                    break;
                case 3:
                    rval_0 = "ERROR";
                    break;
                case 4:
                    rval_0 = "FORMULA_STRING";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + ret_0 + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval_0;
        }

        /// <summary>
        /// Forwards any int to the bridge's SetIndex, the member the constructor calls with 0.
        /// </summary>
        public void SetCellType(int value) {
            try {
                this.bridge.SetIndex(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Maps the five names to 0 through 4 and goes through SetCellType. Example: ERROR stores
        /// 3, while a key of FORMULA is rejected because only the full FORMULA_STRING matches.
        /// </summary>
        public void SetCellTypeName(string value) {
            try {
                if(value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                System.Object key = EnumParser.TrimText<string>(value, 509, 500);
                if (key != null) {
                    if((key as string).Equals("STRING")) {
                        SetCellType(0);
                    } else if((key as string).Equals("NUMBER")) {
                        SetCellType(1);
                    } else if((key as string).Equals("BOOLEAN")) {
                        SetCellType(2);
                    } else if((key as string).Equals("ERROR")) {
                        SetCellType(3);
                    } else if((key as string).Equals("FORMULA_STRING")) {
                        SetCellType(4);
                    } else {
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                    }
                } else {
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads GetSigningCertificate and keeps the result only when it is a string. The setter
        /// below writes through SetCulture.
        /// </summary>
        public string GetCaption() {
            Object result = this.bridge.GetSigningCertificate();
            Object rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the caption to the bridge's SetCulture. SetKeyName is the method that uses the
        /// bridge's SetCaption.
        /// </summary>
        public void SetCaption(string value) {
            try {
                this.bridge.SetCulture(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the bridge's IsEnabled result directly.
        /// </summary>
        public bool GetLocked() {
            bool rval = false;
            bool result = this.bridge.IsEnabled();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Forwards the flag to SetEnabled, the counterpart of the IsEnabled read above.
        /// </summary>
        public void SetLocked(bool value) {
            try {
                this.bridge.SetEnabled(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads the bridge's GetOffset. The three-argument SetOffset of this class does not touch
        /// this value; it calls FillRegion.
        /// </summary>
        public int GetIndentation() {
            int rval = 0;
            int result = this.bridge.GetOffset();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Forwards the int to the bridge's SetOffset without checks.
        /// </summary>
        public void SetIndentation(int value) {
            try {
                this.bridge.SetOffset(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns whatever int ThrowPendingErrors yields. There is no try/catch, so if that call
        /// throws, the exception reaches the caller unwrapped.
        /// </summary>
        public int GetRotation() {
            int rval = 0;
            int result = this.bridge.ThrowPendingErrors();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Forwards the value to the bridge's SetCount; the sheet's rotation angle is a separate
        /// value.
        /// </summary>
        public void SetRotation(int value) {
            try {
                this.bridge.SetCount(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Reads the bridge's GetDetail and returns null when the result is not a string.
        /// </summary>
        public String GetFontName() {
            Object result;
            Object rval;
            result = this.bridge.GetDetail();
            rval = result;
            return rval as String;
        }

        /// <summary>
        /// Passes the name to the bridge's GetConfigValue and discards the result, so only that
        /// call's effects and exceptions matter. ResolveStyleName calls a member of the same name
        /// and returns its result.
        /// </summary>
        public void SetFontName(string value) {
            try {
                this.bridge.GetConfigValue(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Returns the bridge's IsFlagged result directly.
        /// </summary>
        public bool GetHidden() {
            bool rval = false;
            bool result = this.bridge.IsFlagged();
            rval = result;
            return rval;
        }

        /// <summary>
        /// Forwards the flag to SetFlagged, the counterpart of IsFlagged.
        /// </summary>
        public void SetHidden(bool value) {
            try {
                this.bridge.SetFlagged(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Direct cast like GetDisplayName: null passes through, and any non-string object throws
        /// InvalidCastException, which is not wrapped.
        /// </summary>
        public String GetLabel() {
            Object result;
            Object rval;
            result = this.bridge.GetContent();
            rval = result;
            return (String) rval;
        }

        /// <summary>
        /// Writes through SetContent, the member the constructor calls with an empty string.
        /// </summary>
        public void SetLabel(string value) {
            try {
                this.bridge.SetContent(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// The cast makes the call bind to SessionBase's GetConfigValue, which is what sets this
        /// apart from SetFontName's call if PropertyBridge declares its own member of that name. A
        /// non-string result becomes null.
        /// </summary>
        public string ResolveStyleName(string value) {
            String rval = null;
            try {
                rval = ((SessionBase) this.bridge).GetConfigValue(value) as String;
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval;
        }

        /// <summary>
        /// Forwards the name to the bridge's ApplyName without change.
        /// </summary>
        public void SetFormatName(string value) {
            try {
                this.bridge.ApplyName(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the int to the bridge's SelectIndex; this class applies no range check.
        /// </summary>
        public void SetPrecision(int value) {
            try {
                this.bridge.SelectIndex(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Passes both ints to ScaleBy in the order given; swapping the arguments changes the call.
        /// </summary>
        public void SetRegion(int first, int second) {
            try {
                this.bridge.ScaleBy(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Passes both ints to CopyPair in the order given, with no checks.
        /// </summary>
        public void SetPosition(int first, int second) {
            try {
                this.bridge.CopyPair(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Takes no input; only the effects of ReapplyFormat and a rewrapped ConnectionException
        /// come out.
        /// </summary>
        public void ResetAll() {
            try {
                this.bridge.ReapplyFormat();
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Unlike the plain getters, this lookup runs inside a try, so a ConnectionException from
        /// ResolveValue reaches the caller as BusSessionException. A non-string result becomes
        /// null.
        /// </summary>
        public string GetCustomFormat(string value) {
            String rval = null;
            try {
                rval = this.bridge.ResolveValue(value) as String;
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval;
        }

        /// <summary>
        /// Passes both ints to SetRange in the order given.
        /// </summary>
        public void SetSpan(int first, int second) {
            try {
                this.bridge.SetRange(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// The initial 0 is never returned on failure, because the catch rethrows. The caller gets
        /// either GetRangeSize's value or an exception.
        /// </summary>
        public int GetSpan(int first, int second) {
            int rval = 0;
            try {
                rval = this.bridge.GetRangeSize(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval;
        }

        /// <summary>
        /// Same shape as GetSpan, but through MeasureRange; it returns MeasureRange's value or
        /// throws BusSessionException.
        /// </summary>
        public int GetDimension(int first, int second) {
            int rval = 0;
            try {
                rval = this.bridge.MeasureRange(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
            return rval;
        }

        /// <summary>
        /// Passes both ints to ResizeRange in the order given.
        /// </summary>
        public void SetDimension(int first, int second) {
            try {
                this.bridge.ResizeRange(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Passes both ints to MoveTo in the order given.
        /// </summary>
        public void SetPadding(int first, int second) {
            try {
                this.bridge.MoveTo(first, second);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the int to the bridge's ClearCell.
        /// </summary>
        public void SetBorderWidth(int value) {
            try {
                this.bridge.ClearCell(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Calls the bridge's Abort with no arguments; the wrapper stays usable afterwards because
        /// the bridge field is left as it is.
        /// </summary>
        public void ClearAll() {
            try {
                this.bridge.Abort();
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the string to the bridge's LoadData unchanged.
        /// </summary>
        public void SetFontWeight(string value) {
            try {
                this.bridge.LoadData(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the string to RemoveSource. SetSheetName passes its value to AddSource, the
        /// member of the matching name.
        /// </summary>
        public void SetFontColor(string value) {
            try {
                this.bridge.RemoveSource(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the int to the bridge's ShiftRow.
        /// </summary>
        public void SetFontOpacity(int value) {
            try {
                this.bridge.ShiftRow(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Calls the bridge's Hide. ResetFormat calls Show, the member of the matching name.
        /// </summary>
        public void ApplyAll() {
            try {
                this.bridge.Hide();
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Calls the bridge's Show with no arguments.
        /// </summary>
        public void ResetFormat() {
            try {
                this.bridge.Show();
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Calls the bridge's ResetWorkbook. This is separate from ResetStyle, which replaces the
        /// sheet object through SetSheet.
        /// </summary>
        public void ClearFormat() {
            try {
                this.bridge.ResetWorkbook();
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the string to the bridge's SetPatternText. The sheet's pattern, read by
        /// GetPattern, is set through SetPattern instead.
        /// </summary>
        public void SetFontFace(string value) {
            try {
                this.bridge.SetPatternText(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Passes all four ints to FillBox in the order given; this class checks none of them.
        /// </summary>
        public void SetBounds(int first, int second, int third, int fourth) {
            try {
                this.bridge.FillBox(first, second, third, fourth);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Passes all three ints to FillRegion in the order given.
        /// </summary>
        public void SetOffset(int first, int second, int third) {
            try {
                this.bridge.FillRegion(first, second, third);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// The stream must be a StreamWrapper instance. Any other Stream type fails the cast with
        /// InvalidCastException, which this catch does not convert. A null stream passes the cast
        /// and is handed on as null.
        /// </summary>
        public void LoadStyles(System.IO.Stream stream) {
            try {
                this.bridge.AddRange((StreamWrapper) stream);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Same StreamWrapper requirement as LoadStyles. The bridge names run the other way: this
        /// method calls LoadRange, while LoadStyles calls AddRange.
        /// </summary>
        public void SaveStyles(System.IO.Stream stream) {
            try {
                this.bridge.LoadRange((StreamWrapper) stream);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Passes all three ints to ReplaceRegion in the order given.
        /// </summary>
        public void SetExtent(int first, int second, int third) {
            try {
                this.bridge.ReplaceRegion(first, second, third);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Calls the bridge's RecalculateAll with no arguments.
        /// </summary>
        public void CommitStyles() {
            try {
                this.bridge.RecalculateAll();
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Forwards the name to AddSource. The similarly named SetDisplayName is the method that
        /// calls the bridge's SetSheetName.
        /// </summary>
        public void SetSheetName(string value) {
            try {
                this.bridge.AddSource(value);
            } catch(ConnectionException x) {
                throw new BusSessionException(x);
            }
        }

        /// <summary>
        /// Virtual relay that passes code and message to the listener's NotifyRecordUpdated when a
        /// listener is set and otherwise drops them. It never touches the bridge, so it still works
        /// after Dispose. An override replaces the relay unless it calls the base method.
        /// </summary>
        public virtual void OnResult(int code, String message) {
            if (listener != null) {
                listener.NotifyRecordUpdated(code, message);
            }
        }

        /// <summary>
        /// Forwards both strings and the array to NotifyBatchReceived as given; this method does
        /// not copy the array. With no listener the batch is dropped. Like OnResult, it is virtual
        /// and independent of the bridge.
        /// </summary>
        public virtual void ReportBatch(String first, String second, String[] values) {
            if (listener != null) {
                listener.NotifyBatchReceived(first, second, values);
            }
        }

        /// <summary>
        /// Mutable holder that pairs a FileInfo with a path string. The constructor sets neither
        /// field, so both start null until assigned.
        /// </summary>
        internal sealed class FileEntry {
            internal System.IO.FileInfo File;
            internal string Path;
            internal FileEntry() {
            }
        }
    }
}
