using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace shared30N
{
	sealed internal partial class EmbeddedLicense : License
	{

		public EmbeddedLicense(byte[] data)
		{
			oi = data;
		}


        public string LicenseText
		{
			get
			{
				if ((oi == null)) {
					return "";
				}
				return TextDecoder.R(oi, 0, oi.Length);
			}
		}

		public override string LicenseKey
		{
			get { return LicenseText; }
		}

		public override void Dispose()
		{
			oi = null;
		}

        public static void SetAutoReset(System.Timers.Timer timer, bool autoReset, int key1, int key2)
		{
			timer.AutoReset = autoReset;
		}
    }


	abstract partial class CipherTransformBase : ICryptoTransform, IDisposable
	{

		// The starting IV, put back in oy after a final block so the next message starts the chain again.
		protected byte[] startIv;

		protected CipherTransformBase(byte[]key,int size,int feedsize,CipherMode mode,PaddingMode padding)
		{			
			ok=false;
			ol=false;
			os=0;
			ow=0;
			ox=null;
			oy=null;
			oz=System.Security.Cryptography.CipherMode.ECB;
			pa=System.Security.Cryptography.PaddingMode.None;
			this.pf=false;

			os=size;
			ow=feedsize;
			oz = mode;
			pa = padding;

			oy = (key != null) ? (byte[]) ArrayCloner.A(key, 726, 661) : null;
			startIv = (oy != null) ? (byte[])oy.Clone() : null;
			ox = new byte[os];
		}


		public virtual bool IsKeyed()
		{
			return ok;
		}

		public virtual bool IsConfigured()
		{
			return ol;
		}

		public virtual int GetBlockSize()
		{
			return os;
		}

		public virtual int GetFeedbackSize()
		{
			return ow;
		}


		public virtual bool Keyed
		{
			get { return IsKeyed(); }
		}

		public virtual bool Configured
		{
			get { return IsConfigured(); }
		}

		public virtual int BlockSize
		{
			get { return GetBlockSize(); }
		}

		public virtual int FeedbackSize
		{
			get { return GetFeedbackSize(); }
		}

		bool ICryptoTransform.CanReuseTransform
		{
			get { return Keyed; }
		}

		bool ICryptoTransform.CanTransformMultipleBlocks
		{
			get { return Configured; }
		}

		int ICryptoTransform.InputBlockSize
		{
			get { return BlockSize; }
		}

		int ICryptoTransform.OutputBlockSize
		{
			get { return FeedbackSize; }
		}


		protected virtual void Dispose2(bool disposing)
		{
			if (pf) return;

			pf = true;
		}

	 	~CipherTransformBase()
		{
			Dispose2(false);
		}
		public void Dispose()
		{
			Dispose2(true);
		}

		public int TransformBlock(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception("Input offset and length combination goes beyond bounds of array.");
			}
			if (outputOffset + inputCount > outputBuffer.Length) {
				throw new Exception("Output offset and length combination goes beyond bounds of array.");
			}

			if ((oz != System.Security.Cryptography.CipherMode.CFB) && (oz != System.Security.Cryptography.CipherMode.OFB)) {
				inputCount = (inputCount / os) * os;
			}
			
			// Call the internal routine
		    return TransformByMode(inputBuffer,inputOffset,inputCount,outputBuffer,outputOffset);
		}

		public int TransformByMode(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{

			//We let them specify arbitrary input's that may not be a multiple
			//of the block size, since they may be doing a feedback mode.

			if (oz == CipherMode.ECB) {
				TransformEcb(inputBuffer,inputOffset,inputCount,outputBuffer,outputOffset);
			} else if (oz == CipherMode.CBC) {
				TransformCbc(inputBuffer,inputOffset,inputCount,outputBuffer,outputOffset);
			} else if (oz == CipherMode.OFB) {
				TransformOfb(inputBuffer,inputOffset,inputCount,outputBuffer,outputOffset);
			} else if (oz == CipherMode.CFB) {
				TransformCfb(inputBuffer,inputOffset,inputCount,outputBuffer,outputOffset);
			}

			return inputCount;
		}
	}


	abstract partial class BlockCipherTransform : CipherTransformBase
	{
		protected BlockCipherTransform(byte[]key,int size,int feedsize,CipherMode mode,PaddingMode padding) : base(key,size,feedsize,mode,padding)
		{
		}

		protected override void TransformEcb(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			while (inputCount > 0) {
				ArrayCopier.H(inputBuffer, inputOffset, ox, 0, os);
				inputOffset += os;
				EncryptBlock();
				ArrayCopier.H(ox, 0, outputBuffer, outputOffset, os);
				outputOffset += os;
				inputCount -= os;
			}
		}

		protected override void TransformCbc(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			ArrayCopier.H(oy, 0, ox, 0, os);
			while (inputCount > 0) {
				for (int i = 0; i < os; i++) {
					ox[i] ^= inputBuffer[inputOffset++];
				}
				EncryptBlock();
				ArrayCopier.H(ox, 0, outputBuffer, outputOffset, os);
				outputOffset += os;
				inputCount -= os;
			}
			ArrayCopier.H(ox, 0, oy, 0, os);
		}

		protected override void TransformOfb(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			ArrayCopier.H(oy, 0, ox, 0, os);
			while (inputCount > 0) {
				EncryptBlock();
				int chunk = MinCalculator.S(inputCount, os, 97, 66);
				for (int i = 0; i < chunk; i++) {
					outputBuffer[outputOffset++] = (byte)(ox[i] ^ inputBuffer[inputOffset++]);
					inputCount--;
				}
			}
			ArrayCopier.H(ox, 0, oy, 0, os);
		}

		protected override void TransformCfb(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			ArrayCopier.H(oy, 0, ox, 0, os);
			while (inputCount > 0) {
				EncryptBlock();
				int chunk = MinCalculator.S(inputCount, os, 608, 579);
				for (int i = 0; i < chunk; i++) {
					byte value = (byte)(ox[i] ^ inputBuffer[inputOffset++]);
					ox[i] = value;
					outputBuffer[outputOffset++] = value;
					inputCount--;
				}
			}
			ArrayCopier.H(ox, 0, oy, 0, os);
		}

		public override byte[] TransformFinalBlock(byte[]inputBuffer, int inputOffset, int inputCount)
		{
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			int remainder = inputCount % os;
			if ((oz != CipherMode.CFB) && (oz != CipherMode.OFB)) {
				if (remainder > 0 && pa == PaddingMode.None) {
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				if (pa != PaddingMode.None) {
					int padLength = (remainder == 0 && pa == PaddingMode.Zeros) ? 0 : os - remainder;
					if (padLength > 0) {
						byte[] padded = new byte[inputCount + padLength];
						ArrayCopier.H(inputBuffer, inputOffset, padded, 0, inputCount);
						byte padValue = 0;
						switch (pa) {
							case PaddingMode.PKCS7:
								padValue = (byte)padLength;
								break;
							case PaddingMode.Zeros:
								padValue = 0;
								break;
						}
						for (int i = inputCount; i < inputCount + padLength; i++) {
							padded[i] = padValue;
						}
						if (pa == PaddingMode.ANSIX923 || pa == PaddingMode.ISO10126) {
							padded[inputCount + padLength - 1] = (byte)padLength;
						}
						inputBuffer = padded;
						inputOffset = 0;
						inputCount += padLength;
					}
				}
			}
			byte[] output = new byte[inputCount];
			TransformByMode(inputBuffer, inputOffset, inputCount, output, 0);
			if (startIv != null) Array.Copy(startIv, 0, oy, 0, startIv.Length);
			return output;
		}

		internal static bool PointerEquals(IntPtr pointer, IntPtr other, int key1, int key2)
		{
			return pointer == other;
		}
	}


    sealed internal partial class Aes128Transform : BlockCipherTransform
	{

        internal Aes128Transform(byte[] inputKey, byte[] key, CipherMode mode, PaddingMode padding) : base(key,16,16,mode,padding)
		{
            pg = new uint[64];

			ph = 10;
			ph = AesCore.K(inputKey,pg,new uint[64]);

			ok = true;
			ol = true;
		}

        protected override void EncryptBlock()
 		{
 			AesCore.S(ox,pg,ph);
		}

        internal static DateTime GetFileWriteTime(string path, int key1, int key2)
		{
			return System.IO.File.GetLastWriteTime(path);
		}

        internal static object GetListItem(ArrayList list, int index, int key1, int key2)
        {
            return list[index];
        }

        internal static void StartTimer(System.Timers.Timer timer, int key1, int key2)
		{
			timer.Start();
		}
    }


	abstract partial class BlockDecryptorBase : CipherTransformBase
	{
		protected BlockDecryptorBase(byte[]key,int size,int feedsize,CipherMode mode,PaddingMode padding) : base(key,size,feedsize,mode,padding)
		{
		}

		protected override void TransformEcb(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			while (inputCount > 0) {
				ArrayCopier.H(inputBuffer, inputOffset, ox, 0, os);
				inputOffset += os;
				ProcessBlock();
				ArrayCopier.H(ox, 0, outputBuffer, outputOffset, os);
				outputOffset += os;
				inputCount -= os;
			}
		}

		protected override void TransformCbc(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			while (inputCount > 0) {
				ArrayCopier.H(inputBuffer, inputOffset, ox, 0, os);
				ProcessBlock();
				for (int i = 0; i < os; i++) {
					ox[i] ^= oy[i];
					oy[i] = inputBuffer[inputOffset++];
				}
				ArrayCopier.H(ox, 0, outputBuffer, outputOffset, os);
				outputOffset += os;
				inputCount -= os;
			}
		}

		protected override void TransformOfb(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			ArrayCopier.H(oy, 0, ox, 0, os);
			while (inputCount > 0) {
				ProcessBlock();
				int chunk = MinCalculator.S(inputCount, os, 726, 757);
				for (int i = 0; i < chunk; i++) {
					outputBuffer[outputOffset++] = (byte)(ox[i] ^ inputBuffer[inputOffset++]);
					inputCount--;
				}
			}
			ArrayCopier.H(ox, 0, oy, 0, os);
		}

		protected override void TransformCfb(byte[]inputBuffer, int inputOffset, int inputCount, byte[]outputBuffer, int outputOffset)
		{
			ArrayCopier.H(oy, 0, ox, 0, os);
			while (inputCount > 0) {
				ProcessBlock();
				int chunk = MinCalculator.S(inputCount, os, 426, 393);
				for (int i = 0; i < chunk; i++) {
					byte value = (byte)(ox[i] ^ inputBuffer[inputOffset]);
					ox[i] = inputBuffer[inputOffset++];
					outputBuffer[outputOffset++] = value;
					inputCount--;
				}
			}
			ArrayCopier.H(ox, 0, oy, 0, os);
		}

		public override byte[] TransformFinalBlock(byte[]inputBuffer, int inputOffset, int inputCount)
		{
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			if ((oz != CipherMode.CFB) && (oz != CipherMode.OFB)) {
				if (inputCount % os != 0) {
					throw new Exception("Length must be a multiple of InputBlockSize.");
				}
			}
			byte[] output = new byte[inputCount];
			TransformByMode(inputBuffer, inputOffset, inputCount, output, 0);
			if (startIv != null) Array.Copy(startIv, 0, oy, 0, startIv.Length);
			if ((oz != CipherMode.CFB) && (oz != CipherMode.OFB)) {
				int padLength = 0;
				switch (pa) {
					case PaddingMode.PKCS7:
					case PaddingMode.ANSIX923:
					case PaddingMode.ISO10126:
						padLength = output.Length > 0 ? output[output.Length - 1] : 0;
						break;
					case PaddingMode.Zeros:
						while (padLength < output.Length && output[output.Length - (1 + padLength)] == 0) {
							padLength++;
						}
						break;
				}
				if (padLength > output.Length) {
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				if (padLength > 0) {
					byte[] trimmed = new byte[output.Length - padLength];
					ArrayCopier.H(output, 0, trimmed, 0, trimmed.Length);
					output = trimmed;
				}
			}
			return output;
		}

		internal static MethodInfo FindMethod(Type type, string name, Type[] types, int key1, int key2)
		{
			return type.GetMethod(name, types);
		}

		internal static void AddElapsedHandler(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler, int key1, int key2)
		{
			timer.Elapsed += handler;
		}

		internal static string GetSortablePattern(DateTimeFormatInfo format, int key1, int key2)
		{
			return format.SortableDateTimePattern;
		}
	}


    sealed internal partial class Aes128Cipher : BlockDecryptorBase
	{

        internal Aes128Cipher(byte[] inputKey, byte[] key, CipherMode mode, PaddingMode padding) : base(key,16,16,mode,padding)
		{
            R = new uint[64];

            pi = 10;
            if (oz == CipherMode.CFB || oz == CipherMode.OFB) {
                pi = AesCore.K(inputKey, R, new uint[64]);
            } else {
                pi = AesCore.K(inputKey, new uint[64], R);
            }

			ok = true;
			ol = true;
		}

        protected override void ProcessBlock()
 		{
 			if (oz == CipherMode.CFB || oz == CipherMode.OFB) {
                AesCore.S(ox, R, pi);
            } else {
                AesCore.A(ox, R, pi);
            }
 		}

        internal static Type GetObjectType(object value, int key1, int key2)
		{
			return value.GetType();
		}
    }


    sealed internal partial class DesTransform : BlockCipherTransform
	{

		internal DesTransform(byte[]inputKey,byte[]key,CipherMode mode,PaddingMode padding) : base(key,8,8,mode,padding)
		{
			rc=new uint[32];

			DesCore.K(inputKey, 0, rc);

			ok=true;
			ol=true;
		}

		protected override void EncryptBlock()
		{
			DesCore.S(ox,rc);
		}

		internal static GroupCollection GetGroups(Match match, int key1, int key2)
		{
			return match.Groups;
		}

		internal static bool IsLetterChar(char value, int key1, int key2)
		{
			return char.IsLetter(value);
		}

		internal static byte[] DecodeBase64(string value, int key1, int key2)
		{
			return Convert.FromBase64String(value);
		}
	}
}
