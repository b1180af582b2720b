/*
 * Answers per-partner AS2 settings from one of two sources, chosen on each call. When GetTc
 * returns a test case, that test case supplies the value or a fixed literal is returned. Otherwise
 * the partner's stored attributes are read through ((NG)this).C.GetAttr. Each attribute key is
 * Ne.bho joined with a per-setting member of Ne, and the raw value is handed to ku.GG for strings,
 * ku.Gu for flags or ku.GC for integers, together with a literal second argument. The getters need
 * no call order: each one is independent and calls GetAttr again every time.
 */
using System;


namespace MelmeTro.As2Ops
{
    using AS2Connector32g;
    internal sealed class As2Info : AS2Connector32g.No
    {
        public As2Info(RSBContext ctx)
            : base(ctx, Util.PARTNER_TYPE)
        {
        }

        public As2Info(InSituTestCase tc)
            : base(tc)
        {
        }

        /// <summary>
        /// This is an explicit cast of bhb. A null bhb gives null, which selects the attribute
        /// branch in every getter below, while a bhb of any other type makes the cast throw.
        /// </summary>
        public InSituTestCase GetTc()
        {
            return (InSituTestCase)bhb;
        }

        public string GetFriendlyName()
        {
            // Test mode yields null here rather than an attribute value, so callers must handle
            // null as well as the attribute result.
            if (GetTc() != null) return null;
            else return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.r), "");
        }

        public string GetUrl()
        {
            if (GetTc() != null)
            {
                return GetTc().GetUrl();
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.Go), "");
            }
        }

        public bool IsSignOutgoing()
        {
            if (GetTc() != null)
            {
                return GetTc().IsSigned();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.GF), false);
            }
        }

        public bool IsEncryptOutgoing()
        {
            if (GetTc() != null)
            {
                return GetTc().IsEncrypted();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.GN), false);
            }
        }

        /// <summary>
        /// In test mode both incoming and outgoing signing map to the same IsSigned flag, and the
        /// two encryption getters likewise share IsEncrypted. Only the configured path tells the
        /// directions apart, through separate attribute keys.
        /// </summary>
        public bool IsSignIncoming()
        {
            if (GetTc() != null)
            {
                return GetTc().IsSigned();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.Gk), false);
            }
        }

        public bool IsEncryptIncoming()
        {
            if (GetTc() != null)
            {
                return GetTc().IsEncrypted();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.GA), false);
            }
        }

        public bool IsCompressOutgoing()
        {
            if (GetTc() != null)
            {
                return GetTc().IsUseCompression();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.Gl), false);
            }
        }

        /// <summary>
        /// The request, sign and sync MDN getters each map to their own test-case flag, so unlike
        /// signing and encryption they stay independent in test mode.
        /// </summary>
        public bool IsMdnRequest()
        {
            if (GetTc() != null)
            {
                return GetTc().IsMdnRequested();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.GV), false);
            }
        }

        public bool IsMdnSign()
        {
            if (GetTc() != null)
            {
                return GetTc().IsMdnSigned();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.GZ), false);
            }
        }

        public bool IsMdnSync()
        {
            if (GetTc() != null)
            {
                return GetTc().IsMdnSync();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.oC), false);
            }
        }

        public string GetEncryptCert()
        {
            if (GetTc() != null)
            {
                // In test mode the certificate name from the test case is passed to ku.uk together
                // with the test case's request directory. The signing and MDN signing certificate
                // getters below use the same pattern.
                return ku.uk(GetTc().GetTestRequestDir(), GetTc().GetEncryptionCert());
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.oB), "");
            }
        }

        public string GetSignCert()
        {
            if (GetTc() != null)
            {
                return ku.uk(GetTc().GetTestRequestDir(), GetTc().GetSigVerifyCert());
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.oG), "");
            }
        }

        public string GetMdnSignCert()
        {
            if (GetTc() != null)
            {
                return ku.uk(GetTc().GetTestRequestDir(), GetTc().GetMdnSigVerifyCert());
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.oG), "");
            }
        }

        /// <summary>
        /// HTTP authentication is off for test cases, and the type, user and password getters
        /// return null there, so auth settings come only from the attributes.
        /// </summary>
        public bool IsUseHttpAuth()
        {
            if (GetTc() != null)
            {
                return false;
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.oj), false);
            }
        }

        public string GetHttpAuthType()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.oP), "");
            }
        }

        public string GetHttpAuthUser()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.ox), "");
            }
        }

        public string GetHttpAuthPassword()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.oM), "");
            }
        }

        public string GetEncryptionAlgorithm()
        {
            if (GetTc() != null)
            {
                return GetTc().GetSymAlg();
            }
            else
            {
                // The configured path passes "3DES" as ku.GG's second argument. In test mode
                // GetSymAlg's value is returned directly without that literal, so a null or empty
                // test-case value passes straight through.
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dG), "3DES");
            }
        }

        public string GetSignatureAlgorithm()
        {
            if (GetTc() != null)
            {
                return GetTc().GetHashAlg();
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.@do), "");
            }
        }

        /// <summary>
        /// Test mode forces this to true while the configured path passes false;
        /// GetLogChunkedRequest follows the same pattern.
        /// </summary>
        public bool IsSendFilenameInContentType()
        {
            if (GetTc() != null)
            {
                return true;
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.dd), false);
            }
        }

        public bool IsAllowSSLv2Protocol()
        {
            if (GetTc() != null)
            {
                return false;
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.dI), false);
            }
        }

        public string GetAS2Version()
        {
            if (GetTc() != null)
            {
                // Test cases report "1.2", the same literal the configured path passes to ku.GG.
                return "1.2";
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dH), "1.2");
            }
        }

        public string GetMdnOptions()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dW), "");
            }
        }

        public string GetMessageID()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dT), "");
            }
        }

        public bool IsDecodeQuotedPrintable()
        {
            if (GetTc() != null)
            {
                return false;
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.dj), false);
            }
        }

        /// <summary>
        /// Like GetMdnOptions and GetMessageID, this getter and the three alternate-certificate
        /// getters return null in test mode.
        /// </summary>
        public string GetLocalAS2Id()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dx), "");
            }
        }

        public string GetAlternateCert()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dM), "");
            }
        }

        public string GetAlternateCertSubject()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                // "*" is passed here instead of the empty string that the other
                // alternate-certificate getters pass.
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.dY), "*");
            }
        }

        public string GetAlternateCertPassword()
        {
            if (GetTc() != null)
            {
                return null;
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.de), "");
            }
        }

        public string GetDirRestart()
        {
            // Unlike most getters, this one tests bhb directly instead of GetTc(). Because GetTc
            // only casts bhb, both tests choose the same branch for an InSituTestCase. In test
            // mode "../Restart" is handed to ku.uk together with IC().
            if (bhb != null)
            {
                return ku.uk(IC(), "../Restart");
            }
            else
            {
                return ku.GG(((NG)this).C.GetAttr(Ne.bho + Ne.GY), "");
            }
        }

        public bool IsSupportRestart()
        {
            if (GetTc() != null)
            {
                return GetTc().IsAs2Restart();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.bio), false);
            }
        }

        public bool GetSupportChunkedEncoding()
        {
            if (GetTc() != null)
            {
                return GetTc().IsChunkedEncoding();
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.bip), false);
            }
        }

        public bool GetLogChunkedRequest()
        {
            if (GetTc() != null)
            {
                return true;
            }
            else
            {
                return ku.Gu(((NG)this).C.GetAttr(Ne.bho + Ne.biq), false);
            }
        }

        public string GetDirLogsSend()
        {
            // Appends the literal %MessageID% token to the string from IB(). The token is left
            // unexpanded here, as in the received and async-MDN variants below.
            return IB() + "/%MessageID%";

        }

        public string GetDirLogsReceived()
        {
            return Iu() + "/%MessageID%";

        }

        public string GetDirLogsAsyncMdn()
        {
            return IG() + "/%MessageID%";

        }

        public int GetAsyncMDNTimeout()
        {
            // Test mode returns 600 without reading any attribute. Otherwise the attribute is
            // passed to ku.GC with 60, so the two modes use different literals.
            if (bhb != null)
            {
                return 600;
            }
            else
            {
                return ku.GC(((NG)this).C.GetAttr(Ne.bho + Ne.bir), 60);
            }
        }

    }
}
