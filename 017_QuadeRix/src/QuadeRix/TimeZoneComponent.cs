/*
 * Holds small record types for calendar and connection data, each keeping strings in its own
 * fields or in a nested record and handing them out through setters and getters. Several types
 * follow one pattern. A constructor or Reset fills in defaults, and Clone makes a shallow
 * MemberwiseClone copy. FromObject builds a fresh instance and copies the fields only from a
 * source of the same type, and AreEqual compares field by field after swapping null arguments for
 * default instances. ServerSettings caches five lock values until Apply binds a CalDavConnection;
 * after that its setters write through and its getters read back from the connection.
 * TimeZoneComponent reads a VTIMEZONE block from an XmlParser and writes it back as BEGIN/END
 * property lines, while EventRecord splits its comma-separated tag text into name and value lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Two strings kept as the Left and Right of a SelectionParameter.StringPair; the parameterless
    /// constructor chains to the two-argument one with two empty strings.
    /// </summary>
    internal sealed class ValuePair
    {
        public ValuePair() : this("", "")
        {
        }

        /// <summary>
        /// Created by the field initializer, which runs before either constructor body, so the
        /// constructor below can assign into pair without creating it first.
        /// </summary>
        private SelectionParameter.StringPair pair = new SelectionParameter.StringPair();
        /// <summary>
        /// Stores first as Left and second as Right as given; a null argument stays null, because
        /// converting a null reference through the interface-typed locals and the as/cast yields
        /// null instead of throwing.
        /// </summary>
        public ValuePair(string first, string second)
        {
            ValuePair firstTarget = this;
            System.IConvertible firstText = first;
            firstTarget.pair.Left = firstText as string;
            ValuePair secondTarget = this;
            System.IEquatable<string> secondText = second;
            secondTarget.pair.Right = (string)secondText;
        }

        /// <summary>
        /// Returns Left as stored; GetSecondValue below returns Right the same way, and neither
        /// replaces null with an empty string.
        /// </summary>
        public string GetFirstValue()
        {
            System.Collections.Generic.IEnumerable<char> value = this.pair.Left;
            return (object)value as string;
        }

        public string GetSecondValue()
        {
            System.IComparable<string> value = this.pair.Right;
            return (string)value;
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the pair field is copied as a reference or
        /// value according to what StringPair is, and no new strings are made.
        /// </summary>
        public object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }

        /// <summary>
        /// Null input gives null. Any other input starts from a new ValuePair holding two empty
        /// strings, and only a ValuePair source has its Left and Right copied over. A non-ValuePair
        /// object therefore yields an empty pair, not an exception.
        /// </summary>
        public static ValuePair FromObject(object value)
        {
            object copy, source, result;
            bool check = !(null == value);
            if (!check)
            {
                result = null;
            }
            else
            {
                copy = new ValuePair();
                // check is reused here: it becomes false exactly when value is a ValuePair, so the
                // copy branch runs on !check.
                check = !(value is ValuePair);
                if (!check)
                {
                    source = (ValuePair)value;
                    ValuePair leftTarget = copy as ValuePair;
                    object left = ((ValuePair)source).pair.Left;
                    leftTarget.pair.Left = left as string;
                    ValuePair rightTarget = copy as ValuePair;
                    System.IConvertible right = ((ValuePair)source).pair.Right;
                    rightTarget.pair.Right = (string)right;
                }
                result = copy as ValuePair;
            }
            return result as ValuePair;
        }

        /// <summary>
        /// A null argument is replaced by a default pair of empty strings, while a non-null
        /// argument of another type throws InvalidCastException at the cast. Left values go through
        /// TextHelper2.Matches first, and &amp;&amp; skips the Right comparison once that returns
        /// false. The trailing numeric arguments are passed as they stand.
        /// </summary>
        public static bool AreEqual(object first, object second)
        {
            object left = null == first ? new ValuePair() : (ValuePair)first;
            object right = null == second ? new ValuePair() : (ValuePair)second;
            bool equal = TextHelper2.Matches<string, string>(((ValuePair)left).pair.Left, ((ValuePair)right).pair.Left, 239, 216) && TextHelper2.Matches<string, string>(((ValuePair)left).pair.Right, ((ValuePair)right).pair.Right, 916, 931);
            return equal;
        }
    }

    /// <summary>
    /// Keeps five lock settings, either in its own fields or, once bound, on a CalDavConnection.
    /// </summary>
    internal sealed class ServerSettings
    {
        /// <summary>
        /// Null until Apply runs; while it is null, every setter and getter works only on the
        /// cached fields below.
        /// </summary>
        private CalDavConnection target;
        private string firstText;
        private string secondText;
        /// <summary>
        /// info holds three of the five values: Id is the timeout count, Name the lock type and
        /// FormatCode the lock owner; firstText and secondText hold the lock token and lock scope.
        /// </summary>
        private NumberFormatList.NumFmtInfo info;
        /// <summary>
        /// Starts unbound, with a count of 0 and all four strings empty, so getters return "" and 0
        /// before any setter or Apply.
        /// </summary>
        public ServerSettings()
        {
            this.info = new NumberFormatList.NumFmtInfo();
            this.target = null;
            System.IEquatable<string> text;
            int count = 0;
            this.info.Id = count;
            string empty = "";
            text = empty;
            System.IConvertible hint = empty;
            this.info.Name = hint as string;
            string label = (string)text;
            text = label;
            System.IComparable labelText = label;
            this.info.FormatCode = (string)labelText;
            string second = (string)text;
            text = second;
            this.secondText = second;
            this.firstText = text as string;
            int initialCount = 0;
            this.info.Id = initialCount;
        }

        /// <summary>
        /// Binds the connection and then pushes all five cached values to it, so values set before
        /// binding carry over. Calling it again with another connection pushes the cache, which
        /// holds the latest value passed to each setter, to that one too. A null argument leaves
        /// the object unbound and throws NullReferenceException on the first Set call.
        /// </summary>
        public void Apply(CalDavConnection connection)
        {
            this.target = connection;
            this.target.SetLockOwner(this.info.FormatCode);
            this.target.SetLockScope(this.secondText);
            this.target.SetTimeoutSeconds(this.info.Id);
            this.target.SetLockToken(this.firstText);
            this.target.SetLockType(this.info.Name);
        }

        /// <summary>
        /// Returns null before Apply, or the connection last given to Apply.
        /// </summary>
        public CalDavConnection GetTarget()
        {
            CalDavConnection connection = this.target;
            return (CalDavConnection)connection;
        }

        /// <summary>
        /// When bound, forwards the value to SetLockToken before caching it. The cache is updated
        /// either way, so a later Apply on another connection sends the newest value.
        /// </summary>
        public void SetFirstText(string value)
        {
            bool noTarget = null == this.target;
            if (!noTarget)
            {
                this.target.SetLockToken(value);
            }

            this.firstText = value;
        }

        /// <summary>
        /// Same write-through as SetFirstText, going to SetLockScope and the secondText cache.
        /// </summary>
        public void SetSecondText(string value)
        {
            bool noTarget = null == this.target;
            if (!noTarget)
            {
                this.target.SetLockScope(value);
            }

            this.secondText = value;
        }

        /// <summary>
        /// Label maps to the connection's lock owner and is cached in info.FormatCode.
        /// </summary>
        public void SetLabel(string value)
        {
            bool noTarget = null == this.target;
            if (!noTarget)
            {
                this.target.SetLockOwner(value);
            }

            ServerSettings self = this;
            object text = (object)value;
            self.info.FormatCode = text as string;
        }

        /// <summary>
        /// Hint maps to the connection's lock type and is cached in info.Name.
        /// </summary>
        public void SetHint(string value)
        {
            bool noTarget = null == this.target;
            if (!noTarget)
            {
                this.target.SetLockType(value);
            }

            ServerSettings self = this;
            System.IEquatable<string> text = value;
            self.info.Name = text as string;
        }

        /// <summary>
        /// Count maps to the connection's timeout in seconds and is cached in info.Id.
        /// </summary>
        public void SetCount(int value)
        {
            bool noTarget = null == this.target;
            if (!noTarget)
            {
                this.target.SetTimeoutSeconds(value);
            }

            ServerSettings self = this;
            int count = value;
            self.info.Id = count;
        }

        /// <summary>
        /// While bound, reads the token from the connection rather than the cache, so changes made
        /// directly on the connection show up here; unbound, it returns the cached firstText.
        /// </summary>
        public string GetFirstText()
        {
            System.Collections.IEnumerable text = null == this.target ? this.firstText : this.target.GetLockToken();
            return text as string;
        }

        /// <summary>
        /// Reads through a DavConnection view of the target; GetLabel and GetCount below do the
        /// same, while GetFirstText and GetHint call the CalDavConnection directly.
        /// </summary>
        public string GetSecondText()
        {
            System.IEquatable<string> text = null == this.target ? this.secondText : ((DavConnection)this.target).GetLockScope();
            return (string)text;
        }

        public string GetLabel()
        {
            object text = null == this.target ? this.info.FormatCode : ((DavConnection)this.target).GetLockOwner();
            return text as string;
        }

        public string GetHint()
        {
            object text = null == this.target ? this.info.Name : this.target.GetLockType();
            return text as string;
        }

        /// <summary>
        /// While bound, returns the connection's timeout seconds, which can differ from info.Id if
        /// the connection was changed elsewhere.
        /// </summary>
        public int GetCount()
        {
            int count = null == this.target ? this.info.Id : ((DavConnection)this.target).GetTimeoutSeconds();
            return count;
        }

        /// <summary>
        /// The shallow copy shares the same bound connection, so a setter on either copy writes to
        /// that one connection, while each copy keeps its own cached fields.
        /// </summary>
        public object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }
    }

    /// <summary>
    /// Six connection strings, three held in plain fields and three in an
    /// AddressResolver2.AddressRecord.
    /// </summary>
    internal sealed class ConnectionInfo3
    {
        private string userName;
        private string serverName;
        private string databaseName;
        /// <summary>
        /// Backs the first value (Host), the secret value (Label) and the token value (Detail); the
        /// matching getters read those members.
        /// </summary>
        private AddressResolver2.AddressRecord record;
        /// <summary>
        /// Sets every string to "" and then calls Reset, which sets them to "" again, so a new
        /// instance has no null values.
        /// </summary>
        public ConnectionInfo3()
        {
            System.Collections.Generic.IEnumerable<char> firstValue = "";
            this.record.Host = (string)firstValue;
            this.userName = "";
            System.IEquatable<string> secretValue = "";
            this.record.Label = secretValue as string;
            System.IConvertible tokenValue = "";
            this.record.Detail = tokenValue as string;
            this.serverName = "";
            this.databaseName = "";
            this.Reset();
        }

        /// <summary>
        /// Clears all six values to empty strings, so after Reset no getter returns null until a
        /// setter stores one.
        /// </summary>
        public void Reset()
        {
            ConnectionInfo3 firstTarget = this;
            System.IComparable<string> firstValue = "";
            firstTarget.record.Host = (string)firstValue;
            ConnectionInfo3 secretTarget = this;
            System.Collections.Generic.IEnumerable<char> secretValue = "";
            secretTarget.record.Label = secretValue as string;
            this.userName = "";
            ConnectionInfo3 tokenTarget = this;
            System.IConvertible tokenValue = "";
            tokenTarget.record.Detail = tokenValue as string;
            this.serverName = "";
            this.databaseName = "";
        }

        /// <summary>
        /// Setters store the value as given, null included; nothing is trimmed or checked.
        /// </summary>
        public void SetFirstValue(string value)
        {
            ConnectionInfo3 self = this;
            System.Collections.Generic.IEnumerable<char> text = value;
            self.record.Host = (string)text;
        }

        public void SetUserName(string value)
        {
            this.userName = value;
        }

        public void SetSecretValue(string value)
        {
            ConnectionInfo3 self = this;
            object text = (object)value;
            self.record.Label = text as string;
        }

        public void SetTokenValue(string value)
        {
            ConnectionInfo3 self = this;
            System.IEquatable<string> text = value;
            self.record.Detail = text as string;
        }

        public void SetServerName(string value)
        {
            this.serverName = value;
        }

        public void SetDatabaseName(string value)
        {
            this.databaseName = value;
        }

        public string GetFirstValue()
        {
            System.IComparable text = (System.IComparable)this.record.Host;
            return text as string;
        }

        public string GetUserName()
        {
            System.ICloneable text = this.userName;
            return text as string;
        }

        public string GetSecretValue()
        {
            object text = (object)this.record.Label;
            return text as string;
        }

        public string GetTokenValue()
        {
            System.Collections.IEnumerable text = this.record.Detail;
            return (string)text;
        }

        public string GetServerName()
        {
            object text = (object)this.serverName;
            return (string)text;
        }

        public string GetDatabaseName()
        {
            System.IConvertible text = this.databaseName;
            return text as string;
        }

        /// <summary>
        /// The shallow copy carries over the same string references and the record field as
        /// MemberwiseClone copies it.
        /// </summary>
        public object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }

        /// <summary>
        /// Null input gives null. Any other input starts from a new instance with six empty
        /// strings, and only a ConnectionInfo3 source has all six values copied over, so an object
        /// of another type yields an empty instance.
        /// </summary>
        public static ConnectionInfo3 FromObject(object value)
        {
            object copy, source, result;
            bool check = !(null == value);
            if (!check)
            {
                result = null;
            }
            else
            {
                copy = new ConnectionInfo3();
                check = !(value is ConnectionInfo3);
                if (!check)
                {
                    source = (ConnectionInfo3)value;
                    ConnectionInfo3 firstTarget = (ConnectionInfo3)copy;
                    System.Collections.Generic.IEnumerable<char> firstValue = (source as ConnectionInfo3).record.Host;
                    firstTarget.record.Host = (string)firstValue;
                    (copy as ConnectionInfo3).userName = (source as ConnectionInfo3).userName;
                    ConnectionInfo3 secretTarget = copy as ConnectionInfo3;
                    System.IEquatable<string> secretValue = (source as ConnectionInfo3).record.Label;
                    secretTarget.record.Label = (object)secretValue as string;
                    ConnectionInfo3 tokenTarget = copy as ConnectionInfo3;
                    object tokenValue = ((ConnectionInfo3)source).record.Detail;
                    tokenTarget.record.Detail = tokenValue as string;
                    (copy as ConnectionInfo3).serverName = ((ConnectionInfo3)source).serverName;
                    (copy as ConnectionInfo3).databaseName = ((ConnectionInfo3)source).databaseName;
                }

                result = copy as ConnectionInfo3;
            }

            return (ConnectionInfo3)result;
        }

        /// <summary>
        /// A null argument becomes a fresh instance with every value empty, and a non-null argument
        /// of another type throws InvalidCastException. Host, userName, Label, Detail and
        /// serverName go through TextHelper2.Matches in that order, stopping at the first false.
        /// databaseName is compared last with string.Equals called on the left value, so the left
        /// databaseName must not be null.
        /// </summary>
        public static bool AreEqual(object first, object second)
        {
            object left = null == first ? new ConnectionInfo3() : (ConnectionInfo3)first;
            object right = null == second ? new ConnectionInfo3() : (ConnectionInfo3)second;
            bool equal = TextHelper2.Matches<string, string>((left as ConnectionInfo3).record.Host, (right as ConnectionInfo3).record.Host, 575, 520) && TextHelper2.Matches<string, string>(((ConnectionInfo3)left).userName, ((ConnectionInfo3)right).userName, 666, 685) && TextHelper2.Matches<string, string>((left as ConnectionInfo3).record.Label, ((ConnectionInfo3)right).record.Label, 255, 200) && TextHelper2.Matches<string, string>(((ConnectionInfo3)left).record.Detail, (right as ConnectionInfo3).record.Detail, 644, 691) && TextHelper2.Matches<string, string>(((ConnectionInfo3)left).serverName, (right as ConnectionInfo3).serverName, 806, 785) && (left as ConnectionInfo3).databaseName.Equals(((ConnectionInfo3)right).databaseName);
            return equal;
        }
        internal static string ExtractPassword<T0>(T0 credentials, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASCREDENTIALS { return credentials.szPassword; }
    }

    /// <summary>
    /// Event definition whose strings mostly live in a TypeFunction.TypeNameTable, plus two loose
    /// text lines and two lists that ParseProperties fills from the tag text.
    /// </summary>
    internal sealed class EventRecord
    {
        private string firstLine;
        private string secondLine;
        /// <summary>
        /// Both lists stay null until ParseProperties runs, and each call replaces them with new
        /// lists.
        /// </summary>
        public ElementList names;
        public ElementList values;
        /// <summary>
        /// table members as used here: Key holds the name, Pattern the description, Separator the
        /// owner, Label the location, Prefix the note, Suffix the tag, Default the key, Width the
        /// event type and IsCaseSensitive the enabled flag.
        /// </summary>
        private TypeFunction.TypeNameTable table;
        /// <summary>
        /// Defaults are empty strings, event type 0 and enabled true; Width and IsCaseSensitive are
        /// assigned the same values twice.
        /// </summary>
        public EventRecord()
        {
            this.table = new TypeFunction.TypeNameTable();
            System.ICloneable name = "";
            this.table.Key = name as string;
            System.IEquatable<string> description = "";
            this.table.Pattern = description as string;
            System.Collections.Generic.IEnumerable<char> owner = "";
            this.table.Separator = (string)owner;
            System.Collections.Generic.IEnumerable<char> location = "";
            this.table.Label = (string)location;
            object note = "";
            this.table.Prefix = (string)note;
            this.firstLine = "";
            System.ICloneable tag = "";
            this.table.Suffix = (string)tag;
            this.secondLine = "";
            System.IComparable<string> key = "";
            this.table.Default = key as string;
            int eventType = 0;
            this.table.Width = eventType;
            bool enabled = true;
            this.table.IsCaseSensitive = enabled;
            int initialType = 0;
            this.table.Width = initialType;
            bool initialEnabled = true;
            this.table.IsCaseSensitive = initialEnabled;
        }

        public void SetEnabled(bool value)
        {
            EventRecord self = this;
            bool enabled = value;
            self.table.IsCaseSensitive = enabled;
        }

        public void SetName(string value)
        {
            EventRecord self = this;
            object text = (object)value;
            self.table.Key = text as string;
        }

        public void SetDescription(string value)
        {
            EventRecord self = this;
            System.ICloneable text = value;
            self.table.Pattern = text as string;
        }

        public void SetOwner(string value)
        {
            EventRecord self = this;
            System.IEquatable<string> text = value;
            self.table.Separator = text as string;
        }

        public void SetLocation(string value)
        {
            EventRecord self = this;
            System.IComparable text = value;
            self.table.Label = (string)text;
        }

        public void SetNote(string value)
        {
            EventRecord self = this;
            object text = (object)value;
            self.table.Prefix = (string)text;
        }

        public void SetFirstLine(string value)
        {
            this.firstLine = value;
        }

        public void SetTag(string value)
        {
            EventRecord self = this;
            System.Collections.Generic.IEnumerable<char> text = value;
            self.table.Suffix = (string)text;
        }

        public void SetSecondLine(string value)
        {
            this.secondLine = value;
        }

        public void SetKey(string value)
        {
            EventRecord self = this;
            System.IComparable<string> text = value;
            self.table.Default = (string)text;
        }

        /// <summary>
        /// Accepts 0 through 4. For example, 5 or -1 throws ConnectionException with code 222
        /// before anything is stored, so the previous event type stays.
        /// </summary>
        public void SetEventType(int value)
        {
            bool valid = value >= 0 && value < 5;
            if (!valid)
            {
                throw new ConnectionException(222, "Invalid EventType enumeration.");
            }

            EventRecord self = this;
            int eventType = value;
            self.table.Width = eventType;
        }

        /// <summary>
        /// Returns the enabled flag kept in table.IsCaseSensitive, which is true until
        /// SetEnabled(false).
        /// </summary>
        public bool IsEnabled()
        {
            bool enabled = this.table.IsCaseSensitive;
            return enabled;
        }

        public string GetName()
        {
            System.IEquatable<string> text = this.table.Key;
            return text as string;
        }

        public string GetDescription()
        {
            System.Collections.Generic.IEnumerable<char> text = this.table.Pattern;
            return text as string;
        }

        public string GetOwner()
        {
            System.IComparable<string> text = this.table.Separator;
            return (string)text;
        }

        public string GetLocation()
        {
            System.IEquatable<string> text = this.table.Label;
            return (string)text;
        }

        public string GetNote()
        {
            System.IConvertible text = this.table.Prefix;
            return text as string;
        }

        public string GetFirstLine()
        {
            System.IConvertible text = this.firstLine;
            return (string)text;
        }

        public string GetTag()
        {
            System.Collections.IEnumerable text = this.table.Suffix;
            return (string)text;
        }

        public string GetSecondLine()
        {
            System.IComparable text = this.secondLine;
            return (string)text;
        }

        public string GetKey()
        {
            System.IComparable text = this.table.Default;
            return text as string;
        }

        public int GetEventType()
        {
            int eventType = this.table.Width;
            return eventType;
        }

        /// <summary>
        /// Rebuilds names and values from the tag text. Each comma-separated token gives a name and
        /// a value, and a token without "=" gets an empty value. Because this reads table.Suffix,
        /// SetTag must come before this call for the lists to reflect the current tag.
        /// </summary>
        public void ParseProperties()
        {
            this.names = new ElementList();
            this.values = new ElementList();
            // Walks the tag text (table.Suffix) in comma-separated tokens.
            object tokenizer = new StringTokenizer2(this.table.Suffix, ",", false);
            while (((StringTokenizer2)tokenizer).HasMoreTokens())
            {
                System.IEquatable<string> token = ((StringTokenizer2)tokenizer).NextToken();
                // Position of "=" in the token; -1 means the token holds no "=".
                int separator = ConnectionHandlerBase2.FindTextIndex<string, string>((string)token, "=", 915, 1019);
                bool found = !(-1 == separator);
                if (!found)
                {
                    // With no "=", the whole token goes through EnumParser.TrimText as the name,
                    // and "" is passed for the value, so the two lists keep their entries paired.
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.names, EnumParser.TrimText<string>((string)token, 402, 408), 509, 408);
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.values, "", 361, 268);
                }
                else
                {
                    // With "=", the text before the first "=" becomes the name and the text after
                    // it, trimmed, the value. For the token " b = 2", separator is 3, so the name
                    // comes from " b " and the value is "2"; a later "=" stays inside the value.
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.names, EnumParser.TrimText<string>(EncodingHelper.Substring((string)token, 0, separator), 362, 352), 846, 811);
                    this.values.Add(EncodingHelper.SubstringFrom((string)token, separator + 1).Trim());
                }
            }
        }

        /// <summary>
        /// The shallow copy shares the names and values lists, so ParseProperties on the copy
        /// replaces its references without touching the original's lists.
        /// </summary>
        public object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }
    }

    /// <summary>
    /// Data of one VTIMEZONE block: identity, last-modified, URL, version, and a STANDARD and a
    /// DAYLIGHT sub-block, each with start, rule, offset from, offset to and name, plus the raw
    /// text read by Parse.
    /// </summary>
    internal sealed class TimeZoneComponent
    {
        private string standardRule;
        private string standardOffsetFrom;
        private string standardName;
        /// <summary>
        /// Text of the VTIMEZONE node as read by Parse or set by SetRawBlock. Serialize never
        /// writes it, but it counts toward HasContent and AreEqual.
        /// </summary>
        private string rawBlock;
        /// <summary>
        /// PrimaryLabel holds TZID, SecondaryLabel the version, TertiaryLabel LAST-MODIFIED and
        /// QuaternaryLabel the URL. FifthLabel and SixthLabel are the STANDARD DTSTART and
        /// TZOFFSETTO, and SeventhLabel through EleventhLabel the DAYLIGHT DTSTART, RRULE,
        /// TZOFFSETFROM, TZOFFSETTO and TZNAME.
        /// </summary>
        private RestorableZipSink.RestoreLabels labels = new RestorableZipSink.RestoreLabels();
        public TimeZoneComponent()
        {
            this.Reset();
        }

        /// <summary>
        /// Sets every value to "" except the version, which becomes "2.0"; the constructor relies
        /// on this for its defaults.
        /// </summary>
        public void Reset()
        {
            TimeZoneComponent idTarget = this;
            object idValue = (object)"";
            idTarget.labels.PrimaryLabel = (string)idValue;
            TimeZoneComponent versionTarget = this;
            System.Collections.IEnumerable versionValue = "2.0";
            versionTarget.labels.SecondaryLabel = versionValue as string;
            TimeZoneComponent modifiedTarget = this;
            object modifiedValue = (object)"";
            modifiedTarget.labels.TertiaryLabel = modifiedValue as string;
            TimeZoneComponent urlTarget = this;
            System.IEquatable<string> urlValue = "";
            urlTarget.labels.QuaternaryLabel = (string)urlValue;
            TimeZoneComponent standardStartTarget = this;
            System.IEquatable<string> standardStartValue = "";
            standardStartTarget.labels.FifthLabel = (string)standardStartValue;
            this.standardRule = "";
            this.standardOffsetFrom = "";
            TimeZoneComponent standardToTarget = this;
            System.IComparable standardToValue = "";
            standardToTarget.labels.SixthLabel = (string)standardToValue;
            this.standardName = "";
            TimeZoneComponent daylightStartTarget = this;
            object daylightStartValue = (object)"";
            daylightStartTarget.labels.SeventhLabel = daylightStartValue as string;
            TimeZoneComponent daylightRuleTarget = this;
            System.IEquatable<string> daylightRuleValue = "";
            daylightRuleTarget.labels.EighthLabel = daylightRuleValue as string;
            TimeZoneComponent daylightFromTarget = this;
            object daylightFromValue = (object)"";
            daylightFromTarget.labels.NinthLabel = daylightFromValue as string;
            TimeZoneComponent daylightToTarget = this;
            System.IComparable<string> daylightToValue = "";
            daylightToTarget.labels.TenthLabel = (string)daylightToValue;
            TimeZoneComponent daylightNameTarget = this;
            System.Collections.IEnumerable daylightNameValue = "";
            daylightNameTarget.labels.EleventhLabel = daylightNameValue as string;
            this.rawBlock = "";
        }

        /// <summary>
        /// True when any value other than the version has a length above zero. The version is left
        /// out, so a freshly reset component reports no content even though it holds "2.0". The URL
        /// and rawBlock count here although Serialize writes neither.
        /// </summary>
        internal bool HasContent()
        {
            bool hasContent = EncodeStream.GetStringLength<string>(this.labels.PrimaryLabel, 680, 671) > 0 || EncodeStream.GetStringLength<string>(this.labels.TertiaryLabel, 667, 684) > 0 || EncodeStream.GetStringLength<string>(this.labels.QuaternaryLabel, 954, 909) > 0 || EncodeStream.GetStringLength<string>(this.rawBlock, 121, 78) > 0 || EncodeStream.GetStringLength<string>(this.labels.FifthLabel, 184, 143) > 0 || EncodeStream.GetStringLength<string>(this.standardRule, 684, 667) > 0 || EncodeStream.GetStringLength<string>(this.standardOffsetFrom, 472, 495) > 0 || EncodeStream.GetStringLength<string>(this.labels.SixthLabel, 482, 469) > 0 || EncodeStream.GetStringLength<string>(this.standardName, 26, 45) > 0 || EncodeStream.GetStringLength<string>(this.labels.SeventhLabel, 761, 718) > 0 || this.labels.EighthLabel.Length > 0 || this.labels.EleventhLabel.Length > 0 || this.labels.TenthLabel.Length > 0 || this.labels.NinthLabel.Length > 0;
            return hasContent;
        }

        /// <summary>
        /// Builds BEGIN:VTIMEZONE text through CalDavConnection.AppendProperty, adding each
        /// sub-block only if one of its fields is set. The version and URL are not written.
        /// </summary>
        public string Serialize()
        {
            object buffer;
            System.IConvertible result;
            bool empty = this.HasContent();
            // Despite its name, empty holds the result of HasContent here, so a component without
            // content returns "".
            if (!empty)
            {
                result = "";
            }
            else
            {
                buffer = new TextBuffer2();
                // TZID and LAST-MODIFIED are appended even when empty, so a component holding only
                // a URL still produces BEGIN, TZID, LAST-MODIFIED and END lines.
                CalDavConnection.AppendProperty((TextBuffer2)buffer, "BEGIN", "VTIMEZONE");
                CalDavConnection.AppendProperty((TextBuffer2)buffer, "TZID", this.labels.PrimaryLabel);
                CalDavConnection.AppendProperty((TextBuffer2)buffer, "LAST-MODIFIED", this.labels.TertiaryLabel);
                // The STANDARD sub-block is written when any of its five values is non-empty. If
                // only TZOFFSETTO is set, all seven lines from BEGIN:STANDARD to END:STANDARD
                // still appear, with the other values empty.
                empty = EncodeStream.GetStringLength<string>(this.labels.FifthLabel, 175, 152) <= 0 && EncodeStream.GetStringLength<string>(this.standardRule, 200, 255) <= 0 && EncodeStream.GetStringLength<string>(this.standardOffsetFrom, 695, 640) <= 0 && EncodeStream.GetStringLength<string>(this.labels.SixthLabel, 160, 151) <= 0 && EncodeStream.GetStringLength<string>(this.standardName, 911, 952) <= 0;
                if (!empty)
                {
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "BEGIN", "STANDARD");
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "DTSTART", this.labels.FifthLabel);
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "RRULE", this.standardRule);
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "TZOFFSETFROM", this.standardOffsetFrom);
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "TZOFFSETTO", this.labels.SixthLabel);
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "TZNAME", this.standardName);
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "END", "STANDARD");
                }

                // Same test for the DAYLIGHT sub-block, over the seventh to eleventh labels.
                empty = EncodeStream.GetStringLength<string>(this.labels.SeventhLabel, 442, 397) <= 0 && EncodeStream.GetStringLength<string>(this.labels.EighthLabel, 957, 906) <= 0 && EncodeStream.GetStringLength<string>(this.labels.NinthLabel, 903, 944) <= 0 && EncodeStream.GetStringLength<string>(this.labels.TenthLabel, 530, 549) <= 0 && EncodeStream.GetStringLength<string>(this.labels.EleventhLabel, 565, 514) <= 0;
                if (!empty)
                {
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "BEGIN", "DAYLIGHT");
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "DTSTART", this.labels.SeventhLabel);
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "RRULE", this.labels.EighthLabel);
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "TZOFFSETFROM", this.labels.NinthLabel);
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "TZOFFSETTO", this.labels.TenthLabel);
                    CalDavConnection.AppendProperty((TextBuffer2)buffer, "TZNAME", this.labels.EleventhLabel);
                    CalDavConnection.AppendProperty(buffer as TextBuffer2, "END", "DAYLIGHT");
                }

                // The closing line comes after both optional sub-blocks, so they always nest
                // inside VTIMEZONE.
                CalDavConnection.AppendProperty((TextBuffer2)buffer, "END", "VTIMEZONE");
                result = (buffer as TextBuffer2).GetText();
            }

            return result as string;
        }

        /// <summary>
        /// Fills the component from the parser's /VCALENDAR/VTIMEZONE subtree, one XPath per value
        /// through a single XmlPathReader.
        /// </summary>
        public void Parse(XmlParser parser)
        {
            object reader = new XmlPathReader();
            // If the node is absent, nothing changes: Parse does not call Reset, so values from
            // earlier calls or setters remain.
            bool exists = parser.ExistsNode("/VCALENDAR/VTIMEZONE");
            if (!exists)
            {
            }
            else
            {
                // ValidateXPath is called on the parser before GetNodeValue, which then supplies
                // the text kept as rawBlock.
                parser.ValidateXPath("/VCALENDAR/VTIMEZONE");
                this.rawBlock = parser.GetNodeValue();
                TimeZoneComponent idTarget = this;
                // The version is not read here, so it keeps its previous value, "2.0" after Reset.
                System.Collections.Generic.IEnumerable<char> idValue = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/TZID");
                idTarget.labels.PrimaryLabel = idValue as string;
                TimeZoneComponent modifiedTarget = this;
                System.Collections.Generic.IEnumerable<char> modifiedValue = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/LAST-MODIFIED");
                modifiedTarget.labels.TertiaryLabel = modifiedValue as string;
                TimeZoneComponent urlTarget = this;
                System.IConvertible urlValue = (reader as XmlPathReader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/URL");
                urlTarget.labels.QuaternaryLabel = urlValue as string;
                TimeZoneComponent standardStartTarget = this;
                // STANDARD values come from the STANDARD child, and the DAYLIGHT values below from
                // the DAYLIGHT child, in the same order Serialize writes them.
                System.IEquatable<string> standardStartValue = (reader as XmlPathReader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/DTSTART");
                standardStartTarget.labels.FifthLabel = standardStartValue as string;
                this.standardRule = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/RRULE");
                this.standardOffsetFrom = (reader as XmlPathReader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/TZOFFSETFROM");
                TimeZoneComponent standardToTarget = this;
                System.ICloneable standardToValue = (reader as XmlPathReader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/TZOFFSETTO");
                standardToTarget.labels.SixthLabel = (string)standardToValue;
                this.standardName = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/TZNAME");
                TimeZoneComponent daylightStartTarget = this;
                System.IComparable<string> daylightStartValue = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/DTSTART");
                daylightStartTarget.labels.SeventhLabel = (string)daylightStartValue;
                TimeZoneComponent daylightRuleTarget = this;
                System.IComparable<string> daylightRuleValue = (reader as XmlPathReader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/RRULE");
                daylightRuleTarget.labels.EighthLabel = daylightRuleValue as string;
                TimeZoneComponent daylightFromTarget = this;
                System.IComparable daylightFromValue = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZOFFSETFROM");
                daylightFromTarget.labels.NinthLabel = (string)daylightFromValue;
                TimeZoneComponent daylightToTarget = this;
                System.ICloneable daylightToValue = (reader as XmlPathReader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZOFFSETTO");
                daylightToTarget.labels.TenthLabel = daylightToValue as string;
                TimeZoneComponent daylightNameTarget = this;
                object daylightNameValue = ((XmlPathReader)reader).ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZNAME");
                daylightNameTarget.labels.EleventhLabel = (string)daylightNameValue;
            }
        }

        /// <summary>
        /// Setters store the value as given, with no format check on dates, rules or offsets.
        /// </summary>
        public void SetTimeZoneId(string value)
        {
            TimeZoneComponent self = this;
            System.IComparable<string> text = value;
            self.labels.PrimaryLabel = (string)text;
        }

        public void SetVersion(string value)
        {
            TimeZoneComponent self = this;
            System.IConvertible text = value;
            self.labels.SecondaryLabel = (string)text;
        }

        public void SetLastModified(string value)
        {
            TimeZoneComponent self = this;
            System.ICloneable text = value;
            self.labels.TertiaryLabel = text as string;
        }

        public void SetUrl(string value)
        {
            TimeZoneComponent self = this;
            object text = (object)value;
            self.labels.QuaternaryLabel = (string)text;
        }

        public void SetStandardStart(string value)
        {
            TimeZoneComponent self = this;
            System.Collections.Generic.IEnumerable<char> text = value;
            self.labels.FifthLabel = text as string;
        }

        public void SetStandardRule(string value)
        {
            this.standardRule = value;
        }

        public void SetStandardOffsetFrom(string value)
        {
            this.standardOffsetFrom = value;
        }

        public void SetStandardOffsetTo(string value)
        {
            TimeZoneComponent self = this;
            object text = (object)value;
            self.labels.SixthLabel = (string)text;
        }

        public void SetStandardName(string value)
        {
            this.standardName = value;
        }

        public void SetDaylightStart(string value)
        {
            TimeZoneComponent self = this;
            object text = (object)value;
            self.labels.SeventhLabel = text as string;
        }

        public void SetDaylightRule(string value)
        {
            TimeZoneComponent self = this;
            object text = (object)value;
            self.labels.EighthLabel = (string)text;
        }

        public void SetDaylightOffsetFrom(string value)
        {
            TimeZoneComponent self = this;
            System.ICloneable text = value;
            self.labels.NinthLabel = text as string;
        }

        public void SetDaylightOffsetTo(string value)
        {
            TimeZoneComponent self = this;
            System.IComparable<string> text = value;
            self.labels.TenthLabel = (string)text;
        }

        public void SetDaylightName(string value)
        {
            TimeZoneComponent self = this;
            object text = (object)value;
            self.labels.EleventhLabel = text as string;
        }

        /// <summary>
        /// Overwrites the raw text without changing any parsed value, so the two can disagree
        /// afterward.
        /// </summary>
        public void SetRawBlock(string value)
        {
            this.rawBlock = value;
        }

        public string GetTimeZoneId()
        {
            object text = this.labels.PrimaryLabel;
            return (string)text;
        }

        public string GetVersion()
        {
            System.IConvertible text = this.labels.SecondaryLabel;
            return (string)text;
        }

        public string GetLastModified()
        {
            System.IEquatable<string> text = this.labels.TertiaryLabel;
            return (string)text;
        }

        public string GetUrl()
        {
            System.Collections.IEnumerable text = this.labels.QuaternaryLabel;
            return (string)text;
        }

        public string GetStandardStart()
        {
            System.IConvertible text = this.labels.FifthLabel;
            return text as string;
        }

        public string GetStandardRule()
        {
            System.IComparable<string> text = this.standardRule;
            return (string)text;
        }

        public string GetStandardOffsetFrom()
        {
            System.IEquatable<string> text = this.standardOffsetFrom;
            return (string)text;
        }

        public string GetStandardOffsetTo()
        {
            System.IComparable text = this.labels.SixthLabel;
            return (string)text;
        }

        public string GetStandardName()
        {
            object text = this.standardName;
            return text as string;
        }

        public string GetDaylightStart()
        {
            System.Collections.IEnumerable text = this.labels.SeventhLabel;
            return text as string;
        }

        public string GetDaylightRule()
        {
            System.IEquatable<string> text = this.labels.EighthLabel;
            return (string)text;
        }

        public string GetDaylightOffsetFrom()
        {
            System.Collections.Generic.IEnumerable<char> text = this.labels.NinthLabel;
            return (string)text;
        }

        public string GetDaylightOffsetTo()
        {
            System.IConvertible text = this.labels.TenthLabel;
            return text as string;
        }

        public string GetDaylightName()
        {
            System.ICloneable text = this.labels.EleventhLabel;
            return text as string;
        }

        public string GetRawBlock()
        {
            System.IComparable text = this.rawBlock;
            return text as string;
        }

        /// <summary>
        /// The shallow copy carries the labels field as MemberwiseClone copies it, together with
        /// the same string references.
        /// </summary>
        public object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }

        /// <summary>
        /// Null input gives null. Any other input starts from a fresh instance with Reset defaults
        /// (version "2.0"), and only a TimeZoneComponent source has all fifteen values copied over,
        /// version and rawBlock included.
        /// </summary>
        public static TimeZoneComponent FromObject(object value)
        {
            object copy, source, result;
            bool check = !(null == value);
            if (!check)
            {
                result = null;
            }
            else
            {
                copy = new TimeZoneComponent();
                check = !(value is TimeZoneComponent);
                if (!check)
                {
                    source = (TimeZoneComponent)value;
                    TimeZoneComponent idTarget = (TimeZoneComponent)copy;
                    System.Collections.IEnumerable idValue = (source as TimeZoneComponent).labels.PrimaryLabel;
                    idTarget.labels.PrimaryLabel = (string)idValue;
                    TimeZoneComponent versionTarget = (TimeZoneComponent)copy;
                    System.IComparable<string> versionValue = ((TimeZoneComponent)source).labels.SecondaryLabel;
                    versionTarget.labels.SecondaryLabel = (string)versionValue;
                    TimeZoneComponent modifiedTarget = (TimeZoneComponent)copy;
                    System.Collections.IEnumerable modifiedValue = ((TimeZoneComponent)source).labels.TertiaryLabel;
                    modifiedTarget.labels.TertiaryLabel = (string)modifiedValue;
                    TimeZoneComponent urlTarget = (TimeZoneComponent)copy;
                    System.IComparable<string> urlValue = ((TimeZoneComponent)source).labels.QuaternaryLabel;
                    urlTarget.labels.QuaternaryLabel = urlValue as string;
                    TimeZoneComponent standardStartTarget = (TimeZoneComponent)copy;
                    System.IConvertible standardStartValue = (source as TimeZoneComponent).labels.FifthLabel;
                    standardStartTarget.labels.FifthLabel = standardStartValue as string;
                    ((TimeZoneComponent)copy).standardRule = (source as TimeZoneComponent).standardRule;
                    ((TimeZoneComponent)copy).standardOffsetFrom = (source as TimeZoneComponent).standardOffsetFrom;
                    TimeZoneComponent standardToTarget = (TimeZoneComponent)copy;
                    System.Collections.IEnumerable standardToValue = (source as TimeZoneComponent).labels.SixthLabel;
                    standardToTarget.labels.SixthLabel = (string)standardToValue;
                    (copy as TimeZoneComponent).standardName = (source as TimeZoneComponent).standardName;
                    TimeZoneComponent daylightStartTarget = (TimeZoneComponent)copy;
                    System.Collections.IEnumerable daylightStartValue = ((TimeZoneComponent)source).labels.SeventhLabel;
                    daylightStartTarget.labels.SeventhLabel = daylightStartValue as string;
                    TimeZoneComponent daylightRuleTarget = copy as TimeZoneComponent;
                    System.ICloneable daylightRuleValue = (source as TimeZoneComponent).labels.EighthLabel;
                    daylightRuleTarget.labels.EighthLabel = daylightRuleValue as string;
                    TimeZoneComponent daylightFromTarget = copy as TimeZoneComponent;
                    System.IComparable<string> daylightFromValue = ((TimeZoneComponent)source).labels.NinthLabel;
                    daylightFromTarget.labels.NinthLabel = daylightFromValue as string;
                    TimeZoneComponent daylightToTarget = (TimeZoneComponent)copy;
                    System.IEquatable<string> daylightToValue = ((TimeZoneComponent)source).labels.TenthLabel;
                    daylightToTarget.labels.TenthLabel = (string)daylightToValue;
                    TimeZoneComponent daylightNameTarget = (TimeZoneComponent)copy;
                    System.IEquatable<string> daylightNameValue = (source as TimeZoneComponent).labels.EleventhLabel;
                    daylightNameTarget.labels.EleventhLabel = daylightNameValue as string;
                    ((TimeZoneComponent)copy).rawBlock = ((TimeZoneComponent)source).rawBlock;
                }

                result = copy as TimeZoneComponent;
            }

            return result as TimeZoneComponent;
        }

        /// <summary>
        /// A null argument becomes a fresh instance with version "2.0" and everything else empty.
        /// The first eleven values go through TextHelper2.Matches, and the last four are compared
        /// with Equals called on the left value: the DAYLIGHT TZOFFSETFROM, TZOFFSETTO, TZNAME and
        /// rawBlock. Those four must be non-null on the left side, and &amp;&amp; stops at the
        /// first false.
        /// </summary>
        public static bool AreEqual(object first, object second)
        {
            object left = null == first ? new TimeZoneComponent() : (TimeZoneComponent)first;
            object right = null == second ? new TimeZoneComponent() : (TimeZoneComponent)second;
            bool equal = TextHelper2.Matches<string, string>(((TimeZoneComponent)left).labels.PrimaryLabel, (right as TimeZoneComponent).labels.PrimaryLabel, 714, 765) && TextHelper2.Matches<string, string>((left as TimeZoneComponent).labels.SecondaryLabel, (right as TimeZoneComponent).labels.SecondaryLabel, 643, 692) && TextHelper2.Matches<string, string>(((TimeZoneComponent)left).labels.TertiaryLabel, (right as TimeZoneComponent).labels.TertiaryLabel, 095, 104) && TextHelper2.Matches<string, string>(((TimeZoneComponent)left).labels.QuaternaryLabel, ((TimeZoneComponent)right).labels.QuaternaryLabel, 428, 411) && TextHelper2.Matches<string, string>(((TimeZoneComponent)left).labels.FifthLabel, ((TimeZoneComponent)right).labels.FifthLabel, 256, 311) && TextHelper2.Matches<string, string>((left as TimeZoneComponent).standardRule, ((TimeZoneComponent)right).standardRule, 656, 679) && TextHelper2.Matches<string, string>((left as TimeZoneComponent).standardOffsetFrom, ((TimeZoneComponent)right).standardOffsetFrom, 541, 554) && TextHelper2.Matches<string, string>(((TimeZoneComponent)left).labels.SixthLabel, (right as TimeZoneComponent).labels.SixthLabel, 988, 1003) && TextHelper2.Matches<string, string>(((TimeZoneComponent)left).standardName, ((TimeZoneComponent)right).standardName, 707, 756) && TextHelper2.Matches<string, string>(((TimeZoneComponent)left).labels.SeventhLabel, ((TimeZoneComponent)right).labels.SeventhLabel, 699, 652) && TextHelper2.Matches<string, string>((left as TimeZoneComponent).labels.EighthLabel, (right as TimeZoneComponent).labels.EighthLabel, 989, 1002) && ((TimeZoneComponent)left).labels.NinthLabel.Equals((right as TimeZoneComponent).labels.NinthLabel) && ((TimeZoneComponent)left).labels.TenthLabel.Equals(((TimeZoneComponent)right).labels.TenthLabel) && ((TimeZoneComponent)left).labels.EleventhLabel.Equals(((TimeZoneComponent)right).labels.EleventhLabel) && ((TimeZoneComponent)left).rawBlock.Equals(((TimeZoneComponent)right).rawBlock);
            return equal;
        }

        /// <summary>Sets whether the box takes several lines; the last two arguments are not used.</summary>
        internal static void SetMultiline<T0>(T0 box, bool multiline, int key1, char key2) where T0 : System.Windows.Forms.TextBoxBase { box.Multiline = multiline; }
    }

    /// <summary>
    /// Named block of bytes with a validity flag kept in the base class's IsValid.
    /// </summary>
    internal sealed class BinaryPayload : EdiNodeBase
    {
        private byte[] data;
        private CDataMySqlProvider.ProviderInfo info;
        /// <summary>
        /// Sets defaults and then overwrites them with the arguments. The content array is kept as
        /// the same reference, so later changes by the caller to that array show through GetData.
        /// </summary>
        public BinaryPayload(string name, byte[] content, bool valid)
        {
            this.info = new CDataMySqlProvider.ProviderInfo();
            object empty = "";
            this.info.Value = empty as string;
            this.data = new byte[0];
            this.IsValid = false;
            System.IComparable nameText = name;
            this.info.Value = nameText as string;
            this.data = content;
            this.IsValid = valid;
        }

        public string GetName()
        {
            System.IComparable<string> name = this.info.Value;
            return (string)name;
        }

        /// <summary>
        /// Returns the stored array itself, so writing into the result changes this payload.
        /// </summary>
        public byte[] GetData()
        {
            System.Array bytes = this.data;
            return (byte[])bytes;
        }

        /// <summary>
        /// Returns the IsValid flag given to the constructor.
        /// </summary>
        public bool GetLookupText()
        {
            bool valid = this.IsValid;
            return valid;
        }

        /// <summary>
        /// Stores the array that EncodingHelper.CopyBytes returns for content instead of the
        /// argument itself.
        /// </summary>
        public void SetData(byte[] content)
        {
            this.data = EncodingHelper.CopyBytes(content);
        }

        /// <summary>
        /// The shallow copy shares the same data array with the original until SetData replaces it
        /// on one of them.
        /// </summary>
        public override object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }
    }
}
