using System;
using MelmeTro;
using System.Collections;
using System.Resources;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Data;
using System.Web;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Implements a client object for the Amazon AWS API.
    /// </summary>
    /// <example>
    /// This client can send requests to the AWS E-Commerce Service.
    /// </example>
    internal sealed class AmazonEcsClient : SignedQueryRequest
    {
        #region Constants
        /// <summary>
        /// Error code passed with service faults reported in the reply, whether thrown or sent
        /// through NotifyCode.
        /// </summary>
        private const int ErrorCodeService = 701;
        private const int ErrorCodeRequest = 702;
        // Endpoint constants
        private const int EndpointUs = 0;
        /// <summary>
        /// Region indices. GetEndpoint selects an endpoint by the value stored through
        /// SetItemCount, not by these constants.
        /// </summary>
        private const int EndpointUk = 1;
        private const int EndpointDe = 2;
        private const int EndpointJp = 3;
        private const int EndpointFr = 4;
        private const int EndpointCa = 5;
        private const string UrlUs = "http://ecs.amazonaws.com/onca/xml";
        private const string UrlUk = "http://ecs.amazonaws.co.uk/onca/xml";
        private const string UrlDe = "http://ecs.amazonaws.de/onca/xml";
        private const string UrlJp = "http://ecs.amazonaws.jp/onca/xml";
        private const string UrlFr = "http://ecs.amazonaws.fr/onca/xml";
        private const string UrlCa = "http://ecs.amazonaws.ca/onca/xml";
        // Web service action constants
        private const string ActionBrowseNodeLookup = "BrowseNodeLookup";
        private const string ActionCartAdd = "CartAdd";
        private const string ActionCartClear = "CartClear";
        private const string ActionCartCreate = "CartCreate";
        private const string ActionCartGet = "CartGet";
        private const string ActionCartModify = "CartModify";
        private const string ActionCustomerContentLookup = "CustomerContentLookup";
        private const string ActionCustomerContentSearch = "CustomerContentSearch";
        private const string ActionHelp = "Help";
        private const string ActionItemLookup = "ItemLookup";
        private const string ActionItemSearch = "ItemSearch";
        private const string ActionListLookup = "ListLookup";
        private const string ActionListSearch = "ListSearch";
        private const string ActionSellerListingLookup = "SellerListingLookup";
        private const string ActionSellerListingSearch = "SellerListingSearch";
        private const string ActionSellerLookup = "SellerLookup";
        private const string ActionSimilarityLookup = "SimilarityLookup";
        private const string ActionTransactionLookup = "TransactionLookup";
        /// <summary>
        /// Operation indices, matched against the value stored through SetItemIndex. The numbers
        /// must stay in step with the cases in GetOperationName.
        /// </summary>
        private const int OperationBrowseNodeLookup = 0;
        private const int OperationCartAdd = 1;
        private const int OperationCartClear = 2;
        private const int OperationCartCreate = 3;
        private const int OperationCartGet = 4;
        private const int OperationCartModify = 5;
        private const int OperationCustomerContentLookup = 6;
        private const int OperationCustomerContentSearch = 7;
        private const int OperationHelp = 8;
        private const int OperationItemLookup = 9;
        private const int OperationItemSearch = 10;
        private const int OperationListLookup = 11;
        private const int OperationListSearch = 12;
        private const int OperationSellerListingLookup = 13;
        private const int OperationSellerListingSearch = 14;
        private const int OperationSellerLookup = 15;
        private const int OperationSimilarityLookup = 16;
        private const int OperationTransactionLookup = 17;
        #endregion

        #region Fields
        private TextBuffer2 associateTag;
        private TextBuffer2 basePath;
        private TextBuffer2 lookupResult;
        /// <summary>
        /// Despite its name, holds the region index set by SetItemCount.
        /// </summary>
        private int serviceIndex;
        /// <summary>
        /// Despite its name, holds the operation index set by SetItemIndex.
        /// </summary>
        private int operationIndex;
        /// <summary>
        /// The 1-based result item currently selected. 0 means none is selected, and the item
        /// readers then return empty results.
        /// </summary>
        private int itemIndex;
        private bool throwOnError;
        #endregion

        #region Properties
        private ProviderInfo.ProviderFields state;
        #endregion
        #region Constructors

        /// <summary>
        /// Keeps owner as the event sink only if it implements IFieldWriter2. Otherwise the event
        /// callbacks do nothing.
        /// </summary>
        public AmazonEcsClient(object owner, object handler) : 
                base(owner, handler)
        {
            this.state = new ProviderInfo.ProviderFields();
            this.state.Container = new ElementList();
            this.associateTag = new TextBuffer2();
            this.basePath = new TextBuffer2();
            this.state.Flags = new TextBuffer2();
            this.lookupResult = new TextBuffer2();
            this.EndpointPath = new TextBuffer2();
            this.state.Handle = null;
            if (owner is IFieldWriter2)
            {
                this.state.Handle = (IFieldWriter2)owner;
            }
            this.state.Provider = new ErrorResponseParser(this);
            try
            {
                // A ConnectionException during the first reset is swallowed, so construction
                // always completes.
                InitializeRequest();
            }
            catch (ConnectionException)
            {
            }
        }
        #endregion
        #region Methods

        public int SetAssociateTag(string value)
        {
            int result = associateTag.Set(value);
            return result;
        }
        public int SetBasePath(string value)
        {
            int result = basePath.Set(value);
            return result;
        }
        public int SetItemCount(int value)
        {
            serviceIndex = value;
            return 0;
        }
        public int SetItemIndex(int value)
        {
            operationIndex = value;
            return 0;
        }
        /// <summary>
        /// Sets the XML path that points to the element to read from.
        /// </summary>
        public int IndexOfApiVersion(string path)
        {
            this.state.Provider.ValidateXPath(path);
            return 0;
        }
        /// <summary>
        /// Selects the result item to read from the XML document.
        /// </summary>
        public int SelectItem(int index)
        {
            int result = 0;
            // The valid range is 1 to GetNodeCount inclusive. With no result items, every index is
            // rejected.
            bool inRange = index >= 1 && !(index > this.GetNodeCount());
            if (!inRange)
            {
                throw (new ConnectionException(SessionBase.CodeAborted, "ItemIndex must be greater than zero and less than or equal to ItemCount."));
            }
            this.itemIndex = index;
            // Maps the item number to a child position after the leading non-item children. For
            // example, if MaxResults is 3, item 1 is child 3 and item 2 is child 4.
            int position = index + MaxResults - 1;
            TextBuffer2 path = new TextBuffer2();
            path.Append("[2]/[");
            path.v(position);
            path.Append("]/");
            // Resets to the root first, so the relative path that follows always starts from the
            // same place.
            this.IndexOfApiVersion("/");
            this.IndexOfApiVersion(path.GetText());
            return result;
        }
        public ElementList ResetRequest()
        {
            return this.state.Container;
        }

        public ElementList SendGetRequest()
        {
            return this.state.Provider.GetCurrentAttributes() as ElementList;
        }
        public ElementList GetRegion()
        {
            return this.state.Provider.Ql() as ElementList;
        }
        public string GetApiVersion()
        {
            return associateTag.GetText();
        }
        public string GetBasePath()
        {
            return basePath.GetText();
        }
        public string IsConnected2()
        {
            return state.Flags.GetText();
        }
        public int GetItemCount()
        {
            return serviceIndex;
        }
        public int CheckInterrupted()
        {
            return operationIndex;
        }
        public string GetCurrentPath()
        {
            return state.Provider.GetLocalValue();
        }
        public string GetItemText()
        {
            return state.Provider.GetNodeLocalName();
        }
        public string AddSignatureParameters()
        {
            return state.Provider.GetNodeNamespace();
        }
        public string GetAttributeName()
        {
            return state.Provider.GetParentPrefix();
        }
        public string GetNodeName()
        {
            return state.Provider.GetNodeKey();
        }
        public string GetNodeValue()
        {
            return state.Provider.GetNodeValue();
        }
        public string GetSelectedText()
        {
            return state.Provider.GetNodeTextCache();
        }
        public int GetNodeCount()
        {
            return this.state.Type;
        }
        public int GetCurrentItemIndex()
        {
            return itemIndex;
        }
        public string GetAsin()
        {
            if (this.itemIndex < 1)
            {
                return "";
            }
            TextBuffer2 asin = new TextBuffer2();
            asin.Set("");
            try
            {
                // Reselects the item before and after reading ASIN, so the cursor ends on the item
                // and not inside it.
                this.SelectItem(this.itemIndex);
                this.state.Provider.ValidateXPath("ASIN/");
                asin.Set(this.state.Provider.GetNodeTextCache());
                this.SelectItem(this.itemIndex);
            }
            catch (ConnectionException)
            {
                // Any lookup failure, including an index out of range, returns an empty string
                // instead of throwing.
                return "";
            }
            return asin.GetText();
        }
        public int CountItems()
        {
            try
            {
                if (this.itemIndex < 1)
                {
                    return 0;
                }
                this.SelectItem(this.itemIndex);
            }
            catch (ConnectionException)
            {
                return 0;
            }
            return this.state.Provider.GetNodeIndex();
        }
        public string GetItemContent()
        {
            try
            {
                if (this.itemIndex < 1)
                {
                    return "";
                }
                this.SelectItem(this.itemIndex);
            }
            catch (ConnectionException)
            {
                return "";
            }
            return this.state.Provider.GetNodeValue();
        }
        public int InitializeRequest()
        {
            // Resets the base request with this version string, then clears every parameter, the
            // region, the operation, the selection and the result counts. throwOnError goes back
            // to true.
            base.IndexOfApiVersion("2011-08-01");
            base.ResetRequest();
            base.AddSignatureParameters();
            ListClearer.ClearList<System.Collections.ArrayList>(state.Container, 'Ƅ', 'Ǘ');
            state.Flags.Set("");
            basePath.Set("");
            state.Provider.SetTextCapture(true);
            this.state.Type = 0;
            itemIndex = 0;
            MaxResults = 0;
            throwOnError = true;
            associateTag.Set("");
            serviceIndex = 0;
            operationIndex = 0;
            return 0;
        }
        public int SelectItemIndex(int index)
        {
            int result = this.SelectItem(index);
            return result;
        }
        /// <summary>
        /// Returns the value of an element from an XML fragment.
        /// </summary>
        public string IndexOfAction(string element)
        {
            string result = "";
            TextBuffer2 path = new TextBuffer2();
            try
            {
                this.SelectItem(itemIndex);
                path.Set(basePath.GetText());
                // A slash is added only when a non-empty base path does not already end in a
                // separator. For example, base "Item" with element "Title" gives "Item/Title".
                bool hasSeparator = basePath.GetLength() <= 0 || basePath.dy("/") || basePath.dy("\\");
                if (!hasSeparator)
                {
                    path.Append("/");
                }
                path.Append(element);
                this.IndexOfApiVersion(path.GetText());
                lookupResult.Set(state.Provider.GetNodeTextCache());
                result = lookupResult.GetText();
            }
            catch (System.Exception)
            {
                result = "";
            }
            // Reselects the item even after a failure, so the cursor stays on the item. This call
            // can still throw if the index is invalid.
            this.SelectItem(itemIndex);
            return result;
        }
        public int AddRequestParameter(string name, string value)
        {
            // The parameter is added only when AddSignedElementId returns nonzero. A result of 0
            // drops it without any error.
            if (((SessionBase)this).AddSignedElementId(name) == 0)
            {
                return 0;
            }
            NameValuePair pair = new NameValuePair();
            pair.SetKey(name);
            pair.SetValue(value);
            SessionHandler.CollectState<System.Collections.ArrayList, object>(state.Container, pair, 933, 960);
            return 0;
        }
        /// <summary>
        /// Retrieves one or more items from the Amazon catalog.
        /// </summary>
        public int ExecuteRequest()
        {
            int result = 0;
            // Adds the signature parameters and sets the endpoint, service, operation and optional
            // associate tag before the caller's parameters are written. The signature is computed
            // over all of them.
            base.AddSignatureParameters();
            IndexOfUrl(GetEndpoint());
            signer.V("Service", "AWSECommerceService");
            signer.V("Operation", GetOperationName());
            if (associateTag.GetLength() > 0)
            {
                signer.V("AssociateTag", associateTag.GetText());
            }
            signer.w(this.state.Container);
            SetStartOffset(0L);
            base.ResetRequest();
            this.state.Provider.Reset();
            this.SendRequestAndHandleErrors();
            // The reply is parsed even after SendRequestAndHandleErrors handled a failure. With
            // throwOnError off, a service error is only reported and processing continues.
            this.state.Provider.AppendXPath(EncodingHelper.DecodePlatformText(GetReceivedBytes()));
            if (state.Provider.HasError())
            {
                TextBuffer2 message = new TextBuffer2();
                message.Set(state.Provider.ReadPrimary());
                message.Append(": ");
                message.Append(state.Provider.ReadSecondary());
                if (throwOnError)
                {
                    throw (new ConnectionException(ErrorCodeService, message.GetText()));
                }
                NotifyCode(ErrorCodeService, message.GetText());
            }
            state.Provider.ValidateXPath("/");
            state.Provider.ValidateXPath("[2]");
            int count = state.Provider.GetNodeIndex();
            int found = 0;
            TextBuffer2 rootName = new TextBuffer2();
            rootName.Set(state.Provider.GetNodeLocalName());
            // Removes the last character of the second child's name to get the item element name;
            // for example, "Items" becomes "Item".
            rootName.bt(rootName.GetLength() - 1);
            for (int i = 1; i <= count; i++)
            {
                TextBuffer2 path = new TextBuffer2();
                path.Append("[2]/[");
                path.v(i);
                path.Append("]");
                state.Provider.ValidateXPath("/");
                state.Provider.ValidateXPath(path.GetText());
                // The first child with that name marks where the items begin. Every child from
                // there to the end counts as an item.
                if (rootName.dn(state.Provider.GetNodeLocalName()))
                {
                    found = i;
                    break;
                }
            }
            if (found != 0)
            {
                // For example, if count is 5 and the first item is child 3, there are 5 + 1 - 3 =
                // 3 items, and item 1 maps to child 3.
                MaxResults = found;
                this.state.Type = count + 1 - MaxResults;
                this.SelectItem(1);
                state.Flags.Set(rootName.GetText());
            }
            else
            {
                // With no matching child, the item count stays 0 and the cursor goes back to the
                // root.
                this.IndexOfApiVersion("/");
            }
            return result;
        }
        protected internal int SendRequestAndHandleErrors()
        {
            int result = 0;
            try
            {
                TextBuffer2 request = new TextBuffer2();
                signer.j(this.GetUrl(), request);
                this.DoGet(request.GetText());
            }
            catch (ConnectionException)
            {
                // After a transport failure, a reply body is parsed for a service error. If there
                // is no body, the original exception is rethrown.
                TextBuffer2 response = new TextBuffer2();
                response.P(GetReceivedBytes());
                if (response.GetLength() != 0)
                {
                    this.state.Provider.AppendXPath(response.GetText());
                    if (state.Provider.HasError())
                    {
                        TextBuffer2 message = new TextBuffer2();
                        message.Set(state.Provider.ReadPrimary());
                        message.Append(": ");
                        message.Append(state.Provider.ReadSecondary());
                        if (throwOnError)
                        {
                            throw (new ConnectionException(ErrorCodeService, message.GetText()));
                        }
                        NotifyCode(ErrorCodeService, message.GetText());
                    }
                }
                else
                {
                    throw;
                }
            }
            return result;
        }
        public string GetSignedUrl()
        {
            return EncodingHelper.DecodeBytesToText(GetReceivedBytes());
        }
        /// <summary>
        /// Gets the web service endpoint for current request.
        /// </summary>
        private string GetEndpoint()
        {
            // A URL set through the Url property overrides the regional choice.
            if (this.EndpointPath.GetLength() > 0)
            {
                return this.EndpointPath.GetText();
            }
            // Out-of-range region values fall back to the US endpoint.
            switch (this.GetItemCount())
            {
                case 0:
                    return "http://ecs.amazonaws.com/onca/xml";
                case 1:
                    return "http://ecs.amazonaws.co.uk/onca/xml";
                case 2:
                    return "http://ecs.amazonaws.de/onca/xml";
                case 3:
                    return "http://ecs.amazonaws.jp/onca/xml";
                case 4:
                    return "http://ecs.amazonaws.fr/onca/xml";
                case 5:
                    return "http://ecs.amazonaws.ca/onca/xml";
            }
            return "http://ecs.amazonaws.com/onca/xml";
        }
        /// <summary>
        /// Retrieves the AWS ECS operation for the query.
        /// </summary>
        private string GetOperationName()
        {
            string operation;
            switch (this.CheckInterrupted())
            {
                case 0:
                    operation = ActionBrowseNodeLookup;
                    break;
                case 1:
                    operation = ActionCartAdd;
                    break;
                case 2:
                    operation = ActionCartClear;
                    break;
                case 3:
                    operation = ActionCartCreate;
                    break;
                case 4:
                    operation = ActionCartGet;
                    break;
                case 5:
                    operation = ActionCartModify;
                    break;
                case 6:
                    operation = ActionCustomerContentLookup;
                    break;
                case 7:
                    operation = ActionCustomerContentSearch;
                    break;
                case 8:
                    operation = ActionHelp;
                    break;
                case 9:
                    operation = ActionItemLookup;
                    break;
                case 10:
                    operation = ActionItemSearch;
                    break;
                case 11:
                    operation = ActionListLookup;
                    break;
                case 12:
                    operation = ActionListSearch;
                    break;
                case 13:
                    operation = ActionSellerListingLookup;
                    break;
                case 14:
                    operation = ActionSellerListingSearch;
                    break;
                case 15:
                    operation = ActionSellerLookup;
                    break;
                case 16:
                    operation = ActionSimilarityLookup;
                    break;
                case 17:
                    operation = ActionTransactionLookup;
                    break;
                // Unknown operation values fall back to BrowseNodeLookup, so the request is still
                // sent.
                default:
                    operation = ActionBrowseNodeLookup;
                    break;
            }
            return operation;
        }
        #endregion
        #region Protected Methods
#pragma warning disable 108

        /// <summary>
        /// Handles the properties this class defines; other names go to the base class. When
        /// option.IsValueRequest() is true, the current value is returned as text; otherwise the option's value
        /// is applied and an empty string is returned.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("CacheContent"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.state.Provider.IsTextCapture(), 555, 550) as string;
                }
                this.state.Provider.SetTextCapture(option.AsBool());
            }
            else if (option.Is("ResolveXPathOnSet"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.state.Provider.GetResolveOnSet(), 486, 491) as string;
                }
                this.state.Provider.SetResolveOnSet(option.AsBool());
            }
            else if (option.Is("ThrowExceptionOnError"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.throwOnError, 572, 561) as string;
                }
                this.throwOnError = option.AsBool();
            }
            else if (option.Is("Url"))
            {
                if (option.IsValueRequest())
                {
                    return EndpointPath.GetText();
                }
                EndpointPath.Set(option.AsRawText());
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }
        public override void OnMessage(int code, string text)
        {
            if (this.state.Handle != null)
            {
                this.state.Handle.SetFieldText(code, text);
            }
        }
        public override void OnMessageReceived(string name, int index, string value, string extra)
        {
            if (this.state.Handle != null)
            {
                this.state.Handle.WriteIndexedValue(name, index, value);
            }
        }
        public override void OnClosed(int code, string text)
        {
            base.OnClosed(code, text);
            if (this.state.Handle != null)
            {
                this.state.Handle.SetCodeText(code, text);
            }
        }
        public override void OnHeader(string name, string value)
        {
            // Property events are not forwarded once the session has recorded an error.
            bool skip = this.state.Handle == null || ((SessionBase)this).lastError != null;
            if (!skip)
            {
                this.state.Handle.SetLabelText(name, value);
            }
        }
        public override void OnStatus(string name, int index, string value)
        {
            if (this.state.Handle != null)
            {
                this.state.Handle.WriteNumberedValue(name, index, value);
            }
        }
        public void NotifyCode(int code, string text)
        {
            if (this.state.Handle != null)
            {
                this.state.Handle.SetNumberText(code, text);
            }
        }
#pragma warning restore 108
        #endregion

        #region Private Methods
        internal static int DecodeChars<T0>(T0 encoding, byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex, int first, short second) where T0: System.Text.Encoding
        {
            return encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }
        #endregion
    }

}
