/*
 * Holds DSA parameters that subclass constructors fill in. Each subclass must then call
 * ValidateDsaKey to turn them into provider objects: a key-exchange handle built from the public
 * spec and a signer built from the private parameters.
 */
namespace shared30l {
	using System;

	internal abstract class DsaKeyBase : KeyProviderBase {
		protected internal BigNumber PrivateValue = null;
		protected internal BigNumber Prime = null;
		protected internal BigNumber SubPrime = null;
		protected internal BigNumber Generator = null;
		protected internal BigNumber PublicValue = null;

		protected internal DsaKeyBase() {
			KeyState = 2;
		}

		protected internal void ValidateDsaKey(string password) {
			string error;
			PrivateKeyProvider provider;

			if (Prime == null || SubPrime == null || Generator == null) {
				error = "DSA key data is missing one or more parameters.";
				throw new ServiceException(280, error);
			}

			if (PublicValue == null && PrivateValue == null) {
				error = "DSA key data contained no public or private values.";
				throw new ServiceException(280, error);
			}

			// When only the private value is known, the public value is computed from Generator.o
			// with PrivateValue and Prime, so that both provider objects can be built.
			if (PublicValue == null) {
				PublicValue = Generator.o(PrivateValue, Prime);
			}

			// Any exception from creating the provider or either object is replaced by the single
			// validation error 280.
			try {
				provider = KeyProviderBase.CreateKey("DSA", password);
				if (PublicValue != null) {
					Handle = provider.CreateKeyExchange(new DsaKeySpec(PublicValue, Prime, SubPrime, Generator));
				}
				if (PrivateValue != null) {
					Key = provider.CreateSigner(new DsaPrivateParams(PrivateValue, Prime, SubPrime, Generator));
				}
			} catch (Exception) {
				error = "Could not validate DSA key data.";
				throw new ServiceException(280, error);
			}
		}
	}

}
