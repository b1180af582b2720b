/*
 * Holds RSA key components that the parsing subclasses fill in, and turns them into provider key
 * objects. ImportKey must be called once parsing is done. It requires a modulus and at least one
 * exponent, and builds a public Container when the public exponent is present. It builds a private
 * Key either in CRT form or from the modulus and private exponent alone. KeySize reports a value
 * derived from the modulus.
 */
using System;
using System.Web;
using MelmeTro;

namespace HttpOpsl {
	using System;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Net.Sockets;
	using System.Web;
	using System.ComponentModel;
	using nsoftware.Sys.Internal.Public;
	using nsoftware.Sys;
	using MelmeTro;

	internal abstract class RsaKeyBase : KeyBase {
		protected internal BigNumber Modulus = null;

		protected internal BigNumber PublicExponent = null;

		protected internal BigNumber PrivateExponent = null;

		/// <summary>
		/// Prime1 and Prime2 are the two factors of the modulus; RsaParametersKey fills them from P
		/// and Q, and fills Coefficient from InverseQ.
		/// </summary>
		protected internal BigNumber Prime1 = null;

		protected internal BigNumber Prime2 = null;

		protected internal BigNumber Exponent1 = null;

		protected internal BigNumber Exponent2 = null;

		protected internal BigNumber Coefficient = null;

		protected internal RsaKeyBase() {
			this.KeyType = 1;
		}
		/// <summary>
		/// The two validation throws sit outside the try and keep their messages, while anything
		/// failing inside is reported as a validation error. With only PrivateExponent set,
		/// Container stays null; with only PublicExponent set, Key stays null.
		/// </summary>
		protected internal void ImportKey(string provider) {
			if (this.Modulus == null) {
				throw new HttpOpsException(280, "RSA key data contained no modulus.");
			}
			if (this.PublicExponent == null && this.PrivateExponent == null) {
				throw new HttpOpsException(280, "RSA key data contained no public or private values.");
			}
			try {
				KeyFactory factory = KeyBase.CreateProvider("RSA", provider);
				if (this.PublicExponent != null) {
					this.Container = factory.GeneratePublic(new RsaPublicKeySpec(this.Modulus, this.PublicExponent));
				}
				if (this.PrivateExponent != null) {
					// CRT form needs the public exponent and both primes, and any missing
					// Exponent1, Exponent2 or Coefficient is derived from PrivateExponent and the
					// primes. Without both primes the key falls back to the two-value spec, and
					// any parsed prime exponents or coefficient go unused.
					if (this.PublicExponent != null && this.Prime1 != null && this.Prime2 != null) {
						if (this.Exponent1 == null) {
							this.Exponent1 = this.PrivateExponent.i(this.Prime1.N(BigNumber.W));
						}
						if (this.Exponent2 == null) {
							this.Exponent2 = this.PrivateExponent.i(this.Prime2.N(BigNumber.W));
						}
						if (this.Coefficient == null) {
							this.Coefficient = this.Prime2.h(this.Prime1);
						}
						this.Key = factory.GeneratePrivate(new RsaPrivateCrtKeySpec(this.Modulus, this.PublicExponent, this.PrivateExponent, this.Prime1, this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient));
					}
					else {
						this.Key = factory.GeneratePrivate(new RsaPrivateKeySpec(this.Modulus, this.PrivateExponent));
					}
				}
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Could not validate RSA key data.");
			}
		}

		/// <summary>
		/// Returns 0 until a modulus has been parsed.
		/// </summary>
		public override int KeySize() {
			int result;
			if (this.Modulus != null) {
				result = this.Modulus.m();
			}
			else {
				result = 0;
			}
			return result;
		}
	}
}
