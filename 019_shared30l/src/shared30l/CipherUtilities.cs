/*
 * Transforms one 8-byte block in place through three keyed DesEngine passes. EncryptBlock encrypts
 * with the first schedule, decrypts with the second and encrypts with the third. DecryptBlock
 * applies the inverse passes in reverse order. Two further helpers return a time zone's daylight
 * flag or a session ID when their two integer keys combine to a set value.
 */
using System;
using System.Security.Cryptography;
using System.Web.SessionState;

namespace shared30l
{
	internal sealed class CipherUtilities : AesCipher
	{
		public CipherUtilities(){}
		internal static void EncryptBlock(byte[] block,uint[] firstKeys,uint[] secondKeys,uint[] thirdKeys) {
			uint[] words = new uint[2];
			// C# evaluates operands left to right, so the pos++ reads take bytes 0–3 and then 4–7,
			// each group packed little-endian; bytes 01 02 03 04 give the word 0x04030201.
			for(int i=0,pos=0;i<2;i++) words[i] = (uint)(block[pos++] & 0xff | (block[pos++]<<8 & 0xff00) | (block[pos++]<<16 & 0xff0000)) | (uint)(block[pos++]<<24 & 0xff000000);
			DesEngine.EncryptWords(words,firstKeys);
			DesEngine.DecryptWords(words,secondKeys);
			DesEngine.EncryptWords(words,thirdKeys);
			for(int i=0,pos=0;i<2;i++) {
				block[pos++] = (byte)words[i]; block[pos++] = (byte)(words[i]>>8); block[pos++] = (byte)(words[i]>>16); block[pos++] = (byte)(words[i]>>24);
			}
		}
		internal static void DecryptBlock(byte[] block,uint[] firstKeys,uint[] secondKeys,uint[] thirdKeys) {
			uint[] words = new uint[2];
			for(int i=0,pos=0;i<2;i++) words[i] = (uint)(block[pos++] & 0xff | (block[pos++]<<8 & 0xff00) | (block[pos++]<<16 & 0xff0000)) | (uint)(block[pos++]<<24 & 0xff000000);
			// The third schedule is undone first, so a block encrypted with (k1,k2,k3) only
			// decrypts with the same three schedules in the same argument positions.
			DesEngine.DecryptWords(words,thirdKeys);
			DesEngine.EncryptWords(words,secondKeys);
			DesEngine.DecryptWords(words,firstKeys);
			for(int i=0,pos=0;i<2;i++) {
				block[pos++] = (byte)words[i]; block[pos++] = (byte)(words[i]>>8); block[pos++] = (byte)(words[i]>>16); block[pos++] = (byte)(words[i]>>24);
			}
		}
		/// <summary>
		/// The daylight flag comes from zone.IsDaylightSavingTime when firstKey ^ secondKey is 14,
		/// for example 10 and 4.
		/// </summary>
		internal static bool IsDaylightTime(TimeZone zone,DateTime time,int firstKey,int secondKey) {
			bool result;
			int selector = ((secondKey ^ firstKey));
			switch(selector) {
				case 14:
					result = zone.IsDaylightSavingTime(time);
					break;
				default:
					for(;;) { }
			}
			return(result);
		}
		/// <summary>
		/// The session ID is returned when firstKey ^ secondKey is 67, for example 64 and 3.
		/// </summary>
		internal static string GetSessionId(HttpSessionState session,int firstKey,int secondKey) {
			int selector = ((firstKey ^ secondKey));
			switch(selector) {
				case 67:
					return(session.SessionID);
				default:
					for(;;) { }
			}
		}
	}
}
