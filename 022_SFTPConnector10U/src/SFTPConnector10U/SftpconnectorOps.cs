/*
 * Models a tree of named remote nodes that is navigated with XPath-like path steps, along with
 * small supporting types: prefix/value namespace entries, a location record, a host-configuration
 * property bag and a hash wrapper. RemoteNode keeps its children in a doubly linked list. The
 * inherited Writer is the first child and Stream the last, Reader links backward, nextSibling
 * links forward, and Offset counts the children; AppendChild, InsertAfter and PrependChild keep
 * these consistent. ResolvePath takes one token per call from a StringTokenizer and expands
 * prefixes through FindChild up the parent chain. It filters names with MatchesFilter, which
 * defers to RemoteLocation.Matches, checks predicates with HasFilter, and then recurses on the
 * remaining tokens. HashDigest turns CryptographicException into SftpException2 and expects
 * Initialize, then Append calls, then one FinalizeHash.
 */
namespace SFTPConnector10U {
    using System;
    using System.Xml.Serialization;
    using System.Data;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using MelmeTro;

    /// <summary>
    /// A tree node whose name and paths come from the RemoteLocation held in state.Owner, with
    /// children reached through the inherited Writer and Stream links.
    /// </summary>
    internal sealed class RemoteNode : SessionBase {
        /// <summary>
        /// Null for a root; GetFullPath and FindChild stop climbing here.
        /// </summary>
        private RemoteNode parentNode;
        private RemoteNode nextSibling;
        /// <summary>
        /// Holds NamespaceEntry items that FindChild searches to expand "prefix:" step names.
        /// </summary>
        internal ObjectList Entries;
        internal ObjectList Filters;
        internal TextBuffer PathBuilder;
        internal int Position2;
        internal int Level;
        internal int Index;
        internal int Order;
        private CertStoreSession.CallbackState state = new CertStoreSession.CallbackState();

        /// <summary>
        /// Root-style node: it builds its own empty lists and an empty RemoteLocation marked
        /// active, and has no parent.
        /// </summary>
        public RemoteNode() {
            PathBuilder=new TextBuffer(16);
            Entries=new ObjectList();
            Filters=new ObjectList();

            RemoteLocation obj=new RemoteLocation();
            state.Owner=obj;
            state.IsActive=true;
        }

        /// <summary>
        /// Child-style node: the caller's lists are assigned by reference, so they are shared with
        /// the caller, and the location is marked inactive.
        /// </summary>
        internal RemoteNode(RemoteNode par, RemoteLocation s, ObjectList espaths, ObjectList reldates, int sim, int lev) {
            PathBuilder=new TextBuffer(16);
            parentNode =par;
            state.Owner=s;
            state.IsActive=false;
            Filters =espaths;
            Entries =reldates;
            Position2=sim;
            Index=lev;
        }

        public string GetName() {
            return state.Owner.Name;
        }

        public string GetProductTag() {
            return state.Owner.BasePath;
        }

        public string GetTitle() {
            return state.Owner.Scope;
        }

        /// <summary>
        /// Builds the path recursively from the root, adding one "/" per level: a root named "a"
        /// with a child "b" gives "/a/b".
        /// </summary>
        public string GetFullPath() {
            string apath="";
            if (parentNode!=null) {
                apath=parentNode.GetFullPath();
            }

            return apath+"/"+GetName();
        }

        public RemoteNode GetParent() {
            return parentNode;
        }

        public int GetDepth() {
            return Offset;
        }

        /// <summary>
        /// Lists the children in first-to-last order by following nextSibling from Writer; the list
        /// is new but holds the same node objects.
        /// </summary>
        public ObjectList CloneSiblings() {
            ObjectList epath=new ObjectList(Offset);
            for (RemoteNode cnode=(RemoteNode)Writer;cnode!=null;cnode=cnode.nextSibling) {
                epath.Add(cnode);
            }

            return epath;
        }

        /// <summary>
        /// Returns the value of the entry whose prefix or value equals the argument. A miss climbs
        /// to the parent, so the nearest declaration wins, and "" comes back when no ancestor has a
        /// match.
        /// </summary>
        public string FindChild(string sobjname) {
            for (int ird=0;ird<Entries.GetCount();ird++) {
                NamespaceEntry rd=(NamespaceEntry) Entries.GetElementAt(ird);
                if (rd.GetName()==sobjname || rd.GetBanner()==sobjname) {
                    return rd.GetBanner();
                }
            }

            return (parentNode!=null ? parentNode.FindChild(sobjname) : "");
        }

        /// <summary>
        /// Resolves one step, then recurses on the remaining tokens. With bmatchprereq true the
        /// step is checked against this node itself, which becomes the result; with it false the
        /// step selects among the children. A null at any step ends the walk with null.
        /// </summary>
        public RemoteNode ResolvePath(StringTokenizer childStep, bool bmatchprereq) {
            RemoteNode mfn=null;

            string sobjname=childStep.NextToken();
            if (sobjname==".") {
                mfn=this;
            }

                else{
                if (sobjname=="..") {
                    mfn=parentNode;
                }

                    else{
                    int icutob=0;
                    int icutcb=0;
                    string spredicate="";

                    // A step such as "item[2]" is cut at the '[' and ']' positions into the name
                    // "item" and the predicate "2".
                    if (((icutob=sobjname.IndexOf("["))>-1)) {
                        icutcb=sobjname.IndexOf("]", icutob);
                        spredicate=PemCodec.Substring(sobjname, icutob+1, icutcb).Trim();
                        sobjname=PemCodec.Substring(sobjname, 0, icutob).Trim();
                    }

                    // "p:file" becomes the value found for prefix "p" plus "/" plus "file", so a
                    // value "ns" gives "ns/file"; an unknown prefix fails the step.
                    if ((icutob=sobjname.IndexOf(":"))!=-1) {
                        string satt=this.FindChild(PemCodec.Substring(sobjname, 0, icutob).Trim());

                        if (satt.Length==0) {
                            return null;
                        }

                        if (!satt.EndsWith("/")) {
                            satt=satt+"/";
                        }

                        sobjname=satt+PemCodec.SubstringFrom(sobjname, icutob+1).Trim();
                    }

                    // An empty name skips this check.
                    if (sobjname.Length>0 && bmatchprereq && !MatchesFilter(sobjname)) {
                        return null;
                    }

                    // Predicates are evaluated only when this node has children; otherwise the
                    // predicate is skipped.
                    if (spredicate.Length>0 && Writer!=null) {
                        // A numeric predicate is 1-based and may not exceed the child count. With
                        // children a, b, a, "a[2]" counts down on each match and stops on the
                        // third child; too few matches run off the end and give null.
                        if (IsNumeric(spredicate)) {
                            int ncommand=ParseNumber(spredicate);
                            if (ncommand<1 || ncommand>Offset) {
                                return null;
                            }

                            if (!bmatchprereq) {
                                for (mfn=(RemoteNode)Writer;mfn!=null; mfn=mfn.nextSibling) {
                                    if (mfn.MatchesFilter(sobjname)) {
                                        ncommand--;
                                    }

                                    if ((ncommand==0)) {
                                        break;
                                    }
                                }
                            }

                            else if (ncommand!=1) {
                                // When this node itself is being tested, only position 1 can hold.
                                return null;
                            }

                        }

                            else if (spredicate.StartsWith("@")) {
                            // In "@id='7'" the attribute is "id" and the value "7" with its quotes
                            // stripped; "@id" alone compares against an empty value.
                            string satt="";
                            string svalue="";

                            // The "=" is searched from index 1 and must follow at least one name
                            // character.
                            if (((icutob=spredicate.IndexOf("=", 1))>1)) {
                                int ic=0;
                                satt=PemCodec.Substring(spredicate, 1, icutob).Trim();
                                icutob++;
                                ic=spredicate.Length-1;
                                char quote=spredicate[ic];
                                if ((quote=='\'' || quote=='\"')) {
                                    // Whole runs of the quote character are trimmed from both
                                    // ends, not just one quote.
                                    while (spredicate[icutob]==quote) {
                                        icutob++;
                                    }
                                    while (spredicate[ic]==quote) {
                                        ic--;
                                    }
                                }
                                svalue=PemCodec.Substring(spredicate, icutob, ic+1).Trim();

                            }

                                else{
                                satt=PemCodec.SubstringFrom(spredicate, 1).Trim();
                            }

                            if (!bmatchprereq) {
                                for (mfn=(RemoteNode)Writer;mfn!=null;mfn=mfn.nextSibling) {
                                    if (mfn.MatchesFilter(sobjname) && mfn.HasFilter(satt, svalue)) {
                                        break;
                                    }
                                }
                            }

                                else{
                                if (!HasFilter(satt, svalue)) {
                                    return null;
                                }

                            }

                        }

                            else if (spredicate.StartsWith("last()")) {
                            // "last()" picks the last matching child and "last()-n" steps n
                            // matches back, walking Reader links from Stream. With children a, b,
                            // a, "a[last()-1]" gives the first child. An empty offset counts as
                            // numeric and parses as 0.
                            int ncommand=0;
                            if (((icutob=spredicate.IndexOf("-"))>-1)) {
                                string soffset=PemCodec.SubstringFrom(spredicate, icutob+1).Trim();
                                if (IsNumeric(soffset)) {
                                    ncommand=ParseNumber(soffset);
                                }

                                    else{
                                    return null;
                                }

                            }

                            for (mfn=(RemoteNode)Stream;mfn!=null;mfn=(RemoteNode)mfn.Reader) {
                                if (mfn.MatchesFilter(sobjname)) {
                                       if (ncommand==0) {
                                        break;
                                       }

                                       ncommand--;
                                   }

                            }
                        }

                            else {
                            // Any other predicate form fails the step.
                            return null;
                        }
                    }

                        else if (!bmatchprereq) {
                        // Without a predicate, the first child that matches the name is chosen.
                        for (mfn=(RemoteNode)Writer;mfn!=null; mfn=mfn.nextSibling) {
                            if (mfn.MatchesFilter(sobjname)) {
                                break;
                            }
                        }
                    }

                }
            }

            if (bmatchprereq) {
                mfn=this;
            }

            // Remaining steps always select among the children of the node just reached.
            if (childStep.HasMoreTokens() && mfn!=null) {
                return mfn.ResolvePath(childStep, false);
            }

            return mfn;
        }

        /// <summary>
        /// An empty name or "*" matches any node.
        /// </summary>
        public bool MatchesFilter(string stest) {
            if (stest.Length==0 || stest=="*") {
                return true;
            }

            return state.Owner.Matches(stest);
        }

        /// <summary>
        /// Returns true for an empty string, which lets an empty offset act as 0.
        /// </summary>
        private static bool IsNumeric(string stest) {
            for (int i=0;i<stest.Length;i++) {
                if (!char.IsDigit(stest[i])) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accumulates decimal digits from left to right, so "42" gives 4*10+2; callers check
        /// IsNumeric first.
        /// </summary>
        private static int ParseNumber(string snumber) {
            int ncommand=0;
            for (int j=0;j<snumber.Length;j++) {
                ncommand=ncommand*10+(snumber[j]-'0');
            }

            return ncommand;
        }

        /// <summary>
        /// An optional "prefix:" part limits the search to entries with that prefix; the name and
        /// value must both match exactly, including case.
        /// </summary>
        public bool HasFilter(string spropname, string svalue) {
            string sprefix="";
            int icutob=spropname.IndexOf(":");

            if (icutob >= 0) {
                sprefix=PemCodec.Substring(spropname, 0, icutob);
                spropname=PemCodec.SubstringFrom(spropname, icutob+1);
            }

            for (int k=0;k<Filters.GetCount();k++) {
                KeyValueItem ep=(KeyValueItem) Filters.GetItemAt(k);
                if (sprefix.Length>0 && ep.GetPrefix()!=sprefix) {
                    continue;
                }

                if ((ep.GetName()==spropname && ep.GetValue()==svalue)) {
                       return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the node after the current last child, so children keep their insertion order.
        /// </summary>
        public void AppendChild(RemoteNode N) {
            N.parentNode =this ;
            InsertAfter((RemoteNode)Stream , N);
        }

        /// <summary>
        /// Increments the child count first. An empty list or a null anchor sends mref to the
        /// front; when N was the last child, mref becomes the new tail.
        /// </summary>
        private void InsertAfter(RemoteNode N, RemoteNode mref) {
            ++(Offset);
            if (((Writer==null || Stream==null) || N==null)) {
                PrependChild(mref);
            }

                else {

                RemoteNode oup=N.nextSibling;
                N.nextSibling=mref;
                mref.Reader=N;
                mref.nextSibling=oup;
                if ((oup==null)) {
                    Stream =mref;
                }
                else {
                    oup.Reader=mref;
                }

            }
        }

        /// <summary>
        /// In an empty list N becomes both the first and the last child, with its sibling links
        /// cleared.
        /// </summary>
        private void PrependChild(RemoteNode N) {

            if ((Writer==null)) {
                Stream =N;
                Writer=N;
                N.nextSibling=null;
                N.Reader=null;
            }

                else {

                N.nextSibling=(RemoteNode)Writer;
                ((RemoteNode)Writer).Reader=N;
                Writer=N;
            }
        }

        /// <summary>
        /// Returns the first child that MatchesFilter accepts, so "" or "*" gives the first child
        /// and no match gives null.
        /// </summary>
        public RemoteNode FindByName(string spredicate) {
            RemoteNode uup=(RemoteNode)Writer;
            while (uup!=null) {
                if (uup.MatchesFilter(spredicate)) {
                    return uup;
                }

                else {
                    uup=uup.nextSibling;
                }
            }

            return null;
        }

        /// <summary>
        /// Zero-based: 0 and negative indexes give the first child, and an index at or beyond the
        /// count gives null.
        /// </summary>
        public RemoteNode GetAt(int ncommand) {
            RemoteNode uup=(RemoteNode)Writer;
            while ((ncommand-->0 && uup!=null)) {
                uup=uup.nextSibling;
            }

            return uup;
        }

        public string GetPath() {
            return PathBuilder.ToText();
        }

        /// <summary>
        /// Shallow copy that shares the lists, PathBuilder, parent and sibling references with this
        /// node.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }


    }

    /// <summary>
    /// Pairs a prefix, kept in the inherited Mode, with a value kept in namedValue.Name.
    /// </summary>
    internal sealed class NamespaceEntry : SessionBase {
        private ReservedTypes.NamedValue namedValue = new ReservedTypes.NamedValue();

        public NamespaceEntry() : this("", "") {
        }

        public NamespaceEntry(string o, string n) {
            namedValue.Name=o;
            Mode=n;
        }

        public string GetBanner() {
            return namedValue.Name;
        }

        public string GetName() {
            return Mode;
        }

        /// <summary>
        /// Both string branches end up comparing the argument with the value, because the added
        /// prefix is identical on both sides; non-strings use base equality.
        /// </summary>
        public override bool Equals(object cthat) {
            if (cthat is string) {
                string cb=(string) cthat;
                if (cb.IndexOf(":")>0) {
                    return (Mode + ":" + cb)==(Mode + ":" + namedValue.Name);
                }

                    else {
                    return cb.Equals(namedValue.Name);
                }

            }

            return base.Equals(cthat);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Prefix "p" with value "ns" gives xmlns:p="ns", and a prefix of "xmlns" gives xmlns="ns".
        /// </summary>
        public override string ToString() {
            TextBuffer sb=new TextBuffer();
            sb.Append("xmlns");
            if (Mode!="xmlns") {
                sb.Append(":" + (Mode));
            }

            sb.Append("=\"" + (namedValue.Name + "\""));
            return sb.ToText();
        }

        public override object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Plain certificate fields; LayoutKind.Auto lets the runtime choose the field order.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct CertRecord {
            internal string Subject;
            internal string Issuer;
            internal string SerialNumber;
            internal  int Version;
            internal string Store;
            internal string FriendlyName;
            internal string Thumbprint;
            internal byte[] RawData;
        }
    }

    internal sealed class RemoteLocation {
        public string RelativePath;
        public string Scope;
        public string BasePath;
        public string Name;

        public RemoteLocation() {
            RelativePath="";
            Scope="";
            BasePath="";
            Name="";
        }

        /// <summary>
        /// The single argument serves as both the relative path and the name.
        /// </summary>
        public RemoteLocation(string a) {
            RelativePath=a;
            Scope="";
            BasePath="";
            Name=a;
        }

        /// <summary>
        /// Argument order differs from field order: a is Scope, b is RelativePath, c is BasePath
        /// and d is Name.
        /// </summary>
        public RemoteLocation(string a, string b, string c, string d) {
            RelativePath=b;
            Scope=a;
            BasePath=c;
            Name=d;
        }

        /// <summary>
        /// Inserts "/" only when BasePath is non-empty and lacks a trailing "/": "/home" with "a"
        /// gives "/home/a", and an empty base gives "a".
        /// </summary>
        public string GetFullPath() {
            string a=RelativePath;
            if (BasePath.Length>0 && !BasePath.EndsWith("/")) {
                a="/"+a;
            }

            a=BasePath+(a);
            return a;
        }

        /// <summary>
        /// Accepts the name, the relative path or the joined full path, each compared ignoring
        /// case.
        /// </summary>
        public bool Matches(string a) {
            return PemCodec.EqualsIgnoreCase(Name, a) || PemCodec.EqualsIgnoreCase(RelativePath, a) || PemCodec.EqualsIgnoreCase(a, GetFullPath());
        }
    }

    /// <summary>
    /// Host settings property bag; some values are kept in private fields and others in a
    /// ParsedFields instance.
    /// </summary>
    internal sealed class HostConfig {
        private byte[] payload;
        private string primaryName;
        private string secondaryName;
        private string comment;
        private string owner;
        private string mode;
        private string alias;
        private string note;
        private bool enabled;
        private ObjectList entries;
        private TokenEnumerator.ParsedFields fields;

        /// <summary>
        /// Starts every string at "", the payload at SftpConnectionBase.EmptyBytes, disabled and
        /// with an empty entry list.
        /// </summary>
        internal HostConfig() {
            fields=new TokenEnumerator.ParsedFields();
            payload=SftpConnectionBase.EmptyBytes;
            fields.id=0;
            primaryName="";
            secondaryName="";
            fields.name="";
            comment="";
            fields.A="";
            owner="";
            fields.label="";
            mode="";
            fields.prefix="";
            fields.suffix="";
            alias="";
            note="";
            fields.comment="";
            enabled=false;
            entries=new ObjectList();
        }

        public byte[] GetPayload() {
            return payload;
        }

        public void SetPayload(byte[] value) {
                payload=PemCodec.CopyBytes(value);
        }

        public string GetPrimaryName() {
            return primaryName;
        }

        public void SetPrimaryName(string  value) {
                primaryName=value;
        }

        public string GetSecondaryName() {
            return secondaryName;
        }

        public void SetSecondaryName(string value) {
                secondaryName=value;
        }

        public ObjectList GetEntries() {
            return entries;
        }

        /// <summary>
        /// Keeps the caller's list by reference.
        /// </summary>
        public void SetEntries(ObjectList value) {
                entries=value;
        }

        public string GetHost() {
            return fields.name;
        }

        public void SetHost(string value) {
                fields.name=value;
        }

        public string GetComment() {
            return comment;
        }

        public void SetComment(string  value) {
                comment=value;
        }

        public string GetTag() {
            return fields.A;
        }

        public void SetTag(string value) {
                fields.A=value;
        }

        public void SetDepth(int value) {
                fields.id=value;
        }

        public string GetOwner() {
            return owner;
        }

        public void SetOwner(string value) {
                owner=value;
        }

        public string GetRoot() {
            return fields.label;
        }

        public void SetRoot(string value) {
                fields.label=value;
        }

        public string GetMode() {
            return mode;
        }

        public void SetMode(string  value) {
                mode=value;
        }

        /// <summary>
        /// Writes fields.prefix; SetHostName writes fields.suffix, which is separate from the
        /// fields.name that GetHost reads.
        /// </summary>
        public void SetLabel(string value) {
                fields.prefix=value;
        }

        public void SetHostName(string value) {
                fields.suffix=value;
        }

        public string GetAlias() {
            return alias;
        }

        public void SetAlias(string value) {
                alias=value;
        }

        public string GetKey() {
            return fields.comment;
        }

        public void SetKey(string value) {
                fields.comment=value;
        }

        public void SetNote(string  value) {
                note=value;
        }

        public bool IsEnabled() {
            return enabled;
        }

        public void SetEnabled(bool value) {
                enabled=value;
        }
    }

    /// <summary>
    /// The constructor already calls Initialize, so callers append data and then call FinalizeHash
    /// once.
    /// </summary>
    internal sealed class HashDigest {
        internal HashAlgorithm Algorithm=null;

        public HashDigest(string a) {
            Algorithm=new DefaultCryptoProvider().CreateHashAlgorithm(a);
            Initialize();
        }

        public void Initialize() {
            try {
                Algorithm.Initialize();
            }
             catch (CryptographicException ex) {
                throw new SftpException2(ex);
            }
        }

        public void Append(byte[] a) {
            try {
                Algorithm.TransformBlock(a, 0, a.Length, a, 0);
            }
             catch (CryptographicException ex) {
                throw new SftpException2(ex);
            }
        }

        /// <summary>
        /// Hashes c bytes of a, starting at offset b.
        /// </summary>
        public void AppendRange(byte[] a, int b, int c) {
            try {
                Algorithm.TransformBlock(a, b, c, a, 0);
            }
             catch (CryptographicException ex) {
                throw new SftpException2(ex);
            }
        }

        /// <summary>
        /// The final block is empty, so the digest covers only the appended data.
        /// </summary>
        public byte[] FinalizeHash() {
            try {
                byte[] a=new byte[0];
                Algorithm.TransformFinalBlock(a, 0, 0);
                return Algorithm.Hash;
            }
             catch (CryptographicException v2) {
                throw new SftpException2(v2);
            }
        }

        /// <summary>
        /// Any failure is swallowed and yields an empty array.
        /// </summary>
        public static byte[] ComputeSha1(byte[] a) {
            byte[] bytes=new byte[0];
            try {
                bytes=ComputeHash2("sha1", a);
            }
             catch (Exception) {
            }

            return bytes;
        }

        /// <summary>
        /// Returns null for a null or empty name; the name is upper-cased, so "sha1" and "SHA1"
        /// select the same algorithm.
        /// </summary>
        public static byte[] ComputeHash2(string a, byte[] b) {
            if (a==null || a.Length<=0) {
                return null;
            }

            a=a.ToUpper();
            // Under SftpConnectionBase.UseFipsCompliant, names starting with "MD", such as "md5",
            // raise an unwrapped CryptographicException.
            if (SftpConnectionBase.UseFipsCompliant && a.StartsWith("MD")) {
                throw new CryptographicException("Hash algorithm \"" + (a + "\" is not supported in FIPS compliance mode."));
            }

            HashAlgorithm v3=new DefaultCryptoProvider().CreateHashAlgorithm(a);

            return v3.ComputeHash(b);
        }


    }
}
