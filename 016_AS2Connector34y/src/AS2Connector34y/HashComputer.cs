/*
 * Computes message digests, either in one call through ComputeHash2 and ComputeSha1 or
 * incrementally through an instance. An instance keeps one HashAlgorithm: the constructor obtains
 * it and calls Reset, Update and UpdateRange feed data, and Finish closes the input and returns
 * the digest. Instance failures surface as ConnectorException2 wrapping the
 * CryptographicException.
 */
using System;
using System.Security.Cryptography;
#nullable disable
namespace AS2Connector34y;

internal sealed class HashComputer
{
	internal sealed class IndexTable
	{
		internal int[] Table;
	}

	internal HashAlgorithm hashAlgorithm = null;

	/// <summary>
	/// Any exception from ComputeHash2 is swallowed, and an empty array is returned in its place.
	/// </summary>
	public static byte[] ComputeSha1(byte[] data)
	{
		object result = new byte[0];
		try
		{
			result = ComputeHash2("sha1", data);
		}
		catch (Exception)
		{
		}
		return result as byte[];
	}

	/// <summary>
	/// Returns null for a null or empty algorithm name. The name is rewritten by TransformString
	/// before the FIPS check, so a rewritten name starting with "MD" throws when
	/// UseFipsCompliantApi is set.
	/// </summary>
	public static byte[] ComputeHash2(string algorithm, byte[] data)
	{
		if (algorithm != null && HashDeriveBytes.GetStringLength<string>(algorithm, 'ƺ', 'Ʃ') > 0)
		{
			algorithm = GetTaskCommand.TransformString<string>(algorithm, 'H', 'r');
			if (ComponentBase.UseFipsCompliantApi && FlaggedEnvelope.StartsWithText<string, string>(algorithm, "MD", 406, 'Ǩ'))
			{
				throw new CryptographicException(MatchReader.JoinOrReplace<string, string, string>("Hash algorithm \"", algorithm, "\" is not supported in FIPS compliance mode.", 121, 57));
			}
			return new VH().T(algorithm).ComputeHash(data);
		}
		return null;
	}

	public HashComputer(string algorithm)
	{
		hashAlgorithm = new VH().T(algorithm);
		Reset();
	}

	public void Reset()
	{
		try
		{
			CryptoContext.ResetHash<HashAlgorithm>(hashAlgorithm, 270, 305);
		}
		catch (CryptographicException ex)
		{
			throw new ConnectorException2(ex);
		}
	}

	public void Update(byte[] data)
	{
		try
		{
			SetTaskCommand.ComputeHashBlock<HashAlgorithm>(hashAlgorithm, data, 0, data.Length, data, 0, 957, 968);
		}
		catch (CryptographicException ex)
		{
			throw new ConnectorException2(ex);
		}
	}

	public void UpdateRange(byte[] data, int offset, int count)
	{
		try
		{
			SetTaskCommand.ComputeHashBlock<HashAlgorithm>(hashAlgorithm, data, offset, count, data, 0, 204, 185);
		}
		catch (CryptographicException ex)
		{
			throw new ConnectorException2(ex);
		}
	}

	public byte[] Finish()
	{
		try
		{
			object empty = new byte[0];
			// An empty final block is pushed before the digest is read.
			HashFeeder.v<HashAlgorithm>(hashAlgorithm, empty as byte[], 0, 0, 957, 989);
			object digest = EdifactSyntaxBase.ComputeDigest<HashAlgorithm>(hashAlgorithm, 936, 'ε');
			return digest as byte[];
		}
		catch (CryptographicException ex)
		{
			throw new ConnectorException2(ex);
		}
	}
}
