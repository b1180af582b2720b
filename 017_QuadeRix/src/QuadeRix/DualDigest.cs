/*
 * Hashes the same data with two inner algorithms, requested by the names MD5 and SHA1, and returns
 * their outputs joined, first then second. Initialize must run before any data is hashed, since it
 * is the only place that assigns both hashes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using MelmeTro.OpenpgpportOps;
using static MelmeTro.help.mft.pg_excelgenexcel_rst;

namespace QuadeRix{
	internal sealed class DualDigest:HashAlgorithm{
		private HashAlgorithmPair state;

		public DualDigest(){
			// Also used as the output length in bytes: 36 is 16 + 20, the MD5 and SHA-1 output
			// sizes.
			this.HashSizeValue = 36;
			try
			{
				SshClient2.InitializeHash<HashAlgorithm>(this, 61, 'E');
			}
			catch (Exception)
			{
			}
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize){
			if (array == null){
				throw new ArgumentNullException("data");
            }
			ProviderCommand.TransformChunk<HashAlgorithm>(this.state.FirstHash, array, ibStart, cbSize, array, ibStart, 709, 701);
			this.state.SecondHash.TransformBlock(array, ibStart, cbSize, array, ibStart);}

		protected override byte[] HashFinal(){
			// Both inner hashes are finished with this zero-length array as their last input.
			byte[] r= new byte[0];
			AutomationService.TransformData<HashAlgorithm>(this.state.FirstHash, r, 0, r.Length, 59, 120);
			AutomationService.TransformData<HashAlgorithm>(this.state.SecondHash, r, 0, r.Length, 696, 763);
			byte[] A= CryptoHelper2.GetHashValue(this.state.FirstHash);
			byte[] X= CryptoHelper2.GetHashValue(this.state.SecondHash);
			this.HashValue= new byte[this.HashSizeValue];
			ArrayUtil.A(A,0,this.HashValue,0,A.Length);
			ArrayUtil.A(X,0,this.HashValue,A.Length,X.Length);
			return this.HashValue;}

		public override void Initialize(){
			this.state.FirstHash= SocketConnectionBase.CreateHashAlgorithm<string>("MD5",360,'\u0140') as HashAlgorithm;
			this.state.SecondHash= (HashAlgorithm)SocketConnectionBase.CreateHashAlgorithm<string>("SHA1",837,'\u036D');}

		internal static string[] GetSubdirectories<T0>(T0 path, int seed, short marker) where T0:class{
			// A path that is not a string becomes null here.
			return Directory.GetDirectories(path as string);
		}
	}
}
