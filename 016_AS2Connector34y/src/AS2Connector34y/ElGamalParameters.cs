/*
 * Byte-array holder that GetKeyInfo fills and SetKeyInfo reads back.
 */
namespace AS2Connector34y
{
   internal sealed class ElGamalParameters
   {
      public byte[] Modulus = null;
      public byte[] Generator = null;
      public byte[] PublicValue = null;
      public byte[] PrivateValue = null;

   }
}
