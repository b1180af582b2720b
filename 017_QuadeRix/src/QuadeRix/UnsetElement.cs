using System;


namespace QuadeRix
{

	/// <summary>
	/// The unset keyword: it removes an attribute, a namespace declaration, or a whole item from
	/// the script context.
	/// </summary>
	internal sealed class UnsetElement : ISyntaxVisitor
	{
		private FormatParser itemName;
		private FormatParser nsPrefix;
		private HmacSha512.Sha512State tagAndAttribute;

		public UnsetElement(XPathNode rootTag)
		{
			tagAndAttribute.Secondary = rootTag;
			ListCursor attributes = (ListCursor) tagAndAttribute.Secondary.Namespaces.GetIterator();

			while (attributes.HasNext())
			{
				ServerEntry attribute = (ServerEntry) attributes.Next();
				string name = (string) attribute.GetKey();
				string value = (string) attribute.GetExtra();

				if (TextCodec.EqualsIgnoreCase(name, "item"))
				{
					itemName = new FormatParser(value, tagAndAttribute.Secondary);
				}
				else if (TextCodec.EqualsIgnoreCase(name, "attr"))
				{
					tagAndAttribute.Primary = new FormatParser(value, tagAndAttribute.Secondary);
				}
				else if (TextCodec.EqualsIgnoreCase(name, "ns"))
				{
					nsPrefix = new FormatParser(value, tagAndAttribute.Secondary);
				}
				else
				{
					throw new RsbScriptException("rsb:unset",
												 TransferPump.ReplaceText<string, string, string>(
													 "Unknown attribute \"", name, "\".", 'Đ', 'ě'),
												 tagAndAttribute.Secondary);
				}
			}
		}
		public void WriteTo(ScriptContext pg)
		{
			pg.Finish();
			pg.SetLevel(tagAndAttribute.Secondary.Position);
			Unset(this, pg);
		}
		/// <summary>
		/// Without item the extra item on the context is used; an attr of the form "name.attr"
		/// overrides the item with the part before the first dot, e.g. "in.x" targets item "in",
		/// attribute "x".
		/// </summary>
		public static void Unset(UnsetElement uat, ScriptContext pg)
		{
			ChannelInfo item;
			string attributeFullName = null;
			int namePos;

			if (uat.itemName != null)
			{
				item = pg.FindItem(uat.itemName.EvaluateRequired(pg));
			}
			else
			{
				item = pg.PeekExtraItem();
			}

			if (uat.tagAndAttribute.Primary != null)
			{
				attributeFullName = uat.tagAndAttribute.Primary.EvaluateRequired(pg);

				if ((namePos = SocketSupport.IndexOfChar<string>(attributeFullName, '.', 733, 667)) != -1)
				{
					item = pg.FindItem(TextCodec.Substring(attributeFullName, 0, namePos));
					attributeFullName = TextCodec.TailOfString(attributeFullName, namePos + 1);
				}
			}

			if (uat.nsPrefix != null && item != null)
			{
				NamespaceDeclaration attributeDeclaration = new NamespaceDeclaration(uat.nsPrefix.EvaluateRequired(pg));
				// The namespace is unregistered only when an item was found.
				item.RemoveCustomAttribute(attributeDeclaration.Prefix, attributeDeclaration.Uri);
			}

			// An unknown item is silently ignored for attribute and item removal.
			if (item != null)
			{
				if (attributeFullName != null)
				{
					item.RemoveAttribute(attributeFullName);
				}
				else
				{
					if (uat.itemName != null)
					{
						// Items whose names start with an underscore are protected; clearing them
						// raises a script error.
						if (TextHelper2.Matches<string, string>(uat.itemName.EvaluateRequired(pg), "_", 896, 952))
						{
							throw new RsbScriptException("rsb:unset",
														 PathAndCryptoSupport.JoinPaths<string, string>(
															 "You cannot delete an item whose name start with _ :",
															 uat.itemName.EvaluateRequired(pg), 606, 633),
														 uat.tagAndAttribute.Secondary);
						}

						pg.ClearItemValue(uat.itemName.EvaluateRequired(pg));
					}
				}
			}
		}
		public UnsetElement(string item, string attr, string ns)
		{
			if (item != null)
			{
				itemName = new FormatParser(item, (XPathNode) null);
			}

			if (attr != null)
			{
				tagAndAttribute.Primary = new FormatParser(attr, (XPathNode) null);
			}

			if (ns != null)
			{
				nsPrefix = new FormatParser(ns, (XPathNode) null);
			}
		}
		public void Compile(CodeWriter sb)
		{
			if (tagAndAttribute.Secondary != null)
			{
				sb.WriteFieldReference(tagAndAttribute.Secondary).NewLine();
			}

			CodeWriter rt = sb.Write("RSBUnsetKeyWord.Exec(");

			string tp = "RSBUnsetKeyWord";

			object[] args = new object[3] { itemName, tagAndAttribute.Primary, nsPrefix };
			rt.WriteFields(tp, args).Write(", ").WriteContext().Write(")").EndStatement();
		}

		/// <summary>The connection a script context belongs to.</summary>
		internal struct UnsetContext
		{
			internal RsbConnection2 owner;
		}

		internal static void ConfigureWebRequest<T0>(T0 request, bool useDefaultCredentials, int key1, char key2) where T0 : System.Net.WebRequest { request.UseDefaultCredentials = useDefaultCredentials; }
	}
}
