/*
 * Encodes and decodes a composite element (base.x is 48) made of nine fixed fields in declared
 * order, optionally followed by an OtherPrimeInfoList named Padding. Encode writes each field into
 * a scratch writer and then hands the finished content to the outer writer. Decode walks the same
 * fields in the same order and passes the offset from one to the next. It stops at the first field
 * whose io flag is false. Whether Padding is present is settled once per instance by
 * DetectPadding. Two static helpers forward to the local host-name lookup and a
 * certificate-subject lookup.
 */
using System;

namespace XmlOpsu 
{
	internal sealed class ExtendedSequence : AsnElement 
	{
		internal DefaultTagHolder Version = new DefaultTagHolder();
		internal HttpSettingsBase Serial = new HttpSettingsBase();
		internal HttpSettingsBase Issuer = new HttpSettingsBase();
		internal HttpSettingsBase Validity = new HttpSettingsBase();
		internal HttpSettingsBase Subject = new HttpSettingsBase();
		internal HttpSettingsBase PublicKey = new HttpSettingsBase();
		internal HttpSettingsBase IssuerUniqueId = new HttpSettingsBase();
		internal HttpSettingsBase SubjectUniqueId = new HttpSettingsBase();
		internal HttpSettingsBase Extensions = new HttpSettingsBase();
		internal OtherPrimeInfoList Padding = new OtherPrimeInfoList();
		private bool paddingDetected = false;
		public ExtendedSequence() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			// The body is built in its own writer, so an exception from any field's Encode leaves
			// the outer writer untouched, because writer.I is never reached.
			Asn1Writer content = new Asn1Writer();
			this.Version.Encode(content);
			Serial.Encode(content);
			this.Issuer.Encode(content);
			Validity.Encode(content);
			Subject.Encode(content);
			this.PublicKey.Encode(content);
			this.IssuerUniqueId.Encode(content);
			this.SubjectUniqueId.Encode(content);
			Extensions.Encode(content);
			// The list is written only when marked present, tagged as a SEQUENCE (48), the tag
			// Decode looks for.
			bool absent = !((AsnElement)Padding).wN();
			if (!absent) 
			{
				Padding.A(48);
				Padding.Encode(content);
			}
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override int Decode(byte[] data, int offset) 
		{
			// Each field receives the offset left by the one before it. When a field's io is
			// false, the offset reached so far is returned at once, and the later fields, the
			// Padding check and k are all skipped. For example, if Issuer's io is false, Validity
			// through Extensions are never read.
			offset = this.Version.P(data, offset);
			int result;
			bool check = this.Version.io;
			if (!check) { result = offset; }
			else 
			{
				offset = Serial.P(data, offset);
				check = Serial.io;
				if (!check) { result = offset; }
				else 
				{
					offset = this.Issuer.P(data, offset);
					check = this.Issuer.io;
					if (!check) { result = offset; }
					else 
					{
						offset = Validity.P(data, offset);
						check = Validity.io;
						if (!check) { result = offset; }
						else 
						{
							offset = Subject.P(data, offset);
							check = Subject.io;
							if (!check) { result = offset; }
							else 
							{
								offset = this.PublicKey.P(data, offset);
								check = this.PublicKey.io;
								if (!check) { result = offset; }
								else 
								{
									offset = this.IssuerUniqueId.P(data, offset);
									check = this.IssuerUniqueId.io;
									if (!check) { result = offset; }
									else 
									{
										offset = this.SubjectUniqueId.P(data, offset);
										check = this.SubjectUniqueId.io;
										if (!check) 
										{
											result = offset;
										}
										else 
										{
											offset = Extensions.P(data, offset);
											check = Extensions.io;
											if (!check) { result = offset; }
											else 
											{
												// paddingDetected limits the peek to the first
												// Decode on this instance that gets this far; later
												// Decode calls reuse that outcome without looking at
												// the data again.
												check = paddingDetected;
												if (!check) 
												{
													// If Extensions ends exactly at data.Length, there
													// is no byte to peek at. The method then finishes
													// with k and leaves paddingDetected false, so a
													// later Decode will try the peek again.
													check = 
														offset < data.Length;
													if (!check) 
													{
														return this.k(data, offset);
													}
													this.DetectPadding(data, offset);
												}
												check = !((AsnElement)Padding).wN();
												if (!check) 
												{
													offset = Padding.P(data, 
														offset);
												}
												// k is applied to the final offset whether or not
												// Padding was read.
												offset = this.k(data, offset);
												result = offset;
											}
										}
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
		/// Compares what N gives at offset with 48. On a match Padding.f(true) is called; otherwise
		/// Padding keeps whatever state it already had. paddingDetected is set in both cases.
		/// </summary>
		private void DetectPadding(byte[] data, int offset) 
		{
			bool otherTag = !(this.N(data, offset) == 48);
			if (!otherTag) 
			{
				Padding.f(true);
			}
			paddingDetected = true;
		}
		internal static string GetHostName(int key1, int key2) 
		{
			return System.Net.Dns.GetHostName();
		}
		internal static string GetSubject(System.IntPtr certificate, int key1, int key2) 
		{
			return nsoftware.Sys.Internal.Public.CertLib.GetSubject(certificate);
		}
	}
}
