/*
 * Derives key bytes from a password and salt by iterating a keyed hash built from HmacSha1, in the
 * PBKDF2 pattern. DeriveBytes splits the requested length into 20-byte blocks, ComputeBlock builds
 * each block, and ComputeHmac computes each hash. Password, Salt and IterationCount must be set,
 * by the constructor or the setters, before DeriveBytes is called.
 */
using System.Security.Cryptography;

namespace FenreNix {
internal sealed class KeyDerivation
{
	internal byte[] Password = null;

	internal byte[] Salt = null;

	internal int IterationCount = 0;

	public KeyDerivation() {
	}

	public KeyDerivation(byte[] password, byte[] salt, int iterationCount) {
		this.Password = password;
		this.Salt = salt;
		this.IterationCount = iterationCount;
	}

	public void SetPassword(byte[] password) {
		this.Password = password;
	}

	public void SetSalt(byte[] salt) {
		this.Salt = salt;
	}

	public void SetIterationCount(int iterationCount) {
		this.IterationCount = iterationCount;
	}

	private byte[] ComputeHmac(byte[] key, byte[] data) {
		byte[] array = ProgressTracker.ComputeHashBytes<HashAlgorithm>(new HmacSha1(key), data, 33, 120);
		return array;
	}

	private byte[] ComputeBlock(byte[] password, byte[] salt, int blockIndex) {
		byte[] array = new byte[salt.Length + 4];
		ByteHelper.CopyArray(salt, 0, array, 0, salt.Length);
		// Only the lowest byte of the 4-byte block index is written; the other three bytes stay
		// zero from allocation.
		array[salt.Length + 3] = (byte)blockIndex;
		byte[] array2 = array;
		byte[] array3 = new byte[20];
		// Each round hashes the previous round's output with the password as key and XORs the
		// 20-byte result into the accumulator.
		for (int i = 1; i <= this.IterationCount; i++) {
			array2 = this.ComputeHmac(password, array2);
			for (int j = 0; j < array2.Length; j++) {
				array3[j] ^= array2[j];
			}
		}
		return array3;
	}

	public byte[] DeriveBytes(int length) {
		int num = 20;
		// num2 is the block count, rounded up, and num4 is the number of bytes taken from the last
		// block. For length 50, num2 = 3, num3 = 10 and num4 = 10, so blocks 1 and 2 fill offsets
		// 0 to 39 and block 3 adds 10 bytes at offset 40.
		int num2 = 1 + (length - 1) / num;
		int num3 = num * num2 - length;
		int num4 = num - num3;
		byte[] array = new byte[length];
		for (int i = 0; i < num2; i++) {
			byte[] array2 = this.ComputeBlock(this.Password, this.Salt, i + 1);
			int num5 = num;
			if (i + 1 == num2) {
				num5 = num4;
			}
			ByteHelper.CopyArray(array2, 0, array, 20 * i, num5);
		}
		return array;
	}
}
}
