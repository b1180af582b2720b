using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;

namespace SyleNia
{
	internal sealed class NarrowKeyCipher : CipherTransformWithBlocks
	{
		internal NarrowKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			D = new uint[32];
			BlockMixer.P(key, 0, D);
			E = true;
			I = true;
		}
		protected override void ProcessBlock()
		{
			BlockMixer.C(ce, D);
		}
		static NarrowKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static ServiceControllerStatus GetServiceStatus<T0>(T0 service, char marker, char token) where T0 : ServiceController
		{
			return service.Status;
		}
		internal static string GetCertificateName<T0>(T0 certificate, int token, char marker) where T0 : X509Certificate2
		{
			return certificate.FriendlyName;
		}
	}
}
