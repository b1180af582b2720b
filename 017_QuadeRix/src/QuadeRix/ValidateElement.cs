using System;


namespace QuadeRix
{

	/// <summary>
	/// The validate keyword: it fails with a script exception when a named item or attribute is
	/// missing or empty.
	/// </summary>
	internal sealed class ValidateElement : ISyntaxVisitor
	{
		internal sealed class ValidateState {
			internal byte[] data;
			internal System.Collections.Specialized.NameValueCollection headers;
		}
		protected internal XPathNode element;
		protected internal FormatParser itemName = null;
		protected internal FormatParser attrName = null;
		protected internal FormatParser codeName = null;
		protected internal FormatParser descName = null;

		public ValidateElement(XPathNode rootTag)
		{
			this.element = rootTag;

			ListCursor attributes = (ListCursor) this.element.Namespaces.GetIterator();

			while (attributes.HasNext())
			{
				ServerEntry attr = (ServerEntry) attributes.Next();
				string name = (string) attr.GetKey();
				string value = (string) attr.GetExtra();

				name = (string) TransferEventsBase.EncodeValue<string>(name, 'í', 246);

				if (TextHelper2.Matches<string, string>(name, "item", 591, 632))
				{
					itemName = new FormatParser(value, this.element);
				}
				else if (TextHelper2.Matches<string, string>(name, "attr", 852, 876))
				{
					attrName = new FormatParser(value, this.element);
				}
				else if (TextHelper2.Matches<string, string>(name, "code", 259, 308))
				{
					codeName = new FormatParser(value, this.element);
				}
				else if (TextHelper2.Matches<string, string>(name, "desc", 82, 106) ||
						 TextHelper2.Matches<string, string>(name, "mes", 293, 285))
				{
					descName = new FormatParser(value, this.element);
				}
				else
				{
					throw new RsbScriptException("rsb:validate",
												 TransferPump.ReplaceText<string, string, string>(
													 "Unknown attribute ", name, ".", 'Λ', 'ΐ'),
												 this.element);
				}
			}

			// At least one of item or attr is required at parse time; code and message are
			// optional.
			if (attrName == null && itemName == null)
			{
				throw new RsbScriptException("rsb:validate",
											 "Attribute 'item' or 'attr' must be specified for rsb:validate.",
											 this.element);
			}
		}
		public void WriteTo(ScriptContext pg)
		{
			pg.Finish();
			pg.SetLevel(this.element.Position);
			Validate(this, pg);
		}
		public static void Validate(ValidateElement vat, ScriptContext pg)
		{
			bool valid = true;
			string attribute = "";
			string value = "";
			ChannelInfo v = null;
			int numVar;

			if (vat.itemName != null)
			{
				value = vat.itemName.EvaluateRequired(pg);
				v = pg.FindItem(value);
			}

			if (vat.attrName != null)
			{
				attribute = vat.attrName.EvaluateRequired(pg);
				numVar = SocketSupport.IndexOfChar<string>(attribute, '.', 628, 562);
				// "item.attr" form: the part before the first dot picks the item and overrides any
				// item attribute, e.g. "in.name" checks attribute "name" of item "in".
				if (numVar >= 0)
				{
					value = TextCodec.Substring(attribute, 0, numVar);
					v = pg.FindItem(value);
					attribute = TextCodec.TailOfString(attribute, numVar + 1);
				}
				else
				{
					// A bare attribute name with no item attribute is checked against the primary
					// item.
					if (vat.itemName == null)
					{
						v = pg.PeekPrimaryItem();
					}
				}
			}

			if (valid && v == null)
			{
				valid = false;
			}

			// With no attribute only existence of the item is checked; with one, it must exist and
			// have a non-empty value.
			if (valid && !RsbUtilities.IsNullOrEmpty(attribute))
			{
				if (valid && v.GetAttributeCount(attribute) <= 0)
				{
					valid = false;
				}

				if (valid)
				{
					valid = !RsbUtilities.IsNullOrEmpty(v.GetAttribute(attribute));
				}
			}

			// The default code is "rsb:validate"; the default message names the attribute, or the
			// item when no attribute was given, e.g. "The name setting is required."; a message
			// attribute replaces it entirely.
			if (!valid)
			{
				string result1 = "rsb:validate";
				if (vat.codeName != null)
				{
					result1 = vat.codeName.EvaluateRequired(pg);
				}

				string exceptMsg = "The ";
				if (RsbUtilities.IsNullOrEmpty(attribute))
				{
					exceptMsg = PathAndCryptoSupport.JoinPaths<string, string>(exceptMsg, value, 111, 72);
				}
				else
				{
					exceptMsg = PathAndCryptoSupport.JoinPaths<string, string>(exceptMsg, attribute, 524, 555);
				}

				exceptMsg = PathAndCryptoSupport.JoinPaths<string, string>(exceptMsg, " setting is required.", 909, 938);
				if (vat.descName != null)
				{
					exceptMsg = vat.descName.EvaluateRequired(pg);
				}

				throw new RsbScriptException(result1, exceptMsg, vat.element);
			}
		}
		public ValidateElement(string item, string attr, string code, string message)
		{
			if (item != null)
			{
				itemName = new FormatParser(item, (XPathNode) null);
			}

			if (attr != null)
			{
				attrName = new FormatParser(attr, (XPathNode) null);
			}

			if (code != null)
			{
				codeName = new FormatParser(code, (XPathNode) null);
			}

			if (message != null)
			{
				descName = new FormatParser(message, (XPathNode) null);
			}
		}
		public void Compile(CodeWriter sb)
		{
			if (this.element != null)
			{
				sb.WriteFieldReference(this.element).NewLine();
			}

			CodeWriter rt = sb.Write("RSBValidateKeyWord.Exec(");

			string tp = "RSBValidateKeyWord";

			object[] args = new object[4] { itemName, attrName, codeName, descName };
			rt.WriteFields(tp, args).Write(", ").WriteContext().Write(")").EndStatement();
		}

		/// <summary>The file name of a path: key1 XOR key2 of 55 gives it without its extension (FileUtils.GetBaseName), any other pair with it.</summary>
		internal static string GetFileLabel<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return (key1 ^ key2) == 55 ? System.IO.Path.GetFileNameWithoutExtension(path as string) : System.IO.Path.GetFileName(path as string);
		}

		/// <summary>The hour of the date (HOUR); the last two arguments are not used.</summary>
		internal static int GetDateTimePart(ref System.DateTime value, int key1, char key2)
		{
			return value.Hour;
		}
	}
}
