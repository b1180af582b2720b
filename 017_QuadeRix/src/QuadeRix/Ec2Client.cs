using System;
using QuadeRix;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Client for the signed query API of the virtual-machine service. Each action starts with
	/// AddSignatureParameters, adds its own parameters, sends one GET request and then reads the
	/// XML answer by path. Result rows go to the owner, but only when the owner implements
	/// IRecordWriter2.
	/// </summary>
	internal sealed class Ec2Client: SignedQueryRequest
	{
        private const int E_KEY_PAIR_CREATE = 604;
        private const int E_SECURITY_GROUP_CREATE = 605;
        private const int E_KEY_PAIR_DELETE = 606;
        private const int E_SECURITY_GROUP_DELETE = 607;
        private const int E_IMAGE_DEREGISTER = 608;
        private const int E_EC2_URL_EMPTY = 609;

        private const int E_INSTANCE_PUBLIC_IP_ADDRESS = 610;

        private const int E_EC2_AVAILABILITY_EMPTY = 611;
        private const int E_INSTANCE_RELEASE = 612;
        private const int E_RUN_INSTANCE_NETWORK = 613;

        private const string STR_EC2_URL = "http://ec2.amazonaws.com/";
        private const string STR_HTTPS_EC2_URL = "https://ec2.amazonaws.com/";

        private const int H_EC2_URL = 0; //amazonaws.com

        private const int H_EC2_USEAST1 = 1; //us-east-1
        private const int H_EC2_USWEST2 = 2; //us-west-2
        private const int H_EC2_USWEST1 = 3; //us-west-1

        private const int H_EC2_EUWEST1 = 4; //eu-west-1

        private const int H_EC2_APSOUTHEAST1 = 5; //ap-southeast-1
        private const int H_EC2_APNORTHEAST1 = 6; //ap-northeast-1

        private const int H_EC2_SAEAST1 = 7; //sa-east-1

        private TextBuffer2 CIDRServiceValue;
        private TextBuffer2 protocolServiceValue;
        private StringList tagKeys;
        private StringList tagValues;

        private int portServiceValue;
        private bool useHTTPSServiceValue;
        private OwnerType.ClientState clientState;
        public Ec2Client(object owner, object context) : base(owner, context)
        {
            ExcludedParams = new string[0];
            string[] groupNames = {};

            this.clientState.s = groupNames;

            this.clientState.I = new TextBuffer2();
            this.clientState.b = new TextBuffer2();

            this.CanonicalRequest = new TextBuffer2();

            this.PayloadBuffer = new TextBuffer2();

            this.HostName = new TextBuffer2();

            this.clientState.y = new TextBuffer2();

            this.clientState.L = new TextBuffer2();
            this.clientState.M = new TextBuffer2();
            this.ServiceName = new TextBuffer2();
            this.CIDRServiceValue = new TextBuffer2();
            this.protocolServiceValue = new TextBuffer2();
            this.RegionName = new TextBuffer2();
            this.tagKeys = new StringList();
            this.tagValues = new StringList();
            this.clientState.r = (IRecordWriter2)null;

            // When the owner is not a record writer, every Record method and OnResult forwarding
            // does nothing.
            if (owner is IRecordWriter2)
            {
                this.clientState.r = (IRecordWriter2)owner;
            }

            this.hasListener = true;
            this.IsSecureTransport = false;

            // A ConnectionException from Initialize is swallowed, so construction never fails for
            // that reason.
            try
            {
                this.Initialize();
            }
            catch (ConnectionException)
            {
            }
        }
        public new string GetRegion()
        {
            var keyPairFingerprint = this.CanonicalRequest.GetText();
            return (keyPairFingerprint as string);
        }

        public bool IsHttpsEnabled()
        {
            return useHTTPSServiceValue;
        }

        public bool IsRunning()
        {
            return IsSecureTransport;
        }

        public new string GetPath()
        {
            return clientState.b.GetText();
        }

        public string[] GetItems()
        {
        var subnet = ExcludedParams;
            return (subnet as string[]);
        }
        public void SetItems(string[] value)
        {
            ExcludedParams = value;
        }

        internal int GetItemCount()
        {
            int groupCount = ExcludedParams.Length;
            return groupCount;
        }

        internal string GetItem(int index)
        {
            object ret;

            ret = ExcludedParams[index];

            return (string)ret; 
        }

        /// <summary>
        /// The result is -1 when the index is out of range and 0 otherwise.
        /// </summary>
        internal int IsValidItemIndex(int index)
        {
            if ((index < 0 || index >= GetItemCount()))
            {
                return -1;
            }
            return 0; 
        }

        /// <summary>
        /// Resizing replaces the array, so all earlier items are dropped.
        /// </summary>
        internal int ResizeItems(int __size)
        {
            ExcludedParams = new string[__size];
            return 0; 
        }

        internal int SetItem(int index, string value)
        {
            if (IsValidItemIndex(index) != 0)
            {
                return -1;
            }

            ExcludedParams[index] = value;

            return 0; 
        }

        public new string[] SendGetRequest()
        {
            var applicationList = clientState.s; 
            return (applicationList as string[]);
        }
        public void SetGroupNames(string[] value)
        {
            clientState.s = (string[])value;
        }

        internal new int GetApiVersion()
        {
            int groupCount = clientState.s.Length;
            return groupCount;
        }

        internal string GetGroupName(int index)
        {
            object ret;


            ret = clientState.s[index];

            return (string)ret;
        }

        internal int IsValidGroupIndex(int index)
        {

            if ((index < 0 || index >= GetApiVersion()))
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Resizing replaces the array, so earlier group names are dropped. A size of 0 empties the
        /// list.
        /// </summary>
        internal int ResizeGroups(int __size)
        {
            clientState.s = (string[])new string[__size];

            return 0;
        }

        internal int SetGroupName(int index, string value)
        {
            if (IsValidGroupIndex(index) != 0)
            {
                return -1;
            }

            clientState.s[index] = value;

            return 0;
        }

        public void SetAvailabilityZone(string value)
        {
            this.clientState.b.Set(value);
        }

        public void SetRequestXml(string value)
        {
            this.CanonicalRequest.Set(value);
        }

        /// <summary>
        /// Only the stored URL text changes here, and any region host is replaced by the default
        /// one. SetRegion and the Url setting are the places that pass the URL on to SetUrl.
        /// </summary>
        public void SetHttps(bool value)
        {
            this.useHTTPSServiceValue = value;
            if (this.useHTTPSServiceValue)
            {
                this.clientState.I.Set(STR_HTTPS_EC2_URL);
            }
            else
            {
                this.clientState.I.Set(STR_EC2_URL);
            }
        }

        /// <summary>
        /// An unrecognised URL reports 0, the same as the default host. A custom endpoint therefore
        /// reads back as id 0.
        /// </summary>
        public new int GetUrl()
        {

            TextBuffer2 availabilityURL;

            availabilityURL = new TextBuffer2();
            // copying
            availabilityURL.Set(this.clientState.I.GetText());

            // changing
            availabilityURL.z();

            // The default host is checked first. None of the regional hosts contain
            // "ec2.amazonaws.com" right after their own "ec2." prefix, so they still reach their
            // own branch.
            if (availabilityURL.IndexOf("ec2.amazonaws.com") >= 0)
            {
                return H_EC2_URL;
            }

            if (availabilityURL.IndexOf("ec2.us-east-1.amazonaws.com") >= 0)
            {
                return H_EC2_USEAST1;
            }

            if (availabilityURL.IndexOf("ec2.us-west-2.amazonaws.com") >= 0)
            {
                return H_EC2_USWEST2;
            }

            if (availabilityURL.IndexOf("ec2.us-west-1.amazonaws.com") >= 0)
            {
                return H_EC2_USWEST1;
            }

            if (availabilityURL.IndexOf("ec2.eu-west-1.amazonaws.com") >= 0)
            {
                return H_EC2_EUWEST1;
            }

            if (availabilityURL.IndexOf("ec2.ap-southeast-1.amazonaws.com") >= 0)
            {
                return H_EC2_APSOUTHEAST1;
            }

            if (availabilityURL.IndexOf("ec2.ap-northeast-1.amazonaws.com") >= 0)
            {
                return H_EC2_APNORTHEAST1;
            }


            if (availabilityURL.IndexOf("ec2.sa-east-1.amazonaws.com") >= 0)
            {
                return H_EC2_SAEAST1;
            }

            return H_EC2_URL;

        }

        /// <summary>
        /// Ids outside 0 to 7 leave the URL unchanged. The scheme comes from the current HTTPS
        /// setting. SetHttps rewrites the URL to the default host, so call SetRegion after
        /// SetHttps, or the region is lost.
        /// </summary>
        public void SetRegion(int id)
        {
            var ctrlSubStr = "";
            switch (id)
            {
                case H_EC2_URL: ctrlSubStr = "ec2.amazonaws.com"; break;
                case H_EC2_USEAST1: ctrlSubStr = "ec2.us-east-1.amazonaws.com"; break;
                case H_EC2_USWEST2: ctrlSubStr = "ec2.us-west-2.amazonaws.com"; break;
                case H_EC2_USWEST1: ctrlSubStr = "ec2.us-west-1.amazonaws.com"; break;
                case H_EC2_EUWEST1: ctrlSubStr = "ec2.eu-west-1.amazonaws.com"; break;
                case H_EC2_APSOUTHEAST1: ctrlSubStr = "ec2.ap-southeast-1.amazonaws.com"; break;
                case H_EC2_APNORTHEAST1: ctrlSubStr = "ec2.ap-northeast-1.amazonaws.com"; break;
                case H_EC2_SAEAST1: ctrlSubStr = "ec2.sa-east-1.amazonaws.com"; break;
                default: break;
            }

            if (ctrlSubStr != "")
            {
                this.clientState.I.Set((this.useHTTPSServiceValue ? "https://" : "http://"));
                this.clientState.I.Append(ctrlSubStr);
                this.clientState.I.Append("/");

                this.SetUrl(this.clientState.I.GetText());
            }
        }

        /// <summary>
        /// Order matters here: the URL is set and passed to SetUrl before the error paths and
        /// signature parameters are set. The defaults that follow are: plain http, no port range,
        /// terminate rather than stop, launch rather than start, no dry run, and empty tag lists.
        /// </summary>
        public int Initialize()
        {
            this.clientState.I.Set(STR_EC2_URL);

            this.IndexOfApiVersion("2008-02-01");

            this.SetUrl(this.clientState.I.GetText());
            this.IndexOfAction("/Response/Errors/Error/Code");
            this.IndexOfEndpoint("/Response/Errors/Error/Message");
            this.ResetRequest();
            this.AddSignatureParameters();
            this.SetHttps(false);
            // -1 on both ports means no ingress rule will be added by CreateSecurityGroup.
            this.portServiceValue = RetryCount2 = -1;
            this.clientState.h = true;
            this.IsJsonResponse = true;
            this.clientState.e = false;
            this.tagKeys.w();
            this.tagValues.w();
            return 0;
        }

        public int ConfirmProductInstance(string productCode, string instanceId)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "ConfirmProductInstance");
            signer.V("ProductCode", productCode);
            signer.V("InstanceId", instanceId);

            base.SendGetRequest();

            cache.setAnsXmlPath("/ConfirmProductInstanceResponse/result");

            // Anything other than the exact text "true" is a failure and throws.
            if (this.CompareOrdinal(cache.getTagValue(), "true") != 0)
            {
                throw new ConnectionException(E_KEY_PAIR_CREATE, "Could not confirm product instance.");
            }

            return __tmpRetCode;
        }

        public string CreateKeyPair(string keyName)
        {
            this.AddSignatureParameters();

            signer.V("Action", "CreateKeyPair");
            signer.V("KeyName", keyName);

            base.SendGetRequest();

            cache.setAnsXmlPath("/CreateKeyPairResponse/keyMaterial");

            var __ret_obj = cache.getTagValue();
            return (string)__ret_obj;
        }

        public int CreateSecurityGroup(string groupName, string groupDescription)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "CreateSecurityGroup");
            signer.V("GroupName", groupName);
            signer.V("GroupDescription", groupDescription);

            base.SendGetRequest();

            cache.setAnsXmlPath("/CreateSecurityGroupResponse/return");

            if (this.CompareOrdinal(cache.getTagValue(), "true") != 0)
            {
                throw new ConnectionException(E_SECURITY_GROUP_CREATE, "Could not create Security Group");
            }

            // The ingress rule is added only when the protocol, both ports and the CIDR range are
            // all set. Initialize leaves both ports at -1, so by default only the group is
            // created. With "tcp", "22-22" and a range, one extra AuthorizeSecurityGroupIngress
            // request follows, using FromPort 22 and ToPort 22. Its answer is not checked.
            if (!(this.protocolServiceValue.dn("") || this.portServiceValue < 0 || this.RetryCount2 < 0 || this.CIDRServiceValue.dn("")))
            {
                TextBuffer2 startPort;
                TextBuffer2 toPort;

                startPort = new TextBuffer2();
                toPort = new TextBuffer2();

                startPort.v(this.portServiceValue);
                toPort.v(this.RetryCount2);


                // As every action here does, the ingress request starts its own parameter set
                // before adding its fields.
                this.AddSignatureParameters();
                signer.V("Action", "AuthorizeSecurityGroupIngress");
                signer.V("GroupName", groupName);
                signer.V("IpProtocol", this.protocolServiceValue.GetText());
                signer.V("FromPort", startPort.GetText());
                signer.V("ToPort", toPort.GetText());
                signer.V("CidrIp", this.CIDRServiceValue.GetText());

                base.SendGetRequest();
            }

            return __tmpRetCode;
        }

        public int DeleteKeyPair(string keyName)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DeleteKeyPair");
            signer.V("KeyName", keyName);

            base.SendGetRequest();

            cache.setAnsXmlPath("/DeleteKeyPairResponse/return");

            if (this.CompareOrdinal(cache.getTagValue(), "true") != 0)
            {
                throw new ConnectionException(E_KEY_PAIR_DELETE, "Failed to delete key pair.");
            }

            return __tmpRetCode;
        }

        public int DeleteSecurityGroup(string groupName)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DeleteSecurityGroup");
            signer.V("GroupName", groupName);

            base.SendGetRequest();

            cache.setAnsXmlPath("/DeleteSecurityGroupResponse/return");

            if (this.CompareOrdinal(cache.getTagValue(), "true") != 0)
            {
                throw new ConnectionException(E_SECURITY_GROUP_DELETE, "Failed to delete security group.");
            }

            return __tmpRetCode;
        }

        public int DeregisterImage(string imageId)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DeregisterImage");
            signer.V("ImageId", imageId);

            base.SendGetRequest();

            cache.setAnsXmlPath("/DeregisterImageResponse/return");

            // Returns true on success
            if (this.CompareOrdinal("true", cache.getTagValue()) != 0)
            {
                throw new ConnectionException(E_IMAGE_DEREGISTER, "Failed to deregister image");
            }


            return __tmpRetCode;
        }

        public int DescribeImages()
        {
            var __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DescribeImages");

            //lets see if we need to pass images explicitly
            if (this.PayloadBuffer.GetLength() > 0)
            {
                QueryTokenizer pieces;
                pieces = new QueryTokenizer();
                pieces.lK(this.PayloadBuffer.GetText(), ",");
                
                for (var index = 1; pieces.v(); index++)
                {
                    var idpiece = pieces.D();
                    var imageIdTag = new TextBuffer2();
                    imageIdTag.Append("ImageId.");
                    imageIdTag.v(index+0);

                    signer.V(imageIdTag.GetText(), (string)idpiece);
                }
            }

            if (this.HostName.GetLength() > 0)
            {
                var ownerpieces = new QueryTokenizer();
                ownerpieces.lK(this.HostName.GetText(), ",");

                // Owner ids are numbered from 0. For example, "x,y" gives Owner.0=x and Owner.1=y.
                for (var index = 0; ownerpieces.v(); index++)
                {
                    var ownerpiece = ownerpieces.D();
                    var ownerIdTag = new TextBuffer2();
                    ownerIdTag.Append("Owner.");
                    ownerIdTag.v(index+0);

                    signer.V(ownerIdTag.GetText(), (string)ownerpiece);
                }
            }


            base.SendGetRequest();

            cache.setAnsXmlPath("/DescribeImagesResponse/imagesSet");

            var loopCount = cache.getAnsXMLNodesCount();

            var imageIdRslt = new TextBuffer2();
            var imageLocationRslt = new TextBuffer2();
            var imageStateRslt = new TextBuffer2();
            var imageOwnerIdRslt = new TextBuffer2();
            var architectureRslt = new TextBuffer2();
            var imageTypeRslt = new TextBuffer2();
            var kernelIdRslt = new TextBuffer2();
            var ramdiskIdRslt = new TextBuffer2();
            var productCodeRslt = new TextBuffer2();
            var imagePath = new TextBuffer2();

            var isPublic = false;

            // Result nodes are addressed 1-based in the path, as in ".../imagesSet/[1]/imageId".
            for (var index = 1; index <= loopCount; index++)
            {
                productCodeRslt.Reset();
                kernelIdRslt.Reset();
                ramdiskIdRslt.Reset();
                imagePath.Reset();
                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/imageId");
                cache.setAnsXmlPath(imagePath.GetText());
                imageIdRslt.Set(cache.getTagValue());

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/imageLocation");
                cache.setAnsXmlPath(imagePath.GetText());
                imageLocationRslt.Set(cache.getTagValue());

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/imageState");
                cache.setAnsXmlPath(imagePath.GetText());
                imageStateRslt.Set(cache.getTagValue());

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/imageOwnerId");
                cache.setAnsXmlPath(imagePath.GetText());
                imageOwnerIdRslt.Set(cache.getTagValue());

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/isPublic");
                cache.setAnsXmlPath(imagePath.GetText());
                if (this.CompareOrdinal("true", cache.getTagValue()) == 0)
                    isPublic = true;
                else
                    isPublic = false;

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/architecture");
                cache.setAnsXmlPath(imagePath.GetText());
                architectureRslt.Set(cache.getTagValue());

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/imageType");
                cache.setAnsXmlPath(imagePath.GetText());
                imageTypeRslt.Set(cache.getTagValue());

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/productCodes");
                // Product codes are joined with commas and no trailing comma. For example, two
                // codes give "c1,c2".
                if (cache.isValidPath(imagePath.GetText()))
                {
                    cache.setAnsXmlPath(imagePath.GetText());

                    var productCodeLoopCount = cache.getAnsXMLNodesCount();

                    for (var productCodeLoopIndex = 1; productCodeLoopIndex <= productCodeLoopCount; productCodeLoopIndex++)
                    {
                        var productCodePieceTemp = new TextBuffer2();
                        productCodePieceTemp.Set(imagePath.GetText());
                        productCodePieceTemp.Append("/[");
                        productCodePieceTemp.v(productCodeLoopIndex);
                        productCodePieceTemp.Append("]");
                        cache.setAnsXmlPath(productCodePieceTemp.GetText());
                        productCodeRslt.Append(cache.getTagValue());

                        if (productCodeLoopIndex < productCodeLoopCount)
                        {
                            productCodeRslt.Append(",");
                        }
                    }
                }

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/kernelId");
                // kernelId and ramdiskId may be absent, so the path is checked before reading.
                // When they are missing, they stay at the value cleared at the top of the loop.
                if (cache.isValidPath(imagePath.GetText()))
                {
                    cache.setAnsXmlPath(imagePath.GetText());
                    kernelIdRslt.Set(cache.getTagValue());
                }

                imagePath.Set("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.Append("]/ramdiskId");
                if (cache.isValidPath(imagePath.GetText()))
                {
                    cache.setAnsXmlPath(imagePath.GetText());
                    ramdiskIdRslt.Set(cache.getTagValue());
                }

                this.RecordImage(imageIdRslt.GetText(), imageLocationRslt.GetText(), imageStateRslt.GetText(), imageOwnerIdRslt.GetText(), isPublic, architectureRslt.GetText(), imageTypeRslt.GetText(), kernelIdRslt.GetText(), ramdiskIdRslt.GetText(), productCodeRslt.GetText());

            }

            return __tmpRetCode;
        }

        public int DescribeInstances()
        {
            var __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "DescribeInstances");

            if (this.clientState.y.GetLength() > 0)
            {
                var pieces = new QueryTokenizer();
                pieces.lK(this.clientState.y.GetText(), ",");


                for (var index = 1;pieces.v() ; index++)
                {
                    var instanceIdTag = new TextBuffer2();
                    instanceIdTag.Append("InstanceId.");
                    instanceIdTag.v(index+0);

                    signer.V(instanceIdTag.GetText(), pieces.D());
                }
            }

            var privateTemp2 = new TextBuffer2();
            var privateTemp3 = new TextBuffer2();

            base.SendGetRequest();

            privateTemp3.Set("/DescribeInstancesResponse/reservationSet/");

            // Without a reservationSet, nothing is recorded and the result is still 0.
            if (cache.isValidPath(privateTemp3.GetText()))
            {
                cache.setAnsXmlPath(privateTemp3.GetText());
                int __realCount = cache.getAnsXMLNodesCount();
                for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
                {
                    var __tempRes2 = new TextBuffer2();
                    var __groupIdLists = new TextBuffer2();
                    var instanceLists = new TextBuffer2();

                    privateTemp2.Set(privateTemp3.GetText());
                    privateTemp2.Append("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.Append("]/reservationId");
                    cache.setAnsXmlPath(privateTemp2.GetText());
                    __tempRes2.Set(cache.getTagValue());

                    privateTemp2.Set(privateTemp3.GetText());
                    privateTemp2.Append("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.Append("]/ownerId");
                    cache.setAnsXmlPath(privateTemp2.GetText());
                    __groupIdLists.Set(cache.getTagValue());

                    privateTemp2.Set(privateTemp3.GetText());
                    privateTemp2.Append("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.Append("]/groupSet");
                    // Group ids for the reservation are comma-joined and reported with every
                    // instance in it.
                    if (cache.isValidPath(privateTemp2.GetText()))
                    {
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        var refEc2GroupCount = cache.getAnsXMLNodesCount();
                        for (var refEc2GroupIndex = 1; refEc2GroupIndex <= refEc2GroupCount; refEc2GroupIndex++)
                        {
                            privateTemp2.Set(privateTemp3.GetText());
                            privateTemp2.Append("[");
                            privateTemp2.v(__realIndex);
                            privateTemp2.Append("]/groupSet/[");
                            privateTemp2.v(refEc2GroupIndex);
                            privateTemp2.Append("]/groupId");
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            instanceLists.Append(cache.getTagValue());
                            if (refEc2GroupIndex < refEc2GroupCount)
                            {
                                instanceLists.Append(",");
                            }
                        }
                    }

                    privateTemp2.Set(privateTemp3.GetText());
                    privateTemp2.Append("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.Append("]/instancesSet");
                    // instancesSet is read without a path check. Every reservation is expected to
                    // carry it.
                    cache.setAnsXmlPath(privateTemp2.GetText());

                    var __realCount2 = cache.getAnsXMLNodesCount();
                    for (var __realIndex2 = 1; __realIndex2 <= __realCount2; __realIndex2++)
                    {
                        var instanceProductCodes = new TextBuffer2();
                        var amiLaunchIndex = "";
                        var instanceId = "";
                        var dNSName = "";
                        var imageID = "";
                        var instanceStatusCode = 0;
                        var instanceStatusName = "";
                        var instanceType = "";
                        var keyName = "";
                        var launchTime = "";
                        var availabilityZone = "";
                        var privateDnsName = "";
                        var reason = "";
                        var kernelId = "";
                        var ramdiskId = "";
                        string tagKey, tagValue;
                        
                        // The tag lists are cleared for each instance. After the call, TagCount,
                        // TagKey and TagValue describe the last instance recorded.
                        this.tagKeys.w();
                        this.tagValues.w();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/instanceId");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        instanceId = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/amiLaunchIndex");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        amiLaunchIndex = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/dnsName");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        dNSName = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/imageId");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        imageID = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/instanceState/code");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        instanceStatusCode = this.ParseInt(cache.getTagValue());

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/instanceState/name");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        instanceStatusName = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/instanceType");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        instanceType = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/keyName");
                        if (cache.isValidPath(privateTemp2.GetText()))
                        {
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            keyName = cache.getTagValue();
                        }

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        // This path sits under the reservation, not under the instance. Every
                        // instance of a reservation gets the same product codes.
                        privateTemp2.Append("]/productCodesSet");
                        if (cache.isValidPath(privateTemp2.GetText()))
                        {
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            var instanceProductCodesCount = cache.getAnsXMLNodesCount();

                            
                            for (var instanceProductCodesindex = 1; instanceProductCodesindex <= instanceProductCodesCount; instanceProductCodesindex++)
                            {
                                var instanceProductCodesPieceTemp = new TextBuffer2();
                                instanceProductCodesPieceTemp.Set(privateTemp2.GetText());
                                instanceProductCodesPieceTemp.Append("/[");
                                instanceProductCodesPieceTemp.v(instanceProductCodesindex);
                                instanceProductCodesPieceTemp.Append("]/productCode");
                                cache.setAnsXmlPath(instanceProductCodesPieceTemp.GetText());
                                instanceProductCodes.Append(cache.getTagValue());

                                if (instanceProductCodesindex < instanceProductCodesCount)
                                {
                                    instanceProductCodes.Append(",");
                                }
                            }
                        }

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/launchTime");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        launchTime = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/placement/availabilityZone");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        availabilityZone = cache.getTagValue();

                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/privateDnsName");
                        cache.setAnsXmlPath(privateTemp2.GetText());
                        privateDnsName = cache.getTagValue();


                        privateTemp2.Reset();
                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/reason");
                        if (cache.isValidPath(privateTemp2.GetText()))
                        {
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            reason = cache.getTagValue();
                        }


                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/kernelId");
                        if (cache.isValidPath(privateTemp2.GetText()))
                        {
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            kernelId = cache.getTagValue();
                        }


                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/ramdiskId");
                        if (cache.isValidPath(privateTemp2.GetText()))
                        {
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            ramdiskId = cache.getTagValue();
                        }


                        privateTemp2.Set(privateTemp3.GetText());
                        privateTemp2.Append("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.Append("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.Append("]/tagSet");

                        if (cache.isValidPath(privateTemp2.GetText()))
                        {
                            cache.setAnsXmlPath(privateTemp2.GetText());
                            // Each tag item path is rebuilt from the saved tagSet path, for
                            // example ".../tagSet/[2]".
                            var tagPath = privateTemp2.GetLength();

                            var tagSetCount = cache.getAnsXMLNodesCount();

                            for (var tagSetIndex = 1; tagSetIndex <= tagSetCount;tagSetIndex++ )
                            {
                                privateTemp2.bt(tagPath);
                                privateTemp2.Append("/[");
                                privateTemp2.v(tagSetIndex);
                                privateTemp2.Append("]");
                                cache.setAnsXmlPath(privateTemp2.GetText());

                                var tagNodesCount = cache.getAnsXMLNodesCount();
                                tagKey = "";
                                tagValue = "";

                                // Key value pairs are in any order 
                                for (var tagNodeIndex = 0; tagNodeIndex < tagNodesCount; tagNodeIndex++)
                                {
                                    var name = (XmlNode)cache.GetChildNodes().GetItem(tagNodeIndex);

                                    if (this.CompareOrdinal(name.GetPrefix(), "key") == 0)
                                    {
                                        tagKey = name.GetTextContent();
                                    }
                                    else if (this.CompareOrdinal(name.GetPrefix(), "value") == 0)
                                    {
                                        tagValue = name.GetTextContent();
                                    }

                                }
                                this.tagKeys.q((string)tagKey);
                                this.tagValues.q((string)tagValue);
                                
                            }
                        }

                        this.RecordInstance(
                            __tempRes2.GetText(),
                            __groupIdLists.GetText(),
                            amiLaunchIndex,
                            instanceId,
                            dNSName,
                            imageID,
                            instanceStatusCode,
                            instanceStatusName,
                            instanceType,
                            keyName,
                            launchTime,
                            availabilityZone,
                            privateDnsName,
                            reason,
                            kernelId,
                            instanceProductCodes.GetText(),
                            ramdiskId,
                            instanceLists.GetText()
                            );

                    }
                }
            }

            return __tmpRetCode;
        }

        public int DescribeKeyPairs()
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DescribeKeyPairs");

            base.SendGetRequest();

            if (cache.isValidPath("/DescribeKeyPairsResponse/keySet"))
            {
                cache.setAnsXmlPath("/DescribeKeyPairsResponse/keySet");
                var productPath = "";
                var fingerPrint = "";

                int __realCount = cache.getAnsXMLNodesCount();


                for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
                {
                    var keyNamePath = new TextBuffer2();
                    keyNamePath.Reset();
                    keyNamePath.Set("/DescribeKeyPairsResponse/keySet/[");
                    keyNamePath.v(__realIndex);
                    keyNamePath.Append("]/keyName");
                    cache.setAnsXmlPath(keyNamePath.GetText());
                    productPath = cache.getTagValue();

                    keyNamePath.Reset();
                    keyNamePath.Set("/DescribeKeyPairsResponse/keySet/[");
                    keyNamePath.v(__realIndex);
                    keyNamePath.Append("]/keyFingerprint");
                    cache.setAnsXmlPath(keyNamePath.GetText());
                    fingerPrint = cache.getTagValue();


                    // One row is written per key pair, with its name and fingerprint.
                    this.RecordKeyPair(productPath, fingerPrint);
                }
            }

            return __tmpRetCode;
        }

        public int DescribeSecurityGroups()
        {
            var __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DescribeSecurityGroups");

            // Names go out as GroupName.1, GroupName.2, and so on. The list is emptied right
            // after, so a name filter applies to one call only.
            for (var __index = 0; __index < GetApiVersion(); __index++)
            {
                var tagName = new TextBuffer2();
                var tagValue = new TextBuffer2();

                tagName.Set("GroupName.");
                tagName.v(__index + 1);
                tagValue.Set(GetGroupName(__index));
                signer.V(tagName.GetText(), tagValue.GetText());
            }

            ResizeGroups(0);

            base.SendGetRequest();

            // looping through  security groups 
            if (cache.isValidPath("/DescribeSecurityGroupsResponse/securityGroupInfo"))
            {
                cache.setAnsXmlPath("/DescribeSecurityGroupsResponse/securityGroupInfo");
                int __realCount = cache.getAnsXMLNodesCount();

                for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
                {
                    var tempPath = new TextBuffer2();

                    var tempOwnerId = new TextBuffer2();
                    var tempGroupName = new TextBuffer2();
                    var tempGroupDescription = new TextBuffer2();

                    tempPath.Set("/DescribeSecurityGroupsResponse/securityGroupInfo/[");
                    tempPath.v(__realIndex);
                    tempPath.Append("]/ownerId");
                    cache.setAnsXmlPath(tempPath.GetText());
                    tempOwnerId.Set(cache.getTagValue());

                    tempPath.Set("/DescribeSecurityGroupsResponse/securityGroupInfo/[");
                    tempPath.v(__realIndex);
                    tempPath.Append("]/groupName");
                    cache.setAnsXmlPath(tempPath.GetText());
                    tempGroupName.Set(cache.getTagValue());

                    tempPath.Set("/DescribeSecurityGroupsResponse/securityGroupInfo/[");
                    tempPath.v(__realIndex);
                    tempPath.Append("]/groupDescription");
                    cache.setAnsXmlPath(tempPath.GetText());
                    tempGroupDescription.Set(cache.getTagValue());


                    this.RecordSecurityGroup(
                       tempOwnerId.GetText(),
                       tempGroupName.GetText(),
                       tempGroupDescription.GetText()
                        );
                }
            }

            return __tmpRetCode;
        }

        public string GetConsoleOutput(string instanceId)
        {
            this.AddSignatureParameters();

            signer.V("Action", "GetConsoleOutput");
            signer.V("InstanceId", instanceId);

            base.SendGetRequest();

            // returns text..
            cache.setAnsXmlPath("/GetConsoleOutputResponse/output");
            var outputText = (string)cache.getTagValue();
            return (outputText as string);
        }

        public int RebootInstances(string instanceId)
        {
            int __tmpRetCode;
            __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "RebootInstances");
            signer.V("InstanceId.1", instanceId);

            base.SendGetRequest();

            cache.setAnsXmlPath("/RebootInstancesResponse/return");

            if (this.CompareOrdinal("true", cache.getTagValue()) != 0)
            {
                throw new ConnectionException(E_EC2_URL_EMPTY, "Failed to reboot instances");
            }


            return __tmpRetCode;
        }

        public string RegisterImage(string imageLocation)
        {

            this.AddSignatureParameters();

            signer.V("Action", "RegisterImage");
            signer.V("ImageLocation", imageLocation);

            base.SendGetRequest();

            // returns id of image on success
            cache.setAnsXmlPath("/RegisterImageResponse/imageId");

            return cache.getTagValue();

        }

        public string RunInstance(string imageId)
        {
            TextBuffer2 instanceId = new TextBuffer2();

            // When the RunInstance setting is true, a new instance is launched from imageId. When
            // it is false, the argument is treated as an existing instance id and that instance is
            // started. In either case the result is "" when no instance id comes back.
            if (this.IsJsonResponse)
            {
                this.RunInstances(imageId, instanceId);
            }
            else
            {
                this.StartInstances(imageId, instanceId);
            }

            return instanceId.GetText();
        }

        public int TerminateInstances(string instanceId)
        {
            var __tmpRetCode = 0;
            this.AddSignatureParameters();

            // The TerminateInstance setting picks the action: true terminates and false stops. The
            // answer is not checked for success.
            signer.V("Action", this.clientState.h ? "TerminateInstances" : "StopInstances");
            signer.V("InstanceId.1", instanceId);

            base.SendGetRequest();

            return __tmpRetCode;
        }

        public string AllocateAddress()
        {
            this.AddSignatureParameters();

            signer.V("Action", "AllocateAddress");

            base.SendGetRequest();

            var tempAns = new TextBuffer2();
            tempAns.Set("/AllocateAddressResponse/publicIp");

            var ret_val = "";

            // When there is no publicIp node, the result is "" rather than an error.
            if (cache.isValidPath(tempAns.GetText()))
            {
                cache.setAnsXmlPath(tempAns.GetText());

                ret_val = (string)cache.getTagValue();
            }
            else
            {
               ret_val = "";
            }

            return ret_val;
        }

        public int AssociateAddress(string instanceId, string publicIp)
        {
            int __tmpRetCode;
            __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "AssociateAddress");
            signer.V("InstanceId", instanceId);
            signer.V("PublicIp", publicIp);

            base.SendGetRequest();

            var privateTemp2 = new TextBuffer2();

            privateTemp2.Set("/AssociateAddressResponse/return");

            // When the return node is missing, no error is raised. Only an explicit non-"true"
            // answer fails.
            if (cache.isValidPath(privateTemp2.GetText()))
            {
                cache.setAnsXmlPath(privateTemp2.GetText());
                if (this.CompareOrdinal("true", cache.getTagValue()) != 0)
                {
                    throw new ConnectionException(E_INSTANCE_PUBLIC_IP_ADDRESS, "Could not associate address");
                }
            }

            return __tmpRetCode;
        }

        public int DescribeAddresses()
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DescribeAddresses");

            base.SendGetRequest();

            cache.setAnsXmlPath("/DescribeAddressesResponse/addressesSet");
            var __realCount = cache.getAnsXMLNodesCount();

            var __tmpeAllocIp = new TextBuffer2();
            var __tmpePtrIp = new TextBuffer2();
            var __tmpeIpPath = new TextBuffer2();
            for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
            {
                __tmpeIpPath.Set("/DescribeAddressesResponse/addressesSet/[");
                __tmpeIpPath.v(__realIndex);
                __tmpeIpPath.Append("]/instanceId");
                cache.setAnsXmlPath(__tmpeIpPath.GetText());
                __tmpeAllocIp.Set(cache.getTagValue());


                __tmpeIpPath.Set("/DescribeAddressesResponse/addressesSet/[");
                __tmpeIpPath.v(__realIndex);
                __tmpeIpPath.Append("]/publicIp");
                cache.setAnsXmlPath(__tmpeIpPath.GetText());
                __tmpePtrIp.Set(cache.getTagValue());

                // One row is written per address, with the instance id first and the public IP
                // second.
                this.RecordAddress(__tmpeAllocIp.GetText(), __tmpePtrIp.GetText());
            }

            return __tmpRetCode;
        }

        public int DescribeAvailabilityZones()
        {
            int __tmpRetCode;
            __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "DescribeAvailabilityZones");

            base.SendGetRequest();

            cache.setAnsXmlPath("/DescribeAvailabilityZonesResponse/availabilityZoneInfo");
            var __realCount = cache.getAnsXMLNodesCount();

            var __zonePath = new TextBuffer2();
            var __tmpeZone = new TextBuffer2();
            var __tmpeState = new TextBuffer2();

            for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
            {
                __zonePath.Set("/DescribeAvailabilityZonesResponse/availabilityZoneInfo/[");
                __zonePath.v(__realIndex);
                __zonePath.Append("]/zoneName");
                cache.setAnsXmlPath(__zonePath.GetText());
                __tmpeZone.Set(cache.getTagValue());

                __zonePath.Set("/DescribeAvailabilityZonesResponse/availabilityZoneInfo/[");
                __zonePath.v(__realIndex);
                __zonePath.Append("]/zoneState");
                cache.setAnsXmlPath(__zonePath.GetText());
                __tmpeState.Set(cache.getTagValue());

                this.RecordZone(__tmpeZone.GetText(), __tmpeState.GetText());

            }

            return __tmpRetCode;
        }

        public int DisassociateAddress(string publicIp)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            signer.V("Action", "DisassociateAddress");
            signer.V("PublicIp", publicIp);

            base.SendGetRequest();

            cache.setAnsXmlPath("/DisassociateAddressResponse/return");

            if (this.CompareOrdinal("true", cache.getTagValue()) != 0)
            {
                throw new ConnectionException(E_EC2_AVAILABILITY_EMPTY, "Could not disassociate address");
            }

            return __tmpRetCode;
        }

        public int ReleaseAddress(string publicIp)
        {
            int __tmpRetCode = 0;
            this.AddSignatureParameters();

            // Releases a Public Ip
            signer.V("Action", "ReleaseAddress");
            signer.V("PublicIp", publicIp);

            base.SendGetRequest();

            cache.setAnsXmlPath("/ReleaseAddressResponse/return");


            if (this.CompareOrdinal("true", cache.getTagValue()) != 0)
            {
                throw new ConnectionException(E_INSTANCE_RELEASE, "Could not release address.");
            }


            return __tmpRetCode;
        }


        /// <summary>
        /// MinCount and MaxCount of 1 ask for exactly one instance. Only the first item becomes
        /// KeyName. If several instancesSet nodes come back, the last id wins.
        /// </summary>
        private int RunInstances(string imageId, TextBuffer2 outInstanceId)
        {
            int __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "RunInstances");
            signer.V("ImageId", imageId);
            signer.V("MinCount", "1");
            signer.V("MaxCount", "1");

            if (this.GetItemCount() > 0)
            {
                var key = new TextBuffer2();
                key.Set(this.GetItem(0));
                signer.V("KeyName", key.GetText());
            }

            var secListTag = new TextBuffer2();

            // The group names are sent as SecurityGroup.1, SecurityGroup.2, and so on.
            // DescribeSecurityGroups empties this list, so set it again before launching.
            for (var __index = 0; __index < this.GetApiVersion(); __index++)
            {
                var tagValue = new TextBuffer2();

                tagValue.Set(GetGroupName(__index));
                secListTag.Set("SecurityGroup.");
                secListTag.v(__index + 1);
                signer.V(secListTag.GetText(), tagValue.GetText());
            }

            if (this.clientState.L.GetLength() > 0)
            {
                signer.V("InstanceType", this.clientState.L.GetText());
            }

            if (this.clientState.b.GetLength() > 0)
            {
                signer.V("Placement.AvailabilityZone", this.clientState.b.GetText());
            }

            if (this.ServiceName.GetLength() > 0)
            {
                signer.V("RamdiskId", this.ServiceName.GetText());
            }

            if (this.clientState.M.GetLength() > 0)
            {
                signer.V("KernelId", this.clientState.M.GetText());
            }

            var tempAns = new TextBuffer2();
            var privateTemp2 = new TextBuffer2();

            base.SendGetRequest();

            tempAns.Set("/RunInstancesResponse/");

            if (cache.isValidPath(tempAns.GetText()))
            {
                cache.setAnsXmlPath(tempAns.GetText());

                privateTemp2.Set(tempAns.GetText());
                privateTemp2.Append("instancesSet");
                cache.setAnsXmlPath(privateTemp2.GetText());

                var __realCount = cache.getAnsXMLNodesCount();
                for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
                {
                    privateTemp2.Set(tempAns.GetText());

                    privateTemp2.Append("instancesSet/[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.Append("]/instanceId");
                    cache.setAnsXmlPath(privateTemp2.GetText());
                    outInstanceId.Set(cache.getTagValue());
                }
            }

            return __tmpRetCode;
        }

        private int StartInstances(string instanceId, TextBuffer2 outInstanceId)
        {
            int __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "StartInstances");
            signer.V("InstanceId.1", instanceId);

            // DryRun is only sent on the start path. RunInstances never adds it.
            if (this.clientState.e == true)
            {
                signer.V("DryRun", "true");
            }
            var tempAns = new TextBuffer2();

            base.SendGetRequest();

            tempAns.Set("/StartInstancesResponse/instancesSet/item/instanceId");

            if (cache.isValidPath(tempAns.GetText()))
            {
                cache.setAnsXmlPath(tempAns.GetText());
                outInstanceId.Set(cache.getTagValue());
            }
            return __tmpRetCode;

        }

        public void RecordAddress(string instanceId, string publicIp)
        {
            if (this.clientState.r != null)
            {
                this.clientState.r.SetTextPair(instanceId, publicIp);
            }
        }

        public void RecordZone(string zoneName, string zoneState)
        {
            if (this.clientState.r != null)
            {
                this.clientState.r.SetNamedText(zoneName, zoneState);
            }
        }

        private void RecordKeyPair(string keyName, string keyFingerprint)
        {
            if (this.clientState.r != null)
            {
                this.clientState.r.SetKeyedText(keyName, keyFingerprint);
            }
        }

        private void RecordImage(string imageId, string imageLocation, string imageState, string imageOwnerId, bool isPublic, string architecture, string imageType, string kernelId, string ramdiskId, string productCodes)
        {
            if (this.clientState.r != null)
            {
                this.clientState.r.WriteShortRecord(imageId, imageLocation, imageState, imageOwnerId, isPublic, architecture, imageType, kernelId, ramdiskId, productCodes);
            }
        }

        private void RecordInstance(string reservationId, string ownerId, string amiLaunchIndex, string instanceId, string dnsName, string imageId, int stateCode, string stateName, string instanceType, string keyName, string launchTime, string availabilityZone, string privateDnsName, string reason, string kernelId, string productCodes, string ramdiskId, string groupIds)
        {
            if (this.clientState.r != null)
            {
                this.clientState.r.WriteLongRecord(reservationId, ownerId, amiLaunchIndex, instanceId, dnsName, imageId, stateCode, stateName, instanceType, keyName, launchTime, availabilityZone, privateDnsName, reason, kernelId, productCodes, ramdiskId, groupIds);
            }
        }

        private void RecordSecurityGroup(string ownerId, string groupName, string groupDescription)
        {
            if (this.clientState.r != null)
            {
                this.clientState.r.WriteTriple(ownerId, groupName, groupDescription);
            }
        }

        /// <summary>
        /// The base handling runs first, then the code and message are forwarded to the sink.
        /// </summary>
        public override void OnResult(int code, string message)
        {
            base.OnResult(code, message);
            if (this.clientState.r != null)
            {
                this.clientState.r.SetNumberedText(code, message);
            }
        }

        /// <summary>
        /// Setting names not handled here fall through to the base class. After a value is stored,
        /// an empty string is returned.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            int index;
            object portRange;

            if (option.Is("SecurityGroupIpRange"))
            {
                if (!option.IsValueRequest())
                {
                    CIDRServiceValue.Set(option.AsRawText());
                }
            }
            else if (option.Is("SecurityGroupProtocol"))
            {
                if (!option.IsValueRequest())
                {
                    protocolServiceValue.Set(option.AsRawText());
                }
            }
            else if (option.Is("SecurityGroupPortRange"))
            {
                if (!option.IsValueRequest())
                {
                    // The port range must be exactly two integers joined by "-". For example,
                    // "80-443" gives FromPort 80 and ToPort 443. "80" or "80-x" raise
                    // E_RUN_INSTANCE_NETWORK. The catch turns every failure in this block into
                    // that same error, including the throw just below.
                    try
                    {
                        portRange = EncodingHelper.SplitTextDefault(option.AsRawText(), "-");
                        if ((portRange as string[]).Length == 2)
                        {
                            this.portServiceValue = EncodingHelper.ParseIntOrThrow(((string[])portRange)[0]);
                            this.RetryCount2 = EncodingHelper.ParseIntOrThrow((portRange as string[])[1]);
                        }
                        else
                        {
                            throw new ConnectionException(E_RUN_INSTANCE_NETWORK, "The port range you provided is not valid.");
                        }
                    }
                    catch (Exception)
                    {
                        throw new ConnectionException(E_RUN_INSTANCE_NETWORK, "The port range you provided is not valid.");
                    }
                }
            }
            else if (option.Is("KernelId"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.clientState.M.GetText(), 947, 916);
                }
                this.clientState.M.Set(option.AsRawText());
            }
            else if (option.Is("RamdiskId"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.ServiceName.GetText(), 784, 823);
                }
                this.ServiceName.Set(option.AsRawText());
            }
            else if (option.Is("UserData"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.RegionName.GetText(), 90, 125);
                }
                this.RegionName.Set(option.AsRawText());
            }
            else if (option.Is("InstanceType"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.clientState.L.GetText(), 233, 206);
                }
                this.clientState.L.Set(option.AsRawText());
            }
            else if (option.Is("InstanceIdList"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.clientState.y.GetText(), 302, 265);
                }
                this.clientState.y.Set(option.AsRawText());
            }
            else if (option.Is("Url"))
            {
                if (option.IsValueRequest())
                {
                    return this.clientState.I.GetText();
                }
                // The new URL is applied at once. The HTTPS flag is not changed by it.
                this.clientState.I.Set(option.AsRawText());
                this.SetUrl(this.clientState.I.GetText());
            }
            else if (option.Is("ImageIdList"))
            {
                if (option.IsValueRequest())
                {
                    return this.PayloadBuffer.GetText();
                }
                this.PayloadBuffer.Set(option.AsRawText());
            }
            else if (option.Is("OwnerIdList"))
            {
                if (option.IsValueRequest())
                {
                    return this.HostName.GetText();
                }
                this.HostName.Set(option.AsRawText());
            }
            else if (option.Is("Region"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.GetUrl(), "", 347, 342);
                }
                // Region takes the numeric ids 0 to 7 defined above. Other values are ignored.
                this.SetRegion(option.AsInt());
            }
            else if (option.Is("TerminateInstance"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.clientState.h, "", 720, 733);
                }
                this.clientState.h = option.AsBool();
            }
            else if (option.Is("RunInstance"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.IsJsonResponse, "", 764, 753);
                }
                this.IsJsonResponse = option.AsBool();
            }
            else if (option.Is("DryRun"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.clientState.e, "", 167, 170);
                }
                this.clientState.e = option.AsBool();
            }
            else if (option.Is("TagCount"))
            {
                // TagCount can only be read. A write does nothing and returns "".
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.tagKeys.S(), 265, 260);
                }
            }
            else if (option.Is("TagKey"))
            {
                if (option.IsValueRequest())
                {
                    index = option.AsIndex();
                    // An index past the last tag yields "" instead of an error.
                    if (index >= this.tagKeys.S())
                    {
                        return "";
                    }
                    return this.tagKeys.G(index);

                }
            }
            else if (option.Is("TagValue"))
            {
                if (option.IsValueRequest())
                {
                    index = option.AsIndex();
                    if (index >= this.tagValues.S())
                    {
                        return "";
                    }
                    return this.tagValues.G(index);

                }
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }
	}
}
