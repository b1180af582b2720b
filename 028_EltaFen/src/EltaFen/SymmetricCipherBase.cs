/*
 * Base class for the ciphers that wraps the SymmetricAlgorithm size, key and IV properties in
 * overridable read and write methods.
 */
using System.Security.Cryptography;

namespace EltaFen {
	internal abstract class SymmetricCipherBase : SymmetricAlgorithm {
		public virtual int ReadKeySize() { return this.KeySize; }
		public virtual void WriteKeySize(int value) { this.KeySize = value; }

		public virtual int ReadBlockSize() { return this.BlockSize; }
		public virtual void WriteBlockSize(int value) { this.BlockSize = value; }

		public virtual int ReadFeedbackSize() { return this.BlockSize; }
		public virtual void WriteFeedbackSize(int value) { this.FeedbackSize = value; }

		public virtual byte[] ReadIV() { return this.IV; }
		/// <summary>
		/// Stores a clone, so the caller may change or clear its own array afterwards; a null value
		/// throws at Clone.
		/// </summary>
		public virtual void WriteIV(byte[] value) { this.IV = (byte[])value.Clone(); }

		public virtual byte[] ReadKey() { return this.Key; }
		public virtual void WriteKey(byte[] value) { this.Key = (byte[])value.Clone(); }
	}
}
