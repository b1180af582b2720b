namespace nsoftware.Sys.Internal.Public
{
	using System;
	using Wintypes = nsoftware.WinSSL.Wintypes;

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class SMIMECryptProv
	{
		/// <summary>
		/// HRESULT for a missing key container. It is compared after an unchecked cast because
		/// GetLastError returns int.
		/// </summary>
		const uint NTE_BAD_KEYSET = 0x80090016;

		const int PROV_RSA_FULL = 1; 
		const int PROV_RSA_SIG = 2; 
		const int PROV_DSS = 3; 
		const int PROV_FORTEZZA = 4; 
		const int PROV_MS_EXCHANGE = 5; 
		const int PROV_SSL = 6; 
		const int PROV_RSA_SCHANNEL = 12; 
		const int PROV_DSS_DH = 13; 
		const int PROV_EC_ECDSA_SIG = 14; 
		const int PROV_EC_ECNRA_SIG = 15; 
		const int PROV_EC_ECDSA_FULL = 16; 
		const int PROV_EC_ECNRA_FULL = 17; 
		const int PROV_DH_SCHANNEL = 18; 
		const int PROV_SPYRUS_LYNKS = 20; 
		const int PROV_RNG = 21; 
		const int PROV_INTEL_SEC = 22; 
		const int PROV_REPLACE_OWF = 23; 
		const int PROV_RSA_AES = 24; 

		private IntPtr Prov;
 
		/// <summary>
		/// Releases underlying CryptoAPI provider.
		/// </summary>
		public void Release()
		{
			if (Prov != IntPtr.Zero)
			{
				WinSSL.CryptReleaseContext.Invoke(Prov, 0);
				Prov = IntPtr.Zero;	
			}
		}

		/// <summary>
		/// Returns underlying CryptoAPI handle.
		/// </summary>
		public IntPtr Deref()
		{
			return Prov;
		}
 
		/// <summary>
		/// Constructs an instance of the object and acquires default CryptoAPI provider.
		/// </summary>
		public SMIMECryptProv(String lpProvider) : this(lpProvider, 0)
		{
	    }
 
		/// <summary>
		/// Constructs an instance of the object and acquires default CryptoAPI provider.
		/// </summary>
		public SMIMECryptProv(String lpProvider, uint dwFlags)
		{
			// This call may strip a ":type" suffix from lpProvider, so it has to run before the
			// name is used. For example, "My CSP:24" becomes the name "My CSP" with type 24.
			uint dwProvType = GetProvType(ref lpProvider);
			// A null container name selects the default key container.
			String name = null; 
			 
			// Prov is still zero during construction, so this call does nothing here.
			Release();

			// With no provider name the object holds no handle, and Deref returns IntPtr.Zero.
			if (lpProvider == null || lpProvider.Length == 0)
				return;
			
			if (WinSSL.CryptAcquireContext.Invoke(ref Prov, name, lpProvider, dwProvType, dwFlags))
				return;
			
			// If we have NEW_KEYSET specified or if provider does not exist 
			// try to create new key container
			if (RtlLib.GetLastError() == unchecked((int)NTE_BAD_KEYSET))
			{
				// Second attempt that creates the key container. It is reached only when the first
				// call failed for lack of one.
				if (WinSSL.CryptAcquireContext.Invoke(ref Prov, name, lpProvider, dwProvType, 
					Wintypes.CRYPT_NEWKEYSET | dwFlags))
					return;
			}
                            
			throw new NSSystemException("Could not acquire CSP.");
		}

		/// <summary>
		/// Gets CryptAPI provider type that corresponds to the given provider.
		/// </summary>
		/// <param name="provider">String that contains the name of the provider</param>
		/// <returns>Corresponding provider type</returns>
		public static uint GetProvType(ref String provider)
		{
			// Null or empty input returns PROV_RSA_FULL and leaves provider unchanged.
			if (String.IsNullOrEmpty(provider))
				return PROV_RSA_FULL;

			int commamark = provider.IndexOf(':');
			// A colon at index 0 is not taken as a suffix. If the suffix is not a valid uint, the
			// colon stays in the name, which then matches nothing below.
			if (commamark > 0)
			{
				try
				{
					uint p = uint.Parse(provider.Substring(commamark + 1));
					provider = provider.Substring(0, commamark);
					return p;
				}
				catch (Exception)
				{
				}
			}

			if (String.Compare(provider, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
				return PROV_DSS_DH;
			if (String.Compare(provider, "Microsoft Base DSS Cryptographic Provider", true) == 0)
				return PROV_DSS;
			if (String.Compare(provider, "Microsoft DH SChannel Cryptographic Provider", true) == 0)
				return PROV_DH_SCHANNEL;
			if (String.Compare(provider, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
				return PROV_DSS_DH;
			if (String.Compare(provider, "Microsoft Enhanced RSA and AES Cryptographic Provider", true) == 0)
				return PROV_RSA_AES;
			if (String.Compare(provider, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
				return PROV_RSA_SCHANNEL;
			// Any unrecognised name falls back to PROV_RSA_FULL.
			return PROV_RSA_FULL;
		}
	}
}
