/*
 * Wraps native crypto calls from NativeSecurityMethods. Each wrapper pins managed buffers, fills
 * the native structure that the call expects, and turns a false return into NSSystemException.
 * Signing, request creation and export all write into an output buffer the caller sizes, and the
 * length is reported back by ref or used to trim the result. Key provider information is attached
 * to an existing certificate context. NextAttributeAddress and NextExtensionAddress step a raw
 * pointer through native arrays.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Runtime.InteropServices;

namespace FormulaEngine
{
	internal sealed class CertificateHelper
	{
		internal unsafe static void SetSignatureObjId(byte[] objId, ref CERT_INFO certInfo)
		{
			// The pointer is stored past the end of the block, so objId is held pinned by a handle
			// that is never freed, which keeps the pointer valid.
			byte* pszObjId = (byte*)GCHandle.Alloc(objId, GCHandleType.Pinned).AddrOfPinnedObject();
			{
				certInfo.SignatureAlgorithm.pszObjId = pszObjId;
			}
		}

		/// <summary>
		/// The buffer is allocated as size chars, pinned, and viewed as a CERT_PUBLIC_KEY_INFO. The
		/// call may update size by ref, but only this method's local copy changes.
		/// </summary>
		internal unsafe static void ExportPublicKey(int size, IntPtr provider, int keySpec, ref CERT_PUBLIC_KEY_INFO publicKeyInfo)
		{
			char[] array = new char[size];
			char* ptr = (char*)GCHandle.Alloc(array, GCHandleType.Pinned).AddrOfPinnedObject();
			{
				CERT_PUBLIC_KEY_INFO* ptr2 = (CERT_PUBLIC_KEY_INFO*)ptr;
				if (!NativeSecurityMethods.CryptExportPublicKeyInfo(provider, keySpec, 65537, ptr2, ref size))
				{
					QosNativeInterop.GetLastErrorCode();
					throw new NSSystemException("Can't export public key.");
				}
				// Only the header struct is copied out; its inner pointers still point into the
				// array, which stays pinned by a handle that is never freed.
				publicKeyInfo = *ptr2;
			}
		}

		internal static void SetKeyProviderFromName(string container, string provider, uint flags, int keySpec, IntPtr certContext)
		{
			// C# evaluates arguments left to right, so SetKeyProviderInfo receives provider as it
			// was before GetProvType, which takes it by ref, runs.
			CertificateHelper.SetKeyProviderInfo(container, provider, flags, keySpec, SMIMECryptProv.GetProvType(ref provider), certContext);
		}

		internal unsafe static void SetKeyProviderInfo(string container, string provider, uint flags, int keySpec, uint provType, IntPtr certContext)
		{
			// A provider name with a colon after its first character has its type recomputed from
			// the name, which replaces the provType argument. GetProvType takes provider by ref,
			// so the name used below is whatever that call leaves.
			if (provider != null && provider.Length > 0 && provider.IndexOf(':') > 0)
			{
				provType = SMIMECryptProv.GetProvType(ref provider);
			}
			Mfj mfj = default(Mfj);
			// ToCharArray carries no terminator, so one is appended. A null container or provider
			// concatenates to just the terminator. Both arrays are pinned only inside these fixed
			// blocks, so the native call must stay in the innermost block.
			fixed (char* ptr = (container + "\0").ToCharArray())
			{
				mfj.U = ptr;
				fixed (char* ptr2 = (provider + "\0").ToCharArray())
				{
					mfj.M = ptr2;
					mfj.dkr = provType;
					mfj.w = (uint)keySpec;
					mfj.dks = flags;
					if (!NativeSecurityMethods.CertSetCertificateContextProperty((CERT_CONTEXT*)(void*)certContext, 2, 0, (void*)(&mfj)))
					{
						throw new NSSystemException("Can't set key provider info.");
					}
				}
			}
		}

		/// <summary>
		/// On entry outputLength is the capacity of output, and the call updates it. certInfo is a
		/// by-value copy whose address is passed to the call.
		/// </summary>
		internal unsafe static void EncodeCertificate(IntPtr provider, int keySpec, CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER algorithm, byte[] output, ref int outputLength)
		{
			fixed (byte* ptr = output)
			{
				if (!NativeSecurityMethods.CryptSignAndEncodeCertificate(provider, keySpec, 1, 2, (void*)(&certInfo), &algorithm, IntPtr.Zero, ptr, ref outputLength))
				{
					throw new NSSystemException("The certificate could not be encoded.");
				}
			}
		}

		internal unsafe static void CreateSigningRequest(IntPtr provider, int keySpec, byte[] objId, CERT_REQUEST_INFO requestInfo, byte[] output, ref int outputLength)
		{
			CRYPT_BLOB pbParameters = default(CRYPT_BLOB);
			CRYPT_ALGORITHM_IDENTIFIER crypt_ALGORITHM_IDENTIFIER = default(CRYPT_ALGORITHM_IDENTIFIER);
			// The algorithm identifier points at objId and carries an empty parameters blob. objId
			// and output stay pinned only for the duration of the call.
			fixed (byte* pszObjId = objId)
			{
				crypt_ALGORITHM_IDENTIFIER.pszObjId = pszObjId;
				crypt_ALGORITHM_IDENTIFIER.Parameters = pbParameters;
				fixed (byte* ptr = output)
				{
					if (!NativeSecurityMethods.CryptSignAndEncodeCertificate(provider, keySpec, 65537, 4, (void*)(&requestInfo), &crypt_ALGORITHM_IDENTIFIER, IntPtr.Zero, ptr, ref outputLength))
					{
						throw new NSSystemException("Cannot create certificate signing request.");
					}
				}
			}
		}

		/// <summary>
		/// blob arrives by value, so setting cbData and pbData changes only this copy. After the
		/// call, cbData is taken as the number of bytes written and the result is trimmed to it.
		/// For example, a 4096-byte buffer with 1500 bytes written returns 1500 bytes.
		/// </summary>
		internal unsafe static byte[] ExportCertificateBytes(int size, IntPtr store, CRYPT_BLOB blob, string password, uint flags)
		{
			byte[] array = new byte[size];
			blob.cbData = array.Length;
			fixed (byte* ptr = array)
			{
				blob.pbData = (IntPtr)((void*)ptr);
				if (!NativeSecurityMethods.PFXExportCertStoreEx(store, (void*)(&blob), password, null, flags))
				{
					throw new NSSystemException("Can't export certificate.");
				}
			}
			byte[] array2 = new byte[blob.cbData];
			Array.Copy(array, 0, array2, 0, blob.cbData);
			return array2;
		}

		/// <summary>
		/// Copies the leading bytes of data as a CERT_REQUEST_INFO, so data must hold at least that
		/// many bytes. For null or empty data the fixed pointer is null.
		/// </summary>
		internal unsafe static CERT_REQUEST_INFO DecodeCertRequest(byte[] data)
		{
			CERT_REQUEST_INFO result;
			fixed (byte* ptr = data)
			{
				result = *(CERT_REQUEST_INFO*)ptr;
			}
			return result;
		}

		/// <summary>
		/// Incrementing a typed pointer advances it by sizeof(Mfr), so this returns the address of
		/// the next element in a contiguous native array of Mfr.
		/// </summary>
		internal unsafe static IntPtr NextAttributeAddress(IntPtr address)
		{
			Mfr* ptr = (Mfr*)((void*)address);
			ptr++;
			return (IntPtr)((void*)ptr);
		}

		/// <summary>
		/// Same step as NextAttributeAddress, sized by Mfx.
		/// </summary>
		internal unsafe static IntPtr NextExtensionAddress(IntPtr address)
		{
			Mfx* ptr = (Mfx*)((void*)address);
			ptr++;
			return (IntPtr)((void*)ptr);
		}
	}
}
