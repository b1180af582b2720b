namespace FenreNix
{
	/// <summary>
	/// A public key of the key factories; GetBytes gives its encoded form.
	/// </summary>
	internal interface IPublicKey
	{
		byte[] GetBytes();
	}

	/// <summary>
	/// A private key made by a key factory from a KeySpec.
	/// </summary>
	internal interface IPrivateKey : KeyPairHandle
	{
	}

	/// <summary>
	/// A private key as a certificate store opens it; GetBytes gives its encoded form.
	/// </summary>
	internal interface KeyPairHandle
	{
		byte[] GetBytes();
	}

	/// <summary>
	/// The values a key factory turns into a key.
	/// </summary>
	internal abstract class KeySpec
	{
	}
}
