/*
 * Converts between a flat set of named item attributes and vCard text, in both directions. Write
 * lists the input item's attributes under a prefix and sorts them into recognised vCard
 * properties, "params:" parameter lists and other names. It then emits one CRLF-terminated line
 * per value between BEGIN:VCARD and END:VCARD. Read loads the whole stream and hands it to a
 * CVCardp parser, which calls back FireProperty and FireParameter; these split structured values
 * into numbered output attributes and build an HTML table that is pushed as an item on END.
 * FireParameter depends on the counter left by the preceding FireProperty, and errors caught in
 * callbacks are stored and thrown once Write or Read finishes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Serializes an RSBItem into a vCard component.
	/// </summary>
	internal sealed class RSBItemVCardSerializer : RSBItemSerializer, IVCardpEvents
	{
		/// <summary>
		/// HTML table rows built by SetOutput for the current card; only Reset allocates it, so it
		/// must run (on BEGIN) before any SetOutput call.
		/// </summary>
		private StringBuilder mResult;
		/// <summary>
		/// Callbacks swallow RSBException here so parsing continues; Read and Write throw it at the
		/// end, so only the most recent error survives.
		/// </summary>
		private RSBException lastError = null;
		/// <summary>
		/// Lower-cased name of the latest property; it keys propertyCounter and prefixes the
		/// outputs FireParameter writes.
		/// </summary>
		private string lastProperty = "";

		/// <summary>
		/// Set by Read; when true, FireProperty drops properties that none of its named branches
		/// handle.
		/// </summary>
		private bool cardpropertyonly = false;

		/// <summary>
		/// Item name passed to PushItem on END; an FN property replaces it.
		/// </summary>
		private string title = "unnamed";

		private static string mCRLF = "\r\n";

		/// <summary>
		/// Only the keys matter; every value is the shared NONEVALUE placeholder. Write uses these
		/// upper-case names to decide whether an attribute is written verbatim or under an
		/// X-CUSTOM- prefix.
		/// </summary>
		private static Hashtable KnownProperties;
		private static object NONEVALUE = new Object();

		static RSBItemVCardSerializer() 
		{
			KnownProperties = new Hashtable(41);
			// general
			KnownProperties.Add("BEGIN", NONEVALUE);
			KnownProperties.Add("END", NONEVALUE);
			KnownProperties.Add("SOURCE", NONEVALUE);
			KnownProperties.Add("KIND", NONEVALUE);
			KnownProperties.Add("BDAY", NONEVALUE);
			KnownProperties.Add("ANNIVERSARY", NONEVALUE);
			KnownProperties.Add("PRODID", NONEVALUE);
			KnownProperties.Add("REV", NONEVALUE);
			KnownProperties.Add("UID", NONEVALUE);
			KnownProperties.Add("VERSION", NONEVALUE);

			// explanatory
			KnownProperties.Add("TITLE", NONEVALUE);
			KnownProperties.Add("ROLE", NONEVALUE);
			KnownProperties.Add("LANG", NONEVALUE);
			KnownProperties.Add("TZ", NONEVALUE);
			KnownProperties.Add("EMAIL", NONEVALUE);
			KnownProperties.Add("XML", NONEVALUE);
			KnownProperties.Add("NICKNAME", NONEVALUE);
			KnownProperties.Add("ORG", NONEVALUE);
			KnownProperties.Add("MEMBER", NONEVALUE);
			KnownProperties.Add("RELATED", NONEVALUE);
			KnownProperties.Add("CATEGORIES", NONEVALUE);
			KnownProperties.Add("NOTE", NONEVALUE);
			KnownProperties.Add("URL", NONEVALUE);
			KnownProperties.Add("FBURL", NONEVALUE);
			KnownProperties.Add("CALADRURI", NONEVALUE);
			KnownProperties.Add("CALURI", NONEVALUE);

			// identification
			KnownProperties.Add("FN", NONEVALUE);
			KnownProperties.Add("N", NONEVALUE);
			KnownProperties.Add("PHOTO", NONEVALUE);
			KnownProperties.Add("LOGO", NONEVALUE);
			KnownProperties.Add("SOUND", NONEVALUE);
			KnownProperties.Add("KEY", NONEVALUE);
			KnownProperties.Add("GENDER", NONEVALUE);
			KnownProperties.Add("ADR", NONEVALUE);
			KnownProperties.Add("TEL", NONEVALUE);
			KnownProperties.Add("IMPP", NONEVALUE);
			KnownProperties.Add("GEO", NONEVALUE);
			KnownProperties.Add("CLIENTPIDMAP", NONEVALUE);
		}

		// Saved vCardp Hashtables that are used as holders of current and on going property states
		// The propertyCounter groups knows properties that are of the same kind. Such as TEL.
		// The parameters encloses the incremental  parameters that are associated with a property.
		// They too are counted. 
		Hashtable propertyCounter = new Hashtable();
		/// <summary>
		/// Maps the text after "params:" to one value per property instance; Write fills it and
		/// GetParameters reads it.
		/// </summary>
		Hashtable parameters = new Hashtable();

		/// <summary>
		/// Clears all per-card state; FireProperty calls this on every BEGIN so a second card in
		/// the same stream starts clean.
		/// </summary>
		public override void Reset()
		{
			mResult = new StringBuilder();
			propertyCounter.Clear();
			parameters.Clear();
			lastError = null;
			lastProperty = "";
			cardpropertyonly = false;
			title = "unnamed";	// in case of empty card set title anyway
		}

		public override void Write(StreamWriter writer)
		{
			Guard();

			RSBContext ctx = this.GetContext();

			// True unless the input is exactly "false"; in that case attributes that are neither
			// known properties nor "params:" lists are not written at all.
			bool isCardp = !(ctx.GetInput("cardpropertyonly").Equals("false"));

			try 
			{
				writer.Write("BEGIN:VCARD"+mCRLF);
				
				string prefix = ctx.GetInput("prefix");
				if (TextUtils.IsEmpty(prefix)) 
				{
					// An empty prefix falls back to "*" so every attribute is listed.
					prefix = "*";
				}

				string []names = ctx.GetInputItem().ListAttrs(prefix);
				ArrayList knownProperties = new ArrayList();
				ArrayList unknownProperties = new ArrayList();

				for (int i = 0; i < names.Length; i++) 
				{
					if (TextUtils.IsEmpty(names[i])) 
					{
						continue;
					}
					string parameterName = "";
					string name = "";
					name = names[i];
					// For "params:tel_type", parameterName becomes "params" and name becomes
					// "tel_type"; a name with no colon leaves parameterName empty.
					int iParam = names[i].IndexOf(":");
					if (iParam > -1) 
					{
						parameterName = names[i].Substring(0, iParam).ToLower();
						name = names[i].Substring(iParam + 1);
					}
					// The whole upper-cased attribute name is looked up, so "tel" is known but any
					// colon-prefixed name falls through to the later branches.
					if (KnownProperties.Contains(names[i].ToUpper())) 
					{
						knownProperties.Add(names[i]);
					} 
					else if (parameterName.Equals("params")) 
					{
						// Reads name#1 through name#ic as the values for instances 0, 1, …;
						// Hashtable.Add throws on a repeated key, which the catch below reports as
						// "mirorel:write".
						int ic = ctx.GetInputCount(names[i]);
						ArrayList values = new ArrayList(ic);
						if (!TextUtils.IsEmpty(name)) 
						{
							int j = 0;
							while (j < ic) 
							{
								values.Add(ctx.GetInput(names[i] + "#" + (j + 1)));
								j++;
							}
						}
						parameters.Add(name, values);
					} 
					else if (!isCardp) 
					{
						unknownProperties.Add(names[i]);
					}
				}

				// Known properties are written before unknown ones, so output order follows this
				// grouping, not attribute order.
				for (int i = 0; i < knownProperties.Count; i++) 
				{
					WriteProperty(writer, (string)knownProperties[i], true);
				}
				
				if (!isCardp) 
				{
					for (int i = 0; i < unknownProperties.Count; i++) 
					{
						WriteProperty(writer, (string) unknownProperties[i], false);
					}
				}

				writer.Write("END:VCARD"+mCRLF);
			}
			catch (Exception e) 
			{
				// Any failure, including one from the writer, becomes an RSBException carrying
				// only the message; lines already written stay in the stream.
				lastError = new RSBException("mirorel:write", e.Message);
			}

			if (lastError != null) 
			{
				throw lastError;
			}
		}

		/// <summary>
		/// A count above 1 writes one line per instance; a count of 0 or 1 writes a single line for
		/// index 0.
		/// </summary>
		private void WriteProperty(StreamWriter writer, string property, bool isKnownProperty) 
		{
			RSBContext ctx = this.GetContext();

			int count = ctx.GetInputCount(property);
				
			if (count > 1) 
			{
				for (int counter = 0; counter < count; counter++) 
				{
					WriteProperty(writer, property, counter, isKnownProperty);
				}
			} 
			else 
			{
				WriteProperty(writer, property, 0, isKnownProperty);
			}
		}

		/// <summary>
		/// Index 0 reads the plain attribute and index n reads "name#(n+1)", so index 1 reads
		/// "tel#2". Anything up to a colon is stripped from the upper-cased line name.
		/// </summary>
		private void WriteProperty(StreamWriter writer, string property, int index, bool isKnownProperty) 
		{
			RSBContext ctx = this.GetContext();
			string name = property;
			string parameterName = property.ToUpper();
				
			int typeAt = parameterName.IndexOf(":");
			if (typeAt > -1) 
			{
				parameterName = parameterName.Substring(typeAt + 1);
			}
				
			if (index > 0) 
			{
				name = name + "#" + (index + 1);
			}
				
			if (!isKnownProperty) 
			{
				// The X- test uses the original casing, so "x-foo" is written as "X-CUSTOM-X-FOO"
				// while "X-foo" stays "X-FOO".
				if (!property.StartsWith("X-")) 
				{
					parameterName = "X-CUSTOM-" + parameterName;
				}
			}
				
			ArrayList vParameters = new ArrayList();

			GetParameters(property, index, vParameters);
				
			string value;
			value = ctx.GetInput(name);

			writer.Write(parameterName);

			if (vParameters.Count > 0) 
			{
				for (int i = 0; i < vParameters.Count; i++) 
				{
					VCardPair nMap = (VCardPair)vParameters[i];
					writer.Write(";");
					writer.Write(nMap.name);
					writer.Write("=");
					writer.Write(nMap.DoubleEncodedValue());
				}
			}
			// The value is written exactly as stored, with nothing escaped or folded here.
			writer.Write(":" + value + mCRLF);
		}

		/// <summary>
		/// Adds one name/value pair for each parameters key that starts with the property name and
		/// holds a value at this index. The character right after the property name is skipped
		/// whatever it is, and the remainder is upper-cased: key "tel_type" with values
		/// ["work","home"] and index 1 gives TYPE=home. Keys too short to hold a name after that
		/// character are skipped.
		/// </summary>
		private void GetParameters(string property, int index, ArrayList out_parameters) 
		{
			IDictionaryEnumerator nEnum = parameters.GetEnumerator();

			while(nEnum.MoveNext()) 
			{
				string parameterName = (string)nEnum.Key;
				if (parameterName.StartsWith(property)) 
				{
					ArrayList values = (ArrayList)parameters[parameterName];
						
					if (index >= values.Count) 
					{
						continue;
					}
					if ((property.Length + 1) >= parameterName.Length) 
					{
						continue;
					}
						
					VCardPair nMap = new VCardPair();
					nMap.name = parameterName.Substring(property.Length + 1).ToUpper();
					nMap.value = (string)values[index];
					out_parameters.Add(nMap);
				}
			}
		}

		/// <summary>
		/// Reads the whole stream in 1024-char chunks before parsing once; a read failure is
		/// reported as "mirorel:read" without the underlying message.
		/// </summary>
		public override void Read(StreamReader reader)
		{
			Guard();

			RSBContext ctx = this.GetContext();
			cardpropertyonly = !(ctx.GetInput("cardpropertyonly").Equals("false"));
			CVCardp __Vcardp = new CVCardp(this);
	
			char[] buffer = new char[1024];
			StringBuilder input = new StringBuilder();
			int got = 0;
			try 
			{
				while((got = reader.Read(buffer, 0, 1024)) > 0) 
				{
					input.Append(buffer, 0, got);
				}
			} 
			catch (Exception) 
			{
				throw new RSBException("mirorel:read", "Unable to read from the file.");
			}

			// The parser invokes FireProperty and FireParameter during this call; any error they
			// stored is thrown just after.
			__Vcardp.Do_Input(input.ToString());

			if (lastError != null) 
			{
				throw lastError;
			}
		}
		
		#region IVCardpEvents Members

		/// <summary>
		/// Counts instances per lower-cased name: the first EMAIL is #1 and the next increments it
		/// to #2. The count is updated even when no context is available.
		/// </summary>
		public void FireProperty(string name, string value) 
		{
			// vcard have several instances of the same property
			// as such, we will group those fields by property and counter

			lastProperty = name.ToLower();
			name = name.ToUpper();

			PrivateCounter counter;

			if (!propertyCounter.ContainsKey(lastProperty)) 
			{
				counter = new PrivateCounter();
				propertyCounter.Add(lastProperty, counter);
			} 
			else 
			{
				counter = (PrivateCounter)propertyCounter[lastProperty];
				counter.Increment();
			}

			RSBContext ctx = this.GetContext();

			Tokenizer tokens = new Tokenizer();

			if (ctx == null) 
			{
				return;
			}

			try 
			{
				if (name.Equals("BEGIN")) 
				{
					// Reset also empties propertyCounter, including the entry just added for
					// BEGIN.
					Reset();
					mResult.Append("<table>");
					ctx.GetOutputItem().ClearAttrs("*");
				} 
				else if (name.Equals("END")) 
				{
					mResult.Append("</table>");
					// The finished HTML table is pushed as one item named by the FN value, or
					// "unnamed".
					ctx.PushItem(title, mResult.ToString());
				}
				else if (
					name.Equals("SOURCE") ||
					name.Equals("KIND") ||
					name.Equals("BDAY") ||
					name.Equals("ANNIVERSARY") ||
					name.Equals("PRODID") ||
					name.Equals("REV") ||
					name.Equals("UID") ||
					name.Equals("VERSION") ||
					name.Equals("TITLE") ||
					name.Equals("ROLE") ||
					name.Equals("LANG") ||
					name.Equals("TZ") ||
					name.Equals("EMAIL") ||
					name.Equals("XML") ||
					name.Equals("NICKNAME") ||
					name.Equals("ORG") ||
					name.Equals("MEMBER") ||
					name.Equals("RELATED") ||
					name.Equals("CATEGORIES") ||
					name.Equals("NOTE") ||
					name.Equals("URL") ||
					name.Equals("FBURL") ||
					name.Equals("CALADRURI") ||
					name.Equals("CALURI")) 
				{
					// Single-valued properties are stored under their lower-case name plus the
					// instance counter, for example "note#1".
					SetOutput(ctx, lastProperty+"#"+counter.count, value);
				} 
				else if (name.Equals("FN")) 
				{
					title = value;
					SetOutput(ctx, lastProperty+"#"+counter.count, value);
				}
				else if (name.Equals("N")) 
				{
					// Splits N on ';' in order: family, given, additional names, honorific
					// prefixes, honorific suffixes. These outputs carry no counter suffix.
					ArrayList vParts = new ArrayList(5);

					tokens.SetDelimiter(';');
					tokens.SetInput(value);
					while(tokens.HasMore()) 
					{
						vParts.Add(tokens.NextToken());
					}

					int pCount = vParts.Count;
					if (pCount > 0) 
					{
						SetOutput(ctx, "familyname", TextUtils.AsString(vParts[0]));
						if (pCount > 1) 
						{
							SetOutput(ctx, "givenname", TextUtils.AsString(vParts[1]));
							if (pCount > 2) 
							{
								SetOutput(ctx, "additionalnames", TextUtils.AsString(vParts[2]));
								if (pCount > 3) 
								{
									SetOutput(ctx, "honorificprefixes", TextUtils.AsString(vParts[3]));
									if (pCount > 4) 
									{
										SetOutput(ctx, "honorificsuffixes", TextUtils.AsString(vParts[4]));
									}
								}
							}
						}
					}
				}
				else if (name.Equals("PHOTO") ||
					name.Equals("LOGO") ||
					name.Equals("SOUND") ||
					name.Equals("KEY")) 
				{
					tokens.SetDelimiter(':');
					tokens.SetInput(value);
					// This test consumes the text before the first ':', so for
					// "data:image/png;base64,AAA" the next ';' token (image/png) becomes the type.
					// The text up to ',' (base64) becomes the encoding, and what is left (AAA)
					// becomes the content.
					if (tokens.HasMore() && tokens.NextToken().ToLower().Equals("data")) 
					{
						tokens.SetDelimiter(';');
						if (tokens.HasMore()) 
						{
							SetOutput(ctx, lastProperty+"_type#"+counter.count, tokens.NextToken());
						}
						if (tokens.UntokenizedString().IndexOf(",") > -1) 
						{
							tokens.SetDelimiter(',');
							if (tokens.HasMore()) 
							{
								SetOutput(ctx, lastProperty+"_encoding#"+counter.count, tokens.NextToken());
							}
						}
						SetOutput(ctx, lastProperty+"#"+counter.count, tokens.UntokenizedString());
					} 
					else 
					{
						// A value without a "data" scheme is stored whole as a URI.
						SetOutput(ctx, lastProperty+"_type#"+counter.count, "URI");
						SetOutput(ctx, lastProperty+"#"+counter.count, value);
					}
				} 
				else if (name.Equals("GENDER")) 
				{
					string gender = "unknown";
					if (!TextUtils.IsEmpty(value)) 
					{
						// Only the first character counts, case-insensitively; an empty value or
						// an unlisted letter gives "unknown", and the output has no counter.
						char ch = value.ToUpper()[0];
						switch (ch) 
						{
							case 'M':
								gender = "male";
								break;
							case 'F':
								gender = "female";
								break;
							case 'O':
								gender = "other";
								break;
							case 'N':
								gender = "none";
								break;
							case 'U':
								gender = "unknown";
								break;
							default:
								gender = "unknown";
								break;
						}
					}
					SetOutput(ctx, "gender", gender);
				} 
				else if (name.Equals("ADR")) 
				{
					// The ';'-separated parts map in order to P.O. box, extended, street,
					// locality, region, postal code and country, each suffixed with the instance
					// counter.
					ArrayList vParts = new ArrayList(5);

					tokens.SetDelimiter(';');
					tokens.SetInput(value);
					while(tokens.HasMore()) 
					{
						vParts.Add(tokens.NextToken());
					}

					int pCount = vParts.Count;
					if (0 < pCount) 
					{
						SetOutput(ctx, "adr_pobox#"+counter.count, TextUtils.AsString(vParts[0]));
						if (1 < pCount) 
						{
							SetOutput(ctx, "adr_ext#"+counter.count, TextUtils.AsString(vParts[1]));
							if (2 < pCount) 
							{
								SetOutput(ctx, "adr_street#"+counter.count, TextUtils.AsString(vParts[2]));
								if (3 < pCount) 
								{
									SetOutput(ctx, "adr_locality#"+counter.count, TextUtils.AsString(vParts[3]));
									if (4 < pCount) 
									{
										SetOutput(ctx, "adr_region#"+counter.count, TextUtils.AsString(vParts[4]));
										if (5 < pCount) 
										{
											SetOutput(ctx, "adr_code#"+counter.count, TextUtils.AsString(vParts[5]));
											if (6 < pCount) 
											{
												SetOutput(ctx, "adr_country#"+counter.count, TextUtils.AsString(vParts[6]));
											}
										}
									}
								}
							}
						}
					}
				} 
				else if (name.Equals("TEL")) 
				{
					tokens.SetInput(value);
					tokens.SetDelimiter(':');
					// Drops a scheme such as "tel:". If "ext" remains, "tel:+1-555-0100;ext=12"
					// yields tel "+1-555-0100" and ext "12".
					if (value.IndexOf(':') > -1)
						tokens.NextToken();
					string tel = TextUtils.AsString(tokens.UntokenizedString());
					if (tel.IndexOf("ext") > -1) 
					{
						tokens.SetDelimiter(';');
						tel = tokens.NextToken();
						tokens.SetDelimiter('=');
						tokens.NextToken();
						SetOutput(ctx, "ext#"+counter.count, TextUtils.AsString(tokens.UntokenizedString()));
					}
					SetOutput(ctx, "tel#"+counter.count, tel);
				}
				else if (name.Equals("IMPP")) 
				{
					tokens.SetDelimiter(':');
					tokens.SetInput(value);
					// Text before the first ':' is the protocol and the next ':' token is the
					// address, so "xmpp:user@host" gives "xmpp" and "user@host".
					SetOutput(ctx, "impp_protocol#"+counter.count, TextUtils.AsString(tokens.NextToken()));
					SetOutput(ctx, "impp#"+counter.count, TextUtils.AsString(tokens.NextToken()));
				} 
				else if (name.Equals("GEO")) 
				{
					tokens.SetDelimiter(':');
					tokens.SetInput(value);
					// Drops a "geo:" style scheme and keeps the rest, colons included.
					if (value.IndexOf(':') > -1)
						tokens.NextToken();
					SetOutput(ctx, "geo#"+counter.count, TextUtils.AsString(tokens.UntokenizedString()));
				} 
				else if (name.Equals("CLIENTPIDMAP")) 
				{
					tokens.SetDelimiter(';');
					tokens.SetInput(value);
					// The first ';' token becomes part of the output name and the second its
					// value, so "1;urn:x" is stored as "clientpidmap_1"; there is no counter.
					SetOutput(ctx, lastProperty + "_" + TextUtils.AsString(tokens.NextToken()),TextUtils.AsString(tokens.NextToken()));
				}
				else if (!cardpropertyonly) 
				{
					// Unhandled names keep their upper-case form here, unlike the lower-case names
					// used by the other branches.
					SetOutput(ctx, name+"#"+counter.count, value);
				}
			} 
			catch (RSBException e) 
			{
				lastError = e;
			}
		}

		/// <summary>
		/// An empty value is skipped entirely, in both the table and the context. HTML encoding
		/// applies only to the table copy; the context gets the raw value.
		/// </summary>
		private void SetOutput(RSBContext ctx, string name, string value) 
		{
			try 
			{
				if (!TextUtils.IsEmpty(value)) 
				{
					mResult.Append("<tr><td class=\"field\">"+System.Net.WebUtility.HtmlEncode(name)+"</td><td class=\"value\">"+System.Net.WebUtility.HtmlEncode(value)+"</td></tr>");
					ctx.SetOutput(name, value);
				}
			} 
			catch (RSBException e) 
			{
				lastError = e;
			}
		}

		/// <summary>
		/// Stores the parameter as lastProperty_parameter#count, for example "tel_type#2" after the
		/// second TEL. It needs a prior FireProperty to have created the counter for lastProperty,
		/// and the value is neither tabled nor skipped when empty.
		/// </summary>
		public void FireParameter(string parameter, string value) 
		{
			RSBContext ctx = GetContext();
			if (ctx != null) 
			{
				PrivateCounter counter = (PrivateCounter)propertyCounter[lastProperty];
				try 
				{
					ctx.SetOutput(lastProperty+"_"+parameter+"#"+counter.count, value);
				} 
				catch (RSBException e) 
				{
					lastError = e;
				}
			}
		}

		#endregion
	}

	internal sealed class PrivateCounter 
	{
		/// <summary>
		/// Starting at 1 makes the first instance "#1", matching the suffixes Write reads back.
		/// </summary>
		public int count = 1;
		public void Increment() { count++; }

		internal static PublicKey GetPublicKey<T0>(T0 certificate, char tag, short mask) where T0 : X509Certificate2
		{
			// Returns the certificate's public key.
			return certificate.PublicKey;
		}

		internal static string GetErrorMessage(int errorCode, short tag, char mask)
		{
			// Turns a numeric error code into text through the system message formatter.
			return nsoftware.Sys.Internal.Public.NSSystem.FormatMessage(errorCode);
		}

		internal static X509Certificate2 GetCertificateAt<T0>(T0 certificates, int index, int tag, char mask) where T0 : X509Certificate2Collection
		{
			// Plain indexed lookup; an index outside the collection makes the indexer throw.
			return certificates[index];
		}

		/// <summary>
		/// Holder for five SectionData references, with no logic of its own.
		/// </summary>
		internal sealed class PropertyBlock
		{
			internal shared30h.SectionData Names;
			internal shared30h.SectionData Values;
			internal shared30h.SectionData Flags;
			internal shared30h.SectionData Tags;
			internal shared30h.SectionData Marks;
		}
	}

}
