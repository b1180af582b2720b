/*
 * Implements a conditional node of the script tree. The constructor reads the attr, value, action,
 * item, operator and exp attributes, with names matched without regard to case, and requires attr
 * or exp. Execute tests the condition through the overridable EvaluateCondition. When the test
 * holds, it runs the children and then may throw a break or continue exception; otherwise it runs
 * the else block attached by SetElse. EvaluateExpression either parses an exp string, caching the
 * boolean per text, or looks up an item and attribute and applies the operator. Emit writes
 * matching generated source that calls RSBIfKeyWord.Exec.
 */
using System;
using MelmeTro;
namespace EltaFen
{
	internal class IfKeyWord : ExecutableNode, IExecutable
	{
		protected internal Formatter attribute;

		protected internal string action;

		protected internal ExecutableNode elseBlock;

		/// <summary>
		/// notnull is the operator used when none is given, both here and in the string-based
		/// constructor.
		/// </summary>
		protected internal string operatorName = "notnull";

		protected internal Formatter item;

		protected internal Formatter value;

		protected internal Formatter expression;

		protected internal ConfigNode element;

		/// <summary>
		/// This cache is static, so every IfKeyWord shares it, keyed by the evaluated expression
		/// text. Two nodes whose exp evaluates to the same string reuse one result without parsing
		/// again.
		/// </summary>
		private static LruCache<string, bool> expressionCache = new LruCache<string, bool>();

		public IfKeyWord()
		{
		}

		public IfKeyWord(ConfigNode node)
		{
			element = node;
			elseBlock = null;
			ListCursor cursor = (ListCursor)element.bindings.i();
			while (cursor.HasNext())
			{
				Cookie binding = (Cookie)cursor.Next();
				string name = binding.GetName();
				string text = binding.GetValue();
				if (ByteConverter.EqualsIgnoreCase(name, "attr"))
				{
					attribute = new Formatter(text, element);
				}
				else if (ByteConverter.EqualsIgnoreCase(name, "value"))
				{
					value = new Formatter(text, element);
				}
				else if (ByteConverter.EqualsIgnoreCase(name, "action"))
				{
					action = text;
				}
				else if (ByteConverter.EqualsIgnoreCase(name, "item"))
				{
					item = new Formatter(text, element);
				}
				else if (ByteConverter.EqualsIgnoreCase(name, "operator"))
				{
					// The operator is normalized by ToLowerText so that the lowercase names tested
					// in Compare and EvaluateExpression match input such as "LessThan".
					operatorName = ObjectStack.ToLowerText(text, 103, 90);
				}
				else if (ByteConverter.EqualsIgnoreCase(name, "exp"))
				{
					expression = new Formatter(text, element);
				}
				else
				{
					throw new LocatedRsbException("rsb:if", AttributeEncoder.JoinText("Unknown attribute ", name, ".", 'ʮ', 760), element);
				}
			}
			// item alone is not enough; without attr or exp the node cannot be built.
			if (attribute == null && expression == null)
			{
				throw new LocatedRsbException("rsb:if", "Attribute 'attr' or 'exp' must be specified for rsb:if.", element);
			}
		}

		/// <summary>
		/// equals, equalsignorecase and notequals compare as strings. Other operators convert both
		/// sides to numbers, so "10" lessthan "9" is false because 10 &lt; 9 is false. If a
		/// conversion throws, lessthan and greaterthan fall back to string ordering. Any operator
		/// not named here yields false.
		/// </summary>
		private bool Compare(string left, string right)
		{
			bool result = false;
			if (S3FileService.S3Location.StringEquals(operatorName, "equals", 427, 465))
			{
				return S3FileService.S3Location.StringEquals(left, right, 738, 664);
			}
			if (S3FileService.S3Location.StringEquals(operatorName, "equalsignorecase", 154, 224))
			{
				return ByteConverter.EqualsIgnoreCase(left, right);
			}
			if (S3FileService.S3Location.StringEquals(operatorName, "notequals", 71, 61))
			{
				return !S3FileService.S3Location.StringEquals(left, right, 473, 419);
			}
			try
			{
				double leftNumber = NumberConverter.c(left, '̆', 769);
				double rightNumber = NumberConverter.c(right, 'ư', 439);
				if (S3FileService.S3Location.StringEquals(operatorName, "lessthan", 798, 868))
				{
					if (leftNumber < rightNumber)
					{
						return true;
					}
				}
				else if (S3FileService.S3Location.StringEquals(operatorName, "greaterthan", 217, 163) && leftNumber > rightNumber)
				{
					return true;
				}
			}
			catch (Exception)
			{
				if (S3FileService.S3Location.StringEquals(operatorName, "lessthan", 371, 265))
				{
					if (MelmeTro.FeedOps.Save.CompareValues(left, right, 271, 'ķ') < 0)
					{
						result = true;
					}
				}
				else if (operatorName.Equals("greaterthan"))
				{
					if (left.CompareTo(right) > 0)
					{
						result = true;
					}
				}
			}
			return result;
		}

		public virtual void Execute(BusContext context)
		{
			context.NotifyListener();
			context.SetLevel(element.lineNumber);
			if (EvaluateCondition(context))
			{
				object children = element.ListChildren();
				ListCursor cursor = (ListCursor)((ObjectList)children).i();
				while (cursor.HasNext())
				{
					ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
					if (child != null)
					{
						child.Execute(context);
					}
				}
				// The action is applied only after the children have run, and only when the
				// condition held.
				if (action != null)
				{
					if (ByteConverter.EqualsIgnoreCase(action, "break"))
					{
						throw new BreakException2(element);
					}
					if (ByteConverter.EqualsIgnoreCase(action, "continue"))
					{
						throw new BreakException(element);
					}
				}
			}
			else if (elseBlock != null)
			{
				elseBlock.Execute(context);
			}
		}

		protected internal virtual bool EvaluateCondition(BusContext context)
		{
			// Subclasses can override this test and still reuse Execute and the else handling.
			return EvaluateExpression(this, context);
		}

		public static bool EvaluateExpression(IfKeyWord keyWord, BusContext context)
		{
			bool result = false;
			if (keyWord.expression != null)
			{
				string text = keyWord.expression.EvaluateRuntime(context);
				// Only successful evaluations are stored, because Put runs after evaluation; texts
				// that fail to parse or evaluate are tried again each time.
				if (expressionCache.ContainsKey(text))
				{
					result = expressionCache.GetValue(text);
				}
				else
				{
					try
					{
						Expression parsed = (Expression)Expression.ParseTokens(text, 1);
						try
						{
							string evaluated = (string)parsed.EvaluateText(null);
							try
							{
								result = LogSettings.qs(evaluated, false);
							}
							catch (LocalizedException)
							{
								result = !LogSettings.EX(evaluated);
							}
						}
						catch (ConnectorException ex)
						{
							// Evaluation failures are reported as "Failed to eval", and parse
							// failures below as "Cannot parse". Both carry the expression text and
							// this node's element for location.
							throw new LocatedRsbException("rsb:if", MelmeTro.BeldeVio.AuthenticateUser.Q("Failed to eval expression: ", text, ". Error: ", LogSettings.MT(ex), 605, 'ɒ'), keyWord.element);
						}
						expressionCache.Put(text, result);
					}
					catch (ConnectorException ex)
					{
						throw new LocatedRsbException("rsb:if", MelmeTro.BeldeVio.AuthenticateUser.Q("Cannot parse expression: ", text, ". Error: ", LogSettings.MT(ex), 226, 'í'), keyWord.element);
					}
				}
			}
			else
			{
				FeedData feed = null;
				string attributeName = null;
				if (keyWord.item != null)
				{
					feed = (FeedData)context.TryFindItem(keyWord.item.EvaluateRuntime(context));
				}
				if (keyWord.attribute != null)
				{
					// A dotted attr such as "order.total" looks up item "order" and tests
					// attribute "total", overriding any item attribute. Without a dot, the
					// attribute is read from the item named by item, or from the current item when
					// item is absent.
					int dot = ItemFilter.IndexOfChar(keyWord.attribute.EvaluateRuntime(context), '.', 838, 844);
					if (dot != -1)
					{
						feed = (FeedData)context.TryFindItem(MelmeTro.FileOps.Copy.TakeSubstring(keyWord.attribute.EvaluateRuntime(context), 0, dot, 74, '4'));
						attributeName = RdnSequenceAdapter.SubstringFrom(keyWord.attribute.EvaluateRuntime(context), dot + 1, 'ō', 'į');
					}
					else
					{
						attributeName = keyWord.attribute.EvaluateRuntime(context);
						if (keyWord.item == null)
						{
							feed = (FeedData)context.PopItem();
						}
					}
				}
				// For a missing item, null gives true and hasvalue and notnull give false. Every
				// other operator throws, because no value exists to compare.
				if (feed == null)
				{
					if (S3FileService.S3Location.StringEquals(keyWord.operatorName, "null", 768, 890))
					{
						result = true;
					}
					else if (S3FileService.S3Location.StringEquals(keyWord.operatorName, "hasvalue", 592, 554))
					{
						result = false;
					}
					else if (!S3FileService.S3Location.StringEquals(keyWord.operatorName, "notnull", 676, 734))
					{
						string str = "";
						if (keyWord.item != null)
						{
							str = EventDispatcher.JoinPair("Item ", keyWord.item.EvaluateRuntime(context), 822, 882);
						}
						else if (keyWord.attribute != null)
						{
							str = EventDispatcher.JoinPair("Attribute ", keyWord.attribute.EvaluateRuntime(context), 884, 816);
						}
						throw new LocatedRsbException("rsb:if", EventDispatcher.JoinPair(str, " does not exist, only null and notnull operators can be evaluated.", 714, 654), keyWord.element);
					}
				}
				else if (attributeName != null)
				{
					object attributeValue = null;
					int count = feed.E(attributeName);
					string compareValue = ((keyWord.value == null) ? null : keyWord.value.EvaluateRuntime(context));
					// The value comparison through Compare runs only when the attribute has at
					// least one value and value evaluates to non-null. Otherwise the operator is
					// decided from the count alone, and operators other than null, notnull and
					// hasvalue throw.
					if (count > 0 && compareValue != null)
					{
						attributeValue = feed.o(attributeName);
						result = keyWord.Compare((string)attributeValue, compareValue);
					}
					else if (S3FileService.S3Location.StringEquals(keyWord.operatorName, "null", 5, 127))
					{
						if (count == 0)
						{
							result = true;
						}
					}
					else if (S3FileService.S3Location.StringEquals(keyWord.operatorName, "notnull", 778, 880))
					{
						if (count > 0)
						{
							result = true;
						}
					}
					else if (S3FileService.S3Location.StringEquals(keyWord.operatorName, "hasvalue", 168, 210))
					{
						attributeValue = feed.o(attributeName);
						// hasvalue needs a string value that is not empty; a present but empty
						// attribute gives false.
						if (attributeValue is string && !S3FileService.S3Location.StringEquals((string)attributeValue, "", 382, 260))
						{
							result = true;
						}
					}
					else
					{
						if (count > 1)
						{
							throw new LocatedRsbException("rsb:if", AttributeEncoder.JoinText("The attribute '", attributeName, "' has more than one value. It cannot be compared with a single value.", 'Ϧ', 944), keyWord.element);
						}
						if (count == 0)
						{
							throw new LocatedRsbException("rsb:if", AttributeEncoder.JoinText("The attribute '", attributeName, "' does not exist.", 'ƾ', 488), keyWord.element);
						}
						throw new LocatedRsbException("rsb:if", string.Concat(new object[] { "The value '", keyWord.value, "' against which the attribute '", attributeName, "' was being compared evaluates to null." }), keyWord.element);
					}
				}
				else if (keyWord.operatorName.Equals("notnull"))
				{
					result = true;
				}
				else if (!keyWord.operatorName.Equals("null"))
				{
					throw new LocatedRsbException("rsb:if", "Only null and notnull operators can be evaluated on items, attribute must be specifed for other operators.", keyWord.element);
				}
			}
			return result;
		}

		public void SetElse(ConfigNode node)
		{
			// Only an ElseElement tag is accepted. The node is removed from this element's
			// children so that the child loop does not run it as ordinary content.
			if (node.tag is ElseElement)
			{
				element.RemoveChild(node);
				elseBlock = (ElseElement)node.tag;
			}
		}

		/// <summary>
		/// Builds a node without a config element; null arguments keep the defaults, so the
		/// operator stays notnull.
		/// </summary>
		public IfKeyWord(string item, string attribute, string operatorName, string value, string expression, string action)
		{
			if (item != null)
			{
				this.item = new Formatter(item, (ConfigNode)null);
			}
			if (attribute != null)
			{
				this.attribute = new Formatter(attribute, (ConfigNode)null);
			}
			if (operatorName != null)
			{
				this.operatorName = operatorName;
			}
			if (value != null)
			{
				this.value = new Formatter(value, (ConfigNode)null);
			}
			if (expression != null)
			{
				this.expression = new Formatter(expression, (ConfigNode)null);
			}
			if (action != null)
			{
				this.action = action;
			}
		}

		public void Emit(CodeWriter writer)
		{
			if (element != null)
			{
				writer.WriteLocationComment(element).NewLine();
			}
			EmitHeader(writer);
			object children = element.ListChildren();
			ListCursor cursor = (ListCursor)((ObjectList)children).i();
			while (cursor.HasNext())
			{
				ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
				if (child != null)
				{
					child.Emit(writer);
				}
			}
			// These are the generated counterparts of Execute's action handling: break maps to
			// RSBBreakException and continue to RSBContinueException.
			if (action != null)
			{
				if (ByteConverter.EqualsIgnoreCase(action, "break"))
				{
					writer.Write("throw new RSBBreakException(null)").EndStatement();
				}
				if (ByteConverter.EqualsIgnoreCase(action, "continue"))
				{
					writer.Write("throw new RSBContinueException(null)").EndStatement();
				}
			}
			// The else branch closes the if brace opened by EmitHeader and opens its own, and the
			// final line closes whichever is open.
			if (elseBlock != null)
			{
				writer.Outdent().Write("} else {").NewLine().Indent();
				elseBlock.Emit(writer);
			}
			writer.Outdent().Write("}").NewLine();
		}

		protected internal virtual void EmitHeader(CodeWriter writer)
		{
			// The header passes all six settings to WriteCall, so the generated keyword mirrors
			// this node's item, attribute, operator, value, expression and action.
			writer.Write("if (RSBIfKeyWord.Exec(").WriteCall("RSBIfKeyWord", new object[] { item, attribute, operatorName, value, expression, action }).Write(", ").Pop()
				.Write(")) {")
				.NewLine()
				.Indent();
		}
	}
}
