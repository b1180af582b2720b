using System;
using MelmeTro;


namespace QuadeRix
{

	/// <summary>
	/// The throw keyword: it raises a script exception from the code, message and details
	/// attributes, evaluated when the keyword runs.
	/// </summary>
	internal sealed class ThrowElement : ISyntaxVisitor
	{
		private FormatParser strInfo;
		private XPathNode rootTag;
		private ConnectorBase4.ChannelPair codeAndMessage = new ConnectorBase4.ChannelPair();

		public ThrowElement(XPathNode rootTag)
		{
			this.rootTag = rootTag;
			ListCursor attributes = (ListCursor) this.rootTag.Namespaces.GetIterator();
			while (attributes.HasNext())
			{
				ServerEntry attribute = (ServerEntry) attributes.Next();
				string name = (string) attribute.GetKey();
				string value = (string) attribute.GetExtra();

				// "desc" and "mes" both set the message; if both appear, the one seen last wins.
				if (TextHelper2.Matches<string, string>(name, "code", 153, 174))
				{
					codeAndMessage.Primary = new FormatParser(value, this.rootTag);
				}
				else if (TextHelper2.Matches<string, string>(name, "desc", 494, 470) ||
						 TextHelper2.Matches<string, string>(name, "mes", 85, 109))
				{
					codeAndMessage.Secondary = new FormatParser(value, this.rootTag);
				}
				else if (TextHelper2.Matches<string, string>(name, "details", 851, 875))
				{
					strInfo = new FormatParser(value, this.rootTag);
				}
				else
				{
					// Any other attribute is rejected when the script is parsed, not when it runs.
					throw new RsbScriptException("rsb:throw",
												 TransferPump.ReplaceText<string, string, string>(
													 "Unknown attribute ", name, ".", '˺', '˱'),
												 this.rootTag);
				}
			}

			// The code is the only required attribute; message and details default to empty
			// templates below so Throw can evaluate all three without null checks.
			if (codeAndMessage.Primary == null)
			{
				throw new RsbScriptException("rsb:throw", "Attribute code must be specified.",
											 this.rootTag);
			}

			if (codeAndMessage.Secondary == null)
			{
				codeAndMessage.Secondary = new FormatParser("", this.rootTag);
			}

			if (strInfo == null)
			{
				strInfo = new FormatParser("", this.rootTag);
			}
		}
		public void WriteTo(ScriptContext pg)
		{
			pg.Finish();
			pg.SetLevel(rootTag.Position);
			Throw(this, pg);
		}
		/// <summary>
		/// All three templates are evaluated before anything is thrown, so an evaluation error
		/// surfaces in place of the intended exception.
		/// </summary>
		public static void Throw(ThrowElement rt, ScriptContext pg)
		{
			RsbScriptException rsbe = new RsbScriptException(rt.codeAndMessage.Primary.EvaluateRequired(pg),
															 rt.codeAndMessage.Secondary.EvaluateRequired(pg),
															 rt.rootTag);

			RestrictKeyword.SetExceptionDetails<RSBException, string>(rsbe, rt.strInfo.EvaluateRequired(pg), 682, 'ʍ');
			throw rsbe;
		}
		/// <summary>
		/// Unlike the tag constructor, this one does no defaulting, so a null code, message or info
		/// leaves its field null.
		/// </summary>
		public ThrowElement(string code, string aMessage, string info)
		{
			if (code != null)
			{
				codeAndMessage.Primary = new FormatParser(code, (XPathNode) null);
			}

			if (aMessage != null)
			{
				codeAndMessage.Secondary = new FormatParser(aMessage, (XPathNode) null);
			}

			if (info != null)
			{
				strInfo = new FormatParser(info, (XPathNode) null);
			}
		}
		public void Compile(CodeWriter sb)
		{
			if (rootTag != null)
			{
				sb.WriteFieldReference(rootTag).NewLine();
			}

			CodeWriter rt = sb.Write("RSBThrowKeyWord.Exec(");

			string tp = "RSBThrowKeyWord";

			object[] args = new object[3] { codeAndMessage.Primary, codeAndMessage.Secondary, strInfo };
			rt.WriteFields(tp, args).Write(", ").WriteContext().Write(")").EndStatement();
		}
	}
}
