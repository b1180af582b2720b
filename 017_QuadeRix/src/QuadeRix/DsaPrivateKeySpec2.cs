/*
 * Carries the private value, P, Q and G of a DSA private key to DsaKeyFactory2.CreateKeyAgreement,
 * which reads them through the four getters. It also declares two small nested types that group
 * further references and flags.
 */
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class DsaPrivateKeySpec2: KeySpec
	{
		private readonly BigIntegerValue privateValue;

		private readonly BigIntegerValue primeP;

		private readonly BigIntegerValue generatorG;

		/// <summary>
		/// GetSubprimeQ reads Q back from this holder's target rather than from a readonly field.
		/// </summary>
		private RemoteSession.CallbackHolder subprimeHolder = new RemoteSession.CallbackHolder();

		/// <summary>
		/// Arguments are stored by position: the first goes into the value GetPrivateValue returns,
		/// and the next three into those returned by GetPrimeP, GetSubprimeQ and GetGeneratorG.
		/// </summary>
		public DsaPrivateKeySpec2(BigIntegerValue p, BigIntegerValue q, BigIntegerValue g, BigIntegerValue y)
		{
			this.subprimeHolder.target = null;
			this.privateValue = null;
			this.primeP = null;
			this.privateValue = p;
			this.primeP = q;
			object @object = g; this.subprimeHolder.target = (BigIntegerValue)@object;
			this.generatorG = y;
		}

		public BigIntegerValue GetPrivateValue()
		{
			object @object = this.privateValue;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetPrimeP()
		{
			object @object = this.primeP;
			return @object as BigIntegerValue;
		}

		public BigIntegerValue GetSubprimeQ()
		{
			object @object = this.subprimeHolder.target;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetGeneratorG()
		{
			object @object = this.generatorG;
			return (BigIntegerValue)@object;
		}

		internal sealed class DsaKeyBundle
		{
			internal TextBuffer2 Handle;

			internal ElementList Options;

			internal StringList Context;

			internal DsaKeyBundle()
			{
			}
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime order these fields freely, so the struct cannot be
		/// marshaled to unmanaged code.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct KeyMetadata
		{
			internal bool IsReady;

			internal bool IsClosed;

			internal UntypedList Info;
		}
	}
}
