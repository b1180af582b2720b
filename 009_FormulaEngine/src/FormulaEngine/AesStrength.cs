/*
 * Maps strength code 1, 2 or 3 to an AES key of 16, 24 or 32 bytes, with a salt half the key
 * length; any other code throws IOException.
 */
namespace FormulaEngine
{
	/// <summary> This class implements AES strength computations.</summary>
	internal sealed class AesStrength
	{
		public int KeySize()
		{
			int size = this.keySize;
			return size;
		}
		
		public int SaltSize()
		{
			int size = this.saltSize;
			return size;
		}
		private int keySize = 0;
		private int saltSize = 0;
		public AesStrength(int strength)
		{
			if (strength == 3)
			{
				this.keySize = 32;
			}
			else if (strength == 2)
			{
				this.keySize = 24;
			}
			else if (strength == 1)
			{
				this.keySize = 16;
			}
			else
			{
				throw new System.IO.IOException("Unknown level of AES encryption strength.");
			}
			this.saltSize = this.keySize / 2;
		}
	}
}
