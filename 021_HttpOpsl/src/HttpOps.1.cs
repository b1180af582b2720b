/*
 * Defines two symmetric algorithm classes built on AeadBase and CipherBase, each creating a
 * matched pair of encrypt and decrypt transforms. AesCipher3 fixes a 256-bit key, a 128-bit block
 * and a 128-bit tag, and accepts only 64- or 96-bit nonces. Its transforms pass key setup, block
 * processing, the final block and the tag to a CharsetComparer instance. RijndaelCipher fixes a
 * 256-bit key and a 512-bit block. Its CbcEncryptor and CbcDecryptor key a ChaCha20Cipher from the
 * key and IV and hand it each 64-byte work block.
 */
using System;
using System.Xml.XPath;
using System.Security.Cryptography;

namespace HttpOpsl
{
	sealed class AesCipher3 : AeadBase {
		readonly long nonceBits = 0;
		public AesCipher3() {
			this.LegalBlockSizesValue=(new KeySizes[]{new KeySizes(128,128,0)});
			this.LegalKeySizesValue = new KeySizes[] { new KeySizes(256,256,0) }; 
			// Minimum and maximum are both 128, so 128 is the only legal tag size.
			this.legalTagSizes=(new KeySizes[]{new KeySizes(128,128,64)});    
			KeySizeValue=256;    
			BlockSizeValue=128;
			FeedbackSizeValue=128;

			// If SetTagSize throws a CryptographicException, construction still succeeds.
			try {
				SetTagSize(128);
			}
			catch(CryptographicException) {

			}
   
		}
		protected override bool IsValidNonceSize(int bitLength) {
			// A 12-byte nonce (96 bits) passes this check, while a 16-byte one (128 bits) fails.
			bool flag=(bitLength==64)||(bitLength==96);


			return flag;
		}


		public override void GenerateKey() {
			// With KeySizeValue at 256, this requests 256 / 8 = 32 random bytes.
			SetKeyBytes(CryptoHelpers.Q(KeySizeValue/8));
		}


		public override void GenerateIV() {
			// 12 bytes is 96 bits, one of the two sizes IsValidNonceSize accepts.
			SetIvBytes(CryptoHelpers.Q(12));
		}
		public override IAuthenticatedTransform CreateEncryptorInternal(Byte[] key,Byte[] iv,Byte[] authData) {
			// nonceBits is never assigned in this class, so every transform receives 0 here.
			ICryptoTransform transform=new GcmEncryptor(key,iv,authData,GetKeyBits(),nonceBits);

			return (object)transform as IAuthenticatedTransform;
		}
		public override IAuthenticatedTransform CreateDecryptorInternal(Byte[] key,Byte[] iv,Byte[] authData,Byte[] tag) {
			object transform=new GcmDecryptor(key,iv,authData,tag,nonceBits);

			return transform as IAuthenticatedTransform;
		}


		internal sealed class GcmEncryptor : ModeTransformBase, IAuthenticatedTransform, ICryptoTransform, IDisposable {

			/// <summary>
			/// Input and output block sizes of 16 bytes match the 128-bit block size set on
			/// AesCipher3.
			/// </summary>
			internal GcmEncryptor(byte[] key,byte[] iv,byte[] authData,int keyBits,long p_Value) : base(iv,16,16,CipherMode.CBC,PaddingMode.None) {
				Core=new CharsetComparer();
				isReusable=true;
				canTransformMultipleBlocks=true;
				passThrough=true;
				// Any exception from setting up the core is passed on to the caller.
				try {
					// The encryptor passes no tag and true as the last argument, while the
					// decryptor passes the expected tag and false.
					Core.g(key,iv,authData,null,keyBits,p_Value,true);
				}
				catch(Exception) {
					throw;
				}
			}
			public override void PrepareCounter(byte[] inputBuffer,byte[] outputBuffer,int inputCount) {
				Core.m(inputBuffer,outputBuffer,null,inputCount);
			}
			protected override void ProcessBlock() {
				// The array returned by the core replaces workBlock rather than being written into
				// it.
				workBlock=Core.w(workBlock);
			}
			public override byte[] TransformFinalBlock(byte[] inputBuffer,int inputOffset,int inputCount) {
				object data=Core.S(inputBuffer,inputOffset,inputCount);

				return data as byte[];
			}
			public byte[] GetTag() {
				object currentTag=Core.q();

				return currentTag as byte[];
			}
			/// <summary>
			/// The tag comes out of encryption through GetTag, so setting one always throws.
			/// </summary>
			public void SetTag(byte[] tag) {
				throw new HttpOpsException("Encrypt can not set tag.");
			}
		}
		internal sealed class GcmDecryptor : FeedbackTransformBase, IAuthenticatedTransform, ICryptoTransform, IDisposable {
			CharsetComparer _gcm=new CharsetComparer();
			internal GcmDecryptor(byte[] p_CreateClient,byte[] p_Mode,byte[] p_Name,byte[] p_Tag,long exception) : base(p_Mode,16,16,CipherMode.CBC,PaddingMode.None) {
				isReusable=true;
				canTransformMultipleBlocks=true;
				passThrough=true;
				try {
					_gcm.g(p_CreateClient,p_Mode,p_Name,p_Tag,16,exception,false);
				}
				catch(Exception) {
					throw;
				}
			}
			public override void InitializeCounter(byte[] inputBuffer,byte[] outputBuffer,byte[] p_LogicalSize,int p_ConnectionString) {
				_gcm.m(inputBuffer,outputBuffer,p_LogicalSize,p_ConnectionString);
			}
			protected override void ProcessBlock() {
				workBlock=_gcm.B(workBlock);
			}
			public override byte[] TransformFinalBlock(byte[] inputBuffer,int inputOffset,int executing) {
				object data=_gcm.S(inputBuffer,inputOffset,executing);

				return (byte[])data;
			}
			public byte[] GetTag() {
				object currentTag=_gcm.q();

				return currentTag as byte[];
			}

			public void SetTag(byte[] value)
			{
				// Lets a caller supply the tag after construction, in addition to the one given to
				// the constructor.
				_gcm.o(value);
			}
		}
	}
	sealed class RijndaelCipher : CipherBase {
		long initialCounter=default(Int64);
		public RijndaelCipher() {
			LegalKeySizesValue=new KeySizes[] { new KeySizes(256,256,0) };
			// A 512-bit block gives 64-byte work blocks, matching the 64, 64 passed by
			// CbcEncryptor and CbcDecryptor to their bases.
			LegalBlockSizesValue=new KeySizes[] { new KeySizes(512,512,0) };
			BlockSizeValue=512;
			FeedbackSizeValue=512;
			KeySizeValue=256;
			ModeValue=CipherMode.CBC;
			PaddingValue=PaddingMode.None;
		}
		override public byte[] IV {
			get {
				byte[] val=GetIvBytes();
				
				return val;
			}
			
			set {
				SetIvBytes(value);
			}
		}

		public override void SetIvBytes(byte[] value) {
			// GetIvBytes returns whatever array XteaCore.CloneValue produced here, cast back to
			// byte[].
			IVValue=(byte[])XteaCore.CloneValue<Array>(value,'Ɖ',395);
		}

		public override byte[] GetIvBytes() {
			object val=IVValue;

			return val as byte[];
		}
		
		// Generate a random IV of the correct size.
		override public void GenerateIV() {
			// BlockSizeValue is 512, so the generated IV is 512 / 8 = 64 bytes.
			SetIvBytes(CryptoHelpers.Q(BlockSizeValue/8));
		}

		override public void GenerateKey() {
			SetKeyBytes(CryptoHelpers.Q(KeySizeValue/8));
		}
		
		// Create a new encrypter using the specified key and IV.
        public override ICryptoTransform CreateEncryptor(byte[] key,byte[] iv)
        {
			// initialCounter is left at its default of 0 and becomes the data argument of
			// ChaCha20Cipher.SetKey.
			IDisposable action=new CbcEncryptor(key,iv,ModeValue,PaddingValue,initialCounter);
			
			return (Object)action as ICryptoTransform;
		}


		// Create a new decrypter using the specified key and IV.
        public override ICryptoTransform CreateDecryptor(byte[] key,byte[] iv)
        {
			IDisposable mode=new CbcDecryptor(key,iv,ModeValue,PaddingValue,initialCounter);
			
			return (ICryptoTransform)(Object)mode;
		}
	}

	sealed class CbcEncryptor : ModeTransformBase {
		/// <summary>The key schedule of a block cipher.</summary>
		internal sealed class WordBuffer {
			internal uint[] Words;
		}

		readonly ChaCha20Cipher _cipher = new ChaCha20Cipher();
		
		internal CbcEncryptor(byte[] key,byte[] iv,CipherMode mode,PaddingMode name,long data) : base(iv,64,64,mode,name) {
			// The cipher is keyed once in the constructor, and the transform is marked reusable on
			// that keyed state.
			_cipher.SetKey(key,iv,data);
			passThrough=true;
			isReusable=true;
			canTransformMultipleBlocks=true;
		}
		protected override void ProcessBlock() {
			// Nothing is assigned from this call, unlike the GCM transforms, so any effect must
			// land in workBlock itself.
			_cipher.Encrypt(workBlock);
		}
	}
	// DECODE
	sealed class CbcDecryptor : FeedbackTransformBase {

		internal CbcDecryptor(byte[] key,byte[] iv,CipherMode mode,PaddingMode padding,long data) : base(iv,64,64,mode,padding) {
			// Each decryptor creates and keys its own ChaCha20Cipher in the inherited Engine
			// member.
			Engine=new ChaCha20Cipher();
			Engine.SetKey(key,iv,data);
			passThrough=true;
			isReusable=true;
			canTransformMultipleBlocks=true;
		}
		protected override void ProcessBlock() {
			Engine.Decrypt(workBlock);
		}
	}
}
