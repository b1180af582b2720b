/*
 * Converts between vCard text and the RSB context's named inputs and outputs. Writing (Nz) sorts
 * the input item's attributes into card properties, custom properties and "params"-prefixed
 * parameter lists kept in B, then emits BEGIN:VCARD, one line per property instance with its
 * parameters, and END:VCARD. Reading (ND) loads the whole stream and hands it to an IIY built
 * around this instance; xJ maps a property to numbered output keys, and xy adds parameter outputs
 * for the property xJ last handled. Errors met while handling are parked in state.N and rethrown
 * once writing or parsing finishes.
 */
using System;
using System.CodeDom;
using System.Xml.Serialization;
using System.Collections;
using System.IO;
using System.Net.Mail;
using System.Web;
using System.Web.Configuration;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ServiceProcess;

using MelmeTro;

namespace shared30f
{
	internal sealed class IIQ : IlA, III
	{
		/// <summary>
		/// Set from the cardpropertyonly input in ND and cleared by hx; when true, xJ drops
		/// properties that none of its named branches handle.
		/// </summary>
		private bool propertyOnly;
		private static string LineBreak;
		/// <summary>
		/// Names Nz writes as card properties when uX.M finds an attribute's ov.K form here; only
		/// the keys matter, since each maps to the shared Marker object.
		/// </summary>
		private static Gv KnownProperties;
		private static object Marker;
		/// <summary>
		/// Carries the counters per property name in P, the current property name in y and a
		/// pending RSBException in N that Nz and ND rethrow.
		/// </summary>
		private vB.t state;

		static IIQ()
		{
			LineBreak = "\r\n";
			KnownProperties = new Gv();
			Marker = new object();
			// BEGIN and END are listed too, so Nz classes such attributes as card properties
			// rather than custom ones.
			KnownProperties.w("BEGIN", Marker);
			KnownProperties.w("END", Marker);
			KnownProperties.w("SOURCE", Marker);
			KnownProperties.w("KIND", Marker);
			KnownProperties.w("BDAY", Marker);
			KnownProperties.w("ANNIVERSARY", Marker);
			KnownProperties.w("PRODID", Marker);
			KnownProperties.w("REV", Marker);
			KnownProperties.w("UID", Marker);
			KnownProperties.w("VERSION", Marker);
			KnownProperties.w("TITLE", Marker);
			KnownProperties.w("ROLE", Marker);
			KnownProperties.w("LANG", Marker);
			KnownProperties.w("TZ", Marker);
			KnownProperties.w("EMAIL", Marker);
			KnownProperties.w("XML", Marker);
			KnownProperties.w("NICKNAME", Marker);
			KnownProperties.w("ORG", Marker);
			KnownProperties.w("MEMBER", Marker);
			KnownProperties.w("RELATED", Marker);
			KnownProperties.w("CATEGORIES", Marker);
			KnownProperties.w("NOTE", Marker);
			KnownProperties.w("URL", Marker);
			KnownProperties.w("FBURL", Marker);
			KnownProperties.w("CALADRURI", Marker);
			KnownProperties.w("CALURI", Marker);
			KnownProperties.w("FN", Marker);
			KnownProperties.w("N", Marker);
			KnownProperties.w("PHOTO", Marker);
			KnownProperties.w("LOGO", Marker);
			KnownProperties.w("SOUND", Marker);
			KnownProperties.w("KEY", Marker);
			KnownProperties.w("GENDER", Marker);
			KnownProperties.w("ADR", Marker);
			KnownProperties.w("TEL", Marker);
			KnownProperties.w("IMPP", Marker);
			KnownProperties.w("GEO", Marker);
			KnownProperties.w("CLIENTPIDMAP", Marker);
		}

		/// <summary>
		/// Called by xJ on each BEGIN: it gives l a new WQ, passes state.P and B to IY.R, clears
		/// the pending error and current name, sets propertyOnly to false and names the card
		/// "unnamed" until an FN sets G.
		/// </summary>
		public override void hx()
		{
			l = new WQ();
			IY.R<Hashtable>(state.P, '\u0010', ';');
			IY.R<Hashtable>(B, '\u010E', '\u0125');
			state.N = null;
			state.y = "";
			propertyOnly = false;
			G = "unnamed";
		}

		/// <summary>
		/// Attributes are sorted into groups in one pass, then all known ones are written before
		/// all custom ones, each group in ListAttrs order, so the output order follows the group
		/// first and the input order second.
		/// </summary>
		public override void Nz(StreamWriter writer)
		{
			r();
			object context = E();
			// When true, custom attributes are neither collected nor written; only KnownProperties
			// names are written, and params lists still feed their parameters.
			bool cardPropertyOnly = Ilu.EM.k<string>((context as RSBContext).GetInput("cardpropertyonly"), '\u009C', 204);
			try
			{
				IIG.C<TextWriter, string>(writer, Bl.G<string, string>("BEGIN:VCARD", LineBreak, '\u018D', '\u01EA'), '\u001C', 89);
				string prefix = (context as RSBContext).GetInput("prefix");
				// A prefix that IIC.r treats as unset falls back to "*" before ListAttrs is
				// queried.
				if (IIC.r(prefix))
				{
					prefix = "*";
				}
				string[] attrs = (context as RSBContext).GetInputItem().ListAttrs(prefix);
				Gu cardProperties = new Gu();
				Gu customProperties = new Gu();
				int index = 0;
				while (index < attrs.Length)
				{
					string attr = attrs[index];
					if (!IIC.r(attr))
					{
						string attrPrefix = "";
						string attrName = attrs[index];
						// When IQ.r reports a colon position, attrPrefix and attrName are derived
						// from attrs[index] at the positions up to and after it; otherwise
						// attrName stays the whole attribute and attrPrefix stays empty.
						int colon = IQ.r<string>(attrs[index], ':', 837, '\u032E');
						if (colon > -1)
						{
							attrPrefix = Inv.t<string>(GT.t<string>(attrs[index], 0, colon, 184, 192), 1013, 1012);
							attrName = Pn.L<string>(attrs[index], colon + 1, 997, 913);
						}
						// The known-property test runs first and uses the ov.K form of the whole
						// attribute, so a known name is written as a card property whatever its
						// prefix.
						if (uX.M<object, Hashtable>(KnownProperties, ov.K<string>(attr, 356, 292), '\u01F7', '\u01B3'))
						{
							MelmeTro.FeedOps.Union.EL.M<ArrayList, object>(cardProperties, attr, '\u02F9', 720);
						}
						else
						{
							// A "params" prefix marks a parameter list: values are read from the
							// inputs keyed by Hl.L of attr, "#" and 1 through count, then stored
							// in B under attrName for CollectParameters. If attrName is unset per
							// IIC.r, an empty list is still stored.
							if (vm.I<string, string>(attrPrefix, "params", 587, 546))
							{
								int count = (context as RSBContext).GetInputCount(attr);
								Gu values = new Gu(count);
								if (!IIC.r(attrName))
								{
									int valueIndex = 0;
									while (valueIndex < count)
									{
										MelmeTro.FeedOps.Union.EL.M<ArrayList, object>(values, (context as RSBContext).GetInput(Hl.L<object, object, object>(attr, "#", valueIndex + 1, 383, 339)), '\u01DD', 500);
										valueIndex++;
									}
								}
								B.w(attrName, values);
							}
							else
							{
								if (!cardPropertyOnly)
								{
									MelmeTro.FeedOps.Union.EL.M<ArrayList, object>(customProperties, attr, '\u028B', 674);
								}
							}
						}
					}
					index++;
				}
				int cardIndex = 0;
				while (cardIndex < cardProperties.f())
				{
					WriteProperty(writer, (string)cardProperties.Lt(cardIndex), true);
					cardIndex++;
				}
				if (!cardPropertyOnly)
				{
					int customIndex = 0;
					while (customIndex < customProperties.f())
					{
						WriteProperty(writer, (string)customProperties.Lt(customIndex), false);
						customIndex++;
					}
				}
				writer.Write("END:VCARD" + LineBreak);
			}
			catch (Exception exception1)
			{
				// Any failure while writing becomes an rsb:write RSBException in state.N, carrying
				// only the original message, and is thrown after the try block.
				state.N = new RSBException("rsb:write", exception1.Message);
			}
			if ((object)state.N != null)
			{
				throw state.N;
			}
		}

		/// <summary>
		/// Every numbered instance is written only when the input count exceeds one; a count of
		/// zero or one still writes instance 0, so such a property always yields exactly one line.
		/// </summary>
		private void WriteProperty(StreamWriter writer, string attr, bool known)
		{
			object context = E();
			int count = (context as RSBContext).GetInputCount(attr);
			if (count > 1)
			{
				int index = 0;
				while (index < count)
				{
					WritePropertyInstance(writer, attr, index, known);
					index++;
				}
			}
			else
			{
				WritePropertyInstance(writer, attr, 0, known);
			}
		}

		/// <summary>
		/// Builds one line: name, then ;param=value pairs, then ':' with the value and CRLF.
		/// Instance 0 reads its value under attr itself, later instances under Hl.L of attr, "#"
		/// and index + 1, so index 1 reads the input numbered 2.
		/// </summary>
		private void WritePropertyInstance(StreamWriter writer, string attr, int index, bool known)
		{
			object context = E();
			string key = attr;
			string name = ov.K<string>(attr, 895, 831);
			int colon = IQ.r<string>(name, ':', 803, '\u0348');
			// When ov.K(attr) holds a colon, the written name becomes what mK.yx returns from the
			// position after it.
			if (colon > -1)
			{
				name = mK.yx(name, colon + 1);
			}
			if (index > 0)
			{
				key = Hl.L<object, object, object>(key, "#", index + 1, 162, 142);
			}
			// Custom attributes failing the @or.j check against "X-" are written under Bl.G of
			// "X-CUSTOM-" and the name; the check looks at attr, not at the shortened name.
			if (!known)
			{
				if (!@or.j<string, string>(attr, "X-", '\u02FC', 734))
				{
					name = Bl.G<string, string>("X-CUSTOM-", name, '\u00BB', '\u00DC');
				}
			}
			Gu parameters = new Gu();
			// Parameters come from the params lists that Nz stored in B, matched to this attribute
			// and instance index.
			CollectParameters(attr, index, parameters);
			string value = (context as RSBContext).GetInput(key);
			IIG.C<TextWriter, string>(writer, name, '\u03AE', 1003);
			if (parameters.f() > 0)
			{
				int paramIndex;
				for (paramIndex = 0; paramIndex < parameters.f(); paramIndex++)
				{
					IIu parameter = (IIu)parameters.Lt(paramIndex);
					IIG.C<TextWriter, string>(writer, ";", '\u0299', 732);
					IIG.C<TextWriter, string>(writer, parameter.j, '\u026C', 553);
					IIG.C<TextWriter, string>(writer, "=", '\u02C1', 644);
					writer.Write(parameter.C());
				}
			}
			writer.Write(":" + value + LineBreak);
		}

		private void CollectParameters(string attr, int index, Gu result)
		{
			Gs entries = (Gs)B.q();
			while (entries.tQ())
			{
				string key = (string)entries.tW();
				if (@or.j<string, string>(key, attr, '\u0129', 267))
				{
					Gu values = (Gu)B.r(key);
					if (index < values.f())
					{
						if (IT.p<string>(attr, 928, '\u03FD') + 1 < IT.p<string>(key, 639, '\u0222'))
						{
							IIu parameter = new IIu();
							parameter.j = ov.K<string>(mK.yx(key, IT.p<string>(attr, 375, '\u012A') + 1), 271, 335);
							parameter.M = (string)values.Lt(index);
							result.Add(parameter);
						}
					}
				}
			}
		}

		/// <summary>
		/// The whole stream is read in 1024-char chunks into one WQ before parsing, so the parser
		/// gets the complete text at once. Only read failures become rsb:read; an error left in
		/// state.N during parsing is thrown after parser.w returns.
		/// </summary>
		public override void ND(StreamReader reader)
		{
			r();
			propertyOnly = Ilu.EM.k<string>(E().GetInput("cardpropertyonly"), '\u01AE', 510);
			IIY parser = new IIY(this);
			char[] buffer = new char[1024];
			WQ text = new WQ();
			int count = 0;
			try
			{
				while ((count = mY.D<TextReader>(reader, buffer, 0, 1024, 116, ' ')) > 0)
				{
					text.D(buffer, 0, count);
				}
			}
			catch (Exception)
			{
				throw new RSBException("rsb:read", "Unable to read from the file.");
			}
			parser.w(dP.x<object>(text, 252, 235));
			if ((object)state.N != null)
			{
				throw state.N;
			}
		}

		/// <summary>
		/// state.y keeps the Inv.t form of the name for building keys, while the ov.K form picks
		/// the branch. Each name gets an IIn in state.P that starts at 1 and rises by one per
		/// repeat, so a second EMAIL uses counter 2; the counter moves even when the context is
		/// null and the method returns early.
		/// </summary>
		public void xJ(string name, string value)
		{
			state.y = Inv.t<string>(name, 44, 45);
			name = ov.K<string>(name, 903, 967);
			IIn counter;
			if (!uX.M<object, Hashtable>(state.P, state.y, '\u03C8', '\u038C'))
			{
				counter = new IIn();
				state.P.w(state.y, counter);
			}
			else
			{
				counter = (IIn)state.P.r(state.y);
				counter.Y();
			}
			RSBContext context = E() as RSBContext;
			IIr tokenizer = new IIr();
			if ((object)context == null)
			{
				return;
			}
			try
			{
				// BEGIN resets state through hx, starts l with "<table>" and clears the output
				// item's attributes; END closes the table and pushes an item named G (FN's value,
				// or "unnamed") with dP.x of l.
				if (vm.I<string, string>(name, "BEGIN", 73, 32))
				{
					hx();
					l.tI("<table>");
					context.GetOutputItem().ClearAttrs("*");
				}
				else if (vm.I<string, string>(name, "END", 120, 17))
				{
					l.tI("</table>");
					context.PushItem(G, dP.x<object>(l, 939, 956));
				}
				else if (vm.I<string, string>(name, "SOURCE", 541, 628) || vm.I<string, string>(name, "KIND", 312, 337) || vm.I<string, string>(name, "BDAY", 315, 338) || vm.I<string, string>(name, "ANNIVERSARY", 547, 586) || vm.I<string, string>(name, "PRODID", 858, 819) || vm.I<string, string>(name, "REV", 704, 681) || vm.I<string, string>(name, "UID", 79, 38) || vm.I<string, string>(name, "VERSION", 13, 100) || vm.I<string, string>(name, "TITLE", 846, 807) || vm.I<string, string>(name, "ROLE", 876, 773) || vm.I<string, string>(name, "LANG", 693, 732) || vm.I<string, string>(name, "TZ", 431, 454) || vm.I<string, string>(name, "EMAIL", 392, 481) || vm.I<string, string>(name, "XML", 474, 435) || vm.I<string, string>(name, "NICKNAME", 764, 661) || vm.I<string, string>(name, "ORG", 501, 412) || vm.I<string, string>(name, "MEMBER", 36, 77) || vm.I<string, string>(name, "RELATED", 561, 600) || vm.I<string, string>(name, "CATEGORIES", 626, 539) || vm.I<string, string>(name, "NOTE", 776, 865) || vm.I<string, string>(name, "URL", 816, 857) || vm.I<string, string>(name, "FBURL", 932, 973) || vm.I<string, string>(name, "CALADRURI", 576, 553) || vm.I<string, string>(name, "CALURI", 636, 533))
				{
					// These properties are stored once per occurrence, under a key built by Hl.L
					// from state.y, "#" and the counter.
					SetValue(context, Hl.L<object, object, object>(state.y, "#", counter.I, 642, 686), value);
				}
				else if (vm.I<string, string>(name, "FN", 949, 988))
				{
					// FN also names the item pushed at END; a later FN in the same card overwrites
					// G.
					G = value;
					SetValue(context, Hl.L<object, object, object>(state.y, "#", counter.I, 470, 506), value);
				}
				else if (vm.I<string, string>(name, "N", 508, 405))
				{
					// The tokenizer is given ';' and the value, and its pieces are assigned by
					// position: 0 familyname, 1 givenname, 2 additionalnames, 3 honorificprefixes,
					// 4 honorificsuffixes. With three pieces only the first three keys are set;
					// pieces after the fifth are ignored. These keys have no counter, so a
					// repeated N overwrites them.
					Gu parts = new Gu(5);
					tokenizer.C(';');
					tokenizer.l(value);
					while (tokenizer.r())
					{
						MelmeTro.FeedOps.Union.EL.M<ArrayList, object>(parts, tokenizer.l(), '\u021D', 564);
					}
					int count = parts.f();
					if (count > 0)
					{
						SetValue(context, "familyname", IIC.Y(parts.Lt(0)));
						if (count > 1)
						{
							SetValue(context, "givenname", IIC.Y(parts.Lt(1)));
							if (count > 2)
							{
								SetValue(context, "additionalnames", IIC.Y(parts.Lt(2)));
								if (count > 3)
								{
									SetValue(context, "honorificprefixes", IIC.Y(parts.Lt(3)));
									if (count > 4)
									{
										SetValue(context, "honorificsuffixes", IIC.Y(parts.Lt(4)));
									}
								}
							}
						}
					}
				}
				else if (vm.I<string, string>(name, "PHOTO", 504, 401) || vm.I<string, string>(name, "LOGO", 532, 637) || vm.I<string, string>(name, "SOUND", 578, 555) || vm.I<string, string>(name, "KEY", 775, 878))
				{
					// When the first ':' piece, through Inv.t, matches "data", the next ';' piece
					// goes to a _type# key, an _encoding# key is set only if a comma remains, and
					// the rest is stored as the value; otherwise _type# is "URI" and the whole
					// value is stored.
					tokenizer.C(':');
					tokenizer.l(value);
					if (tokenizer.r() && vm.I<string, string>(Inv.t<string>(tokenizer.l(), 886, 887), "data", 645, 748))
					{
						tokenizer.C(';');
						if (tokenizer.r())
						{
							SetValue(context, Hl.L<object, object, object>(state.y, "_type#", counter.I, 452, 488), tokenizer.l());
						}
						if (IQ.r<string>(tokenizer.w(), ',', 896, '\u03EB') > -1)
						{
							tokenizer.C(',');
							if (tokenizer.r())
							{
								SetValue(context, Hl.L<object, object, object>(state.y, "_encoding#", counter.I, 456, 484), tokenizer.l());
							}
						}
						SetValue(context, Hl.L<object, object, object>(state.y, "#", counter.I, 897, 941), tokenizer.w());
					}
					else
					{
						SetValue(context, Hl.L<object, object, object>(state.y, "_type#", counter.I, 873, 837), "URI");
						SetValue(context, Hl.L<object, object, object>(state.y, "#", counter.I, 564, 536), value);
					}
				}
				else if (vm.I<string, string>(name, "GENDER", 283, 370))
				{
					// Only the first character of the ov.K form is checked: M, F, O, N and U map
					// to names, and any other character or an unset value gives "unknown". The key
					// has no counter, so the last GENDER wins.
					string gender = "unknown";
					if (!IIC.r(value))
					{
						char code = Hl.t<string>(ov.K<string>(value, 82, 18), 0, 800, 787);
						switch (code)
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
					SetValue(context, "gender", gender);
				}
				else if (vm.I<string, string>(name, "ADR", 706, 683))
				{
					// Pieces split on ';' map by position to seven keys from adr_pobox to
					// adr_country, each built by XP.D with the counter; missing trailing pieces
					// leave their keys unset and pieces after the seventh are ignored.
					Gu parts = new Gu(5);
					tokenizer.C(';');
					tokenizer.l(value);
					while (tokenizer.r())
					{
						MelmeTro.FeedOps.Union.EL.M<ArrayList, object>(parts, tokenizer.l(), '\u035F', 886);
					}
					if (0 < parts.f())
					{
						SetValue(context, XP.D<object, object>("adr_pobox#", counter.I, '&', 32), IIC.Y(parts.Lt(0)));
						if (1 < parts.f())
						{
							SetValue(context, XP.D<object, object>("adr_ext#", counter.I, '\u0246', 576), IIC.Y(parts.Lt(1)));
							if (2 < parts.f())
							{
								SetValue(context, XP.D<object, object>("adr_street#", counter.I, '\u0200', 518), IIC.Y(parts.Lt(2)));
								if (3 < parts.f())
								{
									SetValue(context, XP.D<object, object>("adr_locality#", counter.I, '\u0238', 574), IIC.Y(parts.Lt(3)));
									if (4 < parts.f())
									{
										SetValue(context, XP.D<object, object>("adr_region#", counter.I, '\u0363', 869), IIC.Y(parts.Lt(4)));
										if (5 < parts.f())
										{
											SetValue(context, XP.D<object, object>("adr_code#", counter.I, '\u0196', 400), IIC.Y(parts.Lt(5)));
											if (6 < parts.f())
											{
												SetValue(context, XP.D<object, object>("adr_country#", counter.I, '\u01D6', 464), IIC.Y(parts.Lt(6)));
											}
										}
									}
								}
							}
						}
					}
				}
				else if (vm.I<string, string>(name, "TEL", 367, 262))
				{
					// If the value holds a ':', one piece is taken and discarded first so only the
					// remainder is used. When Ar.w finds "ext" in that remainder, the ';' piece
					// becomes the number and what follows '=' is stored as ext plus the counter.
					tokenizer.l(value);
					tokenizer.C(':');
					if (value.IndexOf(':') > -1)
						tokenizer.l();
					string number = IIC.Y(tokenizer.w());
					if (Ar.w<string, string>(number, "ext", 44, 123) > -1)
					{
						tokenizer.C(';');
						number = tokenizer.l();
						tokenizer.C('=');
						tokenizer.l();
						SetValue(context, "ext#" + counter.I, IIC.Y(tokenizer.w()));
					}
					SetValue(context, "tel#" + counter.I, number);
				}
				else if (name.Equals("IMPP"))
				{
					tokenizer.C(':');
					tokenizer.l(value);
					// The first ':' piece is stored as the protocol and the next as the address,
					// both numbered with the counter.
					SetValue(context, "impp_protocol#" + counter.I, IIC.Y(tokenizer.l()));
					SetValue(context, "impp#" + counter.I, IIC.Y(tokenizer.l()));
				}
				else if (name.Equals("GEO"))
				{
					tokenizer.C(':');
					tokenizer.l(value);
					if (value.IndexOf(':') > -1)
						tokenizer.l();
					SetValue(context, "geo#" + counter.I, IIC.Y(tokenizer.w()));
				}
				else if (name.Equals("CLIENTPIDMAP"))
				{
					tokenizer.C(';');
					tokenizer.l(value);
					// The key joins state.y, "_" and the first ';' piece, with the second piece as
					// the value; no counter is used, so repeats with the same first piece
					// overwrite.
					SetValue(context, state.y + "_" + IIC.Y(tokenizer.l()), IIC.Y(tokenizer.l()));
				}
				else if (!propertyOnly)
				{
					// Any other name is kept only when propertyOnly is false, under its ov.K form
					// plus "#" and the counter.
					SetValue(context, name + "#" + counter.I, value);
				}
			}
			catch (RSBException exception1)
			{
				// Storing the error instead of throwing lets parsing go on; hx clears it on the
				// next BEGIN, so only an error stored after the last BEGIN reaches ND.
				state.N = exception1;
			}
		}

		/// <summary>
		/// Values that IIC.r treats as unset write nothing. Otherwise key and value are passed to
		/// l.tI between empty entries, building the text END pushes, and are set as context output;
		/// an RSBException goes to state.N.
		/// </summary>
		private void SetValue(RSBContext context, string key, string value)
		{
			try
			{
				if (IIC.r(value))
				{
					return;
				}
				l.tI("");
				l.tI(key);
				l.tI("");
				l.tI(value);
				l.tI("");
				context.SetOutput(key, value);
			}
			catch (RSBException exception1)
			{
				state.N = exception1;
			}
		}

		/// <summary>
		/// Stores a parameter of the property xJ last handled, under a key built by sl.L from
		/// state.y, "_", name, "#" and that property's counter. It needs xJ to have registered
		/// state.y in state.P first; otherwise counter is null and reading counter.I fails.
		/// </summary>
		public void xy(string name, string value)
		{
			RSBContext context = E() as RSBContext;
			if ((object)context != null)
			{
				IIn counter = (IIn)state.P.r(state.y);
				try
				{
					context.SetOutput(sl.L(new object[] { state.y, "_", name, "#", counter.I }, 632, 585), value);
				}
				catch (RSBException exception1)
				{
					state.N = exception1;
				}
			}
		}

		/// <summary>
		/// state.P and B are created here because hx, Nz, CollectParameters and xJ use them without
		/// null checks.
		/// </summary>
		public IIQ()
		{
			state = new vB.t();
			state.P = new Gv();
			B = new Gv();
		}
	}
}
