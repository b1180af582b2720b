/*
 * Supplies the 8-byte block step for CipherDecryptor, using a 32-word array H that is handed to
 * KP.v together with the key. The class also holds small reflection, error-text and casing
 * wrappers.
 */
using System;
using System.Security.Cryptography;

// EightByteDecryptor Class
namespace shared30h {
	internal sealed class EightByteDecryptor:CipherDecryptor {
		internal EightByteDecryptor(byte[] key, byte[] vec, System.Security.Cryptography.CipherMode mode, PaddingMode padMode)
		: base(vec, 8, 8, mode, padMode) {
			H = new uint[32];
			KP.v(key, 0, H);

			t = true;
			ada = true;
		}
		
		protected override void DecryptBlock() {
			// CFB and OFB use the forward transform for their keystream, so this branch makes the
			// same KP.H call as EightByteEncryptor; the other modes call KP.t.
			if ((adf == CipherMode.CFB) || (adf == CipherMode.OFB)) {
				KP.H(adc, H);
			}
			else {
				KP.t(adc, H);
			}
		}

		internal static System.Reflection.MethodInfo FindMethod<T0, T1>(T1 type, T0 name, Type[] types, int keyInt, char keyChar)
		 where T0:class where T1:System.Type {
			// A name that is not a string becomes null through the as cast, and Type.GetMethod
			// throws ArgumentNullException when given a null name.
			return type.GetMethod(name as string, types);
		}

		internal static string GetErrorText<T0>(T0 error, int keyInt, char keyChar) where T0:MelmeTro.RSBException {
			// Details are returned only when keyChar XOR keyInt equals 69, for example 'A' (65)
			// with 4; any other pair returns the message.
			if(((keyChar ^ keyInt) - 68) == 1) {
				return error.GetDetails();
			}
			return error.GetMessage();
		}

		internal static string ToUpperCulture<T0, T1>(T0 text, T1 culture, int keyInt, int otherKeyInt)
		 where T0:class where T1:System.Globalization.CultureInfo {
			return (text as string).ToUpper(culture);
		}
	}
}
