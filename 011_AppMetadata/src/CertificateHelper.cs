/*
 * Reads fields out of native certificate contexts, finds certificates in certificate stores, opens
 * stores from raw bytes and builds Schannel credential handles, with every certificate and store
 * passed around as an IntPtr. The class holds no state; each method is static and works only on
 * the pointers and values it is given. FindCertificate and FindCertificateBySerial walk a store by
 * passing each returned context back into the next CertApi.o call, starting from null.
 * FindCertificate falls back to ContainsNormalizedName when its first subject lookup fails.
 * Failures are reported as NSSystemException, and a search that matches nothing also throws rather
 * than returning IntPtr.Zero.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using nsoftware.Sys.Internal.Public;
namespace App.Metadata {

      /// <summary>
      /// Helpers wrapping Windows API functions related to certificate stores and Schannel credentials.
      /// </summary>
      internal sealed class CertificateHelper
      {
         public CertificateHelper() {}

         /// <summary>
         /// Returns the certificate's subject as text, or "" when CertApi.v returns zero. dwParam
         /// must point to a valid CERT_CONTEXT; unlike GetEncodedBytes, there is no null check
         /// here.
         /// </summary>
         unsafe internal static string GetSubject(IntPtr dwParam) 
         {
            CERT_CONTEXT* certCtx = (CERT_CONTEXT*)(void*)dwParam;
            string certSubject;
            unsafe
            { 
               // 1001 chars is the largest result kept; the full length is passed as the capacity,
               // and new string(char*) stops at the first '\0' written into the buffer.
               char[] subjectBuf = new char[1001];
               // Pinning keeps the array's address fixed while the native call writes into it, so
               // the pointer stays valid until the string is built.
               fixed (char* pbSubjectBuf = subjectBuf)
               {
                  certSubject = 
                     CertApi.v(certCtx->dwCertEncodingType, ref certCtx->pCertInfo->Subject,
                     0x20000003, pbSubjectBuf, subjectBuf.Length) == 0 ? "" : new string(pbSubjectBuf);
               }
            }
            return certSubject;
         }

         /// <summary>
         /// Same steps as GetSubject, applied to the Issuer field of pCertInfo; a zero result from
         /// CertApi.v gives "".
         /// </summary>
         unsafe internal static string GetIssuer(IntPtr dwParam) 
         {
            CERT_CONTEXT* certCtx = (CERT_CONTEXT*)(void*)dwParam;
            string certIssuer;
            unsafe
            { 
               char[] certIssuerBuf = new char[1001];
               fixed (char* pbIssuerBuf = certIssuerBuf)
               {
                  certIssuer = 
                     CertApi.v(certCtx->dwCertEncodingType, ref certCtx->pCertInfo->Issuer,
                     0x20000003, pbIssuerBuf, certIssuerBuf.Length) == 0 ? "" : new string(pbIssuerBuf);
               }
            }
            return certIssuer;
         }

         /// <summary>
         /// Returns the context's encoded bytes as a managed array, or an empty array when dwParam
         /// is IntPtr.Zero.
         /// </summary>
         unsafe internal static byte[] GetEncodedBytes(IntPtr dwParam) 
         {
            CERT_CONTEXT* certCtx = (CERT_CONTEXT*)(void*)dwParam;
            byte[] certEncoded = new byte[0];
            if (certCtx != null)
            {
               unsafe
               { 
                  // The array length comes from cbCertEncoded, so a context with cbCertEncoded of
                  // 0 yields an empty array.
                  certEncoded = new byte[certCtx->cbCertEncoded];
                  fixed (byte* pbCertEncoded = certEncoded)
                  {
                     // The pinned destination, the context's pbCertEncoded pointer and the array
                     // length are handed to MemoryCopier.Y. The array stays pinned only inside
                     // this fixed block.
                     MemoryCopier.Y(pbCertEncoded, certCtx->pbCertEncoded, certEncoded.Length);
                  }
               }
            }
            return certEncoded;
         }

         /// <summary>
         /// Passes the store, the context and dwFlag to CertApi.b with a null final argument. A
         /// false result becomes an exception whose text ends with the string returned by
         /// ErrorMessages.NZ.
         /// </summary>
         unsafe internal static void AddCertificateToStore(IntPtr certStore, IntPtr certContext, int dwFlag)
         {
            bool retval;
            CERT_CONTEXT* psCertCtx = (CERT_CONTEXT*)(void*)certContext;
            retval = CertApi.b(certStore, psCertCtx, dwFlag, 
              null);
            if (retval == false)
            {
               throw new NSSystemException("Can't add certificate to store: " + ErrorMessages.NZ(ErrorMessages.Nx()));
            }
         }

         /// <summary>
         /// ctx is both input and output. Its incoming value is cast to a context pointer, passed
         /// by reference to CertApi.a, and whatever that call leaves in the pointer is written back
         /// to ctx.
         /// </summary>
         unsafe internal static void AddEncodedCertificate(IntPtr certStore, byte[] cert, int encodingType, ref IntPtr ctx)
         {  
             CERT_CONTEXT* certCtx = (CERT_CONTEXT*)(void*)ctx;
             unsafe
             {
                // fixed on a null or empty array yields a null pointer. A null cert still throws
                // NullReferenceException when cert.Length is read just below.
                fixed(byte* pCert = cert)
                {
                   bool retval;
                   retval = CertApi.a(certStore, 65537,  
                      pCert, cert.Length,  
                      encodingType,  
                      ref certCtx);
                   // On failure the exception is thrown before ctx is reassigned, so the caller's
                   // ctx keeps its incoming value.
                   if (retval == false)
                   {
                       throw new NSSystemException("Can't add certificate to store.");
                   }
                }
                // Assigned only after a successful call, so callers see the updated pointer only
                // when no exception was thrown.
                ctx = (IntPtr)certCtx;
             }
         }

      /// <summary>
      /// Looks up one certificate in certStore and returns it as an IntPtr, or throws when nothing
      /// matches. A non-empty subject selects the subject strategies, tried in order: a direct
      /// lookup of the encoded name, a case-insensitive scan using ContainsNormalizedName, then
      /// either a string lookup or, for "*", the first certificate. When subject is null or empty,
      /// base64Cert is matched byte for byte instead. With neither input given, certCtx stays null
      /// and the method throws.
      /// </summary>
      unsafe internal static IntPtr FindCertificate(IntPtr certStore, string subject, byte[] base64Cert, bool checkExpiration) 
      {
         // Starts null so each enumeration below begins from the start of the store; it also makes
         // the final null check throw when no branch runs.
         CERT_CONTEXT* certCtx = null;
         CERT_CONTEXT* certCtxPrev;
         
         unsafe
         { 
            if (subject != null && subject.Length > 0) 
            {
               // cbData is set to 2000, one less than the buffer size. This leaves the initialised
               // terminator slot outside the range handed to CertApi.q.
               char[] blobDataBuf = new char[2001];
               blobDataBuf[0] = '\0'; //Must initialize this wild-card value to "".
               fixed (char* pbBlobDataBuf = blobDataBuf)
               {
                  CRYPT_BLOB bl;
                  // cbData is passed by reference to CertApi.q, so after the call it holds
                  // whatever length that call leaves there.
                  bl.cbData = blobDataBuf.Length - 1;
                  bl.pbData = (IntPtr)pbBlobDataBuf;
                  // The CertApi.o lookup stays inside the fixed block because bl.pbData points
                  // into the pinned buffer. Moving it after the block would let the array move
                  // while the store is searched.
                  CertApi.q(65537, subject, 2,
                     IntPtr.Zero, bl.pbData, ref bl.cbData, IntPtr.Zero);
                  //Get first certificate whose subject matches this name.
                  certCtx = CertApi.o(certStore, 65537, 0,
                     131079, new IntPtr(&bl), null);
               }

               // Second strategy: it runs only when the direct lookup returned nothing.
               if (certCtx == null)
               {
                  // Both sides are lowercased, making the match case-insensitive. Note the order
                  // of arguments: the search text is passed as patt and the certificate's subject
                  // as subjectLower.
                  string subjectLower = subject.ToLower();
                  certCtxPrev = certCtx;
                  // Each call receives the previous result, starting from null. The loop ends with
                  // certCtx null once the store is exhausted, or with the matching context left in
                  // certCtx after break.
                  while ((certCtx = CertApi.o(certStore, 65537,
                     0, 0, IntPtr.Zero, certCtxPrev)) != null)
                  {
                     // A fresh 1001-char buffer per certificate, read the same way as in
                     // GetSubject; a zero result from CertApi.v gives "", which only matches an
                     // empty pattern.
                     char[] buf = new char[1001];
                     buf[0] = '\0'; //Must initialize this wild-card value to "".
                     string certSubject;

                     fixed (char* pbBuf = buf)
                     {
                        certSubject = 
                           CertApi.v(
                           certCtx->dwCertEncodingType,
                           ref certCtx->pCertInfo->Subject,
                           0x20000003,
                           pbBuf, buf.Length) == 0 ? "" : new string(pbBuf);
                     }
                     certSubject = certSubject.ToLower();
                     // For example, a search for "cn=a, o=b" matches a certificate subject
                     // containing "o=b, cn=a", because ContainsNormalizedName also tries the
                     // components in reverse order.
                     if (ContainsNormalizedName(subjectLower, certSubject)) 
                     {
                        break;
                     }

                     certCtxPrev = certCtx;
                  }
               }

               // Third strategy. Here subject is non-empty, so the branch depends only on whether
               // it equals "*".
               if (certCtx == null)
               {
                  IntPtr bl = IntPtr.Zero;
                  //Pass null string ptr if subject is
                  //a wildcard character '*' and therefore
                  //we just want the first certificate in the
                  //store.
                  if (subject.Length > 0 && !subject.Equals("*")) {
                     // The subject is copied into a new array with an explicit '\0' appended and
                     // pinned for the duration of the CertApi.o call. bl points at that copy.
                     fixed (char* pbBuf = (subject + '\0').ToCharArray())
                     {
                        bl = new IntPtr(pbBuf);
                        if (certCtx == null) {
                           certCtx = 
                              CertApi.o(certStore, 
                              65537, 0,
                              524295,
                              bl, null);
                        }
                     }
                  }
                  else
                  {
                     // For "*" no name is used. bl remains IntPtr.Zero and the store is walked
                     // from the start.
                     if (subject.Equals("*"))
                     {                     
                        if (certCtx == null)
                        {
                           certCtxPrev = certCtx;
                           while ((certCtx = CertApi.o(certStore, 65537,
                              0, 0, bl, certCtxPrev)) != null)
                           {
                              // When checkExpiration is true, the only test applied is whether the
                              // property query with id 6 reports a nonzero size. Certificates
                              // reporting zero are skipped. When it is false, the first
                              // certificate is taken.
                              if (checkExpiration)
                              {
                                 //It still has to have a key though.
                                 int bytesNeeded = 0;
                                 // bytesNeeded starts at 0 and is passed by reference with a null
                                 // data pointer, so only the size the call writes back is
                                 // inspected.
                                 WinSSL.CertGetCertificateContextProperty(new IntPtr(certCtx), 6, IntPtr.Zero, ref bytesNeeded);
                                 if (bytesNeeded > 0)
                                 {
                                    break;
                                 }
                              }
                              else
                              {
                                 break;  
                              }
                              certCtxPrev = certCtx;
                           }
                        }
                     }
                  }
               }
            }
            else
            {
               // Byte-matching path: it runs only when subject is null or empty. If base64Cert is
               // also null or empty, nothing is searched and the method throws below.
               if (base64Cert != null && base64Cert.Length > 0)
               {
                  // The bytes are given to WinSSL.CertCreateCertificateContext, and the encoded
                  // bytes of the context it returns are the reference for the comparison.
                  CERT_CONTEXT* psPCertCtx = (CERT_CONTEXT*)(void*)WinSSL.CertCreateCertificateContext(65537, base64Cert, base64Cert.Length);
                  
                  certCtxPrev = certCtx;
                  while ((certCtx = CertApi.o(certStore, 65537, 0,
                     0, IntPtr.Zero, certCtxPrev)) != null)
                  {
                     // The length is compared first, so the byte loop runs only for certificates
                     // of equal encoded size.
                     if (psPCertCtx->cbCertEncoded == certCtx->cbCertEncoded)
                     {
                        bool ok = true;

                        // The loop stops at the first differing byte. ok stays true only if all
                        // cbCertEncoded bytes are equal, and the break then leaves certCtx on that
                        // certificate.
                        for (int i = 0; ok && i < psPCertCtx->cbCertEncoded; i++)
                        {
                           ok = psPCertCtx->pbCertEncoded[i] == certCtx->pbCertEncoded[i];
                        }

                        if (ok) break;                     
                     }

                     certCtxPrev = certCtx;
                  }
               }
            }
         }

         // Shared exit for every strategy: a null result becomes an exception, so callers never
         // receive IntPtr.Zero from this method.
         if (certCtx == null)
         {
               throw new NSSystemException("Cannot find specified certificate.");
         }
         return new IntPtr(certCtx);
      }
         /// <summary>
         /// Walks the whole store from the start and returns the first certificate whose issuer
         /// text and serial-number string both equal the arguments. An empty store, or no match,
         /// throws.
         /// </summary>
         unsafe internal static IntPtr FindCertificateBySerial(IntPtr certStore, string issuer, string serialNumber) 
         {
            CERT_CONTEXT* certCtx = null;
            CERT_CONTEXT* certCtxPrev = certCtx;

            // Both comparisons further down use string.Equals, so they are exact and
            // case-sensitive. The issuer must match the text produced by CertApi.v exactly.
            while ((certCtx = CertApi.o(certStore, 65537,
                  0, 0, IntPtr.Zero, certCtxPrev)) != null)
            {
               //Get issuer name.
               string certIssuer = "";
               unsafe
               {
                  // Read as in GetIssuer. certIssuer stays "" when CertApi.v returns zero.
                  char[] issuerBuf = new char[1001];
                        fixed (char* pbSubjectBuf = issuerBuf)
                        {
                           if ( 0 != CertApi.v(certCtx->dwCertEncodingType, ref certCtx->pCertInfo->Issuer,
                              0x20000003, pbSubjectBuf, issuerBuf.Length) )
                        {
                              certIssuer = new string(pbSubjectBuf);
                           }
                  }
               }
               
               //Get serial number.
               string certSerialNumber = "";

               unsafe
               {
                  byte* pSerNumBlob;
                  pSerNumBlob = (byte*)(void*)certCtx->pCertInfo->SerialNumber.pbData;
                  int tmpLength;
                  tmpLength = certCtx->pCertInfo->SerialNumber.cbData;
                  // The blob is read from its last byte to its first, and each byte becomes two
                  // uppercase hex digits. For example, bytes {0x01, 0xAB} give "AB01".
                  // serialNumber must use this order and uppercase letters to match. A cbData of 0
                  // gives "".
                  while(tmpLength > 0)
                  {
                     certSerialNumber = certSerialNumber + pSerNumBlob[--tmpLength].ToString("X2");
                  }
               }
               
               //Compare issuer & serial number.
               if (certIssuer.Equals(issuer) && certSerialNumber.Equals(serialNumber))
               {
                  break;
               }

               certCtxPrev = certCtx;
            }

            if (certCtx == null)
            {
                     throw new NSSystemException("Cannot find specified certificate.");
            }
            return new IntPtr(certCtx);
         }

         /// <summary>
         /// Returns the PublicKey blob of the passed structure as a new array of PublicKey.cbData
         /// bytes. The struct is taken by value, so only its pointer, not the bytes it refers to,
         /// is copied into the call.
         /// </summary>
         unsafe internal static byte[] GetPublicKeyBytes(CERT_PUBLIC_KEY_INFO clientsub_CERT_PUBLIC_KEY_INFO)
         {
            // A cbData of 0 yields an empty array; fixed then produces a null pointer, and a
            // length of 0 is passed on.
            byte[] PublicKeyBytes = new byte[clientsub_CERT_PUBLIC_KEY_INFO.PublicKey.cbData];
            fixed (byte* pbPKeyBytes = PublicKeyBytes)
            {
               MemoryCopier.Y(pbPKeyBytes, clientsub_CERT_PUBLIC_KEY_INFO.PublicKey.pbData, PublicKeyBytes.Length);
            }
            return PublicKeyBytes;
         }

         /// <summary>
         /// Same steps as GetPublicKeyBytes, applied to Algorithm.Parameters. The array length
         /// comes from that blob's cbData.
         /// </summary>
         unsafe internal static byte[] GetAlgorithmParameters(CERT_PUBLIC_KEY_INFO clientsub_CERT_PUBLIC_KEY_INFO)
         {
            byte[] algParamBytes = new byte[clientsub_CERT_PUBLIC_KEY_INFO.Algorithm.Parameters.cbData];
            fixed (byte* pbPKeyBytes = algParamBytes)
            {
               MemoryCopier.Y(pbPKeyBytes, (byte*)(void*)clientsub_CERT_PUBLIC_KEY_INFO.Algorithm.Parameters.pbData, algParamBytes.Length);
            }
            return algParamBytes;
         }

         /// <summary>
         /// ext must point to a CERT_EXTENSION. pszObjId is read as a null-terminated string of
         /// 8-bit chars into a new managed string.
         /// </summary>
         unsafe internal static string GetExtensionObjectId(IntPtr ext)
         {
            CERT_EXTENSION* psCertExt = (CERT_EXTENSION*)(void*)ext;
            string oidStr = new string((sbyte*)(void*)psCertExt->pszObjId);
            return oidStr;
         }

         unsafe internal static byte[] GetExtensionValue(IntPtr ext)
         {
            CERT_EXTENSION* psCertExt = (CERT_EXTENSION*)(void*)ext;
            CRYPT_BLOB psExtBlob = psCertExt->Value;
            // The result holds Value.cbData bytes; an extension with an empty value returns an
            // empty array.
            byte[] val = new byte[psExtBlob.cbData];
            fixed (byte* pbExtVal = val)
            {
               MemoryCopier.Y(pbExtVal, (byte*)(void*)psExtBlob.pbData, psExtBlob.cbData);
            }
            return val;
         }

         /// <summary>
         /// Returns the extension's fCritical field as stored in the native structure.
         /// </summary>
         unsafe internal static bool IsExtensionCritical(IntPtr ext)
         {
            CERT_EXTENSION* psCertExt = (CERT_EXTENSION*)(void*)ext;
            return psCertExt->fCritical;
         }

         /// <summary>
         /// Walks certStore and, for each context it gets back, tries to read the key provider
         /// information and pass it to CryptAcquireContext. Failures are ignored.
         /// </summary>
         unsafe internal static void AcquireKeyContexts(IntPtr  certStore)
         {
            NativeFixedBuffer psKeyProvInfo;
            CERT_CONTEXT* psCertCtx = null;
            // 65537 is passed to CertApi.o as the second argument, the same value used by every
            // other store call in this class.
            int certStoreType = 65537;

            //Exceptions are not thrown for failed API calls since we want to continue
            //cleaning up in this case.
            while((psCertCtx = CertApi.o(certStore, 
               certStoreType,
               0, 
               0, 
               IntPtr.Zero,
               null)) != null ) {
               int psKeyProvInfoSize;
               
               // Reset to 512 on every pass, because the size is passed by reference and a
               // previous call may have changed it.
               psKeyProvInfoSize = 512;
               IntPtr hProv = IntPtr.Zero;
               // The property with id 2 is read into the stack-allocated NativeFixedBuffer.
               // CryptAcquireContext runs only when CertApi.G returns true.
               if(CertApi.G(psCertCtx, 
                  2, &psKeyProvInfo, ref psKeyProvInfoSize))
               {
                  // The two strings are built from psKeyProvInfo.Start and psKeyProvInfo.End.
                  // Extent is passed with bit 16 ORed in.
                  WinSSL.CryptAcquireContext(ref hProv, 
                     new string(psKeyProvInfo.Start), new string(psKeyProvInfo.End), 
                     psKeyProvInfo.Offset, psKeyProvInfo.Extent | 16u); 
               }
               // Runs on every pass, whether or not the key step succeeded. Each CertApi.o call
               // above passes null rather than the previous context, so the loop ends only once
               // that call returns null.
               CertApi.y(psCertCtx);
            }
         }

         /// <summary>
         /// Opens a store over certRaw by describing it as a CRYPT_BLOB. A null certRaw throws
         /// NullReferenceException when certRaw.Length is read.
         /// </summary>
         unsafe internal static IntPtr OpenStoreFromBytes(byte[] certRaw, string certFormat)
         {
            IntPtr certPtr = IntPtr.Zero;
            fixed(byte* pbCertRaw = certRaw)
            {
               CRYPT_BLOB blob;
               blob.cbData = certRaw.Length;
               blob.pbData = (IntPtr)pbCertRaw;
               // OpenStore is called inside the fixed block because blob.pbData points into the
               // pinned array. The pointer must not outlive the pin.
               certPtr = OpenStore(blob, certFormat);
            }
            return certPtr;
         }

         /// <summary>
         /// Tries up to two CertApi.p calls and returns the first non-zero handle. If both return
         /// IntPtr.Zero, it throws.
         /// </summary>
         unsafe internal static IntPtr OpenStore(CRYPT_BLOB certRaw, string certFormat)
         {
            uint dwFormat = 1u;
            
            // certRaw is a by-value parameter, so &certRaw is the address of this method's own
            // copy. That copy stays valid for both calls.
            IntPtr hCertStore = CertApi.p(&certRaw, certFormat, dwFormat);
            
            if (hCertStore == IntPtr.Zero)
            {
               // An empty certFormat is retried with null and the same flags. A null or non-empty
               // certFormat is retried with 32u added. For example, null is first tried with 1 and
               // then with 33, and "" is tried with "" and then with null, both with 1.
               if (certFormat != null && certFormat.Length == 0)
               {
                  hCertStore = CertApi.p(&certRaw, null, dwFormat);
               }
               else
               {
                  hCertStore = CertApi.p(&certRaw, certFormat, 
                     32u | dwFormat);
               }
            }
            
            // The message combines fixed text with ErrorMessages.cq().
            if (hCertStore == IntPtr.Zero)
            {
               string err = "Cannot open certificate store: " + ErrorMessages.cq();
               throw new NSSystemException(err);
            }
            return hCertStore;
         }
         
         /// <summary>
         /// Builds a SchannelCredentials structure on the stack and passes its address to
         /// SecurityBase.AcquireCredentialsHandle. The structure comes from the protocols, the
         /// direction flags, the optional certificate and the optional algorithm list. A non-null
         /// credHandle passed in is freed first. The caller must use the returned handle, since
         /// reassigning the parameter does not change the caller's variable. A nonzero status frees
         /// the new handle and throws.
         /// </summary>
         unsafe internal static SecHandle AcquireCredentials(int protocols, bool clientMode, bool bothDirections,
            bool totalFreedomBased,
            int useHwEncryption,
            string supportedAlgs,
            string packageName,
            IntPtr certContext,
            SecHandle credHandle)
         {
            // Every field is set explicitly before use. q is set to 4u, and dju receives protocols
            // unchanged.
            SchannelCredentials AuthData = new SchannelCredentials();
            AuthData.djs = null;
            AuthData.u = 0u;
            AuthData.N = 0u;
            AuthData.c = 0u;
            AuthData.djw = 0;
            AuthData.o = 0u;
            AuthData.djr = null;
            AuthData.djq = null;
            AuthData.djt = null;
            AuthData.k = 0u;
            AuthData.q = 4u;

            AuthData.dju = protocols;

            CERT_CONTEXT* psCertCtx;
            GCHandle protHandle = new GCHandle();
            
            // A client always gets 2, and bothDirections is ignored. Only a server chooses between
            // 1 and 3.
            int dwCredUse = 2; //SECPKG_CRED_OUTBOUND
            if (!clientMode)
            {
               dwCredUse = 1; //SECPKG_CRED_INBOUND
               if (bothDirections)
               {
                  dwCredUse = 3; //SECPKG_CRED_BOTH
               }
            }

            // The value chosen here is combined below. For example, a client with
            // totalFreedomBased false ends with 16 | 8 = 24.
            if (totalFreedomBased)
            { 
               AuthData.J = 64u; //SCH_CRED_USE_DEFAULT_CREDS
            }
            else
            {
               AuthData.J = 16u; //SCH_CRED_NO_DEFAULT_CREDS
            }
            
            if (dwCredUse == 2)
            {
               AuthData.J = AuthData.J | 8u; //SCH_CRED_MANUAL_CRED_VALIDATION
            }
            AuthData.djv = useHwEncryption;

            // This frees the handle the caller passed in before a new one is made. Setting the
            // parameter to null only affects this method's copy.
            if (credHandle != null)
            {
               SecurityBase.FreeCredentialsHandle(credHandle);
               credHandle = null;
            }

            // With IntPtr.Zero, no certificate is attached, and u and djq keep the 0 and null set
            // above.
            if (certContext != IntPtr.Zero)
            {
               psCertCtx = (CERT_CONTEXT*)(void*)certContext;
               // certCtxPtrArr is the address of the local psCertCtx, forming a one-element array.
               // It is valid only until this method returns, which covers the
               // AcquireCredentialsHandle call below.
               CERT_CONTEXT** certCtxPtrArr = &psCertCtx;
               if (*certCtxPtrArr != null)
               {   
                  AuthData.u = 1u;
                  AuthData.djq = certCtxPtrArr;
               }
            }

            // A null supportedAlgs throws NullReferenceException here. "" and "*" leave c at 0 and
            // djt null.
            if (supportedAlgs.Length > 0 && !supportedAlgs.Equals("*"))
            {
               // Entries are separated by ';'. A trailing ';' produces an empty entry, which
               // throws FormatException in the hex branch and is skipped in the name branch.
               string[] strSubProtList = supportedAlgs.Split(';');
               ArrayList SubProtList = new System.Collections.ArrayList();
               // The branch is chosen once for the whole list. If "CALG_" appears anywhere, in any
               // case, every entry is treated as a name, and entries that match no name in the
               // table, including hex ones, are dropped by continue.
               bool containsAlg = (supportedAlgs.ToUpper().IndexOf("CALG_") >= 0);
               foreach (string sSubProt in strSubProtList)
               {
                  if (!containsAlg)
                  {
                     // Entries are parsed as hexadecimal, with an optional lowercase "0x" prefix
                     // removed first. For example, "0x10;1F" yields 16 and 31. HexNumber allows
                     // leading and trailing blanks, but an uppercase "0X" prefix fails to parse.
                     SubProtList.Add(uint.Parse(sSubProt.StartsWith("0x")?sSubProt.Substring(2):sSubProt, NumberStyles.HexNumber));
                  }
                  else
                  {
                     // Names are trimmed and uppercased before comparison, so " calg_md5 " matches
                     // "CALG_MD5". CALG_SHA and CALG_SHA1 add the same value.
                     string upsSubProt = sSubProt.Trim().ToUpper();
                     if(upsSubProt.Equals("CALG_3DES"))
                        SubProtList.Add(26115u);
                     else if(upsSubProt.Equals("CALG_3DES_112"))
                        SubProtList.Add(26121u);
                     else if(upsSubProt.Equals("CALG_AES"))
                        SubProtList.Add(26129u);
                     else if(upsSubProt.Equals("CALG_AES_128"))
                        SubProtList.Add(26126u);
                     else if(upsSubProt.Equals("CALG_AES_192"))
                        SubProtList.Add(26127u);
                     else if(upsSubProt.Equals("CALG_AES_256"))
                        SubProtList.Add(26128u);
                     else if(upsSubProt.Equals("CALG_AGREEDKEY_ANY"))
                        SubProtList.Add(43523u);
                     else if(upsSubProt.Equals("CALG_CYLINK_MEK"))
                        SubProtList.Add(26124u);
                     else if(upsSubProt.Equals("CALG_DES"))
                        SubProtList.Add(26113u);
                     else if(upsSubProt.Equals("CALG_DESX"))
                        SubProtList.Add(26116u);
                     else if(upsSubProt.Equals("CALG_DH_EPHEM"))
                        SubProtList.Add(43522u);
                     else if(upsSubProt.Equals("CALG_DH_SF"))
                        SubProtList.Add(43521u);
                     else if(upsSubProt.Equals("CALG_DSS_SIGN"))
                        SubProtList.Add(8704u);
                     else if(upsSubProt.Equals("CALG_ECDH"))
                        SubProtList.Add(43525u);
                     else if(upsSubProt.Equals("CALG_ECDSA"))
                        SubProtList.Add(8707u);
                     else if(upsSubProt.Equals("CALG_ECMQV"))
                        SubProtList.Add(40961u);
                     else if(upsSubProt.Equals("CALG_HASH_REPLACE_OWF"))
                        SubProtList.Add(32779u);
                     else if(upsSubProt.Equals("CALG_HUGHES_MD5"))
                        SubProtList.Add(40963u);
                     else if(upsSubProt.Equals("CALG_HMAC"))
                        SubProtList.Add(32777u);
                     else if(upsSubProt.Equals("CALG_KEA_KEYX"))
                        SubProtList.Add(43524u);
                     else if(upsSubProt.Equals("CALG_MAC"))
                        SubProtList.Add(32773u);
                     else if(upsSubProt.Equals("CALG_MD2"))
                        SubProtList.Add(32769u);
                     else if(upsSubProt.Equals("CALG_MD4"))
                        SubProtList.Add(32770u);
                     else if(upsSubProt.Equals("CALG_MD5"))
                        SubProtList.Add(32771u);
                     else if(upsSubProt.Equals("CALG_NO_SIGN"))
                        SubProtList.Add(8192u);
                     else if(upsSubProt.Equals("CALG_OID_INFO_CNG_ONLY"))
                        SubProtList.Add(uint.MaxValue);
                     else if(upsSubProt.Equals("CALG_OID_INFO_PARAMETERS"))
                        SubProtList.Add(uint.MaxValue - 1);
                     else if(upsSubProt.Equals("CALG_PCT1_MASTER"))
                        SubProtList.Add(19460u);
                     else if(upsSubProt.Equals("CALG_RC2"))
                        SubProtList.Add(26114u);
                     else if(upsSubProt.Equals("CALG_RC4"))
                        SubProtList.Add(26625u);
                     else if(upsSubProt.Equals("CALG_RC5"))
                        SubProtList.Add(26125u);
                     else if(upsSubProt.Equals("CALG_RSA_KEYX"))
                        SubProtList.Add(41984u);
                     else if(upsSubProt.Equals("CALG_RSA_SIGN"))
                        SubProtList.Add(9216u);
                     else if(upsSubProt.Equals("CALG_SCHANNEL_ENC_KEY"))
                        SubProtList.Add(19463u);
                     else if(upsSubProt.Equals("CALG_SCHANNEL_MAC_KEY"))
                        SubProtList.Add(19459u);
                     else if(upsSubProt.Equals("CALG_SCHANNEL_MASTER_HASH"))
                        SubProtList.Add(19458u);
                     else if(upsSubProt.Equals("CALG_SEAL"))
                        SubProtList.Add(26626u);
                     else if(upsSubProt.Equals("CALG_SHA"))
                        SubProtList.Add(32772u);
                     else if(upsSubProt.Equals("CALG_SHA1"))
                        SubProtList.Add(32772u);
                     else if(upsSubProt.Equals("CALG_SHA_256"))
                        SubProtList.Add(32780u);
                     else if(upsSubProt.Equals("CALG_SHA_384"))
                        SubProtList.Add(32781u);
                     else if(upsSubProt.Equals("CALG_SHA_512"))
                        SubProtList.Add(32782u);
                     else if(upsSubProt.Equals("CALG_SKIPJACK"))
                        SubProtList.Add(26122u);
                     else if(upsSubProt.Equals("CALG_SSL2_MASTER"))
                        SubProtList.Add(19461u);
                     else if(upsSubProt.Equals("CALG_SSL3_MASTER"))
                        SubProtList.Add(19457u);
                     else if(upsSubProt.Equals("CALG_SSL3_SHAMD5"))
                        SubProtList.Add(32776u);
                     else if(upsSubProt.Equals("CALG_TEK"))
                        SubProtList.Add(26123u);
                     else if(upsSubProt.Equals("CALG_TLS1_MASTER"))
                        SubProtList.Add(19462u);
                     else if(upsSubProt.Equals("CALG_TLS1PRF"))
                        SubProtList.Add(32778u);
                     else continue;
                  }
               }
               // c records the count actually collected, which can be 0 if no name matched.
               uint[] protArr = (uint[]) SubProtList.ToArray( typeof(uint) ); 
               AuthData.c = (uint)protArr.Length;
               // The array is pinned so the pointer stored in djt stays valid while
               // AcquireCredentialsHandle reads it. It is released just after that call.
               protHandle = GCHandle.Alloc(protArr, GCHandleType.Pinned);
               AuthData.djt = (uint*)protHandle.AddrOfPinnedObject().ToPointer();
            }

            // A fresh handle object receives the result of the native call.
            credHandle = new SecHandle();
            ulong TimeStamp;
            // &AuthData and &TimeStamp point at locals of this method, so they are valid only for
            // the duration of this call.
            int Status = 
               SecurityBase.AcquireCredentialsHandle(
                         null, 
                         packageName, 
                         dwCredUse,
                         null, 
                         (void *)&AuthData, 
                         0u, 
                         0u,
                         credHandle, 
                         (void *)&TimeStamp);

            // Freed before the status check, so the pin is released on both success and failure.
            // IsAllocated is false when no list was built, because protHandle was
            // default-constructed.
            if (protHandle.IsAllocated)
            {
               protHandle.Free();
            }

            // On failure the half-made handle is freed and the exception text includes
            // ErrorMessages.NZ(Status). No handle is returned.
            if ( Status != 0 )
            {
               if (credHandle != null)
               {
                  SecurityBase.FreeCredentialsHandle(credHandle);             
                  credHandle = null;
               }
               
               string err = "Could not acquire security credentials: " + ErrorMessages.NZ(Status);
               throw new NSSystemException(err);
            }
            return credHandle;
         }

         /// <summary>
         /// Maps a dotted OID string to a short label by exact, case-sensitive comparison, checked
         /// top to bottom so the first equal entry wins. For example, "1.2.840.113549.1.1.11"
         /// becomes "RSA_SHA256RSA", while "1.2.3" is returned unchanged. A null OID throws
         /// NullReferenceException at the first Equals.
         /// </summary>
         internal static string OidToName(string OID)
         {
            string neatOID;
            if (OID.Equals("1.2.840.113549"))
               neatOID = "RSA";
            else if (OID.Equals("1.2.840.113549.1"))
               neatOID = "PKCS";
            else if (OID.Equals("1.2.840.113549.2"))
               neatOID = "RSA_HASH";
            else if (OID.Equals("1.2.840.113549.3"))
               neatOID = "RSA_ENCRYPT";
            else if (OID.Equals("1.2.840.113549.1.1"))
               neatOID = "PKCS_1";
            else if (OID.Equals("1.2.840.113549.1.2"))
               neatOID = "PKCS_2";
            else if (OID.Equals("1.2.840.113549.1.3"))
               neatOID = "PKCS_3";
            else if (OID.Equals("1.2.840.113549.1.4"))
               neatOID = "PKCS_4";
            else if (OID.Equals("1.2.840.113549.1.5"))
               neatOID = "PKCS_5";
            else if (OID.Equals("1.2.840.113549.1.6"))
               neatOID = "PKCS_6";
            else if (OID.Equals("1.2.840.113549.1.7"))
               neatOID = "PKCS_7";
            else if (OID.Equals("1.2.840.113549.1.8"))
               neatOID = "PKCS_8";
            else if (OID.Equals("1.2.840.113549.1.9"))
               neatOID = "PKCS_9";
            else if (OID.Equals("1.2.840.113549.1.10"))
               neatOID = "PKCS_10";
            else if (OID.Equals("1.2.840.113549.1.12"))
               neatOID = "PKCS_12";
            else if (OID.Equals("1.2.840.113549.2.2"))
               neatOID = "RSA_MD2";
            else if (OID.Equals("1.2.840.113549.2.4"))
               neatOID = "RSA_MD4";
            else if (OID.Equals("1.2.840.113549.2.5"))
               neatOID = "RSA_MD5";
            else if (OID.Equals("1.2.840.113549.1.1.1"))
               neatOID = "RSA_RSA";
            else if (OID.Equals("1.2.840.113549.1.1.2"))
               neatOID = "RSA_MD2RSA";
            else if (OID.Equals("1.2.840.113549.1.1.3"))
               neatOID = "RSA_MD4RSA";
            else if (OID.Equals("1.2.840.113549.1.1.4"))
               neatOID = "RSA_MD5RSA";
            else if (OID.Equals("1.2.840.113549.1.1.5"))
               neatOID = "RSA_SHA1RSA";
            else if (OID.Equals("1.2.840.113549.1.1.6"))
               neatOID = "RSA_SETOAEP_RSA";
            else if (OID.Equals("1.2.840.113549.1.1.11"))
               neatOID = "RSA_SHA256RSA";
            else if (OID.Equals("1.2.840.113549.1.1.12"))
               neatOID = "RSA_SHA384RSA";
            else if (OID.Equals("1.2.840.113549.1.1.13"))
               neatOID = "RSA_SHA512RSA";
            else if (OID.Equals("1.2.840.113549.1.1.14"))
               neatOID = "RSA_SHA224RSA";
            else if (OID.Equals("1.2.840.113549.1.3.1"))
               neatOID = "RSA_DH";
            else if (OID.Equals("1.2.840.113549.1.7.1"))
               neatOID = "RSA_data";
            else if (OID.Equals("1.2.840.113549.1.7.2"))
               neatOID = "RSA_signedData";
            else if (OID.Equals("1.2.840.113549.1.7.3"))
               neatOID = "RSA_envelopedData";
            else if (OID.Equals("1.2.840.113549.1.7.4"))
               neatOID = "RSA_signEnvData";
            else if (OID.Equals("1.2.840.113549.1.7.5"))
               neatOID = "RSA_digestedData";
            else if (OID.Equals("1.2.840.113549.1.7.5"))
               neatOID = "RSA_hashedData";
            else if (OID.Equals("1.2.840.113549.1.7.6"))
               neatOID = "RSA_encryptedData";
            else if (OID.Equals("1.2.840.113549.1.9.1"))
               neatOID = "RSA_emailAddr";
            else if (OID.Equals("1.2.840.113549.1.9.2"))
               neatOID = "RSA_unstructName";
            else if (OID.Equals("1.2.840.113549.1.9.3"))
               neatOID = "RSA_contentType";
            else if (OID.Equals("1.2.840.113549.1.9.4"))
               neatOID = "RSA_messageDigest";
            else if (OID.Equals("1.2.840.113549.1.9.5"))
               neatOID = "RSA_signingTime";
            else if (OID.Equals("1.2.840.113549.1.9.6"))
               neatOID = "RSA_counterSign";
            else if (OID.Equals("1.2.840.113549.1.9.7"))
               neatOID = "RSA_challengePwd";
            else if (OID.Equals("1.2.840.113549.1.9.8"))
               neatOID = "RSA_unstructAddr";
            else if (OID.Equals("1.2.840.113549.1.9.9"))
               neatOID = "RSA_extCertAttrs";
            else if (OID.Equals("1.2.840.113549.1.9.15"))
               neatOID = "RSA_SMIMECapabilities";
            else if (OID.Equals("1.2.840.113549.1.9.15.1"))
               neatOID = "RSA_preferSignedData";
            else if (OID.Equals("1.2.840.113549.3.2"))
               neatOID = "RSA_RC2CBC";
            else if (OID.Equals("1.2.840.113549.3.4"))
               neatOID = "RSA_RC4";
            else if (OID.Equals("1.2.840.113549.3.7"))
               neatOID = "RSA_DES_EDE3_CBC";
            else if (OID.Equals("1.2.840.113549.3.9"))
               neatOID = "RSA_RC5_CBCPad";
            else if (OID.Equals("1.2.840.10046"))
               neatOID = "ANSI_x942";
            else if (OID.Equals("1.2.840.10046.2.1"))
               neatOID = "ANSI_x942_DH";
            else if (OID.Equals("1.2.840.10040"))
               neatOID = "X957";
            else if (OID.Equals("1.2.840.10040.4.1"))
               neatOID = "X957_DSA";
            else if (OID.Equals("1.2.840.10040.4.3"))
               neatOID = "DATA_STRUCTURE";
            else if (OID.Equals("2.5"))
               neatOID = "DS";
            else if (OID.Equals("2.5.8"))
               neatOID = "DSALG";
            else if (OID.Equals("2.5.8.1"))
               neatOID = "DSALG_CRPT";
            else if (OID.Equals("2.5.8.2"))
               neatOID = "DSALG_HASH";
            else if (OID.Equals("2.5.8.3"))
               neatOID = "DSALG_SIGN";
            else if (OID.Equals("2.5.8.1.1"))
               neatOID = "DSALG_RSA";
            else if (OID.Equals("1.3.14"))
               neatOID = "OIW";
            else if (OID.Equals("1.3.14.3.2"))
               neatOID = "OIWSEC";
            else if (OID.Equals("1.3.14.3.2.2"))
               neatOID = "OIWSEC_md4RSA";
            else if (OID.Equals("1.3.14.3.2.3"))
               neatOID = "OIWSEC_md5RSA";
            else if (OID.Equals("1.3.14.3.2.4"))
               neatOID = "OIWSEC_md4RSA2";
            else if (OID.Equals("1.3.14.3.2.6"))
               neatOID = "OIWSEC_desECB";
            else if (OID.Equals("1.3.14.3.2.7"))
               neatOID = "OIWSEC_desCBC";
            else if (OID.Equals("1.3.14.3.2.8"))
               neatOID = "OIWSEC_desOFB";
            else if (OID.Equals("1.3.14.3.2.9"))
               neatOID = "OIWSEC_desCFB";
            else if (OID.Equals("1.3.14.3.2.10"))
               neatOID = "OIWSEC_desMAC";
            else if (OID.Equals("1.3.14.3.2.11"))
               neatOID = "OIWSEC_rsaSign";
            else if (OID.Equals("1.3.14.3.2.12"))
               neatOID = "OIWSEC_dsa";
            else if (OID.Equals("1.3.14.3.2.13"))
               neatOID = "OIWSEC_shaDSA";
            else if (OID.Equals("1.3.14.3.2.14"))
               neatOID = "OIWSEC_mdc2RSA";
            else if (OID.Equals("1.3.14.3.2.15"))
               neatOID = "OIWSEC_shaRSA";
            else if (OID.Equals("1.3.14.3.2.16"))
               neatOID = "OIWSEC_dhCommMod";
            else if (OID.Equals("1.3.14.3.2.17"))
               neatOID = "OIWSEC_desEDE";
            else if (OID.Equals("1.3.14.3.2.18"))
               neatOID = "OIWSEC_sha";
            else if (OID.Equals("1.3.14.3.2.19"))
               neatOID = "OIWSEC_mdc2";
            else if (OID.Equals("1.3.14.3.2.20"))
               neatOID = "OIWSEC_dsaComm";
            else if (OID.Equals("1.3.14.3.2.21"))
               neatOID = "OIWSEC_dsaCommSHA";
            else if (OID.Equals("1.3.14.3.2.22"))
               neatOID = "OIWSEC_rsaXchg";
            else if (OID.Equals("1.3.14.3.2.23"))
               neatOID = "OIWSEC_keyHashSeal";
            else if (OID.Equals("1.3.14.3.2.24"))
               neatOID = "OIWSEC_md2RSASign";
            else if (OID.Equals("1.3.14.3.2.25"))
               neatOID = "OIWSEC_md5RSASign";
            else if (OID.Equals("1.3.14.3.2.26"))
               neatOID = "OIWSEC_sha1";
            else if (OID.Equals("1.3.14.3.2.27"))
               neatOID = "OIWSEC_dsaSHA1";
            else if (OID.Equals("1.3.14.3.2.28"))
               neatOID = "OIWSEC_dsaCommSHA1";
            else if (OID.Equals("1.3.14.3.2.29"))
               neatOID = "OIWSEC_sha1RSASign";
            else if (OID.Equals("1.3.14.7.2"))
               neatOID = "OIWDIR";
            else if (OID.Equals("1.3.14.7.2.1"))
               neatOID = "OIWDIR_CRPT";
            else if (OID.Equals("1.3.14.7.2.2"))
               neatOID = "OIWDIR_HASH";
            else if (OID.Equals("1.3.14.7.2.3"))
               neatOID = "OIWDIR_SIGN";
            else if (OID.Equals("1.3.14.7.2.2.1"))
               neatOID = "OIWDIR_md2";
            else if (OID.Equals("1.3.14.7.2.3.1"))
               neatOID = "OIWDIR_md2RSA";
            else if (OID.Equals("2.16.840.1.101.2.1"))
               neatOID = "INFOSEC";
            else if (OID.Equals("2.16.840.1.101.2.1.1.1"))
               neatOID = "INFOSEC_sdnsSignature";
            else if (OID.Equals("2.16.840.1.101.2.1.1.2"))
               neatOID = "INFOSEC_mosaicSignature";
            else if (OID.Equals("2.16.840.1.101.2.1.1.3"))
               neatOID = "INFOSEC_sdnsConfidentiality";
            else if (OID.Equals("2.16.840.1.101.2.1.1.4"))
               neatOID = "INFOSEC_mosaicConfidentiality";
            else if (OID.Equals("2.16.840.1.101.2.1.1.5"))
               neatOID = "INFOSEC_sdnsIntegrity";
            else if (OID.Equals("2.16.840.1.101.2.1.1.6"))
               neatOID = "INFOSEC_mosaicIntegrity";
            else if (OID.Equals("2.16.840.1.101.2.1.1.7"))
               neatOID = "INFOSEC_sdnsTokenProtection";
            else if (OID.Equals("2.16.840.1.101.2.1.1.8"))
               neatOID = "INFOSEC_mosaicTokenProtection";
            else if (OID.Equals("2.16.840.1.101.2.1.1.9"))
               neatOID = "INFOSEC_sdnsKeyManagement";
            else if (OID.Equals("2.16.840.1.101.2.1.1.10"))
               neatOID = "INFOSEC_mosaicKeyManagement";
            else if (OID.Equals("2.16.840.1.101.2.1.1.11"))
               neatOID = "INFOSEC_sdnsKMandSig";
            else if (OID.Equals("2.16.840.1.101.2.1.1.12"))
               neatOID = "INFOSEC_mosaicKMandSig";
            else if (OID.Equals("2.16.840.1.101.2.1.1.13"))
               neatOID = "INFOSEC_SuiteASignature";
            else if (OID.Equals("2.16.840.1.101.2.1.1.14"))
               neatOID = "INFOSEC_SuiteAConfidentiality";
            else if (OID.Equals("2.16.840.1.101.2.1.1.15"))
               neatOID = "INFOSEC_SuiteAIntegrity";
            else if (OID.Equals("2.16.840.1.101.2.1.1.16"))
               neatOID = "INFOSEC_SuiteATokenProtection";
            else if (OID.Equals("2.16.840.1.101.2.1.1.17"))
               neatOID = "INFOSEC_SuiteAKeyManagement";
            else if (OID.Equals("2.16.840.1.101.2.1.1.18"))
               neatOID = "INFOSEC_SuiteAKMandSig";
            else if (OID.Equals("2.16.840.1.101.2.1.1.19"))
               neatOID = "INFOSEC_mosaicUpdatedSig";
            else if (OID.Equals("2.16.840.1.101.2.1.1.20"))
               neatOID = "INFOSEC_mosaicKMandUpdSig";
            else if (OID.Equals("2.16.840.1.101.2.1.1.21"))
               neatOID = "INFOSEC_mosaicUpdatedInteg";
            else 
               neatOID = OID;
                                    // Unmatched input reaches here as the original string, so
                                    // callers cannot tell a label from an unknown OID by its shape
                                    // alone.
                                    return neatOID;
         }
         /// <summary>
         /// Returns true if patt occurs in subjectLower, either as written or with its
         /// comma-separated components in reverse order. No case folding happens here, so callers
         /// must lowercase both strings.
         /// </summary>
         internal static bool ContainsNormalizedName(string patt, string subjectLower) 
         {
            // Plain substring test first. An empty patt always matches.
            if (subjectLower.IndexOf(patt) >= 0) 
            {
               return true;
            }
            else
            {
               //Reorder the comma-separated parts of patt,
               //dropping leading blanks, and try again.
               StringBuilder sb;
               // The reversed form is built by inserting characters near the front: each component
               // is written at position sbi, and every unquoted comma pushes ", " ahead of all the
               // text collected so far.
               sb = new StringBuilder();
               int sbi = 0;
               // Commas between double quotes are kept as ordinary characters, so a quoted value
               // containing a comma is not split. The quotes themselves are copied.
               bool inQuotes = false;
               for (int i = 0; i < patt.Length; i++)
               {
                  char c = patt[i];
                  // Blanks are dropped only at the start of a component, when sbi is 0. Blanks
                  // inside a component are kept.
                  if (sbi == 0 && c == ' ')
                  {
                  }
                  else if (!inQuotes && c == ',')
                  {
                     // Worked example: "cn=a, o=b" builds "cn=a", then ", cn=a" at the comma. The
                     // blank is skipped, and o, =, b are inserted at positions 0, 1 and 2, giving
                     // "o=b, cn=a". Likewise "a,b,c" becomes "c, b, a".
                     sbi = 0;
                     sb.Insert(0, ", ");
                  }
                  else if (c == '"')
                  {
                     // Each quote toggles inQuotes, so unbalanced quotes leave every later comma
                     // unsplit.
                     inQuotes = !inQuotes;
                     sb.Insert(sbi++, c);                
                  }
                  else
                  {
                     sb.Insert(sbi++, c);
                  }
               }
               // The reordered pattern is tested the same way as the original. Components are
               // joined with ", " whatever separator patt used.
               return subjectLower.IndexOf(sb.ToString()) >= 0;
            }
         }
      }
}
