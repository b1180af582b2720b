/*
 * Builds SimpleDB actions (list, create and delete domains; put, batch put, get and delete
 * attributes; and select), sends them, and turns the responses into lists and listener callbacks.
 * Each action method calls AddSignatureParameters, passes an Action name and its other name/value
 * pairs to signer.V, calls base.SendGetRequest and ends with ReadResponseMetadata. ListDomains,
 * GetAttributes and SelectItems also walk their results through cache. State shared between calls
 * is the domain name in settings.Suffix, the next-token text in QueryPrefix, the attribute list in
 * settings.Body, the Select item list in items and the domain names in AllowedHosts. GetHttpMethod
 * resets all of this, and UpdateUrl rebuilds the endpoint whenever the secure flag or the region
 * changes.
 */
using System;
using System.Collections;

namespace QuadeRix {
    /// <summary>
    /// SimpleDB request client.
	/// </summary>
    internal sealed class SdbRequest : SignedQueryRequest {
        /// <summary>
        /// Endpoints that UpdateUrl uses when no region is set; the secure flag picks between them.
        /// </summary>
        private const string HttpUrl = "http://sdb.amazonaws.com/";
        private const string HttpsUrl = "https://sdb.amazonaws.com/";

        // items
        private ElementList items;

        private TextBuffer2 region;
        private TextBuffer2 auxText;
        /// <summary>
        /// Limit passed as MaxNumberOfDomains in ListDomains; GetHttpMethod sets it to 100 and
        /// ApplyConfigProperty can read or change it.
        /// </summary>
        private int maxDomains;
        
        /// <summary>
        /// Holds the secure flag (IsOptional), the domain name (Suffix), the attribute list (Body),
        /// the Prefix text and the listener (Marker).
        /// </summary>
        private SignedInfoCodec.SignedBlockState settings;

		// constructor
		public SdbRequest(object owner, object context) : base(owner, context) {
            // set to default settings
            settings = new SignedInfoCodec.SignedBlockState();
            items = new ElementList();
			settings.Body = new ElementList();
            AllowedHosts = new string[0];
            region = new TextBuffer2();
            auxText = new TextBuffer2();
            settings.Prefix = new TextBuffer2();
            settings.Suffix = new TextBuffer2();
            QueryPrefix = new TextBuffer2();
            settings.Marker = null;
            
            // Only an owner that implements IFileStatusReporter becomes the listener; otherwise
            // Marker stays null and each Notify method and OnError skip the callback.
            if (owner is IFileStatusReporter)
                settings.Marker = (IFileStatusReporter)owner;

			// hasListener and HasBody are set before GetHttpMethod runs, and GetHttpMethod sets
			// HasBody to false again along with the other defaults. A ConnectionException from
			// that setup is caught, so construction still completes.
			hasListener = true;
            HasBody = false;

	        // constructor setup...
            try { GetHttpMethod(); } 
            catch (ConnectionException) { }
		}
        // end constructor
        
        // setting values
        public void SetRequestValue(string value) {
            try
            {    
            settings.Prefix.Set(value);
            
            }
            catch(Exception) {}
        }

        /// <summary>
        /// Stores value as the next token (QueryPrefix) that ListDomains and SelectItems send and
        /// GetNextToken returns; the result is whatever QueryPrefix.Set returns.
        /// </summary>
        public int CountParams(string value) {
            int retval = QueryPrefix.Set(value);
            return retval;
        }

        public int AppendAuxText(string value) {
            int retval = auxText.Set(value);
            return retval;
        }

        /// <summary>
        /// Sets the domain name that the create, delete and attribute actions send as DomainName.
        /// </summary>
        public int AppendDomainName(string value) {
            int retval = settings.Suffix.Set(value);
            return retval;
        }
        
        /// <summary>
        /// Always returns 0; true selects the https form of the endpoint through UpdateUrl.
        /// </summary>
        public int SetSecure3(bool value) {
            int retval = 0;
            
            settings.IsOptional = value;
            UpdateUrl();
            return retval;
        }
        
        // getting values
        public string CheckInterrupted() {
            string retval = (settings.Prefix.GetText() as string);
            return retval;
        }
        
        public string GetAuxText() {
            string retval = (auxText.GetText() as string);
            return retval;
        }
        
        public string GetDomainName() {
            string retval = (settings.Suffix.GetText() as string);
            return retval;
        }
        
        /// <summary>
        /// Returns the secure flag set by SetSecure3.
        /// </summary>
        public bool GetApiVersion() {
            bool retval = settings.IsOptional;
            return retval;
        }
        
        /// <summary>
        /// Returns HasBody, which both the constructor and GetHttpMethod set to false.
        /// </summary>
        public bool GetPath() {
            bool retval = HasBody;
            return retval;
        }
        
        public string GetNextToken() {
            string retval = (string)QueryPrefix.GetText();
            
            return retval;
        }
        
        public void SetItems(ElementList value) {
            settings.Body = value;
        }
        
        /// <summary>
        /// Only returns the attribute list; the action methods send through base.SendGetRequest
        /// instead.
        /// </summary>
        public ElementList SendGetRequest() {
            ElementList retval = settings.Body;
            
            return retval;
        }
        
        public ElementList GetSavedItems() {
            ElementList retval = items;
            return retval;
        }
        
        /// <summary>
        /// Returns the domain-name array itself, so writes into it change what GetValue reads.
        /// </summary>
        public string[] GetValues() {
            string[] retval = AllowedHosts;
            return retval;
        }

        // position based lookup
        internal int GetSecretKey()        {
            // Number of domain names currently held; ListDomains uses it as the slot for the next
            // name.
            int retval = AllowedHosts.Length;
            
            return retval;
        }
        
        internal string GetValue(int index)        {
            string retval = AllowedHosts[index];
            
            return retval;
        }
                
        /// <summary>
        /// Returns -1 for an index outside 0 to length-1 and 0 otherwise, so an empty array rejects
        /// every index.
        /// </summary>
        internal int CheckIndex(int index)        {
            int retval = (index < 0 || index >= GetSecretKey()) ? -1 : 0;
            return retval;
        }

        /// <summary>
        /// Replaces the array with one of exactly size slots and keeps the first min(old length,
        /// size) names. Growing from 3 to 4 keeps all three and leaves slot 3 null. Always returns
        /// 0.
        /// </summary>
        internal int ResizeValues(int size)        {
            string[] values = new string[size];
            
            if (AllowedHosts != null)            {
                Array.Copy(AllowedHosts, values, Math.Min(AllowedHosts.Length, size));
            }
            
            AllowedHosts = values;
            
            int retval = 0;
            
            return retval;
        }

        /// <summary>
        /// Returns -1 and leaves the array as it is when CheckIndex rejects the index, so the array
        /// must be resized first.
        /// </summary>
        internal int SetValue(int index,
                       string value)        {
            int retval;
            
            if (CheckIndex(index) != 0)            {
                retval = -1;
            }            
            else            {
                AllowedHosts[index] = value;
                
                retval = 0;
            }

            return retval;
        }
                
        // region
        public void SetRegion2(string value) {
            // Storing the region also rebuilds the endpoint, and both this method and SetSecure3
            // call UpdateUrl, which reads both values, so their order does not matter.
            region.Set(value);

            UpdateUrl();
        }
        
        /// <summary>
        /// Resets the request to its defaults: no region, the secure endpoint, the API version, and
        /// the error Code and Message paths passed to IndexOfAction and IndexOfEndpoint. It also
        /// empties the attribute, domain-name and item lists and sets HasBody to false and
        /// maxDomains to 100. The region is reset before SetSecure3 so that UpdateUrl takes the
        /// fixed https address. Always returns 0.
        /// </summary>
        public int GetHttpMethod()        {
            region.Reset();
            
            SetSecure3(true);
            
            IndexOfApiVersion("2009-04-15");

            // errors
            IndexOfAction("/Response/Errors/Error/Code");
            IndexOfEndpoint("/Response/Errors/Error/Message");
            
            ResetRequest();

            AddSignatureParameters();

            ListClearer.ClearList<ArrayList>(settings.Body, '˨', 'ʻ');

            ResizeValues(0);

            ListClearer.ClearList<ArrayList>(items, 'ǡ', 'Ʋ');

            HasBody = false;
            
            maxDomains = 100;
            
            int retval = 0;
            
            return retval;
        }

		// action methods	
		public int ListDomains() {
            int retval = 0;
            
            AddSignatureParameters();
            
            signer.V("Action", "ListDomains");
            
            // A token left by an earlier call is sent, so the listing continues from it.
            if (QueryPrefix.GetLength() > 0)            {
                signer.V("NextToken", (string)QueryPrefix.GetText());
            }
            
            TextBuffer2 maxText = new TextBuffer2();
            (maxText as TextBuffer2).v(maxDomains);
            
            signer.V("MaxNumberOfDomains", (maxText as TextBuffer2).GetText());
            
            base.SendGetRequest();
            
            // The old token is cleared after sending, so QueryPrefix is non-empty afterwards only
            // if the response holds a NextToken child.
            QueryPrefix.Reset();
            
            cache.wf("/ListDomainsResponse/ListDomainsResult");

            TextBuffer2 xpath = new TextBuffer2();
            
            ResizeValues(0);
            
            int dropcnt = cache.Od();
            
            // Children are walked by index i from 1 up to cache.Od(), each path built from "[",
            // v(i) and "]", with cache.wf("../") called after each one.
            for (int i = 1; i <= dropcnt; i++)
            {
            ((TextBuffer2)xpath).Set("[");
            (xpath as TextBuffer2).v(i);
            (xpath as TextBuffer2).Append("]");
            
            cache.wf((xpath as TextBuffer2).GetText());
            
            // A NextToken child replaces QueryPrefix, a DomainName child is appended to the array
            // and reported to the listener, and any other child is passed over.
            if (CompareOrdinal("NextToken", cache.OQ()) == 0)
            {
            QueryPrefix.Set(cache.Os());
            }
            else
            if (CompareOrdinal("DomainName", cache.OQ()) == 0)
            {
            // Appending grows the array by one and writes into the new last slot: with 2 names,
            // ResizeValues(3) is followed by SetValue(2, ...).
            int outcnt = GetSecretKey();

            ResizeValues(outcnt + 1);

            SetValue(outcnt, cache.Os());
            
            NotifyDomain(cache.Os());
            }
            cache.wf("../");
            }
            
            // Reads RequestId and BoxUsage under the ListDomainsResponse root.
            ReadResponseMetadata("ListDomainsResponse");
            
        return retval;
        }
        
        public int DeleteDomain() {
            int retval = 0;
                        
            AddSignatureParameters();
            
            // Throws ConnectionException 601 before anything is sent when dn("") on the domain
            // name is true.
            if (settings.Suffix.dn("") == true)            {
            throw new ConnectionException(601, "You must set the DomainName property before attempting to delete a Domain.");
            }
            
            signer.V("Action", "DeleteDomain");
            
            signer.V("DomainName", settings.Suffix.GetText());
                                    
            base.SendGetRequest();

            ReadResponseMetadata("DeleteDomainResponse");
            
            return retval;
        }

        public int CreateDomain() {
            int retval = 0;
                        
            AddSignatureParameters();
            
            // Same check and error code as DeleteDomain; only the message and the Action differ.
            if (settings.Suffix.dn("") == true)            {
            throw new ConnectionException(601, "You must set the DomainName property before attempting to create a Domain.");
            }
            
            signer.V("Action", "CreateDomain");
            
            signer.V("DomainName", settings.Suffix.GetText());
            
            base.SendGetRequest();

            ReadResponseMetadata("CreateDomainResponse");
            
            return retval;
        }

        /// <summary>
        /// Sends each attribute in settings.Body with keys built from "Attribute.", v(i) for an
        /// index i that starts at 0, and ".Name" or ".Value". A ".Replace" key with "true" is added
        /// only for attributes whose replace flag is set.
        /// </summary>
        public int PutAttributes(string itemName) {
            int retval = 0;
                        
            AddSignatureParameters();
            
            if (settings.Suffix.dn("") == true)            {
            throw new ConnectionException(601, "You must set the DomainName property before attempting to put attributes.");
            }
            
            signer.V("Action", "PutAttributes");
            
            signer.V("ItemName", itemName);

            signer.V("DomainName", settings.Suffix.GetText());

            for (int i = 0; i < settings.Body.GetCount(); i++)
            {
            TextBuffer2 skey = new TextBuffer2();

            (skey as TextBuffer2).Set("Attribute.");
            (skey as TextBuffer2).v(i);
            (skey as TextBuffer2).Append(".Name");

            SdbAttribute sobj = (SdbAttribute)settings.Body.GetItem(i);
            signer.V((skey as TextBuffer2).GetText(), sobj.GetName());

            (skey as TextBuffer2).Set("Attribute.");
            (skey as TextBuffer2).v(i);
            (skey as TextBuffer2).Append(".Value");

            signer.V((skey as TextBuffer2).GetText(), sobj.GetValue());

            if (sobj.IsReplace() == true)
            {
            ((TextBuffer2)skey).Set("Attribute.");
            (skey as TextBuffer2).v(i);
            (skey as TextBuffer2).Append(".Replace");
            
            signer.V((skey as TextBuffer2).GetText(), "true");
            }
            }
            
            base.SendGetRequest();

            ReadResponseMetadata("PutAttributesResponse");

            return retval;
        }
        
        /// <summary>
        /// Sends each SdbItem in items. Each item gets a key built from "Item.", v(i) and
        /// ".ItemName". Each of its attributes gets keys from "Item.", v(i), ".Attribute." and
        /// v(j), followed by ".Name", ".Value" and, when replace is set, ".Replace".
        /// </summary>
        public int BatchPutAttributes() {
            int retval = 0;
                        
            AddSignatureParameters();
            
            if (settings.Suffix.dn("") == true)            {
            throw new ConnectionException(601, "You must set the DomainName property before attempting to put attributes.");
            }
            
            signer.V("Action", "BatchPutAttributes");
            
            signer.V("DomainName", settings.Suffix.GetText());

            for (int i = 0; i < items.GetCount(); i++)
            {
            SdbItem rec = (SdbItem)items.GetItem(i);

            TextBuffer2 skey = new TextBuffer2();

            (skey as TextBuffer2).Set("Item.");
            (skey as TextBuffer2).v(i);

            ((TextBuffer2)skey).Append(".ItemName");
            signer.V((skey as TextBuffer2).GetText(), rec.GetItemName());

            for (int j = 0; j < rec.CountAttributes(); j++)
            {
            TextBuffer2 tkey = new TextBuffer2();
            TextBuffer2 namekey = new TextBuffer2();
            TextBuffer2 valuekey = new TextBuffer2();

            // Each item's cursor is moved to attribute j to read it, so after the call every item
            // that has attributes is left with its index on its last attribute.
            rec.SetIndex(j);

            (tkey as TextBuffer2).Set("Item.");
            (tkey as TextBuffer2).v(i);
            
            ((TextBuffer2)tkey).Append(".Attribute.");
            (tkey as TextBuffer2).v(j);

            ((TextBuffer2)namekey).Set((tkey as TextBuffer2).GetText());
            ((TextBuffer2)namekey).Append(".Name");

            signer.V((namekey as TextBuffer2).GetText(), rec.GetCurrentName());

            ((TextBuffer2)valuekey).Set((tkey as TextBuffer2).GetText());
            (valuekey as TextBuffer2).Append(".Value");

            signer.V((valuekey as TextBuffer2).GetText(), rec.GetCurrentValue());

            // tkey is not used again in this pass, so ".Replace" is appended to it directly.
            if (rec.IsCurrentReplace() == true)            {
                ((TextBuffer2)tkey).Append(".Replace");
                signer.V((tkey as TextBuffer2).GetText(), "true");
            }
            }
            }
            
            base.SendGetRequest();

            ReadResponseMetadata("BatchPutAttributesResponse");

            return retval;
        }

        /// <summary>
        /// Unlike the other attribute actions, the domain check here tests GetLength() &lt;= 0.
        /// </summary>
        public int GetAttributes(string itemName) {
            int retval = 0;
            
            AddSignatureParameters();
            
            if (settings.Suffix.GetLength() <= 0)
            {
            throw new ConnectionException(601, "You must set the DomainName property before attempting to get attributes.");
            }
            
            signer.V("Action", "GetAttributes");
            
            signer.V("DomainName", settings.Suffix.GetText());

            signer.V("ItemName", itemName);
            
            base.SendGetRequest();
            
            cache.wf("/GetAttributesResponse/GetAttributesResult");
            
            int dropcnt = cache.Od();
            
            TextBuffer2 xpath = new TextBuffer2();
            TextBuffer2 xn = new TextBuffer2();
            TextBuffer2 xv = new TextBuffer2();
            
            // settings.Body is cleared before it is filled, so after the call it holds only this
            // item's attributes, in response order.
            ListClearer.ClearList<ArrayList>(settings.Body, 'À', '\u0093');
            
            // Each child i is read through absolute paths ending in "]/Name" and "]/Value", so the
            // position left by the previous child plays no part.
            for (int i = 1; i <= dropcnt; i++)
            {
            (xpath as TextBuffer2).Set("/GetAttributesResponse/GetAttributesResult/[");
            (xpath as TextBuffer2).v(i);
            (xpath as TextBuffer2).Append("]/Name");

            cache.wf((xpath as TextBuffer2).GetText());

            ((TextBuffer2)xn).Set(cache.Os());

            (xpath as TextBuffer2).Set("/GetAttributesResponse/GetAttributesResult/[");
            (xpath as TextBuffer2).v(i);
            (xpath as TextBuffer2).Append("]/Value");

            cache.wf((xpath as TextBuffer2).GetText());

            ((TextBuffer2)xv).Set(cache.Os());

            // The new attribute keeps its replace flag false; only the name and value come from
            // the response.
            SdbAttribute sp = new SdbAttribute();
            
            sp.SetName((xn as TextBuffer2).GetText());
            sp.SetValue((xv as TextBuffer2).GetText());
            
            SessionHandler.CollectState<ArrayList, object>(settings.Body, sp, 790, 883);
            
            NotifyAttribute(itemName, (xn as TextBuffer2).GetText(), (xv as TextBuffer2).GetText());
            }
            
            ReadResponseMetadata("GetAttributesResponse");

            return retval;
        }

        /// <summary>
        /// Uses settings.Body as the attribute list. A name or value is included only when
        /// AddSignedElementId returns more than 0 for it, so an attribute can be sent with its name
        /// and without its value.
        /// </summary>
        public int DeleteAttributes(string itemName) {
            int retval = 0;
            
            AddSignatureParameters();

            if (settings.Suffix.dn("") == true)            {
            throw new ConnectionException(601, "You must set the DomainName property before attempting to delete attributes.");
            }
            
            signer.V("Action", "DeleteAttributes");
            
            signer.V("DomainName", settings.Suffix.GetText());

            signer.V("ItemName", itemName);

            for (int i = 0; i < settings.Body.GetCount(); i++)
            {
            TextBuffer2 skey = new TextBuffer2();
            ICloneable sv = (SdbAttribute)settings.Body.GetItem(i);

            if (((SessionBase)this).AddSignedElementId((sv as SdbAttribute).GetName()) > 0)            {
                (skey as TextBuffer2).Set("Attribute.");
                (skey as TextBuffer2).v(i);
                
                ((TextBuffer2)skey).Append(".Name");
                signer.V((skey as TextBuffer2).GetText(), (sv as SdbAttribute).GetName());
            }
            
            if (((SessionBase)this).AddSignedElementId((sv as SdbAttribute).GetValue()) > 0)
            {
                (skey as TextBuffer2).Set("Attribute.");
                (skey as TextBuffer2).v(i);
                
                ((TextBuffer2)skey).Append(".Value");
                signer.V((skey as TextBuffer2).GetText(), (sv as SdbAttribute).GetValue());
            }
            }
            
            base.SendGetRequest();

            ReadResponseMetadata("DeleteAttributesResponse");
            
            return retval;
        }
        
        /// <summary>
        /// Runs a select expression and rebuilds items from the result. Any token held in
        /// QueryPrefix is sent along, and QueryPrefix is shared with ListDomains and CountParams.
        /// </summary>
        public int SelectItems(string expression) {
            int retval = 0;
            
            AddSignatureParameters();
            
            signer.V("Action", "Select");
            
            signer.V("SelectExpression", expression);

            // items is cleared before sending, so it is already empty if the send fails.
            ListClearer.ClearList<ArrayList>(items, 'ϼ', 'ί');
            
            if (QueryPrefix.GetLength() > 0)            {
                signer.V("NextToken", (string)QueryPrefix.GetText());
            }
            
            base.SendGetRequest();
            
            TextBuffer2 xpath = new TextBuffer2();
            
            QueryPrefix.Reset();
            
            cache.wf("/SelectResponse/SelectResult");
            
            int dropcnt = cache.Od();
            
            for (int i = 1; i <= dropcnt; i++)
            {
            (xpath as TextBuffer2).Set("[");
            (xpath as TextBuffer2).v(i);
            (xpath as TextBuffer2).Append("]");
            
            cache.wf((xpath as TextBuffer2).GetText());

            if (CompareOrdinal("NextToken", cache.OQ()) == 0)            {
            QueryPrefix.Set(cache.Os());
            }
            else
            if (CompareOrdinal("Item", cache.OQ()) == 0)
            {
            TextBuffer2 pathitem = new TextBuffer2();

            // For an Item child, its Name gives a new SdbItem, which is added to items and
            // reported before its attributes are read.
            cache.wf("Name");

            (pathitem as TextBuffer2).Set(cache.Os());

            SdbItem nrec = new SdbItem();
            
            nrec.SetItemName((pathitem as TextBuffer2).GetText());

            SessionHandler.CollectState<ArrayList, object>(items, nrec, 232, 141);

            NotifyItem((pathitem as TextBuffer2).GetText());

            // Attributes are walked with paths built from "../Attribute[", v(j) and "]" for j from
            // 1, until cache.wt returns false. Each pass ends with cache.wf("..") before the next
            // j.
            for (int j = 1; ; j++)
            {
            (xpath as TextBuffer2).Set("../Attribute[");
            (xpath as TextBuffer2).v(j);
            (xpath as TextBuffer2).Append("]");

            if (cache.wt((xpath as TextBuffer2).GetText()) == false)            {
                break;
            }

            TextBuffer2 pathname = new TextBuffer2();
            TextBuffer2 pathval = new TextBuffer2();

            (xpath as TextBuffer2).Append("/Name");
            cache.wf((xpath as TextBuffer2).GetText());

            ((TextBuffer2)pathname).Set(cache.Os());

            cache.wf("../Value");

            (pathval as TextBuffer2).Set(cache.Os());

            NotifyAttribute((pathitem as TextBuffer2).GetText(), (pathname as TextBuffer2).GetText(), (pathval as TextBuffer2).GetText());

            cache.wf("..");

            // The attribute goes to the last entry in items, the item just created, through
            // AppendAttribute, which leaves its replace flag false.
            SdbItem rec = (SdbItem)items.GetLast();
            rec.AppendAttribute();
            
            ((SdbItem)rec).SetCurrentName((pathname as TextBuffer2).GetText());
            (rec as SdbItem).SetCurrentValue((pathval as TextBuffer2).GetText());
            }
            }
            
            cache.wf("..");
            cache.wf("..");
            }
            
            ReadResponseMetadata("SelectResponse");

            return retval;
        }
        
        /// <summary>
        /// Clears only the attribute list in settings.Body; the Select results in items stay as
        /// they are.
        /// </summary>
        public int ClearItems() {
            ListClearer.ClearList<ArrayList>(settings.Body, 'ȕ', 'Ɇ');
            
            int retval = 0;
            return retval;
        }

        // metadata
        private int ReadResponseMetadata(string action) {
            // Builds "/" + action + "/ResponseMetadata/RequestId", for example
            // "/SelectResponse/ResponseMetadata/RequestId". BoxUsage is read only when that path
            // passes cache.wt, and the listener is told only when dn("") is false for both texts.
            // Always returns 0.
            int retval = 0;
            
            object rid = new TextBuffer2();
            object bu = new TextBuffer2();
            object m = new TextBuffer2();
            
            ((TextBuffer2)m).Set("/");
            (m as TextBuffer2).Append(action);
            (m as TextBuffer2).Append("/ResponseMetadata/RequestId");
            if (cache.wt((m as TextBuffer2).GetText()) == true)
            {
            cache.wf((m as TextBuffer2).GetText());
            (rid as TextBuffer2).Set(cache.Os());

            (m as TextBuffer2).Set("/");
            ((TextBuffer2)m).Append(action);
            ((TextBuffer2)m).Append("/ResponseMetadata/BoxUsage");
            if (cache.wt((m as TextBuffer2).GetText()) == true)
            {
            cache.wf((m as TextBuffer2).GetText());
            ((TextBuffer2)bu).Set(cache.Os());
            }
            
            if (((TextBuffer2)rid).dn("") == false && (bu as TextBuffer2).dn("") == false)
            {
            NotifyResponseMetadata((rid as TextBuffer2).GetText(), (bu as TextBuffer2).GetText());
            }
            }
             
            return retval;
        }

        /// <summary>
        /// With no region, the fixed address for the secure flag is used. Otherwise the host is
        /// built from "sdb.", the region text and ".amazonaws.com/" after the chosen scheme.
        /// </summary>
        private void UpdateUrl() {
            if (region.GetLength() == 0)
            {
            IndexOfUrl(settings.IsOptional ? HttpsUrl : HttpUrl);
            }
            else
            {
            TextBuffer2 t = new TextBuffer2();

            ((TextBuffer2)t).Set(settings.IsOptional ? "https://sdb." : "http://sdb.");
            ((TextBuffer2)t).Append(region.GetText());
            ((TextBuffer2)t).Append(".amazonaws.com/");

            IndexOfUrl((t as TextBuffer2).GetText());
            }
        }
		
        // property handler
        protected internal override string ApplyConfigProperty(OptionSet option) {
            // When IsValueRequest() is true, the option value is read back; otherwise it is written.
            if (option.Is("MaxNumberOfDomains") == true)            {
                // Reading returns maxDomains as text through Profile.ToStringOf; writing stores
                // option.AsInt() and falls through to the empty-string return.
                if (option.IsValueRequest() == true)                {
                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", maxDomains, 299, 294);
                }
                
                maxDomains = option.AsInt();
            }            
            else
            if (option.Is("Url") == true)            {
                // The URL is not read back here, and a written URL lasts only until SetSecure3,
                // SetRegion2 or GetHttpMethod runs UpdateUrl again.
                if (option.IsValueRequest() == true)                {
                return "";
                }
                
                IndexOfUrl(option.AsRawText());
            }
            else
            if (option.Is("Region") == true)            {
                if (option.IsValueRequest() == true)                {
                return region.GetText();
                }
                
                // Goes through SetRegion2 so the endpoint is rebuilt with the new region.
                SetRegion2(option.AsRawText());
            }            
            else
            if (option.Is("BatchPutAttributes") == true)
            {
                // Sends a batch put only when IsValueRequest() is true; the handler returns an empty string
                // either way.
                if (option.IsValueRequest() == true)
                {
                BatchPutAttributes();
                }
            }
            else
            if (option.Is("Items.AttrReplace") == true)
            {
                // option.AsIndex() picks the item, and the attribute read or written is the one at
                // that item's current cursor, so the cursor must be placed beforehand.
                object im = (SdbItem)items.GetItem(option.AsIndex());

                if (option.IsValueRequest() == true)
                {
                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ((SdbItem)im).IsCurrentReplace(), 24, 21);
                }
                
                ((SdbItem)im).SetCurrentReplace(option.AsBool());
            }
            else
            {
                // Options not named above are handled by the base class.
                return base.ApplyConfigProperty(option); 
            }
            
            return "";
        }

        // listener notifications
        private void NotifyDomain(string domainName) {
            // Reports each domain name from ListDomains through NotifyStatus.
            if (settings.Marker != null)            {
                settings.Marker.NotifyStatus(domainName);
            }
        }

        private void NotifyAttribute(string itemName,
                       string attributeName,
                       string attributeValue) {
            if (settings.Marker != null)            {
                // Called by both GetAttributes and SelectItems with the item name, attribute name
                // and value.
                settings.Marker.NotifyMessage(itemName, attributeName, attributeValue);
            }
        }

        private void NotifyItem(string itemName) {
            if (settings.Marker != null)            {
                // Items read by SelectItems are reported through NotifyWarning.
                settings.Marker.NotifyWarning(itemName);
            }
        }

        private void NotifyResponseMetadata(string requestId,
                       string boxUsage) {
            if (settings.Marker != null)            {
                settings.Marker.NotifyProgress(requestId, boxUsage);
            }
        }
        
        public override void OnError(int code,
                               string message) {
            // The base handler runs first, then the listener gets the same code and message.
            base.OnError(code, message);
            
            if (settings.Marker != null)            {
                settings.Marker.NotifyCode(code, message);
            }
        }

        /// <summary>
        /// Plain holder whose fields keep their default values until code outside this class sets
        /// them.
        /// </summary>
        internal sealed class TransactionState {
            internal System.Data.IsolationLevel Isolation;
            internal bool Enabled;

            internal TransactionState() {
            }
        }
    }
}
