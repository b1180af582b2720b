/*
 * Turns a password and salt into any number of key bytes by chaining blocks. Each block is built
 * from the previous block, the password bytes and the salt, and may be fed back through the hash
 * more times; blocks are appended until the requested length is met. Instances keep the hash name,
 * password and salt as state, pass them to the static core, and split its output between a key
 * buffer and an IV buffer.
 */
using System.Security.Cryptography;

namespace shared30l {
	internal sealed class KeyDeriver {

		// derives key material from a password and a salt
		private string hashName = "MD5";
		private string password = "";
		private byte[] salt = new byte[0];
		
		// Get / Set methods
		public string GetHashName() { return hashName; }
		public void SetHashName( string value ) { hashName = value; }
		public string GetPassword() { return password; }
		public void SetPassword( string value ) { password = value; }
		public byte[] GetSalt() { return salt; }
		public void SetSalt( byte[] value ) { salt = value; }
		
		// Fills the key and IV buffers with bytes derived from the password and salt.
		public void DeriveKey( byte[] key, byte[] iv ) { DeriveKeyCore( 1, key, iv, false ); }
		public void DeriveKeyIterated( int iterations, byte[] key, byte[] iv ) { DeriveKeyCore( iterations, key, iv, false ); }
		/// <summary>
		/// The key and IV lengths are summed so that one call to the core yields both. A null
		/// buffer adds nothing and receives nothing.
		/// </summary>
		public void DeriveKeyCore( int iterations, byte[] key, byte[] iv, bool previousAfterPassword ) {
			int length = 0;
			if ( key!=null ) length += key.Length;
			if ( iv!=null ) length += iv.Length;

			byte[] derived = DeriveBytesCore( iterations, hashName, password, salt, length, previousAfterPassword );
			// offset starts at 0 for the key and moves past key.Length before the IV call. For
			// example, a 16-byte key and an 8-byte IV request 24 bytes: the key's range begins at
			// 0 and the IV's at 16.
			int offset = 0;
			if ( key!=null ) { BufferCopier.c( derived, offset, key, 0, key.Length ); offset += key.Length; }
			if ( iv!=null ) { BufferCopier.c( derived, offset, iv, 0, iv.Length ); offset += iv.Length; }
		}

		public static byte[] DeriveBytes( int iterations, string hashName, string password, byte[] salt, int length ) {
			return DeriveBytesCore(iterations,hashName,password,salt,length,false);
		}
		/// <summary>
		/// Each pass of the outer loop produces one block in previous and appends as many of its
		/// bytes as still fit. A length of 0 returns an empty array. A null password or salt is
		/// treated as empty. An iterations value below 2 skips the re-hash loop.
		/// </summary>
		public static byte[] DeriveBytesCore( int iterations, string hashName, string password, byte[] salt, int length, bool previousAfterPassword ) { // length is the number of bytes required in the output

			HashAlgorithm hash = HashAlgorithmEncoder.CreateHashAlgorithm(hashName, 212, 136);

			byte[] passwordBytes = new byte[0];
			if ( password!=null&&password.Length>0 ) passwordBytes = ArraySlicer.rU(password);

			if ( salt==null ) salt = new byte[0];

			byte[] result = new byte[length];
			byte[] previous = new byte[0]; // this will be T_n for n=0

			int index = 0, position = 0;
			while ( position<length ) {
				FeedAuthOperation.InitializeHash(hash, 633, 630);
				// previousAfterPassword only moves the previous block behind the password. On the
				// first pass previous is still empty.
				if(!previousAfterPassword){
					DotStuffedFileReader.TransformBlock(hash,previous,0,previous.Length,previous,0,156,146); // T_<n-1>
				}
				DotStuffedFileReader.TransformBlock(hash,passwordBytes,0,passwordBytes.Length,passwordBytes,0,282,276); // Password
				if(previousAfterPassword){
					DotStuffedFileReader.TransformBlock(hash,previous,0,previous.Length,previous,0,422,424);
				}
				AssemblyOperationFinder.Y(hash,salt,0,salt.Length,913,992);

				previous = BufferFiller.o(hash);
				for ( int i=1; i<iterations; i++ ) {
					FeedAuthOperation.InitializeHash(hash, 459, 452);
					previous = DotStuffedFileReader.ComputeHash(hash,previous,172,162); // subsequent
				}

				while (position<length && index<previous.Length)	result[position++] = previous[index++];
				// index restarts so that the next block is read from its first byte. If blocks
				// were 16 bytes, a 24-byte request would take all of the first block and the first
				// 8 bytes of the second.
				index = 0;
			}
			return result;
		}
	}
}
