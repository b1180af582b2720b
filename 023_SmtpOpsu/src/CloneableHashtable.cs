using System;
using System.Collections;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	public class CloneableHashtable : Hashtable
	{
		public CloneableHashtable()
		{
		}

		public object GetValue(object key)
		{
			return base[key];
		}

		public override object Clone()
		{
			CloneableHashtable copy = new CloneableHashtable();
			IDictionaryEnumerator entries = (IDictionaryEnumerator)AlgorithmSet.GetHashtableEnumerator<Hashtable>(this, 'ë', 213);
			while (entries.MoveNext())
			{
				copy[entries.Key] = entries.Value;
			}
			return copy;
		}

		internal static void CollectGarbage(char cUnused1, int cUnused2)
		{
			GC.Collect();
		}

		internal static ICryptoTransform CreateTransform<_SymmetricAlgorithm>(_SymmetricAlgorithm algorithm, byte[] key, byte[] iv, short mode1, short mode2) where _SymmetricAlgorithm : SymmetricAlgorithm
		{
			switch ((mode2 ^ mode1) - 56)
			{
			case 0:
				return algorithm.CreateDecryptor(key, iv);
			case 1:
				return algorithm.CreateEncryptor(key, iv);
			default:
				return null;
			}
		}

		internal sealed class FlagHolder
		{
			internal bool First;

			internal bool Second;

			internal FlagHolder()
			{
			}
		}
	}
}
