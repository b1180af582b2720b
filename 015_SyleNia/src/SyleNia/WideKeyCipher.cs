using System.Drawing;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace SyleNia
{
	internal sealed class WideKeyCipher : CipherTransformWithBlocks
	{
		internal WideKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			w = new ZipWriterFacade.WriterState();
			ch = new uint[64];
			int rounds = 10;
			w.E = rounds;
			int expandedRounds = AesEngine.ExpandKey(key, ch, new uint[64]);
			w.E = expandedRounds;
			E = true;
			I = true;
		}
		protected override void ProcessBlock()
		{
			AesEngine.EncryptBlock(ce, ch, w.E);
		}
		static WideKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static string ConcatThree<T0, T1, T2>(T0 first, T2 second, T1 third, int token, char marker) where T0 : class where T1 : class where T2 : class
		{
			return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
		}
		internal static void SetBlockSize<T0>(T0 algorithm, int blockSize, char marker, int token) where T0 : SymmetricAlgorithm
		{
			algorithm.BlockSize = blockSize;
		}
		internal static Match GetMatchAt<T0>(T0 matches, int index, int token, int seed) where T0 : MatchCollection
		{
			return ((MatchCollection)matches)[index];
		}
		internal static void SetControlSize<T0>(T0 control, Size size, int token, int seed) where T0 : Control
		{
			control.Size = size;
		}
		internal static int QueryStreamSizes<T0>(T0 handle, ref SecPkgContext_StreamSizes sizes, char marker, short token) where T0 : SecHandle
		{
			return SSLSockFilter.QueryContextAttributes((SecHandle)handle, ref sizes);
		}
	}
}
