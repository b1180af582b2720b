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
            var keyPairFingerprint = this.CanonicalRequest.y();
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
            return clientState.b.y();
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
            this.clientState.b.L(value);
        }

        public void SetRequestXml(string value)
        {
            this.CanonicalRequest.L(value);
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
                this.clientState.I.L(STR_HTTPS_EC2_URL);
            }
            else
            {
                this.clientState.I.L(STR_EC2_URL);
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
            availabilityURL.L(this.clientState.I.y());

            // changing
            availabilityURL.z();

            // The default host is checked first. None of the regional hosts contain
            // "ec2.amazonaws.com" right after their own "ec2." prefix, so they still reach their
            // own branch.
            if (availabilityURL.dq("ec2.amazonaws.com") >= 0)
            {
                return H_EC2_URL;
            }

            if (availabilityURL.dq("ec2.us-east-1.amazonaws.com") >= 0)
            {
                return H_EC2_USEAST1;
            }

            if (availabilityURL.dq("ec2.us-west-2.amazonaws.com") >= 0)
            {
                return H_EC2_USWEST2;
            }

            if (availabilityURL.dq("ec2.us-west-1.amazonaws.com") >= 0)
            {
                return H_EC2_USWEST1;
            }

            if (availabilityURL.dq("ec2.eu-west-1.amazonaws.com") >= 0)
            {
                return H_EC2_EUWEST1;
            }

            if (availabilityURL.dq("ec2.ap-southeast-1.amazonaws.com") >= 0)
            {
                return H_EC2_APSOUTHEAST1;
            }

            if (availabilityURL.dq("ec2.ap-northeast-1.amazonaws.com") >= 0)
            {
                return H_EC2_APNORTHEAST1;
            }


            if (availabilityURL.dq("ec2.sa-east-1.amazonaws.com") >= 0)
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
                this.clientState.I.L((this.useHTTPSServiceValue ? "https://" : "http://"));
                this.clientState.I.o(ctrlSubStr);
                this.clientState.I.o("/");

                this.SetUrl(this.clientState.I.y());
            }
        }

        /// <summary>
        /// Order matters here: the URL is set and passed to SetUrl before the error paths and
        /// signature parameters are set. The defaults that follow are: plain http, no port range,
        /// terminate rather than stop, launch rather than start, no dry run, and empty tag lists.
        /// </summary>
        public int Initialize()
        {
            this.clientState.I.L(STR_EC2_URL);

            this.IndexOfApiVersion("2008-02-01");

            this.SetUrl(this.clientState.I.y());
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
                signer.V("IpProtocol", this.protocolServiceValue.y());
                signer.V("FromPort", startPort.y());
                signer.V("ToPort", toPort.y());
                signer.V("CidrIp", this.CIDRServiceValue.y());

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
            if (this.PayloadBuffer.j() > 0)
            {
                QueryTokenizer pieces;
                pieces = new QueryTokenizer();
                pieces.lK(this.PayloadBuffer.y(), ",");
                
                for (var index = 1; pieces.v(); index++)
                {
                    var idpiece = pieces.D();
                    var imageIdTag = new TextBuffer2();
                    imageIdTag.o("ImageId.");
                    imageIdTag.v(index+0);

                    signer.V(imageIdTag.y(), (string)idpiece);
                }
            }

            if (this.HostName.j() > 0)
            {
                var ownerpieces = new QueryTokenizer();
                ownerpieces.lK(this.HostName.y(), ",");

                // Owner ids are numbered from 0. For example, "x,y" gives Owner.0=x and Owner.1=y.
                for (var index = 0; ownerpieces.v(); index++)
                {
                    var ownerpiece = ownerpieces.D();
                    var ownerIdTag = new TextBuffer2();
                    ownerIdTag.o("Owner.");
                    ownerIdTag.v(index+0);

                    signer.V(ownerIdTag.y(), (string)ownerpiece);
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
                productCodeRslt.L();
                kernelIdRslt.L();
                ramdiskIdRslt.L();
                imagePath.L();
                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/imageId");
                cache.setAnsXmlPath(imagePath.y());
                imageIdRslt.L(cache.getTagValue());

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/imageLocation");
                cache.setAnsXmlPath(imagePath.y());
                imageLocationRslt.L(cache.getTagValue());

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/imageState");
                cache.setAnsXmlPath(imagePath.y());
                imageStateRslt.L(cache.getTagValue());

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/imageOwnerId");
                cache.setAnsXmlPath(imagePath.y());
                imageOwnerIdRslt.L(cache.getTagValue());

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/isPublic");
                cache.setAnsXmlPath(imagePath.y());
                if (this.CompareOrdinal("true", cache.getTagValue()) == 0)
                    isPublic = true;
                else
                    isPublic = false;

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/architecture");
                cache.setAnsXmlPath(imagePath.y());
                architectureRslt.L(cache.getTagValue());

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/imageType");
                cache.setAnsXmlPath(imagePath.y());
                imageTypeRslt.L(cache.getTagValue());

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/productCodes");
                // Product codes are joined with commas and no trailing comma. For example, two
                // codes give "c1,c2".
                if (cache.isValidPath(imagePath.y()))
                {
                    cache.setAnsXmlPath(imagePath.y());

                    var productCodeLoopCount = cache.getAnsXMLNodesCount();

                    for (var productCodeLoopIndex = 1; productCodeLoopIndex <= productCodeLoopCount; productCodeLoopIndex++)
                    {
                        var productCodePieceTemp = new TextBuffer2();
                        productCodePieceTemp.L(imagePath.y());
                        productCodePieceTemp.o("/[");
                        productCodePieceTemp.v(productCodeLoopIndex);
                        productCodePieceTemp.o("]");
                        cache.setAnsXmlPath(productCodePieceTemp.y());
                        productCodeRslt.o(cache.getTagValue());

                        if (productCodeLoopIndex < productCodeLoopCount)
                        {
                            productCodeRslt.o(",");
                        }
                    }
                }

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/kernelId");
                // kernelId and ramdiskId may be absent, so the path is checked before reading.
                // When they are missing, they stay at the value cleared at the top of the loop.
                if (cache.isValidPath(imagePath.y()))
                {
                    cache.setAnsXmlPath(imagePath.y());
                    kernelIdRslt.L(cache.getTagValue());
                }

                imagePath.L("/DescribeImagesResponse/imagesSet/[");
                imagePath.v(index);
                imagePath.o("]/ramdiskId");
                if (cache.isValidPath(imagePath.y()))
                {
                    cache.setAnsXmlPath(imagePath.y());
                    ramdiskIdRslt.L(cache.getTagValue());
                }

                this.RecordImage(imageIdRslt.y(), imageLocationRslt.y(), imageStateRslt.y(), imageOwnerIdRslt.y(), isPublic, architectureRslt.y(), imageTypeRslt.y(), kernelIdRslt.y(), ramdiskIdRslt.y(), productCodeRslt.y());

            }

            return __tmpRetCode;
        }

        public int DescribeInstances()
        {
            var __tmpRetCode = 0;

            this.AddSignatureParameters();

            signer.V("Action", "DescribeInstances");

            if (this.clientState.y.j() > 0)
            {
                var pieces = new QueryTokenizer();
                pieces.lK(this.clientState.y.y(), ",");


                for (var index = 1;pieces.v() ; index++)
                {
                    var instanceIdTag = new TextBuffer2();
                    instanceIdTag.o("InstanceId.");
                    instanceIdTag.v(index+0);

                    signer.V(instanceIdTag.y(), pieces.D());
                }
            }

            var privateTemp2 = new TextBuffer2();
            var privateTemp3 = new TextBuffer2();

            base.SendGetRequest();

            privateTemp3.L("/DescribeInstancesResponse/reservationSet/");

            // Without a reservationSet, nothing is recorded and the result is still 0.
            if (cache.isValidPath(privateTemp3.y()))
            {
                cache.setAnsXmlPath(privateTemp3.y());
                int __realCount = cache.getAnsXMLNodesCount();
                for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
                {
                    var __tempRes2 = new TextBuffer2();
                    var __groupIdLists = new TextBuffer2();
                    var instanceLists = new TextBuffer2();

                    privateTemp2.L(privateTemp3.y());
                    privateTemp2.o("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.o("]/reservationId");
                    cache.setAnsXmlPath(privateTemp2.y());
                    __tempRes2.L(cache.getTagValue());

                    privateTemp2.L(privateTemp3.y());
                    privateTemp2.o("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.o("]/ownerId");
                    cache.setAnsXmlPath(privateTemp2.y());
                    __groupIdLists.L(cache.getTagValue());

                    privateTemp2.L(privateTemp3.y());
                    privateTemp2.o("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.o("]/groupSet");
                    // Group ids for the reservation are comma-joined and reported with every
                    // instance in it.
                    if (cache.isValidPath(privateTemp2.y()))
                    {
                        cache.setAnsXmlPath(privateTemp2.y());
                        var refEc2GroupCount = cache.getAnsXMLNodesCount();
                        for (var refEc2GroupIndex = 1; refEc2GroupIndex <= refEc2GroupCount; refEc2GroupIndex++)
                        {
                            privateTemp2.L(privateTemp3.y());
                            privateTemp2.o("[");
                            privateTemp2.v(__realIndex);
                            privateTemp2.o("]/groupSet/[");
                            privateTemp2.v(refEc2GroupIndex);
                            privateTemp2.o("]/groupId");
                            cache.setAnsXmlPath(privateTemp2.y());
                            instanceLists.o(cache.getTagValue());
                            if (refEc2GroupIndex < refEc2GroupCount)
                            {
                                instanceLists.o(",");
                            }
                        }
                    }

                    privateTemp2.L(privateTemp3.y());
                    privateTemp2.o("[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.o("]/instancesSet");
                    // instancesSet is read without a path check. Every reservation is expected to
                    // carry it.
                    cache.setAnsXmlPath(privateTemp2.y());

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

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/instanceId");
                        cache.setAnsXmlPath(privateTemp2.y());
                        instanceId = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/amiLaunchIndex");
                        cache.setAnsXmlPath(privateTemp2.y());
                        amiLaunchIndex = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/dnsName");
                        cache.setAnsXmlPath(privateTemp2.y());
                        dNSName = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/imageId");
                        cache.setAnsXmlPath(privateTemp2.y());
                        imageID = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/instanceState/code");
                        cache.setAnsXmlPath(privateTemp2.y());
                        instanceStatusCode = this.ParseInt(cache.getTagValue());

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/instanceState/name");
                        cache.setAnsXmlPath(privateTemp2.y());
                        instanceStatusName = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/instanceType");
                        cache.setAnsXmlPath(privateTemp2.y());
                        instanceType = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/keyName");
                        if (cache.isValidPath(privateTemp2.y()))
                        {
                            cache.setAnsXmlPath(privateTemp2.y());
                            keyName = cache.getTagValue();
                        }

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        // This path sits under the reservation, not under the instance. Every
                        // instance of a reservation gets the same product codes.
                        privateTemp2.o("]/productCodesSet");
                        if (cache.isValidPath(privateTemp2.y()))
                        {
                            cache.setAnsXmlPath(privateTemp2.y());
                            var instanceProductCodesCount = cache.getAnsXMLNodesCount();

                            
                            for (var instanceProductCodesindex = 1; instanceProductCodesindex <= instanceProductCodesCount; instanceProductCodesindex++)
                            {
                                var instanceProductCodesPieceTemp = new TextBuffer2();
                                instanceProductCodesPieceTemp.L(privateTemp2.y());
                                instanceProductCodesPieceTemp.o("/[");
                                instanceProductCodesPieceTemp.v(instanceProductCodesindex);
                                instanceProductCodesPieceTemp.o("]/productCode");
                                cache.setAnsXmlPath(instanceProductCodesPieceTemp.y());
                                instanceProductCodes.o(cache.getTagValue());

                                if (instanceProductCodesindex < instanceProductCodesCount)
                                {
                                    instanceProductCodes.o(",");
                                }
                            }
                        }

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/launchTime");
                        cache.setAnsXmlPath(privateTemp2.y());
                        launchTime = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/placement/availabilityZone");
                        cache.setAnsXmlPath(privateTemp2.y());
                        availabilityZone = cache.getTagValue();

                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/privateDnsName");
                        cache.setAnsXmlPath(privateTemp2.y());
                        privateDnsName = cache.getTagValue();


                        privateTemp2.L();
                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/reason");
                        if (cache.isValidPath(privateTemp2.y()))
                        {
                            cache.setAnsXmlPath(privateTemp2.y());
                            reason = cache.getTagValue();
                        }


                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/kernelId");
                        if (cache.isValidPath(privateTemp2.y()))
                        {
                            cache.setAnsXmlPath(privateTemp2.y());
                            kernelId = cache.getTagValue();
                        }


                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/ramdiskId");
                        if (cache.isValidPath(privateTemp2.y()))
                        {
                            cache.setAnsXmlPath(privateTemp2.y());
                            ramdiskId = cache.getTagValue();
                        }


                        privateTemp2.L(privateTemp3.y());
                        privateTemp2.o("[");
                        privateTemp2.v(__realIndex);
                        privateTemp2.o("]/instancesSet/[");
                        privateTemp2.v(__realIndex2);
                        privateTemp2.o("]/tagSet");

                        if (cache.isValidPath(privateTemp2.y()))
                        {
                            cache.setAnsXmlPath(privateTemp2.y());
                            // Each tag item path is rebuilt from the saved tagSet path, for
                            // example ".../tagSet/[2]".
                            var tagPath = privateTemp2.j();

                            var tagSetCount = cache.getAnsXMLNodesCount();

                            for (var tagSetIndex = 1; tagSetIndex <= tagSetCount;tagSetIndex++ )
                            {
                                privateTemp2.bt(tagPath);
                                privateTemp2.o("/[");
                                privateTemp2.v(tagSetIndex);
                                privateTemp2.o("]");
                                cache.setAnsXmlPath(privateTemp2.y());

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
                            __tempRes2.y(),
                            __groupIdLists.y(),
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
                            instanceProductCodes.y(),
                            ramdiskId,
                            instanceLists.y()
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
                    keyNamePath.L();
                    keyNamePath.L("/DescribeKeyPairsResponse/keySet/[");
                    keyNamePath.v(__realIndex);
                    keyNamePath.o("]/keyName");
                    cache.setAnsXmlPath(keyNamePath.y());
                    productPath = cache.getTagValue();

                    keyNamePath.L();
                    keyNamePath.L("/DescribeKeyPairsResponse/keySet/[");
                    keyNamePath.v(__realIndex);
                    keyNamePath.o("]/keyFingerprint");
                    cache.setAnsXmlPath(keyNamePath.y());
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

                tagName.L("GroupName.");
                tagName.v(__index + 1);
                tagValue.L(GetGroupName(__index));
                signer.V(tagName.y(), tagValue.y());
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

                    tempPath.L("/DescribeSecurityGroupsResponse/securityGroupInfo/[");
                    tempPath.v(__realIndex);
                    tempPath.o("]/ownerId");
                    cache.setAnsXmlPath(tempPath.y());
                    tempOwnerId.L(cache.getTagValue());

                    tempPath.L("/DescribeSecurityGroupsResponse/securityGroupInfo/[");
                    tempPath.v(__realIndex);
                    tempPath.o("]/groupName");
                    cache.setAnsXmlPath(tempPath.y());
                    tempGroupName.L(cache.getTagValue());

                    tempPath.L("/DescribeSecurityGroupsResponse/securityGroupInfo/[");
                    tempPath.v(__realIndex);
                    tempPath.o("]/groupDescription");
                    cache.setAnsXmlPath(tempPath.y());
                    tempGroupDescription.L(cache.getTagValue());


                    this.RecordSecurityGroup(
                       tempOwnerId.y(),
                       tempGroupName.y(),
                       tempGroupDescription.y()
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

            return instanceId.y();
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
            tempAns.L("/AllocateAddressResponse/publicIp");

            var ret_val = "";

            // When there is no publicIp node, the result is "" rather than an error.
            if (cache.isValidPath(tempAns.y()))
            {
                cache.setAnsXmlPath(tempAns.y());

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

            privateTemp2.L("/AssociateAddressResponse/return");

            // When the return node is missing, no error is raised. Only an explicit non-"true"
            // answer fails.
            if (cache.isValidPath(privateTemp2.y()))
            {
                cache.setAnsXmlPath(privateTemp2.y());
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
                __tmpeIpPath.L("/DescribeAddressesResponse/addressesSet/[");
                __tmpeIpPath.v(__realIndex);
                __tmpeIpPath.o("]/instanceId");
                cache.setAnsXmlPath(__tmpeIpPath.y());
                __tmpeAllocIp.L(cache.getTagValue());


                __tmpeIpPath.L("/DescribeAddressesResponse/addressesSet/[");
                __tmpeIpPath.v(__realIndex);
                __tmpeIpPath.o("]/publicIp");
                cache.setAnsXmlPath(__tmpeIpPath.y());
                __tmpePtrIp.L(cache.getTagValue());

                // One row is written per address, with the instance id first and the public IP
                // second.
                this.RecordAddress(__tmpeAllocIp.y(), __tmpePtrIp.y());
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
                __zonePath.L("/DescribeAvailabilityZonesResponse/availabilityZoneInfo/[");
                __zonePath.v(__realIndex);
                __zonePath.o("]/zoneName");
                cache.setAnsXmlPath(__zonePath.y());
                __tmpeZone.L(cache.getTagValue());

                __zonePath.L("/DescribeAvailabilityZonesResponse/availabilityZoneInfo/[");
                __zonePath.v(__realIndex);
                __zonePath.o("]/zoneState");
                cache.setAnsXmlPath(__zonePath.y());
                __tmpeState.L(cache.getTagValue());

                this.RecordZone(__tmpeZone.y(), __tmpeState.y());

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
                key.L(this.GetItem(0));
                signer.V("KeyName", key.y());
            }

            var secListTag = new TextBuffer2();

            // The group names are sent as SecurityGroup.1, SecurityGroup.2, and so on.
            // DescribeSecurityGroups empties this list, so set it again before launching.
            for (var __index = 0; __index < this.GetApiVersion(); __index++)
            {
                var tagValue = new TextBuffer2();

                tagValue.L(GetGroupName(__index));
                secListTag.L("SecurityGroup.");
                secListTag.v(__index + 1);
                signer.V(secListTag.y(), tagValue.y());
            }

            if (this.clientState.L.j() > 0)
            {
                signer.V("InstanceType", this.clientState.L.y());
            }

            if (this.clientState.b.j() > 0)
            {
                signer.V("Placement.AvailabilityZone", this.clientState.b.y());
            }

            if (this.ServiceName.j() > 0)
            {
                signer.V("RamdiskId", this.ServiceName.y());
            }

            if (this.clientState.M.j() > 0)
            {
                signer.V("KernelId", this.clientState.M.y());
            }

            var tempAns = new TextBuffer2();
            var privateTemp2 = new TextBuffer2();

            base.SendGetRequest();

            tempAns.L("/RunInstancesResponse/");

            if (cache.isValidPath(tempAns.y()))
            {
                cache.setAnsXmlPath(tempAns.y());

                privateTemp2.L(tempAns.y());
                privateTemp2.o("instancesSet");
                cache.setAnsXmlPath(privateTemp2.y());

                var __realCount = cache.getAnsXMLNodesCount();
                for (var __realIndex = 1; __realIndex <= __realCount; __realIndex++)
                {
                    privateTemp2.L(tempAns.y());

                    privateTemp2.o("instancesSet/[");
                    privateTemp2.v(__realIndex);
                    privateTemp2.o("]/instanceId");
                    cache.setAnsXmlPath(privateTemp2.y());
                    outInstanceId.L(cache.getTagValue());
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

            tempAns.L("/StartInstancesResponse/instancesSet/item/instanceId");

            if (cache.isValidPath(tempAns.y()))
            {
                cache.setAnsXmlPath(tempAns.y());
                outInstanceId.L(cache.getTagValue());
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
                    CIDRServiceValue.L(option.AsRawText());
                }
            }
            else if (option.Is("SecurityGroupProtocol"))
            {
                if (!option.IsValueRequest())
                {
                    protocolServiceValue.L(option.AsRawText());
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
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.clientState.M.y(), 947, 916);
                }
                this.clientState.M.L(option.AsRawText());
            }
            else if (option.Is("RamdiskId"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.ServiceName.y(), 784, 823);
                }
                this.ServiceName.L(option.AsRawText());
            }
            else if (option.Is("UserData"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.RegionName.y(), 90, 125);
                }
                this.RegionName.L(option.AsRawText());
            }
            else if (option.Is("InstanceType"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.clientState.L.y(), 233, 206);
                }
                this.clientState.L.L(option.AsRawText());
            }
            else if (option.Is("InstanceIdList"))
            {
                if (option.IsValueRequest())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", this.clientState.y.y(), 302, 265);
                }
                this.clientState.y.L(option.AsRawText());
            }
            else if (option.Is("Url"))
            {
                if (option.IsValueRequest())
                {
                    return this.clientState.I.y();
                }
                // The new URL is applied at once. The HTTPS flag is not changed by it.
                this.clientState.I.L(option.AsRawText());
                this.SetUrl(this.clientState.I.y());
            }
            else if (option.Is("ImageIdList"))
            {
                if (option.IsValueRequest())
                {
                    return this.PayloadBuffer.y();
                }
                this.PayloadBuffer.L(option.AsRawText());
            }
            else if (option.Is("OwnerIdList"))
            {
                if (option.IsValueRequest())
                {
                    return this.HostName.y();
                }
                this.HostName.L(option.AsRawText());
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
