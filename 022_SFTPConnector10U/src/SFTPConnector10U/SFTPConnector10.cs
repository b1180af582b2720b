/*
 * Provides a 64-bit block cipher class and two transforms that build their key schedules in the
 * constructor. Each transform allocates an 18-entry array and four 256-entry tables, hands them to
 * a shared routine with the key, and then works one block at a time on the feedback register from
 * its base class. BlowfishAlgorithm keeps the size, mode and padding settings and passes the mode
 * and padding to each transform it creates.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Xml.Xsl;
using MelmeTro;

namespace SFTPConnector10U {
internal sealed class BlowfishDecryptor : CipherModeTransform {
	/// <summary>
	/// Holds the 18-entry array and two of the 256-entry tables. The other two tables are the
	/// inherited encryptTable and decryptTable, and each call passes all five in the same order.
	/// </summary>
	private FormatLookup.ap keySchedule;
	internal BlowfishDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
		: base(iv, 8, 8, mode, padding) {
		keySchedule.s = new uint[18];
		keySchedule.d = new uint[256];
		encryptTable = new uint[256];
		keySchedule.i = new uint[256];
		decryptTable = new uint[256];
		global::BlowfishAlgorithm.Q(key, keySchedule.s, keySchedule.d, encryptTable, keySchedule.i, decryptTable);
		isReusable = true;
		supportsMultiBlock = true;
	}
	protected override void EncryptBlock() {
		// Uses routine c for every mode, whereas BlowfishModeTransform.ProcessBlock chooses its
		// routine by mode.
		global::BlowfishAlgorithm.c(feedbackRegister, keySchedule.s, keySchedule.d, encryptTable, keySchedule.i, decryptTable);
	}
	internal static byte[] ConvertToBytes(uint value, short key1, int key2) {
		return BitConverter.GetBytes(value);
	}
	internal sealed class ModeState {
		internal XmlDomBuilder cipherKey;
		internal ModeState() : base() {
		}
	}
	internal sealed class ContextState {
		internal object state;
		internal IReporter keyBlock;
		internal ContextState() : base() {
		}
	}
	[StructLayout(LayoutKind.Auto)]
	internal struct CounterBlock {
		internal long counter;
	}
}
internal sealed class BlowfishModeTransform : CipherTransformBase {
	private FormatLookup.at keySchedule;
	internal BlowfishModeTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
		: base(iv, 8, 8, mode, padding) {
		this.keySchedule.t = new uint[18];
		this.keySchedule.O = new uint[256];
		EncryptionRoundKeys = new uint[256];
		this.keySchedule.X = new uint[256];
		DecryptionRoundKeys = new uint[256];
		global::BlowfishAlgorithm.Q(key, this.keySchedule.t, this.keySchedule.O, EncryptionRoundKeys, this.keySchedule.X, DecryptionRoundKeys);
		isReusable = true;
		supportsMultiBlock = true;
	}
	protected override void ProcessBlock() {
		// This is true only for CFB and OFB, which run the block cipher forward for both
		// encryption and decryption, so they use c. Any other mode, such as CBC or ECB, falls
		// through to S.
		if (!(cipherMode != System.Security.Cryptography.CipherMode.CFB && ! (cipherMode == System.Security.Cryptography.CipherMode.OFB))) {
			global::BlowfishAlgorithm.c(feedbackRegister, this.keySchedule.t, this.keySchedule.O, EncryptionRoundKeys, this.keySchedule.X, DecryptionRoundKeys);
		} else {
			global::BlowfishAlgorithm.S(feedbackRegister, this.keySchedule.t, this.keySchedule.O, EncryptionRoundKeys, this.keySchedule.X, DecryptionRoundKeys);
		}
	}
	internal static System.Collections.ICollection GetHashtableValues<T0>(T0 table, short key1, int key2) where T0 : System.Collections.Hashtable {
		return table.Values;
	}
}
internal class BlowfishAlgorithm : SymmetricCipherBase {
	public BlowfishAlgorithm()
		: base() {
		// Keys may be 40 to 128 bits in 8-bit steps, which is 5 to 16 bytes. The block size is
		// fixed at 64 bits.
		LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(40, 128, 8)};
		LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(64, 64, 0)};
		BlockSizeValue = 64;
		FeedbackSizeValue = 64;
		KeySizeValue = 128;
		ModeValue = System.Security.Cryptography.CipherMode.CBC;
		PaddingValue = System.Security.Cryptography.PaddingMode.None;
	}
	public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
		// ModeValue and PaddingValue are read when this is called, so changes made before the call
		// reach the new transform.
		return new CipherModeTransform2(rgbKey, rgbIV, ModeValue, PaddingValue);
	}
	public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
		return new BlockCipherTransform2(rgbKey, rgbIV, ModeValue, PaddingValue);
	}
	public override void GenerateKey() {
		// With the default 128-bit key size, this asks CryptoHelper.F for 16 bytes.
		SetKey(CryptoHelper.F(KeySizeValue / 8));
	}
	public override void GenerateIV() {
		// The IV matches the 64-bit block size, which is 8 bytes.
		SetIv(CryptoHelper.F(BlockSizeValue / 8));
	}
	public override void SetKey(byte[] rgbKey) {
		base.SetKey(rgbKey);
	}
	internal static string ReplaceText<T0>(T0 stringTarget, char c, char d, short key1, short key2) where T0 : class {
		// A non-string argument fails the cast with InvalidCastException. A null argument passes
		// the cast and then throws NullReferenceException on Replace.
		return ((string)(object)stringTarget).Replace(c, d);
	}
}
}
