using System;

namespace QuadeRix
{
    /// <summary>
    /// Represents a PGP public or secret key with its user ids, signatures and subkeys.
    /// </summary>
    internal sealed class PgpKey3 : EdiNodeBase
    {
        // Parser states used while reading key packets
        private const int STATE_START = 0;
        private const int STATE_KEYSIG = 1;
        private const int STATE_USERID = 2;
        private const int STATE_USERIDSIG = 3;
        private const int STATE_ATTRIBUTE = 4;
        private const int STATE_SUBKEY = 5;
        private const int STATE_REVOCATION = 6;

		private ElementList m_SubKeys;
		private bool m_bValidSig;
		private TextBuffer2 m_AllUserIds;

		private PgpKeyStore.KeyState m_parsedTags;

		/// <summary>
		/// Constructs an empty public or secret key.
		/// </summary>
		public PgpKey3()
		{
			m_parsedTags = new PgpKeyStore.KeyState();
			m_SubKeys = new ElementList();

			m_parsedTags.m_UserIds = new ElementList();
			m_parsedTags.m_OfflineSignatures = new ElementList();
			m_parsedTags.m_Signatures = new ElementList();
			m_AllUserIds = new TextBuffer2();
			m_parsedTags.m_PrimaryUserIds = new TextBuffer2();
			m_parsedTags.m_SecretPacket = null;
			m_bValidSig = false;
        }

        /// <summary>
        /// Returns whether the key contains private key information.
        /// </summary>
        /// <returns>True if the key contains a secret key, false if not.</returns>
        public bool HasSecretKey()
        {
			return m_parsedTags.m_SecretPacket != null && m_parsedTags.m_SecretPacket.GetTag() == 5;
        }

        /// <summary>
        /// Returns whether no key packet was loaded.
        /// </summary>
        /// <returns>True if not loaded, false if loaded.</returns>
        public bool IsPublicOnly()
        {
			return m_parsedTags.m_SecretPacket == null;
        }

        /// <summary>
        /// Returns whether only a revocation certificate exists.
        /// </summary>
        /// <returns>True if a revocation certificate exists without a key packet.</returns>
        public bool IsPublicUnrevoked()
        {
			// True for a key block read as a standalone revocation certificate: no key packet, but
			// a marked revocation.
			return m_parsedTags.m_SecretPacket == null && !(FindRevocationIndex() < 0);
        }

        /// <summary>
        /// Returns the creation time for this key.
        /// </summary>
        /// <param name="strTimeMsg">The timestamp string.</param>
        public void WriteCreationTime(TextBuffer2 strTimeMsg)
        {
			PgpUtil.AddFormattedDate(m_parsedTags.m_SecretPacket.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", strTimeMsg);
        }

        /// <summary>
        /// Returns the expiration time of the key.
        /// </summary>
        /// <param name="strTimeMsg">The timestamp string.</param>
		public void WriteFingerprint(TextBuffer2 strTimeMsg)
		{
            PgpKey2 user;
			// Version 4 keys take this value from the first user id, and version 3 keys from the
			// key packet. Any other version throws.
			if (m_parsedTags.m_SecretPacket.GetKeyVersion() == 4)
			{
				user = (PgpKey2) m_parsedTags.m_UserIds.GetItem(0);
				PgpUtil.AddExpiration(user.GetKeyExpirationTime(), m_parsedTags.m_SecretPacket.GetCreationTime(), strTimeMsg);
			}
			else if (m_parsedTags.m_SecretPacket.GetKeyVersion() == 3)
			{
				PgpUtil.AddExpiration(PgpUtil.ToSeconds(m_parsedTags.m_SecretPacket.GetValidDays()), m_parsedTags.m_SecretPacket.GetCreationTime(), strTimeMsg);
			}
			else
			{
				throw new ConnectionException(508, "Unknown version, should not happen!");
			}
		}

		/// <summary>
		///  Returns the fingerprint of the key formatted in HEX.
		/// </summary>
		/// <param name="pFP">Returned fingerprint.</param>
		public void WriteKeyId(TextBuffer2 pFP)
		{
		    var dQ = new TextBuffer2();

			// A revocation-only key has no key packet. Both id forms then come from the stored
			// revocation.
			if (IsPublicUnrevoked())
			{
                WriteRevokerId(pFP);
			}
			else
			{
				m_parsedTags.m_SecretPacket.WriteFingerprint(dQ);
				PgpUtil.AddBase64(dQ.ToArray(), dQ.GetLength(), pFP);
			}
		}

        /// <summary>
        /// Returns the fingerprint of the key or of its revocation cert in HEX string.
        /// </summary>
        /// <param name="pFP">Buffer to hold the fingerprint.</param>
		public void WriteRevokerId(TextBuffer2 pFP)
		{
		    var dQ = new TextBuffer2();

			if (IsPublicUnrevoked())
			{
                var t = ((PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(FindRevocationIndex()));
                pFP.Set(t.GetIssuerKeyId());
			}
			else
			{
				m_parsedTags.m_SecretPacket.WriteKeyId(dQ);
				PgpUtil.AddBase64(dQ.ToArray(), dQ.GetLength(), pFP);
			}
		}

		/// <summary>
		/// Returns the secondary user ids of this key.
		/// </summary>
		/// <param name="pDesc">Returned description.</param>
		public void WriteUserIds(TextBuffer2 pDesc)
		{
			BuildUserIdText(false);
			pDesc.b(m_parsedTags.m_PrimaryUserIds.GetText(), m_parsedTags.m_PrimaryUserIds.GetLength());
		}

		/// <summary>
		/// Gets the user id text of this key.
		/// </summary>
		/// <returns>The user id text.</returns>
		public string GetUserIdText()
		{
			System.Collections.Generic.IEnumerable<char> strText;
			// Only versions above 3 use the key packet's algorithm value. Older keys use the value
			// 255.
			if (m_parsedTags.m_SecretPacket.GetKeyVersion() > 3)
			{
				strText = PgpUtil.PublicKeyAlgorithmName(m_parsedTags.m_SecretPacket.GetAlgorithmId());
			}
			else
			{
				strText = PgpUtil.PublicKeyAlgorithmName(255);
			}
			return strText as string;
		}

		/// <summary>
		/// Gets the algorithm of this key.
		/// </summary>
		/// <returns>The algorithm.</returns>
		public int GetOsMajorVersion()
		{
			int nAlg = m_parsedTags.m_SecretPacket.GetVersionNumber();
			return nAlg;
		}

        /// <summary>
        /// Gets length of key type.
        /// </summary>
        /// <returns>The key length.</returns>
        public int GetKeyByteSize()
        {
			// GetKeySize() is multiplied by 8, so the result is in bits. For example, 256 gives 2048.
			int nLen = m_parsedTags.m_SecretPacket.GetKeySize() * 8;
			return nLen;
        }

        /// <summary>
        /// Gets the combined key flags of the primary key and all subkeys.
        /// </summary>
        /// <returns>The combined flags.</returns>
        public int GetSubkeyFlags()
        {
			var ds1 = ((PgpKey2) m_parsedTags.m_UserIds.GetItem(0));
			int nAlgAll = ds1.GetKeyFlags();

			// Flags of the first user id are ORed with each subkey's flags. For example, 2 | 12
			// gives 14.
			for (int i = 0; i < m_SubKeys.GetCount(); i++)
			{
                var t = ((PgpSubkey) m_SubKeys.GetItem(i));
				nAlgAll |= t.GetLookupText();
			}
			return nAlgAll;
        }

        /// <summary>
        /// Gets type of primary key.
        /// </summary>
        /// <returns></returns>
		public int GetUserIdFlags()
		{
			var ds1 = ((PgpKey2) m_parsedTags.m_UserIds.GetItem(0));
			int nType = ds1.GetOsMajorVersion();
			return nType;
		}

		/// <summary>
		/// Gets the primary user id of this key.
		/// </summary>
		/// <param name="pKeyDesc">Returned user id.</param>
		public void WriteUserIdList(TextBuffer2 pKeyDesc)
		{
			BuildUserIdText(false);
			pKeyDesc.b(m_AllUserIds.GetText(), m_AllUserIds.GetLength());
		}

		/// <summary>
		/// Sets the name of the user id.
		/// </summary>
		/// <param name="pName">New user name.</param>
		public void WriteUserIdComment(TextBuffer2 pName)
		{
            var ds1 = ((PgpKey2)m_parsedTags.m_UserIds.GetItem(0));
            ds1.GetPreferredSymmetricAlgorithms(pName);
		}

		/// <summary>
		/// Sets the comment of the user id.
		/// </summary>
		/// <param name="pComment">New comment.</param>
		public void WriteUserIdTrust(TextBuffer2 pComment)
		{
            var ds1 = ((PgpKey2)m_parsedTags.m_UserIds.GetItem(0));
            ds1.GetPreferredHashAlgorithms(pComment);
        }

		/// <summary>
		/// Sets the email address of the user id.
		/// </summary>
		/// <param name="pEmail">New email address.</param>
		public void WriteUserIdAttributes(TextBuffer2 pEmail)
		{
            var ds1 = ((PgpKey2)m_parsedTags.m_UserIds.GetItem(0));
            ds1.GetPreferredCompressionAlgorithms(pEmail);
        }

		/// <summary>
		/// Gets the joined text of all revocation entries that are not marked.
		/// </summary>
		/// <param name="pUserInfo">Returned text.</param>
		public void WriteUserIdsJoined(TextBuffer2 pUserInfo)
		{
			for (int i = 0; i < m_parsedTags.m_OfflineSignatures.GetCount() ; i++)
			{
				var ds1 = ((PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(i));
				if (ds1.IsKeyRevocation())
				{
					continue;
				}

				if (pUserInfo.GetLength() > 0)
				{
					pUserInfo.Append(", ");
				}

				var text = new TextBuffer2();
				text.Set(ds1.GetDotNetLabelText());
				PgpUtil.Trim(text);
				pUserInfo.Append(text.GetText());
			}
		}

        /// <summary>
        /// Returns whether the revocation cert exists.
        /// </summary>
        /// <returns>True if revocation cert exists.</returns>
        public bool HasRevocationSignature()
        {
			return FindRevocationIndex() >= 0;
        }

        /// <summary>
        /// Gets the state of the revocation cert.
        /// </summary>
        /// <returns>The revocation state, 0 if there is none.</returns>
        public int GetRevokerAlgorithm()
        {
            PgpRevocation pRevoke;
			int rNum;
			if (HasRevocationSignature())
			{
				pRevoke = (PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(FindRevocationIndex());
				rNum = pRevoke.GetFrameworkLabel();
			}
			else
            {
				rNum = 0;
            }
			return rNum;
        }

        /// <summary>
        /// Gets the reason for revocation.
        /// </summary>
        /// <param name="pReason">Returned reason.</param>
		public void WriteRevokerInfo(TextBuffer2 pReason)
		{
			pReason.Reset();

			if (HasRevocationSignature())
			{
				var ds1 = ((PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(FindRevocationIndex()));
				ds1.GetRevocationReason(pReason);
			}
		}

		/// <summary>
		/// Grabs a reference to this key's list of subkeys.
		/// </summary>
		/// <returns>Subkeys.</returns>
        public ElementList GetFrameworkLabel()
        {
			System.Collections.ArrayList subKeys = m_SubKeys;
            return subKeys as ElementList;
        }

		/// <summary>
		/// Grabs a reference to this key's list of user ID's.
		/// </summary>
		/// <returns>User ids.</returns>
        public ElementList GetUserIds()
        {
			System.Collections.ArrayList m_UserIds = m_parsedTags.m_UserIds;
            return m_UserIds as ElementList;
        }

		/// <summary>
		/// Grabs a reference to this key's list of revocations.
		/// </summary>
		/// <returns>Revocations.</returns>
		public ElementList GetRevocations()
		{
			object m_OfflineSignatures = m_parsedTags.m_OfflineSignatures;
			return (ElementList) m_OfflineSignatures;
		}

		/// <summary>
		/// Copies the public key into another key object.
		/// </summary>
		/// <param name="pDest">Destination.</param>
		public void CopyFrom(PgpKey3 pDest)
		{
			var pCurrDest = pDest;

			// Only the key packet is copied by serialization. Subkeys, user ids, attributes and
			// revocations are cloned or copied per item.
			pCurrDest.m_parsedTags.m_SecretPacket = new KeyPacketBase();
			pDest.m_parsedTags.m_SecretPacket.Feed(m_parsedTags.m_SecretPacket.ToByteArray(), m_parsedTags.m_SecretPacket.GetPublicLength());

			try
			{
				int i;

				for (i = 0; i < m_SubKeys.GetCount(); i++)
				{
					var pNewPacket2 = (PgpSubkey) m_SubKeys.GetItem(i);
					var pSubKey = new PgpSubkey();
					pNewPacket2.CopyTo(pSubKey, true);
					SessionHandler.CollectState(pDest.m_SubKeys, pSubKey, 418, 455);
				}

				for (i = 0; i < m_parsedTags.m_UserIds.GetCount(); i++)
				{
					SessionHandler.CollectState(pDest.m_parsedTags.m_UserIds, ((PgpKey2) m_parsedTags.m_UserIds.GetItem(i)).Clone(), 333, 296);
				}

				for (i = 0; i < m_parsedTags.m_OfflineSignatures.GetCount(); i++)
				{
					SessionHandler.CollectState(pDest.m_parsedTags.m_OfflineSignatures, ((PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(i)).Clone(), 789, 880);
				}

				for (i = 0; i < m_parsedTags.m_Signatures.GetCount(); i++)
				{
					SessionHandler.CollectState(pDest.m_parsedTags.m_Signatures, ((PgpUserId) m_parsedTags.m_Signatures.GetItem(i)).Clone(), 460, 425);
				}
			}
			catch (System.Exception e)
			{
				throw new ConnectionException(e);
			}
		}

        /// <summary>
        /// Returns whether a user id matches the filter.
        /// </summary>
        /// <param name="strFilterData">The filter data.</param>
        /// <returns></returns>
        public bool HasUserId(string strFilterData)
        {
            return FindUserIdIndex(strFilterData) > -1;
        }

		/// <summary>
		/// Returns whether the key or any sub key matches the filter.
		/// </summary>
		/// <param name="strFilterData"></param>
		/// <returns></returns>
		public bool HasRevocationFor(string strFilterData)
        {
			return FindKeyIndex(strFilterData) > -1;
        }

        /// <summary>
        /// Decrypts the secret key.
        /// </summary>
        /// <param name="pPass">Pass key to decrypt secret key.</param>
        public void SetSecretKeyName(string pPass)
        {
            if (!HasSecretKey())
            {
                throw new ConnectionException(508, "No secret key, should not happen!");
            }

			SecretKeyPacket secKey = (SecretKeyPacket)m_parsedTags.m_SecretPacket;
            secKey.DecryptSecretData(pPass);
        }

		/// <summary>
		/// Decrypts the secret key and encrypts it again with a new pass phrase.
		/// </summary>
		/// <param name="pPass">The pass.</param>
		/// <param name="pNew">The new.</param>
		public void SetSecretKeyPassphrase(string pPass, string pNew)
		{
            if (!HasSecretKey())
            {
                throw new ConnectionException(508, "No secret key, should not happen!");
            }

			SecretKeyPacket secKey = (SecretKeyPacket)m_parsedTags.m_SecretPacket;
			secKey.DecryptSecretData(pPass);
			secKey.EncryptSecretData(pNew);
		}

		/// <summary>
		/// Adds a user ID signed by the master key to this key object.
		/// </summary>
		/// <param name="vkm">The vkm.</param>
		/// <param name="pEmail">E-mail to sign.</param>
		/// <param name="pType">Type to sign.</param>
		/// <param name="pKeyDesc">The key desc.</param>
        public void AddSigningSubkey(PgpKey3 vkm, string pEmail, byte pType, string pKeyDesc)
        {
			if (vkm is null || !vkm.HasSecretKey())
            {
                throw new ConnectionException(508, "No secret key, should not happen!");
            }

			var pId = ((PgpKey2) m_parsedTags.m_UserIds.GetItem(0));
			AddUserId(pKeyDesc, (SecretKeyPacket) vkm.m_parsedTags.m_SecretPacket, pEmail, GetSubkeyFlags(), pType, pId.GetKeyExpirationTime());
			BuildUserIdText(true);
		}

        /// <summary>
        /// Signs all user IDs and subkeys of this key object
        /// </summary>
        /// <param name="vkm">The key to sign.</param>
        /// <param name="pEmail">The email to sign.</param>
        /// <param name="pKeyType">The key type.</param>
		public void CertifyTarget(PgpKey3 vkm, string pEmail, int pKeyType)
		{
			int nLen;

			if (vkm is null || !vkm.HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}

			vkm.CheckNotRevoked(0);
			SecretKeyPacket pSecretKey = (SecretKeyPacket) vkm.FindKeyPacket("*", false, true);

			if (pSecretKey is null)
            {
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
            }

			for (nLen = 0; nLen < m_parsedTags.m_UserIds.GetCount(); nLen++)
			{
				var ds1 = ((PgpKey2) m_parsedTags.m_UserIds.GetItem(nLen));
				ds1.SignUserId(pSecretKey, pEmail, pKeyType);
			}

			for (nLen = 0; nLen < m_SubKeys.GetCount(); nLen++)
			{
				((PgpSubkey) m_SubKeys.GetItem(nLen)).Sign(pSecretKey, pEmail, pKeyType);
			}
		}

		/// <summary>
		/// Signs a hash.
		/// </summary>
		/// <param name="pType">Type to sign.</param>
		/// <param name="pHash">The hash to sign.</param>
		public void WriteSecretKeyTo(byte pType, DataWriter pHash)
		{
		    TextBuffer2 pSignture;

			if (!HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}

			CheckNotRevoked(0);
			SecretKeyPacket pSecretKey = (SecretKeyPacket) FindKeyPacket("*", false, true);

			if (pSecretKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

            pSignture = new TextBuffer2();

			pHash.n(pType);
			pHash.y(pSecretKey.GetAlgorithmId());
			pHash.H(0);
			pSecretKey.WriteKeyId(pSignture);
			pHash.P(pSignture.ToArray(), pSignture.GetLength());
		}

		/// <summary>
		/// Sign a PGP signature object with the private key and embed the resultant signature into it.
		/// </summary>
		/// <param name="hashAlg">Hash instance to use.</param>
		/// <param name="pType">Type to sign.</param>
		/// <param name="pKeyDesc">Key id to sign.</param>
		/// <param name="pSignPacket">Returned signature.</param>
        public void SignSecretKeyPacket(System.Security.Cryptography.HashAlgorithm hashAlg, byte pType, string pKeyDesc, PgpVerifierKey pSignPacket)
        {
			if (!HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}

			CheckNotRevoked(0);
			SecretKeyPacket pSecretKey = (SecretKeyPacket) FindKeyPacket("*", false, true);

			if (pSecretKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			pSignPacket.SetSignatureType(0);
			pSignPacket.UseSignatureType(0);
			pSignPacket.SetHashAlgorithm(pType);
			pSignPacket.SetPublicKeyAlgorithm((int)pSecretKey.GetAlgorithmId());
			pSignPacket.SignHash(pSecretKey, pKeyDesc, hashAlg);
		}

        /// <summary>
        /// Validate signature
        /// </summary>
        /// <param name="pSigText">The text to verify.</param>
        /// <param name="pKeyDesc">Key id to verify.</param>
        /// <param name="hashAlg">Hash to verify.</param>
        /// <returns></returns>
        public bool VerifySignature(PgpVerifierKey pSigText, string pKeyDesc, System.Security.Cryptography.HashAlgorithm hashAlg)
        {
            bool bVerify;
			CheckNotRevoked(pSigText.GetCreationTime());
			KeyPacketBase pPubKey = FindKeyPacket(pKeyDesc, false, true);

			if (pPubKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			bVerify = pSigText.VerifyHash(pPubKey, hashAlg);
			return bVerify;
        }

        /// <summary>
        /// Encrypt session key.
        /// </summary>
        /// <param name="sessionKey">Buffer containing session key.</param>
		public void EncryptSecretKey(CipherWriter sessionKey)
		{
			CheckNotRevoked(0);
			var pSecretKey = FindKeyPacket("*", true, false);

			if (pSecretKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			TextBuffer2 nFp = new TextBuffer2();

			// The recipient key id is written before the algorithm and the encrypted key data.
			pSecretKey.WriteKeyId(nFp);
            sessionKey.A(nFp.ToArray(), nFp.GetLength());

            sessionKey.F(pSecretKey.GetAlgorithmId());
			try
			{
				var keyData = pSecretKey.CreatePublicKeyAlgorithm();
				sessionKey.v(keyData);
			}
			catch (System.Security.Cryptography.CryptographicException e)
			{
				throw new ConnectionException(e, 123, "Cannot encrypt secret key.");
			}
		}

        /// <summary>
        /// Decrypt session key
        /// </summary>
        /// <param name="sessionKey">Buffer containing session key.</param>
        /// <param name="pass">pass phrase to decrypt session key.</param>
		public void DecryptSecretKey(CipherWriter sessionKey, string pass)
		{
			if (!HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}
			TextBuffer2 ds1 = new TextBuffer2();
			// The 8-byte key id carried in the session key packet selects the decrypting key or
			// subkey.
			PgpUtil.AddBase64(sessionKey.j(), 8, ds1);
			CheckNotRevoked(0);
			SecretKeyPacket pSecretKey = (SecretKeyPacket) FindKeyPacket(ds1.GetText(), true, false);

			if (pSecretKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			try
			{
				var SessionKeyData = pSecretKey.GetKeyParameters(pass);
				sessionKey.c(SessionKeyData);
			}
			catch (System.Security.Cryptography.CryptographicException e)
			{
				throw new ConnectionException(e, 130, "Cannot decrypt secret key.");
			}
		}

        /// <summary>
        /// Signs the matching user id, or all user ids for "*", with the signer's key.
        /// </summary>
        /// <param name="signer">The signing key.</param>
        /// <param name="pEmail">Passed to the signature.</param>
        /// <param name="pType">Type to sign.</param>
        /// <param name="pUserId">User id filter, "*" for all.</param>
		public void CertifyUserIds(PgpKey3 signer, string pEmail, byte pType, string pUserId)
		{
			int nFirst;
			int nEnd;

			if (signer is null || !signer.HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}

			signer.CheckNotRevoked(0);
			nFirst = 0;
			nEnd = 0;
			var pFilter = new TextBuffer2();
			pFilter.Set(pUserId);
			// A filter other than "*" certifies exactly one user id, which must exist. "*"
			// certifies all user ids in the range 0..count.
			if (!pFilter.dn("*"))
			{
				nFirst = FindUserIdIndex(pUserId);
				if (!(nFirst > -1))
				{
					throw new ConnectionException(508, "No user id, should not happen!");
				}
				nEnd = nFirst + 1;
			}
			else
			{
				nFirst = 0;
				nEnd = m_parsedTags.m_UserIds.GetCount();
			}

			signer.CheckNotRevoked(0);
			SecretKeyPacket pSecKey = (SecretKeyPacket) signer.FindKeyPacket("*", false, true);

			if (pSecKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			for (; nFirst < nEnd; nFirst++)
			{
				var pUser = (PgpKey2) m_parsedTags.m_UserIds.GetItem(nFirst);
				var pSig = new PgpVerifierKey();
				// Type 16 is used as the certification signature type here.
				pSig.SetSignatureType(16);
				pSig.UseSignatureType(16);
				pSig.SetHashAlgorithm(pType);
				pSig.SetPublicKeyAlgorithm((int)pSecKey.GetAlgorithmId());
				pSig.CertifyBound(pSecKey, m_parsedTags.m_SecretPacket, pEmail, (PgpPacket)pUser.GetFrameworkLabel());
				pUser.AddCertification(pSig, 2);
			}
		}

        /// <summary>
        /// Verifies a certification made by the signer's key.
        /// </summary>
        /// <param name="signer">The signing key.</param>
        /// <param name="pSig">The signature.</param>
        /// <param name="pTarget">The signed packet.</param>
        /// <returns>True if the signature is valid.</returns>
		public bool VerifyCertificate(PgpKey3 signer, PgpVerifierKey pSig, PgpPacket pTarget)
		{
			if (pSig == null)
			{
				return false;
			}

			try
			{
				signer.CheckNotRevoked(pSig.GetCreationTime());
			}
			catch (System.Exception)
			{
				return false;
			}

			var pKeyId = new TextBuffer2();
			signer.m_parsedTags.m_SecretPacket.WriteKeyId(pKeyId);
			// The signer's key id must equal the signature's issuer id over the key id length
			// before the cryptographic check runs. Every failure, including exceptions, returns
			// false.
			if (!pKeyId.D(pSig.GetIssuerKeyId(), pKeyId.GetLength()))
			{
				return false;
			}

			try
			{
				return pSig.VerifyBoundCertification(signer.m_parsedTags.m_SecretPacket, m_parsedTags.m_SecretPacket, pTarget);
			}
			catch (System.Exception)
			{
				return false;
			}
		}

        /// <summary>
        /// Passes the primary key packet to all revocations, user ids and subkeys.
        /// </summary>
		public void ApplyKeyToPackets()
		{
			int i;

			for (i = 0; i < m_parsedTags.m_OfflineSignatures.GetCount(); i++)
			{
				((PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(i)).Verify(m_parsedTags.m_SecretPacket);
			}

			for (i = 0; i < m_parsedTags.m_UserIds.GetCount(); i++)
			{
				((PgpKey2) m_parsedTags.m_UserIds.GetItem(i)).VerifySignature(m_parsedTags.m_SecretPacket);
			}

			for (i = 0; i < m_SubKeys.GetCount(); i++)
			{
				((PgpSubkey) m_SubKeys.GetItem(i)).VerifyBinding(m_parsedTags.m_SecretPacket);
			}
		}

        /// <summary>
        /// Adds a revoke certificate to the key
        /// </summary>
        /// <param name="vkm">The vkm.</param>
        /// <param name="pEmail">The p email.</param>
        /// <param name="pKeyDesc">Filter for the key or subkey to revoke.</param>
        /// <param name="pType">Type of the p.</param>
        /// <param name="nRevokeType">The revocation type.</param>
        /// <param name="pReason">The revocation reason.</param>
        public void RevokeKey(PgpKey3 vkm, string pEmail, string pKeyDesc, byte pType, int nRevokeType, string pReason)
		{
			// A key that already carries a revocation mark cannot be revoked again.
			// vkm.CheckNotRevoked dereferences vkm before the null check that follows.
			if (HasRevocationSignature())
			{
				throw new ConnectionException(139, "The key is revoked already.");
			}

			vkm.CheckNotRevoked(0);
			if (vkm is null || !vkm.HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}

			// A signer that does not hold the target key or subkey itself must be listed as a
			// revoker on this key.
			if (!vkm.HasRevocationFor(pKeyDesc))
			{
				var nDesc = new TextBuffer2();
				vkm.WriteKeyId(nDesc);
				if (!IsRevokerPresent(nDesc.GetText()))
                {
					throw new ConnectionException(140, "The secret key is not revoker of target key.");
				}
			}
			SecretKeyPacket pSecKey = (SecretKeyPacket) vkm.FindKeyPacket("*", false, true);

			if (pSecKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			var pSig = new PgpVerifierKey();
			var nKeyId = FindKeyIndex(pKeyDesc);
			// FindKeyIndex returns 0 for the primary key and index + 1 for subkeys. Index 1 or
			// more gives a type 40 subkey revocation, and otherwise type 32. A filter that matches
			// nothing (-1) is treated as the primary key.
			var bSub = nKeyId >= 1;

			pSig.SetSignatureType(bSub ? 40 : 32);
			pSig.UseSignatureType(bSub ? 40 : 32);
			pSig.SetHashAlgorithm(pType);
			pSig.SetPublicKeyAlgorithm((int)pSecKey.GetAlgorithmId());
			pSig.SetRevocationCode(nRevokeType);
			pSig.SetRevocationReason(pReason);

			EdiNodeBase pTarget;
			if (bSub)
			{
				pTarget = ((PgpSubkey) m_SubKeys.GetItem(nKeyId - 1)).GetSubkeyPacket();
			}
			else
			{
				pTarget = m_parsedTags.m_SecretPacket;
			}
            pSig.CertifyBound(pSecKey, m_parsedTags.m_SecretPacket, pEmail, (PgpPacket)pTarget);

			if (bSub)
			{
				var secKey = (PgpSubkey) m_SubKeys.GetItem(nKeyId - 1);
				secKey.AddSignature(pSig);
			}
			else
			{
				var pPacker = new PgpRevocation();
                pPacker.Initialize(vkm.m_parsedTags.m_SecretPacket, pSig);
				pPacker.SetRevocationState(2);
				SessionHandler.CollectState(m_parsedTags.m_OfflineSignatures, pPacker, 276, 369);
			}
        }

        /// <summary>
        /// Writes the revocation cert for the key or subkey matching the filter.
        /// </summary>
        /// <param name="key">Filter for the key or subkey.</param>
        /// <param name="pDefaultReason">Returned revocation cert.</param>
		public void WriteRevocationCertificate(string key, TextBuffer2 pDefaultReason)
        {
            bool bIsSub;
            bool bValid;
            bool bWriteKey;
            PgpSubkey pSubKey = null;

            int nKeyId = FindKeyIndex(key);
			bIsSub = nKeyId >= 1;
			if (bIsSub)
			{
				pSubKey = (PgpSubkey) m_SubKeys.GetItem(nKeyId - 1);
			}

			// A primary-key certificate needs an existing revocation mark. A subkey certificate
			// needs IsRevoked() to be true on that subkey. Otherwise an exception is thrown.
			if (nKeyId >= 0 && (bIsSub || HasRevocationSignature()))
			{
				bValid = !bIsSub || pSubKey.IsRevoked();
			}
			else
			{
				bValid = false;
			}

			if (!bValid)
			{
				throw new ConnectionException(508, "Cannot generate revocation cert, should not happen!");
			}

			bWriteKey = true;
			if (!bIsSub)
			{
				// This uses the last revocation entry. If that entry names this key itself, only
				// its signature is written, giving a standalone certificate. Otherwise the whole
				// key ring is written.
				var pSig = (PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(m_parsedTags.m_OfflineSignatures.GetCount() - 1);
				bWriteKey = !HasRevocationFor(pSig.GetIssuerKeyId());
			}

			if (bWriteKey)
			{
				WriteKeyRing(this, pDefaultReason);
			}
			else
			{
				var pSig = (PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(m_parsedTags.m_OfflineSignatures.GetCount() - 1);
                var tmp = new ElementList();
                SessionHandler.CollectState(tmp, pSig.GetSignature(), 150, 243);
                KeyRingIo.m(tmp, pDefaultReason);
            }
        }

        /// <summary>
        /// Add a revoker to the key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="email"></param>
        /// <param name="algorithmAuth"></param>
        /// <param name="revokeAlg"></param>
        /// <param name="sensitive"></param>
        public void AddRevoker(PgpKey3 key, string email, byte algorithmAuth, string revokeAlg, bool sensitive)
		{
            PgpVerifierKey pSig;

            if (key is null || !key.HasSecretKey())
			{
				throw new ConnectionException(508, "No secret key, should not happen!");
			}

			if (PgpUtil.IsEmpty(revokeAlg))
            {
                throw new ConnectionException(508, "Revoker is empty, should not happen!");
            }

			if (IsRevokerPresent(revokeAlg))
            {
				throw new ConnectionException(508, "Revoker already exist, should not happen!");
			}

			key.CheckNotRevoked(0);
			var pSecKey = (SecretKeyPacket) key.FindKeyPacket("*", false, true);

			if (pSecKey is null)
			{
				throw new ConnectionException(128, PgpUtil.PacketErrorText(128));
			}

			pSig = new PgpVerifierKey();
			var user = new TextBuffer2();
			PgpUtil.AddBase64Decoded(revokeAlg, user);
			// Type 31 is a signature on the key packet itself. It carries the revoker's id
			// converted by PgpUtil.AddBase64Decoded, and a sensitivity flag.
			pSig.SetSignatureType(31);
			pSig.UseSignatureType(31);
			pSig.SetHashAlgorithm(algorithmAuth);
			pSig.SetPublicKeyAlgorithm((int)pSecKey.GetAlgorithmId());
			pSig.SetRevocationKey(user.ToArray(), user.GetLength());
			pSig.SetSensitive(sensitive);
			pSig.SetExportable(false);
			pSig.Certify(pSecKey, email, (PgpPacket)m_parsedTags.m_SecretPacket);

			var pPacket = new PgpRevocation();
			pPacket.Initialize(m_parsedTags.m_SecretPacket, pSig);
			pPacket.SetRevocationState(2);

			SessionHandler.CollectState(m_parsedTags.m_OfflineSignatures, pPacket, 449, 420);
		}

        /// <summary>
        /// Determines whether the specified revoker is present.
        /// </summary>
        /// <param name="revoker">The revoker.</param>
        /// <returns>
        ///   <c>true</c> if revoker is present; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRevokerPresent(string revoker)
		{
			if (PgpUtil.IsEmpty(revoker))
			{
				return false;
			}
			var key = new TextBuffer2();

			for (int i = 0; i < m_parsedTags.m_OfflineSignatures.GetCount(); i++)
			{
				var pRev = (PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(i);
				key.Set(pRev.GetDotNetLabelText());
				if (key.dv(revoker))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Imports the revocation cert of another key into this key.
		///  </summary>
		///<param name="pVkm">Key holding the revocation cert.</param>
		public void ImportRevocation(PgpKey3 pVkm)
		{
			int nRev = pVkm.FindRevocationIndex();

			if (nRev < 0)
			{
				throw new ConnectionException(508, "Not revocation cert key, should not happen!");
			}

			var pOsig = (PgpRevocation) pVkm.m_parsedTags.m_OfflineSignatures.GetItem(nRev);

			// The new entry is appended before it is filled. With a secret key present, a copy of
			// the key packet is bound, so the stored packet instance is not shared.
			var pSig = new PgpRevocation();
			SessionHandler.CollectState(m_parsedTags.m_OfflineSignatures, pSig, 577, 548);
			if (HasSecretKey())
			{
				var pSigPacket = new KeyPacketBase();
				pSigPacket.Feed(m_parsedTags.m_SecretPacket.ToByteArray(), m_parsedTags.m_SecretPacket.GetPublicLength());
				pSig.Initialize(pSigPacket, pOsig.GetSignature());
			}
			else
			{
				pSig.Initialize(m_parsedTags.m_SecretPacket, pOsig.GetSignature());
			}
            pSig.Verify(m_parsedTags.m_SecretPacket);
		}

        /// <summary>
        /// Copies revocations and subkey data into another key.
        /// </summary>
        /// <param name="pVkcpy">The pVkcpy.</param>
		public void MergeKeyRing(PgpKey3 pVkcpy)
        {
            // The destination's revocation list is cleared and then holds the same entries as this
            // key's, not copies. Subkeys are merged pairwise by index, so pVkcpy needs at least as
            // many subkeys as this key.
            ElementList pCpySubKeys = pVkcpy.GetRevocations();
            ElementList pCpyMySubKeys = m_parsedTags.m_OfflineSignatures;
            ListClearer.ClearList(pCpySubKeys, 'ʷ', 'ˤ');
			for (int i = 0; i < pCpyMySubKeys.GetCount(); i++)
			{
                SessionHandler.CollectState(pCpySubKeys, (PgpRevocation)pCpyMySubKeys.GetItem(i), 916, 1009);
            }

            var pCpyOfflineSig = pVkcpy.GetFrameworkLabel();
            var pCpyMyOfflineSig = m_SubKeys;

			for (int nLen = 0; nLen < pCpyMyOfflineSig.GetCount(); nLen++)
			{
                ((PgpSubkey)pCpyMyOfflineSig.GetItem(nLen)).CopySignaturesTo((PgpSubkey)pCpyOfflineSig.GetItem(nLen));
            }
        }

        /// <summary>
        /// Gets the index of the first marked revocation cert.
        /// </summary>
        /// <returns>Index of the revocation cert, or -1 if none exists.</returns>
        private int FindRevocationIndex()
        {
            for (int i = 0; i < m_parsedTags.m_OfflineSignatures.GetCount(); i++)
            {
                var pRev = ((PgpRevocation)m_parsedTags.m_OfflineSignatures.GetItem(i));
                if (pRev.IsKeyRevocation())
                {
                    return i;
                }
            }
            return -1;
        }

       #region private

        /// <summary>
        /// Flags without bit 2 (signing) are rejected. The new user id gets a type 19 signature
        /// made by key over the user id packet.
        /// </summary>
        private void AddUserId(string pKeyDesc, SecretKeyPacket key, string pEmail, int nSubKey, byte pType, int _HashType)
        {
			// The test uses bit 2 of the combined flags.
			if (((nSubKey) & 2) == 0)
			{
				throw new ConnectionException(508, "The key cannot be used to signature, should not happen!");
			}

			CheckNotRevoked(0);
			var pHashKeyDesc = new KeyMaterial();
            pHashKeyDesc.y(pKeyDesc);

			var pPktKeyInfo = new PgpKey2();
			pPktKeyInfo.SetUserIdPacket(pHashKeyDesc);

			var pPkt = new PgpVerifierKey();
            pPkt.SetSignatureType(19);
            pPkt.UseSignatureType(19);
            pPkt.SetKeyFlags(nSubKey);
            pPkt.SetHashAlgorithm(pType);
            pPkt.SetKeyExpiration(_HashType);
			pPkt.SetPublicKeyAlgorithm((int)key.GetAlgorithmId());

			pPkt.Certify(key, pEmail, (PgpPacket)pHashKeyDesc);
			pPktKeyInfo.SetSignature(pPkt, 2);

			SessionHandler.CollectState(m_parsedTags.m_UserIds, pPktKeyInfo, 257, 356);
        }

        /// <summary>
        /// A flags value above 0 decides usage: an encryption key needs bit 4 or 8, and a signing
        /// key needs bit 2. Without flags (-1), the algorithm id alone excludes 17 and 3 from
        /// encryption and 16 and 2 from signing.
        /// </summary>
        private bool IsUsable(int nAlg, int nHashType, bool bRequireEnc, bool bRequireSign)
        {
			if (nHashType > 0)
			{
				if (bRequireEnc && (nHashType & 4) == 0 && (nHashType & 8) == 0)
				{
					return false;
				}
				if (bRequireSign && (nHashType & 2) == 0)
				{
					return false;
				}
			}
            else
            {
				if (bRequireEnc && (nAlg == 17 || nAlg == 3))
				{
					return false;
				}
				if (bRequireSign && (nAlg == 16 || nAlg == 2))
				{
					return false;
				}
			}
			return true;
        }

        /// <summary>
        /// Gets packet contains the public key.
        /// </summary>
        /// <param name="pFilter">User ids.</param>
        /// <param name="bRequireEnc">True for encryption.</param>
        /// <param name="bRequireSign">True for signing.</param>
        /// <returns></returns>
		private KeyPacketBase FindKeyPacket(string pFilter, bool bRequireEnc, bool bRequireSign)
		{
			PgpKey2 pMaint;
			var pSub = new TextBuffer2();
			pSub.Set(pFilter);

			PgpSubkey pCom = null;
			if (pSub.GetLength() <= 0 ||
				pSub.dn("*"))
			{
				pMaint = (PgpKey2) m_parsedTags.m_UserIds.GetItem(0);
				if (IsUsable((int)m_parsedTags.m_SecretPacket.GetAlgorithmId(), pMaint.HasSignature() ? pMaint.GetKeyFlags() : -1, bRequireEnc, bRequireSign))
				{
					return m_parsedTags.m_SecretPacket;
				}

				for (int i = 0; i < m_SubKeys.GetCount(); i++)
				{
					pCom = (PgpSubkey) m_SubKeys.GetItem(i);
					// Subkeys for which IsRevoked() is true are skipped. Their flags are used only when
					// GetOsMajorVersion() reports that the subkey has flags.
					if (!pCom.IsRevoked() && IsUsable(pCom.GetKeyAlgorithm(), pCom.GetOsMajorVersion() ? pCom.GetLookupText() : -1, bRequireEnc, bRequireSign))
					{
						return pCom.GetSubkeyPacket() as KeyPacketBase;
					}
				}
			}
			else
			{
				// A user id match always means the primary key (index 0). Only when no user id
				// matches is the filter tried as a key id.
				int nMatch = HasUserId(pFilter) ? 0 : -1;
				if (nMatch <= -1)
					nMatch = FindKeyIndex(pFilter);

				if (nMatch == 0)
				{
					pMaint = (PgpKey2) m_parsedTags.m_UserIds.GetItem(0);
					if (IsUsable((int)m_parsedTags.m_SecretPacket.GetAlgorithmId(), pMaint.HasSignature() ? pMaint.GetKeyFlags() : -1, bRequireEnc, bRequireSign))
					{
						return m_parsedTags.m_SecretPacket;
					}
				}
				else if (nMatch > 0)
				{
					pCom = (PgpSubkey) m_SubKeys.GetItem(nMatch - 1);
					if (!pCom.IsRevoked() && IsUsable(pCom.GetKeyAlgorithm(), pCom.GetOsMajorVersion() ? pCom.GetLookupText() : -1, bRequireEnc, bRequireSign))
					{
						return pCom.GetSubkeyPacket() as KeyPacketBase;
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Throws if the key is revoked at the given time.
        /// </summary>
        /// <param name="lTime">Timestamp to check, 0 for none.</param>
		private void CheckNotRevoked(long lTime)
		{
			if (HasRevocationSignature())
			{
				int lRevState = GetRevokerAlgorithm();
				bool bRevoked;
				if (lTime == 0 || (lRevState != 1 && lRevState != 3))
				{
					bRevoked = true;
				}
				else
				{
					var pRevoker = (PgpRevocation) m_parsedTags.m_OfflineSignatures.GetItem(FindRevocationIndex());
					bRevoked = !pRevoker.IsCreatedAfter(lTime);
				}

				if (bRevoked)
				{
					throw new ConnectionException(139, "The key is revoked.");
				}
			}
		}

        /// <summary>
        /// The new subkey gets a type 24 binding signature made by key over the subkey packet
        /// before the subkey is appended.
        /// </summary>
        private void AddSubkey(PgpSubkey pSubKey, SecretKeyPacket key, string pEmail, int nSubKey, byte pType, int dHashType)
        {
            var pSig = new PgpVerifierKey();
            pSig.SetSignatureType(24);
            pSig.UseSignatureType(24);
            pSig.SetKeyFlags(nSubKey);
            pSig.SetHashAlgorithm(pType);
            pSig.SetKeyExpiration(dHashType);
            pSig.SetPublicKeyAlgorithm((int)key.GetAlgorithmId());
            pSig.Certify(key, pEmail, (PgpPacket)pSubKey.GetSubkeyPacket());
            pSubKey.SetBindingSignature(pSig);

			SessionHandler.CollectState(m_SubKeys, pSubKey, 419, 454);
        }

        private void BuildUserIdText(bool bReload)
        {
            PgpKey2 pUserId;
            PgpKey2 pPrimaryKeyUserId;

            // The text is rebuilt when bReload is set or when m_AllUserIds is still empty.
            // Otherwise the cached text is kept, which is why AddSigningSubkey passes true after
            // adding a user id.
            if (!(bReload || !(m_AllUserIds.GetLength() > 0)))
            {
                return;
            }

			m_AllUserIds.Reset();
			m_parsedTags.m_PrimaryUserIds.Reset();

			if (m_parsedTags.m_UserIds.GetCount() <= 0)
			{
				return;
			}

			pUserId = null;
			// With a single user id, it becomes the whole list and m_PrimaryUserIds stays empty.
			if (m_parsedTags.m_UserIds.GetCount() == 1)
			{
				pUserId = (PgpKey2) m_parsedTags.m_UserIds.GetItem(0);
				m_AllUserIds.Set(pUserId.GetUserId());
				return;
			}

			pPrimaryKeyUserId = null;
			// The search starts at index 0, so every user id may be chosen as the primary one.
			// The others are then listed after it.
			for (int i = 0; i < m_parsedTags.m_UserIds.GetCount(); i++)
			{
				pUserId = (PgpKey2) m_parsedTags.m_UserIds.GetItem(i);
				if (pPrimaryKeyUserId == null || pUserId.IsNewerThan(pPrimaryKeyUserId))
				{
				    pPrimaryKeyUserId = pUserId;
				}
			}
			if (pPrimaryKeyUserId is null)
			{
                return;
			}

			m_AllUserIds.Set(pPrimaryKeyUserId.GetUserId());

			for (int i = 0; i < m_parsedTags.m_UserIds.GetCount(); i++)
			{
				pUserId = (PgpKey2) m_parsedTags.m_UserIds.GetItem(i);
				if (ReferenceEquals(pUserId, pPrimaryKeyUserId))
				{
					continue;
				}
				if (m_parsedTags.m_PrimaryUserIds.GetLength() > 0)
				{
					m_parsedTags.m_PrimaryUserIds.Append(", ");
				}
				m_parsedTags.m_PrimaryUserIds.Append(pUserId.GetUserId());
			}
		}

		/// <summary>
		/// Gets the index of the user id matching the filter.
		/// </summary>
		/// <param name="revoker">The filter data passed.</param>
		/// <returns>Found index or -1.</returns>
        private int FindUserIdIndex(string revoker)
		{
			var pCur = new TextBuffer2();
			if (PgpUtil.IsEmpty(revoker))
			{
				return -1;
			}
			pCur.Append('<');
			pCur.Append(revoker);
			pCur.Append('>');
			var pRev = new TextBuffer2();
			pRev.Set(revoker);
			// The bracketed "<filter>" form is only tried when the filter holds '@' after its
			// first character. This lets an address match a user id of the form "Name <address>".
			bool bMail = pRev.IndexOf("@") > 0;
			for (int i = 0; i < m_parsedTags.m_UserIds.GetCount(); i++)
			{
				var ds1 = ((PgpKey2) m_parsedTags.m_UserIds.GetItem(i));
				pRev.Set(ds1.GetUserId());
				if (pRev.dE(revoker))
				{
					return i;
				}

				if (bMail && pRev.IndexOf(pCur.GetText()) > 0)
				{
					return i;
				}
			}
			return -1; // not found
		}

		/// <summary>
		/// Searches the primary key and all of the sub keys for a match of a given key ID.
		/// </summary>
		/// <param name="filter">search filter.</param>
		/// <returns>0 for the primary key, index + 1 of the sub key if found, -1 otherwise.</returns>
		private int FindKeyIndex(string filter)
		{
			if (PgpUtil.IsEmpty(filter))
			{
				return -1;
			}
		    var uids = new TextBuffer2();
            this.WriteKeyId(uids);
		    var reason = new TextBuffer2();
            this.WriteRevokerId(reason);

			if (uids.dy(filter) || reason.dy(filter))
			{
				return 0;
			}

			for (int i = 0; i < m_SubKeys.GetCount(); i++)
			{
				var pSubKey = (PgpSubkey) m_SubKeys.GetItem(i);

				uids.Set(pSubKey.GetFingerprint());
				reason.Set(pSubKey.GetKeyId());

				if (uids.dy(filter) || reason.dy(filter))
				{
					return i + 1;
				}
			}

			return -1;
		}

		/// <summary>
		/// Attaches a signature packet to the last subkey. No sanity checking is done, so use wisely.
		/// </summary>
		private void AttachSubkeySignature(PgpVerifierKey pSignature)
		{
			// Types 24 and 25 go through SetBindingSignature on the last subkey, and types 40 and 32 through AddSignature.
			// Other signature types in the subkey section are dropped without an error.
			if (pSignature.GetSignatureType() == 24 ||
				pSignature.GetSignatureType() == 25 ||
				pSignature.GetSignatureType() == 40 ||
				pSignature.GetSignatureType() == 32)
			{
				if (m_parsedTags.m_SecretPacket is null)
					throw new ConnectionException(119, "Missing Primary key packet.");

				if (m_SubKeys.GetCount() <= 0)
					throw new ConnectionException(119, "Missing User Id packet.");

				var pLastSubKeyPacket = ((PgpSubkey)m_SubKeys.GetItem(m_SubKeys.GetCount() - 1));

                if (pSignature.GetSignatureType() == 24 || pSignature.GetSignatureType() == 25)
					pLastSubKeyPacket.SetBindingSignature(pSignature);
				else
                    pLastSubKeyPacket.AddSignature(pSignature);
			}
		}

		/// <summary>
		/// Attaches a signature packet to the last user id. No sanity checking is done, use wisely since actual packet is used.
		/// </summary>
		private void AttachUserIdSignature(PgpVerifierKey pSignature)
		{
			if (pSignature.GetSignatureType() >= 16 && pSignature.GetSignatureType() <= 19)
			{
				if (m_parsedTags.m_SecretPacket is null)
					throw new ConnectionException(119, "Missing Primary key packet.");

				if (m_parsedTags.m_UserIds.GetCount() <= 0)
					throw new ConnectionException(119, "Missing User Id packet.");

                var pLastUserIdPacket = (PgpKey2) m_parsedTags.m_UserIds.GetItem(m_parsedTags.m_UserIds.GetCount() - 1);

                var pUserId = new TextBuffer2();
                m_parsedTags.m_SecretPacket.WriteKeyId(pUserId);
                // The first 8 bytes of the signature's issuer are compared with this key's id.
                // Self-signatures go through SetSignature, and signatures by other keys go through AddCertification.
                if (pUserId.D(pSignature.GetIssuerKeyId(), 8))
                    pLastUserIdPacket.SetSignature(pSignature, 0);
                else
					pLastUserIdPacket.AddCertification(pSignature, 0);
			}
		}

        #region static

		/// <summary>
		/// Loads PGP Public or Secret key objects from the data.
		/// </summary>
		/// <param name="pKeyText">Data containing encoded public or secret keys.</param>
		/// <param name="nPos">Length of the key data.</param>
		/// <param name="ayKeys">Key list receiving the loaded keys.</param>
		/// <param name="bIgnoreErrors">Whether to skip invalid keys instead of raising an exception.</param>
		/// <param name="pEncode">List receiving load failure messages.</param>
		public static void ParseKeyRing(byte[] pKeyText, int nPos, ElementList ayKeys, bool bIgnoreErrors, StringList pEncode)
		{
            int i = 0;
            PgpKey3 pKey;
            TextBuffer2 sb;

			ElementList pKeyBlocks;
			int nStage;

			if (pKeyText is null || nPos <= 0)
				return;

			pKeyBlocks = new ElementList();

			KeyRingIo.c(pKeyBlocks, pKeyText, nPos);

			if (pKeyBlocks.GetCount() <= 0)
			{
				return;
			}

			nStage = STATE_START;
			pKey = null;
			sb = new TextBuffer2();

			// Packets are read as a state machine; "i--" in a branch re-reads the same packet in
			// the next state. Tag 12 packets are skipped in every state.
			for (i = 0; i < pKeyBlocks.GetCount(); i++)
			{
				PgpPacket pKatan = (PgpPacket)pKeyBlocks.GetItem(i);
				if (pKatan.GetTag() == 12)
				{
					continue;
				}
				try
				{
					switch (nStage)
					{
						// A new primary key packet (tag 6 public, tag 5 secret) or a revocation
						// (tag 2) starts a key. The previous key is only appended to ayKeys here,
						// so the last key of the data is added after the loop.
						case STATE_START:
							if (pKey != null)
							{
								SessionHandler.CollectState(ayKeys, pKey, 455, 418);
							}
							pKey = new PgpKey3();
							if (pKatan.GetTag() == 6 || pKatan.GetTag() == 5)
							{
								// Tag 6 gets a plain KeyPacketBase and tag 5 a SecretKeyPacket.
								// HasSecretKey later tests the tag 5 form.
								pKey.m_parsedTags.m_SecretPacket = pKatan.GetTag() == 6 ? new KeyPacketBase() : new SecretKeyPacket();
								pKey.m_parsedTags.m_SecretPacket.Feed(pKatan.ToByteArray(), pKatan.GetLength());
								nStage = STATE_KEYSIG;
							}
							else if (pKatan.GetTag() == 2)
							{
								// A key block that opens with a signature is treated as a
								// standalone revocation certificate. The packet is re-read in
								// STATE_REVOCATION so it is stored with a null key packet.
								nStage = STATE_REVOCATION;
								i--;
							}
							else
							{
								// When errors are ignored, the message is left in sb and the
								// recovery block below skips to the next primary key packet.
								sb.Set("Invalid key data. Unexpected packet type.");
								if (!bIgnoreErrors)
								{
					                throw new ConnectionException(117, sb.GetText());
								}
							}
							break;

						case STATE_KEYSIG:
						case STATE_REVOCATION:
							// Signatures right after the key packet are stored as revocations. In
							// a revocation-only block the stage moves straight to subkeys once the
							// signature is stored, because no user ids follow.
							if (pKatan.GetTag() == 2)
							{
								var pRevocation = new PgpRevocation();
								pRevocation.Initialize(pKey.m_parsedTags.m_SecretPacket, (PgpVerifierKey)pKatan);
								SessionHandler.CollectState(pKey.m_parsedTags.m_OfflineSignatures, pRevocation, 868, 769);
								if (nStage == STATE_REVOCATION)
								{
									nStage = STATE_SUBKEY;
								}
							}
							else
							{
								// The first packet that is not a signature ends the direct key
								// signatures and is re-read as a user id.
								nStage = STATE_USERID;
								i--;
							}
							break;

						case STATE_USERID:
						case STATE_USERIDSIG:
							// Tag 13 user id packets may repeat. Each is followed by its own
							// signatures, which AttachUserIdSignature ties to the last user id
							// added.
							if (pKatan.GetTag() == 13)
							{
								var pUserId = new PgpKey2();
								pUserId.SetUserIdPacket((KeyMaterial)pKatan);
								SessionHandler.CollectState(pKey.m_parsedTags.m_UserIds, pUserId, 111, 10);
								nStage = STATE_USERIDSIG;
							}
							else if (nStage != STATE_USERID && pKatan.GetTag() == 2)
							{
							    pKey.AttachUserIdSignature((PgpVerifierKey)pKatan);
							}
							else
							{
								if (nStage == STATE_USERID)
								{
									sb.Set("Invalid key data. Expected User Id packet.");
									if (bIgnoreErrors)
									{
										break;
									}
					                throw new ConnectionException(117, sb.GetText());
								}
								// Anything else after at least one user id is re-read as an
								// attribute or subkey packet.
								nStage = STATE_ATTRIBUTE;
								i--;
							}
							break;

						case STATE_ATTRIBUTE:
							// Tag 17 attribute packets go into m_Signatures. A signature that
							// follows is attached to the last attribute, which must exist, or
							// GetItem gets index -1.
							if (pKatan.GetTag() == 17)
							{
								var pCmm = new PgpUserId();
								pCmm.SetUserIdPacket((AttributeData)pKatan);
								SessionHandler.CollectState(pKey.m_parsedTags.m_Signatures, pCmm, 323, 294);
							}
							else if (pKatan.GetTag() == 2)
							{
								var pRev = (PgpUserId) pKey.m_parsedTags.m_Signatures.GetItem(pKey.m_parsedTags.m_Signatures.GetCount() - 1);
								pRev.AddSignature((PgpVerifierKey)pKatan);
							}
							else if (pKatan.GetTag() == 13)
							{
								nStage = STATE_USERIDSIG;
								i--;
							}
							else
							{
                				nStage = STATE_SUBKEY;
								i--;
							}
							break;

						case STATE_SUBKEY:
							// Tags 14 and 7 are public and secret subkeys. Any other packet ends
							// the key and is re-read as the start of the next one.
							if (pKatan.GetTag() == 14 || pKatan.GetTag() == 7)
							{
								var pSecKey = new PgpSubkey();
								pSecKey.SetKeyPacket((KeyPacketBase)pKatan);
								SessionHandler.CollectState(pKey.m_SubKeys, pSecKey, 645, 736);
							}
							else if (pKatan.GetTag() == 2)
							{
								pKey.AttachSubkeySignature((PgpVerifierKey)pKatan);
							}
							else
							{
								nStage = STATE_START;
								i--;
							}
							break;
					}
				}
				catch (ConnectionException e)
				{
					if (!bIgnoreErrors)
						throw;
					sb.Append(e.Describe());
				}
				// Recovery skips forward to the next tag 6 or tag 5 packet. The "i--" lets the for
				// loop's "i++" land on it, so it is parsed in STATE_START.
				if (bIgnoreErrors && sb.GetLength() > 0)
				{
					for (i++; i < pKeyBlocks.GetCount(); i++)
					{
						pKatan = (PgpPacket)pKeyBlocks.GetItem(i);
						if (pKatan.GetTag() == 6 || pKatan.GetTag() == 5)
						{
							// Reset the read offset and break loop
							i--;
							break;
						}
					}
					// A failure is only reported, and the partial key dropped, when another key
					// follows. If the data ends, the broken key reaches the check after the loop.
					if (i != pKeyBlocks.GetCount())
					{
						ReportLoadFailure(pKey, sb.GetText(), pEncode);
						pKey = null;
					}
					nStage = STATE_START;
					sb.Reset();
				}
			}

			// The last key is only kept if parsing reached at least STATE_USERID, meaning a key
			// packet and its direct signatures were read.
			if (pKey != null && nStage >= 2)
			{
                ayKeys.Add(pKey);
			}
			else
			{
				if (!bIgnoreErrors)
                    throw new ConnectionException(117, "Invalid key data.");
                ReportLoadFailure(pKey, "Invalid key data.", pEncode);
			}
		}

		public static void WriteKeyRing(PgpKey3 pKey, TextBuffer2 pLoadResult)
		{
			var pKeys = new ElementList();
			CollectPackets(pKey, true, pKeys);
			KeyRingIo.m(pKeys, pLoadResult);
		}

		public static void WriteKeyRings(ElementList pKeys, TextBuffer2 pLoadResult)
		{
			if (pKeys is null || pKeys.GetCount() <= 0)
			{
				return;
			}
			var pKeySet = new ElementList();
			for (int i = 0 ; i < pKeys.GetCount() ; i++)
			{
				CollectPackets((PgpKey3) pKeys.GetItem(i), true, pKeySet);
			}
			KeyRingIo.m(pKeySet, pLoadResult);
		}

		/// <summary>
		/// Packets are emitted in key-ring order: the primary key, revocations, user ids with their
		/// signatures, attributes with their signatures, then subkeys with their signatures. This
		/// matches the order ParseKeyRing expects back.
		/// </summary>
		public static void CollectPackets(PgpKey3 pKey, bool bMakeFirstPrimary, ElementList pKeys)
		{
			// The primary key and user id checks apply only when bMakeFirstPrimary is set.
			// Otherwise a null key packet is passed straight to CollectState.
			if (bMakeFirstPrimary && pKey.m_parsedTags.m_SecretPacket is null)
			{
				throw new ConnectionException(118, "Invalid key structure. Key must has primary key packet.");
			}

			SessionHandler.CollectState(pKeys, pKey.m_parsedTags.m_SecretPacket, 496, 405);
			for (int j = 0 ; j < pKey.m_parsedTags.m_OfflineSignatures.GetCount() ; j++)
			{
                var pSig = ((PgpRevocation) pKey.m_parsedTags.m_OfflineSignatures.GetItem(j));
				SessionHandler.CollectState(pKeys, pSig.GetSignature(), 883, 790);
			}
			if (bMakeFirstPrimary && pKey.m_parsedTags.m_UserIds.GetCount() <= 0)
			{
				throw new ConnectionException(118, "Invalid key structure. Key must has one user id packet at least.");
			}
			for (int j = 0 ; j < pKey.m_parsedTags.m_UserIds.GetCount() ; j++)
			{
				var pUserId = ((PgpKey2) pKey.m_parsedTags.m_UserIds.GetItem(j));
				SessionHandler.CollectState(pKeys, pUserId.GetFrameworkLabel(), 547, 582);
				pUserId.CollectSignatures(pKeys);
			}
			for (int j = 0 ; j < pKey.m_parsedTags.m_Signatures.GetCount() ; j++)
			{
                var pSig = (PgpUserId) pKey.m_parsedTags.m_Signatures.GetItem(j);
				SessionHandler.CollectState(pKeys, pSig.GetUserIdPacket(), 960, 933);
                pSig.CollectSignatures(pKeys);
			}
			for (int j = 0 ; j < pKey.m_SubKeys.GetCount() ; j++)
			{
				var pSecKey = ((PgpSubkey) pKey.m_SubKeys.GetItem(j));
				SessionHandler.CollectState(pKeys, pSecKey.GetSubkeyPacket(), 932, 961);
                pSecKey.CollectSignatures(pKeys);
            }
		}

		/// <summary>
		/// Creates a private (and public keyblock) key.
		///  </summary>
		/// <param name="sUid">The user id.</param>
		/// <param name="pPass">The pass phrase.</param>
		/// <param name="setType">Key usage flags.</param>
        /// <param name="nHashAlg">The hash algorithm</param>
		/// <param name="nEncAlg">The symmetric algorithm protecting the secret key.</param>
		/// <param name="nType">The public key algorithm.</param>
		/// <param name="nHmSize">Master key size.</param>
		/// <param name="nSubElgKeysize">Subkey Elgamal algorithm size.</param>
		/// <param name="nRevokeType">Expiration value.</param>
		/// <param name="bPutKeyIdInPublicEntry">if set to <c>true</c> a version 3 key is created.</param>
		public static PgpKey3 CreateKey(string sUid, string pPass, int setType, byte nHashAlg, byte nEncAlg, byte nType, int nHmSize, int nSubElgKeysize, int nRevokeType, bool bPutKeyIdInPublicEntry)
		{
            PgpKey3 key = new PgpKey3();

			key.m_parsedTags.m_SecretPacket = new SecretKeyPacket();
            object bMasterBi;
			bMasterBi = PgpUtil.NewPublicKeyAlgorithm((int)nType, nHmSize);
            ((SecretKeyPacket)key.m_parsedTags.m_SecretPacket).SetKeyParameters(bMasterBi);

            ((SecretKeyPacket)key.m_parsedTags.m_SecretPacket).SetSymmetricAlgorithm((int)nEncAlg);
            ((SecretKeyPacket)key.m_parsedTags.m_SecretPacket).SetVersion(bPutKeyIdInPublicEntry ? 3 : 4);
			// Only the version 3 form takes a value derived from nRevokeType in the key packet
			// itself. Version 4 takes it through the signatures that AddUserId and AddSubkey
			// create.
			if (bPutKeyIdInPublicEntry)
			{
                ((SecretKeyPacket)key.m_parsedTags.m_SecretPacket).SetValidDays(PgpUtil.ToDays(nRevokeType));
			}
            ((SecretKeyPacket)key.m_parsedTags.m_SecretPacket).EncryptSecretData(pPass);

			// For algorithm 17 with encryption usage bits (mask 12, that is 4|8) requested, the
			// master key keeps only the other usage bits. A separate algorithm 16 subkey carries
			// the encryption bits. For example, setType 14 gives the user id signature flags 2 and
			// the subkey flags 12.
			if (nType == 17 && (setType & 12) != 0)
			{
				key.AddUserId(sUid, (SecretKeyPacket)key.m_parsedTags.m_SecretPacket, pPass, setType & ~12, nHashAlg, nRevokeType);

				var pSecKey = new SecretSubkeyPacket();
				var pSubKey = new PgpSubkey();
				bMasterBi = PgpUtil.NewPublicKeyAlgorithm(16, nSubElgKeysize);
				pSecKey.SetKeyParameters(bMasterBi);
				((KeyPacketBase)pSecKey).SetAlgorithmId((byte)16);
                pSecKey.EncryptSecretData(pPass);
				pSubKey.SetKeyPacket((KeyPacketBase)pSecKey);

				key.AddSubkey(pSubKey, (SecretKeyPacket)key.m_parsedTags.m_SecretPacket, pPass, setType & 12, nHashAlg, nRevokeType);
			}
			else
			{
				key.AddUserId(sUid, (SecretKeyPacket)key.m_parsedTags.m_SecretPacket, pPass, setType, nHashAlg, nRevokeType);
			}

			return key;
		}

		private static void ReportLoadFailure(PgpKey3 pKey, string strId, StringList pEncode)
		{
			var filter = new TextBuffer2();
			var strMassage = new TextBuffer2();

			if (pKey != null && !pKey.IsPublicOnly())
			{
				try
				{
					pKey.WriteRevokerId(filter);
				}
				catch (System.Exception) { }
			}

			strMassage.Set("Failed to load key. ");
			strMassage.Append(strId);
			if (filter.GetLength() > 0)
			{
				strMassage.Append(" Key Id: ");
				strMassage.b(filter.GetText(), filter.GetLength());
			}

			pEncode.o(strMassage.GetText(), strMassage.GetLength());
		}

        #endregion
        #endregion
        internal sealed class KeyHolder
        {
            internal AssemblyRegistry context;

            internal KeyHolder()
            {
            }
        }
    }
}
