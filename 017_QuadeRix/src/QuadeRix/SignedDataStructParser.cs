/*
 * Decodes and encodes the body SEQUENCE of a certificate-like structure. It holds an optional
 * version under context tag 160, six fixed fields in order, and then up to three optional fields
 * under context tags 161, 162 and 163. Each call returns at the first field that has not finished,
 * so later calls continue from there. Optional fields are found by looking once at the next byte,
 * and a flag per field records that the look has happened so a resumed call does not repeat it.
 */
using QuadeRix;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
namespace QuadeRix
{
	internal sealed class SignedDataStructParser : BerElement
	{
		internal TaggedParameterCodec Version;
		internal DataReaderHelper DigestAlgorithms;
		internal SignatureCodec ContentType;
		internal OctetString Content;
		internal PairSequenceParser Certificates;
		internal OctetString Crls;
		internal SubjectPublicKeyInfo SignerInfos;
		internal NoValidationDecoder OptionalFieldA;
		internal NoValidationDecoder OptionalFieldB;
		internal NoValidationDecoder OptionalFieldC;
		/// <summary>
		/// Set once the byte where the second optional field would start has been inspected.
		/// </summary>
		private bool optionalFieldBChecked;
		/// <summary>
		/// Set once the first byte has been checked for the version tag.
		/// </summary>
		private bool versionChecked;

		// The fields of the certificate body under the names its callers give them.
		internal TaggedParameterCodec l { get { return Version; } set { Version = value; } }
		internal DataReaderHelper SerialNumber { get { return DigestAlgorithms; } set { DigestAlgorithms = value; } }
		internal new DataReaderHelper i { get { return DigestAlgorithms; } set { DigestAlgorithms = value; } }
		internal SignatureCodec SignatureAlgorithm { get { return ContentType; } set { ContentType = value; } }
		internal SignatureCodec fij { get { return ContentType; } set { ContentType = value; } }
		internal OctetString Issuer { get { return Content; } set { Content = value; } }
		internal OctetString q { get { return Content; } set { Content = value; } }
		internal PairSequenceParser Validity { get { return Certificates; } set { Certificates = value; } }
		internal PairSequenceParser U { get { return Certificates; } set { Certificates = value; } }
		internal OctetString Subject { get { return Crls; } set { Crls = value; } }
		internal OctetString fik { get { return Crls; } set { Crls = value; } }
		internal SubjectPublicKeyInfo PublicKeyInfo { get { return SignerInfos; } set { SignerInfos = value; } }
		internal SubjectPublicKeyInfo s { get { return SignerInfos; } set { SignerInfos = value; } }
		internal NoValidationDecoder ExtensionsTag { get { return OptionalFieldC; } set { OptionalFieldC = value; } }
		internal NoValidationDecoder A { get { return OptionalFieldC; } set { OptionalFieldC = value; } }
		public SignedDataStructParser()
		{
			// The version is context tag 160 wrapping an integer.
			this.Version = new TaggedParameterCodec(160);
			DigestAlgorithms = new DataReaderHelper();
			ContentType = new SignatureCodec();
			Content = new OctetString();
			this.Certificates = new PairSequenceParser();
			Crls = new OctetString();
			SignerInfos = new SubjectPublicKeyInfo();
			OptionalFieldA = new NoValidationDecoder();
			OptionalFieldB = new NoValidationDecoder();
			this.OptionalFieldC = new NoValidationDecoder();
			// IsTagged and IsIndefinite serve here as "already checked" marks for the first and
			// third optional fields, so both start false.
			IsTagged = false;
			optionalFieldBChecked = false;
			IsIndefinite = false;
			tag = 48;
			OptionalFieldA.SetTag(161);
			OptionalFieldB.SetTag(162);
			this.OptionalFieldC.SetTag(163);
			// Optional fields start absent; decoding marks one present only when it sees that
			// field's tag byte.
			OptionalFieldA.SetLengthKnown(false);
			OptionalFieldB.SetLengthKnown(false);
			this.OptionalFieldC.SetLengthKnown(false);
			this.Version.InnerCodec = new IntegerDecoder();
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			// The version is written only when present, so a body decoded without one is encoded
			// without one.
			bool flag = this.Version.lengthKnown;
			if (flag)
			{
				this.Version.WriteTo(encoder);
			}
			DigestAlgorithms.WriteTo(encoder);
			ContentType.WriteTo(encoder);
			this.Content.WriteTo(encoder);
			this.Certificates.WriteTo(encoder);
			Crls.WriteTo(encoder);
			SignerInfos.WriteTo(encoder);
			// Each optional field's tag is set again before writing, so it goes out as 161, 162 or
			// 163.
			encoder.SetDepth(tag);
			bool flag2 = OptionalFieldA.IsLengthKnown();
			if (flag2)
			{
				OptionalFieldA.SetTag(161);
				OptionalFieldA.WriteTo(encoder);
			}
			flag2 = OptionalFieldB.IsLengthKnown();
			if (flag2)
			{
				OptionalFieldB.SetTag(162);
				OptionalFieldB.WriteTo(encoder);
			}
			flag2 = this.OptionalFieldC.IsLengthKnown();
			if (flag2)
			{
				this.OptionalFieldC.SetTag(163);
				this.OptionalFieldC.WriteTo(encoder);
			}
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			// With no bytes left there is nothing to look at, so the position is returned
			// unchanged.
			bool flag = position >= buffer.Length;
			int result;
			if (flag)
			{
				result = position;
			}
			else
			{
				// The version is present only when the next byte is its context tag 160. The tag is
				// looked at once, so a later call does not read it from a different position.
				if (!versionChecked)
				{
					flag = ReadByte(buffer, position) == 160;
					if (!flag)
					{
						this.Version.SetLengthKnown(false);
					}
					versionChecked = true;
				}
				flag = this.Version.IsLengthKnown();
				if (flag)
				{
					position = this.Version.Decode(buffer, position);
					if (!this.Version.finished)
					{
						return position;
					}
				}
				// The six fixed fields follow in order, and the first one that has not finished
				// ends the call with its position.
				position = this.DigestAlgorithms.Decode(buffer, position);
				flag = this.DigestAlgorithms.finished;
				if (!flag)
				{
					result = position;
				}
				else
				{
					position = this.ContentType.Decode(buffer, position);
					flag = this.ContentType.finished;
					if (!flag)
					{
						result = position;
					}
					else
					{
						position = this.Content.Decode(buffer, position);
						flag = this.Content.finished;
						if (!flag)
						{
							result = position;
						}
						else
						{
							position = this.Certificates.Decode(buffer, position);
							flag = this.Certificates.finished;
							if (!flag)
							{
								result = position;
							}
							else
							{
								position = this.Crls.Decode(buffer, position);
								flag = this.Crls.finished;
								if (!flag)
								{
									result = position;
								}
								else
								{
									position = this.SignerInfos.Decode(buffer, position);
									flag = this.SignerInfos.finished;
									if (!flag)
									{
										result = position;
									}
									else
									{
										// Each optional-field check needs one byte. If the buffer
										// ends here, the call returns and the check happens on the
										// next call.
										flag = !IsTagged;
										if (flag)
										{
											flag = position >= buffer.Length;
											if (flag)
											{
												result = position;
												return result;
											}
											this.CheckOptionalFieldA(buffer, position);
										}
										flag = OptionalFieldA.IsLengthKnown();
										if (flag)
										{
											// Decoded only if the check found this field's tag.
											position = OptionalFieldA.Decode(buffer, position);
										}
										flag = !optionalFieldBChecked;
										if (flag)
										{
											flag = position >= buffer.Length;
											if (flag)
											{
												result = position;
												return result;
											}
											this.CheckOptionalFieldB(buffer, position);
										}
										flag = OptionalFieldB.IsLengthKnown();
										if (flag)
										{
											position = OptionalFieldB.Decode(buffer, position);
										}
										flag = !IsIndefinite;
										if (flag)
										{
											flag = position >= buffer.Length;
											if (flag)
											{
												result = position;
												return result;
											}
											this.CheckOptionalFieldC(buffer, position);
										}
										flag = this.OptionalFieldC.IsLengthKnown();
										if (flag)
										{
											position = this.OptionalFieldC.Decode(buffer, position);
										}
										// After the last optional field, the sequence is closed by
										// skipping its end marker.
										position = SkipEndOfContents(buffer, position);
										result = position;
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Marks the first optional field present when the byte at position is 161. IsTagged is set
		/// either way so the check runs only once.
		/// </summary>
		private void CheckOptionalFieldA(byte[] buffer, int position)
		{
			bool flag = ReadByte(buffer, position) == 161;
			if (flag)
			{
				OptionalFieldA.SetLengthKnown(true);
			}
			IsTagged = true;
		}
		/// <summary>
		/// Same check for tag 162. optionalFieldBChecked is set either way.
		/// </summary>
		private void CheckOptionalFieldB(byte[] buffer, int position)
		{
			bool flag = ReadByte(buffer, position) == 162;
			if (flag)
			{
				OptionalFieldB.SetLengthKnown(true);
			}
			optionalFieldBChecked = true;
		}
		/// <summary>
		/// Same check for tag 163, using IsIndefinite as the done mark.
		/// </summary>
		private void CheckOptionalFieldC(byte[] buffer, int position)
		{
			bool flag = ReadByte(buffer, position) == 163;
			if (flag)
			{
				this.OptionalFieldC.SetLengthKnown(true);
			}
			IsIndefinite = true;
		}
		/// <summary>
		/// Returns collection.Get(name) only when key XOR check is 74 (for example 70 and 12).
		/// Otherwise it returns null.
		/// </summary>
		internal static string GetCollectionValue<T0, T1>(T0 collection, T1 name, char key, int check) where T0 : NameValueCollection where T1 : class
		{
			string result = null;
			bool valid = ((key ^ check) - 74) == 0;
			if (valid)
			{
				result = collection.Get((string)(object)name);
			}
			return result;
		}
		/// <summary>
		/// Returns the address's Address value only when check XOR key is 6 (for example 5 and 3).
		/// Otherwise it returns 2.
		/// </summary>
		internal static long GetAddressValue<T0>(T0 address, short key, int check) where T0 : IPAddress
		{
			long result = 2L;
			bool valid = ((check ^ key) - 6) == 0;
			if (valid)
			{
				result = address.Address;
			}
			return result;
		}
		/// <summary>
		/// Another name for SignerInfos, the same field that PublicKeyInfo and s expose.
		/// </summary>
		internal SubjectPublicKeyInfo SubjectPublicKeyInfo { get { return SignerInfos; } set { SignerInfos = value; } }
	}
}
