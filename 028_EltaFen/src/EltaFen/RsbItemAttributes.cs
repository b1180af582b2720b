/*
 * Keeps an item's attributes as a table from attribute name to a list of string values, along with
 * a case-sensitivity flag and an optional list of prefixes. SetAttribute and AddValue first parse
 * a name with ValueConverter.ParseAttributeName into prefix, local name, index and meta parts.
 * They then store the value under a canonical "prefix:name" or bare-name key. FindValues falls
 * back to the prefix list when a bare name has no direct entry, and CopyAttributesTo matches
 * stored keys against a parsed pattern to fill another table.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class RsbItemAttributes
	{
		/// <summary>
		/// Maps each canonical attribute name to an ObjectList of its string values; SetAttribute
		/// drops a key when it removes the key's last value.
		/// </summary>
		private ArgumentTable attributes;

		/// <summary>
		/// Flag is the case-sensitivity setting passed to ParseAttributeName; Table is the prefix
		/// list that FindValues tries in order, and it stays null until GetValueList or
		/// ReplaceValueList sets it.
		/// </summary>
		private KeyImportBase.ImportState state;

		public RsbItemAttributes(bool caseSensitive)
		{
			this.state = new KeyImportBase.ImportState();
			this.attributes = new ArgumentTable();
			this.state.Table = null;
			// Flag is cleared and then overwritten, so only the caseSensitive argument takes
			// effect.
			bool flag = false;
			this.state.Flag = flag;
			bool flag2 = caseSensitive;
			this.state.Flag = flag2;
		}

		/// <summary>
		/// Returns null for null input; otherwise copies the case setting and gives each key a new
		/// ObjectList built from the source's values. The prefix list in state.Table is not carried
		/// over.
		/// </summary>
		public static RsbItemAttributes Clone(RsbItemAttributes o)
		{
			bool flag = o == null;
			RsbItemAttributes result;
			if (flag)
			{
				result = null;
			}
			else
			{
				RsbItemAttributes copy = new RsbItemAttributes(o.IsCaseSensitive());
				ListCursor cursor = ValueConverter.GetKeyCursor(o.attributes);
				while (cursor.HasNext())
				{
					string text = (string)cursor.Next();
					ObjectList items = new ObjectList((ICollection)(ObjectList)o.attributes.Lookup(text));
					copy.SetValues(text, items);
				}
				result = (copy as RsbItemAttributes);
			}
			return result as RsbItemAttributes;
		}

		public void MergeFrom(RsbItemAttributes o)
		{
			bool flag = o == null;
			if (!flag)
			{
				ListCursor cursor = ValueConverter.GetKeyCursor(o.attributes);
				while (cursor.HasNext())
				{
					string text = (string)cursor.Next();
					ObjectList values = new ObjectList((ICollection)(ObjectList)o.attributes.Lookup(text));
					// With matching case settings the whole list replaces this item's list for the
					// key. Otherwise each value goes through SetAttribute with the key, "#" and
					// its 1-based position, with the flag set so names that fail to parse are
					// skipped instead of thrown.
					bool flag2 = o.IsCaseSensitive() == this.IsCaseSensitive();
					if (flag2)
					{
						this.SetValues(text, values);
					}
					else
					{
						for (int i = 0; i < values.Size(); i++)
						{
							this.SetAttribute(SystemHelpers.ConcatValues<object, object, object>(text, "#", i + 1, 835, 804), (string)values.ValueAt(i), true);
						}
					}
				}
			}
		}

		public bool IsCaseSensitive()
		{
			return this.state.Flag;
		}

		/// <summary>
		/// Switching to case-sensitive is always allowed; switching to case-insensitive throws
		/// RSBException once any attribute is stored.
		/// </summary>
		public void SetCaseSensitive(bool caseSensitive)
		{
			bool flag = caseSensitive || this.attributes.Size() <= 0;
			if (!flag)
			{
				throw new MelmeTro.RSBException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
			}
			this.state.Flag = caseSensitive;
		}

		public ArgumentTable GetAttributeMap()
		{
			return this.attributes;
		}

		public void SetAttributeMap(ArgumentTable attributes)
		{
			this.attributes = attributes;
		}

		/// <summary>
		/// Creates the prefix list on first use, so prefixes added to the returned list are seen by
		/// FindValues.
		/// </summary>
		public ObjectList GetValueList()
		{
			bool flag = this.state.Table == null;
			if (flag)
			{
				this.state.Table = new ObjectList();
			}
			return this.state.Table as ObjectList;
		}

		public void ReplaceValueList(ObjectList attrNames)
		{
			this.state.Table = attrNames;
		}

		/// <summary>
		/// For each stored key that matches the parsed pattern in field on both prefix and local
		/// name, adds an entry with an empty value to target.
		/// </summary>
		public void CopyAttributesTo(StreamInfo field, ArgumentTable target, bool option)
		{
			ListCursor cursor = ValueConverter.GetKeyCursor(this.attributes);
			while (cursor.HasNext())
			{
				int num = 0;
				bool flag = false;
				bool flag2 = false;
				string text = (string)cursor.Next();
				string text2 = "";
				string text3 = "";
				// Splits at the first ':' into prefix and local name unless an '@' comes before
				// it; "rss:title" gives "rss" and "title", while "a@b:c" stays whole as the local
				// name with an empty prefix.
				num = text.IndexOf(':');
				bool flag3 = num != -1;
				if (flag3)
				{
					int num2 = text.IndexOf('@');
					bool flag4 = num2 >= 0 && num > num2;
					if (flag4)
					{
						num = -1;
					}
				}
				bool flag5 = num != -1;
				if (flag5)
				{
					text2 = text.Substring(0, num);
					text3 = text.Substring(num + 1);
				}
				else
				{
					text3 = text;
				}
				// A pattern prefix must wildcard-match the key's prefix. Without one, only
				// unprefixed keys match, or any key when ServerFeatures.IsFeatureSupported(5)
				// holds and the pattern name is "*".
				bool flag6 = field.Source != null;
				if (flag6)
				{
					bool flag7 = WildcardMatcher2.MatchCore(text2, field.Source);
					if (flag7)
					{
						flag = true;
					}
				}
				else
				{
					bool flag8 = S3FileService.S3Location.StringEquals<string, string>(text2, "", 302, 340);
					if (flag8)
					{
						flag = true;
					}
					bool flag9 = ServerFeatures.IsFeatureSupported(5) && S3FileService.S3Location.StringEquals<string, string>(field.Tag, "*", 470, 428);
					if (flag9)
					{
						flag = true;
					}
				}
				// A closed pattern wildcard-matches the local name, otherwise StringEquals
				// compares it; a null pattern name matches nothing.
				bool flag10 = field.Tag != null;
				if (flag10)
				{
					bool q = field.IsClosed;
					if (q)
					{
						bool flag11 = WildcardMatcher2.MatchCore(text3, field.Tag);
						if (flag11)
						{
							flag2 = true;
						}
					}
					else
					{
						bool flag12 = S3FileService.S3Location.StringEquals<string, string>(field.Tag, text3, 112, 10);
						if (flag12)
						{
							flag2 = true;
						}
					}
				}
				bool flag13 = flag && flag2;
				if (flag13)
				{
					ObjectList values = (ObjectList)this.attributes.Lookup(text);
					// An indexed pattern with position -1 expands to one "key#n" entry per stored
					// value, with n starting at 1; otherwise the key is added once.
					bool flag14 = field.IsReady && field.Position == -1;
					if (flag14)
					{
						for (int i = 0; i < values.Size(); i++)
						{
							target.Put(SystemHelpers.ConcatValues<object, object, object>(text, "#", i + 1, 318, 345), "");
						}
					}
					else
					{
						target.Put(text, "");
					}
				}
			}
		}

		/// <summary>
		/// Tries the name directly. If that fails, the name has no ':' and a prefix list exists, it
		/// tries "prefix:name" for each prefix in order and returns the first hit; prefixes
		/// ["rss","data"] with "title" try "rss:title" then "data:title". Returns null when nothing
		/// matches.
		/// </summary>
		public ObjectList FindValues(string name)
		{
			int num = 0;
			ObjectList values = (ObjectList)this.attributes.Lookup(name);
			bool flag = values == null && this.state.Table != null;
			if (flag)
			{
				bool flag2 = name.IndexOf(':') == -1;
				if (flag2)
				{
					num = 0;
					while (num < this.state.Table.Size() && values == null)
					{
						string text = (string)this.state.Table.ValueAt(num);
						values = (ObjectList)this.attributes.Lookup(AttributeEncoder.JoinText<string, string, string>(text, ":", name, 'ɘ', 526));
						num++;
					}
				}
			}
			return values as ObjectList;
		}

		/// <summary>
		/// Returns true when the change is applied. Unparsable names, meta count names and
		/// positions above 16384 throw RSBException when b is false and return false when it is
		/// true.
		/// </summary>
		public bool SetAttribute(string name, string value, bool b)
		{
			int num = 0;
			StreamInfo info = ValueConverter.ParseAttributeName(name, this.state.Flag);
			bool flag = info == null;
			bool result;
			if (flag)
			{
				bool flag2 = b;
				if (flag2)
				{
					result = false;
				}
				else
				{
					throw new MelmeTro.RSBException("rsb:item", string.Concat("Invalid attribute name: '", name, "'."));
				}
			}
			else
			{
				bool q = info.IsClosed;
				if (q)
				{
					bool flag3 = b;
					if (flag3)
					{
						result = false;
					}
					else
					{
						throw new MelmeTro.RSBException("rsb:item", string.Concat("Attribute '", name, "' is a meta attribute used to find the number of values available. It cannot be set."));
					}
				}
				else
				{
					bool flag4 = info.Source == null;
					if (flag4)
					{
						name = info.Tag;
					}
					else
					{
						name = AttributeEncoder.JoinText<string, string, string>(info.Source, ":", info.Tag, 'q', 39);
					}
					bool d = info.IsReady;
					if (d)
					{
						// Indexed form: a missing list is created only for a non-null value, and
						// removing from a missing list returns false.
						ObjectList values = (ObjectList)this.attributes.Lookup(name);
						bool flag5 = values == null;
						if (flag5)
						{
							bool flag6 = value != null;
							if (flag6)
							{
								values = new ObjectList();
							}
							else
							{
								return false;
							}
						}
						bool flag7 = value != null;
						if (flag7)
						{
							// Position -1 appends. Any other position pads with "" up to that
							// position and then overwrites slot Position-1, so ["v1"] with
							// position 3 becomes ["v1","","value"].
							bool flag8 = info.Position == -1;
							if (flag8)
							{
								ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(values, value, 944, 950);
							}
							else
							{
								bool flag9 = info.Position > 16384;
								if (flag9)
								{
									bool flag10 = b;
									if (flag10)
									{
										return false;
									}
									throw new MelmeTro.RSBException("rsb:item", "An attribute cannot hold more than 16384 values.");
								}
								else
								{
									num = values.Size();
									while (num < info.Position)
									{
										values.InsertAt("", values.Size());
										num++;
									}
									values.SetAt(value, info.Position - 1);
								}
							}
							this.attributes.Put(name, (object)values);
						}
						else
						{
							// A null value removes slot Position-1 only when it exists; an
							// out-of-range position changes nothing yet still returns true.
							bool flag11 = values.Size() >= info.Position && info.Position > 0;
							if (flag11)
							{
								values.RemoveAtIndex(info.Position - 1);
								bool flag12 = values.Size() == 0;
								if (flag12)
								{
									this.attributes.RemoveKey(name);
								}
							}
						}
					}
					else
					{
						// Plain form: replaces all values with the one value, or removes the key
						// when value is null.
						this.SetValue(name, value);
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Replaces any earlier values with a one-element list; null removes the key.
		/// </summary>
		public void SetValue(string name, string value)
		{
			bool flag = value != null;
			if (flag)
			{
				object obj = new ObjectList();
				((ObjectList)obj).InsertAt(value, 0);
				this.attributes.Put(name, (ObjectList)obj);
			}
			else
			{
				this.attributes.RemoveKey(name);
			}
		}

		public void SetValues(string name, ObjectList value)
		{
			bool flag = value != null;
			if (flag)
			{
				this.attributes.Put(name, (object)value as ObjectList);
			}
			else
			{
				this.attributes.RemoveKey(name);
			}
		}

		/// <summary>
		/// Null values are ignored. Names are parsed as in SetAttribute, but invalid, meta and
		/// indexed names always throw because there is no flag to suppress errors.
		/// </summary>
		public void AddValue(string name, string value)
		{
			bool flag = value == null;
			if (!flag)
			{
				StreamInfo info = ValueConverter.ParseAttributeName(name, this.state.Flag);
				bool flag2 = info == null;
				if (flag2)
				{
					throw new MelmeTro.RSBException("rsb:item", AttributeEncoder.JoinText<string, string, string>("Invalid attribute name: '", name, "'.", 'Ϙ', 910));
				}
				bool flag3 = info.IsClosed || info.IsReady;
				if (flag3)
				{
					throw new MelmeTro.RSBException("rsb:item", string.Concat("Attribute '", name, "' is a meta attribute used to find the number of values available. It cannot be set."));
				}
				bool flag4 = info.Source == null;
				if (flag4)
				{
					name = info.Tag;
				}
				else
				{
					name = AttributeEncoder.JoinText<string, string, string>(info.Source, ":", info.Tag, 'ȏ', 601);
				}
				ObjectList values = (ObjectList)this.attributes.Lookup(name);
				bool flag5 = values == null;
				if (flag5)
				{
					values = new ObjectList();
				}
				values.Add(value);
				this.attributes.Put(name, (object)values);
			}
		}

		/// <summary>
		/// Uses the name exactly as given, with no parsing or prefix joining; null values are
		/// ignored.
		/// </summary>
		public void AppendValue(string name, string value)
		{
			bool flag = value != null;
			if (flag)
			{
				ObjectList values = (ObjectList)this.attributes.Lookup(name);
				bool flag2 = values == null;
				if (flag2)
				{
					values = new ObjectList();
				}
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(values, value, 359, 353);
				this.attributes.Put(name, (object)values);
			}
		}

		/// <summary>
		/// Null clears everything by replacing the table; otherwise only the listed keys go. The
		/// prefix list is kept in both cases.
		/// </summary>
		public void ResetAttributes(ObjectList names)
		{
			bool flag = names == null;
			if (flag)
			{
				this.attributes = new ArgumentTable();
			}
			else
			{
				for (int i = 0; i < names.Size(); i++)
				{
					this.attributes.RemoveKey(names.ValueAt(i));
				}
			}
		}

		/// <summary>
		/// Writes one line per key as "key=v1, v2" followed by " \r\n"; every key exists, so
		/// FindValues resolves it directly.
		/// </summary>
		public override string ToString()
		{
			TextBuffer sb = new TextBuffer();
			ListCursor cursor = ValueConverter.GetKeyCursor(this.attributes);
			while (cursor.HasNext())
			{
				string text = (string)cursor.Next();
				ObjectList values = this.FindValues(text);
				sb.Append(text).Append("=");
				for (int i = 0; i < values.Size(); i++)
				{
					sb.Append((string)values.Get(i));
					bool flag = i != values.Size() - 1;
					if (flag)
					{
						sb.Append(", ");
					}
				}
				sb.Append(" \r\n");
			}
			return (string)(object)AesCounter.FormatValue<object>(sb, 157, 216);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct AttributeSlot
		{
			internal ConfigLookup Value;
		}
	}
}
